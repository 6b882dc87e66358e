/*
 * Runs a once-a-minute background check on a thread-pool timer. InitializeDatabaseChangeMonitor
 * starts the timer and passes this instance as its state. After a failed startup, recorded in
 * GlobalState.StartupException, each tick waits until the database is reachable and then recycles
 * the application pool. Otherwise each tick asks SiteManager whether a database change check may
 * run, and recycles when a change is reported. CurrentApplication must be set before the first
 * tick, and ClearDatabaseChangeMonitorTimer stops the ticks.
 */
using System;
using System.Threading;
using System.Web;

using Proxy.Log;

namespace ProxyIdentityManager
{
    public class DatabaseChangeMonitor
    {
        #region Constructors
        public DatabaseChangeMonitor()
        {
            LogManager.PrxLog.WriteInfo("DatabaseChangeMonitor::ctor");
        }
        #endregion Constructors

        #region Properties
        private int TimerInterval
        {
            get
            {
                // This value serves as both the due time and the period, so the first tick comes
                // 60 seconds after start, not immediately.
                return (60 * 1000) /* 60 seconds */;
            }
        }
        #endregion Properties

        #region Timer related;

        //hearbeat timer
        private System.Threading.Timer DatabaseChangeMonitorTimer;
        private System.Threading.TimerCallback DatabaseChangeTimerDelegate;

        //don't forget to use this....HttpApplicationState is not thread-safe
        public System.Web.HttpApplicationState CurrentApplication;

        /// <summary>
        /// Timer callbacks run on thread-pool threads, and two ticks can overlap if one runs longer
        /// than the interval.
        /// </summary>
        public void InitializeDatabaseChangeMonitor()
        {
            LogManager.PrxLog.WriteInfo("Creating DatabaseChangeMonitor heartbeat timer callback.");

            //create the callback using the local method
            this.DatabaseChangeTimerDelegate = new TimerCallback(DatabaseChangeMonitorTick);
            //Create a timer that invokes the delegate every interval
            this.DatabaseChangeMonitorTimer = new Timer(DatabaseChangeTimerDelegate,
                                                        this,
                                                        TimerInterval,
                                                        TimerInterval);

            LogManager.PrxLog.WriteInfo("Started DatabaseChangeMonitor heartbeat timer callback - interval = {0} seconds", (TimerInterval / 1000));
        }

        /// <summary>
        /// Dispose stops future ticks, but a tick already running still finishes. Any exception is
        /// swallowed, including the NullReferenceException raised when the timer was never created.
        /// </summary>
        public void ClearDatabaseChangeMonitorTimer()
        {
            LogManager.PrxLog.WriteInfo("Stopped DatabaseChangeMonitor heartbeat timer callback.");
            try
            {
                DatabaseChangeMonitorTimer.Dispose();
            }
            catch (Exception)
            {
            }
        }
        #endregion Timer related;

        #region Timer Task

        /// <summary>
        /// This method is called from the heartbeat timer
        /// </summary>
        /// <param name="stateObject"></param>
        private void DatabaseChangeMonitorTick(object stateObject)
        {
            // Every exception is caught and logged here, because an unhandled exception on a timer
            // thread would end the process; the timer keeps ticking afterwards.
            try
            {
                // A non-null StartupException marks a failed startup. In that case the tick does
                // nothing until IsSQLDatabaseAccessible succeeds, and then it recycles the pool.
                if ((GlobalState.StartupException != null))
                {
                    LogManager.PrxLog.WriteInfo("DatabaseChangeMonitor::DatabaseChangeMonitorTick found PIM is inoperable");
                    if (!Database.IsSQLDatabaseAccessible())
                    {
                        LogManager.PrxLog.WriteInfo("DatabaseChangeMonitor::DatabaseChangeMonitorTick found SQL inaccessible");
                        return;
                    }
                    //recycle the app pool
                    LogManager.PrxLog.WriteInfo("DatabaseChangeMonitor::DatabaseChangeMonitorTick requesting application recycle");
                    ProxyOnDemandManagerHelper.RecycleThisApplicationPool();
                }
                else
                {
                    LogManager.PrxLog.WriteInfo("DatabaseChangeMonitor::DatabaseChangeMonitorTick task starting at {0}", DateTime.Now);
                    //don't forget to use this....HttpApplicationState is not thread-safe
                    HttpApplicationState hAppState = ((DatabaseChangeMonitor)stateObject).CurrentApplication;
                    // stateObject is this instance, passed as the timer state, so hAppState is its
                    // CurrentApplication field. A recycle happens only when SiteManager both
                    // allows the check and reports a change.
                    if (SiteManager.CanCallDatabaseChangeCheck(hAppState))
                    {
                        if (SiteManager.PerformDatabaseChangeCheck(hAppState))
                        {
                            ProxyOnDemandManagerHelper.RecycleThisApplicationPool();
                        }
                    }
                    LogManager.PrxLog.WriteInfo("DatabaseChangeMonitor::DatabaseChangeMonitorTick task done");
                }
            }
            catch (Exception except)
            {
                LogManager.PrxLog.WriteWarning("DatabaseChangeMonitor::DatabaseChangeMonitorTick Exception occured.");
                LogManager.PrxLog.WriteException(except);
            }
        }

        #endregion Timer Task
    }
}
