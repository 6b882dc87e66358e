/*
 * Static helpers that ask the ProxyOnDemandMgr COM component to recycle the application pool
 * running this site or to create the Identity Manager signing certificate. Each call creates a new
 * COM object, logs entry, and returns the component's result. If a COMException occurs it logs the
 * error and returns false.
 */
using System;
using System.Runtime.InteropServices;
using System.Web;

using static ProxyIdentityManager.LogManager;
using ProxyOnDemandMgrLib;

namespace ProxyIdentityManager
{
    // Return proxy name of current application pool, given IIS pool name?
    // App pool name cached in the application
    public class ProxyOnDemandManagerHelper
    {
        /// <summary>
        /// Returns its argument unchanged.
        /// </summary>
        private static string GetCurrentApplicationPoolName(string appPoolName)
        {
            return appPoolName;
        }

        public static bool RecycleThisApplicationPool()
        {
            PrxLog.WriteInfo("RecycleThisApplicationPool entered");

            // Use our COM object for now (express script needs to do this via WMI)
            try
            {
                // Only COMException is caught below; any other exception from creating or calling
                // the component reaches the caller.
                IProxyOnDemandMgr2 proxyOnDemandMgr = new ProxyOnDemandMgr();

                // indirect through HttpRuntime, not global
                // also confirm this via the path so we don't mis-match

                string path = HttpRuntime.AppDomainAppPath;
                string appid = HttpRuntime.AppDomainAppId;

                PrxLog.WriteInfo("RecycleThisApplicationPool requesting recycle of ID='{0}', Path='{1}'", appid, path);
                // The pool is identified by both the AppDomain id and the physical path. The
                // Identity Manager root is passed as null when no startup configuration is loaded.
                return proxyOnDemandMgr.RecycleApplicationPoolByPathAndTouch(appid, path, GlobalState.StartupConfiguration?.IdentityManagerRoot);
            }
            catch (COMException exc)
            {
                PrxLog.WriteError("RecycleThisApplicationPool failed: exception is...");
                PrxLog.WriteException(exc);
            }
            // Reached only after a COMException, so false always means the request to the
            // component failed.
            return false;
        }

        public static bool CreateIdentityManagerSigningCert()
        {
            PrxLog.WriteInfo("CreateIdentityManagerSigningCert entered");

            // Use our COM object for now (express script needs to do this via WMI)
            try
            {
                ProxyOnDemandMgr proxyOnDemandMgr = new ProxyOnDemandMgr();
                // Returns the component's own success flag unchanged.
                return proxyOnDemandMgr.CreateIdentityManagerSigningCertificate();
            }
            catch (COMException exc)
            {
                PrxLog.WriteError("CreateIdentityManagerSigningCert failed: exception is...");
                PrxLog.WriteException(exc);
            }
            return false;
        }
    }
}
