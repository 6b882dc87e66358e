using Newtonsoft.Json.Linq;
using Proxy.Common.Enums;
using Proxy.Common.Utils;

namespace BrineLio.Core
{
    /// <summary>
    /// The gateway settings rights the settings pages check (SettingsRights bits): LblN views a page,
    /// EditLblN changes it. Pages with no right of their own (web console, Host on Demand and
    /// access) follow the general settings rights; auto recording follows recording.
    /// </summary>
    public static class Permissions
    {
        public const int Lbl3 = 0x1, EditLbl3 = 0x2;
        public const int Add = 0x20;
        public const int Lbl6 = 0x40, EditLbl7 = 0x80;
        public const int Lbl14 = 0x100, EditLbl5 = 0x200;
        public const int Lbl11 = 0x400, EditLbl8 = 0x800;
        public const int Lbl9 = 0x1000, EditLbl9 = 0x2000;
        public const int Lbl10 = 0x4000, EditLbl10 = 0x8000;
        public const int Lbl29 = Lbl9, EditLbl29 = EditLbl9;
        public const int Lbl25 = Lbl3, EditLbl25 = EditLbl3;
        public const int Lbl27 = Lbl3, EditLbl27 = EditLbl3;
    }

    /// <summary>The polling page's network choices, in PollingNetworkType's order.</summary>
    public enum NetworkOption
    {
        SpecificV4 = PollingNetworkType.BRDIPV4,
        BlockV4 = PollingNetworkType.SCNIPV4,
        LinkLocalV6 = PollingNetworkType.BRDIPV6LL,
        SiteLocalV6 = PollingNetworkType.BRDIPV6SL,
        SpecificV6 = PollingNetworkType.IPV6SGL
    }

    public static class ProxyJsonUtilsConfiguration
    {
        /// <summary>The additional gateways setting, a JSON array of {stationspecifier, protocol}; empty when unset.</summary>
        public static void ParseAdditionalGateways(this ProxyJsonUtils utils, string additionalGateways, ref JArray gateways, ref int count)
        {
            gateways = string.IsNullOrWhiteSpace(additionalGateways) ? new JArray() : JArray.Parse(additionalGateways);
            count = gateways.Count;
        }
    }
}
