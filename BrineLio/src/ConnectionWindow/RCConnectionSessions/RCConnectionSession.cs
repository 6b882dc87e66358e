/*
 * Bridges one remote-control connection, driven through a WebRC instance, with one browser
 * websocket. The Connect* methods only record parameters and store a deferred ConnectionMethod.
 * That method runs when AcceptWebSocket receives the socket. WebRC events are turned into
 * InternalMessage items on an async queue, and a single loop in AcceptWebSocket waits on socket
 * receives, that queue and a one-second timer. The loop dispatches client JSON commands to WebRC
 * and writes queued events back as JSON text or MsgPackUtils binary frames. When the loop ends it
 * cancels its waits, closes WebRC, unsubscribes every handler and removes the session from its
 * container.
 */
using Duende.IdentityModel;
using Nito.AsyncEx;
using Proxy.WebApps.ClientSDK.WebRC;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.WebSockets;

namespace ConnectionWindow.RCConnectionSessions
{
    /// <summary>
    /// Serves exactly one ConnectionId and at most one websocket. Every write to the socket happens
    /// inside the AcceptWebSocket loop or the helpers it awaits, so only one send is in flight at a
    /// time.
    /// </summary>
    class RCConnectionSession : IConnectionSession
    {
        /// <summary>
        /// A tagged record carried on InternalMessagesQ. The constructor overload decides which of
        /// Error, Flag or Value is filled, and ProcessInternalMessage reads only the one that
        /// matches MessageType.
        /// </summary>
        class InternalMessage
        {
            public InternalMessage(InternalMessageType messageType)
            {
                MessageType = messageType;
            }
            public InternalMessage(InternalMessageType messageType, string error)
            {
                MessageType = messageType;
                Error = error;
            }
            public InternalMessage(InternalMessageType messageType, bool flag)
            {
                MessageType = messageType;
                Flag = flag;
            }
            /// <summary>
            /// Overload resolution picks the field: a string argument goes to the Error overload
            /// and a bool to the Flag overload. A string meant as Value must therefore be cast to
            /// object first, as WebR_ClipboardGotString does. Ints and doubles land here boxed.
            /// </summary>
            public InternalMessage(InternalMessageType messageType, object value)
            {
                MessageType = messageType;
                Value = value;
            }
            public InternalMessageType MessageType { get; private set; }
            public string Error { get; private set; }
            public bool Flag { get; private set; }
            public object Value { get; private set; }
            /// <summary>
            /// Each member has a matching branch in ProcessInternalMessage; a member added here
            /// without a branch is dequeued and silently dropped.
            /// </summary>
            public enum InternalMessageType
            {
                SendScreenParameters,
                SendKeyFrame,
                CursorPosUpdate,
                CursorShapeUpdate,
                HostClosedConnection,
                ClientClosedConnection,
                InputControlChanged,
                ClipboardStateChanged,
                ClipboardOperationFinished,
                ClipboardGotString,
                ManagedVisualEffectsChanged,
                SuppressHostConsoleInputChanged,
                BlankHostScreenChanged,
                HostServiceFeaturesChanged,
                SeekComplete,
                PlaybackStateChanged,
                PlaybackSessionLength,
                PlaybackProgress,
            }
        }

        /// <summary>
        /// Period of the loop's timer. Each time it fires, the loop calls ProcessPeriodicTask and
        /// re-arms a new delay.
        /// </summary>
        private const int PERIODIC_TASK_MS = 1000;
        /// <summary>
        /// Idle threshold for pings. With a 1000 ms tick and the last exchange at t=0, the ticks at
        /// t=1..15 do nothing and the tick at t=16 sends a Ping. That Send resets
        /// LastDataExchangeTime, so the next ping is at least another 15 s away.
        /// </summary>
        private const int PING_INTERVAL_SECONDS = 15;

        /// <summary>
        /// Makes the check of ClosedByClient against the assignment of SessionWebSocket atomic. It
        /// also guards the GotFirstScreenParametersChanged and GotFirstKeyFrameRequest handshake
        /// between the WebR thread and the loop.
        /// </summary>
        private object ThisLock = new object();
        /// <summary>
        /// Assigned from outside this class. A SendClipboardFile command is ignored while it is
        /// null, and this class does not dispose it.
        /// </summary>
        public Stream SendClipboardFileStream;
        /// <summary>
        /// Set by the last Connect* call, invoked at most once by AcceptWebSocket, then cleared in
        /// both the success and the failure path.
        /// </summary>
        private Action ConnectionMethod;

        private WebRC WebR;
        /// <summary>
        /// One encoder instance, reused by every GetEncodedUpdates call in OnUpdateScreen.
        /// </summary>
        private ImageEncoder Jpeg85Encoder = new ImageEncoder(new WebCodecInfoJpeg(85));
        /// <summary>
        /// FIFO queue. The producers are the WebR event handlers and Close; the only consumer is
        /// the AcceptWebSocket loop, which takes one item per pass.
        /// </summary>
        private AsyncProducerConsumerQueue<InternalMessage> InternalMessagesQ = new AsyncProducerConsumerQueue<InternalMessage>();
        /// <summary>
        /// Updated when a text frame arrives and after each successful Send. ProcessPeriodicTask
        /// measures idleness from it.
        /// </summary>
        private DateTime LastDataExchangeTime = DateTime.Now;
        /// <summary>
        /// Kept across receive chunks so a multi-byte UTF-8 sequence split between two 4096-byte
        /// reads is still decoded correctly. Passing EndOfMessage as the flush flag resets it at
        /// each message boundary.
        /// </summary>
        private Decoder ClientTextDecoder = Encoding.UTF8.GetDecoder();

        // Ctor
        public RCConnectionSession(string connectionId, string programName, string enduserClientAddr, IRCConnectionSessionContainer container)
        {
            ConnectionId = connectionId;
            Container = container;

            SuccessfullyConnected = false;

            // Create session-specific GUID that will be passed to new WebRC process
            AppSpecificProcessId = Guid.NewGuid();
            WebR = new WebRC(programName, enduserClientAddr, AppSpecificProcessId);

            // Starts as Empty so the first real ScreenParams from WebR compares unequal and is
            // stored.
            CurrentScreenParams = WebRC.ScreenParams.Empty;

            // The two GotFirst flags form the handshake that decides when a key frame may be
            // produced; see WebR_ScreenParametersChanged and OnKeyFrameMsg.
            GotFirstScreenParametersChanged = false;
            GotFirstKeyFrameRequest = false;
            PausedAfterConnect = false;
            ClosedByClient = false;
            CueInProgress = false;
            CurrentPlaybackState = PlaybackState.Idle;

            // Closing removes exactly this list of handlers, so any event added here must also be
            // removed there.
            WebR.ConnectSucceeded += WebR_ConnectSucceeded;
            WebR.ConnectionError += WebR_ConnectionError;
            WebR.Disconnected += WebR_Disconnected;
            WebR.GeneralFailureError += WebR_GeneralFailureError;
            WebR.ScreenParametersChanged += WebR_ScreenParametersChanged;
            WebR.CursorShapeEvent += WebR_CursorShapeEvent;
            WebR.MoveCursorEvent += WebR_MoveCursorEvent;
            WebR.InputControlChanged += WebR_InputControlChanged;
            WebR.ClipboardStateChanged += WebR_ClipboardStateChanged;
            WebR.ClipboardOperationFinished += WebR_ClipboardOperationFinished;
            WebR.ClipboardGotString += WebR_ClipboardGotString;
            WebR.ManagedVisualEffectsChanged += WebR_ManagedVisualEffectsChanged;
            WebR.SuppressHostConsoleInputChanged += WebR_SuppressHostConsoleInputChanged;
            WebR.BlankHostScreenChanged += WebR_BlankHostScreenChanged;
            WebR.HostServiceFeaturesChanged += WebR_HostServiceFeaturesChanged;

            WebR.PlaybackStateChanged += WebR_PlaybackStateChanged;
            WebR.PlaybackSessionLength += WebR_PlaybackSessionLength;
            WebR.PlaybackProgress += WebR_PlaybackProgress;
            WebR.SeekComplete += WebR_SeekComplete;

            RCConfig.RcLog.WriteInfo("RCConnectionSession[{0}] Created.", ConnectionId);
        }

        public ConnectionSessionType SessionType { get { return ConnectionSessionType.ImageStream; } }

        public string ConnectionId { get; }

        /// <summary>
        /// Does not connect. It captures the arguments in ConnectionMethod, which runs when the
        /// websocket is accepted. The port is parsed only then, so a non-numeric port throws inside
        /// AcceptWebSocket's try and closes the socket.
        /// </summary>
        public void ConnectToHostViaGateway(string protocol, string port, string gateway, string hostkey, string username, string password, bool? viewonly, string sdkRuntimeLicensekey, string displayName)
        {
            RCConfig.RcLog.WriteInfo("RCConnectionSession[{0}] Connecting to Host: {1}|{2} - {3}::{4} - {5} viewonly: {6}", ConnectionId, protocol, port, gateway, hostkey, username, viewonly);
            CurrentConnectionParams = new ConnectionParams(ConnectionType.GatewayHost, protocol, gateway, port);

            // A null viewonly counts as false for the local ViewOnly gate. The nullable value
            // itself is still passed unchanged to WebR.
            ViewOnly = viewonly.HasValue ? viewonly.Value : false;

            ConnectionMethod = () =>
            {
                WebR.ConnectToHostViaGateway(protocol, gateway, int.Parse(port), hostkey, username, password, true, viewonly, sdkRuntimeLicensekey, displayName);
            };
        }

        /// <summary>
        /// Deferred exactly like ConnectToHostViaGateway. PausedAfterConnect makes the first
        /// Playing state trigger the cueing logic in WebR_PlaybackStateChanged.
        /// </summary>
        public void ConnectToRecordingSessionViaGateway(string protocol, string port, string gateway, string sessionkey, bool pausedAfterConnect, string username, string password, string sdkRuntimeLicensekey, string displayName)
        {
            RCConfig.RcLog.WriteInfo("RCConnectionSession[{0}] Connecting to Session: {1}|{2} - {3}::{4} - {5}{6}", ConnectionId, protocol, port, gateway, sessionkey, username, pausedAfterConnect ? " (pause after connect)" : "");
            CurrentConnectionParams = new ConnectionParams(ConnectionType.GatewayRecording, protocol, gateway, port);
            PausedAfterConnect = pausedAfterConnect;

            ConnectionMethod = () =>
            {
                WebR.ConnectToRecordingSessionViaGateway(protocol, gateway, int.Parse(port), sessionkey, username, password, true, sdkRuntimeLicensekey, displayName);
            };
        }

        /// <summary>
        /// Deferred local playback. Only the connection type is recorded, so error messages show no
        /// gateway or port.
        /// </summary>
        public void ConnectToRecordingSessionOnDisk(string recordingSessionPath, bool pausedAfterConnect)
        {
            RCConfig.RcLog.WriteInfo("RCConnectionSession[{0}] Connecting to Session on disk{1}: {2}", ConnectionId, pausedAfterConnect ? " (pause after connect)" : "", recordingSessionPath);
            CurrentConnectionParams = new ConnectionParams(ConnectionType.DiskRecording);
            PausedAfterConnect = pausedAfterConnect;

            ConnectionMethod = () =>
            {
                WebR.ConnectToRecordingSessionOnDisk(recordingSessionPath);
            };
        }

        /// <summary>
        /// Chooses who performs cleanup. If a socket is attached, the loop is told to stop and does
        /// the cleanup itself, so it never runs twice. Otherwise cleanup happens here.
        /// ClosedByClient makes a later AcceptWebSocket close the arriving socket at once.
        /// </summary>
        public void Close(string reason)
        {
            RCConfig.RcLog.WriteInfo("RCConnectionSession[{0}] Close received from the Web Client. Reason: {1}", ConnectionId, reason);
            bool wsConnected = false;
            // Under the lock, either AcceptWebSocket has already stored the socket, which this
            // check then sees, or it will later see ClosedByClient. No interleaving misses both.
            lock (ThisLock)
            {
                wsConnected = (SessionWebSocket != null);
                ClosedByClient = true;
            }

            if (wsConnected)
            {
                // If the Websocket is connected the session may be in progress ...
                // ... so send the close directly to the websocket.
                this.InternalMessagesQ.Enqueue(new InternalMessage(InternalMessage.InternalMessageType.ClientClosedConnection));
            }
            else
            {
                // If the Websocket is NOT connected, the session cannot be in progress ...
                // ... so close here.
                WebR.Close();
                Closing();
                this.Container.DeleteSession(this.ConnectionId);
            }
        }

        /// <summary>
        /// Detaches every handler attached in the constructor, so WebR events raised after shutdown
        /// no longer enqueue messages. Both shutdown paths call it right after WebR.Close.
        /// </summary>
        private void Closing()
        {
            RCConfig.RcLog.WriteInfo("RCConnectionSession[{0}] Closing session.", ConnectionId);
            WebR.ConnectSucceeded -= WebR_ConnectSucceeded;
            WebR.ConnectionError -= WebR_ConnectionError;
            WebR.Disconnected -= WebR_Disconnected;
            WebR.GeneralFailureError -= WebR_GeneralFailureError;
            WebR.ScreenParametersChanged -= WebR_ScreenParametersChanged;
            WebR.CursorShapeEvent -= WebR_CursorShapeEvent;
            WebR.MoveCursorEvent -= WebR_MoveCursorEvent;
            WebR.InputControlChanged -= WebR_InputControlChanged;
            WebR.ClipboardStateChanged -= WebR_ClipboardStateChanged;
            WebR.ClipboardOperationFinished -= WebR_ClipboardOperationFinished;
            WebR.ClipboardGotString -= WebR_ClipboardGotString;
            WebR.ManagedVisualEffectsChanged -= WebR_ManagedVisualEffectsChanged;
            WebR.SuppressHostConsoleInputChanged -= WebR_SuppressHostConsoleInputChanged;
            WebR.BlankHostScreenChanged -= WebR_BlankHostScreenChanged;
            WebR.HostServiceFeaturesChanged -= WebR_HostServiceFeaturesChanged;
            WebR.PlaybackStateChanged -= WebR_PlaybackStateChanged;
            WebR.PlaybackSessionLength -= WebR_PlaybackSessionLength;
            WebR.PlaybackProgress -= WebR_PlaybackProgress;
            WebR.SeekComplete -= WebR_SeekComplete;
        }

        /// <summary>
        /// SuccessfullyConnected only chooses the wording in WebR_GeneralFailureError:
        /// "Disconnected" after success, "Unable to connect" before it.
        /// </summary>
        private void WebR_ConnectSucceeded(object sender, EventArgs e)
        {
            RCConfig.RcLog.WriteInfo("RCConnectionSession[{0}] Connection to Host Succeeded.", ConnectionId);
            SuccessfullyConnected = true;
        }

        /// <summary>
        /// Only records WebRError and enqueues nothing. The client sees the text when it asks for
        /// the connection state (the ConnectionError branch). Without an inner exception, any
        /// earlier WebRError is left as it was.
        /// </summary>
        private void WebR_ConnectionError(object sender, EventErrorArgs e)
        {
            RCConfig.RcLog.WriteError("RCConnectionSession[{0}] Connection to Host got 'Connection Error'. Error: {1}, Error code: {2}", ConnectionId, e.InnerException, e.ErrorCode.HasValue ? e.ErrorCode.Value.ToString() : "unknown");
            if (e.InnerException != null)
            {
                WebRError = string.Format("Unable to connect to {0}, Error: {1}", CurrentConnectionParams.HasValue ? CurrentConnectionParams.Value.ToString() : "unknown", e.InnerException.Message);
            }
        }

        /// <summary>
        /// Precedence of the error text: the inner exception's message and HResult first. Next
        /// comes a non-zero ErrorCode, and only while WebRError is still empty. Otherwise the
        /// earlier WebRError is kept. Example: no inner exception, ErrorCode 5, WebRError null,
        /// connected, gives "Disconnected: Error code: 0x00000005.". HostClosedConnection is
        /// enqueued in every case, even when the error text is null.
        /// </summary>
        private void WebR_GeneralFailureError(object sender, EventErrorArgs e)
        {
            RCConfig.RcLog.WriteError("RCConnectionSession[{0}] Connection to Host got 'General Failure Error'. Error: {1}, Error code: {2}", ConnectionId, e.InnerException, e.ErrorCode.HasValue ? e.ErrorCode.Value.ToString() : "unknown");
            if (SuccessfullyConnected)
            {
                // GeneralFailureError was called and we were connected --> some error after we connect
                if (e.InnerException != null)
                {
                    // X8 prints the value as eight upper-case hex digits, zero-padded, so 5
                    // becomes 00000005.
                    WebRError = string.Format("Disconnected: {0} (Error code: 0x{1:X8}).", e.InnerException.Message, e.InnerException.HResult);
                }
                if (string.IsNullOrEmpty(WebRError))
                {
                    if (e.ErrorCode.HasValue)
                    {
                        if (e.ErrorCode.Value != 0)
                        {
                            WebRError = string.Format("Disconnected: Error code: 0x{0:X8}.", e.ErrorCode.Value);
                        }
                    }
                }
            }
            else
            {
                // GeneralFailureError was called without being connected --> couldnt connect
                if (e.InnerException != null)
                {
                    WebRError = string.Format("Unable to connect, Error: {0} (Error code: 0x{1:X8}).", e.InnerException.Message, e.InnerException.HResult);
                }
                if (string.IsNullOrEmpty(WebRError))
                {
                    if (e.ErrorCode.HasValue)
                    {
                        if (e.ErrorCode.Value != 0)
                        {
                            WebRError = string.Format("Unable to connect, Error: 0x{0:X8}.", e.ErrorCode.Value);
                        }
                    }
                }
            }
            this.InternalMessagesQ.Enqueue(new InternalMessage(InternalMessage.InternalMessageType.HostClosedConnection, WebRError));
        }

        /// <summary>
        /// Same precedence as WebR_GeneralFailureError, except that the code-only branch also
        /// includes e.ErrorMessage. An ErrorCode of 0 adds no text. The client is always notified
        /// through HostClosedConnection.
        /// </summary>
        private void WebR_Disconnected(object sender, EventErrorArgs e)
        {
            RCConfig.RcLog.WriteInfo("RCConnectionSession[{0}] Connection to Host got Disconnected. Error: {1}, Error code: {2}", ConnectionId, e.InnerException, e.ErrorCode.HasValue ? e.ErrorCode.Value.ToString() : "unknown");
            if (e.InnerException != null)
            {
                WebRError = string.Format("Disconnected: {0} (Error code: 0x{1:X8}).", e.InnerException.Message, e.InnerException.HResult);
            }
            if (string.IsNullOrEmpty(WebRError))
            {
                if (e.ErrorCode.HasValue)
                {
                    if (e.ErrorCode.Value != 0)
                    {
                        WebRError = string.Format("Disconnected: {0} (Error code: 0x{1:X8}).", e.ErrorMessage, e.ErrorCode.Value);
                    }
                }
            }
            this.InternalMessagesQ.Enqueue(new InternalMessage(InternalMessage.InternalMessageType.HostClosedConnection, WebRError));
        }

        /// <summary>
        /// Decides whether a key frame must follow. The first params after an early key-frame
        /// request (one that OnKeyFrameMsg deferred) send one. Later, only params that differ from
        /// CurrentScreenParams send one, and only once a key frame has been requested. The params
        /// themselves are forwarded every time, changed or not.
        /// </summary>
        private void WebR_ScreenParametersChanged(object sender, WebRC.ScreenParams e)
        {
            bool sendKeyFrame = false;
            lock (ThisLock)
            {
                if (!GotFirstScreenParametersChanged)
                {
                    GotFirstScreenParametersChanged = true;
                    if (GotFirstKeyFrameRequest)
                    {
                        sendKeyFrame = true;
                    }
                }
                if (!CurrentScreenParams.Equals(e))
                {
                    CurrentScreenParams = e;
                    if (GotFirstKeyFrameRequest)
                    {
                        sendKeyFrame = true;
                    }
                }
            }
            // Enqueued after leaving the lock and before SendKeyFrame. The FIFO queue therefore
            // delivers the new dimensions to the client ahead of the key frame built for them.
            this.InternalMessagesQ.Enqueue(new InternalMessage(InternalMessage.InternalMessageType.SendScreenParameters, e));
            if (sendKeyFrame)
            {
                this.InternalMessagesQ.Enqueue(new InternalMessage(InternalMessage.InternalMessageType.SendKeyFrame));
            }
        }

        /// <summary>
        /// Carries no coordinates. The consumer reads WebR's current position when it dequeues, so
        /// several queued updates each send the latest value.
        /// </summary>
        private void WebR_MoveCursorEvent(object sender, EventArgs e)
        {
            this.InternalMessagesQ.Enqueue(new InternalMessage(InternalMessage.InternalMessageType.CursorPosUpdate));
        }

        /// <summary>
        /// The monitor argument is not forwarded; SendCurrentCursorShape asks WebR for the current
        /// shape at send time.
        /// </summary>
        private void WebR_CursorShapeEvent(object sender, int monitor)
        {
            this.InternalMessagesQ.Enqueue(new InternalMessage(InternalMessage.InternalMessageType.CursorShapeUpdate));
        }

        /// <summary>
        /// The bool is discarded and the consumer queries WebR.HasInputControl when sending, so the
        /// client gets the state current at dequeue time.
        /// </summary>
        private void WebR_InputControlChanged(object sender, bool e)
        {
            this.InternalMessagesQ.Enqueue(new InternalMessage(InternalMessage.InternalMessageType.InputControlChanged));
        }

        /// <summary>
        /// The bool lands in Flag, but ProcessInternalMessage re-queries WebR.HasClipboard rather
        /// than reading it.
        /// </summary>
        private void WebR_ClipboardStateChanged(object sender, bool e)
        {
            this.InternalMessagesQ.Enqueue(new InternalMessage(InternalMessage.InternalMessageType.ClipboardStateChanged, e));
        }

        private void WebR_ClipboardOperationFinished(object sender, EventArgs e)
        {
            this.InternalMessagesQ.Enqueue(new InternalMessage(InternalMessage.InternalMessageType.ClipboardOperationFinished));
        }

        private void WebR_ClipboardGotString(object sender, string e)
        {
            // The object cast selects the Value overload; a plain string would be stored as Error
            // and read back as null.
            this.InternalMessagesQ.Enqueue(new InternalMessage(InternalMessage.InternalMessageType.ClipboardGotString, (object)e));
        }

        /// <summary>
        /// Unlike the clipboard and input-control events, these three forward the bool in Flag, and
        /// the consumer sends exactly that value.
        /// </summary>
        private void WebR_ManagedVisualEffectsChanged(object sender, bool e)
        {
            this.InternalMessagesQ.Enqueue(new InternalMessage(InternalMessage.InternalMessageType.ManagedVisualEffectsChanged, e));
        }

        private void WebR_SuppressHostConsoleInputChanged(object sender, bool e)
        {
            this.InternalMessagesQ.Enqueue(new InternalMessage(InternalMessage.InternalMessageType.SuppressHostConsoleInputChanged, e));
        }

        private void WebR_BlankHostScreenChanged(object sender, bool e)
        {
            this.InternalMessagesQ.Enqueue(new InternalMessage(InternalMessage.InternalMessageType.BlankHostScreenChanged, e));
        }

        private void WebR_HostServiceFeaturesChanged(object sender, WebRC.HostServiceFeatures e)
        {
            this.InternalMessagesQ.Enqueue(new InternalMessage(InternalMessage.InternalMessageType.HostServiceFeaturesChanged, e));
        }

        /// <summary>
        /// Cueing hides the automatic rewind from the client. Example with PausedAfterConnect set:
        /// Playing is recorded, the flag is cleared, cueing starts and Seek(0) is issued, with
        /// nothing forwarded. A following Seeking is only recorded. A Paused arriving while the
        /// current state is Seeking ends cueing and is forwarded, so the client first sees Paused.
        /// </summary>
        private void WebR_PlaybackStateChanged(object sender, PlaybackState e)
        {
            if (PausedAfterConnect && e == PlaybackState.Playing)
            {
                PausedAfterConnect = false;
                CueInProgress = true;
                CurrentPlaybackState = e;
                WebR.Seek(0); //Call WebRC directly (dont go thru proxy) to avoid this transition going to client
                return;
            }

            // Every event during cueing other than that final Paused updates CurrentPlaybackState
            // and is swallowed.
            if (CueInProgress)
            {
                // We already began cueing which means we're already Seeking to the start
                if (CurrentPlaybackState == PlaybackState.Seeking && e == PlaybackState.Paused)
                {
                    // This is the 2nd Pause event (caused by our Seek to beginning), so now cueing is complete
                    CueInProgress = false;
                }
                else
                {
                    CurrentPlaybackState = e;
                    return;
                }
            }

            CurrentPlaybackState = e;
            // Sent as int, so it goes through the object overload, and ProcessInternalMessage
            // unboxes it with (int).
            this.InternalMessagesQ.Enqueue(new InternalMessage(InternalMessage.InternalMessageType.PlaybackStateChanged, (int)e));
        }

        /// <summary>
        /// Length and progress pass straight through as boxed doubles, including during cueing.
        /// </summary>
        private void WebR_PlaybackSessionLength(object sender, double e)
        {
            this.InternalMessagesQ.Enqueue(new InternalMessage(InternalMessage.InternalMessageType.PlaybackSessionLength, e));
        }

        private void WebR_PlaybackProgress(object sender, double e)
        {
            this.InternalMessagesQ.Enqueue(new InternalMessage(InternalMessage.InternalMessageType.PlaybackProgress, e));
        }

        private void WebR_SeekComplete(object sender, EventArgs e)
        {
            this.InternalMessagesQ.Enqueue(new InternalMessage(InternalMessage.InternalMessageType.SeekComplete));
        }

        /// <summary>
        /// Runs for the whole life of the websocket. It attaches the socket or rejects it if Close
        /// came first, starts the deferred connection, then multiplexes client frames, queued WebR
        /// events and the periodic tick until the socket closes, the client closes, or a protocol
        /// message requests it. The final cleanup runs only after the loop.
        /// </summary>
        public async Task AcceptWebSocket(AspNetWebSocketContext context)
        {
            RCConfig.RcLog.WriteInfo("RCConnectionSession[{0}] Accepting websocket connection from: {1}", ConnectionId, context.Origin);
            bool Already_disconnected = false;
            lock (ThisLock)
            {
                if (ClosedByClient)
                {
                    Already_disconnected = true;
                }
                else
                {
                    SessionWebSocket = context.WebSocket;
                }
            }
            // Close has already cleaned up and removed the session, so only the new socket needs
            // closing here.
            if (Already_disconnected)
            {
                RCConfig.RcLog.WriteError("RCConnectionSession[{0}] Accepting websocket connection: Already closed by client.", ConnectionId);
                await this.CloseWebsocketConnection(context.WebSocket);
                return;
            }

            // Without a prior Connect* call there is nothing to connect to, so the socket is
            // closed at once.
            if (this.ConnectionMethod != null)
            {
                try
                {
                    this.ConnectionMethod();
                }
                catch (Exception ex)
                {
                    // Cleared before closing so the same failing method cannot be invoked again.
                    this.ConnectionMethod = null;
                    RCConfig.RcLog.WriteError("RCConnectionSession[{0}]. Exception in calling of connection method.", ConnectionId);
                    RCConfig.RcLog.WriteException(ex);
                    await this.CloseWebsocketConnection(context.WebSocket);
                    return;
                }
                this.ConnectionMethod = null;
            }
            else
            {
                RCConfig.RcLog.WriteError("RCConnectionSession[{0}] Accepting websocket connection: There is no defined method of connection to the Gateway.", ConnectionId);
                await this.CloseWebsocketConnection(context.WebSocket);
                return;
            }


            // While the connection is open ...
            ArraySegment<byte> receiveBuffer = WebSocket.CreateServerBuffer(4096);
            // One token covers all three pending waits, so a single Cancel after the loop releases
            // the outstanding receive, queue wait and delay.
            CancellationTokenSource canceller = new CancellationTokenSource();
            Task timeoutTask = Task.Delay(PERIODIC_TASK_MS, canceller.Token);
            // Each task is replaced only after it has completed. That keeps at most one
            // ReceiveAsync outstanding, which a .NET WebSocket requires.
            Task<WebSocketReceiveResult> wsReceiveTask = SessionWebSocket.ReceiveAsync(receiveBuffer, canceller.Token);
            Task<bool> qInternalMessagesAvailTask = InternalMessagesQ.OutputAvailableAsync(canceller.Token);

            try
            {
                while (SessionWebSocket.State == WebSocketState.Open)
                {
                    // Several tasks may be complete at once. They are handled in a fixed order
                    // within one pass: socket input, then one queued message, then the timer.
                    await Task.WhenAny(wsReceiveTask, qInternalMessagesAvailTask, timeoutTask);
                    if (wsReceiveTask.IsCompleted)
                    {
                        // If websocket received a message proccess it ...
                        WebSocketReceiveResult receiveResult = await wsReceiveTask;
                        // A false result comes only from a Close frame, after the socket has
                        // already been closed.
                        bool keepGoing = await ProcessWebSocketReceiveResult(receiveResult, receiveBuffer);
                        if (!keepGoing)
                        {
                            break;
                        }
                        wsReceiveTask = SessionWebSocket.ReceiveAsync(receiveBuffer, canceller.Token);
                    }
                    if (qInternalMessagesAvailTask.IsCompleted)
                    {
                        if (await qInternalMessagesAvailTask)
                        {
                            // If there is a message coming from the WebR library process it ...
                            InternalMessage imsg = InternalMessagesQ.Dequeue();
                            // A false result means Close(reason) was called while the socket was
                            // attached; breaking here leads to the shared cleanup below.
                            bool keepGoing = await ProcessInternalMessage(imsg);
                            if (!keepGoing)
                            {
                                break;
                            }
                        }
                        qInternalMessagesAvailTask = InternalMessagesQ.OutputAvailableAsync(canceller.Token);
                    }

                    if (timeoutTask.IsCompleted)
                    {
                        // Task timeout
                        await timeoutTask;
                        await ProcessPeriodicTask(context.WebSocket);
                        timeoutTask = Task.Delay(PERIODIC_TASK_MS, canceller.Token);
                    }
                }
            }
            catch (Exception ex)
            {
                RCConfig.RcLog.WriteError("RCConnectionSession[{0}]. Exception in communication event loop.", ConnectionId);
                RCConfig.RcLog.WriteException(ex);
                await this.CloseWebsocketConnection(SessionWebSocket);
            }

            RCConfig.RcLog.WriteInfo("RCConnectionSession[{0}] Cleaning up session.", ConnectionId);

            // Cancels the receive, queue and delay tasks still pending; their results are not
            // observed.
            canceller.Cancel();
            WebR.Close();
            // Cleanup
            Closing();

            // Remove from container
            this.Container.DeleteSession(this.ConnectionId);

            // Nulling the socket turns any later Send into a no-op.
            this.SessionWebSocket = null;
        }

        /// <summary>
        /// Returns false only for a Close frame. Binary frames are ignored and return true. Text
        /// frames are decoded, reassembled if needed, parsed as JSON and dispatched on their type
        /// field. Unexpected content throws, and the caller's catch ends the session.
        /// </summary>
        private async Task<bool> ProcessWebSocketReceiveResult(WebSocketReceiveResult receiveResult, ArraySegment<byte> receiveBuffer)
        {
            if (receiveResult.MessageType == WebSocketMessageType.Close)
            {
                RCConfig.RcLog.WriteInfo("RCConnectionSession[{0}] Websocket connection closed by peer.", ConnectionId);
                await this.CloseWebsocketConnection(SessionWebSocket);
                return false;
            }

            if (receiveResult.MessageType == WebSocketMessageType.Text)
            {
                // Any text chunk, even a partial one, counts as activity and postpones the next
                // ping.
                this.LastDataExchangeTime = DateTime.Now;
                int rxcharCount = ClientTextDecoder.GetCharCount(receiveBuffer.Array, 0, receiveResult.Count, receiveResult.EndOfMessage);
                char[] rxchars = new char[rxcharCount];
                ClientTextDecoder.GetChars(receiveBuffer.Array, 0, receiveResult.Count, rxchars, 0, receiveResult.EndOfMessage);
                string rxmsg = new string(rxchars);

                // Reassembly example: 10000 bytes arrive as 4096 (not final), 4096 (not final) and
                // 1808 (final). The first chunk creates the builder and the second appends to it.
                // The third appends, yields the full text and resets the builder. A single final
                // chunk with no builder skips this block.
                if (LastMessageFromClient != null || !receiveResult.EndOfMessage)
                {
                    if (LastMessageFromClient == null)
                    {
                        LastMessageFromClient = new StringBuilder(rxmsg);
                        return true; //more to come
                    }
                    else if (receiveResult.EndOfMessage)
                    {
                        LastMessageFromClient.Append(rxmsg);
                        rxmsg = LastMessageFromClient.ToString();
                        LastMessageFromClient = null;
                    }
                    else
                    {
                        LastMessageFromClient.Append(rxmsg);
                        return true; //more to come
                    }
                }                

                Dictionary<string, dynamic> rcjsonMsg = null;
                // Invalid JSON is reported to the client as LastOperationFailed and the session
                // keeps running. Other exception types propagate and end the session.
                try
                {
                    rcjsonMsg = new JavaScriptSerializer().Deserialize<Dictionary<string, dynamic>>(rxmsg);
                }
                catch (ArgumentException ex) //invalid JSON
                {
                    RCConfig.RcLog.WriteError("RCConnectionSession[{0}]. Exception in parsing JSON string from the client.", ConnectionId);
                    RCConfig.RcLog.WriteException(ex);

                    string fyitxt = new JavaScriptSerializer().Serialize(new LastOperationFailed("Last operation failed. If it was Send Clipboard, make sure you are not sending more than 1MB of text."));
                    await this.Send(WebSocketMessageType.Text, Encoding.UTF8.GetBytes(fyitxt));

                    return true;
                }

                // A message without a type field is treated as fatal to the session, not as a
                // failed operation.
                if (!rcjsonMsg.ContainsKey(RCProtocol.MSG_TYPE_NAME))
                {
                    throw new RCSessionProtocolException(string.Format("RCConnectionSession[{0}] Error parsing message from the client code. No 'message type'.", ConnectionId));
                }
                // The type must be a number that maps to RCMSGTYPE. An unknown value reaches
                // default and throws. Fields read below with rcjsonMsg[...] must be present, or
                // the lookup throws and the session ends.
                switch ((RCProtocol.RCMSGTYPE)rcjsonMsg[RCProtocol.MSG_TYPE_NAME])
                {
                    case RCProtocol.RCMSGTYPE.Start:
                        OnStartMsg();
                        break;

                    case RCProtocol.RCMSGTYPE.ManageVisualEffects:
                        OnManageVisualEffects((bool)rcjsonMsg["manage"]);
                        break;

                    case RCProtocol.RCMSGTYPE.SuppressHostConsoleInput:
                        OnSuppressHostConsoleInput((bool)rcjsonMsg["suppress"]);
                        break;

                    case RCProtocol.RCMSGTYPE.BlankHostScreen:
                        OnBlankHostScreen((bool)rcjsonMsg["blank"]);
                        break;

                    // Awaited inline, so key-frame data is written before the next client frame is
                    // read.
                    case RCProtocol.RCMSGTYPE.KeyFrame:
                        await OnKeyFrameMsg();
                        break;

                    case RCProtocol.RCMSGTYPE.Stop:
                        // intentionally do nothing
                        break;

                    case RCProtocol.RCMSGTYPE.ScreenParams:
                        // intentionally do nothing
                        break;

                    case RCProtocol.RCMSGTYPE.ScreenData:
                        // intentionally do nothing
                        break;

                    // Pushes whatever updates WebR has encoded and always finishes with
                    // FinishedUpdates.
                    case RCProtocol.RCMSGTYPE.UpdateScreen:
                        await OnUpdateScreen();
                        break;

                    // Silent grab, as opposed to the non-silent grab in OnStartMsg. Both are
                    // skipped in view-only sessions.
                    case RCProtocol.RCMSGTYPE.GrabInput:
                        if (!ViewOnly)
                        {
                            WebR.TakeInputControl(takeSilently: true);
                        }
                        break;

                    // Not gated by ViewOnly: releasing input is always allowed.
                    case RCProtocol.RCMSGTYPE.ReleaseInput:
                        WebR.ReleaseInputControl();
                        break;

                    case RCProtocol.RCMSGTYPE.HasInput:
                        // intentionally do nothing
                        break;

                    // The text comes back later via WebR_ClipboardGotString and the queue, not as
                    // this call's result.
                    case RCProtocol.RCMSGTYPE.GetClipboardString:
                        await WebR.GetClipboardString();
                        break;

                    case RCProtocol.RCMSGTYPE.SendClipboardString:
                        await WebR.SendClipboardString((string)rcjsonMsg["clipboard_string"]);
                        break;

                    // Uses the externally supplied stream; if none has been set, the command is
                    // silently ignored.
                    case RCProtocol.RCMSGTYPE.SendClipboardFile:
                        if (SendClipboardFileStream != null)
                        {
                            await WebR.SendClipboardFile(SendClipboardFileStream, (string)rcjsonMsg["filename"], (uint)(int)rcjsonMsg["attributes"]);
                        }
                        break;

                    // All keyboard and mouse input is dropped when ViewOnly is true.
                    case RCProtocol.RCMSGTYPE.KeyEvent:
                        if (!ViewOnly)
                        {
                            WebRC.KeyboardEventType ktype = (WebRC.KeyboardEventType)rcjsonMsg["type"];
                            OnKeyboardEvent(ktype, (int)rcjsonMsg["key"]);
                        }
                        break;

                    case RCProtocol.RCMSGTYPE.KeyEventWithScanCode:
                        if (!ViewOnly)
                        {
                            WebRC.KeyboardEventType stype = (WebRC.KeyboardEventType)rcjsonMsg["type"];
                            OnKeyboardEventWithScanCode(stype, (int)rcjsonMsg["key"], (int)rcjsonMsg["scan"]);
                        }
                        break;

                    case RCProtocol.RCMSGTYPE.MouseEvent:
                        if (!ViewOnly)
                        {
                            // The coordinate, delta and flags values are passed on as the
                            // deserializer produced them, without conversion here.
                            WebR.OnMouseEvent((WebRC.MouseEventType)rcjsonMsg["type"], (WebRC.MouseButton)rcjsonMsg["button"], rcjsonMsg["x"], rcjsonMsg["y"], rcjsonMsg["delta"], rcjsonMsg["flags"]);
                        }
                        break;

                    case RCProtocol.RCMSGTYPE.GetConnectionState:
                        await OnGetConnectionState();
                        break;

                    case RCProtocol.RCMSGTYPE.Pong:
                        // not used on server
                        break;

                    case RCProtocol.RCMSGTYPE.Pause:
                        WebR.Pause();
                        break;

                    case RCProtocol.RCMSGTYPE.Resume:
                        WebR.Resume();
                        break;

                    case RCProtocol.RCMSGTYPE.ChangePlaybackSpeed:
                        WebR.ChangePlaybackSpeed((double)rcjsonMsg["playback_speed"]);
                        break;

                    case RCProtocol.RCMSGTYPE.Seek:
                        WebR.Seek((double)rcjsonMsg["playback_position"]);
                        break;

                    // Acts only when playback has Stopped. It re-arms PausedAfterConnect and
                    // resumes, so the next Playing state triggers the same seek-to-start-and-pause
                    // cueing as a fresh connection. In any other state it is ignored.
                    case RCProtocol.RCMSGTYPE.Rewind:
                        if (CurrentPlaybackState == PlaybackState.Stopped)
                        {
                            // Flag resume after connect to get cueing behavior
                            PausedAfterConnect = true;
                            WebR.Resume();
                        }
                        break;

                    case RCProtocol.RCMSGTYPE.SetView:
                        WebR.SetView((int)rcjsonMsg["monitor"]);
                        break;

                    default:
                        throw new RCSessionProtocolException($"RCConnectionSession[{ConnectionId}] Error parsing message from the client code. Wrong 'message type': {rcjsonMsg[RCProtocol.MSG_TYPE_NAME]}.");
                }
            }
            // Reached for every fully handled text message and for binary frames, which are
            // ignored.
            return true;
        }

        /// <summary>
        /// Sends a Ping only after more than PING_INTERVAL_SECONDS without traffic; see the worked
        /// example at that constant.
        /// </summary>
        private async Task ProcessPeriodicTask(WebSocket webSocket)
        {
            TimeSpan idleTime = DateTime.Now - LastDataExchangeTime;
            if (idleTime > TimeSpan.FromSeconds(PING_INTERVAL_SECONDS))
            {
                string pingMsg = new JavaScriptSerializer().Serialize(new RCMessage(RCProtocol.RCMSGTYPE.Ping));
                await this.Send(WebSocketMessageType.Text, Encoding.UTF8.GetBytes(pingMsg));
            }
        }

        /// <summary>
        /// Logs and swallows failures, so closing a socket that is already closed or aborted never
        /// blocks the cleanup that follows.
        /// </summary>
        private async Task CloseWebsocketConnection(WebSocket sessionWebSocket)
        {
            RCConfig.RcLog.WriteInfo("RCConnectionSession[{0}] Close websocket connection.", ConnectionId);
            try
            {
                await sessionWebSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
            }
            catch (Exception ex)
            {
                RCConfig.RcLog.WriteError("RCConnectionSession[{0}]. Exception closing websocket connection.", ConnectionId);
                RCConfig.RcLog.WriteException(ex);
            }
        }

        /// <summary>
        /// Translates one queued WebR event into outgoing frames: JSON text for structured data,
        /// MsgPackUtils binary frames for flags and cursor data. Returns false only for
        /// ClientClosedConnection, which ends the loop.
        /// </summary>
        private async Task<bool> ProcessInternalMessage(InternalMessage imsg)
        {
            switch (imsg.MessageType)
            {
                case InternalMessage.InternalMessageType.SendScreenParameters:
                    await SendScreenParameters((WebRC.ScreenParams)imsg.Value);
                    break;

                case InternalMessage.InternalMessageType.SendKeyFrame:
                    await OnKeyFrameMsg();
                    break;

                case InternalMessage.InternalMessageType.CursorPosUpdate:
                    await SendCurrentCursorPostion();
                    break;

                case InternalMessage.InternalMessageType.CursorShapeUpdate:
                    await SendCurrentCursorShape();
                    break;

                case InternalMessage.InternalMessageType.HostClosedConnection:
                    // The error text may be null. The socket stays open after this notice; the
                    // session ends only when the client closes it or calls Close.
                    RCFYIError fyMsg = new RCFYIError(imsg.Error);
                    string fyMsgTxt = new JavaScriptSerializer().Serialize(fyMsg);
                    await this.Send(WebSocketMessageType.Text, Encoding.UTF8.GetBytes(fyMsgTxt));
                    break;

                case InternalMessage.InternalMessageType.ClientClosedConnection:
                    return false;

                case InternalMessage.InternalMessageType.InputControlChanged:
                    // Sends WebR's current input-control state, not the value carried by the
                    // event.
                    byte[] messageInputControlBuffer = MsgPackUtils.PackMessageWithFlag(RCProtocol.RCMSGTYPE.HasInput, WebR.HasInputControl());
                    await this.Send(WebSocketMessageType.Binary, messageInputControlBuffer);
                    break;

                case InternalMessage.InternalMessageType.ClipboardStateChanged:
                    byte[] messageClipboardBuffer = MsgPackUtils.PackMessageWithFlag(RCProtocol.RCMSGTYPE.ClipboardStateChanged, WebR.HasClipboard());
                    await this.Send(WebSocketMessageType.Binary, messageClipboardBuffer);
                    break;

                case InternalMessage.InternalMessageType.ClipboardOperationFinished:
                    RCMessage clipboardOpFinished = new RCMessage(RCProtocol.RCMSGTYPE.ClipboardOperationFinished);
                    string clipboardOpFinishedMsg = new JavaScriptSerializer().Serialize(clipboardOpFinished);
                    await this.Send(WebSocketMessageType.Text, Encoding.UTF8.GetBytes(clipboardOpFinishedMsg));
                    break;

                case InternalMessage.InternalMessageType.ClipboardGotString:
                    try
                    {
                        RCClipboardGotString clipboardString = new RCClipboardGotString((string)imsg.Value);
                        string clipboardStringMsg = new JavaScriptSerializer().Serialize(clipboardString);
                        await this.Send(WebSocketMessageType.Text, Encoding.UTF8.GetBytes(clipboardStringMsg));
                    }
                    catch (Exception ex)
                    {
                        // Only these two serialization failures are reported to the client;
                        // anything else is rethrown and ends the session through the loop's catch.
                        if (ex is ArgumentException || ex is InvalidOperationException) //serialization failed.  Probably the string was too long
                        {
                            RCConfig.RcLog.WriteError("RCConnectionSession[{0}]. Exception in serializing JSON string from the server.", ConnectionId);
                            RCConfig.RcLog.WriteException(ex);

                            string fyitxt = new JavaScriptSerializer().Serialize(new LastOperationFailed("Last operation failed. If it was Get Clipboard, note that there is a limit of 1024KB of text per transfer."));
                            await this.Send(WebSocketMessageType.Text, Encoding.UTF8.GetBytes(fyitxt));
                        }
                        else
                        {
                            throw; //unexpected exception
                        }
                    }
                    break;

                case InternalMessage.InternalMessageType.ManagedVisualEffectsChanged:
                    // The flag frames for these three settings carry the value WebR reported in
                    // the event.
                    byte[] messageManageVisualEffectsBuffer = MsgPackUtils.PackMessageWithFlag(RCProtocol.RCMSGTYPE.ManageVisualEffects, imsg.Flag);
                    await this.Send(WebSocketMessageType.Binary, messageManageVisualEffectsBuffer);
                    break;

                case InternalMessage.InternalMessageType.SuppressHostConsoleInputChanged:
                    byte[] messageSuppressHostConsoleInputBuffer = MsgPackUtils.PackMessageWithFlag(RCProtocol.RCMSGTYPE.SuppressHostConsoleInput, imsg.Flag);
                    await this.Send(WebSocketMessageType.Binary, messageSuppressHostConsoleInputBuffer);
                    break;

                case InternalMessage.InternalMessageType.BlankHostScreenChanged:
                    byte[] messageBlankHostScreenBuffer = MsgPackUtils.PackMessageWithFlag(RCProtocol.RCMSGTYPE.BlankHostScreen, imsg.Flag);
                    await this.Send(WebSocketMessageType.Binary, messageBlankHostScreenBuffer);
                    break;

                case InternalMessage.InternalMessageType.HostServiceFeaturesChanged:
                    RCMessageHostServiceFeatures hsfMsg = new RCMessageHostServiceFeatures((WebRC.HostServiceFeatures)imsg.Value);
                    string hsfMsgTxt = new JavaScriptSerializer().Serialize(hsfMsg);
                    await this.Send(WebSocketMessageType.Text, Encoding.UTF8.GetBytes(hsfMsgTxt));
                    break;

                case InternalMessage.InternalMessageType.PlaybackStateChanged:
                    // Unboxed as int to match the cast in WebR_PlaybackStateChanged; unboxing it
                    // as PlaybackState would throw.
                    string psTxt = new JavaScriptSerializer().Serialize(new RCPlaybackStateChanged((int)imsg.Value));
                    await this.Send(WebSocketMessageType.Text, Encoding.UTF8.GetBytes(psTxt));
                    break;

                case InternalMessage.InternalMessageType.PlaybackSessionLength:
                    string slTxt = new JavaScriptSerializer().Serialize(new RCPlaybackSessionLength((double)imsg.Value));
                    await this.Send(WebSocketMessageType.Text, Encoding.UTF8.GetBytes(slTxt));
                    break;

                case InternalMessage.InternalMessageType.PlaybackProgress:
                    string pTxt = new JavaScriptSerializer().Serialize(new RCPlaybackProgress((double)imsg.Value));
                    await this.Send(WebSocketMessageType.Text, Encoding.UTF8.GetBytes(pTxt));
                    break;

                case InternalMessage.InternalMessageType.SeekComplete:
                    RCMessage seekComplete = new RCMessage(RCProtocol.RCMSGTYPE.SeekComplete);
                    string seekCompleteTxt = new JavaScriptSerializer().Serialize(seekComplete);
                    await this.Send(WebSocketMessageType.Text, Encoding.UTF8.GetBytes(seekCompleteTxt));
                    break;
            }
            
            return true;
        }

        /// <summary>
        /// Maps WebR.State to a numeric state plus display text. The two error states append
        /// WebRError; when that is null, string concatenation simply yields "Connection Error: ". A
        /// state not listed here is sent with empty text.
        /// </summary>
        private async Task OnGetConnectionState()
        {
            string stateText = "";
            var webRState = WebR.State;
            switch (webRState)
            {
                case ConnectionState.Disconnected:
                    stateText = "Not Connected";
                    break;
                case ConnectionState.Connecting:
                    stateText = "Connecting...";
                    break;
                case ConnectionState.Authorizing:
                    stateText = "Waiting for permission to connect... If you want to terminate the connection, - close the current browser's tab/window.";
                    break;
                case ConnectionState.Connected:
                    stateText = "Connected";
                    break;
                case ConnectionState.ConnectionError:
                    stateText = "Connection Error: " + WebRError;
                    break;
                case ConnectionState.Disconnecting:
                    stateText = "Disconnecting";
                    break;
                case ConnectionState.DisconnectedError:
                    stateText = "Disconnected. Error: " + WebRError;
                    break;
            }
            RCConnectionState connectionStateMessage = new RCConnectionState((int)webRState, stateText);
            string connectionStateMessageTxt = new JavaScriptSerializer().Serialize(connectionStateMessage);
            await this.Send(WebSocketMessageType.Text, Encoding.UTF8.GetBytes(connectionStateMessageTxt));
        }

        /// <summary>
        /// Non-silent input grab, skipped entirely for view-only sessions.
        /// </summary>
        private void OnStartMsg()
        {
            RCConfig.RcLog.WriteInfo("RCConnectionSession[{0}] Got 'Start' message from the Client.", ConnectionId);
            // if it's not 'View Only'
            if (!ViewOnly)
            {
                WebR.TakeInputControl(takeSilently: false);
            }
        }

        /// <summary>
        /// These three requests return nothing directly. WebR reports the resulting state through
        /// its matching event, which comes back to the client as a flag frame.
        /// </summary>
        private void OnManageVisualEffects(bool manage)
        {
            RCConfig.RcLog.WriteInfo("RCConnectionSession[{0}] Got 'ManageVisualEffects: {1}' message from the Client.", ConnectionId, manage);
            WebR.SetManageVisualEffects(manage);
        }

        private void OnSuppressHostConsoleInput(bool suppress)
        {
            RCConfig.RcLog.WriteInfo("RCConnectionSession[{0}] Got 'SuppressHostConsoleInput: {1}' message from the Client.", ConnectionId, suppress);
            WebR.RequestSuppressHostConsoleInput(suppress);
        }

        private void OnBlankHostScreen(bool blank)
        {
            RCConfig.RcLog.WriteInfo("RCConnectionSession[{0}] Got 'BlankHostScreen: {1}' message from the Client.", ConnectionId, blank);
            WebR.RequestBlankHostScreen(blank);
        }


        /// <summary>
        /// The same ScreenParams value that arrived in the event is serialized, whether or not it
        /// differed from CurrentScreenParams.
        /// </summary>
        private async Task SendScreenParameters(WebRC.ScreenParams screenParams)
        {
            RCMessageScreenParams scrParMsg = new RCMessageScreenParams(screenParams);            
            string scrParMsgTxt = new JavaScriptSerializer().Serialize(scrParMsg);
            await this.Send(WebSocketMessageType.Text, Encoding.UTF8.GetBytes(scrParMsgTxt));
        }


        /// <summary>
        /// Reached both from a client KeyFrame message and from a queued SendKeyFrame. The request
        /// is always recorded first. Before any screen params exist it defers, and
        /// WebR_ScreenParametersChanged later enqueues SendKeyFrame. Otherwise it sends updates,
        /// then cursor shape, then cursor position, then the input-control flag.
        /// </summary>
        private async Task OnKeyFrameMsg()
        {
            RCConfig.RcLog.WriteInfo("RCConnectionSession[{0}] Got 'Key Frame' message from the Client.", ConnectionId);

            lock (ThisLock)
            {
                GotFirstKeyFrameRequest = true;
                if (!GotFirstScreenParametersChanged)
                {
                    RCConfig.RcLog.WriteInfo("RCConnectionSession[{0}] Got 'Key Frame' message from the Client but don't have a screen parameters yet. Waiting.", ConnectionId);
                    return; //wait for screen params to be changed, workaround for reconnect
                }
            }

            // Requested before OnUpdateScreen collects the encoded updates.
            WebR.RequestKeyFrame();
            
            await OnUpdateScreen();

            // send current cursor info
            await SendCurrentCursorShape();
            
            await SendCurrentCursorPostion();

            byte[] messageInputControlBuffer = MsgPackUtils.PackMessageWithFlag(RCProtocol.RCMSGTYPE.HasInput, WebR.HasInputControl());
            await this.Send(WebSocketMessageType.Binary, messageInputControlBuffer);
        }

        /// <summary>
        /// If the updates form a key frame, they are bracketed by KeyFrameBegin (monitor, rectangle
        /// size, IsMac) and KeyFrameEnd, and each update goes out as its own binary frame.
        /// FinishedUpdates is sent even when WebR returns null, so every call ends with a
        /// terminator the client can wait for.
        /// </summary>
        private async Task OnUpdateScreen()
        {
            WebRC.EncodedUpdates encUpdates = WebR.GetEncodedUpdates(Jpeg85Encoder);
            if (encUpdates != null)
            {
                if (encUpdates.KeyFrame)
                {
                    RCMessageKeyFrameBegin keyFrameBegin = new RCMessageKeyFrameBegin(encUpdates.CurrentMonitor, encUpdates.CurrentRectangle.Width, encUpdates.CurrentRectangle.Height, WebR.IsMac);
                    string keyFrameBeginTxt = new JavaScriptSerializer().Serialize(keyFrameBegin);
                    await this.Send(WebSocketMessageType.Text, Encoding.UTF8.GetBytes(keyFrameBeginTxt));
                }
                foreach (byte[] encUpdate in encUpdates.Updates)
                {
                    await this.Send(WebSocketMessageType.Binary, encUpdate);
                }
                if (encUpdates.KeyFrame)
                {
                    RCMessage keyFrameEnd = new RCMessage(RCProtocol.RCMSGTYPE.KeyFrameEnd);
                    string keyFrameEndTxt = new JavaScriptSerializer().Serialize(keyFrameEnd);
                    await this.Send(WebSocketMessageType.Text, Encoding.UTF8.GetBytes(keyFrameEndTxt));
                }
            }
            RCMessage finishedUpdates = new RCMessage(RCProtocol.RCMSGTYPE.FinishedUpdates);
            string finishedUpdatesTxt = new JavaScriptSerializer().Serialize(finishedUpdates);
            await this.Send(WebSocketMessageType.Text, Encoding.UTF8.GetBytes(finishedUpdatesTxt));
        }

        /// <summary>
        /// The scan code always comes from RCKeyMaps. The key is narrowed to a byte, so only values
        /// 0 to 255 reach WebR unchanged.
        /// </summary>
        private void OnKeyboardEvent(WebRC.KeyboardEventType etype, int key)
        {
            ushort scan = RCKeyMaps.MapJSKeyToScanCode(key);
            WebR.OnKeyboardEvent(etype, (byte)key, scan);
        }
        /// <summary>
        /// A scan of 0 means the client did not supply one, so it is derived from the key. Any
        /// other value is passed through as ushort.
        /// </summary>
        private void OnKeyboardEventWithScanCode(WebRC.KeyboardEventType etype, int key, int scan)
        {
            if (scan == 0)
                scan = RCKeyMaps.MapJSKeyToScanCode(key);
            WebR.OnKeyboardEvent(etype, (byte)key, (ushort)scan);
        }

        /// <summary>
        /// When WebR reports no position, nothing is sent.
        /// </summary>
        private async Task SendCurrentCursorPostion()
        {
            CursorPos? cursorPos = WebR.GetCursorPosition();
            if (cursorPos != null)
            {
                byte[] messageCursorPos = MsgPackUtils.PackCursorPos((CursorPos)cursorPos);
                await this.Send(WebSocketMessageType.Binary, messageCursorPos);
            }
        }

        /// <summary>
        /// When WebR has no cursor shape, nothing is sent.
        /// </summary>
        private async Task SendCurrentCursorShape()
        {
            CursorCacheEntry cursorShape = WebR.GetCursorShape();
            if (cursorShape != null)
            {
                byte[] messageCursorShape = MsgPackUtils.PackCursorShape(cursorShape.CursorShape);
                await this.Send(WebSocketMessageType.Binary, messageCursorShape);
            }
        }

        /// <summary>
        /// Silently drops the message when no socket is attached or it is not Open, which covers
        /// events that arrive after shutdown. A Close type closes the socket instead of sending.
        /// The activity time is updated only when the socket was open.
        /// </summary>
        private async Task Send(WebSocketMessageType msgType, byte[] messageBuffer)
        {
            if ((SessionWebSocket != null) && (SessionWebSocket.State == WebSocketState.Open))
            {
                if (msgType == WebSocketMessageType.Text)
                {
                    await SessionWebSocket.SendAsync(new ArraySegment<byte>(messageBuffer, 0, messageBuffer.Length), WebSocketMessageType.Text, true, CancellationToken.None);
                }
                else if (msgType == WebSocketMessageType.Binary)
                {
                    await SessionWebSocket.SendAsync(new ArraySegment<byte>(messageBuffer, 0, messageBuffer.Length), WebSocketMessageType.Binary, true, CancellationToken.None);
                }
                else if (msgType == WebSocketMessageType.Close)
                {
                    await SessionWebSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
                }
                this.LastDataExchangeTime = DateTime.Now;
            }
        }


        /// <summary>
        /// Null until a Connect* call; error texts then show "unknown".
        /// </summary>
        private ConnectionParams? CurrentConnectionParams { get; set; }
        private Guid AppSpecificProcessId { get; set; }
        private bool SuccessfullyConnected { get; set; }
        private bool GotFirstScreenParametersChanged { get; set; }
        private bool GotFirstKeyFrameRequest { get; set; }
        private bool ClosedByClient { get; set; }
        /// <summary>
        /// The last ScreenParams accepted as different; starts as Empty.
        /// </summary>
        private WebRC.ScreenParams CurrentScreenParams { get; set; }
        /// <summary>
        /// The latest error text set by the WebR error handlers. Later errors either replace it or
        /// keep it, as described in those handlers.
        /// </summary>
        private string WebRError { get; set; }
        /// <summary>
        /// Null before AcceptWebSocket attaches a socket and after its cleanup; Close uses that to
        /// pick its shutdown path.
        /// </summary>
        private WebSocket SessionWebSocket { get; set; }
        /// <summary>
        /// Non-null only between the first and the final chunk of a fragmented text message.
        /// </summary>
        private StringBuilder LastMessageFromClient { get; set; }
        private IRCConnectionSessionContainer Container { get; set; }

        /// <summary>
        /// Set only by ConnectToHostViaGateway; recording sessions keep the default false.
        /// </summary>
        public bool ViewOnly { get; private set; }
        /// <summary>
        /// Set by the recording Connect* methods and by Rewind; cleared when cueing starts.
        /// </summary>
        public bool PausedAfterConnect { get; private set; }
        private bool CueInProgress { get; set; }
        /// <summary>
        /// The last state WebR reported, including states swallowed during cueing; Rewind checks it
        /// for Stopped.
        /// </summary>
        private PlaybackState CurrentPlaybackState { get; set; }
    }
}
