/*
 * Runs a once-a-minute timer that recycles the application pool when the stored authentication
 * configuration hash changes. Each tick first handles a failed startup: if the database answers,
 * it requests a recycle, and if not it waits for the next tick. Otherwise it uses a time stamp in
 * application state to allow at most one hash check per minute. It compares the database hash with
 * the value cached in application state and recycles on a mismatch. The tick also forces a garbage
 * collection every three hours.
 */
using System;
using System.Web;
using System.Threading;
using Proxy.Data;
using Proxy.Log;
using BrineLio.Models;

namespace BrineLio.Core
{
    public class PIMConfigHashCheckManager
    {
        #region private data
        /// <summary>
        /// Created by InitializePIMConfigHashCheck and disposed by ClearPIMConfigHashCheckTimer.
        /// </summary>
        private Timer PIMCghHashChkTimer = null;
        private TimerCallback PIMCfgHashTimerDelegate = null;
        #endregion private data

        #region public data
        /// <summary>
        /// Read by each tick through the timer state object, so it must be assigned before the
        /// first tick fires, one interval after the timer starts.
        /// </summary>
        public HttpApplicationState CurrentApplication = null;
        #endregion public data

     
        /// <summary>
        /// Used both as the first delay and as the period, so the first tick comes 60 seconds after
        /// start.
        /// </summary>
        private int TimerInterval
        {
            get
            {
                // Assume 1 minute
                int interval = 60000;
                return interval;
            }
        }

        /// <summary>
        /// Starts at construction time, so the first forced collection happens at least three hours
        /// later.
        /// </summary>
        private DateTime lastGarbageCollection = DateTime.UtcNow;

        #region constructor
        public PIMConfigHashCheckManager()
        {
            LogManager.PrxLog.WriteInfo("PIMConfigHashCheckManager::ctor");
        }
        #endregion  constructor

        #region public methods
        public void InitializePIMConfigHashCheck()
        {
            LogManager.PrxLog.WriteInfo("PIMConfigHashCheckManager::InitializePIMConfigHashCheck - Creating Heartbeat Manager timer callback.");
            PIMCfgHashTimerDelegate = new TimerCallback(PIMConfigHashCheckTick);
            // Passes this instance as timer state; the tick casts it back to reach
            // CurrentApplication.
            PIMCghHashChkTimer = new Timer(PIMCfgHashTimerDelegate, this, TimerInterval, TimerInterval);

            LogManager.PrxLog.WriteInfo("PIMConfigHashCheckManager::InitializePIMConfigHashCheck - Started PIM Config Hash Check Manager timer callback - interval = {0} seconds", TimerInterval / 1000);
        }

        /// <summary>
        /// Clear the PIM Config Hash check timer task.
        /// </summary>
        public void ClearPIMConfigHashCheckTimer()
        {
            LogManager.PrxLog.WriteInfo("PIMConfigHashCheckManager::ClearPIMConfigHashCheckTimer - Stopped PIM Config Hash Check Manager timer callback.");

            try
            {
                // If the timer was never created, the null reference thrown here is swallowed by
                // the catch.
                PIMCghHashChkTimer.Dispose();
            }
            catch (Exception)
            {
                // ignore
            }
        }
        #endregion public methods

        #region private methods
        private void PIMConfigHashCheckTick(object stateObject)
        {
            try
            {
                // A non-null startup exception means the application did not start; reading the
                // hash setting serves only as a database reachability probe before asking for a
                // recycle.
                if (GlobalState.StartupException != null)
                {
                    LogManager.PrxLog.WriteInfo("PIMConfigHashCheckManager::PIMConfigHashCheckTick found WC is inoperable");

                    try
                    {
                        using (PrxConfigDataManager pcdMgr = new PrxConfigDataManager())
                        {
                            pcdMgr.GetPIMSettingValue("PIMConfigHash");
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManager.PrxLog.WriteInfo("PIMConfigHashCheckManager::PIMConfigHashCheckTick found SQL inaccessible");
                        LogManager.PrxLog.WriteException(ex);
                        // Returning here leaves the application as it is and retries the probe on
                        // the next tick.
                        return;
                    }

                    LogManager.PrxLog.WriteInfo("PIMConfigHashCheckManager::PIMConfigHashCheckTick requesting application recycle");
                    ProxyOnDemandManagerHelper.RecycleThisApplicationPool();
                    return;
                }

                LogManager.PrxLog.WriteInfo("PIMConfigHashCheckManager::PIMConfigHashCheckTick TimerTick Timer task starting at {0}", DateTime.Now);
                HttpApplicationState currentApplct = ((PIMConfigHashCheckManager)stateObject).CurrentApplication;

                if (CanCallPIMHashCheck(currentApplct))
                {
                    PerformPIMHashCheck(currentApplct);
                }

                // collect garbage every 3 hours
                if (DateTime.UtcNow.Subtract(lastGarbageCollection) > TimeSpan.FromHours(3))
                {
                    LogManager.PrxLog.WriteWarning("PIMConfigHashCheckManager::PIMConfigHashCheckTick starting garbage collection, memory={0}", GC.GetTotalMemory(false));
                    GC.Collect();
                    lastGarbageCollection = DateTime.UtcNow;
                    LogManager.PrxLog.WriteWarning("PIMConfigHashCheckManager::PIMConfigHashCheckTick completed garbage collection, memory={0}", GC.GetTotalMemory(false));
                }

                LogManager.PrxLog.WriteInfo("PIMConfigHashCheckManager::PIMConfigHashCheckTick TimerTick Timer task done");
            }
            catch (Exception exp)
            {
                LogManager.PrxLog.WriteWarning("PIMConfigHashCheckManager::PIMConfigHashCheckTick Exception occured.");
                LogManager.PrxLog.WriteException(exp);
            }
        }

        /// <summary>
        /// Holds the application lock across the read and the write, so among all callers sharing
        /// this application state only one claims each one-minute slot. A missing stamp counts as
        /// due. Example: a stamp at t allows a check at t+60s and moves the stamp there, but
        /// refuses a check at t+59s.
        /// </summary>
        public static bool CanCallPIMHashCheck(HttpApplicationState application)
        {
            bool retVal = false;

            application.Lock();
            object lastPIMHashCheckTime = application["LASTPIMCONFIGHASHCHECK"];
            if (lastPIMHashCheckTime == null)
            {
                LogManager.PrxLog.WriteDebug("PerformPIMHashCheck::CallPIMHashCheck, Last Config Hash check is null.");
                DateTime currentDateTime = DateTime.UtcNow;
                application["LASTPIMCONFIGHASHCHECK"] = currentDateTime;
                retVal = true;
            }
            else
            {
                DateTime now = DateTime.UtcNow;
                if (((DateTime)lastPIMHashCheckTime).AddMinutes(1) <= now)
                {
                    LogManager.PrxLog.WriteDebug("PerformPIMHashCheck::CallPIMHashCheck, Last Config Hash check, setting value from: {0} to: {1}.", lastPIMHashCheckTime, now);
                    application["LASTPIMCONFIGHASHCHECK"] = now;
                    retVal = true;
                }
            }
            application.UnLock();

            return retVal;
        }

        /// <summary>
        /// Returns true only when a hash mismatch led to a recycle request that reported success. A
        /// null or empty database hash does nothing. The first non-empty hash is cached in
        /// application state, and later checks compare against it with case-sensitive ordinal
        /// equality. Any exception is logged and yields false.
        /// </summary>
        public static bool PerformPIMHashCheck(HttpApplicationState application)
        {
            bool retVal = false;
            try
            {
                using (PrxConfigDataManager configDataMgr = new PrxConfigDataManager())
                {
                    string PIMConfigHash = configDataMgr.GetPIMSettingValue("PIMConfigHash");
                    if (!string.IsNullOrEmpty(PIMConfigHash))
                    {
                        if (application["PIMCONFIGHASH"] == null)
                        {
                            LogManager.PrxLog.WriteDebug("PerformPIMHashCheck::PerformPIMHashCheck, value in session is null, set value read from database.");
                            application.Lock();
                            application["PIMCONFIGHASH"] = PIMConfigHash;
                            application.UnLock();
                        }
                        else
                        {
                            if (!((string)application["PIMCONFIGHASH"]).Equals(PIMConfigHash))
                            {
                                LogManager.PrxLog.WriteDebug("PerformPIMHashCheck::PerformPIMHashCheck, Authentication Manager Configuration has changed, Calling RecycleThisApplicationPool.");
                                retVal = ProxyOnDemandManagerHelper.RecycleThisApplicationPool();
                            }
                            else
                            {
                                LogManager.PrxLog.WriteDebug("PerformPIMHashCheck::PerformPIMHashCheck, value in session IS SAME AS value from database.");
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                LogManager.PrxLog.WriteError("PerformPIMHashCheck::PerformPIMHashCheck exception:");
                LogManager.PrxLog.WriteException(exp);
            }
            return retVal;
        }
        #endregion private methods
    }
}
