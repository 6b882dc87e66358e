using System.Web.Optimization;
using BrineLioRoot.Core;


namespace BrineLioRoot
{
    public class BundleConfig
    {
        /// <summary>
        /// Note: Setting Telerik.Web.Mvc.Infrastructure.TelerikWebUIViewEngine.MinifyScriptMode = ScriptMode.Release; 
        /// will cause failure of telerik.all.min.js, needs telerik.all.js to work. Must have Global.asax setting for when debug is off.   
        /// </summary>
        /// <param name="bundles"></param>
        public static void RegisterBundles(BundleCollection bundles)
        {
            //http://www.asp.net/mvc/overview/releases/mvc4-release-notes#Bundling_and_Minification
            //http://www.asp.net/mvc/overview/performance/bundling-and-minification
            bundles.Add(new ScriptBundle("~/bundles/jquery").Include(
                            "~/Scripts/jquery-1.11.3.min.js",
                            "~/Scripts/jquery-migrate-1.2.1.min.js"));
            // The script folder is chosen by the Telerik MVC version, so it must match the
            // installed Telerik release.
            bundles.Add(new ScriptBundle("~/bundles/telerik").Include("~/Scripts/" + SiteManager.TelerikMVCVersion + "/telerik.all.min.js"));

            // The assembly version is part of the bundle path, so each build gets a new URL and
            // browsers cannot keep serving a cached script from an older build.
            bundles.Add(new ScriptBundle("~/bundles/proxy.root." + SiteManager.AssemblyVersion() + ".js").Include("~/Scripts/proxyroot.js"));

            bundles.Add(new StyleBundle("~/Content/telerik/proxy.telerik.css").Include(
                    "~/Content/telerik/telerik.common.min.css",
                    "~/Content/telerik/telerik.proxy.css")); //no version because edited manually

            bundles.Add(new StyleBundle("~/Content/proxy.root." + SiteManager.AssemblyVersion() + ".css")
                .Include("~/Content/SiteRoot.css"));

            if (SiteManager.CustomCSSExists())
            {
                //proxy.custom.css can change at runtime, so its modified time is part of the bundle path
                bundles.Add(new StyleBundle("~/Content/Custom/proxy.custom." + SiteManager.CustomCSSModifiedTime() + ".css").Include("~/Content/Custom/proxy.custom.css"));
                // The modified time is read again here, so the logged name can differ from the
                // registered path if the file changes in between.
                SiteManager.PrxLog.WriteInfo("Created proxy.custom." + SiteManager.CustomCSSModifiedTime() + ".css bundle");
            }


            // Clearing the ignore list drops the default patterns that skip files such as
            // *.intellisense.js, *-vsdoc.js and, in debug, *.min.js, so the .min files listed
            // above are still served when optimizations are off.
            bundles.IgnoreList.Clear();
        }
    }

}
