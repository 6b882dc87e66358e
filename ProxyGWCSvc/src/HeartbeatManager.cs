/*
 * Every 15 seconds, stamps the current UTC time into configuration as a liveness marker and checks
 * the gateway connection, reconnecting when it has dropped. InitializeHeartbeat writes one stamp,
 * then starts a timer whose HeartbeatTimerTick writes another stamp and checks the shared
 * GatewayManager's ConnectedState. A count of consecutive reconnect attempts is kept across ticks.
 * Once it passes the retry count given to the constructor, GatewayRetryErrorEvent is raised so the
 * owner can stop the service. ClearHeartbeatTimer disposes the timer.
 */
namespace Proxy.GWCSvc
{
    using System;
    using System.Threading;
    using Proxy.Data;
    using Proxy.Interface.Log;
    using Proxy.Log;

    public class HeartbeatManager
    {
        Proxy.SDK.GatewayManager _gatewayManager;
        int _gatewayRetryCount;

        public delegate void GatewayRetryErrorHandler(object sender, EventArgs e);

        private Timer heartbeatTimer;
        private TimerCallback heartbeatTimerDelegate;
        public int HeartbeatInterval
        {
            get
            {
                return 15;
            }
        }

        /// <summary>
        /// Counts reconnect attempts since the gateway was last seen Connected. It is reset to 0 on
        /// any tick that finds the gateway Connected, and it is changed only in HeartbeatTimerTick.
        /// </summary>
        int currentAttempt;

        public event GatewayRetryErrorHandler GatewayRetryErrorEvent;

        private IPrxLog prxLog = LogManager.PrxLog;

        public HeartbeatManager(Proxy.SDK.GatewayManager gatewayManager, int gatewayConnectRetryCount)
        {
            prxLog = LogManager.PrxLog;
            _gatewayManager = gatewayManager;
            _gatewayRetryCount = gatewayConnectRetryCount;

            prxLog.WriteInfo("AuditCleanupManager::ctor");
        }

        public void InitializeHeartbeat()
        {
            try
            {
                prxLog.WriteInfo("Calling Execute Heartbeat on service startup.");
                ExecuteHeartbeat();
                prxLog.WriteInfo("Calling Execute Heartbeat on service startup DONE.");
            }
            catch (Exception ex)
            {
                prxLog.WriteWarning("Exception occured during InitializeHeartbeat.");
                prxLog.WriteException(ex);
            }
            finally
            {
                prxLog.WriteInfo("Creating Heartbeat Manager timer callback.");
                Console.WriteLine("Creating Heartbeat Manager timer callback.");

                heartbeatTimerDelegate = new TimerCallback(HeartbeatTimerTick);
                // The period is HeartbeatInterval seconds, 15 * 1000 = 15,000 ms, and a due time
                // of 0 fires the first tick at once.
                heartbeatTimer = new Timer(heartbeatTimerDelegate, null,
                                      0, HeartbeatInterval * 1000);

                prxLog.WriteInfo("Started Heartbeat Manager timer callback - interval = {0} seconds", HeartbeatInterval);
                Console.WriteLine("Started Heartbeat Manager timer callback - interval = {0} seconds", HeartbeatInterval);
            }
        }

        public void ClearHeartbeatTimer()
        {
            prxLog.WriteInfo("Stopped Heartbeat Manager timer callback.");
            Console.WriteLine("Stopped Heartbeat Manager timer callback.");
            heartbeatTimer.Dispose();
        }

        private void HeartbeatTimerTick(object stateObject)
        {
            var logger = LogManager.PrxLog;
            try
            {
                logger.WriteInfo("ProxyGWCSvc::HeartbeatManager TimerTick Timer tasks starting");

                ExecuteHeartbeat();

                if (_gatewayManager.ConnectedState == Proxy.SDK.GateWayConnectedState.Connected)
                {
                    currentAttempt = 0;
                }

                // While the state is Connecting, an earlier connect attempt is still under way. On
                // such a tick, no new connect is started and the counter is left unchanged.
                if (_gatewayManager.ConnectedState != Proxy.SDK.GateWayConnectedState.Connecting)
                {
                    if (_gatewayManager.ConnectedState == Proxy.SDK.GateWayConnectedState.Disconnected || _gatewayManager.ConnectedState == Proxy.SDK.GateWayConnectedState.NotConnected)
                    {
                        // The counter is checked before it is incremented. With a retry count of
                        // 10, disconnected ticks 1 to 11 raise the counter from 0 to 11, and tick
                        // 12 sees 11 > 10 and raises the event, about 180 s after the first. The
                        // event is raised again on every later disconnected tick, and the connect
                        // attempt below still runs each time.
                        if (currentAttempt > _gatewayRetryCount && GatewayRetryErrorEvent != null)
                        {
                            logger.WriteWarning("Gateway reconnect attempts exhausted, trying to stop the service now.");
                            GatewayRetryErrorEvent(this, null);
                        }

                        _gatewayManager.ConnectToGateway();
                        currentAttempt++;
                        logger.WriteWarning("Current attempt count to reconnect to gateway is " + currentAttempt.ToString());
                    }
                }


                logger.WriteInfo("ProxyGWCSvc::HeartbeatManager TimerTick Timer tasks done");
            }
            catch (Exception ex)
            {
                logger.WriteWarning("Exception occured during HeartbeatManager.HeartbeatTimerTick");
                logger.WriteException(ex);
            }
        }

        private void ExecuteHeartbeat()
        {
            using (var prxConfigDataManager = new PrxConfigDataManager())
            {
                // The stamp is stored as the decimal string of a Windows file time, 100-ns
                // intervals in UTC, under the Service/Heartbeat setting.
                prxConfigDataManager.UpdateConfiguration("Service", "Heartbeat", DateTime.UtcNow.ToFileTimeUtc().ToString());
            }
        }
    }
}
