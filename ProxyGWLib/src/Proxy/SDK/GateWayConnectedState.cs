namespace Proxy.SDK
{
    /// <summary>
    /// Link state of a GatewayManager. NotConnected: never connected or the last attempt failed;
    /// Disconnected: the gateway dropped the link or it was closed.
    /// </summary>
    public enum GateWayConnectedState
    {
        NotConnected,
        Connecting,
        Connected,
        /// <summary>The console's name for Connected.</summary>
        CONNECTED = Connected,
        Disconnected
    }
}
