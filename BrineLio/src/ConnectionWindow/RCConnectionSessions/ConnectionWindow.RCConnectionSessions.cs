/*
 * Declares the contracts behind a remote-connection window: the kinds of session and of
 * connection, a session that connects by gateway or from disk and serves a WebSocket, a hosting
 * site that supplies names, credentials and URLs, a leveled logger, and a container that deletes
 * sessions by connection id.
 */
namespace ConnectionWindow.RCConnectionSessions
{
    public enum ConnectionSessionType
    {
        ImageStream,
        MediaStream,
    }
    /// <summary>
    /// Has no access modifier, so it is internal to its assembly, unlike the public session enum
    /// above.
    /// </summary>
    enum ConnectionType
    {
        GatewayHost,
        GatewayRecording,
        DiskRecording,
    }
    public interface IConnectionSession
    {
        ConnectionSessionType SessionType { get; }
        string ConnectionId { get; }
        /// <summary>
        /// The nullable viewonly gives three states (true, false, or not given), while the
        /// recording variant takes plain booleans.
        /// </summary>
        void ConnectToHostViaGateway(
            string protocol,
            string port,
            string gateway,
            string hostkey,
            string username,
            string password,
            bool? viewonly,
            string sdkRuntimeLicensekey,
            string displayName);
        void ConnectToRecordingSessionViaGateway(
            string protocol,
            string port,
            string gateway,
            string sessionkey,
            bool pausedAfterConnect,
            string username,
            string password,
            string sdkRuntimeLicensekey,
            string displayName);
        void ConnectToRecordingSessionOnDisk(string recordingSessionPath, bool pausedAfterConnect);
        /// <summary>
        /// Returns a Task, so callers can await the WebSocket exchange on the ASP.NET WebSocket
        /// context.
        /// </summary>
        System.Threading.Tasks.Task AcceptWebSocket(System.Web.WebSockets.AspNetWebSocketContext context);
        /// <summary>
        /// Takes a reason string describing why the session ends.
        /// </summary>
        void Close(string reason);
    }
    public interface IConnectionWindowSite
    {
        string GetApplicationName();
        string GetBrandName();
        System.Guid GetWorkstationId();
        /// <summary>
        /// Most site methods take the HTTP context and session state, so their results can differ
        /// per request and per user.
        /// </summary>
        GatewayDefs GetGatewayDefs(System.Web.HttpContextBase httpContext, System.Web.HttpSessionStateBase currentSession);
        string GetUsername(System.Web.HttpContextBase httpContext, System.Web.HttpSessionStateBase currentSession);
        string GetPassword(System.Web.HttpContextBase httpContext, System.Web.HttpSessionStateBase currentSession);
        string GetHostName(System.Web.HttpContextBase httpContext, System.Web.HttpSessionStateBase currentSession, string hostkey);
        string GetSessionName(System.Web.HttpContextBase httpContext, System.Web.HttpSessionStateBase currentSession, string sessionkey);
        string GetDisplayName(System.Web.HttpContextBase httpContext, System.Web.HttpSessionStateBase currentSession);
        bool RequiresAuthorization(System.Web.HttpContextBase httpContext);
        void PostAuthorize(System.Web.HttpContextBase httpContext);
        /// <summary>
        /// Takes only a description id, with no HTTP context, unlike most of the other site
        /// members.
        /// </summary>
        RCDiskPlaybackDescription GetDiskPlaybackDescription(string descriptionId);
        string GetEnduserClientAddr(System.Web.HttpContextBase httpContext, System.Web.HttpSessionStateBase currentSession);
        string GetFullClientUrlForControlSession(System.Web.HttpContextBase httpContext, System.Web.HttpSessionStateBase currentSession, string hostkey, bool viewonly);
        string GetFullClientUrlForRecordingSession(System.Web.HttpContextBase httpContext, System.Web.HttpSessionStateBase currentSession, string sessionkey);
    }
    /// <summary>
    /// Values take default numbers in order, None 0 up to Debug 4.
    /// </summary>
    public enum RCLogLevel
    {
        None,
        Error,
        Warning,
        Info,
        Debug,
    }
    public interface IRCConnectionLogging
    {
        RCLogLevel LogLevel { get; }
        void WriteError(string format, params object[] arguments);
        void WriteDebug(string format, params object[] arguments);
        void WriteInfo(string format, params object[] arguments);
        void WriteWarning(string format, params object[] arguments);
        void WriteException(System.Exception ex);
    }
    /// <summary>
    /// Internal, like ConnectionType, and keyed by the same connection id that sessions expose.
    /// </summary>
    interface IRCConnectionSessionContainer
    {
        void DeleteSession(string connectionId);
    }
}
