using System.Linq;

namespace Proxy.Data
{
    /// <summary>The web console's reads: a configuration value by key, a PIM setting's value.</summary>
    public partial class PrxConfigDataManager
    {
        /// <summary>The value of a configuration key, null when the key is absent.</summary>
        public string GetConfiguration(string key) => GetConfigurationByKey(key);

        /// <summary>The value of a PIM setting (PrxPIMSetting), null when it is absent.</summary>
        public string GetPIMSettingValue(string name) =>
            m_Db.Query("SELECT SettingValue FROM PrxPIMSetting WHERE SettingName = @name", r => r.IsDBNull(0) ? null : r.GetString(0), "@name", name).FirstOrDefault();
    }
}
