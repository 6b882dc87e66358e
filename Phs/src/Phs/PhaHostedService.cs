/*
 * Connects a user-session agent to a host service over gRPC, in both directions. Outbound methods
 * each build a PhdServiceClient on the channel owned by the ServiceHost passed to the constructor,
 * send one request with a fixed deadline and the channel's shutdown token, log the outcome and
 * catch every exception, returning a fallback (null, false, an empty string or an event code of
 * -1) instead. Inbound handlers update the status fields, forward to the host UI or raise the
 * test-gateway and status-report events, and return already-completed tasks. A connect-permission
 * request stores the application and gateway and subscribes a one-shot handler; that handler later
 * sends the reply back over the channel and unsubscribes itself.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Grpc.Core;
using Phd;

using Proxy.Mono.Common.Host;
using Google.Protobuf.WellKnownTypes;
using Proxy.Mono.Transport.PrxNetClient;
using Proxy.Mono.Utility;
using Proxy.Mono.Utility.PrxCom;
using Proxy.Mono.Utility.PrxPlatformInfo;
using Proxy.Mono.Host.PhSettings;
using Proxy.Mono.Host.PhServer;
using static Proxy.Debug;

using Debug = Proxy.Debug;


namespace Phs
{

    /// <summary>
    /// Gets/Sets  Host/Agent settings.  Refreshes the PHS cache as needed.
    /// </summary>
    public class PhaHostedService
    {
        #region Settings Context

        /// <summary>
        /// Registers this process as the active agent by sending its process id, the current user
        /// name and the host's socket, with Isactive set to true. A failure is only logged, so the
        /// caller cannot tell whether the registration arrived.
        /// </summary>
        public async Task SetActiveAgent()
        {
            try
            {
                // The id of this running process, so the service can match the registration to a
                // particular agent instance.
                int pid = System.Diagnostics.Process.GetCurrentProcess().Id;
                string username = System.Environment.UserName;
                AgentRegistration msg = new AgentRegistration
                {
                    Socket = host_.Socket,
                    Pid = pid,
                    User = username,
                    Isactive = true
                };

                // A fresh client is created on every call; it holds no state of its own, and all
                // calls share the single channel held by host_.
                var client = new PhdService.PhdServiceClient(host_.Channel);
                // The deadline is an absolute UTC time five seconds ahead, so a stalled service
                // raises an RpcException here instead of blocking. The shutdown token cancels the
                // call if the channel is shut down while it waits.
                await client.SetActiveAgentAsync(msg, null, DateTime.UtcNow.AddSeconds(5), host_.Channel.ShutdownToken);
                Log.WriteInfo("PhaHostedService[{0}] SetActiveAgent() Socket:{1}, User:{2}", host_.Id, host_.Socket, username);
            }

            catch (Exception x)
            {
                // The exception is logged and swallowed, so SetActiveAgent always completes
                // normally for its caller.
                string s = String.Format("PhaHostedService[{0}] SetActiveAgent(): caught exception", host_.Id);
                Debug.WriteInfo("{0}", s);
                Debug.WriteException(x);
            }
        }


        /// <summary>
        /// Returns the session parameters for a settings context, or null when the call fails or
        /// times out after five seconds. Callers must check for null before reading Protocol,
        /// Station or the other fields.
        /// </summary>
        public async Task<SessionParameters> GetSessionParameters(string Context)
        {
            // Settings is sent empty because this is a read; only Context and the host socket
            // identify what is asked for.
            SettingsContextClientMessage request = new SettingsContextClientMessage
            {
                Context = Context,
                Settings = "",
                Socket = host_.Socket
            };

            SessionParameters parms = null;
            try
            {
                var client = new PhdService.PhdServiceClient(host_.Channel);
                // parms is assigned before the log line runs, so an exception thrown while logging
                // still leaves the reply in place to be returned.
                parms = await client.GetSessionParametersAsync(request, null, DateTime.UtcNow.AddSeconds(5), host_.Channel.ShutdownToken);
                // Logs the parameters other than the HostPIN value.
                Log.WriteInfo("PhaHostedService[{0}] GetSessionParameters({5}) Protocol:{1}, Station:{2}, Gateway:{3}, WksID:{4}", host_.Id, parms.Protocol, parms.Station, parms.Gateway, parms.WorkstationID, Context);
            }

            catch (Exception x)
            {
                String s = String.Format("PhaHostedService[{0}] GetSessionParameters({1}): caught exception", host_.Id, Context);
                Debug.WriteInfo("{0}", s);
                Debug.WriteException(x);
            }

            return parms;
        }

        /// <summary>
        /// Fetches the settings JSON for a context with a ten-second deadline and returns null on
        /// any failure, the same fallback as GetSessionParameters.
        /// </summary>
        public async Task<SettingsJson> GetSettingsJson(string Context)
        {
            SettingsContextClientMessage request = new SettingsContextClientMessage
            {
                Context = Context,
                Settings = "",
                Socket = host_.Socket
            };

            SettingsJson json = null;
            try
            {
                var client = new PhdService.PhdServiceClient(host_.Channel);
                json = await client.GetSettingsJsonAsync(request, null, DateTime.UtcNow.AddSeconds(10), host_.Channel.ShutdownToken);
                Log.WriteInfo(String.Format("PhaHostedService[{0}] GetSettingsJson({1}, {2})", host_.Id, host_.Socket, Context));
            }

            catch (Exception x)
            {
                string s = String.Format("PhaHostedService[{0}] GetSettingsJson(): caught exception", host_.Id);
                Debug.WriteInfo("{0}", s);
                Debug.WriteException(x);
            }

            return json;
        }

        /// <summary>
        /// Sends the full settings string for a context to the service. It returns nothing, and a
        /// failure is only logged, so the caller gets no confirmation that the settings were
        /// stored.
        /// </summary>
        public async Task PutSettingsJson(string context, string settings)
        {
            SettingsContextClientMessage request = new SettingsContextClientMessage
            {
                Context = context,
                Settings = settings,
                Socket = host_.Socket
            };

            try
            {
                var client = new PhdService.PhdServiceClient(host_.Channel);
                await client.PutSettingsJsonAsync(request, null, DateTime.UtcNow.AddSeconds(10), host_.Channel.ShutdownToken);
                Log.WriteInfo(String.Format("PhaHostedService[{0}] PutSettingsJson()", host_.Id));
            }

            catch (Exception x)
            {
                string s = String.Format("PhaHostedService[{0}] PutSettingsJson(): caught exception", host_.Id);
                Debug.WriteInfo("{0}", s);
                Debug.WriteException(x);
            }
        }

        /// <summary>
        /// Asks the service to load a settings context with the given settings. The result is the
        /// Value of the reply, and false whenever the call throws, so false may mean either a
        /// refusal by the service or a communication failure.
        /// </summary>
        public async Task<bool> LoadSettingsContext(string context, string settings)
        {
            SettingsContextClientMessage request = new SettingsContextClientMessage
            {
                Context = context,
                Settings = settings,
                Socket = host_.Socket
            };

            // The initial true is always replaced: either by the reply's Value or by false in the
            // catch.
            bool ret = true;
            try
            {
                var client = new PhdService.PhdServiceClient(host_.Channel);
                ret = (await client.LoadSettingsContextAsync(request, null, DateTime.UtcNow.AddSeconds(10), host_.Channel.ShutdownToken)).Value;
                Log.WriteInfo(String.Format("PhaHostedService[{0}] LoadSettingsContext({1})", host_.Id, context));
            }

            catch (Exception x)
            {
                string s = String.Format("PhaHostedService[{0}] LoadSettingsContext({1}): caught exception", host_.Id, context);
                Debug.WriteInfo("{0}", s);
                Debug.WriteException(x);
                // A failed call reports false, which looks the same as a refusal from the service.
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Asks the service to unload a context. It returns true once the call completes, since the
        /// reply is not inspected, and false only when the call throws.
        /// </summary>
        public async Task<bool> UnloadSettingsContext(string context)
        {
            bool ret = true;
            // Only Context and an empty Settings are set; Socket is left at its default, unlike
            // the other context requests in this class.
            SettingsContextClientMessage request = new SettingsContextClientMessage
            {
                Context = context,
                Settings = "",
            };

            try
            {
                var client = new PhdService.PhdServiceClient(host_.Channel);
                await client.UnloadSettingsContextAsync(request, null, DateTime.UtcNow.AddSeconds(10), host_.Channel.ShutdownToken);
                Log.WriteInfo(String.Format("PhaHostedService[{0}] UnloadSettingsContext({1})", host_.Id, context));
            }

            catch (Exception x)
            {
                string s = String.Format("PhaHostedService[{0}] LoadSettingsContext({1}): caught exception", host_.Id, context);
                Debug.WriteInfo("{0}", s);
                Debug.WriteException(x);
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Asks the service for the station name of a context after evaluation and returns that
        /// string. It returns an empty string on failure, so an empty result cannot be told apart
        /// from an empty name.
        /// </summary>
        public async Task<string> GetStationNameEvaluated(string Context)
        {
            // Seeded with an empty string so the final return has a value even when the await
            // throws and sv is never reassigned.
            var sv = new Google.Protobuf.WellKnownTypes.StringValue();
            sv.Value = "";

            try
            {
                var client = new PhdService.PhdServiceClient(host_.Channel);
                var request = new Google.Protobuf.WellKnownTypes.StringValue();

                // The context name travels as a protobuf StringValue wrapper rather than in a
                // SettingsContextClientMessage, so no socket is sent with this request.
                request.Value = Context;
                sv = await client.GetStationNameEvaluatedAsync(request, null, DateTime.UtcNow.AddSeconds(5), host_.Channel.ShutdownToken);
                Log.WriteInfo(string.Format("PhaHostedService[{0}] GetStationNameEvaluated({1}) : {2}", host_.Id, Context, sv.Value));
            }

            catch (Exception x)
            {
                String s = String.Format("PhaHostedService[{0}] GetStationNameEvaluated(): caught exception", host_.Id);
                Debug.WriteInfo("{0}", s);
                Debug.WriteException(x);
            }

            return sv.Value;
        }

        #endregion

        #region Host Actions

        /// <summary>
        ///  Explicitly ask the host service to resend any host status messages to 
        ///  gateways.   This is useful, e.g., when the Agent has been locked for a period
        ///  that was so long that host keepalive has expired and the connection to the gateway
        ///  has been dropped.   After being unlocked, the Agent can call this to get back into
        ///  state (reconnecting if necessary).
        /// </summary>
        /// <returns></returns>
        public async Task ResendHostStatusToGateways()
        {
            try
            {
                var client = new PhdService.PhdServiceClient(host_.Channel);

                // The request carries no data (Empty); the service works out what to resend by
                // itself.
                await client.ResendHostStatusToGatewaysAsync(new Google.Protobuf.WellKnownTypes.Empty(), null, DateTime.UtcNow.AddSeconds(5), host_.Channel.ShutdownToken);
                Log.WriteInfo(string.Format("PhaHostedService[{0}] ResendHostStatusToGateways()", host_.Id));
            }

            catch (Exception x)
            {
                String s = String.Format("PhaHostedService[{0}] ResendHostStatusToGateways(): caught exception", host_.Id);
                Debug.WriteInfo("{0}", s);
                Debug.WriteException(x);
            }

        }

        /// <summary>
        /// Application has detected an imminent suspend operation
        /// </summary>
        /// <returns></returns>
        public async Task SystemSuspend()
        {
            try
            {
                var client = new PhdService.PhdServiceClient(host_.Channel);
                // A failure is only logged, so the caller gets no indication of whether the
                // service received the suspend notice.
                await client.SystemSuspendAsync(new Google.Protobuf.WellKnownTypes.Empty(), null, DateTime.UtcNow.AddSeconds(5), host_.Channel.ShutdownToken);
                Log.WriteInfo(string.Format("PhaHostedService[{0}] SystemSuspend()", host_.Id));
            }

            catch (Exception x)
            {
                String s = String.Format("PhaHostedService[{0}] SystemSuspend(): caught exception", host_.Id);
                Debug.WriteInfo("{0}", s);
                Debug.WriteException(x);
            }
        }

        /// <summary>
        /// Application has detected a system resume after suspend.
        /// </summary>
        /// <returns></returns>
        public async Task SystemResume()
        {
            try
            {
                var client = new PhdService.PhdServiceClient(host_.Channel);
                // Same pattern as SystemSuspend: an empty request, a five-second deadline, and
                // errors logged and swallowed.
                await client.SystemResumeAsync(new Google.Protobuf.WellKnownTypes.Empty(), null, DateTime.UtcNow.AddSeconds(5), host_.Channel.ShutdownToken);
                Log.WriteInfo(string.Format("PhaHostedService[{0}] SystemResume()", host_.Id));
            }

            catch (Exception x)
            {
                String s = String.Format("PhaHostedService[{0}] SystemResume(): caught exception", host_.Id);
                Debug.WriteInfo("{0}", s);
                Debug.WriteException(x);
            }
        }

        /// <summary>
        /// Asks the service to test a gateway connection. Protocol and Port are packed into one
        /// string; the outcome arrives separately through TestGatewayResult and is raised as the
        /// TestGatewayConnectionReport event.
        /// </summary>
        public async Task TestGateway(string Protocol, int Port, string StationSpecifier)
        {
            try
            {
                var client = new PhdService.PhdServiceClient(host_.Channel);
                // ProtocolAndPort combines the two values; NotifyTestGatewayConnectionReport later
                // parses the same string form back into Protocol and Port.
                var pap = new ProtocolAndPort(Protocol, Port);

                // HResult, Message and CertErrorJson are sent as zero or empty because they are
                // result fields; the service fills them in the TestGatewayMessage it sends back.
                var request = new TestGatewayMessage
                {
                    Protocol = pap.ToString(),
                    Gateway = StationSpecifier,
                    HResult = 0,
                    Message = "",
                    CertErrorJson = "",
                    Socket = host_.Socket
                };

                // Thirty seconds, the longest deadline here alongside CancelTestGateway and
                // ExitHost, so a slow connection attempt has time before the deadline expires.
                await client.TestGatewayAsync(request, null, DateTime.UtcNow.AddSeconds(30), host_.Channel.ShutdownToken);
                Log.WriteInfo(String.Format("PhaHostedService[{0}] TestGateway({1})", host_.Id, StationSpecifier));
            }

            catch (Exception x)
            {
                String s = String.Format("PhaHostedService[{0}] TestGateway(): caught exception", host_.Id);
                Debug.WriteInfo("{0}", s);
                Debug.WriteException(x);
            }
        }

        public async Task CancelTestGateway()
        {
            try
            {
                var client = new PhdService.PhdServiceClient(host_.Channel);
                await client.CancelTestGatewayAsync(new Google.Protobuf.WellKnownTypes.Empty(), null, DateTime.UtcNow.AddSeconds(30), host_.Channel.ShutdownToken);
                Log.WriteInfo(String.Format("PhaHostedService[{0}] CancelTestGateway()", host_.Id));
            }

            catch (Exception x)
            {
                String s = String.Format("PhaHostedService[{0}] CancelTestGateway(): caught exception", host_.Id);
                Debug.WriteInfo("{0}", s);
                Debug.WriteException(x);
            }
        }

        /// <summary>
        /// Reads the latest connection status report for a context. On failure it does not return
        /// null; it returns a message with EventCode -1 and an explanatory Info text, so callers
        /// can always read the fields.
        /// </summary>
        public async Task<StatusReportingMessage> LastStatusReportingProgress(string Context)
        {
            SettingsContextClientMessage request = new SettingsContextClientMessage
            {
                Context = Context,
                Settings = "",
                Socket = host_.Socket
            };

            // Pre-built default so that the catch block has an object to mark with the failure
            // code when the await throws before msg is replaced.
            StatusReportingMessage msg = new StatusReportingMessage
            {
                EventCode = 0,
                Info = "",
            };

            try
            {
                var client = new PhdService.PhdServiceClient(host_.Channel);
                msg = await client.LastStatusReportingProgressAsync(request, null, DateTime.UtcNow.AddSeconds(10), host_.Channel.ShutdownToken);
            }

            catch (Exception x)
            {
                String s = String.Format("PhaHostedService[{0}] LastStatusReportingProgress(): caught exception", host_.Id);
                Debug.WriteInfo("{0}", s);
                Debug.WriteException(x);
                // -1 is the failure marker; on a successful call the code comes from the service
                // instead.
                msg.EventCode = -1;
                msg.Info = "Could not communicate with Host service.";
            }

            return msg;
        }

        /// <summary>
        /// Wait for the channel state to change, then check whether the service is alive.
        /// </summary>
        /// <param name="Context"></param>
        /// <returns></returns>
        public async Task<StatusReportingMessage> CheckStatusReportingProgress(string Context)
        {
            // Same request shape as LastStatusReportingProgress; only the waiting step and the
            // shorter deadline differ.
            SettingsContextClientMessage ctxmsg = new SettingsContextClientMessage
            {
                Context = Context,
                Settings = "",
                Socket = host_.Socket
            };

            StatusReportingMessage msg = new StatusReportingMessage
            {
                EventCode = 0,
                Info = "",
            };

            try
            {
                // The current connectivity state is captured so the next line can wait for it to
                // differ.
                var before = host_.Channel.State;
                // No deadline is passed, so this await finishes only when the channel leaves the
                // captured state. If the state never changes, the method does not return.
                await host_.Channel.WaitForStateChangedAsync(before);
                var after = host_.Channel.State;
                Debug.WriteDebug(string.Format("CheckStatusReportingProgress before:{0} after:{1}", before, after));
                var client = new PhdService.PhdServiceClient(host_.Channel);
                // After the state change, the latest status is queried with a five-second
                // deadline. A failure yields EventCode -1, as in LastStatusReportingProgress.
                msg = await client.LastStatusReportingProgressAsync(ctxmsg, null, DateTime.UtcNow.AddSeconds(5), host_.Channel.ShutdownToken);
            }

            catch (Exception x)
            {
                String s = String.Format("PhaHostedService[{0}] CheckStatusReportingProgress(): caught exception", host_.Id);
                Debug.WriteInfo("{0}", s);
                Debug.WriteException(x);
                msg.EventCode = -1;
                msg.Info = "Could not communicate with Host service.";
            }

            return msg;
        }

        /// <summary>
        /// Brings down the host (service) process.   Use with caution, mostly for debug.
        /// </summary>
        /// <returns></returns>
        public async Task ExitHost()
        {
            try
            {
                var client = new PhdService.PhdServiceClient(host_.Channel);
                // Logged before the call, so the entry is written even when the call itself
                // throws.
                Debug.WriteInfo(string.Format("PhaHostedService[{0}] ExitHost()", host_.Id));
                await client.ExitHostAsync(new Google.Protobuf.WellKnownTypes.Empty(), null, DateTime.UtcNow.AddSeconds(30), host_.Channel.ShutdownToken);
            }

            catch (Exception x)
            {
                String s = String.Format("PhaHostedService[{0}] ExitHost(): caught exception", host_.Id);
                Debug.WriteInfo("{0}", s);
                Debug.WriteException(x);
            }
        }

        #endregion


        #region uservalue storage

        /// <summary>
        /// The application from the most recent RequestPermissionToConnect, read by
        /// PermissionGrantedEventHandler when it builds the reply.
        /// </summary>
        private string application_;

        /// <summary>
        /// The gateway from the most recent RequestPermissionToConnect, sent back with the
        /// permission reply; a later request overwrites both this field and application_.
        /// </summary>
        private string gateway_;

        #endregion

        /// <summary>
        /// The last host state reported through StatusUpdate. Like sharing_, waiting_ and
        /// reporting_, it is public and read after host_.NotifyStatusUpdate signals a change.
        /// </summary>
        public HostState state_;

        public HostSharingState sharing_;

        /// <summary>
        /// Set true by RequestPermissionToConnect and otherwise changed only by StatusUpdate or the
        /// constructor.
        /// </summary>
        public bool waiting_;

        public StatusReportingModuleState reporting_;

        private ServiceHost host_;  //  to manage client channel connecting to PHS service


        /// <summary>
        /// Keeps the ServiceHost whose channel, UI and notification methods every other member
        /// uses. The status fields start as Running, NotSharing, not waiting and reporting Off
        /// until the first StatusUpdate arrives.
        /// </summary>
        public PhaHostedService(ServiceHost Host)
        {
            host_ = Host;
            state_ = HostState.Running;
            sharing_ = HostSharingState.NotSharing;
            waiting_ = false;
            reporting_ = StatusReportingModuleState.Off;
        }

        /// <summary>
        /// mono->to the PHS
        /// 
        /// Phd.StatusUpdate(HostState State, HostSharingState Sharing, bool Waiting, StatusReportingModuleState StatusReportingState)
        /// </summary>
        /// <param name="State"></param>
        /// <param name="Sharing"></param>
        /// <param name="Waiting"></param>
        /// <param name="Reporting"></param>
        public Task<Empty> StatusUpdate(HostState State, HostSharingState Sharing, bool Waiting, StatusReportingModuleState Reporting)
        {
            // Logged before the try block, so the call is recorded even when the notification
            // below throws.
            Debug.WriteInfo("PhaHostedService.StatusUpdate(HostState:{0}, Sharing:{1}, Waiting:{2}, Reporting:{3})", State, Sharing, Waiting, Reporting);

            try
            {
                // All four fields are written before NotifyStatusUpdate, so anything the
                // notification triggers already sees the new values.
                state_ = State;
                sharing_ = Sharing;
                waiting_ = Waiting;
                reporting_ = Reporting;
                host_.NotifyStatusUpdate(); //  PHA tray icon state tracking
            }

            catch (Exception x)
            {
                Debug.WriteException(x);
            }

            // The handler does its work synchronously and returns a completed task; the Empty
            // reply carries no data.
            return Task.FromResult(new Empty());
        }

        #region Local (low level) API calls

        /// <summary>
        /// PHS event called periodically in PHS process to tell PHA (in user session) to set screen saver active.
        /// </summary>
        /// <param name="active"></param>
        /// <param name="ispreloginsession"></param>
        [DllImport("libprxcapturing", EntryPoint = "prxcap_setscreensaveractive")]
        public static extern void prxcap_setscreensaveractive(bool active, bool ispreloginsession);

        #endregion

        #region Host Service Method Handlers (from the PHD, hosted in PHS)

        /// <summary>
        /// This happens when we request permission for a new incoming connection.  Grant Permission
        /// (or not) comes in later.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PermissionGrantedEventHandler(object sender, PermissionGrantedEventArgs e)
        {
            try
            {
                //  The screen saver can sometimes pop up in the middle of a call.    Although it still
                //  honors the lock request, we're fearing that would be entire inelegant.   So we added
                //  a message "activate the screensaver".   For now we aren't bothering with an accompanying
                //  "deactivate the screensaver message.
                prxcap_setscreensaveractive(true, false);

                // This handler is subscribed by RequestPermissionToConnect and runs when the host
                // UI reports the user's decision. It builds the reply from the decision together
                // with the stored application_ and gateway_.
                var client = new PhdService.PhdServiceClient(host_.Channel);
                var reply = new PermissionToConnectMessage
                {
                    Granted = e.PermissionGranted,
                    Application = application_,
                    Gateway = gateway_
                };

                // A blocking call rather than the Async form, so the event-raising thread waits up
                // to five seconds for the service.
                client.PermissionToConnectGranted(reply, null, DateTime.UtcNow.AddSeconds(5), host_.Channel.ShutdownToken);
            }

            catch (Exception x)
            {
                Debug.WriteError("PhaHostedService[{0}].RequestPermissionToConnect caught exception", host_.Id);
                Debug.WriteException(x);
            }

            // Outside the try block, so the handler unsubscribes even when the reply fails. Each
            // subscription therefore handles at most one decision.
            host_.HostUI.PermissionGrantedEvent -= PermissionGrantedEventHandler;
        }

        /// <summary>
        /// PHD->to the Agent
        /// 
        /// Asks the user (via the host UI) for permission to connect.
        /// </summary>
        /// <param name="Application">The name of the process requesting permission, e.g., "mstsc.exe"</param>
        /// <param name="Permission">Reasonable policy (prompt or grant)</param>
        /// <param name="Timeoutsecs">How long to wait for response until denying</param>
        /// <param name="Gateway">
        /// The name of a PHG where this RDP session is coming in on.   I.e., it
        /// allows for Agents that are members of multiple proxy farms to assign
        /// consent to allow inbound RDP to specific proxy farms.  If empty, the
        /// connection is to the local host.
        /// </param>
        public Task<Empty> RequestPermissionToConnect(string Application, int Permission, int Timeoutsecs, string Gateway)
        {

            try
            {
                // Marks the agent as waiting for a user decision; the field keeps this value until
                // StatusUpdate changes it.
                waiting_ = true;
                application_ = Application;
                gateway_ = Gateway;

                // Read only for the log line below; the Permission argument, not this setting, is
                // what gets passed to the UI.
                int userperms = Settings.Instance.Permission;
                // Treated as a pre-login session when there is no user name or when the user is
                // the platform's system account. For example, an empty UserName gives Length 0, so
                // the result is true.
                bool inprelogin = System.Environment.UserName.Length == 0 || System.Environment.UserName == PrxPlatformInfo.Global.Handler.SystemUserName;

                Debug.WriteInfo("PhaHostedService.RequestPermissionToConnect(Application:{0}, Gateway:{1}), in PreLoginSession: {2}, Permission:{3}",
                    Application, Gateway, inprelogin ? "Yes" : "No", userperms);


                //  When we've asked for permission to connect, translate that state to the pha app (as a system->user RPC) so it can echo
                //  the state to anyone who needs to know.
                host_.HostUI.PermissionGrantedEvent += PermissionGrantedEventHandler;

                // The handler is subscribed just above, before the UI request is made, so a
                // decision raised while RequestPermissionToConnectEx is still running is not
                // missed. The screen saver is turned off, with the pre-login flag passed along,
                // while the prompt is shown.
                prxcap_setscreensaveractive(false, inprelogin);
                // The timeout and permission policy go to the UI unchanged; the fourth argument is
                // passed as null.
                host_.HostUI.RequestPermissionToConnectEx(Application, Permission, Timeoutsecs, null, Gateway);
            }

            catch (Exception x)
            {
                Debug.WriteException(x);
            }

            return Task.FromResult(new Empty());
        }

        /// <summary>
        /// PHS->to the Agent
        /// 
        /// RPC to show the user a notification.
        /// </summary>
        /// <param name="Title"></param>
        /// <param name="Text"></param>
        public Task<Empty> UserNotification(string Title, string Text)
        {
            // Title and Text are logged before being forwarded to the UI, so the log holds the
            // text of every notification received.
            Debug.WriteInfo("PhaHostedService.UserNotification(Title:{0}, Text:{1})", Title, Text);

            try
            {
                host_.HostUI.UserNotification(Title, Text);
            }

            catch (Exception x)
            {
                Debug.WriteException(x);
            }

            return Task.FromResult(new Empty());
        }

        /// <summary>
        /// PHS->to the Agent
        /// 
        /// RPC to determine whether or not the screen is locked/blanker(sleeping).   Always False here.
        /// </summary>
        /// <returns>True if the screen is asleep, otherwise False</returns>
        public Task<BoolValue> IsScreenAsleep()
        {
            // Fixed at false; no screen state is queried, so every call returns false.
            bool sleeping = false;

            Debug.WriteInfo("PhaHostedService.IsScreenAsleep() returning {0}", sleeping);

            return Task.FromResult(new BoolValue { Value = sleeping });
        }

        public Task<Empty> ViewerEnteredJoint(WireProtocolViewerEnteredJointArgs Viewer, string Gateway)
        {
            Debug.WriteInfo("PhaHostedService.ViewerEnteredJoint(DisplayName:{0})", Viewer.DisplayName);

            try
            {
                // The as cast gives null if HostUI does not implement IHostUIEx; the call on the
                // next line then throws NullReferenceException, which is caught and logged. The
                // same holds for the other IHostUIEx forwards below.
                IHostUIEx uiex = host_.HostUI as IHostUIEx;
                uiex.ViewerEnteredJoint(Viewer, Gateway);
            }

            catch (Exception x)
            {
                Debug.WriteException(x);
            }

            return Task.FromResult(new Empty());
        }

        public Task<Empty> ViewerLeftJoint(WireProtocolViewerEnteredJointArgs Viewer, string Gateway)
        {
            Debug.WriteInfo("PhaHostedService.ViewerLeftJoint(DisplayName:{0})", Viewer.DisplayName);

            try
            {
                IHostUIEx uiex = host_.HostUI as IHostUIEx;
                uiex.ViewerLeftJoint(Viewer, Gateway);
            }

            catch (Exception x)
            {
                Debug.WriteException(x);
            }

            return Task.FromResult(new Empty());
        }

        public Task<Empty> FyiMedControlId(WireProtocolFyiControlIdEventArgs ev)
        {
            // The log shows the GUID form when IsGuid is set and the numeric ControlId otherwise.
            Debug.WriteInfo("PhaHostedService.FyiMedControlId(ControlId:{0})", ev.IsGuid ? ev.ControlIdGuid.ToString() : ev.ControlId.ToString());

            try
            {
                IHostUIEx uiex = host_.HostUI as IHostUIEx;
                uiex.FyiMedControlId(ev);
            }

            catch (Exception x)
            {
                Debug.WriteException(x);
            }

            return Task.FromResult(new Empty());
        }

        public Task<Empty> ClientApplicationDisconnected()
        {
            Debug.WriteInfo("PhaHostedService.ClientApplicationDisconnected()");

            try
            {
                // Forwarded to the UI with no arguments; the reply is Empty in every case.
                IHostUIEx uiex = host_.HostUI as IHostUIEx;
                uiex.ClientApplicationDisconnected();
            }

            catch (Exception x)
            {
                Debug.WriteException(x);
            }

            return Task.FromResult(new Empty());
        }

        /// <summary>
        /// PHS->to the Agent
        /// 
        /// RPC saying settings have changed.
        /// </summary>
        public Task<Empty> SettingsChanged(int ID)
        {
            Debug.WriteInfo("PhaHostedService.SettingsChanged(DispID:{0})", ID);

            try
            {
                // The ID is forwarded unchanged, so any change tracking that keys on the ID
                // depends on the value sent by the service.
                host_.NotifySettingsChanged(ID);    //  to PHA settings change tracking.
            }

            catch (Exception x)
            {
                Debug.WriteException(x);
            }

            return Task.FromResult(new Empty());
        }

        #endregion


        #region Test Gateway Connection Handling

        /// <summary>
        /// Since we're just hitting the service process anyway, might as well just let delegation pipe directly through.
        /// </summary>
        public delegate void OnTestGatewayConnectionReport(string Protocol, int Port, string Station, int hResult, string Message, ProxyCertError CertError);
        public event OnTestGatewayConnectionReport TestGatewayConnectionReport;

        /// <summary>
        /// Turns a TestGatewayMessage into the arguments of the TestGatewayConnectionReport event.
        /// When nobody is subscribed, nothing is parsed at all.
        /// </summary>
        private void NotifyTestGatewayConnectionReport(TestGatewayMessage Result)
        {
            try
            {
                if (TestGatewayConnectionReport != null)
                {
                    ProtocolAndPort pap = new ProtocolAndPort(Result.Protocol);

                    // An empty CertErrorJson means there is no certificate error, and a null error
                    // is passed on. Otherwise the text is parsed as JSON.
                    System.Json.JsonValue jsonvalue = Result.CertErrorJson.Length == 0 ? null : System.Json.JsonValue.Load(new StringReader(Result.CertErrorJson));
                    // The parsed value is cast to JsonObject; JSON whose top level is not an
                    // object throws InvalidCastException, which the catch logs, and no event is
                    // raised.
                    ProxyCertError err = (jsonvalue == null) ? null : PrxCertErrorJson.DeserializeProxyCertError((System.Json.JsonObject)jsonvalue);

                    // Subscribers run on the thread that delivered the gRPC message, and an
                    // exception thrown by any subscriber is caught and logged here.
                    TestGatewayConnectionReport(pap.Protocol, pap.Port, Result.Gateway, Result.HResult, Result.Message, err);
                }
            }
            catch (Exception x)
            {
                String s = String.Format("PhaHostedService[{0}] NotifyTestGatewayConnectionReport(): caught exception", host_.Id);
                Debug.WriteInfo("{0}", s);
                Debug.WriteException(x);
            }
        }

        #endregion

        #region Connection Diagnostics
        /// <summary>
        /// Since we're just hitting the service process anyway, might as well just let delegation pipe directly through.
        /// </summary>
        public delegate void OnStatusReportingProgress(ReportingModuleEventCode eventCode, string wszInfo);
        public event OnStatusReportingProgress StatusReportingProgressEvent;

        /// <summary>
        /// Raises StatusReportingProgressEvent for one report from the service, turning its integer
        /// code into a ReportingModuleEventCode.
        /// </summary>
        private void NotifyStatusReportingProgress(StatusReportingMessage Msg)
        {
            try
            {
                if (StatusReportingProgressEvent != null)
                {
                    // A plain cast, so a code with no matching enum member is still passed through
                    // as that number.
                    StatusReportingProgressEvent((ReportingModuleEventCode)Msg.EventCode, Msg.Info);
                }
            }
            catch (Exception x)
            {
                String s = String.Format("PhaHostedService[{0}] NotifyStatusReportingProgress(): caught exception", host_.Id);
                Debug.WriteInfo("{0}", s);
                Debug.WriteException(x);
            }
        }

        #endregion

        #region PRXClient.dll->SO callbacks/events


        /// <summary>
        /// PHD->to the PHA
        /// 
        /// Status report events (connecting, password, connected, disconnect).
        /// </summary>
        public Task<Empty> StatusReportingProgress(StatusReportingMessage Result)
        {
            Debug.WriteInfo("PhaHostedService.StatusReportingProgress(EventCode:{0}, Info:{1})", Result.EventCode, Result.Info);
            try
            {
                // NotifyStatusReportingProgress already catches its own exceptions, so this outer
                // catch is a second layer for the same work.
                NotifyStatusReportingProgress(Result);
            }

            catch (Exception x)
            {
                Debug.WriteException(x);
            }

            return Task.FromResult(new Empty());
        }


        /// <summary>
        /// Reports the OS version and the host's version numbers. If anything fails, the reply
        /// still goes out with an empty OSVersion and whichever version fields were already set.
        /// </summary>
        public Task<PlatformInfoMessage> PlatformInfo()
        {
            Debug.WriteInfo("PhaHostedService.PlatformInfo()");
            var msg = new PlatformInfoMessage
            {
                OSVersion = "",
            };

            try
            {
                // A direct cast, so on a platform whose handler is not PrxPlatformInfoMac this
                // throws InvalidCastException and only the defaults are returned.
                PrxPlatformInfoMac p = (PrxPlatformInfoMac)PrxPlatformInfo.Global.Handler;
                Version v = PrxConfig.Global.Version;
                msg.OSVersion = p.PlatformVersionAsString;
                msg.HostVerMajor = v.Major;
                msg.HostVerMinor = v.Minor;
                // System.Version reports Build as -1 when the version has only major and minor
                // parts, and that value is sent unchanged.
                msg.HostVerBuild = v.Build;
            }

            catch (Exception x)
            {
                Debug.WriteException(x);
            }

            return Task.FromResult(msg);
        }



        /// <summary>
        /// PHD->to the Agent
        /// 
        /// A new settings context has been added, typically a workstation has connected.
        /// </summary>
        /// <param name="Context">Settings context name</param>
        /// <param name="WorkstationID">Workstation ID</param>
        /// <param name="HostPIN">Workstation HostPIN</param>
        public Task<Empty> SettingsContextAdded(string Context, string WorkstationID, string HostPIN)
        {
            // HostPIN is not included in this log line; only the context and workstation ID are
            // logged.
            Debug.WriteInfo("PhaHostedService.SettingsContextAdded(Context:{0} WorkstationID:{1})", Context, WorkstationID);
            try
            {
                // Do this on another thread, because if we do this here, we deadlock (we (this thread) wait for a response while responding to a call - uh oh).   
                Task.Run(() =>
               {
                   // Runs on a thread-pool thread after this method has already returned.
                   // Exceptions thrown here stay on the discarded task, since the surrounding
                   // catch covers only the scheduling of it.
                   IHostUIEx uiex = host_.HostUI as IHostUIEx;
                   uiex.SettingsContextAdded(Context, WorkstationID, HostPIN);
               });
            }

            catch (Exception x)
            {
                Debug.WriteException(x);
            }

            return Task.FromResult(new Empty());
        }

        /// <summary>
        /// PHD->to the Agent
        /// 
        /// A settings context has been deleted, typically a workstation has disconnected.
        /// </summary>
        /// <param name="Context"></param>
        public Task<Empty> SettingsContextDeleted(string Context)
        {
            Debug.WriteInfo("PhaHostedService.SettingsContextDeleted(Context:{0})", Context);
            try
            {
                // Unlike SettingsContextAdded, this forward runs on the calling thread.
                IHostUIEx uiex = host_.HostUI as IHostUIEx;
                uiex.SettingsContextDeleted(Context);
            }

            catch (Exception x)
            {
                Debug.WriteException(x);
            }

            return Task.FromResult(new Empty());
        }

        public Task<Empty> TestGatewayResult(TestGatewayMessage Result)
        {
            Debug.WriteInfo("PhaHostedService.TestGatewayResult(Gateway:{0}, Result:{1})", Result.Gateway, Result.HResult);

            try
            {
                // Its outcome reaches TestGatewayConnectionReport subscribers through the same
                // path as a TestGateway request: the protocol string is parsed and the certificate
                // JSON decoded.
                NotifyTestGatewayConnectionReport(Result);

            }

            catch (Exception x)
            {
                Debug.WriteException(x);
            }

            return Task.FromResult(new Empty());
        }

        #endregion
    }

}
