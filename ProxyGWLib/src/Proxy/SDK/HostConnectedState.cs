namespace Proxy.SDK
{
    /// <summary>State of a HostManager's connection to one host.</summary>
    public enum HostConnectedState
    {
        NotConnected,
        Connecting,
        Connected,
        ConnectFailed,
        AuthenticationFailed
    }
}
