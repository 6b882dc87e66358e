using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Optimization;
using System.Web.Routing;
using BrineLio.Core;
using ConnectionWindow.RCConnectionSessions;

namespace BrineLio
{
    /// <summary>
    /// The web console application: routes ("wc" is the signed-in console, "Administration" and
    /// "Service/{subscriptionName}" the hosted portal roots, "RC" the in-browser connection window's launch
    /// "{controller}/RC/{hostKey}/{0|1}" that the connection URLs popup shows), bundles, the RC connection window, the global exception filter,
    /// the PIM configuration hash check and the session registry used by back-channel logout.
    /// </summary>
    public class MvcApplication : HttpApplication
    {
        private static PIMConfigHashCheckManager pimConfigHashCheck_;

        public static void RegisterRoutes(RouteCollection routes)
        {
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            routes.MapRoute("wc", "wc", new { controller = "Home", action = "Index" });
            routes.MapRoute("Administration", "Administration", new { controller = "Home", action = "Root", subscriptionName = "Administration" });
            routes.MapRoute("Service", "Service/{subscriptionName}", new { controller = "Home", action = "Root" });
            routes.MapRoute("RC", "{controller}/RC/{id}/{vOnly}", new { action = "RC" });
            routes.MapRoute("Default", "{controller}/{action}/{id}", new { controller = "Home", action = "Root", id = UrlParameter.Optional });
        }

        protected void Application_Start()
        {
            AreaRegistration.RegisterAllAreas();
            MvcHandler.DisableMvcResponseHeader = true;
            GlobalFilters.Filters.Add(new ProxyExceptionHandler());
            RegisterRoutes(RouteTable.Routes);
            BundleConfig.RegisterBundles(BundleTable.Bundles);
            RCConfig.RegisterAll();
            RCConfig.SetConnectionWindowSite(new WebRCContext());
            RCConfig.SetLogging(new WebRCLogger(), LogManager.GetDebugLogFiterFlags("WebRC", 0));
            RCConfig.Initialize(); // logging is set before Initialize
            Application["OPERATIONMODE"] = SiteManager.GetOperationMode();

            pimConfigHashCheck_ = new PIMConfigHashCheckManager { CurrentApplication = Application };
            pimConfigHashCheck_.InitializePIMConfigHashCheck();
            LogManager.PrxLog.WriteInfo("Web Console application started");
        }

        protected void Session_Start(object sender, EventArgs e) => SessionCollectionManager.ProcessOnStartSession(Session);

        protected void Session_End(object sender, EventArgs e) => SessionCollectionManager.ProcessOnEndSession(Session);
    }
}
