/*
 * Builds the settings model in two stages. The configuration rows are read once, and local parsers
 * turn each known key into a typed setting item; a missing or malformed value falls back to a
 * default instead of throwing. After that, the session's gateway manager adds the settings that
 * the gateway holds.
 */
using System;
using System.Linq;
using Proxy.Common.Enums;
using Proxy.Data;
using Proxy.Entity.Common;
using Proxy.Entity.Web;

namespace BrineLio.Models
{
    public static partial class SessionConfigurationRepository
    {
        /// <summary>The settings pages' model: the console's own settings from the gateway database's configuration rows, the gateway-held ones from the gateway.</summary>
        public static ProxySetting GetGatewaySetting(string locale, string brandName)
        {
            ProxyConfigCollection rows;
            // The data manager is disposed straight after this read, so every helper below
            // searches the in-memory rows and does not query the database again.
            using (var dm = new PrxConfigDataManager())
                rows = dm.GetConfiguration(null, null, null);
            // Takes the first row whose key matches exactly (ordinal, case-sensitive), so with
            // duplicate keys the row order decides. A missing row or a null value yields dflt.
            string V(string key, string dflt = "") => rows.Where(r => r.ConfigKey == key).Select(r => r.ConfigValue).FirstOrDefault() ?? dflt;
            // A missing value or one that is not an integer gives dflt. For example, with no
            // HodPermissionToConnectTimeout row, or a value of "5m", the timeout becomes 300.
            int I(string key, int dflt) { int v; return int.TryParse(V(key), out v) ? v : dflt; }
            // Only the exact text "1" is true; "true", "0", blank or a missing row all give false.
            bool B(string key) => V(key) == "1";
            // Parsing ignores case and also accepts numeric text, so "2" yields the enum value 2
            // even when no member has it. Empty or unknown text yields dflt.
            T E<T>(string key, T dflt) where T : struct { T v; return Enum.TryParse(V(key), true, out v) ? v : dflt; }
            StringSettingItem S(string key, SettingGroup g) => new StringSettingItem(key, g, V(key));

            // The integers for HodPermissionToConnect and HodHostServicesEnabled are cast straight
            // to their enums. HodCurrentUserModeProfile is read from the key HodUserModeProfile.
            // The two profile items hold the raw text, in ProfileId and in Definition.
            var settings = new ProxySetting(locale, brandName)
            {
                GatewaySpecifierInternal = S("GatewaySpecifierInternal", SettingGroup.AccessInternal),
                GatewayProtocolInternal = S("GatewayProtocolInternal", SettingGroup.AccessInternal),
                GatewaySpecifierExternal = S("GatewaySpecifierExternal", SettingGroup.AccessExternal),
                GatewayProtocolExternal = S("GatewayProtocolExternal", SettingGroup.AccessExternal),
                OnDemandAppsUrlMode = new ValueSettingItem<OnDemandAppsMode>("OnDemandAppsMode", SettingGroup.OnDemandAppsUrl, E("OnDemandAppsMode", OnDemandAppsMode.UNKNOWN)),
                OnDemandAppsCustomURL = S("OnDemandAppsCustomURL", SettingGroup.OnDemandAppsUrl),
                HodAdditionalGateways = S("HodAdditionalGateways", SettingGroup.HostOnDemand),
                HodStationName = S("HodStationName", SettingGroup.HostOnDemand),
                HodPermissionToConnect = new ValueSettingItem<HostPermission>("HodPermissionToConnect", SettingGroup.HostOnDemand, (HostPermission)I("HodPermissionToConnect", 1)),
                HodPermissionToConnectTimeout = new IntSettingItem("HodPermissionToConnectTimeout", SettingGroup.HostOnDemand, I("HodPermissionToConnectTimeout", 300)),
                HodLockWorkstationOnDefault = new BoolSettingItem("HodLockWorkstationOnDefault", SettingGroup.HostOnDemand, B("HodLockWorkstationOnDefault"), locale),
                HodJsonDeliveryMode = new ValueSettingItem<HODFileDeliveryMode>("HodJsonDeliveryMode", SettingGroup.HostOnDemand, E("HodJsonDeliveryMode", HODFileDeliveryMode.Dynamic)),
                HodExtensionTag = S("HodExtensionTag", SettingGroup.HostOnDemand),
                HodHostServicesEnabled = new ValueSettingItem<HostServicesEnabled>("HodHostServicesEnabled", SettingGroup.HostOnDemand, (HostServicesEnabled)I("HodHostServicesEnabled", 0)),
                HodContextMode = new ValueSettingItem<HodContextMode>("HodContextMode", SettingGroup.HostOnDemand, E("HodContextMode", HodContextMode.ondemand)),
                HodCurrentUserModeProfile = new ValueSettingItem<HodProfileValue>("HodUserModeProfile", SettingGroup.HostOnDemand, new HodProfileValue { ProfileId = V("HodUserModeProfile") }),
                HodCustomProfile = new ValueSettingItem<HodProfileValue>("HodCustomProfile", SettingGroup.HostOnDemand, new HodProfileValue { Definition = V("HodCustomProfile") }),
                WebConsoleDefaultTableSize = new IntSettingItem("WebConsoleDefaultTableSize", SettingGroup.WebConsole, I("WebConsoleDefaultTableSize", 20)),
                WebConsoleDisplayCustomStyle = new BoolSettingItem("WebConsoleDisplayCustomStyle", SettingGroup.WebConsole, B("WebConsoleDisplayCustomStyle"), locale),
                WebConsoleHideInactiveTab = new BoolSettingItem("WebConsoleHideInactiveTab", SettingGroup.WebConsole, B("WebConsoleHideInactiveTab"), locale),
                WebConsoleGatewayMessage = S("WebConsoleGatewayMessage", SettingGroup.WebConsole),
                WebConsoleShowQuickConnect = new BoolSettingItem("WebConsoleShowQuickConnect", SettingGroup.WebConsole, B("WebConsoleShowQuickConnect"), locale),
                DefaultManagedGroupId = S("DefaultManagedGroupId", SettingGroup.General),
                DefaultManagedGroupName = S("DefaultManagedGroupName", SettingGroup.General),
            };
            // Runs after the initializer, so it receives the object with the database values
            // already set. With no gateway context in the session, the Gateway property throws
            // here, after the database read.
            Gateway.ReadGatewaySettings(settings, locale);
            return settings;
        }
    }
}
