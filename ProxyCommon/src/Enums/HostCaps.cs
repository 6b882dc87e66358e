namespace Proxy.Common.Enums
{
    /// <summary>Host capability bits as the database's HostCaps column holds them (ProxyGWLib.HostCaps' values).</summary>
    public enum HostCaps
    {
        /// <summary>Reached through the gateway's network connection (hostcapGatewayEnabled).</summary>
        NetConnect = 0x00000010,
    }
}
