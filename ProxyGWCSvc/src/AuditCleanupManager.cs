/*
 * Runs a daily purge of audit records older than three months. InitializeAuditCleanup performs one
 * purge straight away and then, whether or not that purge threw, starts a System.Threading.Timer
 * whose callback TimerTick repeats it. Both paths go through ExecuteCleanup, which opens a
 * ProxyDataManager and passes it a cutoff time. ClearTimer disposes that timer, so it relies on
 * InitializeAuditCleanup having run first.
 */
namespace Proxy.GWCSvc
{
    using System;
    using System.Threading;
    using Proxy.Data;
    using Proxy.Interface.Log;
    using Proxy.Log;

    public class AuditCleanupManager
    {
        private Timer stateTimer;
        private TimerCallback timerDelegate;
        /// <summary>
        /// Interval in minutes. 1440 minutes gives a timer period of 1440 * 60 * 1000 = 86,400,000
        /// ms, which is one day.
        /// </summary>
        public int AuditCleanupInterval
        {
            get
            {
                return 1440;
            }
        }

        private IPrxLog prxLog = LogManager.PrxLog;

        public AuditCleanupManager()
        {
            prxLog = LogManager.PrxLog;

            prxLog.WriteInfo("AuditCleanupManager::ctor");
        }

        public void InitializeAuditCleanup()
        {
            try
            {
                prxLog.WriteInfo("Calling Audit Cleanup on service startup.");
                ExecuteCleanup();
                prxLog.WriteInfo("Calling Audit Cleanup on service startup DONE.");
            }
            catch (Exception ex)
            {
                prxLog.WriteWarning("Exception occured during AuditCleanupManager.InitializeAuditCleanup");
                prxLog.WriteException(ex);
            }
            finally
            {
                prxLog.WriteInfo("Creating Audit Cleanup timer callback.");
                Console.WriteLine("Creating Audit Cleanup timer callback.");

                timerDelegate = new TimerCallback(TimerTick);
                // A due time of 0 makes the first tick fire at once, and the period converts
                // AuditCleanupInterval from minutes to milliseconds. Holding the timer in a field
                // keeps it reachable, so the garbage collector does not reclaim it and it keeps
                // firing.
                stateTimer = new Timer(timerDelegate, null,
                                      0, AuditCleanupInterval * 60 * 1000);

                prxLog.WriteInfo("Started Audit Cleanup timer callback - interval = {0} minutes", AuditCleanupInterval);
                Console.WriteLine("Started Audit Cleanup timer callback - interval = {0} minutes", AuditCleanupInterval);
            }
        }

        public void ClearTimer()
        {
            prxLog.WriteInfo("Stopped Audit Cleanup timer callback.");
            Console.WriteLine("Stopped Audit Cleanup timer callback.");
            stateTimer.Dispose();
        }

        /// <summary>
        /// Runs on a thread-pool thread. Exceptions are logged and swallowed here, because an
        /// exception escaping a timer callback would end the process.
        /// </summary>
        private void TimerTick(object stateObject)
        {
            var logger = LogManager.PrxLog;
            try
            {
                logger.WriteInfo("ProxyGWCSvc::AuditCleanupManager TimerTick Timer tasks starting");
                ExecuteCleanup();
                logger.WriteInfo("ProxyGWCSvc::AuditCleanupManager TimerTick Timer tasks done");
            }
            catch (Exception ex)
            {
                logger.WriteWarning("Exception occured during AuditCleanupManager.TimerTick");
                logger.WriteException(ex);
            }
        }

        private void ExecuteCleanup()
        {
            using (var dataManager = new ProxyDataManager())
            {
                long endTimeUtcTicks;
                var endTimeLocal = DateTime.Now;
                // The cutoff is three calendar months before the local current time. It is
                // converted to UTC and expressed as a Windows file time, counted in 100-ns
                // intervals from the file-time epoch, which is the unit AuditCleanup receives.
                endTimeUtcTicks = endTimeLocal.AddMonths(-3).ToFileTimeUtc();
                prxLog.WriteInfo("ProxyGWCSvc::AuditCleanupManager: deleting records older than: " + endTimeUtcTicks);
                dataManager.AuditCleanup(endTimeUtcTicks);
                prxLog.WriteInfo("ProxyGWCSvc::AuditCleanupManager: completed deleting records older than: " + endTimeUtcTicks);
            }
        }
    }
}
