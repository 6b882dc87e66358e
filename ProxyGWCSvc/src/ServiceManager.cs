/*
 * Starts and stops the service's work. StartOperation creates a GatewayManager and connects it. It
 * then builds the audit transform, audit cleanup and heartbeat managers and runs each initializer
 * on its own thread, which returns once that manager's timer is running. The heartbeat manager
 * shares the GatewayManager and reports exhausted reconnects through an event that stops the
 * Windows service. StopOperation disposes the three timers before disconnecting, and it needs
 * StartOperation to have completed.
 */
namespace Proxy.GWCSvc
{
    using System;
    using System.Configuration;
    using System.Threading;
    using Proxy.Interface.Log;
    using Proxy.Log;
    using Proxy.SDK;

    public class ServiceManager
    {
        private GatewayManager gatewayManager;
        private AuditTransformManager auditTransformManager;
        private AuditCleanupManager auditCleanupManager;
        private HeartbeatManager heartbeatManager;
        /// <summary>
        /// Read from the RetryCount app setting on each access. A missing value makes int.Parse
        /// throw on null, and a non-numeric value throws a format error; both leave the default of
        /// 10.
        /// </summary>
        public int GatewayConnectRetryCount
        {
            get
            {
                int retryCount = 10;

                try
                {
                    retryCount = int.Parse(ConfigurationManager.AppSettings["RetryCount"]);
                }
                catch (Exception)
                {
                }

                return retryCount;
            }
        }

        public ServiceManager()
        {
        }
        public void StartOperation()
        {
            IPrxLog prxLog = LogManager.PrxLog;

            try
            {
                prxLog.WriteInfo("Starting Service.");
                Console.WriteLine("Starting Service.");

                //get the gateway instance (work around the singleton proxysdk)
                gatewayManager = new GatewayManager(true, ProductName());

                prxLog.WriteInfo("Gateway Instance retrieved, Connecting to gateway.");
                Console.WriteLine("Gateway Instance retrieved, Connecting to gateway.");

                //Connect with Gateway
                gatewayManager.ConnectToGateway();

                prxLog.WriteInfo("Gateway connected, ready for events.");
                Console.WriteLine("Gateway connected, ready for events.");

                prxLog.WriteInfo("Initializing Audit Transform Manager.");
                Console.WriteLine("Initializing Audit Transform Manager.");

                //Update Audit Transform
                auditTransformManager = new AuditTransformManager();
                // Each initializer runs on its own thread, so a slow database read or startup
                // cleanup does not delay the others or the return to the caller. The DONE messages
                // mean only that the thread was started, not that initialization finished.
                Thread thread = new Thread(auditTransformManager.InitializeAuditTransform);
                thread.Start();

                prxLog.WriteInfo("Initializing Audit Transform Manager DONE.");
                Console.WriteLine("Initializing Audit Transform Manager DONE.");
                
                prxLog.WriteInfo("Initializing Audit Cleanup Manager.");
                Console.WriteLine("Initializing Audit Cleanup Manager.");

                //Update Audit Cleanup
                auditCleanupManager = new AuditCleanupManager();
                Thread thread2 = new Thread(auditCleanupManager.InitializeAuditCleanup);
                thread2.Start();

                prxLog.WriteInfo("Initializing Audit Cleanup Manager DONE.");
                Console.WriteLine("Initializing Audit Cleanup Manager DONE.");

                //Update Heartbeat
                heartbeatManager = new HeartbeatManager(gatewayManager, GatewayConnectRetryCount);
                // Subscribed before the heartbeat thread starts, so the handler is already
                // attached when the first tick checks for subscribers.
                heartbeatManager.GatewayRetryErrorEvent += new HeartbeatManager.GatewayRetryErrorHandler(heartbeatManager_GatewayRetryErrorEvent);

                Thread thread3 = new Thread(heartbeatManager.InitializeHeartbeat);
                thread3.Start();

                prxLog.WriteInfo("Initializing Heartbeat Manager DONE.");
                Console.WriteLine("Initializing Heartbeat Manager DONE.");
            }
            catch (Exception ex)
            {
                prxLog.WriteException(ex);
                // Rethrown after logging so that the caller, either OnStart or the debug session,
                // sees that startup failed.
                throw;
            }
        }

        void heartbeatManager_GatewayRetryErrorEvent(object sender, EventArgs e)
        {
            IPrxLog prxLog = LogManager.PrxLog;

            try
            {
                prxLog.WriteWarning("heartbeatManager_GatewayRetryErrorEvent event handler. Retry to connect to gateway has been exhausted. Trying to shutdown the service.");

                // ServiceInstance is set only when a PrxGWC is constructed. In a -debug session it
                // is null, so the event is only logged.
                PrxGWC svc = PrxGWC.ServiceInstance;

                if (svc != null)
                    svc.Stop();
            }
            catch (Exception ex)
            {
                prxLog.WriteException(ex);
            }
        }
        /// <summary>
        /// Stop the background activities and disconnect from the gateway.
        /// </summary>
        public void StopOperation()
        {
            IPrxLog prxLog = LogManager.PrxLog;

            try
            {
                prxLog.WriteInfo("Stopping Service: cancelling background activities.");

                // Disposing the timers stops further ticks, including heartbeat reconnects, before
                // the gateway is disconnected; a callback already running may still finish. An
                // exception at any step is logged, skips the remaining steps and is not rethrown.
                heartbeatManager.ClearHeartbeatTimer();
                auditTransformManager.ClearTimer();
                auditCleanupManager.ClearTimer();

                prxLog.WriteInfo("Stopping Service: disconnecting from gateway.");

                gatewayManager.DisConnectFromGateway();

                prxLog.WriteInfo("Disconnect successful.");
            }
            catch (Exception ex)
            {
                prxLog.WriteException(ex);
            }
        }

        public static string ProductName()
        {
            // The default name is used when the ProductName app setting is missing or empty, and
            // it is passed to the GatewayManager constructor.
            string retVal = "Proxy Companion Service";

            try
            {
                string product = ConfigurationManager.AppSettings["ProductName"];
                if (!string.IsNullOrEmpty(product))
                {
                    retVal = product;
                }
            }
            catch (Exception)
            {
            }

            return retVal;
        }
    }
}
