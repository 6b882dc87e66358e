/*
 * Handles the MVC application's lifecycle events. At start it sets up logging, areas, filters,
 * routes and bundles, then stores the connection string in application state along with whether a
 * mac.hod.internal.json.txt file exists in the remote-desktop app folder. Each new session logs
 * the browser's accepted languages. An unhandled request error is logged, turned into a status
 * code and rendered by HomeController's Error action, with a redirect to that action if rendering
 * fails. SiteManager supplies the logger and the remote-desktop app path.
 */
using System.Web.UI;
using BrineLioRoot.Core;
using BrineLioRoot.Controllers;
using System.Web.Mvc;
using System;
using System.Web.Optimization;
using System.Web;
using System.Configuration;
using Proxy.Log;
using System.IO;

namespace BrineLioRoot
{
    // Note: For instructions on enabling IIS6 or IIS7 classic mode, 
    // visit http://go.microsoft.com/?LinkId=9394801

    public class MvcApplication : System.Web.HttpApplication
    {
        public static void RegisterGlobalFilters(System.Web.Mvc.GlobalFilterCollection filters)
        {
            // HandleErrorAttribute applies to every action; exceptions it does not handle continue
            // to Application_Error below.
            filters.Add(new HandleErrorAttribute());
        }

        public static void RegisterRoutes(System.Web.Routing.RouteCollection routes)
        {
            // Keeps .axd handler requests such as WebResource.axd out of MVC routing.
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");

            // A URL such as /Home/Index/5 maps to HomeController.Index with id 5; missing segments
            // fall back to Home, Index and no id.
            routes.MapRoute(
                "Default", // Route name
                "{controller}/{action}/{id}", // URL with parameters
                new { controller = "Home", action = "Index", id = UrlParameter.Optional } // Parameter defaults
            );
            
            SiteManager.PrxLog.WriteInfo("WebRoot Application start, Registered routes...");
        }

        protected void Application_Start()
        {
            // Called before every other start-up step, so all later log calls in this method,
            // including the one in RegisterRoutes, come after it.
            LogManager.InitializeDebugLogger("WebRoot", "PWR", true);
            System.Web.Mvc.AreaRegistration.RegisterAllAreas();
            // Stops MVC from adding its version header to responses.
            System.Web.Mvc.MvcHandler.DisableMvcResponseHeader = true;
            RegisterGlobalFilters(System.Web.Mvc.GlobalFilters.Filters);
            RegisterRoutes(System.Web.Routing.RouteTable.Routes);
            BundleConfig.RegisterBundles(System.Web.Optimization.BundleTable.Bundles);

            //Variable Constants Used. 
            try
            {
                // If the ProxyRootDbEntities connection string is missing, the indexer returns
                // null and the resulting exception is swallowed, leaving CONNECTIONSTRING unset.
                Application["CONNECTIONSTRING"] = ConfigurationManager.ConnectionStrings["ProxyRootDbEntities"].ConnectionString;
            }
            catch (Exception dev)
            {
            }

            // Remote Application
            try
            {
                SiteManager.PrxLog.WriteInfo("Application_Start, path to mac hod json " + Path.Combine(HttpContext.Current.Server.MapPath(SiteManager.RemoteDesktopAppName()), "mac.hod.internal.json.txt"));
                // MACJSONHOD ends as 1 when the file exists, 0 when it does not, and 2 when the
                // check itself throws, so a missing file can be told apart from a failed check.
                if (File.Exists(Path.Combine(HttpContext.Current.Server.MapPath(SiteManager.RemoteDesktopAppName()), "mac.hod.internal.json.txt")))
                {
                    Application["MACJSONHOD"] = 1;
                }
                else
                {
                    Application["MACJSONHOD"] = 0;
                }
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteWarning("Error checking MAC HOD file exists");
                LogManager.PrxLog.WriteException(ex);
                Application["MACJSONHOD"] = 2;
            }
            //End Remote Application
        }

        protected void Session_Start()
        {
            try
            {
                string[] userLanguages = HttpContext.Current.Request.UserLanguages;                
                string sLanguages = string.Empty;
                // UserLanguages is null when the request has no Accept-Language header; the
                // foreach then throws and the catch only logs it. Example: "en-US" and "fr" are
                // logged as "en-US,fr,".
                foreach (string language in userLanguages)
                {
                    sLanguages += language + ",";
                }
                SiteManager.PrxLog.WriteInfo("User Languages {0}", sLanguages);
            }
            catch(Exception ex)
            {
                SiteManager.PrxLog.WriteException(ex);
            }
        }

        // http://stackoverflow.com/questions/2573018/behaviour-of-customerrorsmode-in-asp-net
        void Application_Error(object sender, EventArgs e)
        {
            var application = (MvcApplication)sender;
            var context = application.Context;

            var exception = Server.GetLastError();
            SiteManager.PrxLog.WriteWarning("APPLICATION ERROR IN Root APPLICATION..");
            SiteManager.PrxLog.WriteWarning("Request Path:{0}, Referrer: {1}, XmlHttpRequest:{2}", 
                Request.Path,
                Request.UrlReferrer == null ? string.Empty : Request.UrlReferrer.ToString(),
                Request.Headers["X-Requested-With"] == null ? string.Empty : Request.Headers["X-Requested-With"]);

            SiteManager.PrxLog.WriteException(exception);
            // If this is an HTTP exception, then determine the response code.
            // Otherwise, use a 500 code (for internal server error) by default.
            if (!context.Response.IsRequestBeingRedirected)
            {
                context.ClearError();
                context.Response.Clear();
                context.Response.StatusCode = (exception is HttpException) ? ((HttpException)exception).GetHttpCode() : 500;
            }
            // Tells IIS not to replace this response body with its own error page for the status
            // set above.
            context.Response.TrySkipIisCustomErrors = true;

            //execute error controller to view execute and display cshtml
            try
            {
                // Call target Controller and pass the routeData.
                IController errorController = new HomeController();
                // The error view is rendered in-process with hand-built route data rather than
                // through a redirect, so the response keeps the original URL and status code.
                var routeData = new System.Web.Routing.RouteData();
                routeData.Values["controller"] = "Home";
                routeData.Values["action"] = "Error";

                errorController.Execute(new System.Web.Routing.RequestContext(
                     new HttpContextWrapper(context), routeData));
            }
            catch (Exception ex)
            {
                // If rendering the error action throws, the client is redirected to the Home/Error
                // route instead.
                SiteManager.PrxLog.WriteWarning("Application_Error: Error calling Execute on controller.");
                SiteManager.PrxLog.WriteException(ex);
                //do normal redirect
                Response.RedirectToRoute(new { controller = "Home", action = "Error" });
            }           
        }
    }
}
