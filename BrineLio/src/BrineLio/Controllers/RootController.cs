/*
 * Records each browser's client capabilities in session state and decides how the HOD host
 * application is offered to that client's platform. InitializeSessionState and
 * BrowserCompatibility store the client time offset, the ClickOnce and WebRC flags and the client
 * hints, then call InitBrowserInfo. ShareLink, ComputeHodDownloadUrl, DisplayBanner and Hod later
 * read the session "BROWSERINFO" object that this step sets up. Launch URLs are built by
 * per-platform helpers. In Inline delivery mode they embed the CompileJson settings as base64 when
 * the JSON is 1400 characters or fewer. Otherwise they point at the HodSetting action, which runs
 * CompileJson again with query-string tags added.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;

using Microsoft.Owin.Security;

using Entity = Proxy.Entity;
using Security = Proxy.Security;
using ProxyDataMgr = Proxy.Data;
using static BrineLio.Core.LogManager;

using Proxy.Common;
using Proxy.Common.Enums;
using Proxy.Common.Utils;
using Proxy.Entity.Common;
using BrineLio.Core;
using BrineLio.Models;
using BrineLio.Models.Misc;
using System.Text.Json;

namespace BrineLio.Controllers
{
    /// <summary>
    /// Every action here is reachable without signing in. Each action that needs a subscription
    /// therefore checks it itself, using SubscriptionName and the hosted-mode flag.
    /// </summary>
    [AllowAnonymous]                    // /Root isn't typically protected
    [ProxyExceptionHandler]
    public class RootController : ApplicationRootController
    {
        #region MVC Actions
        /// <summary>
        /// invoked by checkBrowserCompatibilityApp.js, this records the client
        /// capabilities in session state and redirects to the page that was
        /// requested before the session state was initialized
        /// </summary>
        /// <returns> Redirect result </returns>
        [HttpPost]
        public ActionResult InitializeSessionState(
            string ct,  // client time
            string co,  // ClickOnceCapable flag
            string wrc, // WebRCCapable flag
            string uach // metadata from the client side having the Web Ridge information
            )
        {
            // Logs the raw posted values before any of them are interpreted, so a wrong capability
            // decision can be traced back to what the client actually sent.
            PrxLog.WriteInfo(
                "InitializeSessionState got ct={0}, co={1}, wrc={2}, uach={3}",
                ct, co, wrc, uach
                );
            // A header the browser did not send is null, and String.Format renders null as an
            // empty string, so a browser without client-hint support logs blanks rather than
            // failing.
            PrxLog.WriteInfo("InitializeSessionState got UserAgent={0}", HttpContext.Request.Headers["User-Agent"]);
            PrxLog.WriteInfo(
                "InitializeSessionState got SEC-CH-UA: arch={0}, bitness={1}, platform={2}",
                HttpContext.Request.Headers["sec-ch-ua-arch"],
                HttpContext.Request.Headers["sec-ch-ua-bitness"],
                HttpContext.Request.Headers["sec-ch-ua-platform"]
                );

            SetUserOffset(ct);
            // Only the exact string "1" counts as capable. A null, empty or any other value
            // records false for both flags.
            ClickOnceReadyDetected = co == "1";
            WebRCReady = wrc == "1";
            // Stores an empty string instead of null, so after this call the session key always
            // holds a string.
            PrxContext.Current.HttpContext.Session["UAClientHints"] = string.IsNullOrEmpty(uach) ? "" : uach;
            // Runs after the flags and client hints are stored so it can see them. ShareLink,
            // ComputeHodDownloadUrl and Hod cast the session "BROWSERINFO" entry directly, so they
            // depend on this step having run earlier in the same session.
            InitBrowserInfo(co == "1");

            // Set replaces any Accept-CH header already added to this response, rather than adding
            // a second one.
            Response.Headers.Set("Accept-CH", "none");

            // Session key holding the page requested before initialization. When it is missing or
            // empty, the redirect goes to the site root.
            string returnTo = (string)HttpContext.Session["ReturnURLAfterInit"];

            if (string.IsNullOrEmpty(returnTo))
                returnTo = "/";

            return this.Redirect(returnTo);
        }


        /// <summary>
        /// Returns a JSON string that is either a URL for the client to open or empty, meaning
        /// nothing is launched. The checks run in this order: hosted admin, then
        /// mobile/mac/chromeos, then the ClickOnce extension, then Windows, then the fallback.
        /// Example: a Windows desktop browser with HOD enabled but no extension falls through to
        /// the HodExe URL.
        /// </summary>
        [HttpPost]
        public ActionResult ShareLink()
        {
            BrowserInfo browserInfo = (BrowserInfo)System.Web.HttpContext.Current.Session["BROWSERINFO"];
            bool isHODEnabled = SiteManager.IsHODEnabled();
            PrxLog.WriteInfo(string.Format("ShareLink - HOD Enabled: {0}", isHODEnabled));
            bool isAddressLocal = SiteManager.IsIPAddressLocal(XForwardedFor, RemoteAddress);
            PrxLog.WriteInfo(string.Format("ShareLink - isAddressLocal: {0}", isAddressLocal));
            HODFileDeliveryMode deliveryMode = SiteManager.HodFileDeliveryMode();
            if (IsOperationModeHosted)
            {
                // In hosted mode a missing subscription or the "Administration" subscription gets
                // an empty result before any browser test. The match ignores case under the
                // current culture.
                if (string.IsNullOrEmpty(SubscriptionName) || SubscriptionName.Equals("Administration", StringComparison.CurrentCultureIgnoreCase))
                {
                    //  Admin shouldn't have anything
                    JsonResult disableResult = new JsonResult
                    {
                        Data = String.Empty
                    };
                    return disableResult;
                }
            }

            // Mac and ChromeOS are grouped with mobile devices, so they get the Hod page instead
            // of a direct download. BrowserOSType is compared case-sensitively against lowercase
            // tokens.
            if (browserInfo.IsMobile || browserInfo.BrowserOSType.Equals("mac") || browserInfo.BrowserOSType.Equals("chromeos"))
            {
                // A browser embedded in the master application gets no launch, even when HOD is
                // enabled.
                if (isHODEnabled && !browserInfo.IsEmbeddedBrowserInMaster)
                {
                    // The subscription is passed as a route value so the Hod page can validate and
                    // adopt it.
                    string redirectString = Url.Action("Hod", "Root", new { subscriptionName = SubscriptionNameButNotAdministration });
                    JsonResult redirectMobile = new JsonResult
                    {
                        Data = redirectString,
                    };
                    return redirectMobile;
                }

                JsonResult noLaunch = new JsonResult
                {
                    Data = String.Empty,
                };
                return noLaunch;
            }

            // A desktop browser reporting the ClickOnce extension gets the HOD.application URL
            // directly. This takes precedence over the Windows executable route below.
            if ((isHODEnabled) && (!browserInfo.IsMobile) && browserInfo.BrowserHasClickOnceExtension)
            {
                JsonResult clickOnceResult = new JsonResult
                {
                    Data = ClickOnceUrl(deliveryMode, isAddressLocal, CLICKONCEFOLDER),
                };
                return clickOnceResult;
            }

            // Windows without the extension gets the HodExe page URL, which downloads hod.exe with
            // its settings path encoded in the file name.
            if (isHODEnabled &&
                (browserInfo.BrowserOSType.Equals("win")))
            {
                string redirectString = Url.Action("HodExe", "Root", new { subscriptionName = SubscriptionNameButNotAdministration });
                JsonResult redirectResult = new JsonResult
                {
                    Data = redirectString,
                };
                return redirectResult;
            }

            // Any other OS, or HOD disabled on a non-mobile browser, returns an empty string.
            JsonResult catchAllResult = new JsonResult
            {
                Data = String.Empty,
            };
            return catchAllResult;
        }

        /// <summary>
        /// Returns an object holding Url and launchedWithClickOnce. Unlike ShareLink, it checks
        /// neither IsHODEnabled nor the hosted subscription.
        /// </summary>
        [HttpPost]
        public ActionResult ComputeHodDownloadUrl(
            bool clickOnce34Setting
            )
        {
            // Record the state of the clickonce flag found in the browser while we are here
            PrxContext.Current.HttpContext.Session["CLICKONCEREADY"] =   clickOnce34Setting;
            // Read after the flag is stored. This method depends on InitBrowserInfo having stored
            // the object earlier in the session.
            BrowserInfo browserInfo = (BrowserInfo)System.Web.HttpContext.Current.Session["BROWSERINFO"];

            bool isAddressLocal = SiteManager.IsIPAddressLocal(XForwardedFor, RemoteAddress);
            PrxLog.WriteInfo(string.Format("ComputeHodDownloadUrl - isAddressLocal: {0}", isAddressLocal));
            HODFileDeliveryMode deliveryMode = SiteManager.HodFileDeliveryMode();

            if (!browserInfo.IsMobile) 
            {
                // Either the flag the client posted or the extension detected at initialization is
                // enough to choose ClickOnce.
                if (clickOnce34Setting || browserInfo.BrowserHasClickOnceExtension)
                {
                    JsonResult clickOnceResult = new JsonResult
                    {
                        Data = new
                        {
                            Url = ClickOnceUrl(deliveryMode, isAddressLocal, CLICKONCEFOLDER),
                            launchedWithClickOnce = true,
                        }
                    };
                    return clickOnceResult;
                }
            }

            // A true flag on a non-mobile browser has already returned above, so a true flag
            // reaching this point means a mobile browser, which falls through to the empty result.
            if ((!clickOnce34Setting) &&
                (browserInfo.BrowserOSType.Equals("win")))
            {
                JsonResult redirectResult = new JsonResult
                {
                    Data = new
                    {
                        Url = Url.Action("HodExe", "Root"),
                        launchedWithClickOnce = false,
                    }
                };
                return redirectResult;
            }

            // An empty Url with launchedWithClickOnce false tells the client there is nothing to
            // download.
            JsonResult catchAllResult = new JsonResult
            {
                Data = new { Url = "", launchedWithClickOnce = false },
            };
            return catchAllResult;
        }



        /// <summary>
        /// Three gates can each render hod.cshtml with an error: HOD not licensed, an invalid route
        /// subscription, or hosted mode without a usable subscription. Otherwise the response is
        /// the hod.exe binary, renamed to carry the settings path.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Head)]
        public ActionResult HodExe(string subscriptionName)
        {
            // Check to see if HOD is enabled.
            if (!SiteManager.IsHODEnabled())
            {
                // Display error
                ViewBag.DisableButton = "k-state-disabled";
                // An empty ErrorDisplay shows the error block. Hod sets it to "nodisplay" to hide
                // the block on success.
                ViewBag.ErrorDisplay = "";
                ViewBag.ErrorMessage = @"This installation is not licensed to support the Host on Demand.";
                ViewBag.ShowHostIOSApplicationBanner = "TRUE";
                ViewBag.Title = "Host on Demand";
                return View("~/Views/Home/hod.cshtml");
            }

            // A valid subscription from the route replaces the stored SubscriptionName for the
            // rest of the request. When none is supplied, the stored value is used instead.
            if (IsOperationModeHosted && !string.IsNullOrEmpty(subscriptionName))
            {
                if (SiteManager.ValidateSubscriptionName(subscriptionName))
                {
                    SubscriptionName = subscriptionName;
                    // Continue the processing below
                }
                else
                {
                    // Display error
                    ViewBag.DisableButton = "k-state-disabled";
                    ViewBag.ErrorDisplay = "";
                    ViewBag.ErrorMessage = string.Format("Subscription '{0}' is not valid.", subscriptionName);
                    ViewBag.Title = "Host on Demand";
                    return View("~/Views/Home/hod.cshtml");
                }
            }

            // This runs after any route subscription has been adopted, so it checks the effective
            // value. The "Administration" match here is ordinal and ignores case.
            if (IsOperationModeHosted)
            {
                if (string.IsNullOrEmpty(SubscriptionName) || string.Compare(SubscriptionName, "Administration", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    ViewBag.DisableButton = "k-state-disabled";
                    ViewBag.ErrorDisplay = "";
                    ViewBag.ErrorMessage = @"Subscription name must be specified to launch Host on Demand.";
                    ViewBag.Title = "Host on Demand";
                    return View("~/Views/Home/hod.cshtml");
                }
            }

            bool isLocalRequest = SiteManager.IsIPAddressLocal(XForwardedFor, RemoteAddress);

            // Example: with subscription "acme" the result is the web-console root path followed
            // by "Root/HodSetting/acme/". Without a subscription it ends at "Root/HodSetting/".
            string queryString = HodSettingFilePath(isLocalRequest, SubscriptionNameButNotAdministration);

            // Prefixes "-hod " to the path and base64-encodes its UTF-8 bytes. It then swaps '+'
            // for '-' and '/' for '_' so the text can sit in a file name. Any '=' padding is kept.
            string hodExecutableName = Convert.ToBase64String(Encoding.UTF8.GetBytes("-hod " + queryString)).Replace('+','-').Replace('/','_');
            // The same binary from the /wcapps folder is served for every request. Only the
            // download name differs.
            string fileLocation = System.IO.Path.Combine(Server.MapPath("/wcapps"), "hod.exe");

            return File(fileLocation, "application/octet-stream", "hod-"+hodExecutableName+".exe");
        }

        /// <summary>
        /// Accepts tag names of 1 to 128 characters made only of ASCII letters and underscores, and
        /// not starting with "PRX" in any case. Example: "Dept_A" passes, "Tag1" fails on the
        /// digit, and "prxZone" fails as reserved.
        /// </summary>
        private bool IsValidTagName(String tagName)
        {
            // The null test comes first, so the Length checks never see null. A null key is what
            // query-string items without a name produce.
            if (tagName == null || tagName.Length < 1 || tagName.Length > 128 )
            {
                return false;
            }

            foreach (char c in tagName)
            {
                if (!(((c >= 'A') && (c <= 'Z')) || ((c >= 'a') && (c <= 'z')) || (c == '_')))
                {
                    return false;
                }
            }

            //  Reserved names
            if (tagName.StartsWith("PRX", StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }

            return true;
        }

        private bool IsValidTagValue(String tagValue)
        {
            // Any length up to 1024 characters is accepted, including an empty value.
            return (tagValue.Length <= 1024);
        }

        /// <summary>
        /// Serves the settings JSON that non-inline launch URLs point to. It applies the same
        /// subscription checks as HodExe and Hod. Query-string pairs that pass the tag rules are
        /// added as extra tags.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Head)]
        public ActionResult HodSetting(string subscriptionName)
        {
            bool isLocalRequest = SiteManager.IsIPAddressLocal(XForwardedFor, RemoteAddress);
            // The local flag is only logged here. It still changes the output because it is passed
            // on to CompileJson.
            PrxLog.WriteInfo(string.Format("HodSetting - FYI isAddressLocal: {0}", isLocalRequest));

            if (IsOperationModeHosted && !string.IsNullOrEmpty(subscriptionName))
            {
                if (SiteManager.ValidateSubscriptionName(subscriptionName))
                {
                    SubscriptionName = subscriptionName;
                    // Continue the processing below
                }
                else
                {
                    // Display error
                    ViewBag.DisableButton = "k-state-disabled";
                    ViewBag.ErrorDisplay = "";
                    ViewBag.ErrorMessage = string.Format("Subscription '{0}' is not valid.", subscriptionName);
                    ViewBag.Title = "Host on Demand";
                    return View("~/Views/Home/hod.cshtml");
                }
            }

            //  Policy
            if (IsOperationModeHosted)
            {
                if (string.IsNullOrEmpty(SubscriptionName) || string.Compare(SubscriptionName, "Administration", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    ViewBag.DisableButton = "k-state-disabled";
                    ViewBag.ErrorDisplay = "";
                    ViewBag.ErrorMessage = @"Subscription name must be specified to launch Host on Demand.";
                    ViewBag.Title = "Host on Demand";
                    return View("~/Views/Home/hod.cshtml");
                }
            }

            // Case-insensitive, so keys differing only in case share one entry. The null check
            // below keeps the first value stored under such a key.
            NameValueCollection extraTags = new NameValueCollection(StringComparer.InvariantCultureIgnoreCase);
            foreach (string k in Request.QueryString.AllKeys)
            {
                // Pairs failing the name or length rules are dropped silently rather than
                // rejecting the request.
                if ( IsValidTagName(k) && IsValidTagValue(Request.QueryString[k]) && (extraTags[k]==null))
                {
                    extraTags[k] = Request.QueryString[k];
                }
            }

            // CompileJson returns an empty string on any failure, so this action then answers with
            // an empty body rather than an error.
            string json = CompileJson(SubscriptionNameButNotAdministration, isLocalRequest, extraTags);
            
            // Sent as plain text, not a JSON content type.
            ContentResult activeContent = new ContentResult {
                 Content = json,
                 ContentType = "text/plain",
             }; 

            return activeContent;
        }

        /// <summary>
        /// Returns JSON wrapping either an HTML warning snippet or an empty string. Signed-in and
        /// anonymous users differ only in which "More Information" link handler and action the
        /// snippet targets.
        /// </summary>
        [HttpPost]
        public ActionResult DisplayBanner(Boolean clickOnce34Ready)
        {
            string message = string.Empty;

            // This path is different from InitializeSessionState and BrowserCompatibility
            // We specifically do not record the WebRC setting as it is not needed
            // for this action implementation.
            PrxContext.Current.HttpContext.Session["CLICKONCEREADY"] = clickOnce34Ready;
            BrowserInfo browserInfo = (BrowserInfo)System.Web.HttpContext.Current.Session["BROWSERINFO"];

            // Without a stored browser object no warning is built, and the message stays empty.
            if (browserInfo != null)
            {
                Boolean supportedBrowser = browserInfo.SupportedBrowser();
                if (!System.Web.HttpContext.Current.Request.IsAuthenticated)
                {
                    // User is trying to access PRX without logging in.
                    if (!supportedBrowser && !browserInfo.IsMobile)
                    {
                        // The link calls the client-side BrowserCompat function with the Root
                        // BrowserCompatibility URL.
                        message = "<span id=\"supportWarning\" class=\"supportWarning\">" + browserInfo.UnSuportedBrowserWarning + "&nbsp;<a href=\"javascript:void(0);\" onclick=\"BrowserCompat('" + Url.Action("BrowserCompatibility", "Root") + "')\" title=\"More Information\">More Information</a></span>";
                    }
                }
                else
                {
                    // User is already logged in.
                    if (!supportedBrowser && !browserInfo.IsMobile)
                    {
                        // Signed-in users are sent to Home/MoreInformation instead.
                        message = "<span id=\"supportWarning\" class=\"supportWarning\">" + browserInfo.UnSuportedBrowserWarning + "&nbsp;<a href=\"javascript:void(0);\" onclick=\"MoreInformation('" + Url.Action("MoreInformation", "Home") + "')\" title=\"More Information\">More Information</a></span>";
                    }
                }
            }

            return GenerateJsonResultData(message);
        }

        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Head)]
        public ActionResult ContinueLogin()
        {
            // Reports "1" only when global initialization is done and the PIM availability check
            // returns true. The && skips the check while not initialized. Otherwise .Result blocks
            // this request until the check completes.
            bool readyToLogin = GlobalState.Initialized && SiteManager.PIMAvailability ().Result;

            PrxLog.WriteDebug("RootController::ContinueLogin called -- returning {0}", readyToLogin);
            return GenerateJsonResultData(readyToLogin ? "1" : "0");
        }
        #endregion

        /// <summary>
        /// This sections stands as a model for the processing for all view computations.
        /// When taking an action on an alternate view, the association between the view
        /// and the action is arbitrary - one action may create or take responsibility for
        /// more than one view.
        /// </summary>
        #region StrongTyped Views
        /// <summary>
        /// invoked by checkBrowserCompatibilityApp.js, this records the client
        /// capabilities in session state and renders the browser compatibility
        /// partial view
        /// </summary>
        /// <returns> Partial view with the browser compatibility details </returns>
        [HttpPost]
        public ActionResult BrowserCompatibility(
            string ct,  // client time
            string co,  // client side clickonce flag
            string wrc, // client side webrc flag
            string uach // client side computation
            )
        {
            // Records the same client capabilities as InitializeSessionState, but renders the
            // compatibility details as a partial view instead of redirecting. Any exception
            // renders the error partial instead.
            try
            {
                PrxLog.WriteInfo(
                    "BrowserCompatibility got ct={0}, co={1}, wrc={2}, uach={3}",
                    ct, co, wrc, uach
                    );
                PrxLog.WriteInfo("BrowserCompatibility got UserAgent={0}", HttpContext.Request.Headers["User-Agent"]);
                PrxLog.WriteInfo(
                    "BrowserCompatibility got SEC-CH-UA: arch={0}, bitness={1}, platform={2}",
                    HttpContext.Request.Headers["sec-ch-ua-arch"],
                    HttpContext.Request.Headers["sec-ch-ua-bitness"],
                    HttpContext.Request.Headers["sec-ch-ua-platform"]
                    );

                // The order matches InitializeSessionState: time offset, flags and client hints
                // first, then InitBrowserInfo, which the compatibility model below is read from.
                SetUserOffset(ct);
                ClickOnceReadyDetected = co == "1";
                WebRCReady = wrc == "1";
                PrxContext.Current.HttpContext.Session["UAClientHints"] = string.IsNullOrEmpty(uach) ? "" : uach;
                InitBrowserInfo(co == "1");

                // The session offset is cast to a nullable TimeSpan, so a missing entry is passed
                // as null.
                Proxy.Entity.Common.BrowserCompatibility browserCompatibility = ((BrowserInfo)System.Web.HttpContext.Current.Session["BROWSERINFO"]).
                    BrowserCompatibility(
                        SiteManager.ProductName(),
                        SiteManager.BrandName(),
                        SiteManager.GetClientAddressForDisplay(HttpContext),
                        (TimeSpan?)PrxContext.Current.HttpContext.Session["LOCALTIMEOFFSET"]
                    );

                //  I moved this from the BuildBrowserCompatibilityModel so that there is nothing HTTP specific
                bool isLocalRequest = SiteManager.IsIPAddressLocal(XForwardedFor, RemoteAddress);
                // Both ClickOnce URLs are left empty unless the model reports ClickOnce as ready.
                browserCompatibility.ClearCacheUrl = !browserCompatibility.ClickOnceReady ? string.Empty : ClearClickOnceCacheUrl(isLocalRequest);
                browserCompatibility.RemotePrintingUrl = !browserCompatibility.ClickOnceReady ? string.Empty : RemotePrintingUrl(isLocalRequest);

                // Notes 5, 7 and 8 each need a configured store link. When a link is empty, that
                // note is hidden and the shared fieldset gets "nodisplay", even if other notes
                // remain.
                if (browserCompatibility.DisplayNote5)
                {
                    browserCompatibility.DisplayNote5Link = SiteManager.IOSMasterApplicationLink();
                    if (string.IsNullOrEmpty(browserCompatibility.DisplayNote5Link))
                    {
                        browserCompatibility.DisplayNote5 = false;
                        browserCompatibility.DisplayFieldset = "nodisplay";
                    }
                }

                if (browserCompatibility.DisplayNote7)
                {
                    browserCompatibility.DisplayNote7Link = SiteManager.IOSHostApplicationLink();
                    if (string.IsNullOrEmpty(browserCompatibility.DisplayNote7Link))
                    {
                        browserCompatibility.DisplayNote7 = false;
                        browserCompatibility.DisplayFieldset = "nodisplay";
                    }
                }

                if (browserCompatibility.DisplayNote8)
                {
                    browserCompatibility.DisplayNote8Link = SiteManager.AndroidHostApplicationLink();
                    if (string.IsNullOrEmpty(browserCompatibility.DisplayNote8Link))
                    {
                        browserCompatibility.DisplayNote8 = false;
                        browserCompatibility.DisplayFieldset = "nodisplay";
                    }
                }

                // Notes 3 and 4 take download URLs from the server without an emptiness check. For
                // note 4 only the ARM64 link is filled here.
                if (browserCompatibility.DisplayNote3)
                {
                    browserCompatibility.DisplayNote3Link = MacMasterDownloadUrl(isLocalRequest);
                }

                if (browserCompatibility.DisplayNote4)
                {
                    browserCompatibility.DisplayNote4LinkARM64 = MacHostDownloadUrl(isLocalRequest, PlatformArchitecture.platformARM64);
                }

                return PartialView("~/Views/Home/_About.cshtml", browserCompatibility);
            }
            catch (Exception exception)
            {
                // Logs a marker line first, then the exception itself.
                PrxLog.WriteWarning("BrowserCompatibility");
                PrxLog.WriteException(exception);

                ErrorData errorData = new ErrorData { ExceptionToReport = exception };
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", errorData);
            }
        }


        #endregion

        #region private functions

        /// <summary>
        /// Builds the HOD.application URL under the given wcapps folder. In Inline mode, JSON of
        /// 1400 characters or fewer is sent inline as URL-encoded base64 in "?hodsettings=". Longer
        /// or empty JSON, and every non-inline mode, falls back to "?hod=" with the HodSetting
        /// path. Example: 900 characters inline, 1500 by path. The limit counts characters, not
        /// encoded bytes.
        /// </summary>
        private String ClickOnceUrl(HODFileDeliveryMode jsonMode, bool isAddressLocal, string folderName)
        {
            const string hodApplicationFileName = "HOD.application";

            string queryString = string.Empty;
            string clickOnceUrl = WCAppsUrlPath(isAddressLocal) + folderName + "/" + hodApplicationFileName;
            string subscriptionName = SubscriptionNameButNotAdministration;

            if (jsonMode == HODFileDeliveryMode.Inline)
            {
                String compiledJson = CompileJson(subscriptionName, isAddressLocal);
                queryString = ((!String.IsNullOrEmpty(compiledJson)) && (compiledJson.Length <= 1400)) ?
                    "?hodsettings=" + HttpUtility.UrlEncode(Convert.ToBase64String(Encoding.UTF8.GetBytes(compiledJson))) :
                    "?hod=" + HttpUtility.UrlEncode(HodSettingFilePath(isAddressLocal, subscriptionName));
            }
            else
            {
                queryString = "?hod=" + HttpUtility.UrlEncode(HodSettingFilePath(isAddressLocal, subscriptionName));
            }

            string finalResult = clickOnceUrl + queryString;
            PrxLog.WriteInfo("ClickOnceUrl For HOD: {0}", finalResult);
            return finalResult;
        }

        /// <summary>
        /// This generates the string that would be emitted by the HODCONFIG.ASHX handler in IIS
        /// </summary>
        /// <param name="subscriptionName">The subscription name</param>
        /// <param name="isAddressLocal">True if the requester is on the same LAN as the Gateway machine, false if the request is coming from outside. This is used when forcing the client to use a single WebConsole address</param>
        /// <param name="extraTags">Ancillary tags to go into PRXAUXILARYTAGS</param>
        /// <returns></returns>
        private String CompileJson(String subscriptionName, Boolean isAddressLocal, System.Collections.Specialized.NameValueCollection extraTags=null)
        {
            string activeContent = String.Empty;

            try
            {
                HODFileDeliveryMode jsonMode = HODFileDeliveryMode.Dynamic;

                ProxyJsonUtils jsonUtilizer = new ProxyJsonUtils();

                ProxyConfigCollection hodConfigurations = null;
                ProxyConfigCollection gwspConfiguruations = null;
                // The data manager is disposed once both configuration sets have been read.
                using (ProxyDataMgr.PrxConfigDataManager ProxyConfigurationDataMgr = new ProxyDataMgr.PrxConfigDataManager())
                {
                    hodConfigurations = ProxyConfigurationDataMgr.GetHodConfiguration();

                    gwspConfiguruations = ProxyConfigurationDataMgr.GetAccessConfiguration();

                    if (Enum.TryParse<HODFileDeliveryMode>(hodConfigurations.Where(p => p.ConfigKey == "HodJsonDeliveryMode").First().ConfigValue, out jsonMode))
                    {
                        // int.TryParse assigns 0 to its out argument when parsing fails, so a
                        // non-numeric setting yields 0 rather than these initial values. The same
                        // holds for hostServicesSource.
                        int connectionMode = 1;
                        int connectionTimeout = 300;
                        int defaultLockMode = 0;
                        int.TryParse(hodConfigurations.Where(p => p.ConfigKey == "HodPermissionToConnect").First().ConfigValue, out connectionMode);
                        int.TryParse(hodConfigurations.Where(p => p.ConfigKey == "HodPermissionToConnectTimeout").First().ConfigValue, out connectionTimeout);
                        int.TryParse(hodConfigurations.Where(p => p.ConfigKey == "HodLockWorkstationOnDefault").First().ConfigValue, out defaultLockMode);

                        string rawExtensionTag = hodConfigurations.Where(p => p.ConfigKey == "HodExtensionTag").First().ConfigValue;
                        string actualTagName = ProxyUtils.ExtractTagName(rawExtensionTag);

                        // Add the one tag as it was provided in Admin
                        NameValueCollection finalTags = new NameValueCollection(StringComparer.InvariantCultureIgnoreCase) {
                            {actualTagName, ProxyUtils.ExtractTagValue(rawExtensionTag)}
                        };

                        // It is not an error if the caller trys to add the initial tag to the set of extra tags
                        if (extraTags != null)
                        {
                            if (extraTags[actualTagName] != null)
                            {
                                extraTags.Remove(actualTagName);
                            }
                            // Add appends every remaining name and value from the extra tags.
                            // Duplicate names were removed above, so no admin value gets joined
                            // with a caller value.
                            finalTags.Add(extraTags);
                        }

                        string stationName = hodConfigurations.Where(p => p.ConfigKey == "HodStationName").First().ConfigValue;

                        int hostServicesSource = 6600; // anything sufficiently large to listen on the LAN will do
                        int.TryParse(hodConfigurations.Where(p => p.ConfigKey == "HodHostServicesEnabled").First().ConfigValue, out hostServicesSource);

                        string defaultInternal = gwspConfiguruations.Where(p => p.ConfigKey == "GatewaySpecifierInternal").First().ConfigValue;
                        string protocolInternal = gwspConfiguruations.Where(p => p.ConfigKey == "GatewayProtocolInternal").First().ConfigValue;

                        string defaultExternal = gwspConfiguruations.Where(p => p.ConfigKey == "GatewaySpecifierExternal").First().ConfigValue;
                        string protocolExternal = gwspConfiguruations.Where(p => p.ConfigKey == "GatewayProtocolExternal").First().ConfigValue;

                        //  Session state information
                        String userProfileName = hodConfigurations.Where(p => p.ConfigKey == "HodUserModeProfile").First().ConfigValue;
                        String sessionProfile = hodConfigurations.Where(p => p.ConfigKey == "HodCustomProfile").First().ConfigValue;

                        // the configuration builder will take into account the gateway requesting
                        string additionalGateways = "";

                        // Find returns null when the key is absent, unlike First. That makes
                        // HodAdditionalGateways optional, defaulting to an empty string.
                        ProxyConfig finder = gwspConfiguruations.Find(delegate (ProxyConfig pcs)
                        {
                            return pcs.ConfigKey == "HodAdditionalGateways";
                        });
                        if (finder != null) { additionalGateways = finder.ConfigValue; }

                        // The subscription goes into the settings only in hosted mode. Otherwise
                        // an empty string is passed.
                        String epochString = (IsOperationModeHosted ? subscriptionName : String.Empty);
                        activeContent = jsonUtilizer.CreateJsonString(jsonMode, stationName, connectionMode, connectionTimeout, defaultLockMode, finalTags, defaultInternal, protocolInternal, defaultExternal, protocolExternal, additionalGateways, hostServicesSource, GatewayId, epochString, userProfileName, sessionProfile, isAddressLocal);
                    }
                }
            }
            catch (Exception e)
            {
                // Failures are logged and swallowed. Callers detect them only through the empty
                // return value.
                PrxLog.WriteWarning("RootController::CompileJson");
                PrxLog.WriteException(e);
            }

            return activeContent;

        }

        /// <summary>
        /// This is found in IIS but the sources here have a chance, not yet accepted, to move the Clear Cache
        /// logic to this module
        /// </summary>
        /// <param name="subscriptionName"></param>
        /// <returns></returns>
        private String HodSettingFilePath(bool isAddressLocal, string subscriptionName)
        {
            String settingFile = WCRootUrlPath(isAddressLocal) + "Root/HodSetting/" + (String.IsNullOrWhiteSpace(subscriptionName) ? String.Empty :  subscriptionName + "/");
            return settingFile;
        }

        private String MacHostUrl(HODFileDeliveryMode jsonMode, bool isAddressLocal)
        {
            string queryString = string.Empty;
            const string MAC_HOST_APPLICATION_FILENAME = "mac.hod.application";
            // .Result blocks until the version lookup for the pkg manifest completes. The value
            // becomes the ver parameter.
            string macHodLaunch = GetDmgVersion(isAddressLocal, "PROXYProHost.pkg.xml").Result;
            string contextMode = "ondemand";
            try
            {
                using (ProxyDataMgr.PrxConfigDataManager ProxyConfigurationDataMgr = new ProxyDataMgr.PrxConfigDataManager())
                {
                    // A configured value outside "ask", "persist" and "ondemand" becomes null,
                    // which leaves the context parameter out of the URL.
                    contextMode = ProxyConfigurationDataMgr.GetHodConfiguration().Where(p => p.ConfigKey == "HodContextMode").First().ConfigValue;
                    //  Only accept valid values
                    if (contextMode != "ask" && contextMode != "persist" && contextMode != "ondemand")
                    {
                        contextMode = null;
                    }
                }
            }
            catch (System.InvalidOperationException)
            {
                //  If we don't have a value, give back null - enables us to support existing versions properly
                //  Exception: InvalidOperationException "Sequence contains no elements"
            }

            // Builds a custom-scheme URL from MACHOSTPREFIX and the request's SERVER_NAME. The
            // inline or file query string is then appended.
            string macHodLocation = MACHOSTPREFIX + "://" + Request.ServerVariables["SERVER_NAME"] + "/" + MAC_HOST_APPLICATION_FILENAME;
            var subscriptionName = SubscriptionNameButNotAdministration;
            if (jsonMode == HODFileDeliveryMode.Inline)
            {
                string compiledJson = CompileJson(subscriptionName, isAddressLocal);
                // The same 1400-character inline rule as ClickOnceUrl, with the Mac-specific query
                // builders.
                queryString = ((!String.IsNullOrEmpty(compiledJson)) && (compiledJson.Length <= 1400)) ?
                    GenerateMacInlineQueryParameter(isAddressLocal, compiledJson, macHodLaunch, contextMode, MacMobileCase.Macintosh) :
                    GenerateMacFileQueryParameter(isAddressLocal, macHodLaunch, subscriptionName, contextMode, MacMobileCase.Macintosh);
            }
            else
            {
                queryString = GenerateMacFileQueryParameter(isAddressLocal, macHodLaunch, subscriptionName, contextMode, MacMobileCase.Macintosh);
            }

            string result = macHodLocation + queryString;
            PrxLog.WriteInfo("Launch Url For MAC HOD: {0}", result);
            return result;
        }

        /// <summary>
        /// Produces the same mobile.hod.application custom-scheme URL as the Android helper. An
        /// empty version and a null context mean only hod or hodsettings, wc and gwsid are emitted.
        /// </summary>
        private String iOSHostUrl(HODFileDeliveryMode jsonMode, bool isAddressLocal)
        {
            const string MOBILE_HOST_APPLICATION_FILENAME = "mobile.hod.application";
            string queryString = string.Empty;
            string macHodLocation = MACHOSTPREFIX + "://" + Request.ServerVariables["SERVER_NAME"] + "/" + MOBILE_HOST_APPLICATION_FILENAME;
            string subscriptionName = SubscriptionNameButNotAdministration;
            if (jsonMode == HODFileDeliveryMode.Inline)
            {
                string compiledJson = CompileJson(subscriptionName, isAddressLocal);
                queryString = ((!String.IsNullOrEmpty(compiledJson)) && (compiledJson.Length <= 1400)) ?
                    GenerateMacInlineQueryParameter(isAddressLocal, compiledJson, string.Empty, null, MacMobileCase.iOS) :
                    GenerateMacFileQueryParameter(isAddressLocal, string.Empty, subscriptionName, null, MacMobileCase.iOS);
            }
            else
            {
                queryString = GenerateMacFileQueryParameter(isAddressLocal, string.Empty, subscriptionName, null, MacMobileCase.iOS);
            }

            string result = macHodLocation + queryString;
            PrxLog.WriteInfo("Launch Url For iOS HOD: {0}", result);
            return result;
        }

        /// <summary>
        /// Identical to the iOS builder except for the platform value and the log text.
        /// </summary>
        private String andHostUrl(HODFileDeliveryMode jsonMode, bool isAddressLocal)
        {
            const string MOBILE_HOST_APPLICATION_FILENAME = "mobile.hod.application";
            string queryString = string.Empty;
            string macHodLocation = MACHOSTPREFIX + "://" + Request.ServerVariables["SERVER_NAME"] + "/" + MOBILE_HOST_APPLICATION_FILENAME;
            string subscriptionName = SubscriptionNameButNotAdministration;
            if (jsonMode == HODFileDeliveryMode.Inline)
            {
                string compiledJson = CompileJson(subscriptionName, isAddressLocal);
                queryString = ((!String.IsNullOrEmpty(compiledJson)) && (compiledJson.Length <= 1400)) ?
                    GenerateMacInlineQueryParameter(isAddressLocal, compiledJson, string.Empty, null, MacMobileCase.Android) :
                    GenerateMacFileQueryParameter(isAddressLocal, string.Empty, subscriptionName, null, MacMobileCase.Android);
            }
            else
            {
                queryString = GenerateMacFileQueryParameter(isAddressLocal, string.Empty, subscriptionName, null, MacMobileCase.Android);
            }

            string result = macHodLocation + queryString;
            PrxLog.WriteInfo("Launch Url For Android HOD: {0}", result);
            return result;
        }


        #region HostOnDemand Logic
        /// <summary>
        /// Renders hod.cshtml with platform-specific description, download and launch values. If
        /// session state has not been initialized, it returns the result from
        /// ShouldWeForceInitializeSessionState, given "/root/hod" as the return path.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Head)]
        public ActionResult Hod(string subscriptionName)
        {
            ActionResult earlyResult = ShouldWeForceInitializeSessionState("/root/hod");
            if (earlyResult != null)
            {
                PrxLog.WriteInfo("HomeController::Root - user session state is not initialized");
                return earlyResult;
            }

            // Check to see if HOD is enabled.
            bool isHODEnabled = SiteManager.IsHODEnabled();
            PrxLog.WriteInfo(string.Format("Hod - HOD Enabled: {0}", isHODEnabled));

            // Same subscription adoption as HodExe. The check runs before the license test, so an
            // invalid subscription is reported first.
            if (IsOperationModeHosted && !string.IsNullOrEmpty(subscriptionName))
            {
                if (SiteManager.ValidateSubscriptionName(subscriptionName))
                {
                    SubscriptionName = subscriptionName;
                    // Continue the processing below
                }
                else
                {
                    // Display error
                    ViewBag.DisableButton = "k-state-disabled";
                    ViewBag.ErrorDisplay = "";
                    ViewBag.ErrorMessage = string.Format("Subscription '{0}' is not valid.", subscriptionName);
                    ViewBag.Title = "Host on Demand";
                    return View("~/Views/Home/hod.cshtml");
                }
            }

            //  Admin doesn't have subscription
            if (IsOperationModeHosted)
            {
                if (string.IsNullOrEmpty(SubscriptionName) || string.Compare(SubscriptionName, "Administration", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    ViewBag.DisableButton = "k-state-disabled";
                    ViewBag.ErrorDisplay = "";
                    ViewBag.ErrorMessage = @"Subscription name must be specified to launch Host on Demand.";
                    ViewBag.Title = "Host on Demand";
                    return View("~/Views/Home/hod.cshtml");
                }
            }

            // Determine if the HOD is enabled for this license
            if (isHODEnabled)
            {
                //  Either Div or Display Block
                ViewBag.DisableButton = "";
                // Hides the error block. The OS branches below can turn it back on.
                ViewBag.ErrorDisplay = "nodisplay";

                // This needs to be set true by other Views to avoid rendering the small footer that makes sense for the RIA
                ViewBag.DisplayCustomStyle = DisplayCustomStyle;

                // we are unsure of xForwardFor - evidence from one customer showing that the IIS in front (in certain circumstances) causes it to
                // get left off the incoming head
                bool isAddressLocal = SiteManager.IsIPAddressLocal(XForwardedFor, RemoteAddress);
                HODFileDeliveryMode deliveryMode = SiteManager.HodFileDeliveryMode();

                PrxLog.WriteInfo(string.Format("Hod - isAddressLocal: {0}", isAddressLocal));

                // The stored browser object decides the branch through its lowercase OS token.
                BrowserInfo browserInfo = (BrowserInfo)System.Web.HttpContext.Current.Session["BROWSERINFO"];
                if (browserInfo.BrowserOSType.Equals("ios"))
                {
                    ViewBag.AppDescription = "Host for iOS";
                    ViewBag.DownloadUrl = iOSDownloadUrl();
                    ViewBag.LaunchUrl = iOSHostUrl(deliveryMode, isAddressLocal);
                    ViewBag.PostDownloadInstructions = "Once the app is installed, revisit the Web Console and click SHARE again";
                }
                else if (browserInfo.BrowserOSType.Equals("and")||browserInfo.BrowserOSType.Equals("chromeos"))
                {
                    ViewBag.AppDescription = "Host for Android";
                    ViewBag.DownloadUrl = andDownloadUrl();
                    ViewBag.LaunchUrl = andHostUrl(deliveryMode, isAddressLocal);
                    ViewBag.PostDownloadInstructions = "Once the app is installed, revisit the Web Console and click SHARE again";
                }
                else if (browserInfo.BrowserOSType.Equals("mac"))
                {
                    ViewBag.AppDescription = "Host for Macintosh";
                    // The Mac download link is the x64 pkg. The launch URL uses the custom scheme
                    // built by MacHostUrl.
                    ViewBag.DownloadUrl = MacHostDownloadUrl(isAddressLocal, PlatformArchitecture.platformX64);
                    ViewBag.LaunchUrl = MacHostUrl(deliveryMode, isAddressLocal);
                    ViewBag.PostDownloadInstructions = "Once it downloads, open the PKG in the Downloads folder and follow the install instructions.";
                    // Safari and Firefox launch through an iframe. Safari also gets the iOS app
                    // link as an alternate download.
                    if (browserInfo.BrowserType.Equals("safari"))
                    {
                        ViewBag.AlternateDownloadUrl = iOSDownloadUrl();
                        ViewBag.LaunchViaIFrame = "true";
                    }
                    else if (browserInfo.BrowserType.Equals("firefox"))
                    {
                        ViewBag.LaunchViaIFrame = "true";
                    }
                }
                else if (browserInfo.BrowserOSType.Equals("win"))
                {
                    ViewBag.DetectClickOnce = "TRUE";
                    ViewBag.AppDescription = "Host for Windows";
                    // Download and launch are the same HodExe URL. No subscription route value is
                    // added, so HodExe uses the subscription adopted above.
                    ViewBag.DownloadUrl = Url.Action("HodExe", "Root");
                    ViewBag.LaunchUrl = ViewBag.DownloadUrl;
                    ViewBag.PostDownloadInstructions = "Click on the downloaded file to launch the Host on Demand.";
                }
                else
                {
                    // Any OS token not matched above disables the button with an error.
                    ViewBag.DisableButton = "k-state-disabled";
                    ViewBag.ErrorDisplay = "";
                    ViewBag.ErrorMessage = @"This browser and/or operating system does not support the Host on Demand.";
                }
            }
            else
            {
                // Display error
                ViewBag.DisableButton = "k-state-disabled";
                ViewBag.ErrorDisplay = "";
                ViewBag.ErrorMessage = @"This installation is not licensed to support the Host on Demand.";
            }

            // Set on every path that reaches the view, including the unlicensed one.
            ViewBag.ShowHostIOSApplicationBanner = "TRUE";

            ViewBag.Title = "Host on Demand";


            return View("~/Views/Home/hod.cshtml");
        }

        /// <summary>
        /// Returns the configured iOS app store link unchanged, possibly empty, and logs it.
        /// </summary>
        private String iOSDownloadUrl()
        {
            string returnValue = SiteManager.IOSHostApplicationLink();

            PrxLog.WriteInfo("Link Url For iOS HOD app: {0}", returnValue);
            return returnValue;
        }

        /// <summary>
        /// Returns the configured Android app link unchanged and logs it.
        /// </summary>
        private String andDownloadUrl()
        {
            string returnValue = SiteManager.AndroidHostApplicationLink();

            PrxLog.WriteInfo("Link Url For Android HOD app: {0}", returnValue);
            return returnValue;
        }

        /// <summary>
        /// Builds the launch query that points at the HodSetting URL. Example: a local Mac request
        /// with version "1.2", subscription "acme" and context "ask" gives
        /// "?hod=…&amp;wc=…&amp;gwsid=…&amp;ver=1.2&amp;wcapps=…&amp;wcapps_arm64=…&amp;context=ask".
        /// Both wcapps parameters carry the same pkg URL.
        /// </summary>
        private string GenerateMacFileQueryParameter(bool isAddressLocal, string version, string subscriptionName, string contextMode, MacMobileCase type)
        {
            // Builds its own "/Root/HodSetting/" path rather than calling HodSettingFilePath. Its
            // empty test is IsNullOrEmpty, not IsNullOrWhiteSpace.
            string queryString = String.Format("?hod={0}&wc={1}&gwsid={2}",
                HttpUtility.UrlEncode(WCRootUrlPath(isAddressLocal) + "/Root/HodSetting/" + (String.IsNullOrEmpty(subscriptionName) ? String.Empty : subscriptionName + "/")),
                HttpUtility.UrlEncode(isAddressLocal ? WebConsoleRootInternal : WebConsoleRootExternal),
                GatewayId);
            // The version and pkg parameters are added only for Macintosh with a non-empty
            // version. The version is inserted without URL encoding.
            if (type == MacMobileCase.Macintosh && !String.IsNullOrEmpty(version))
            {
                queryString += string.Format("&ver={0}&wcapps={1}&wcapps_arm64={2}",
                    version,
                    HttpUtility.UrlEncode(WCAppsUrlPath(isAddressLocal) + "PROXYProHost.pkg"),
                    HttpUtility.UrlEncode(WCAppsUrlPath(isAddressLocal) + "PROXYProHost.pkg"));
            }
            // iOS and Android callers always pass null, so only Mac URLs can carry the context.
            if (contextMode != null)
            {
                return queryString + string.Format("&context={0}", contextMode);
            }

            return queryString;
        }

        /// <summary>
        /// Like the file variant, but carries the settings themselves as URL-encoded base64 of the
        /// UTF-8 JSON in "hodsettings".
        /// </summary>
        private string GenerateMacInlineQueryParameter(bool isAddressLocal, string macJson, string version, string contextMode, MacMobileCase type)
        {
            string queryString = String.Format("?hodsettings={0}&wc={1}&gwsid={2}",
                HttpUtility.UrlEncode(Convert.ToBase64String(Encoding.UTF8.GetBytes(macJson))),
                HttpUtility.UrlEncode(isAddressLocal ? WebConsoleRootInternal : WebConsoleRootExternal),
                GatewayId);
            if (type == MacMobileCase.Macintosh && !String.IsNullOrEmpty(version))
            {
                queryString += string.Format("&ver={0}&wcapps={1}&wcapps_arm64={2}",
                       version,
                       HttpUtility.UrlEncode(WCAppsUrlPath(isAddressLocal) + "PROXYProHost.pkg"),
                       HttpUtility.UrlEncode(WCAppsUrlPath(isAddressLocal) + "PROXYProHost.pkg"));
            }
            if (contextMode != null)
            {
                return queryString + string.Format("&context={0}", contextMode);
            }

            return queryString;
        }

        /// <summary>
        /// Selects which optional parameters the query builders may append. Only Macintosh allows
        /// the version and pkg parameters.
        /// </summary>
        private enum MacMobileCase { Macintosh, iOS, Android };

        #endregion

        /// <summary>
        /// Holds no state of its own. Per-request values come from the base class and session
        /// state.
        /// </summary>
        public RootController()
        {
        }

        #endregion
    }
}
