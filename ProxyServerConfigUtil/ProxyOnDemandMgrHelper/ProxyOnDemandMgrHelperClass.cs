using System;
using Microsoft.Web.Administration;
using Proxy.Log;

namespace Proxy.OnDemandMgr.Helper
{
    /// <summary>IIS actions the product's web applications need done on their behalf.</summary>
    public class ProxyOnDemandMgrHelperClass
    {
        /// <summary>Starts the pool when it is not running; true when it runs afterwards, false when missing or not startable.</summary>
        public bool EnsureApplicationPoolStarted(string poolName)
        {
            try
            {
                ApplicationPool pool = new ServerManager().ApplicationPools[poolName];
                if (pool == null)
                    return false;
                if (pool.State != ObjectState.Started)
                {
                    LogManager.PrxLog.WriteInfo("EnsureApplicationPoolStarted starting pool '{0}' ({1})", poolName, pool.State);
                    pool.Start();
                }
                return pool.State == ObjectState.Started;
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteException(ex);
                return false;
            }
        }
    }
}
