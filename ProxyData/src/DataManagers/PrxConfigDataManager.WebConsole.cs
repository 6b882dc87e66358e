using System.Collections.Generic;
using System.Linq;
using Proxy.Entity.Common;

namespace Proxy.Data
{
    /// <summary>The web console's reads: configuration by module, network lists, root URLs, components and gateway settings.</summary>
    public partial class PrxConfigDataManager
    {
        private const int IdentityManagerComponent = 2;

        /// <summary>The value of a configuration key, null when the key is absent.</summary>
        public string GetConfiguration(string key) => GetConfigurationByKey(key);

        /// <summary>The value of a PIM setting (PrxPIMSetting), null when it is absent.</summary>
        public string GetPIMSettingValue(string name) =>
            m_Db.Query("SELECT SettingValue FROM PrxPIMSetting WHERE SettingName = @name", r => r.IsDBNull(0) ? null : r.GetString(0), "@name", name).FirstOrDefault();

        /// <summary>Gateway addresses and protocols for clients, on-demand apps source, additional HOD gateways.</summary>
        public ProxyConfigCollection GetAccessConfiguration() => GetConfiguration(null, "Access", null);

        /// <summary>The host-on-demand settings (Hod*).</summary>
        public ProxyConfigCollection GetHodConfiguration() => GetConfiguration(null, "HOD", null);

        /// <summary>The console's display settings, with the identity manager's ExternalLoginAllowed (kept in PrxPIMSetting).</summary>
        public ProxyConfigCollection GetWebConsoleConfiguration()
        {
            ProxyConfigCollection result = GetConfiguration(null, "WebConsole", null);
            result.AddRange(Pairs("SELECT SettingName, SettingValue FROM PrxPIMSetting WHERE SettingName = 'ExternalLoginAllowed'", "WebConsole"));
            return result;
        }

        /// <summary>IdentityManagerRoot, WebConsoleRootInternal and WebConsoleRootExternal, as the identity manager's settings hold them.</summary>
        public ProxyConfigCollection GetRootUrlConfiguration()
        {
            var result = new ProxyConfigCollection();
            result.AddRange(Pairs("SELECT SettingName, SettingValue FROM PrxPIMSetting WHERE SettingName IN ('IdentityManagerRoot', 'WebConsoleRootInternal', 'WebConsoleRootExternal') " +
                "AND SettingValue IS NOT NULL AND SettingValue <> '' ORDER BY SettingName", "RootUrl"));
            return result;
        }

        /// <summary>The local network lists of PrxNetworkConfig, empty when unset, in the order ProxyUtils.EvaluateClientIpAddress takes them.</summary>
        public void GetNetworkConfiguration(out string localNetworkAddresses, out string localNetworkAddressExceptions, out string trustedDeviceList)
        {
            Dictionary<string, string> values = Pairs("SELECT ConfigKey, ConfigValue FROM PrxNetworkConfig", null).ToDictionary(c => c.ConfigKey, c => c.ConfigValue ?? string.Empty);
            values.TryGetValue("LocalNetworkAddresses", out localNetworkAddresses);
            values.TryGetValue("LocalNetworkAddressExceptions", out localNetworkAddressExceptions);
            values.TryGetValue("TrustedDeviceList", out trustedDeviceList);
            localNetworkAddresses = localNetworkAddresses ?? string.Empty;
            localNetworkAddressExceptions = localNetworkAddressExceptions ?? string.Empty;
            trustedDeviceList = trustedDeviceList ?? string.Empty;
        }

        /// <summary>One row per component type ("0" gateway server, "1" web console, "2" identity manager) with its PIM API key.</summary>
        public ProxyConfigCollection GetAllComponent()
        {
            var result = new ProxyConfigCollection();
            result.AddRange(Pairs("SELECT CAST(ComponentType AS CHAR), PIMAPIKey FROM PrxComponent ORDER BY ComponentType, InstallDate DESC", "Component"));
            return result;
        }

        /// <summary>The installed identity manager's version, null when none is recorded.</summary>
        public string GetPIMVersion() =>
            m_Db.Scalar("SELECT ComponentVersion FROM PrxComponent WHERE ComponentType = @type ORDER BY InstallDate DESC LIMIT 1", "@type", IdentityManagerComponent) as string;

        public string GetWebAppsVersion() => GetConfigurationByKey("WebAppsVersion");

        /// <summary>"Normal" or "Hosted"; an unset mode is Normal.</summary>
        public string GetOperationMode() => GetConfigurationByKey("OperationMode") ?? "Normal";

        /// <summary>Host on demand is usable when it is both enabled and licensed (as the root site decides).</summary>
        public bool IsHodEnabled()
        {
            ProxyConfigCollection hod = GetHodConfiguration();
            return hod.Any(c => c.ConfigKey == "HodIsEnabled" && c.ConfigValue == "Enabled") && hod.Any(c => c.ConfigKey == "HodIsLicensed" && c.ConfigValue == "Y");
        }

        public bool IsModEnabled() => GetConfigurationByKey("ModIsLicensed") == "Y";

        /// <summary>The gateway's own value of a setting (PrxGatewaySetting, newest gateway first), else the product configuration's.</summary>
        public string GetGatewaySettingValue(string configKey)
        {
            return m_Db.Scalar("SELECT COALESCE((SELECT s.SettingValue FROM PrxGatewaySetting s WHERE s.SettingName = @key ORDER BY s.DateModified DESC LIMIT 1), " +
                "(SELECT c.ConfigValue FROM PrxConfiguration c WHERE c.ConfigKey = @key))", "@key", configKey) as string;
        }

        private IEnumerable<ProxyConfig> Pairs(string sql, string module) =>
            m_Db.Query(sql, r => new ProxyConfig { ConfigKey = r.GetString(0), ConfigValue = r.IsDBNull(1) ? null : r.GetString(1), Module = module });
    }
}
