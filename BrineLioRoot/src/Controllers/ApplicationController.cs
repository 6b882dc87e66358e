/*
 * Serves as the base MVC controller that decides which client-launch links a browser sees and
 * builds their URLs. Each action first makes sure a BrowserInfo is cached in session state. It
 * then combines that with the HOD enabled and licensed flags and with whether the caller's address
 * counts as local, which picks the internal or the external ("Ext") set of application-state
 * settings. Every URL builder follows one pattern: mode "1" takes an https base from HTTP_HOST,
 * mode "2" a configured prefix, and any other value an http base from SERVER_NAME.
 * RemoteDesktopAppName and a file name are then appended to that base.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;
using System.Web.Mvc;

using Proxy.Entity;
using Proxy.Log;
using Proxy.Data;
using Proxy.Entity.Common;
using Proxy.Common.Utils;
using System.Xml;
using Proxy.Common;
using BrineLioRoot.Core;
using System.Threading;
using System.Xml.XPath;
using System.IO;


namespace BrineLioRoot.Controllers
{
    /// <summary>
    /// Base controller to be inherited by all controllers
    /// </summary>
    public abstract class ApplicationController : Controller
    {

        #region Protected constants

        /// <summary>
        /// Folder name for .NET 3.5
        /// </summary>
        /// 
        protected const string V35FOLDER = "v3.5";

        /// <summary>
        /// Folder name for .NET 4.0
        /// </summary>
        protected const string V40FOLDER = "v4.0";

        /// <summary>
        /// Universal Access Prefix
        /// </summary>
        protected const string MACHOSTPREFIX = "proxyremotehost";

        /// <summary>
        /// Universal Access Download Package
        /// </summary>
        protected const string MACHOSTDOWNLOADPACKAGE = "PROXYProHost.dmg";

        /// <summary>
        /// Constructor
        /// Sets the common properties to be used by inheriting classes
        /// </summary>
        internal ApplicationController()
        {
            // Runs for each controller instance, so for every request routed to a subclass. It
            // reads HttpContext.Current directly and therefore needs an active request with
            // session state.
            ViewBag.ConnectUrl = "/wc";
            ViewBag.ConnectAsUrl = "/wc?v=1";
            ViewBag.ProductName = SiteManager.ProductName();

            // Use browser and user agent to determine download link visibility
            if (System.Web.HttpContext.Current.Request.Headers != null && System.Web.HttpContext.Current.Request.Headers["User-Agent"] != null)
            {
                // BrowserInfo is built once per session and reused. Every action repeats this null
                // check before casting, so the cast never sees null once InitBrowserInfo has run.
                if (System.Web.HttpContext.Current.Session["BROWSERINFO"] == null)
                    InitBrowserInfo();
                BrowserInfo inBrowserInfo = (BrowserInfo) System.Web.HttpContext.Current.Session["BROWSERINFO"];
                // By default the download link is hidden and the help image shown. Without a
                // User-Agent header this whole block is skipped and these three ViewBag entries
                // stay unset.
                ViewBag.ShowDownlaodLink = "nodisplay";
                ViewBag.ShowHelpImage = string.Empty;
                ViewBag.DownloadLink = string.Empty;
                // Only a "mac" OS with browser type "safari" or "chrome" swaps the two: the help
                // image gets "nodisplay" and the download link is cleared to show. The same test
                // gates the Mac branches of ShareLink and MacDownloadLink.
                if (inBrowserInfo.BrowserOSType.Equals("mac") && (inBrowserInfo.BrowserType.Equals("safari") || inBrowserInfo.BrowserType.Equals("chrome")))
                {
                    ViewBag.ShowHelpImage = "nodisplay";
                    ViewBag.ShowDownlaodLink = string.Empty;
                }
            }

            // Always starts hidden here; the banner text itself comes from the DisplayBanner
            // action.
            ViewBag.DisplayBanner = "nodisplay";
            
        }

        /// <summary>
        /// Initializes the browser info
        /// Called when the session holds no browser info yet.
        /// </summary>
        protected void InitBrowserInfo()
        {
            // Logs the raw headers first, so the values the detection worked from are on record
            // even if building BrowserInfo fails.
            LogManager.PrxLog.WriteInfo("User-Agent: {0}", System.Web.HttpContext.Current.Request.Headers["User-Agent"]);
            if (System.Web.HttpContext.Current.Request.Headers["X-ClickOnceSupport"] != null)
                LogManager.PrxLog.WriteInfo("X-ClickOnceSupport: {0}", System.Web.HttpContext.Current.Request.Headers["X-ClickOnceSupport"]);

            HttpBrowserCapabilities browser = System.Web.HttpContext.Current.Request.Browser;

            // Combines the two request headers with the framework's Request.Browser mobile and
            // cookie flags. A missing X-ClickOnceSupport header is passed as null.
            BrowserInfo inBrowserInfo = new BrowserInfo(
                System.Web.HttpContext.Current.Request.Headers["User-Agent"],
                System.Web.HttpContext.Current.Request.Headers["X-ClickOnceSupport"],
                browser.IsMobileDevice,
                browser.Cookies
            );
            System.Web.HttpContext.Current.Session["BROWSERINFO"] = inBrowserInfo;
            // Mac browsers get a format with six placeholders, including the Mac major and minor
            // version. Others get four, and string.Format ignores the two extra arguments.
            LogManager.PrxLog.WriteInfo(string.Format(inBrowserInfo.BrowserOSType.Equals("mac") ? "Browser Name:{0}, Version:{1}, OS:{2}, Platform:{3}, Mac Major Version:{4}, Mac Minor Version: {5}" : "Browser Name:{0}, Version:{1}, OS:{2}, Platform:{3}", inBrowserInfo.BrowserName, inBrowserInfo.BrowserVersionStr, inBrowserInfo.BrowserOS, inBrowserInfo.BrowserPlatform, inBrowserInfo.MacMajorVersion, inBrowserInfo.MacMinorVersion));
        }

        /// <summary>
        /// Generates the link to a ClickOnce application
        /// This uses a Gateway Confguration value - ClickOnceApplicationUrl
        /// </summary>
        /// <returns></returns>
        public ActionResult ShareLink(Boolean clickOnce3Ready, Boolean clickOnce4Ready, string wc)
        {
            // Decodes wc and strips every trailing slash, not just one, so "abc//" becomes "abc".
            // The same normalization is repeated in BrowserCompatibility, LaunchMacShareLink and
            // MacDownloadLink.
            wc = ProxyUtils.DecodeInput(wc);
            if (wc.EndsWith("/"))
                wc = wc.TrimEnd(new char[] { '/' });

            if (System.Web.HttpContext.Current.Session["BROWSERINFO"] == null)
                InitBrowserInfo();
            BrowserInfo inBrowserInfo = (BrowserInfo)System.Web.HttpContext.Current.Session["BROWSERINFO"];
            // Returns the launch URL, if any, as a JSON string, where an empty string means no
            // link. Any non-empty result requires HOD to be both enabled and licensed.
            bool isHodLicensed = IsHODEnabled();
            LogManager.PrxLog.WriteInfo(string.Format("ShareLink - HOD Enabled: {0}", isHodLicensed));
            // Re-evaluates the caller's address on each call and logs it. The result selects the
            // internal or Ext settings for the URL.
            bool isAddressLocal = IsIPAddressLocal(Request.ServerVariables["HTTP_X_FORWARDED_FOR"], Request.ServerVariables["REMOTE_ADDR"]);
            // Mac "safari" or "chrome" browsers never get a ClickOnce URL. They get the
            // custom-scheme host URL when HOD is available and an empty string otherwise, and the
            // method returns here either way.
            if (inBrowserInfo.BrowserOSType.Equals("mac") && (inBrowserInfo.BrowserType.Equals("safari") || inBrowserInfo.BrowserType.Equals("chrome")))
            {
                    if (isHodLicensed)
                       return new JsonResult { Data = MacHostUrl(isAddressLocal, wc) };                   
                    else
                        return new JsonResult { Data = String.Empty};
            }
            // Mobile devices fall through every branch below and end with an empty string.
            if (isHodLicensed && !inBrowserInfo.IsMobile) {
                // Preferred path: the page reports both runtimes ready and the browser type is
                // "chrome", or FirefoxClickonceReady accepts the configured support setting. The
                // folder then depends only on WindowsOSVersion: 10 gives V40FOLDER, 7 gives
                // V35FOLDER.
                if ((clickOnce3Ready && clickOnce4Ready && inBrowserInfo.BrowserType.Equals("chrome")) ||
                     (inBrowserInfo.FirefoxClickonceReady(Core.SiteManager.FirefoxClickonceSupport())))
                {

                        // .NET 4.0 Base
                        if (inBrowserInfo.WindowsOSVersion >= 8)
                            return new JsonResult { Data = ClickOnceUrl(isAddressLocal, V40FOLDER, wc) };
                        // .NET 3.5 Base
                        else
                            return new JsonResult { Data = ClickOnceUrl(isAddressLocal, V35FOLDER, wc) };                       

                }
            }
            // .NET 3.5 Defaults
            if (inBrowserInfo.ClickOnce3Enabled || clickOnce3Ready)
            {
                // Fallbacks are tried in this order. A browser that supports both 3.5 and 4.0 but
                // missed the preferred path therefore gets V35FOLDER; V40FOLDER is chosen only
                // when 3.5 is neither enabled nor reported ready.
                if (isHodLicensed && !inBrowserInfo.IsMobile)
                    return new JsonResult { Data = ClickOnceUrl(isAddressLocal, V35FOLDER, wc) };               
            }

            // .NET 4.0 Defaults
            if (inBrowserInfo.ClickOnce4Enabled || clickOnce4Ready)
            {
                if (isHodLicensed && !inBrowserInfo.IsMobile)
                     return new JsonResult { Data = ClickOnceUrl(isAddressLocal, V40FOLDER, wc) };               
            }
            // Reached by unlicensed callers, by mobile devices, and by browsers with no ClickOnce
            // support from either the session or the page flags.
            return new JsonResult { Data = string.Empty};
        }
        
        /// <summary>
        /// Get Display banner
        /// </summary>
        /// <returns></returns>
        public ActionResult DisplayBanner(Boolean clickOnce3Ready, Boolean clickOnce4Ready)
        {
            // Get Browser Information from session

            string displayBanner = string.Empty;

            // Returns the warning banner's HTML as a JSON string, which is empty when no warning
            // applies.
            if (System.Web.HttpContext.Current.Session["BROWSERINFO"] == null)
                InitBrowserInfo();
            BrowserInfo inBrowserInfo = (BrowserInfo)System.Web.HttpContext.Current.Session["BROWSERINFO"];

            bool isBrowserSupported = inBrowserInfo.SupportedBrowser();

            // Any one source counts as ready: the session's ClickOnce flags, the ready flags the
            // page passes in, or the Firefox readiness check.
            bool readyForClickOnce = (inBrowserInfo.ClickOnce3Enabled ||
                        inBrowserInfo.ClickOnce4Enabled ||
                        clickOnce3Ready ||
                        clickOnce4Ready ||
                        inBrowserInfo.FirefoxClickonceReady(Core.SiteManager.FirefoxClickonceSupport()));

            // Unsupported browsers on non-mobile devices get the unsupported-browser warning,
            // linking to the BrowserCompatibility action.
            if (!isBrowserSupported && !inBrowserInfo.IsMobile)
                displayBanner = "<span id=\"supportWarning\" class=\"supportWarning\">" + inBrowserInfo.UnSuportedBrowserWarning +
                    "&nbsp;<a href=\"javascript:BrowserCompat('" + Url.Action("BrowserCompatibility") + "')\" title=\"More Information\">More Information</a></span>";

            // This warning needs a supported browser, the opposite of the first condition, so at
            // most one of the two messages is ever set. Mac and mobile clients never get the
            // ClickOnce warning.
            if (!readyForClickOnce)
            {
                if (isBrowserSupported && !inBrowserInfo.BrowserOSType.Equals("mac") && !inBrowserInfo.IsMobile)
                    displayBanner = "<span id=\"supportWarning\" class=\"supportWarning\">" + inBrowserInfo.ClickOnceWarning +
                    "&nbsp;<a href=\"javascript:BrowserCompat('" + Url.Action("BrowserCompatibility") + "')\" title=\"More Information\">More Information</a></span>";
            }
            return new JsonResult { Data = displayBanner };
        }

        /// <summary>
        /// Get the partial View for BrowserCompatibility
        /// </summary>
        /// <returns></returns>
        public ActionResult BrowserCompatibility(Boolean clickOnce3Ready, Boolean clickOnce4Ready, string wc)
        {
            // Builds the model for the _About partial. BrowserInfo derives the notes and
            // ClickOnceReady from the page flags and the site settings.
            if (System.Web.HttpContext.Current.Session["BROWSERINFO"] == null)
                InitBrowserInfo();
            BrowserInfo inBrowserInfo = (BrowserInfo)System.Web.HttpContext.Current.Session["BROWSERINFO"];

            BrowserCompatibility browserCompat = inBrowserInfo.BrowserCompatibility(
                                        clickOnce3Ready,
                                        clickOnce4Ready,
                                        Core.SiteManager.ProductName(),
                                        Core.SiteManager.BrandName(),
                                        Core.SiteManager.FirefoxClickonceSupport());

            // Normalized the same way as in ShareLink before being passed to MacDownloadUrl for
            // note 4.
            wc = ProxyUtils.DecodeInput(wc);
            if (wc.EndsWith("/"))
                wc = wc.TrimEnd(new char[] { '/' });

            // Both download URLs are filled only when ClickOnceReady is true. Each builder
            // re-evaluates whether the address is local, so one request can call IsIPAddressLocal
            // up to three times.
            browserCompat.ClearCacheUrl = !browserCompat.ClickOnceReady ? string.Empty : ClearClickOnceCacheUrl();

            browserCompat.RemotePrintingUrl = !browserCompat.ClickOnceReady ? string.Empty : RemotePrintingUrl();

            // Drops note 5, together with the fieldset, when no iOS application link is
            // configured.
            if (browserCompat.DisplayNote5)
            {
                browserCompat.DisplayNote5Html = Core.SiteManager.IOSApplicationLink();
                if (string.IsNullOrEmpty(browserCompat.DisplayNote5Html))
                {
                    browserCompat.DisplayNote5 = false;
                    browserCompat.DisplayFieldset = "nodisplay";
                }
            }

            // Runs after the note 5 block and writes the same DisplayNote5Html field. When both
            // notes are on, the Mac download URL therefore replaces the iOS link.
            if (browserCompat.DisplayNote4)
            {
                bool isAddressLocal = IsIPAddressLocal(Request.ServerVariables["HTTP_X_FORWARDED_FOR"], Request.ServerVariables["REMOTE_ADDR"]);
                browserCompat.DisplayNote5Html = MacDownloadUrl(isAddressLocal, wc);                
            }

            return PartialView("~/Views/Home/_About.cshtml", browserCompat);

        }

        /// <summary>
        /// Renders the launch partial. With downloaded false the link is the Mac package download
        /// with note 1; otherwise it is the custom-scheme host URL with note 2. Both notes start
        /// hidden and only the chosen one is cleared to show.
        /// </summary>
        public ActionResult LaunchMacShareLink(string wc, bool downloaded)
        {
            wc = ProxyUtils.DecodeInput(wc);
            if (wc.EndsWith("/"))
                wc = wc.TrimEnd(new char[] { '/' });

            ViewBag.LinkToContinue = string.Empty;
            ViewBag.DisplayNote1 = "nodisplay";
            ViewBag.DisplayNote2 = "nodisplay";
            
            bool isAddressLocal = IsIPAddressLocal(Request.ServerVariables["HTTP_X_FORWARDED_FOR"], Request.ServerVariables["REMOTE_ADDR"]);       
            if(!downloaded)
            {
                if (System.Web.HttpContext.Current.Session["BROWSERINFO"] == null)
                    InitBrowserInfo();
                BrowserInfo inBrowserInfo = (BrowserInfo)System.Web.HttpContext.Current.Session["BROWSERINFO"];
                bool isHodLicensed = IsHODEnabled();
                LogManager.PrxLog.WriteInfo(string.Format("LaunchMacShareLink - HOD Enabled: {0}", isHodLicensed));
                ViewBag.DisplayNote1 = string.Empty;                  
                ViewBag.LinkToContinue = MacDownloadUrl(isAddressLocal, wc);
            }
            else
            {
                ViewBag.DisplayNote2 = string.Empty;
                ViewBag.LinkToContinue = MacHostUrl(isAddressLocal, wc);
            }      
            // set the cookie to expire on December 31st, 9999
            ViewBag.MaxDateTime = DateTime.MaxValue.ToString("O"); 
            return PartialView("~/Views/Home/_Launch.cshtml");
        }

        /// <summary>
        /// Generates a Macintosh Download link
        /// </summary>
        /// <returns></returns>
        public ActionResult MacDownloadLink(string wc)
        {
            // Returns raw HTML rather than JSON. Only a Mac "safari" or "chrome" browser with HOD
            // enabled gets an active anchor to the Mac package; everyone else gets a greyed anchor
            // with no href.
            wc = ProxyUtils.DecodeInput(wc);
            if (wc.EndsWith("/"))
                wc = wc.TrimEnd(new char[] { '/' });

            BrowserInfo inBrowserInfo;
            if (System.Web.HttpContext.Current.Session["BROWSERINFO"] == null)
                InitBrowserInfo();
            inBrowserInfo = (BrowserInfo)System.Web.HttpContext.Current.Session["BROWSERINFO"];
            bool isHodLicensed = IsHODEnabled();
            LogManager.PrxLog.WriteInfo(string.Format("MacDownloadLink - HOD Enabled: {0}", isHodLicensed));
            bool isAddressLocal = IsIPAddressLocal(Request.ServerVariables["HTTP_X_FORWARDED_FOR"], Request.ServerVariables["REMOTE_ADDR"]);
            
            // Uses the same Mac browser test as the constructor and ShareLink. Since both also
            // require HOD, this link is active exactly where ShareLink returns a Mac host URL.
            bool isMacHodBrowser = inBrowserInfo.BrowserOSType.Equals("mac") && (inBrowserInfo.BrowserType.Equals("safari") || inBrowserInfo.BrowserType.Equals("chrome"));

            if (isMacHodBrowser) {
                if (isHodLicensed)
                {
                    HtmlString replString = new HtmlString(String.Format("<a href=\"{0}\" style=\"font-family:Verdana; font-size:.8em; font-style:italic; text-transform:uppercase; color:#253e8e;cursor:pointer;\" title=\"Download for Mac\" >Download for Mac</a>",
                                 MacDownloadUrl(isAddressLocal, wc)));
                    return new ContentResult { Content = replString.ToHtmlString(), ContentType = "text/html" };
                }
            }
            HtmlString replStringClient = new HtmlString("<a disabled style=\"font-family:Verdana; font-size:.8em; font-style:italic; text-transform:uppercase; color:#a0a0a0;\" title=\"Download for Mac\" >Download for Mac</a>");
            return new ContentResult { Content = replStringClient.ToHtmlString(), ContentType = "text/html" };
        }

        /// <summary>
        /// Checks if the IpAddress is Local (Internal) and returns the boolean value.
        /// </summary>
        /// <param name="xForwardedFor"></param>
        /// <param name="remoteAddr"></param>
        /// <returns></returns>
        protected bool IsIPAddressLocal(string xForwardedFor, string remoteAddr)
        {
            // Logs the raw forwarded and remote addresses before any evaluation.
            LogManager.PrxLog.WriteInfo("SiteManager::IsIPAddressLocal - HTTP_X_FORWARDED_FOR: {0}, REMOTE_ADDR: {1} ",
                                  xForwardedFor, remoteAddr);

            bool result = false;
            string badApple = string.Empty;

            // EvaluateClientIpAddress picks the address to judge from the forwarded header and the
            // remote address, using the configured local lists and the trusted devices. Null
            // settings are passed as empty strings.
            badApple = ProxyUtils.EvaluateClientIpAddress(xForwardedFor,
                                  remoteAddr,
                        (string.IsNullOrEmpty(this.LocalNetworkAddresses)? string.Empty : this.LocalNetworkAddresses),
                        (string.IsNullOrEmpty(this.LocalNetworkAddressExceptions)? string.Empty : this.LocalNetworkAddressExceptions),
                        (string.IsNullOrEmpty(this.TrustedDeviceList)? string.Empty : this.TrustedDeviceList));

            // Keeps the chosen address in session under BROWSERIPADDRESS; it is overwritten on
            // every call.
            System.Web.HttpContext.Current.Session["BROWSERIPADDRESS"] = badApple;

            try
            {
                Type networkUtilityType = Type.GetTypeFromCLSID(new Guid("D1290AD0-156A-11D4-8356-00105A6BC646"));
                // Any failure creating or calling this COM network utility is caught below, and
                // the address is then treated as external.
                PRXCMNLib.IProxyNetworkUtilities2 networkUtility = new PRXCMNLib.ProxyNetworkUtilities();

                // The COM call returns an integer: any nonzero value means local and zero means
                // external.
                result = ((networkUtility.EvaluateLocalNetworkAddressWithExceptions(badApple,
                                (string.IsNullOrEmpty(this.LocalNetworkAddresses) ? string.Empty : this.LocalNetworkAddresses),
                                (string.IsNullOrEmpty(this.LocalNetworkAddressExceptions) ? string.Empty : this.LocalNetworkAddressExceptions)) == 0) ? false : true);
            }
            catch (Exception e)
            {
                LogManager.PrxLog.WriteWarning("Error evaluating local Network address");
                LogManager.PrxLog.WriteException(e);
                // On error the result is external, so the URL builders fall back to the Ext
                // settings whenever evaluation fails.
                result = false;
            }
            LogManager.PrxLog.WriteInfo("SiteManager::IsIPAddressLocal - Computed IpAddress {0} is {1}", badApple, result ? "Internal" : "External");
            return result;
        }
        /// <summary>
        /// This determines the HOD enabled state for the user
        /// </summary>
        /// <returns></returns>
        protected bool IsHODEnabled()
        {
            // Both application values must be set and match exactly, with case: "Enabled" and "Y".
            // Unset values, "enabled" or "Yes" all give false.
            return (!string.IsNullOrEmpty(this.IsHodEnabled) && !string.IsNullOrEmpty(this.IsHodLicensed) && (this.IsHodEnabled.Equals("Enabled") && this.IsHodLicensed.Equals("Y")));
        }
        #endregion

        #region private methods


        private string GetHttpServerBaseUrl()
        {
            // SERVER_NAME carries no port. Callers append RemoteDesktopAppName directly, with no
            // separator added.
            return "http://" + Request.ServerVariables["SERVER_NAME"].ToString();
        }

        private string GetHttpsServerBaseUrl()
        {
            return "https://" + Request.ServerVariables["HTTP_HOST"].ToString();
        }

        #endregion

        #region Protected Properties

        /// <summary>
        /// Gets the Click Once Url.
        /// </summary>
        public string ClickOnceApplicationUrl
        {
            // Backed by application state, so one value is shared by every user and request.
            // Returns null until something stores a value. Mode "2" uses it as the URL prefix for
            // local callers.
            get { return (string)System.Web.HttpContext.Current.Application["CLICKONCEAPPLICATIONURL"]; }
            set { System.Web.HttpContext.Current.Application["CLICKONCEAPPLICATIONURL"] = value; }
        }

        /// <summary>
        /// Gets or sets the click once application URL mode.
        /// </summary>
        /// <value>
        /// The click once application URL mode.
        /// </value>
        public string ClickOnceApplicationUrlMode
        {
            // Read by every URL builder for local callers: "1" selects the https base, "2" the
            // ClickOnceApplicationUrl prefix, and "0", null or anything else the http base.
            get { return (string)System.Web.HttpContext.Current.Application["CLICKONCEAPPLICATIONURLMODE"]; }
            set { System.Web.HttpContext.Current.Application["CLICKONCEAPPLICATIONURLMODE"] = value; }
        }

        /// <summary>
        /// Gets or sets the click once gateway specifier.
        /// </summary>
        /// <value>
        /// The click once gateway specifier.
        /// </value>
        public string ClickOnceGatewaySpecifier
        {
            // Written into the internal Mac JSON as the gateway address; when empty, the machine
            // name is used instead.
            get { return (string)System.Web.HttpContext.Current.Application["CLICKONCEGATEWAYSPECIFIER"]; }
            set { System.Web.HttpContext.Current.Application["CLICKONCEGATEWAYSPECIFIER"] = value; }
        }

        /// <summary>
        /// Gets or sets the click once gateway protocol.
        /// </summary>
        /// <value>
        /// The click once gateway protocol.
        /// </value>
        public string ClickOnceGatewayProtocol
        {
            // Expected in the form "protocol|port"; GenerateAndPersistMacHODJson splits it on the
            // bar.
            get { return (string)System.Web.HttpContext.Current.Application["CLICKONCEGATEWAYPROTOCOL"]; }
            set { System.Web.HttpContext.Current.Application["CLICKONCEGATEWAYPROTOCOL"] = value; }
        }

        /// <summary>
        /// Gets or sets the click once authentication mode.
        /// </summary>
        /// <value>
        /// The click once authentication mode.
        /// </value>
        public string ClickOnceAuthenticationMode
        {
            get { return (string)System.Web.HttpContext.Current.Application["CLICKONCEAUTHENTICATIONMODE"]; }
            set { System.Web.HttpContext.Current.Application["CLICKONCEAUTHENTICATIONMODE"] = value; }
        }

        /// <summary>
        /// Gets the click once application URL EXT.
        /// </summary>
        /// <value>
        /// The click once application URL EXT.
        /// </value>
        public string ClickOnceApplicationUrlExt
        {
            // The Ext properties mirror the internal ones and are read when the caller's address
            // is judged external.
            get { return (string)System.Web.HttpContext.Current.Application["CLICKONCEAPPLICATIONURLEXT"]; }
            set { System.Web.HttpContext.Current.Application["CLICKONCEAPPLICATIONURLEXT"] = value; }
        }

        /// <summary>
        /// Gets or sets the click once application URL mode EXT.
        /// </summary>
        /// <value>
        /// The click once application URL mode EXT.
        /// </value>
        public string ClickOnceApplicationUrlModeExt
        {
            get { return (string)System.Web.HttpContext.Current.Application["CLICKONCEAPPLICATIONURLMODEEXT"]; }
            set { System.Web.HttpContext.Current.Application["CLICKONCEAPPLICATIONURLMODEEXT"] = value; }
        }

        /// <summary>
        /// Gets or sets the click once gateway specifier EXT.
        /// </summary>
        /// <value>
        /// The click once gateway specifier EXT.
        /// </value>
        public string ClickOnceGatewaySpecifierExt
        {
            get { return (string)System.Web.HttpContext.Current.Application["CLICKONCEGATEWAYSPECIFIEREXT"]; }
            set { System.Web.HttpContext.Current.Application["CLICKONCEGATEWAYSPECIFIEREXT"] = value; }
        }

        /// <summary>
        /// Gets or sets the click once gateway protocol EXT.
        /// </summary>
        /// <value>
        /// The click once gateway protocol EXT.
        /// </value>
        public string ClickOnceGatewayProtocolExt
        {
            get { return (string)System.Web.HttpContext.Current.Application["CLICKONCEGATEWAYPROTOCOLEXT"]; }
            set { System.Web.HttpContext.Current.Application["CLICKONCEGATEWAYPROTOCOLEXT"] = value; }
        }

        /// <summary>
        /// Gets or sets the click once authentication mode EXT.
        /// </summary>
        /// <value>
        /// The click once authentication mode EXT.
        /// </value>
        public string ClickOnceAuthenticationModeExt
        {
            get { return (string)System.Web.HttpContext.Current.Application["CLICKONCEAUTHENTICATIONMODEEXT"]; }
            set { System.Web.HttpContext.Current.Application["CLICKONCEAUTHENTICATIONMODEEXT"] = value; }
        }

        /// <summary>
        /// Raw JSON settings. When HODJsonDeliveryMode is "Inline" and a value is at most 1400
        /// characters, it is embedded in the launch URL instead of being referenced as a file.
        /// </summary>
        public string HODJsonInternal
        {
            get { return (string)System.Web.HttpContext.Current.Application["HODJSONINTERNAL"]; }
            set { System.Web.HttpContext.Current.Application["HODJSONINTERNAL"] = value; }
        }

        public string HODJsonExternal
        {
            get { return (string)System.Web.HttpContext.Current.Application["HODJSONEXTERNAL"]; }
            set { System.Web.HttpContext.Current.Application["HODJSONEXTERNAL"] = value; }
        }

        public string MacHODJsonInternal
        {
            get { return (string)System.Web.HttpContext.Current.Application["MACHODJSONINTERNAL"]; }
            set { System.Web.HttpContext.Current.Application["MACHODJSONINTERNAL"] = value; }
        }

        public string MacHODJsonExternal
        {
            get { return (string)System.Web.HttpContext.Current.Application["MACHODJSONEXTERNAL"]; }
            set { System.Web.HttpContext.Current.Application["MACHODJSONEXTERNAL"] = value; }
        }

        public string HODJsonDeliveryMode
        {
            get { return (string)System.Web.HttpContext.Current.Application["HODJSONDELIVERYMODE"]; }
            set { System.Web.HttpContext.Current.Application["HODJSONDELIVERYMODE"] = value; }
        }

        /// <summary>
        /// These two address lists and TrustedDeviceList feed IsIPAddressLocal, which treats null
        /// as an empty list.
        /// </summary>
        public string LocalNetworkAddresses
        {
            get { return (string)System.Web.HttpContext.Current.Application["LOCALNETWORKADDRESSES"]; }
            set { System.Web.HttpContext.Current.Application["LOCALNETWORKADDRESSES"] = value; }
        }

        public string LocalNetworkAddressExceptions
        {
            get { return (string)System.Web.HttpContext.Current.Application["LOCALNETWORKADDRESSEXCEPTIONS"]; }
            set { System.Web.HttpContext.Current.Application["LOCALNETWORKADDRESSEXCEPTIONS"] = value; }
        }

        public string TrustedDeviceList
        {
            get { return (string)System.Web.HttpContext.Current.Application["TRUSTEDDEVICELIST"]; }
            set { System.Web.HttpContext.Current.Application["TRUSTEDDEVICELIST"] = value; }
        }

        public string IsHodEnabled
        {
            get { return (string)System.Web.HttpContext.Current.Application["ISHODENABLED"]; }
            set { System.Web.HttpContext.Current.Application["ISHODENABLED"] = value; }
        }

        public string IsHodLicensed
        {
            get { return (string)System.Web.HttpContext.Current.Application["ISHODLICENSED"]; }
            set { System.Web.HttpContext.Current.Application["ISHODLICENSED"] = value; }
        }

        public bool DisplayCustomStyle
        {
            // An unset value reads as false; a stored value must be a bool or the cast throws.
            get { return (System.Web.HttpContext.Current.Application["DISPLAYCUSTOMSTYLE"] == null) ? false : (bool)System.Web.HttpContext.Current.Application["DISPLAYCUSTOMSTYLE"]; }
            set { System.Web.HttpContext.Current.Application["DISPLAYCUSTOMSTYLE"] = value; }
        }

        public string RemoteDesktopAppName
        {
            get
            {
                // Computed by SiteManager on first read and then cached in application state.
                // Every URL builder appends it right after the base URL.
                if (System.Web.HttpContext.Current.Application["REMOTEDESKTOPAPPNAME"] == null)
                    System.Web.HttpContext.Current.Application["REMOTEDESKTOPAPPNAME"] = Core.SiteManager.RemoteDesktopAppName();
                return (string)System.Web.HttpContext.Current.Application["REMOTEDESKTOPAPPNAME"];
            }
        }

        public string GatewayId
        {
            get
            {
                // Filled on first read: the COM object's workstationID loses its first two
                // characters, and the rest must parse as a GUID. That GUID is cached in hyphenated
                // form.
                if (System.Web.HttpContext.Current.Application["GATEWAYID"] == null)
                {
                    Type workstationIdUtilityType = Type.GetTypeFromCLSID(new Guid("D1290A58-156A-11D4-8356-00105A6BC646"));
                    ProxyGWLib.ProxyGW workstationIdUtility = null;
                    try
                    {
                        workstationIdUtility = new ProxyGWLib.ProxyGWClass();
                        string wsId = workstationIdUtility.workstationID;
                        // If the remainder is not a GUID, Guid.Parse throws and nothing is cached,
                        // so the next read tries again. The finally block still releases the COM
                        // object.
                        System.Web.HttpContext.Current.Application["GATEWAYID"] = Guid.Parse(wsId.Substring(2)).ToString();
                    }
                    finally
                    {
                        // Releases the runtime-callable wrapper at once instead of waiting for
                        // finalization.
                        if (workstationIdUtility != null && Marshal.IsComObject(workstationIdUtility)) Marshal.ReleaseComObject(workstationIdUtility);
                    }

                }
                return (string)System.Web.HttpContext.Current.Application["GATEWAYID"];
            }
        }

        /// <summary>
        /// Gets the short date + long time format according to the preferred language
        /// </summary>
        public string UserDateTimeFormat
        {
            get
            {
                // Cached per session. The first read builds it from the first Accept-Language
                // entry, or from the thread culture when the browser sends none.
                if (string.IsNullOrEmpty((string)System.Web.HttpContext.Current.Session["USERDATETIMEFORMAT"]))
                {
                    CultureInfo culture = null;
                    string[] langs = System.Web.HttpContext.Current.Request.UserLanguages;
                    if (langs != null && langs.Length > 0)
                    {
                        string sLang = langs.First();
                        culture = new CultureInfo(sLang, false);
                    }
                    else
                    {
                       culture = Thread.CurrentThread.CurrentCulture;
                    }
                    // For a first language of "en-US" the result is "M/d/yyyy h:mm:ss tt".
                    System.Web.HttpContext.Current.Session["USERDATETIMEFORMAT"] = (culture.DateTimeFormat.ShortDatePattern + " " + culture.DateTimeFormat.LongTimePattern);
                }
                return (string)System.Web.HttpContext.Current.Session["USERDATETIMEFORMAT"];
            }
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Generates the link to a ClickOnce application
        /// </summary>
        /// <param name="folderName"></param>
        /// <returns></returns>
        protected string ClickOnceUrl(bool isAddressLocal, string folderName, string wc)
        {
            // Builds the ClickOnce launch URL from the mode-selected base, RemoteDesktopAppName,
            // the runtime folder and the application file. A query follows with either the inline
            // settings or a link to a JSON file.
            string hodLaunchFile = @"hod.application";
            string urlToHod = string.Empty;
            string launchPath = string.Empty;
            if (isAddressLocal)
            {
                // Local callers use the internal mode, prefix and JSON; the else branch does the
                // same with the Ext set.
                switch (ClickOnceApplicationUrlMode)
                {
                    case "0":
                    default:
                        urlToHod = GetHttpServerBaseUrl() + RemoteDesktopAppName + "/" + folderName + "/" + hodLaunchFile;
                        break;
                    case "1":
                        urlToHod = GetHttpsServerBaseUrl() + RemoteDesktopAppName + "/" + folderName + "/" + hodLaunchFile;
                        break;
                    case "2":
                        urlToHod = ClickOnceApplicationUrl + RemoteDesktopAppName + "/" + folderName + "/" + hodLaunchFile;
                        break;
                }
                // Inline delivery needs non-empty JSON of at most 1400 characters. A
                // 1400-character ASCII JSON becomes 1868 Base64 characters before URL encoding. At
                // 1401 characters, or with an empty value, the file parameter is used instead.
                if (HODJsonDeliveryMode == "Inline")
                {
                    if(!string.IsNullOrEmpty(HODJsonInternal) && HODJsonInternal.Length <= 1400)
                        launchPath = "?hodsettings=" + HttpUtility.UrlEncode(Convert.ToBase64String(Encoding.UTF8.GetBytes(HODJsonInternal)));
                    else
                        launchPath = GenerateJsonFileParameter(isAddressLocal);
                }
                else
                    launchPath = GenerateJsonFileParameter(isAddressLocal);
            }
            else
            {
                switch (ClickOnceApplicationUrlModeExt)
                {
                    case "0":
                    default:
                        urlToHod = GetHttpServerBaseUrl() + RemoteDesktopAppName + "/" + folderName + "/" + hodLaunchFile;
                        break;
                    case "1":
                        urlToHod = GetHttpsServerBaseUrl() + RemoteDesktopAppName + "/" + folderName + "/" + hodLaunchFile;
                        break;
                    case "2":
                        urlToHod = ClickOnceApplicationUrlExt + RemoteDesktopAppName + "/" + folderName + "/" + hodLaunchFile;
                        break;
                }
                if (HODJsonDeliveryMode == "Inline")
                {
                    if (!string.IsNullOrEmpty(HODJsonExternal) && HODJsonExternal.Length <= 1400)
                        launchPath = "?hodsettings=" + HttpUtility.UrlEncode(Convert.ToBase64String(Encoding.UTF8.GetBytes(HODJsonExternal)));
                    else
                        launchPath = GenerateJsonFileParameter(isAddressLocal);
                }
                else
                    launchPath = GenerateJsonFileParameter(isAddressLocal);
            }
            // launchPath always starts with "?", so the result is the application file URL
            // followed by either hodsettings or hod.
            string clickOnceUrl = urlToHod + launchPath;

            LogManager.PrxLog.WriteInfo("ClickOnceUrl For HOD: {0}", clickOnceUrl);
            return clickOnceUrl;
        }

        /// <summary>
        /// This returns the URL to the clear cache download link.
        /// </summary>
        /// <returns></returns>
        protected string ClearClickOnceCacheUrl()
        {
            // Uses the same base selection as ClickOnceUrl but points at the clear-cache
            // executable in the RemoteDesktopAppName root, with no runtime folder.
            bool isAddressLocal = IsIPAddressLocal(Request.ServerVariables["HTTP_X_FORWARDED_FOR"], Request.ServerVariables["REMOTE_ADDR"]);
            string clearCacheFile = @"ClearClickOnceCache.exe";
            string clearClickOnceCacheUrl = string.Empty;
            if (isAddressLocal)
            {
                switch (ClickOnceApplicationUrlMode)
                {
                    case "0":
                    default:
                        clearClickOnceCacheUrl = GetHttpServerBaseUrl() + RemoteDesktopAppName + "/" + clearCacheFile;
                        break;
                    case "1":
                        clearClickOnceCacheUrl = GetHttpsServerBaseUrl() + RemoteDesktopAppName + "/" + clearCacheFile;
                        break;
                    case "2":
                        clearClickOnceCacheUrl = ClickOnceApplicationUrl + RemoteDesktopAppName + "/"  + clearCacheFile;
                        break;
                }
            }
            else
            {
                switch (ClickOnceApplicationUrlModeExt)
                {
                    case "0":
                    default:
                        clearClickOnceCacheUrl = GetHttpServerBaseUrl() + RemoteDesktopAppName + "/" + clearCacheFile;
                        break;
                    case "1":
                        clearClickOnceCacheUrl = GetHttpsServerBaseUrl() + RemoteDesktopAppName + "/" + clearCacheFile;
                        break;
                    case "2":
                        clearClickOnceCacheUrl = ClickOnceApplicationUrlExt + RemoteDesktopAppName + "/" + clearCacheFile;
                        break;
                }
            }
            LogManager.PrxLog.WriteInfo("ClearClickOnceCacheUrl: {0}", clearClickOnceCacheUrl);
            return clearClickOnceCacheUrl;
        }

        /// <summary>
        /// Returns the URL to the remote print driver package
        /// </summary>
        /// <returns></returns>
        protected string RemotePrintingUrl()
        {
            // Same structure, pointing at the remote printing installer. It also re-evaluates
            // locality on each call.
            bool isAddressLocal = IsIPAddressLocal(Request.ServerVariables["HTTP_X_FORWARDED_FOR"], Request.ServerVariables["REMOTE_ADDR"]);
            string printingPackage = @"RemotePrinting.msi";
            string remotePrintingUrl = string.Empty;
            if (isAddressLocal)
            {
                switch (ClickOnceApplicationUrlMode)
                {
                    case "0":
                    default:
                        remotePrintingUrl = GetHttpServerBaseUrl() + RemoteDesktopAppName + "/" + printingPackage;
                        break;
                    case "1":
                        remotePrintingUrl = GetHttpsServerBaseUrl() + RemoteDesktopAppName + "/" + printingPackage;
                        break;
                    case "2":
                        remotePrintingUrl = ClickOnceApplicationUrl + RemoteDesktopAppName + "/" + printingPackage;
                        break;
                }
            }
            else
            {
                switch (ClickOnceApplicationUrlModeExt)
                {
                    case "0":
                    default:
                        remotePrintingUrl = GetHttpServerBaseUrl() + RemoteDesktopAppName + "/" + printingPackage;
                        break;
                    case "1":
                        remotePrintingUrl = GetHttpsServerBaseUrl() + RemoteDesktopAppName + "/" + printingPackage;
                        break;
                    case "2":
                        remotePrintingUrl = ClickOnceApplicationUrlExt + RemoteDesktopAppName + "/" + printingPackage;
                        break;
                }
            }
            LogManager.PrxLog.WriteInfo("RemotePrintingUrl: {0}", remotePrintingUrl);
            return remotePrintingUrl;
        }
        /// <summary>
        /// Generates the Url for Laucning mac HOD session -- from Safari/Chrome
        /// </summary>
        /// <param name="isAddressLocal"></param>
        /// <param name="wc"></param>
        /// <returns></returns>
        protected string MacHostUrl(bool isAddressLocal, string wc)
        {
            // Builds a custom-scheme launch URL from MACHOSTPREFIX and SERVER_NAME, then adds a
            // query carrying the package version read from disk.
            string hodLaunchFile = "mac.hod.application";
            string urlToHostApp = string.Empty;
            string queryParameter = string.Empty;
            // Maps the RemoteDesktopAppName virtual path to the physical folder where the package
            // XML is looked for.
            string wsAppDir = Request.MapPath(RemoteDesktopAppName);
            string configuredVersion = string.Empty;
            string configuredPackageFilePath = string.Empty;

            // Read the package version from PROXYProHost.xml if it is available

            try
            {
                configuredPackageFilePath = Path.Combine(wsAppDir, "PROXYProHost.xml");
                if (System.IO.File.Exists(configuredPackageFilePath))
                {
                    // DTDs are ignored and no resolver is set, so no external entities are fetched
                    // while reading.
                    using (XmlReader configuredPackageReader = XmlReader.Create(configuredPackageFilePath, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
                    {
                        XPathDocument configuredPackageDoc = new XPathDocument(configuredPackageReader);
                        // Takes the inner XML of /packageinfo/version. If that node is absent, the
                        // null navigator throws and the catch below leaves the version empty.
                        XPathNavigator configuredVersionNavigator = configuredPackageDoc.CreateNavigator().SelectSingleNode("/packageinfo/version");
                        configuredVersion = configuredVersionNavigator.InnerXml;
                        configuredVersionNavigator = null;
                        configuredPackageDoc = null;
                    }
                }
            }
            catch (Exception)
            {
                // Any failure ends here, not only a missing file. The version stays empty and the
                // URL is still built.
                LogManager.PrxLog.WriteWarning("ProxyProHost.xml is not found in wcapps directory. The resolved path to wcapps is: {0}", wsAppDir);
            }

            // For SERVER_NAME "srv" this gives MACHOSTPREFIX + "://srv/mac.hod.application", with
            // no port.
            urlToHostApp = MACHOSTPREFIX + "://" + Request.ServerVariables["SERVER_NAME"].ToString() + "/" + hodLaunchFile;

            if(isAddressLocal)
            {
                // Follows the same inline rule as ClickOnceUrl: Mac JSON of at most 1400
                // characters goes through the hodsettings overload, anything else through the
                // file-reference overload.
                if (HODJsonDeliveryMode == "Inline")
                {
                    if (!string.IsNullOrEmpty(MacHODJsonInternal) && MacHODJsonInternal.Length <= 1400)
                        queryParameter = GenerateMacQueryParameter(MacHODJsonInternal, isAddressLocal, wc, configuredVersion);
                    else
                        queryParameter = GenerateMacQueryParameter(isAddressLocal, wc, configuredVersion);
                }
                else
                    queryParameter = GenerateMacQueryParameter(isAddressLocal, wc, configuredVersion);
            }
            else
            {
                if (HODJsonDeliveryMode == "Inline")
                {
                    if (!string.IsNullOrEmpty(MacHODJsonExternal) && MacHODJsonExternal.Length <= 1400)
                        queryParameter = GenerateMacQueryParameter(MacHODJsonExternal, isAddressLocal, wc, configuredVersion);
                    else
                        queryParameter = GenerateMacQueryParameter(isAddressLocal, wc, configuredVersion);
                }
                else
                    queryParameter = GenerateMacQueryParameter(isAddressLocal, wc, configuredVersion);
            }
            string fullUrlWithQuery = urlToHostApp + queryParameter;

            LogManager.PrxLog.WriteInfo("Launch Url For MAC HOD: {0}", fullUrlWithQuery);
            return fullUrlWithQuery;
        }

        /// <summary>
        /// Generates the download Url for the Mac host package
        /// </summary>
        /// <param name="isAddressLocal"></param>
        /// <returns></returns>
        protected string MacDownloadUrl(bool isAddressLocal, string wc)
        {
            // Returns the Mac package URL under RemoteDesktopAppName, choosing the base by the
            // internal or Ext mode like the other builders.
            string urlDownload = string.Empty;
            if (isAddressLocal)
            {
                switch (ClickOnceApplicationUrlMode)
                {
                    case "0":
                    default:
                        urlDownload = GetHttpServerBaseUrl() + RemoteDesktopAppName + "/" + MACHOSTDOWNLOADPACKAGE;
                        break;
                    case "1":
                        urlDownload = GetHttpsServerBaseUrl() + RemoteDesktopAppName + "/" + MACHOSTDOWNLOADPACKAGE;
                        break;
                    case "2":
                        urlDownload = ClickOnceApplicationUrl + RemoteDesktopAppName + "/" + MACHOSTDOWNLOADPACKAGE;
                        break;
                }
            }
            else
            {
                switch (ClickOnceApplicationUrlModeExt)
                {
                    case "0":
                    default:
                        urlDownload = GetHttpServerBaseUrl() + RemoteDesktopAppName + "/" + MACHOSTDOWNLOADPACKAGE;
                        break;
                    case "1":
                        urlDownload = GetHttpsServerBaseUrl() + RemoteDesktopAppName + "/" + MACHOSTDOWNLOADPACKAGE;
                        break;
                    case "2":
                        urlDownload = ClickOnceApplicationUrlExt + RemoteDesktopAppName + "/" + MACHOSTDOWNLOADPACKAGE;
                        break;
                }

            }
            LogManager.PrxLog.WriteInfo("Download Url For MAC HOD binary: {0}", urlDownload);
            return urlDownload;
        }

        /// <summary>
        /// Returns a "?hod=" query pointing at hod.internal.json.txt for local callers or
        /// hod.external.json.txt otherwise. The target URL is URL-encoded and uses the same base
        /// selection as ClickOnceUrl.
        /// </summary>
        private string GenerateJsonFileParameter(bool isAddressLocal)
        {
            string param = string.Empty;
            
            if (isAddressLocal)
            {
                switch (ClickOnceApplicationUrlMode)
                {
                    case "0":
                    default:
                        param = "?hod=" + HttpUtility.UrlEncode(GetHttpServerBaseUrl() + RemoteDesktopAppName + "/hod.internal.json.txt");
                        break;
                    case "1":
                        param = "?hod=" + HttpUtility.UrlEncode(GetHttpsServerBaseUrl() + RemoteDesktopAppName + "/hod.internal.json.txt");
                        break;
                    case "2":
                        param = "?hod=" + HttpUtility.UrlEncode(ClickOnceApplicationUrl + RemoteDesktopAppName + "/hod.internal.json.txt");
                        break;
                }
            }
            else
            {
                switch (ClickOnceApplicationUrlModeExt)
                {
                    case "0":
                    default:
                        param = "?hod=" + HttpUtility.UrlEncode(GetHttpServerBaseUrl() + RemoteDesktopAppName + "/hod.external.json.txt");
                        break;
                    case "1":
                        param = "?hod=" + HttpUtility.UrlEncode(GetHttpsServerBaseUrl() + RemoteDesktopAppName + "/hod.external.json.txt");
                        break;
                    case "2":
                        param = "?hod=" + HttpUtility.UrlEncode(ClickOnceApplicationUrlExt + RemoteDesktopAppName + "/hod.external.json.txt");
                        break;
                }

            }
            return param;
        }

        /// <summary>
        /// Builds the Mac host query when the settings come from a file. hod is the Mac JSON file
        /// URL, wc the normalized address passed in, wcapps the package download URL, ver the
        /// package version and gwsid the gateway id.
        /// </summary>
        private string GenerateMacQueryParameter(bool isAddressLocal, string wc, string version)
        {
            string queryParameter = string.Empty;
            if (isAddressLocal)
            {
                switch (ClickOnceApplicationUrlMode)
                {
                    case "0":
                    default:
                        // ver and gwsid are inserted without URL encoding. Reading GatewayId here
                        // may create the COM object on first use.
                        queryParameter = String.Format("?hod={0}&wc={1}&wcapps={2}&ver={3}&gwsid={4}", HttpUtility.UrlEncode(GetHttpServerBaseUrl() + RemoteDesktopAppName + "/mac.hod.internal.json.txt"), HttpUtility.UrlEncode(wc), HttpUtility.UrlEncode(GetHttpServerBaseUrl() + RemoteDesktopAppName + "/" + MACHOSTDOWNLOADPACKAGE), version, GatewayId);
                        break;
                    case "1":
                        queryParameter = String.Format("?hod={0}&wc={1}&wcapps={2}&ver={3}&gwsid={4}", HttpUtility.UrlEncode(GetHttpsServerBaseUrl() + RemoteDesktopAppName + "/mac.hod.internal.json.txt"), HttpUtility.UrlEncode(wc), HttpUtility.UrlEncode(GetHttpsServerBaseUrl() + RemoteDesktopAppName + "/" + MACHOSTDOWNLOADPACKAGE), version, GatewayId);
                        break;
                    case "2":
                        queryParameter = String.Format("?hod={0}&wc={1}&wcapps={2}&ver={3}&gwsid={4}", HttpUtility.UrlEncode(ClickOnceApplicationUrl + RemoteDesktopAppName + "/mac.hod.internal.json.txt"), HttpUtility.UrlEncode(wc), HttpUtility.UrlEncode(ClickOnceApplicationUrl + RemoteDesktopAppName + "/" + MACHOSTDOWNLOADPACKAGE), version, GatewayId);
                        break;
                }
            }
            else
            {
                switch (ClickOnceApplicationUrlModeExt)
                {
                    case "0":
                    default:
                        queryParameter = String.Format("?hod={0}&wc={1}&wcapps={2}&ver={3}&gwsid={4}", HttpUtility.UrlEncode(GetHttpServerBaseUrl() + RemoteDesktopAppName + "/mac.hod.external.json.txt"), HttpUtility.UrlEncode(wc), HttpUtility.UrlEncode(GetHttpServerBaseUrl() + RemoteDesktopAppName + "/" + MACHOSTDOWNLOADPACKAGE), version, GatewayId);
                        break;
                    case "1":
                        queryParameter = String.Format("?hod={0}&wc={1}&wcapps={2}&ver={3}&gwsid={4}", HttpUtility.UrlEncode(GetHttpsServerBaseUrl() + RemoteDesktopAppName + "/mac.hod.external.json.txt"), HttpUtility.UrlEncode(wc), HttpUtility.UrlEncode(GetHttpsServerBaseUrl() + RemoteDesktopAppName + "/" + MACHOSTDOWNLOADPACKAGE), version, GatewayId);
                        break;
                    case "2":
                        queryParameter = String.Format("?hod={0}&wc={1}&wcapps={2}&ver={3}&gwsid={4}", HttpUtility.UrlEncode(ClickOnceApplicationUrlExt + RemoteDesktopAppName + "/mac.hod.external.json.txt"), HttpUtility.UrlEncode(wc), HttpUtility.UrlEncode(ClickOnceApplicationUrlExt + RemoteDesktopAppName + "/" + MACHOSTDOWNLOADPACKAGE), version, GatewayId);
                        break;
                }
            }
            return queryParameter;
        }

        /// <summary>
        /// Carries the same fields as the other overload, but the JSON itself is Base64-encoded
        /// into hodsettings. The mode selection and wcapps are unchanged.
        /// </summary>
        private string GenerateMacQueryParameter(string macJson, bool isAddressLocal, string wc, string version)
        {
            string queryParameter = string.Empty;
            if (isAddressLocal)
            {
                switch (ClickOnceApplicationUrlMode)
                {
                    case "0":
                    default:
                        queryParameter = String.Format("?hodsettings={0}&wc={1}&wcapps={2}&ver={3}&gwsid={4}", HttpUtility.UrlEncode(Convert.ToBase64String(Encoding.UTF8.GetBytes(macJson))), HttpUtility.UrlEncode(wc), HttpUtility.UrlEncode(GetHttpServerBaseUrl() + RemoteDesktopAppName + "/" + MACHOSTDOWNLOADPACKAGE), version, GatewayId);
                        break;
                    case "1":
                        queryParameter = String.Format("?hodsettings={0}&wc={1}&wcapps={2}&ver={3}&gwsid={4}", HttpUtility.UrlEncode(Convert.ToBase64String(Encoding.UTF8.GetBytes(macJson))), HttpUtility.UrlEncode(wc), HttpUtility.UrlEncode(GetHttpsServerBaseUrl() + RemoteDesktopAppName + "/" + MACHOSTDOWNLOADPACKAGE), version, GatewayId);
                        break;
                    case "2":
                        queryParameter = String.Format("?hodsettings={0}&wc={1}&wcapps={2}&ver={3}&gwsid={4}", HttpUtility.UrlEncode(Convert.ToBase64String(Encoding.UTF8.GetBytes(macJson))), HttpUtility.UrlEncode(wc), HttpUtility.UrlEncode(ClickOnceApplicationUrl + RemoteDesktopAppName + "/" + MACHOSTDOWNLOADPACKAGE), version, GatewayId);
                        break;
                }
            }
            else
            {
                switch (ClickOnceApplicationUrlModeExt)
                {
                    case "0":
                    default:
                        queryParameter = String.Format("?hodsettings={0}&wc={1}&wcapps={2}&ver={3}&gwsid={4}", HttpUtility.UrlEncode(Convert.ToBase64String(Encoding.UTF8.GetBytes(macJson))), HttpUtility.UrlEncode(wc), HttpUtility.UrlEncode(GetHttpServerBaseUrl() + RemoteDesktopAppName + "/" + MACHOSTDOWNLOADPACKAGE), version, GatewayId);
                        break;
                    case "1":
                        queryParameter = String.Format("?hodsettings={0}&wc={1}&wcapps={2}&ver={3}&gwsid={4}", HttpUtility.UrlEncode(Convert.ToBase64String(Encoding.UTF8.GetBytes(macJson))), HttpUtility.UrlEncode(wc), HttpUtility.UrlEncode(GetHttpsServerBaseUrl() + RemoteDesktopAppName + "/" + MACHOSTDOWNLOADPACKAGE), version, GatewayId);
                        break;
                    case "2":
                        queryParameter = String.Format("?hodsettings={0}&wc={1}&wcapps={2}&ver={3}&gwsid={4}", HttpUtility.UrlEncode(Convert.ToBase64String(Encoding.UTF8.GetBytes(macJson))), HttpUtility.UrlEncode(wc), HttpUtility.UrlEncode(ClickOnceApplicationUrlExt + RemoteDesktopAppName + "/" + MACHOSTDOWNLOADPACKAGE), version, GatewayId);
                        break;
                }
            }
            return queryParameter;
        }

        /// <summary>
        /// Writes the Mac JSON for both internal and external callers. Each goes to a text file in
        /// the RemoteDesktopAppName folder and to the HOD configuration, using values read from the
        /// configuration database.
        /// </summary>
        protected void GenerateAndPersistMacHODJson()
        {
            try
            {
                LogManager.PrxLog.WriteInfo("Mac HOD json file not found. Generating...");

                // The connection string comes from application state, and the data manager is
                // disposed when the block ends.
                using (PrxConfigDataManager cfgDataManager = new PrxConfigDataManager((string)System.Web.HttpContext.Current.Application["CONNECTIONSTRING"]))
                {
                    ProxyConfigCollection configCollection = cfgDataManager.GetAllConfiguration();
                
                    string wsAppDir = Request.MapPath(RemoteDesktopAppName);
                    int connPermission = 1;
                    int connPermissionTimeout = 300;
                    int lockOnSame = 0;
                    // First() throws if a key is missing, and the outer catch logs it. TryParse
                    // overwrites its out variable, so an unparseable value gives 0 rather than the
                    // initial 1, 300 or 0.
                    int.TryParse(configCollection.Where(p => p.ConfigKey == "HodPermissionToConnect").First().ConfigValue, out connPermission);
                    int.TryParse(configCollection.Where(p => p.ConfigKey == "HodPermissionToConnectTimeout").First().ConfigValue, out connPermissionTimeout);
                    int.TryParse(configCollection.Where(p => p.ConfigKey == "HodLockWorkstationOnDefault").First().ConfigValue, out lockOnSame);
                    string extensionTag = configCollection.Where(p => p.ConfigKey == "HodExtensionTag").First().ConfigValue;
                    string stationName = configCollection.Where(p => p.ConfigKey == "HodStationName").First().ConfigValue;
                    string extTagNameNoLocMax = ProxyUtils.ExtractTagName(extensionTag);
                    string extTagValNoLocMax = ProxyUtils.ExtractTagValue(extensionTag);
                    string proto = string.Empty;
                    int port = 0;
                    ProxyJsonUtils utils = new ProxyJsonUtils();
                    // An empty specifier falls back to the local machine name.
                    string gwspecifier = string.IsNullOrEmpty(ClickOnceGatewaySpecifier) ? ProxyUtils.GetMachineName() : ClickOnceGatewaySpecifier;
                    // "x|443" gives proto "x" and port 443; without a bar, proto stays empty and
                    // port 0. A null protocol setting throws here and ends the whole method in the
                    // catch.
                    if (ClickOnceGatewayProtocol.IndexOf("|") != -1)
                    {
                        proto = ClickOnceGatewayProtocol.Split('|')[0];
                        string portstr = ClickOnceGatewayProtocol.Split('|')[1];
                        int.TryParse(portstr, out port);
                    }
                    // These file names match the ones GenerateMacQueryParameter references, so the
                    // file-based launch URL finds what is written here. The database copy uses a
                    // separate string builder.
                    System.IO.File.WriteAllText(wsAppDir + "\\mac.hod.internal.json.txt", utils.CreateMacJsonFileString(stationName, connPermission, connPermissionTimeout, extTagNameNoLocMax, extTagValNoLocMax, gwspecifier, proto, port));
                    cfgDataManager.UpdateConfiguration("HOD", "MacHODJsonInternal", utils.CreateMacJsonDbString(stationName, connPermission, connPermissionTimeout, extTagNameNoLocMax, extTagValNoLocMax, gwspecifier, proto, port));
                    
                    //External
                    proto = string.Empty;
                    // Resets the values so the external JSON does not inherit the internal
                    // protocol, port or specifier.
                    port = 0;                   
                    gwspecifier = string.Empty;
                    gwspecifier = string.IsNullOrEmpty(ClickOnceGatewaySpecifierExt) ? ProxyUtils.GetMachineName() : ClickOnceGatewaySpecifierExt;
                    if (ClickOnceGatewayProtocolExt.IndexOf("|") != -1)
                    {
                        proto = ClickOnceGatewayProtocolExt.Split('|')[0];
                        string portstr = ClickOnceGatewayProtocolExt.Split('|')[1];
                        int.TryParse(portstr, out port);
                    }
                    // If this external step fails, the internal file and database entry already
                    // written stay in place.
                    System.IO.File.WriteAllText(wsAppDir + "\\mac.hod.external.json.txt", utils.CreateMacJsonFileString(stationName, connPermission, connPermissionTimeout, extTagNameNoLocMax, extTagValNoLocMax, gwspecifier, proto, port));
                    cfgDataManager.UpdateConfiguration("HOD", "MacHODJsonExternal", utils.CreateMacJsonDbString(stationName, connPermission, connPermissionTimeout, extTagNameNoLocMax, extTagValNoLocMax, gwspecifier, proto, port));
                }

                // Set only after both files and both configuration updates have succeeded.
                System.Web.HttpContext.Current.Application["MACJSONHOD"] = 1;
                LogManager.PrxLog.WriteInfo("Mac HOD json file not found. Generated successfully.");
            }
            catch (Exception e)
            {
                LogManager.PrxLog.WriteWarning("ApplicationController::PersistMacJson, Mac HOD json file not found. Error Generating and persisting MAC HOD JSON");
                LogManager.PrxLog.WriteException(e);
            }
        }
        #endregion



    }
}
