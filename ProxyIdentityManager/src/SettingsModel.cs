/*
 * Builds the settings from two name/value collections. The PIM setting rows are looked up by name
 * in Settings.PIMSettingProperties, and each match converts its string and writes it into the
 * model. The network rows are matched by name against three string properties and stored as they
 * are. Any property with no row keeps its initializer default. When a name appears twice, the
 * later row wins.
 */
using System;

namespace ProxyIdentityManager
{
    /// <summary>The identity manager's settings: PrxPIMSetting rows by their UI names, plus the network lists.</summary>
    public class SettingsModel
    {
        /// <summary>
        /// Startup refuses to start while this is empty, and it trims any trailing slashes before
        /// adding its own.
        /// </summary>
        public string IdentityManagerRoot { get; set; } = "";
        public string WebConsoleRootInternal { get; set; } = "";
        public string WebConsoleRootExternal { get; set; } = "";
        /// <summary>
        /// Startup publishes PIMOperationMode as "domain" when this is true and "azure" otherwise,
        /// so a database with no such row stays in domain mode.
        /// </summary>
        public bool UseLocalDomainAuthentication { get; set; } = true;
        public bool RequireLDAPS { get; set; }
        public bool AllowMasterSingleSignOn { get; set; }
        public bool PreferUPNname { get; set; } = true;
        public bool UseAzureADAuthentication { get; set; }
        public string AzureAD_azureDomain { get; set; } = "";
        public string AzureAD_ClientId { get; set; } = "";
        public string AzureAD_AppKey { get; set; } = "";
        public bool RequireExternalLoginForWC { get; set; }
        public bool ExternalLoginAllowed { get; set; } = true;
        public string LocalNetworkAddresses { get; set; } = "";
        public string LocalNetworkAddressExceptions { get; set; } = "";
        public string TrustedDeviceList { get; set; } = "";

        /// <summary>The authority name users and searches see for the Entra ID tenant.</summary>
        public string AzureAD_AuthorityUIName => AzureAD_azureDomain;

        /// <summary>
        /// Unknown setting names are ignored; a value that does not convert (e.g. "yes" for a
        /// boolean) is logged and leaves the default.
        /// </summary>
        public static SettingsModel Parse(ProxyNameValuePairCollection pimSettings, ProxyNameValuePairCollection networkConfig)
        {
            var model = new SettingsModel();
            foreach (var setting in pimSettings)
            {
                UIProperties property;
                if (!Settings.PIMSettingProperties.TryGetValue(setting.Name, out property))
                    continue;
                try
                {
                    // A null value is passed as "" so that the converter always gets a string.
                    // Only a FormatException is caught here; any other exception from the
                    // converter propagates out of Parse.
                    property.UIPutProp(model, setting.Value ?? "");
                }
                catch (FormatException)
                {
                    LogManager.PrxLog.WriteWarning("SettingsModel: setting {0} has an invalid value '{1}'", setting.Name, setting.Value);
                }
            }
            foreach (var entry in networkConfig)
            {
                switch (entry.Name)
                {
                    // Unlike the PIM settings, these values are not converted, so a null value
                    // replaces the "" default with null.
                    case "LocalNetworkAddresses": model.LocalNetworkAddresses = entry.Value; break;
                    case "LocalNetworkAddressExceptions": model.LocalNetworkAddressExceptions = entry.Value; break;
                    case "TrustedDeviceList": model.TrustedDeviceList = entry.Value; break;
                }
            }
            return model;
        }
    }
}
