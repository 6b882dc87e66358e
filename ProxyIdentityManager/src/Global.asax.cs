/*
 * On start, keeps the application state in a static field, registers Web API attribute routes
 * before the MVC default route, records this process's id in the database under component type 2,
 * and starts the database-change monitor with the application state. On end, it stops that
 * monitor's timer.
 */
using System.Diagnostics;
using System.Web;
using System.Web.Http;
using System.Web.Mvc;
using System.Web.Routing;

namespace ProxyIdentityManager
{
    /// <summary>Routes (Web API by attribute, then MVC), the database-change monitor and the process id record.</summary>
    public class MvcApplication : HttpApplication
    {
        public const int PIMComponentType = 2;
        /// <summary>
        /// Set by Application_Start; Startup records the settings hash here only when this is not
        /// null.
        /// </summary>
        public static HttpApplicationState State;
        private static DatabaseChangeMonitor monitor_;

        protected void Application_Start()
        {
            State = Application;
            GlobalConfiguration.Configure(config => config.MapHttpAttributeRoutes());
            RouteTable.Routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            RouteTable.Routes.MapRoute("Default", "{controller}/{action}/{id}", new { controller = "Home", action = "Index", id = UrlParameter.Optional });
            Database.UpdateComponentProcessID(PIMComponentType, Process.GetCurrentProcess().Id);
            // The monitor gets the live application state, the same object that State holds.
            monitor_ = new DatabaseChangeMonitor { CurrentApplication = Application };
            monitor_.InitializeDatabaseChangeMonitor();
        }

        protected void Application_End()
        {
            // monitor_ is still null if Application_Start threw before the monitor was created,
            // for example in UpdateComponentProcessID.
            monitor_?.ClearDatabaseChangeMonitorTimer();
        }
    }
}
