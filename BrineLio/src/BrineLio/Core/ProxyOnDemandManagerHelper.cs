/*
 * Asks the on-demand manager component to recycle the application pool of the running web
 * application, identified by its app-domain id and physical path. It returns that component's
 * result. A COMException is logged and yields false, while other exceptions propagate to the
 * caller.
 */
using System;
using System.Web;
using System.Runtime.InteropServices;
using ProxyOnDemandMgrLib;
using BrineLio.Models;

namespace BrineLio.Core
{
    public class ProxyOnDemandManagerHelper
    {
        public static bool RecycleThisApplicationPool()
        {
            LogManager.PrxLog.WriteInfo("RecycleThisApplicationPool entered");

            try
            {
                ProxyOnDemandMgr onDemandMgr = new ProxyOnDemandMgr();
                string siteId = HttpRuntime.AppDomainAppId;
                string applctPath = HttpRuntime.AppDomainAppPath;

                LogManager.PrxLog.WriteInfo("RecycleThisApplicationPool requesting recycle of ID='{0}', Path='{1}'", siteId, applctPath);

                // Pass the expected Web Console DNS address to assist the ProxyOnDemandMgr in failures
                return onDemandMgr.RecycleApplicationPoolByPathAndTouch(siteId, applctPath, GlobalState.StartupConfiguration?.WebConsoleRootInternal);
            }
            catch (COMException ex)
            {
                LogManager.PrxLog.WriteException(ex);
            }

            return false;
        }
    }
}
