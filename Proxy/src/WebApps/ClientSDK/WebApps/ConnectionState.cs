/*
 * Seven connection states with fixed integer values zero through six.
 */
namespace Proxy.WebApps.ClientSDK.WebApps;

public enum ConnectionState
{
    /// <summary>
    /// Zero, so a default-initialized value reads as NotConnected.
    /// </summary>
    NotConnected = 0,
    Connecting = 1,
    WaitForPermission = 2,
    Connected = 3,
    ConnectFailed = 4,
    Disconnecting = 5,
    Disconnected = 6
}
