using System.Linq;
using Proxy.Common.Enums;

namespace Proxy.Entity.Web
{
    // Members the host settings pages (HostsController) use.

    public partial class HostSetting
    {
        public HostBoolSettingItem WatermarkMonitors { get; set; }
        public HostBoolSettingItem WatermarkConnections { get; set; }
        public HostIntSettingItem WatermarkSize { get; set; }
        public HostIntSettingItem WatermarkLocation { get; set; }
        public BlankScreenSettingItem BlankScreen { get; set; }
        public HostStringSettingItem BlankScreenMessage { get; set; }
        /// <summary>The blanked screen's colour (0xRRGGBB).</summary>
        public HostIntSettingItem BlankScreenBackground { get; set; }
    }

    public class BlankScreenSettingItem : HostSettingItemBase
    {
        public BlankScreen Value { get; set; }
    }

    public partial class WindowAppearanceSettingItem
    {
        public static explicit operator int(WindowAppearanceSettingItem item) => (int)item.Value;
    }

    public partial class GatewayConfigsItem
    {
        /// <summary>The configured gateways not being deleted; a new one takes this as its ordinal.</summary>
        public int ConfigCount => Value.Count(c => c.DataState != DataState.DELETED);

        /// <summary>
        /// Merges the host's stored gateways into the edited list: a stored gateway missing here is
        /// added unchanged, an unchanged one the host no longer has is dropped; edited, new and
        /// deleted entries stay as they are.
        /// </summary>
        public void MergedConfigs(GatewayConfigCollection stored)
        {
            foreach (GatewayConfig gone in Value.Where(c => c.DataState == DataState.ACTIVE && stored.All(s => s.GatewayKey != c.GatewayKey)).ToList())
                Value.Remove(gone);
            foreach (GatewayConfig cfg in stored.Where(s => Value.All(c => c.GatewayKey != s.GatewayKey)))
                Value.Add(cfg);
        }
    }

    public partial class GatewayConfig
    {
        public GatewayConfig()
        {
            DataState = DataState.ACTIVE;
        }

        /// <summary>ACTIVE as stored on the host, else NEW, MODIFIED, DELETED or CANCELNEW (a test cancelled).</summary>
        public DataState DataState { get; set; }
        public DataState PreCancelDataState { get; set; }
        public GatewayConfigControlMode GatewayControlMode { get; set; }
        public bool EnableApply { get; set; }
        public bool IsAdvancedMode { get; set; }
        public bool IsTSTemplateMode { get; set; }
        public int Transience { get; set; }
    }

    /// <summary>A host's access times for the week: per day its 48 half-hour slots, "tzr" denied and "tzg" granted.</summary>
    public class TimeZoneData
    {
        public string[] Sunday { get; set; }
        public string[] Monday { get; set; }
        public string[] Tuesday { get; set; }
        public string[] Wednesday { get; set; }
        public string[] Thursday { get; set; }
        public string[] Friday { get; set; }
        public string[] Saturday { get; set; }
    }

    public partial class ProxyTSUsersSecurity
    {
        public int TSUsersAccessMask => TSUsersRights?.AccessMask ?? 0;
    }

    public partial class ProxyRemoteHostSecurity
    {
        public int ServicesAccesMask => HostServiceRights?.AccessMask ?? 0;
        public int AdminAccesMask => HostAdminRights?.AccessMask ?? 0;
        public int SettingsAccesMask => HostSettingsRights?.AccessMask ?? 0;
    }
}

namespace Proxy.Entity.Security
{
    public abstract partial class SecurityRights
    {
        public const int READ_DAC = 0x00020000, WRITE_DAC = 0x00040000;
    }
}
