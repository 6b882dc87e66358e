using System.Json;

namespace Proxy.Mono.Host.PhSettings
{
    /// <summary>
    /// The host's settings, as the host daemon hands them out in its settings JSON.
    /// </summary>
    public class Settings
    {
        public static Settings Instance { get; } = new Settings();

        /// <summary>Connection permission policy (prompt or grant).</summary>
        public int Permission { get; private set; }

        public void Load(string json)
        {
            JsonObject o = JsonValue.Parse(json) as JsonObject;
            if (o != null && o.ContainsKey("Permission"))
                Permission = (int)o["Permission"];
        }
    }
}
