/*
 * Wraps an RCConnectionSession and forwards every connect, WebSocket and close call to it
 * unchanged. All connection state lives in that inner session. This class adds only the browser's
 * user agent and a fixed MediaStream session type.
 */
using System.Threading.Tasks;
using System.Web.WebSockets;

namespace ConnectionWindow.RCConnectionSessions
{
    /// <summary>
    /// The session of a media window (a mobile host's screen, ConnectToMediaHost): the connection
    /// and its stream are those of an image-stream session; it keeps the browser's user agent
    /// and reports itself as a media stream.
    /// </summary>
    class RCConnectionMediaSession : IConnectionSession
    {
        /// <summary>
        /// Created once in the constructor and never replaced, so every forwarded call reaches the
        /// same inner session.
        /// </summary>
        private readonly RCConnectionSession Session;

        public RCConnectionMediaSession(string connectionId, string programName, string enduserClientAddr, string remoteUserAgent, IRCConnectionSessionContainer container)
        {
            // The user agent is not passed to the inner session; only this wrapper keeps it.
            Session = new RCConnectionSession(connectionId, programName, enduserClientAddr, container);
            RemoteUserAgent = remoteUserAgent;
            RCConfig.RcLog.WriteInfo("RCConnectionMediaSession[{0}] Created for {1}.", connectionId, remoteUserAgent);
        }

        public string RemoteUserAgent { get; private set; }

        /// <summary>
        /// Constant value. The wrapped session's own type is never consulted.
        /// </summary>
        public ConnectionSessionType SessionType { get { return ConnectionSessionType.MediaStream; } }

        public string ConnectionId { get { return Session.ConnectionId; } }

        public void ConnectToHostViaGateway(string protocol, string port, string gateway, string hostkey, string username, string password, bool? viewonly, string sdkRuntimeLicensekey, string displayName)
        {
            Session.ConnectToHostViaGateway(protocol, port, gateway, hostkey, username, password, viewonly, sdkRuntimeLicensekey, displayName);
        }

        public void ConnectToRecordingSessionViaGateway(string protocol, string port, string gateway, string sessionkey, bool pausedAfterConnect, string username, string password, string sdkRuntimeLicensekey, string displayName)
        {
            Session.ConnectToRecordingSessionViaGateway(protocol, port, gateway, sessionkey, pausedAfterConnect, username, password, sdkRuntimeLicensekey, displayName);
        }

        public void ConnectToRecordingSessionOnDisk(string recordingSessionPath, bool pausedAfterConnect)
        {
            Session.ConnectToRecordingSessionOnDisk(recordingSessionPath, pausedAfterConnect);
        }

        public Task AcceptWebSocket(AspNetWebSocketContext context)
        {
            return Session.AcceptWebSocket(context);
        }

        public void Close(string reason)
        {
            Session.Close(reason);
        }
    }
}
