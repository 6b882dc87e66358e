namespace Proxy.Entity.Web
{
    /// <summary>
    /// One gateway a host is configured to report to, as the host settings page lists it.
    /// </summary>
    public partial class GatewayConfig : BrineLioBase
    {
        public string GatewayDisplayName { get; set; }
        public string GatewayStationSpecifier { get; set; }
        public string GatewayProtocol { get; set; }
        public string GatewayNetworkAddress { get; set; }
        public string GatewayLastStatusStr { get; set; }

        public string GatewayProtocolDisplay { get { return GatewayProtocol; } }

        /// <summary>" (address)" after the protocol, or nothing when no address is known.</summary>
        public string GatewayNetworkAddressDisplay { get { return string.IsNullOrEmpty(GatewayNetworkAddress) ? string.Empty : " (" + GatewayNetworkAddress + ")"; } }

        /// <summary>"(status)" after the gateway's name, or nothing before the first status.</summary>
        public string GatewayLastStatusDisplay { get { return string.IsNullOrEmpty(GatewayLastStatusStr) ? string.Empty : "(" + GatewayLastStatusStr + ")"; } }
    }

    public class GatewayConfigCollection : ProxyCollectionBase<GatewayConfig>
    {
    }
}
