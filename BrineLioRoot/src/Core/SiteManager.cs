/*
 * Supplies branding text, version numbers, feature flags and custom-asset checks to the rest of
 * the web application, mostly read from appSettings or the file system. Most getters use one
 * pattern: look in HttpContext.Current.Application under a fixed key, and on a miss compute the
 * value, store it there and return it, so later requests in the same application skip the config
 * or disk lookup. An empty or missing config setting is not cached, so the fallback default is
 * returned and the lookup repeats on the next call. The cached members need HttpContext.Current to
 * be set. In the try-wrapped lookups, errors are swallowed or logged through PrxLog and replaced
 * by a default rather than rethrown.
 */
using System;
using System.Web.Configuration;
using System.Configuration;
using System.Web;
using Proxy.Log;
using System.Reflection;
using Telerik.Web.Mvc;

namespace BrineLioRoot.Core
{
    public static class SiteManager
    {
        /// <summary>
        /// Shortcut to LogManager.PrxLog so this class and the application class log through one
        /// name; it is read on each access, so it returns whatever logger LogManager holds at that
        /// time.
        /// </summary>
        internal static Proxy.Interface.Log.IPrxLog PrxLog
        {
            get
            {
                return LogManager.PrxLog;
            }
        }

        static string telerikMVCVersion = new AssemblyName(typeof(WebAssetDefaultSettings).Assembly.FullName).Version.ToString(3);
        public static string TelerikMVCVersion
        {
            get 
            {
                return telerikMVCVersion;
            }
        }

        /// <summary>
        /// Returns the configured ProductName and caches it under ROOTPRODUCTNAME; when the setting
        /// is missing or empty, the " Web Console" default is returned and nothing is cached, so
        /// the setting is read again on the next call.
        /// </summary>
        public static string ProductName()
        {
            string sProductName = " Web Console";
            object oProdName = HttpContext.Current.Application["ROOTPRODUCTNAME"];
            if (oProdName == null)
            {
                try
                {
                    string sProdName = ConfigurationManager.AppSettings["ProductName"];

                    if (!string.IsNullOrEmpty(sProdName))
                    {
                        sProductName = sProdName;
                        HttpContext.Current.Application["ROOTPRODUCTNAME"] = sProductName;
                    }
                }
                catch (Exception dev)
                {
                }
            }
            else
            {
                sProductName = (string)oProdName;
            }
            return sProductName;
        }

        /// <summary>
        /// Derives the brand as the part of the ProductName setting before the first " Web", e.g.
        /// "X Web Console" gives "X"; it reads the same setting as ProductName() but caches under
        /// its own key, ROOTBRANDNAME.
        /// </summary>
        public static string BrandName()
        {
            string sBrandName = "";
            object oBrandName = HttpContext.Current.Application["ROOTBRANDNAME"];
            if (oBrandName == null)
            {
                try
                {
                    string sProdName = ConfigurationManager.AppSettings["ProductName"];

                    if (!string.IsNullOrEmpty(sProdName))
                    {
                        // If the product name has no " Web", IndexOf returns -1 and Substring
                        // throws; the catch then returns the empty brand and caches nothing. A
                        // name that starts with " Web" yields an empty brand, and that empty
                        // string is cached.
                        sBrandName = sProdName.Substring(0, sProdName.IndexOf(" Web"));
                        HttpContext.Current.Application["ROOTBRANDNAME"] = sBrandName;
                    }
                }
                catch (Exception dev)
                {
                }
            }
            else
            {
                sBrandName = (string)oBrandName;
            }
            return sBrandName;
        }

        /// <summary>
        /// Same cache-or-config pattern as ProductName, keyed ROOTCOMPANYNAME, reading the
        /// CompanyName setting, with its own hard-coded default.
        /// </summary>
        public static string CompanyName()
        {
            string sCompanyName = "Sample Vendor, Inc";
            object oCoName = HttpContext.Current.Application["ROOTCOMPANYNAME"];
            if (oCoName == null)
            {
                try
                {
                    string sName = ConfigurationManager.AppSettings["CompanyName"];

                    if (!string.IsNullOrEmpty(sName))
                    {
                        sCompanyName = sName;
                        HttpContext.Current.Application["ROOTCOMPANYNAME"] = sCompanyName;
                    }
                }
                catch (Exception dev)
                {
                }
            }
            else
            {
                sCompanyName = (string)oCoName;
            }
            return sCompanyName;
        }

        /// <summary>
        /// Same pattern for CompanyUrl under ROOTCOMPANYURL; the configured value is returned as
        /// written, with no scheme added or checked.
        /// </summary>
        public static string CompanyUrl()
        {
            string sCompanyUrl = "www.samplevendor.example";
            object oCoUrl = HttpContext.Current.Application["ROOTCOMPANYURL"];
            if (oCoUrl == null)
            {
                try
                {
                    string sUrl = ConfigurationManager.AppSettings["CompanyUrl"];

                    if (!string.IsNullOrEmpty(sUrl))
                    {
                        sCompanyUrl = sUrl;
                        HttpContext.Current.Application["ROOTCOMPANYURL"] = sCompanyUrl;
                    }
                }
                catch (Exception dev)
                {
                }
            }
            else
            {
                sCompanyUrl = (string)oCoUrl;
            }
            return sCompanyUrl;
        }

        /// <summary>
        /// Builds a meta element named apple-itunes-app that carries the AppIdiOS setting as its
        /// app-id. The result is an HtmlString, so a Razor view writes it without HTML-encoding,
        /// and an unset setting yields an empty HtmlString that renders nothing. The result is not
        /// cached, so the setting is looked up on each call.
        /// </summary>
        public static HtmlString IOSApplicationId()
        {
            HtmlString hsAppId = new HtmlString(String.Empty);
            try
            {
                string sAppId = ConfigurationManager.AppSettings["AppIdiOS"];
                if (!string.IsNullOrEmpty(sAppId))
                {
                    hsAppId = new HtmlString(string.Format("<meta name=\"apple-itunes-app\" content=\"app-id={0}\"/>",sAppId));                    
                }
            }
            catch (Exception dev)
            {
            }
            return hsAppId;
        }

        /// <summary>
        /// Returns the AppUrliOS setting as is, or an empty string when it is unset; nothing is
        /// cached.
        /// </summary>
        public static string IOSApplicationLink()
        {
            string sAppLink = string.Empty;
            try
            {
                string sUrl = ConfigurationManager.AppSettings["AppUrliOS"];
                if (!string.IsNullOrEmpty(sUrl))
                {
                    sAppLink = sUrl;
                }
            }
            catch (Exception dev)
            {
            }
            return sAppLink;
        }

        /// <summary>
        /// Returns the REMOTEDESKTOPAPPNAME setting with a leading slash, e.g. "apps" becomes
        /// "/apps", which Application_Start passes to Server.MapPath; an unset setting gives an
        /// empty string.
        /// </summary>
        public static string RemoteDesktopAppName()
        {
            string sRDAppName = string.Empty;
            try
            {
                string sAppName = ConfigurationManager.AppSettings["REMOTEDESKTOPAPPNAME"];
                if (!string.IsNullOrEmpty(sAppName))
                {
                    sRDAppName = "/" + sAppName;
                }
            }
            catch(Exception ex)
            {
                // Only a failed config read reaches here; unlike the unset case, it falls back to
                // a fixed application path and logs the exception.
                sRDAppName = "/wcapps";
                PrxLog.WriteException(ex);
            }
            return sRDAppName;
        }

        /// <summary>
        /// Reports whether the exception or one of its first two inner exceptions is an
        /// EntityException or SqlClient SqlException, matched by full type name string so neither
        /// type has to be referenced. Subclasses do not match, because the names must be equal.
        /// Example: an exception wrapping an exception that wraps a SqlException returns true; one
        /// nested a level deeper returns false.
        /// </summary>
        public static bool IsSqlException(Exception ex)
        {
            bool sqlException = false;
            if (ex == null)
            {
                return sqlException;
            }

            // The three branches cover chains of depth one, two, and three or more, so no null
            // InnerException is dereferenced.
            if (ex.InnerException == null)
            {
                sqlException = ex.GetType().FullName.Equals("System.Data.EntityException") ||
                            ex.GetType().FullName.Equals("System.Data.SqlClient.SqlException");
            }
                
            else if (ex.InnerException.InnerException == null)
            {
                sqlException = ex.GetType().FullName.Equals("System.Data.EntityException") ||
                               ex.GetType().FullName.Equals("System.Data.SqlClient.SqlException") ||
                               ex.InnerException.GetType().FullName.Equals("System.Data.EntityException") ||
                               ex.InnerException.GetType().FullName.Equals("System.Data.SqlClient.SqlException");
            }
            else
            {
                sqlException = ex.GetType().FullName.Equals("System.Data.EntityException") ||
                              ex.GetType().FullName.Equals("System.Data.SqlClient.SqlException") ||
                              ex.InnerException.GetType().FullName.Equals("System.Data.EntityException") ||
                              ex.InnerException.GetType().FullName.Equals("System.Data.SqlClient.SqlException") ||
                              ex.InnerException.InnerException.GetType().FullName.Equals("System.Data.EntityException") ||
                              ex.InnerException.InnerException.GetType().FullName.Equals("System.Data.SqlClient.SqlException");
            }

            return sqlException;
        }

        /// <summary>
        /// Returns the full four-part version of the assembly that contains SiteManager and caches
        /// it under ASSEMBLYVERSION after the first call. There is no try here, so any failure
        /// reaches the caller.
        /// </summary>
        public static string AssemblyVersion()
        {
            object oVer = HttpContext.Current.Application["ASSEMBLYVERSION"];
            if (oVer == null)
            {
                oVer = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                HttpContext.Current.Application["ASSEMBLYVERSION"] = oVer;
            }
            return (string)oVer;
        }

        /// <summary>
        /// Reports whether content/custom/proxy.custom.css exists under the application root. The
        /// result is cached under CUSTOMCSSEXISTS whether true or false, so a file added or removed
        /// later is not seen until application state is reset, e.g. by an application restart.
        /// </summary>
        public static bool CustomCSSExists()
        {
            object oExists = HttpContext.Current.Application["CUSTOMCSSEXISTS"];

            if (oExists == null)
            {
                // MapPath with a leading tilde resolves from the application root, so a console
                // hosted in a virtual directory looks inside its own folder.
                string css = System.IO.Path.Combine(HttpContext.Current.Server.MapPath(@"~/content/custom"), "proxy.custom.css");

                try
                {
                    PrxLog.WriteInfo("SiteManager::CustomCSSExists, custom css path " + css);
                    HttpContext.Current.Application["CUSTOMCSSEXISTS"] = System.IO.File.Exists(css);
                    // Reading the value back from Application makes the return value the one that
                    // was just cached.
                    oExists = HttpContext.Current.Application["CUSTOMCSSEXISTS"];
                }
                catch (Exception ex)
                {
                    PrxLog.WriteWarning("SiteManager::CustomCSSExists, Error checking file exists in custom css path " + css);
                    PrxLog.WriteException(ex);
                    // The key stays unset on this path, so the next call retries the check while
                    // this call returns false.
                    oExists = false;
                }
            }
            return (bool)oExists;
        }

        /// <summary>
        /// Returns the custom stylesheet's last write time as a UTC Windows file time
        /// (100-nanosecond ticks since 1601), written as decimal text and cached under
        /// CUSTOMCSSMODIFIEDTIME, so a rewritten file gives a different string once the cache is
        /// reset.
        /// </summary>
        public static string CustomCSSModifiedTime()
        {
            object oModdedTick = HttpContext.Current.Application["CUSTOMCSSMODIFIEDTIME"];

            if (oModdedTick == null)
            {
                string css = System.IO.Path.Combine(HttpContext.Current.Server.MapPath(@"~/content/custom"), "proxy.custom.css");
                PrxLog.WriteInfo("SiteManager::CustomCSSModifiedTime, custom css path " + css);

                try
                {
                    // When the file is absent, nothing is cached and oModdedTick stays null, so
                    // the method returns null; only an exception returns an empty string.
                    if (System.IO.File.Exists(css))
                    {
                        System.IO.FileInfo cssInfo = new System.IO.FileInfo(css);
                        HttpContext.Current.Application["CUSTOMCSSMODIFIEDTIME"] = cssInfo.LastWriteTimeUtc.ToFileTimeUtc().ToString();
                        oModdedTick = HttpContext.Current.Application["CUSTOMCSSMODIFIEDTIME"];
                    }
                }
                catch (Exception ex)
                {
                    PrxLog.WriteWarning("SiteManager::CustomCSSExists, Error checking file exists in custom css path " + css);
                    PrxLog.WriteException(ex);
                    oModdedTick = string.Empty;
                }
            }
            return (string)oModdedTick;
        }


        /// <summary>
        /// Same cached existence check as CustomCSSExists, for Views/Home/Custom/_custom.cshtml
        /// under CUSTOMCSHTMLEXISTS; it also logs whether the file was found.
        /// </summary>
        public static bool CustomCSHTMLExists()
        {
            object oExists = HttpContext.Current.Application["CUSTOMCSHTMLEXISTS"];

            if (oExists == null)
            {
                string html = System.IO.Path.Combine(HttpContext.Current.Server.MapPath(@"~/Views/Home/Custom"), "_custom.cshtml");

                try
                {
                    PrxLog.WriteInfo("SiteManager::CustomCSHTMLExists, custom cshtml path " + html, new object[0]);
                    HttpContext.Current.Application["CUSTOMCSHTMLEXISTS"] = System.IO.File.Exists(html);
                    oExists = HttpContext.Current.Application["CUSTOMCSHTMLEXISTS"];
                    PrxLog.WriteInfo("SiteManager::CustomCSHTMLExists, custom cshtml file found: " + ((bool)oExists).ToString());
                }
                catch (Exception ex)
                {
                    PrxLog.WriteWarning("SiteManager::CustomCSHTMLExists, Error checking file exists in custom css path " + html);
                    PrxLog.WriteException(ex);
                    oExists = false;
                }
            }
            return (bool)oExists;
        }

        /// <summary>
        /// get the path for clickonce download for chrome to support it 
        /// </summary>
        public static string ClickOnceForChromePath()
        {
            string sChromePath = string.Empty;
            try
            {
                string sPath = ConfigurationManager.AppSettings["ClickOnceForChromePath"];
                if (!string.IsNullOrEmpty(sPath))
                {
                    sChromePath = sPath;
                }
            }
            catch (Exception dev)
            {
            }
            return sChromePath;
        }

        /// <summary>
        /// Returns the ClickOnceForFirefoxPath setting unchanged, or an empty string when it is
        /// unset; like the Chrome variant, nothing is cached.
        /// </summary>
        public static string ClickOnceForFirefoxPath()
        {
            string sFFPath = string.Empty;
            try
            {
                string sPath = ConfigurationManager.AppSettings["ClickOnceForFirefoxPath"];
                if (!string.IsNullOrEmpty(sPath))
                {
                    sFFPath = sPath;
                }
            }
            catch (Exception dev)
            {
            }
            return sFFPath;
        }

        /// <summary>
        /// check clickOnce supported for Firefox
        /// </summary>
        public static bool FirefoxClickonceSupport()
        {            
            bool bisSupported = false;
            try
            {
                string sConfigValue = ConfigurationManager.AppSettings["FirefoxClickonceSupport"];
                if (sConfigValue != null)
                {
                    string sValue = sConfigValue;
                    if (!String.IsNullOrEmpty(sValue))
                    {                        
                        // Only the exact text "1" turns support on; values such as "true" or
                        // "yes", and a missing setting, all give false.
                        if (sValue.Equals("1", StringComparison.CurrentCultureIgnoreCase))
                        {
                            bisSupported = true;
                        }                        
                    }
                }
            }
            catch (Exception dev)
            {
            }
            return bisSupported;            
        }        
    }
}
