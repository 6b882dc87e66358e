using System;

namespace Proxy.Entity.Common
{
    /// <summary>
    /// One configuration value: its key, the module it belongs to (ClickOnce, HOD, PWI, Service,
    /// ...) and the value text. Editable marks rows the console may change; EditPermission is the
    /// signed-in user's right to do so (null: no edit button).
    /// </summary>
    [Serializable]
    public class ProxyConfig : BrineLioBase
    {
        public int Id { get; set; }
        public string ConfigKey { get; set; }
        public string ConfigValue { get; set; }
        public string ConfigModule { get; set; }
        public string ConfigDescription { get; set; }
        public bool Editable { get; set; }
        public bool? EditPermission { get; set; }

        /// <summary>Same as ConfigModule (the name the data manager fills).</summary>
        public string Module { get { return ConfigModule; } set { ConfigModule = value; } }

        /// <summary>The value as the settings grid shows it: an unset value shows empty.</summary>
        public string ConfigValueDisplay { get { return ConfigValue ?? string.Empty; } }
    }
}
