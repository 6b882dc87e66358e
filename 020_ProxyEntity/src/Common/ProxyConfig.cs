using System;

namespace Proxy.Entity.Common
{
    /// <summary>One configuration value: its key, the module it belongs to and the value text.</summary>
    [Serializable]
    public class ProxyConfig : ProxyBase
    {
        public string ConfigKey { get; set; }
        public string ConfigValue { get; set; }
        public string Module { get; set; }
    }
}
