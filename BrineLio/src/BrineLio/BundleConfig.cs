/*
 * Registers the site's script and style bundles, then forces bundling and minification on. Several
 * bundle URLs embed SiteManager.BrineLioVersion, so each release gets new URLs. An optional custom
 * stylesheet is registered after all the others, with its modified time in its URL.
 */
using BrineLio.Core;
using System.Web;
using System.Web.Optimization;

namespace BrineLio
{
    public class BundleConfig
    {
        // For more information on bundling, visit https://go.microsoft.com/fwlink/?LinkId=301862
        public static void RegisterBundles(BundleCollection bundles)
        {
            // The {version} placeholder matches the versioned jQuery file name, so updating the
            // file needs no change here.
            bundles.Add(new ScriptBundle("~/bundles/jquery").Include(
                        "~/Scripts/jquery-{version}.js"));

            bundles.Add(new ScriptBundle("~/bundles/modernizr").Include(
                "~/Scripts/modernizr-WebConsole-{version}.js"));

            bundles.Add(new ScriptBundle("~/bundles/bootstrap").Include(
                      "~/Scripts/bootstrap.js"));

            // A plain Bundle applies no script minification transform, so these files are only
            // concatenated. The version in the virtual path changes the URL whenever
            // BrineLioVersion changes.
            bundles.Add(new Bundle("~/bundles/proxy.wc." + SiteManager.BrineLioVersion + ".js").Include(
                "~/Scripts/proxy.clickonce.js",
                "~/Scripts/proxy.js",
                "~/Scripts/proxy.root.js",
                "~/Scripts/proxy.menu.js",
                "~/Scripts/proxy.sec.js",
                "~/Scripts/proxy.gwyconfig.js"));

            bundles.Add(new StyleBundle("~/Content/kendo/css").Include(
                      "~/Content/kendo/kendo.common-bootstrap.min.css",
                      "~/Content/kendo/kendo.bootstrap.min.css",
                      "~/Content/kendo/kendo.bootstrap.mobile.min.css"));

            bundles.Add(new StyleBundle("~/Content/proxy.root." + SiteManager.BrineLioVersion + ".css").Include(
                      "~/Content/SiteRoot.css"));

            bundles.Add(new StyleBundle("~/Content/proxy.wc." + SiteManager.BrineLioVersion + ".css").Include(
                      "~/Content/site.css",
                      "~/Content/spinkit.proxy.css"));

            bundles.Add(new StyleBundle("~/Content/proxy.print." + SiteManager.BrineLioVersion + ".css").Include(
                      "~/Content/Siteprint.css"));

            // A plain Bundle again, so the already minified kendo files are concatenated without
            // being minified a second time.
            bundles.Add(new Bundle("~/bundles/kendo").Include(
                    "~/Scripts/kendo/kendo.all.min.js",
                    "~/Scripts/kendo/kendo.aspnetmvc.min.js",
                    "~/Scripts/empty.js"));

            // Add a custom CSS bundle to load last if it exists. Include the file modified timestamp in the URL to ensure 
            // reloading if it changes without a full site reload.
            if (SiteManager.CustomCSSExists())
            {
                // Editing the custom file changes CustomCSSModifiedTime, which gives a new bundle
                // URL the next time bundles are registered.
                bundles.Add(new StyleBundle("~/Content/Custom/proxy.custom." + SiteManager.CustomCSSModifiedTime() + ".css").Include
                        ("~/Content/Custom/proxy.custom.css"));
                SiteManager.PrxLog.WriteInfo("Created proxy.custom." + SiteManager.CustomCSSModifiedTime() + ".css bundle");
            }

            // Clearing the ignore list bundles every included file, whatever the default name
            // patterns would otherwise skip.
            bundles.IgnoreList.Clear();
            // This forces bundled, minified output even when the application runs with debug
            // compilation.
            BundleTable.EnableOptimizations = true;
        }
    }
}
