/*
 * Periodically asks the data layer to transform audit data, on a period read from configuration.
 * InitializeAuditTransform reads the Service/AuditTransformInterval setting through
 * PrxConfigDataManager into the interval field. In its finally block it then starts a timer whose
 * callback TimerTick calls ExecuteTransform, which hands the work to
 * ProxyDataManager.AuditTransform. No transform runs before the timer starts; the timer's zero due
 * time makes the first run. ClearTimer disposes the timer and depends on the initializer having
 * run.
 */
namespace Proxy.GWCSvc
{
    using System;
    using System.Threading;
    using Proxy.Data;
    using Proxy.Entity.Common;
    using Proxy.Interface.Log;
    using Proxy.Log;

    public class AuditTransformManager
    {
        private Timer stateTimer;
        private TimerCallback timerDelegate;
        private int interval;
        public int AuditTransformInterval
        {
            get
            {
                return interval;
            }
        }

        private IPrxLog prxLog = LogManager.PrxLog;

        public AuditTransformManager()
        {
            prxLog = LogManager.PrxLog;

            prxLog.WriteInfo("AuditTransformManager::ctor");
        }

        public void InitializeAuditTransform()
        {
            try
            {
                prxLog.WriteInfo("Reading Audit Transform interval from database");

                // Sets a default of one minute before the database read. A missing, invalid or
                // failing configuration therefore still leaves a usable period.
                interval = 1;

                using (var prxConfigDataManager = new PrxConfigDataManager())
                {
                    ProxyConfigCollection configCollection = prxConfigDataManager.GetConfiguration(null, "Service",
                        "AuditTransformInterval");
                    // The setting is used only when exactly one entry comes back and its value is
                    // non-empty and parses to a positive integer. For example, "30" gives 30
                    // minutes, while "0", "-5", "abc" or two matching rows keep the default of 1.
                    if (configCollection.Count == 1 && !string.IsNullOrEmpty(configCollection[0].ConfigValue))
                    {
                        int configuredInterval;
                        if (int.TryParse(configCollection[0].ConfigValue, out configuredInterval) && configuredInterval > 0)
                        {
                            interval = configuredInterval;
                        }
                    }

                    prxLog.WriteInfo("Audit Transform interval value is {0}", interval);
                }
            }
            catch (Exception ex)
            {
                prxLog.WriteWarning("Exception occured during InitializeAuditTransform. Error reading audit transform interval configuration from database");
                prxLog.WriteException(ex);
            }
            finally
            {
                prxLog.WriteInfo("Creating Audit Transform timer callback.");
                Console.WriteLine("Creating Audit Transform timer callback.");

                timerDelegate = new TimerCallback(TimerTick);
                // This runs in finally, so the timer starts even when the configuration read
                // threw. A 30-minute interval gives a period of 30 * 60 * 1000 = 1,800,000 ms.
                stateTimer = new Timer(timerDelegate, null,
                                      0, AuditTransformInterval * 60 * 1000);

                prxLog.WriteInfo("Started Audit Transform timer callback - interval = {0} minutes", AuditTransformInterval);
                Console.WriteLine("Started Audit Transform timer callback - interval = {0} minutes", AuditTransformInterval);
            }
        }

        public void ClearTimer()
        {
            prxLog.WriteInfo("Stopped Audit Transform timer callback.");
            Console.WriteLine("Stopped Audit Transform timer callback.");
            stateTimer.Dispose();
        }

        /// <summary>
        /// Timer callback. Exceptions are logged and swallowed, so a failed transform does not end
        /// the process and the next tick still runs.
        /// </summary>
        private void TimerTick(object stateObject)
        {
            var logger = LogManager.PrxLog;
            try
            {
                logger.WriteInfo("ProxyGWCSvc::AuditCleanupManager TimerTick Timer tasks starting");
                ExecuteTransform();
                logger.WriteInfo("ProxyGWCSvc::AuditCleanupManager TimerTick Timer tasks done");
            }
            catch (Exception ex)
            {
                logger.WriteException(ex);
            }
        }

        private void ExecuteTransform()
        {
            using (var dataManager = new ProxyDataManager())
            {
                dataManager.AuditTransform();
            }
        }
    }
}
