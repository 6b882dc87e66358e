using System;
using System.Linq;
using Proxy.Entity.Common;

namespace Proxy.Data
{
    /// <summary>The product's configuration values (PrxConfiguration: key, value and module).</summary>
    public partial class PrxConfigDataManager : IDisposable
    {
        private readonly DataManagerDb m_Db = new DataManagerDb();

        /// <summary>Sets the value of a key, adding the key when it is new.</summary>
        public void UpdateConfiguration(string module, string key, string value)
        {
            m_Db.Execute("INSERT INTO PrxConfiguration (ConfigKey, ConfigValue, Module) VALUES (@key, @value, @module) " +
                "ON DUPLICATE KEY UPDATE ConfigValue = @value, Module = @module",
                "@key", key, "@value", value, "@module", module);
        }

        /// <summary>The entries matching every filter given; a null filter matches all.</summary>
        public ProxyConfigCollection GetConfiguration(string value, string module, string key)
        {
            var result = new ProxyConfigCollection();
            result.AddRange(m_Db.Query("SELECT ConfigKey, ConfigValue, Module FROM PrxConfiguration " +
                "WHERE (@value IS NULL OR ConfigValue = @value) AND (@module IS NULL OR Module = @module) AND (@key IS NULL OR ConfigKey = @key) ORDER BY ConfigKey",
                r => new ProxyConfig { ConfigKey = r.GetString(0), ConfigValue = r.IsDBNull(1) ? null : r.GetString(1), Module = r.IsDBNull(2) ? null : r.GetString(2) },
                "@value", value, "@module", module, "@key", key));
            return result;
        }

        /// <summary>The value of a key, null when the key is absent.</summary>
        public string GetConfigurationByKey(string key)
        {
            return GetConfiguration(null, null, key).Select(c => c.ConfigValue).FirstOrDefault();
        }

        public void Dispose()
        {
            m_Db.Dispose();
        }
    }
}
