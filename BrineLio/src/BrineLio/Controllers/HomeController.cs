/*
 * Serves the Web Console's landing page, the pages that launch the Master application for a live
 * host or a recorded session, and the data behind the at-a-glance dashboard. Root decides what the
 * anonymous landing page shows by checking global startup, the configuration database, the hosted
 * subscription name, the authentication manager and the browser, and it passes its outcome to the
 * view as ViewBag string flags. ModRouter, Mod, Rec and ComputeModDownloadUrl look up a host or
 * recording for the current user, build a launch URL and choose download links by the browser's
 * operating system. The dashboard works in pairs: a Load action returns a partial view with totals
 * of 0, and its matching Select action returns the grid rows as a Kendo DataSourceResult. Failures
 * set the inherited LogOffRedirectError and then redirect to LogOffUrl or answer with the text
 * "logoff"; Quick Connect refusals instead leave a message in session under QuickConnectErrMsg.
 */
using Kendo.Mvc.Extensions;
using Kendo.Mvc.UI;
using Proxy.Common.Enums;
using Proxy.Common.Utils;
using Proxy.Data;
using Proxy.Entity.Common;
using Proxy.Entity.Web;
using Proxy.PrxException;
using BrineLio.Core;
using static BrineLio.Core.LogManager;
using BrineLio.Helpers;
using BrineLio.Models;
using BrineLio.Models.Home;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace BrineLio.Controllers
{
    /// <summary>Creates a controller for Home Controller.</summary>
    public class HomeController : RefactorController
    {
        /// <summary>
        /// Process Web Console and Gateway initialization or subscription name assignment.
        /// </summary>
        /// <param name="subscriptionName">hosted web console subscription name sent from the client script.</param>
        /// <returns>ActionResult of appropriate view</returns>
        [AllowAnonymous]
        [AcceptVerbs (HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult Root (string subscriptionName)
        {
            PrxLog.WriteInfo ("HomeController::Root Enter");
            // These locals hide the inherited LogOffRedirectError, so within Root they only feed
            // ViewBag and never reach a logoff redirect. Later checks overwrite earlier ones, so
            // the last failing check decides the message. For example, on a hosted console with no
            // subscription name and the authentication manager down, the user sees only the
            // authentication manager message.
            var LogOffRedirectError = string.Empty;
            var LogOffTime = string.Empty;

            ViewBag.Title = SiteManager.ProductName ();

            // If startup has not completed, the page renders with every feature flag off and stops
            // here. None of the session, database or subscription code runs. The startup
            // exception's message is shown when one was recorded; otherwise a generic message is
            // shown.
            if (!GlobalState.Initialized) {
                PrxLog.WriteInfo ("HomeController::Root - GlobalState is not initialized");

                // Don't display the custom style sheet...
                ViewBag.DisplayCustomStyle = false;

                // HOD is not available...
                ViewBag.IsHODEnabled = "0";

                // SQL is not available...
                ViewBag.SqlDbAccess = "N";

                // No existing login access...
                ViewBag.LoginAllowed = "N";

                // Indicate an appropriate error...
                if (null != GlobalState.StartupException)
                    ViewBag.ErrorMessage = "Fatal startup error.  Web Console is not currently functional and needs to be reset.  Reason: " + GlobalState.StartupException.Message + ".  Please fix the underlying issue, or wait for the issue to resolve itself, and try refreshing this page.";

                else
                    ViewBag.ErrorMessage = "Application initialization was not successful. If this problem persists, please contact your system administrator.  Please fix the underlying issue and try refreshing this page.";

                // Display welcome view page...
                return View ("~/Views/Home/Index.cshtml");
            }

            // A non-null result from this helper is returned unchanged and ends the request before
            // any session key is read. The rest of Root reads Session and BROWSERINFO only after a
            // null result.
            ActionResult result = ShouldWeForceInitializeSessionState ("/");
            if (null != result) {
                PrxLog.WriteInfo ("HomeController::Root - user session state is not initialized");

                // Return result...
                return result;
            }

            PrxLog.WriteInfo ("HomeController::Root - GlobalState is initialized.");

            // See if we're being redirected in from the logout branch...
            if (Request.Url.AbsoluteUri.StartsWith (WebConsoleRootInternal) || Request.Url.AbsoluteUri.StartsWith (WebConsoleRootExternal)) {
                // This block runs only for a request whose absolute URI begins with the internal
                // or external console root. It picks up the values a logoff left in session.
                // LOGOFFREDIRECTERROR is removed at the end of the block so it shows once.
                // LOGOFFTIME stays in session.
                if (null != PrxContext.Current.HttpContext.Session["LOGOFFREDIRECTERROR"]) {
                    LogOffRedirectError = (string)PrxContext.Current.HttpContext.Session["LOGOFFREDIRECTERROR"];
                }

                if (null != PrxContext.Current.HttpContext.Session["LOGOFFTIME"]) {
                    LogOffTime = (string)PrxContext.Current.HttpContext.Session["LOGOFFTIME"];
                }

                // On a hosted console, a subscription name stored in session becomes a permanent
                // redirect when the request carries none. "Administration", in any case, goes to
                // the Administration route, and any other value goes to the Service route with
                // that name. A redirect returns before either session key is removed.
                // SUBSCRIPTIONNAME is cleared only on a pass that falls through, such as one that
                // carries its own subscription name, or one whose stored value is empty.
                if (IsOperationModeHosted && null != PrxContext.Current.HttpContext.Session["SUBSCRIPTIONNAME"]) {
                    if (string.IsNullOrEmpty (subscriptionName)) {
                        var subscriptionNameLegacy = (string)PrxContext.Current.HttpContext.Session["SUBSCRIPTIONNAME"];
                        if (!string.IsNullOrEmpty (subscriptionNameLegacy)) {
                            // SubscriptionName is used for URI routing; therefore, use that instead
                            if (subscriptionNameLegacy.Equals ("Administration", StringComparison.CurrentCultureIgnoreCase)) {
                                return RedirectToRoutePermanent ("Administration");
                            } else {
                                return RedirectToRoutePermanent ("Service", new {
                                    subscriptionName = subscriptionNameLegacy
                                });
                            }
                        }
                    }

                    // We can clear the session variable now...
                    PrxContext.Current.HttpContext.Session.Remove ("SUBSCRIPTIONNAME");
                }

                // We can clear the session variable now...
                PrxContext.Current.HttpContext.Session.Remove ("LOGOFFREDIRECTERROR");
            }

            // OperationMode goes to the view for every initialized request, whatever the database
            // and subscription outcomes below.
            ViewBag.OperationMode = OperationMode;

            // Prepare Subscription display properties...
            ViewBag.SubscriptionValid = "N";
            // Both subscription flags start as "N". SubscriptionValid becomes "Y" only on the
            // fully validated hosted path, and SubscriptionLogo only when a logo value is also
            // found. A non-hosted console or any failed check leaves both at "N".
            ViewBag.SubscriptionLogo = "N";

            // Get current gateway version and insure the config database is updated...
            bool dbAvailable = SiteManager.CheckAndUpdateConfig (base.HttpContext);
            PrxLog.WriteInfo ("HomeController::Index::CheckAndUpdateConfig returned " + dbAvailable.ToString ());

            ViewBag.SqlDbAccess = (dbAvailable) ? "Y" : "N";

            // The database result gates the rest of the page. When it is false, the subscription
            // checks, the authentication manager probe, custom styling and HOD are all skipped.
            if (!dbAvailable) {
                // No other check runs on this path, so this message is the one shown unless the
                // restricted-address check near the end replaces it.
                LogOffRedirectError = "Unable to access the Web Console Database, please contact your administrator.";

                // Don't display the custom style sheet...
                ViewBag.DisplayCustomStyle = false;

                // HOD should not be available...
                ViewBag.IsHODEnabled = "0";
            } else {
                // Hosted checks run in order and stop at the first failure: an empty name, then
                // the format check, then registration and activity. The registration check is
                // skipped for "Administration" in any case. Only a name that passes all three is
                // stored in SubscriptionName and marked valid. A non-hosted console does not use
                // the subscriptionName argument.
                if (IsOperationModeHosted) {
                    if (string.IsNullOrEmpty (subscriptionName)) {
                        LogOffRedirectError = "No subscription name was provided.";
                    } else if (!ProxyUtils.ValidateHostedSubscriptionName (subscriptionName)) {
                        // The same format check and message are used by NavigateToSubscription
                        // before it builds a "/Service/" URL.
                        LogOffRedirectError = hostedSubscriptionNameValidationError;
                    } else if (!subscriptionName.Equals ("Administration", StringComparison.CurrentCultureIgnoreCase) && !SiteManager.ValidateSubscriptionName (subscriptionName)) {
                        LogOffRedirectError = "Subscription name provided is not registered or inactive at this time.";
                    } else {
                        ViewBag.SubscriptionValid = "Y";
                        // SubscriptionName first receives the validated name. When the logo lookup
                        // returns a non-blank logoType, that text replaces it, and the replacement
                        // is what ViewBag.SubscriptionName shows. For "Administration" the name is
                        // kept as given.
                        SubscriptionName = subscriptionName;

                        // Don't waste time here for the administration console
                        if (!subscriptionName.Equals ("Administration", StringComparison.CurrentCultureIgnoreCase)) {
                            string logoType = "";
                            string sub1 = SiteManager.GetSubscriptionLogo (subscriptionName, out logoType);
                            if (!string.IsNullOrWhiteSpace (logoType))
                                SubscriptionName = logoType;

                            // A null logo leaves SubscriptionLogo at "N". Any other value is
                            // passed to the view as SubscriptionLogoData. The exact value
                            // "NOIMAGE" also selects a font size so the view can render the name
                            // as text.
                            if (null != sub1) {
                                ViewBag.SubscriptionLogo = "Y";
                                ViewBag.SubscriptionLogoData = sub1;

                                // The subscription logo...
                                if (sub1.Equals ("NOIMAGE")) // Render using plain text...
                                {
                                    // The font size shrinks as the requested name grows, measured
                                    // on the argument rather than on any logoType replacement. A
                                    // 7-character name gives 3.6em, 11 gives 3.2em, and 12 gives
                                    // 2.8em because it fails the under-12 test. A 20-character
                                    // name gives 2.0em, and 24 or more gives 1.5em.
                                    if (subscriptionName.Length < 8)
                                        ViewBag.SFontSize = "3.6em";
                                    else if (subscriptionName.Length < 12)
                                        ViewBag.SFontSize = "3.2em";
                                    else if (subscriptionName.Length < 16)
                                        ViewBag.SFontSize = "2.8em";
                                    else if (subscriptionName.Length < 24)
                                        ViewBag.SFontSize = "2.0em";
                                    else
                                        ViewBag.SFontSize = "1.5em";
                                }
                            }
                        }

                        ViewBag.SubscriptionName = SubscriptionName;

                    }
                }

                // The PIM...
                bool PIMAvailable = SiteManager.PIMAvailability ().Result;
                ViewBag.PIMAccess = (PIMAvailable) ? "Y" : "N";
                PrxLog.WriteInfo ("HomeController::Index - PIM Available: {0} ", PIMAvailable);

                // The availability probe above waits synchronously for its task through .Result.
                // It runs whether or not the subscription checks passed. An unavailable manager
                // overwrites any subscription message already chosen.
                if (!PIMAvailable) {
                    LogOffRedirectError = "Unable to access " + BrandInfoManaged.Resource1.ProductName + " Authentication Manager at URL " + GlobalState.StartupConfiguration.IdentityManagerRoot + ".  Please Refresh this page in a few minutes, and if this persists, contact your administrator.";
                }

                // Display the custom style sheet...
                ViewBag.DisplayCustomStyle = DisplayCustomStyle;

                // The session must hold a BrowserInfo under BROWSERINFO here. Its OS type and Mac
                // version decide whether HOD is offered on top of the site's HOD setting.
                BrowserInfo BrowserInfo = (BrowserInfo)System.Web.HttpContext.Current.Session["BROWSERINFO"];
                // Do not enable HOD on a Mac if the OSX version is prior to 10.13
                if (BrowserInfo.BrowserOSType.Equals ("mac")) {
                    // On a Mac, HOD needs OS X 10.13 or later. Major 10 with minor 12 gives false,
                    // 10.13 gives true, and any major above 10, such as 11.0, gives true whatever
                    // the minor version. Other platforms depend only on the site setting.
                    var MacOSXVersionAllowed = ((BrowserInfo.MacMajorVersion > 10) || ((BrowserInfo.MacMajorVersion == 10) &&
                        ((BrowserInfo.MacMinorVersion >= 13))));

                    ViewBag.IsHODEnabled = (SiteManager.IsHODEnabled () && MacOSXVersionAllowed) ? "1" : "0";
                } else {
                    ViewBag.IsHODEnabled = (SiteManager.IsHODEnabled ()) ? "1" : "0";
                }
            }

            // The collected message reaches the view only when some check set one. ErrorDisplay
            // then becomes empty, the same value the launch actions use in place of "nodisplay"
            // when a message must show.
            if (!string.IsNullOrEmpty (LogOffRedirectError)) {
                ViewBag.ErrorDisplay = string.Empty;
                ViewBag.ErrorMessage = LogOffRedirectError;
            }

            // The logoff time, when the logout branch found one, is shown with a fixed prefix.
            if (!string.IsNullOrEmpty (LogOffTime)) {
                ViewBag.LogoutTime = "Logout on: " + LogOffTime;
            }

            // Dont allow login because this is a restricted address...
            bool DisallowLogin = !ExternalLoginAllowed && !SiteManager.IsIPAddressLocal (XForwardedFor, RemoteAddress);

            // LOGIN Allowed? Then... MOD and QuickConnect...
            string LoginAllowed = (IsMODLicensed) ? ((ShowQuickConnect) ? "All" : "Find") : "Find";

            // If Login is dissallowed here...
            ViewBag.LoginAllowed = (DisallowLogin) ? "N" : LoginAllowed;

            // Login is refused only when external login is disabled and SiteManager judges the
            // client non-local from XForwardedFor and RemoteAddress. LoginAllowed is "All" only
            // when MOD is licensed and Quick Connect is shown; any other combination gives "Find",
            // and a refused login gives "N". The refusal message replaces any chosen above,
            // including the database or authentication manager message.
            if (DisallowLogin) {
                ViewBag.ErrorMessage = "The 'LOGIN' feature is disallowed for this client because it is at a restricted address.";
            }

            return View ("~/Views/Home/Index.cshtml");
        }

        /* One page MOD Routing via QuickConnect */
        [AcceptVerbs (HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult ModRouter (string pin)
        {
            // Quick Connect by PIN checks, in order, the gateway context, initialization, the
            // Quick Connect setting, the user's category and the PIN's form. Only a search
            // returning exactly one host leads to a redirect to the RC route with that host's key.
            // A missing gateway context renders the logon view instead of redirecting.
            if (!CheckGatewayContext ()) {
                return View ("~/Views/Account/LogOn.aspx");
            }

            if (CheckInitialization (true)) {
                // With Quick Connect off, the message is left under QuickConnectErrMsg and the
                // user goes to the wc route. Every refusal below does the same, except a malformed
                // PIN and a failed initialization, which log the user off.
                if (!ShowQuickConnect) {
                    HttpContext.Session["QuickConnectErrMsg"] = "Quick Connect is disabled by the administrator.";
                    return RedirectToRoute ("wc");
                }

                // These four categories may not connect to hosts. The message differs only by
                // whether the console runs hosted.
                if (ProxyUserCategory == UserCategoryEnum.Unknown // Unknown 'None Selected' should be QuickConnect disabled to prevent user triggering endpoint poll and being disconnected 
                    || ProxyUserCategory == UserCategoryEnum.ReportingConsoleUser
                    || ProxyUserCategory == UserCategoryEnum.Subscription // Subscription
                    || ProxyUserCategory == UserCategoryEnum.SubscriptionGroup // SubscriptionGroup
                )
                {

                    if (IsOperationModeHosted)
                        HttpContext.Session["QuickConnectErrMsg"] = "You do not have permission to connect to Hosts when the Server is in Multi-Tenant mode.  Dismiss this message to see the Hosts tab and view the list of managed Hosts.";
                    else
                        HttpContext.Session["QuickConnectErrMsg"] = "You do not have permission to connect to Hosts.  Dismiss this message to see the Hosts tab and view the list of managed Hosts.";
                    return RedirectToRoute ("wc");
                }

                // The PIN is decoded before the pattern check so the check sees the same value the
                // search uses. The pattern needs at least one character and only ASCII letters and
                // digits. "AB12" passes, while "AB-12" and an empty string fail and log the user
                // off with the reason in LogOffRedirectError.
                pin = ProxyUtils.DecodeInput (pin);

                if (!Regex.IsMatch (pin, "^[A-Za-z0-9]+$")) {
                    PrxLog.WriteWarning ("HostsController::ModRouter - kicking user out because of invalid PIN parameter");
                    LogOffRedirectError = "Invalid PIN value provided.  PIN must be alphanumeric only.";
                    return Redirect(LogOffUrl);
                }

                ProxyHostCollection ueCol = SessionUserHostRepository.SearchHostByPin (pin,
                    ProxyUserCategory, GatewayUserTimeOffset, UserDateTimeFormat,
                    ProxyTokenId, true, IsOperationModeHosted);

                // Zero matches and several matches both return to the wc route with a message, and
                // the several-match case also keeps the PIN in session under QuickConnectPIN. Only
                // a count of exactly one gets past this, so ueCol[0] is that single host.
                if (ueCol == null || ueCol.Count == 0) {
                    HttpContext.Session["QuickConnectErrMsg"] = string.Format ("Could not find a Host with the given PIN ({0}).  The PIN may be wrong, the Host may have exited, or you may not have permissions to see the Host.  Dismiss this message to see the Hosts tab and view the Hosts that are accessible.", pin);
                    return RedirectToRoute ("wc");

                } else if (ueCol.Count > 1) {
                    HttpContext.Session["QuickConnectErrMsg"] = "More than one Host meets the given search criteria.  Dismiss this message to see the Hosts tab and view the Hosts that matched, and you can choose among them.";
                    HttpContext.Session["QuickConnectPIN"] = pin;
                    return RedirectToRoute ("wc");
                }

                ProxyHost ueRow = ueCol[0];

                return RedirectToRoute (
                    "RC",
                    new {
                        hostkey = ueRow.HostKey
                    });

            } else {
                // A failed initialization check logs the user off, with the reason from
                // CheckInitializationFailedError.
                PrxLog.WriteWarning ("HostsController::ModRouter");
                LogOffRedirectError = CheckInitializationFailedError ();
                return Redirect(LogOffUrl);
            }

        }

        [HttpPost]
        public async Task<ActionResult> ComputeModDownloadUrl (bool clickonce34setting, string mode, string hostkey, string viewonly = "0")
        {
            // Returns JSON holding ErrorDisplay, ErrorMessage and LaunchUrl. ErrorDisplay starts
            // as "nodisplay" and becomes empty whenever a message is to be shown. A failed lookup
            // or an unknown mode returns at once with an empty LaunchUrl. The ClickOnce warning
            // still lets a URL be built.
            String ErrorDisplay = "nodisplay", ErrorMessage = "";

            // viewonly is checked before any lookup. A value this helper rejects gets a 403
            // response.
            if (!StringIsTrueFalseOneOrZero (viewonly)) {
                return new HttpStatusCodeResult (HttpStatusCode.Forbidden, "Forbidden: improper query string");
            }

            // Depending on mode, at most one of these is filled.
            ProxyHost entity = null;
            UserSession record = null;

            // mode is compared after lowering it. "Live" and "LIVE" select the host path and "Rec"
            // the recording path; any other text returns the invalid-argument JSON.
            if (mode.ToLower () == "live") {
                // A null or empty hostkey skips the lookup and leaves entity null, which leads to
                // the not-found JSON just below.
                if (hostkey?.Length > 0) {
                    hostkey = ProxyUtils.DecodeInput (hostkey);
                    entity = SessionUserHostRepository.GetHostByHostKey (hostkey, ProxyUserCategory, GatewayUserTimeOffset, UserDateTimeFormat, ProxyTokenId, IsOperationModeHosted);
                }

                if (entity == null) {
                    ErrorDisplay = "";
                    ErrorMessage = "Could not find host with given ID. The Host may have exited or gone offline.";

                    return new JsonResult {
                        Data = new {
                            ErrorDisplay,
                                ErrorMessage,
                                LaunchUrl = ""
                        }
                    };
                }
            } else if (mode.ToLower () == "rec") {
                if (hostkey?.Length > 0) {
                    hostkey = ProxyUtils.DecodeInput (hostkey);

                    // For recordings the decoded key goes through Guid.Parse, so it must be in a
                    // GUID format that method accepts.
                    record = SessionUserSessionRepository.GetUserSessionById (System.Guid.Parse (hostkey), GatewayUserTimeOffset, UserDateTimeFormat);
                }

                if (record == null) {
                    ErrorDisplay = "";
                    ErrorMessage = "Could not find recording with given ID. The recording may not exist, or you do not have access.";

                    return new JsonResult {
                        Data = new {
                            ErrorDisplay,
                                ErrorMessage,
                                LaunchUrl = ""
                        }
                    };
                }
            } else {
                ErrorDisplay = "";
                ErrorMessage = "Internal error: invalid argument.  Connection mode must be 'live' or 'rec'.";

                return new JsonResult {
                    Data = new {
                        ErrorDisplay,
                            ErrorMessage,
                            LaunchUrl = ""
                    }
                };
            }


            // Past the mode checks, exactly one of entity and record is non-null, and that one
            // picks the URL builder below. The cookie counts only when its value is exactly
            // "true". In that case ClickOnce is treated as not detected and no warning is set.
            // Otherwise ClickOnce counts as detected when the browser reports the extension or the
            // client sends clickonce34setting. Only when neither holds is the install warning
            // added.
            HttpCookie isDefaultMasterCookie = System.Web.HttpContext.Current.Request.Cookies.Get ("ElneNoMasterIsDefault");
            bool DefaultApplication = isDefaultMasterCookie != null && isDefaultMasterCookie.Value == "true";
            BrowserInfo BrowserInfo = (BrowserInfo)PrxContext.Current.HttpContext.Session["BROWSERINFO"];

            // The single | evaluates both operands but yields the same value as || would.
            bool DetectedClickOnce = !DefaultApplication && (BrowserInfo.BrowserHasClickOnceExtension | clickonce34setting);
            if (!DefaultApplication && !DetectedClickOnce) {
                ErrorDisplay = "";
                ErrorMessage = "If Master doesn't launch, enable ClickOnce deployment in your browser, or install the Master application";
            }

            string LaunchUrl = null;
            if (entity != null) {
                // The station name is decoded before it goes into the launch URL. The detected
                // ClickOnce flag is passed on here, whereas Mod and Rec always pass false.
                LaunchUrl = await BuildConnectionWindowUrl (entity.HostKey, ProxyUtils.DecodeString (entity.StationName), entity.HostCaps, entity.Transience, viewonly, DetectedClickOnce);
            } else {
                LaunchUrl = await BuildPlayRecordingUrl (record.SessionKey, record.DisplayName, record.DisplayMode, DetectedClickOnce);
            }

            return new JsonResult {
                Data = new {
                    ErrorDisplay,
                        ErrorMessage,
                        LaunchUrl
                }
            };
        }


        /// <summary>
        /// Wraps the iOS Master application link with a log entry. Mod and Rec use it as the
        /// alternate download for Safari on a Mac.
        /// </summary>
        private String iOSDownloadUrl ()
        {
            var link = SiteManager.IOSMasterApplicationLink ();
            PrxLog.WriteInfo ("Link Url For iOS Master app: {0}", link);

            return link;
        }

        [AcceptVerbs (HttpVerbs.Get | HttpVerbs.Post)]
        public async Task<ActionResult> Mod (string hostkey, string viewonly = "0")
        {
            // Builds the Master on Demand page for a live host. The gateway context, the viewonly
            // value and initialization are checked first. The host is then looked up for the
            // current user, and the view is filled according to the browser's operating system.
            if (!CheckGatewayContext ()) {
                return View ("~/Views/Account/LogOn.aspx");
            }

            if (!StringIsTrueFalseOneOrZero (viewonly)) {
                return new HttpStatusCodeResult (HttpStatusCode.Forbidden, "Forbidden: improper query string");
            }

            if (CheckInitialization (false)) {

                ProxyHost entity = null;
                if (hostkey?.Length > 0) {
                    hostkey = ProxyUtils.DecodeInput (hostkey);
                    entity = SessionUserHostRepository.GetHostByHostKey (hostkey, ProxyUserCategory, GatewayUserTimeOffset, UserDateTimeFormat, ProxyTokenId, IsOperationModeHosted);
                }

                if (entity == null) {
                    // When the host is missing and the request came from another page, the message
                    // goes into QuickConnectErrMsg and the user is sent back to that page.
                    // Requiring the referrer to differ from the current URL keeps the redirect
                    // from repeating this same failing request. Without such a referrer, the
                    // shared error view is rendered.
                    if (Request.UrlReferrer != null && Request.UrlReferrer != Request.Url) {
                        HttpContext.Session["QuickConnectErrMsg"] = "Could not find host with given ID. The Host may have exited or gone offline.";
                        return Redirect (Request.UrlReferrer.AbsoluteUri);
                    } else {
                        ViewBag.Title = "Invalid Argument";
                        ViewBag.ErrorCode = string.Empty;
                        ViewBag.ErrorMessage = "Could not find host with given ID. The Host may have exited or gone offline.";

                        return View ("~/Views/Shared/Error.cshtml");
                    }
                }

                // These are the defaults: an enabled button and a hidden message. The Windows and
                // unsupported branches below may change both.
                ViewBag.DisableButton = "";
                ViewBag.ErrorDisplay = "nodisplay";

                // LocalAccess is used only to choose the Mac download URL.
                bool LocalAccess = SiteManager.IsIPAddressLocal (XForwardedFor, RemoteAddress);

                // Custom Style Sheet...
                ViewBag.DisplayCustomStyle = DisplayCustomStyle;

                // The OS string picks one of four layouts. iOS and Mac get a download link and
                // install instructions. Safari and Firefox on a Mac launch through an iframe, and
                // Safari also gets the iOS link as an alternate. Windows starts with the button
                // disabled, no download URL and DetectClickOnce set, and passes the host key and
                // view-only value to the view. Any other OS gets a disabled button, an unsupported
                // message and a null AppDescription.
                if (BrowserInfo.BrowserOSType.Equals ("ios")) {

                    ViewBag.AppDescription = "Master for iOS";
                    ViewBag.DownloadUrl = SiteManager.IOSMasterApplicationLink ();
                    ViewBag.PostDownloadInstructions = "Once the app is installed, revisit the Web Console and connect again";

                } else if (BrowserInfo.BrowserOSType.Equals ("mac")) {

                    ViewBag.AppDescription = "Master for Macintosh";
                    ViewBag.DownloadUrl = MacMasterDownloadUrl (LocalAccess);
                    ViewBag.PostDownloadInstructions = "Once it downloads, open the PKG in the Downloads folder and follow the install instructions";

                    if (BrowserInfo.BrowserType.Equals ("safari")) {
                        ViewBag.AlternateDownloadUrl = iOSDownloadUrl ();
                        ViewBag.LaunchViaIFrame = "true";

                    } else if (BrowserInfo.BrowserType.Equals ("firefox")) {
                        ViewBag.LaunchViaIFrame = "true";
                    }
                } else if (BrowserInfo.BrowserOSType.Equals ("win")) {

                    // On Windows the install warning shows unless the ElneNoMasterIsDefault cookie
                    // holds exactly "true", the same cookie rule ComputeModDownloadUrl applies.
                    HttpCookie isDefaultMasterCookie = System.Web.HttpContext.Current.Request.Cookies.Get ("ElneNoMasterIsDefault");
                    bool DefaultApplication = isDefaultMasterCookie != null && isDefaultMasterCookie.Value == "true";

                    ViewBag.DetectClickOnce = "TRUE";

                    ViewBag.DisableButton = "k-state-disabled";

                    ViewBag.DownloadUrl = "";
                    ViewBag.AppDescription = "Master for Windows";

                    ViewBag.HostKey = hostkey;
                    ViewBag.ViewOnly = viewonly;

                    if (!DefaultApplication) {
                        ViewBag.ErrorDisplay = "";
                        ViewBag.ErrorMessage = "If Master doesn't launch, enable ClickOnce deployment in your browser, or install the Master application";
                    }
                } else {
                    ViewBag.DisableButton = "k-state-disabled";

                    ViewBag.ErrorDisplay = "";
                    ViewBag.ErrorMessage = "This browser and/or operating system does not support the the Master on Demand";
                    ViewBag.DownloadUrl = null;
                    ViewBag.AppDescription = null;
                }

                // The launch URL is built only when AppDescription is set, so the unsupported
                // branch gets none. The ClickOnce flag is passed as false here.
                if (ViewBag.AppDescription != null) {
                    // Deep link...
                    ViewBag.LaunchUrl = await BuildConnectionWindowUrl (entity.HostKey, ProxyUtils.DecodeString (entity.StationName), entity.HostCaps, entity.Transience, viewonly, false);
                }

                // The iOS app banner flag and the title are set the same way whichever OS branch
                // ran.
                ViewBag.ShowMasterIOSApplicationBanner = "TRUE";
                ViewBag.Title = "Master on Demand";

                return View ("~/Views/Home/mod.cshtml");

            } else {
                // A failed initialization check logs the user off with the reason from
                // CheckInitializationFailedError.
                PrxLog.WriteWarning ("HomeController::Mod");
                LogOffRedirectError = CheckInitializationFailedError ();
                return Redirect(LogOffUrl);
            }
        }

        [AcceptVerbs (HttpVerbs.Get | HttpVerbs.Post)]
        public async Task<ActionResult> Rec (string skey)
        {
            if (!CheckGatewayContext ()) {
                return View ("~/Views/Account/LogOn.aspx");
            }

            // Follows the same flow as Mod, but for a recorded session. There are four
            // differences. There is no viewonly check. A missing recording always renders the
            // error view rather than returning to the referrer. The launch URL is built even for
            // an unsupported OS. The recording builder receives false for ClickOnce.
            if (CheckInitialization (false)) {

                UserSession entity = null;
                if (skey?.Length > 0) {
                    skey = ProxyUtils.DecodeInput (skey);

                    // A null or empty skey leaves entity null and shows the error view. A
                    // non-empty key must parse as a GUID after decoding.
                    entity = SessionUserSessionRepository.GetUserSessionById (Guid.Parse (skey), GatewayUserTimeOffset, UserDateTimeFormat);
                }

                if (entity == null) {
                    ViewBag.Title = "Invalid Argument";
                    ViewBag.ErrorCode = string.Empty;
                    ViewBag.ErrorMessage = "Could not find recording with given ID. The recording may not exist, or you do not have access.";

                    return View ("~/Views/Shared/Error.cshtml");
                }

                string sessionKey = entity.SessionKey;

                ViewBag.DisableButton = "";
                ViewBag.ErrorDisplay = "nodisplay";

                bool LocalAccess = SiteManager.IsIPAddressLocal (XForwardedFor, RemoteAddress);

                // Custom Style Sheet...
                ViewBag.DisplayCustomStyle = DisplayCustomStyle;


                if (BrowserInfo.BrowserOSType.Equals ("ios")) {

                    ViewBag.AppDescription = "Master for iOS";
                    ViewBag.DownloadUrl = SiteManager.IOSMasterApplicationLink ();
                    ViewBag.PostDownloadInstructions = "Once the app is installed, revisit the Web Console and connect again";

                } else if (BrowserInfo.BrowserOSType.Equals ("mac")) {

                    ViewBag.AppDescription = "Master for Macintosh";
                    ViewBag.DownloadUrl = MacMasterDownloadUrl (LocalAccess);
                    ViewBag.PostDownloadInstructions = "Once it downloads, open the PKG in the Downloads folder and follow the install instructions";

                    if (BrowserInfo.BrowserType.Equals ("safari")) {
                        ViewBag.AlternateDownloadUrl = iOSDownloadUrl ();
                        ViewBag.LaunchViaIFrame = "true";

                    } else if (BrowserInfo.BrowserType.Equals ("firefox")) {
                        ViewBag.LaunchViaIFrame = "true";
                    }
                } else if (BrowserInfo.BrowserOSType.Equals ("win")) {

                    HttpCookie isDefaultMasterCookie = System.Web.HttpContext.Current.Request.Cookies.Get ("ElneNoMasterIsDefault");
                    bool DefaultApplication = isDefaultMasterCookie != null && isDefaultMasterCookie.Value == "true";

                    ViewBag.DetectClickOnce = "TRUE";

                    ViewBag.DisableButton = "k-state-disabled";

                    ViewBag.DownloadUrl = "";
                    ViewBag.AppDescription = "Master for Windows";

                    // On Windows the view receives the recording's session key, where Mod passes
                    // the host key and view-only value.
                    ViewBag.SessionKey = entity.SessionKey;

                    if (!DefaultApplication) {
                        ViewBag.ErrorDisplay = "";
                        ViewBag.ErrorMessage = "If Master doesn't launch, enable ClickOnce deployment in your browser, or install the Master application";
                    }
                } else {
                    ViewBag.DisableButton = "k-state-disabled";

                    ViewBag.ErrorDisplay = "";
                    ViewBag.ErrorMessage = "This browser and/or operating system does not support the the Master on Demand";
                    ViewBag.DownloadUrl = null;
                    ViewBag.AppDescription = null;
                }

                // Deep link...
                ViewBag.LaunchUrl = await BuildPlayRecordingUrl (sessionKey, entity.DisplayName, entity.DisplayMode, false);

                ViewBag.ShowMasterIOSApplicationBanner = "TRUE";
                ViewBag.Title = "Master on Demand";

                return View ("~/Views/Home/mod.cshtml");

            } else {
                PrxLog.WriteWarning ("HomeController::Rec");
                LogOffRedirectError = CheckInitializationFailedError ();
                return Redirect(LogOffUrl);
            }
        }

        /// <summary>
        /// Clear the subscription name from the session and return to the root page.
        /// </summary>
        /// <returns>Redirect to the root page</returns>
        [AllowAnonymous]
        [AcceptVerbs (HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult ClearSubscription ()
        {
            // With this key gone, Root no longer turns a later visit without a subscription name
            // into a redirect to the stored subscription.
            PrxContext.Current.HttpContext.Session.Remove ("SUBSCRIPTIONNAME");
            return Redirect ("/");
        }


        [AllowAnonymous]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult NavigateToSubscription (string subscriptionName)
        {
            // Answers with JSON holding the next URL. An empty name keeps "/". "Administration",
            // in any case, goes to "/Administration" without the format check. Any other decoded
            // name must pass the hosted format check and becomes "/Service/" plus the name, so
            // "acme" gives "/Service/acme". A failed check returns the validation error JSON
            // instead.
            var nextUrl = "/";

            if (!string.IsNullOrEmpty (subscriptionName)) {
                subscriptionName = ProxyUtils.DecodeInput (subscriptionName);

                if (!subscriptionName.Equals ("Administration", StringComparison.CurrentCultureIgnoreCase)) {
                    if (!ProxyUtils.ValidateHostedSubscriptionName (subscriptionName)) {
                        return GenerateJsonResultError (hostedSubscriptionNameValidationError);
                    }
                    nextUrl = "/Service/" + subscriptionName;
                } else {
                    nextUrl = "/Administration";
                }
            }

            return GenerateJsonResult (nextUrl);
        }

        [AcceptVerbs (HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult Index ()
        {
            // Three checks run in order, and each can end the request. A missing gateway context
            // renders the logon view. Failed top-level access or a missing Section.AtAGlance role
            // logs the user off with a reason. Only then is the dashboard rendered, from
            // Index.aspx rather than the Index.cshtml landing page Root serves.
            if (!CheckGatewayContext ()) {
                return View ("~/Views/Account/LogOn.aspx");
            }

            if (!SetTopLevelAccess ()) {
                LogOffRedirectError = CheckInitializationFailedError ();
                return Redirect(LogOffUrl);
            }

            if (!CheckUserAccessByRole ("Section.AtAGlance")) {
                // ACCESSDENIED is the logoff reason when the role check fails.
                LogOffRedirectError = ACCESSDENIED;
                return Redirect(LogOffUrl);
            }

            #region Log .Index() call
            PrxLog.WriteInfo ("HomeController.Index()");
            #endregion

            return View ("~/Views/Home/Index.aspx");
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult LoadGridWrappers ()
        {
            // Each dashboard grid is shown according to a menu permission. Statistics need both
            // the host activity and license submenus, while the masters grid needs only host
            // activity.
            HomeGrids viewData = new HomeGrids ();
            viewData.DisplayHosts = this.DisplayHostsLink;
            viewData.DisplayAuditsGrid = DisplayReportingLink;
            viewData.DisplayStatistics = DisplayHostActivitySubMenu && DisplayLicenseSubMenu;
            viewData.DisplayMastersGrid = DisplayHostActivitySubMenu;
            viewData.DisplayAccountsGrid = DisplayActiveConcurrentUsers;
            return PartialView ("~/Views/Controls/DynamicWrapper.ascx", viewData);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult LoadGatewayStatsGrid ()
        {
            // A failure while rendering the partial is logged and answered with the text "logoff".
            // The reason depends on whether IsSqlException accepts the exception.
            try {
                return PartialView ("~/Views/Controls/GatewayStatsView.ascx");
            } catch (Exception ex) {
                Proxy.Log.LogManager.PrxLog.WriteWarning ("HomeController::LoadStatistics");
                PrxLog.WriteException (ex);

                LogOffRedirectError = (IsSqlException (ex)) ? DBCONNECTIONERROR : UNEXPECTEDERROR;
                return GenerateContentResult ("logoff");
            }
        }

        /// <summary>
        /// Gateway Statistics Grid
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ReadGatewayStats ()
        {
            // Rows are collected and returned as one DataSourceResult. The initialization check
            // runs inside the try, so a failed check, a session start error and any other
            // exception all end with the "logoff" reply. The InvalidSessionStartException catch
            // must stay before the general one, because C# rejects a specific catch placed after a
            // broader one.
            try {
                GatewayStatsItemCollection data = new GatewayStatsItemCollection ();

                if (CheckInitialization (true)) {
                    // The license is read and handed to RefreshLicenseModel before
                    // GatewayLicenseModel is tested below.
                    GatewayLicense license = SessionConfigurationRepository.GetGatewayLicense (true);

                    RefreshLicenseModel (license);

                    // User rows are added for every license model except Proxy, and the Hosted
                    // model adds rows for subscription administrators and global users. Under a
                    // Proxy license the grid holds only the host rows plus the data manager's
                    // statistics.
                    if (GatewayLicenseModel != (int)LicenseModel.Proxy) {
                        // Administrative
                        data.Add (new GatewayStatsItem () {
                            SettingDescription = "Administrative users (in use / maximum allowed)",
                                SettingValue = license.CurrentConcurrentAdmins + " / " + license.MaxConcurrentAdmins,
                                SettingSortOrder = 1
                        });

                        // Concurrent...
                        if (GatewayLicenseModel == (int)LicenseModel.Hosted) {
                            // Several user rows share the same SettingSortOrder value; in the
                            // hosted set, two rows use 1 and two use 2.
                            data.Add (new GatewayStatsItem () {
                                SettingDescription = "Subscription Administrative users (in use / maximum allowed)",
                                SettingValue = license.CurrentConcurrentSubAdmins + " / " + license.MaxConcurrentSubAdmins,
                                    SettingSortOrder = 1
                            });

                            data.Add (new GatewayStatsItem () {
                                SettingDescription = "Global users (in use / maximum allowed)",
                                    SettingValue = license.CurrentConcurrentGlobalUsers + " / " + license.MaxConcurrentGlobalUsers,
                                    SettingSortOrder = 2
                            });
                        }

                        data.Add (new GatewayStatsItem () {
                            SettingDescription = "Standard users (in use / maximum allowed)",
                                SettingValue = license.CurrentConcurrentMasters + " / " + license.MaxConcurrentMasters,
                                SettingSortOrder = 2
                        });

                        data.Add (new GatewayStatsItem () {
                            SettingDescription = "Personal users (in use / maximum allowed)",
                                SettingValue = license.CurrentConcurrentUsers + " / " + license.MaxConcurrentPersonalUsers,
                                SettingSortOrder = 3
                        });

                        // This row carries only the current count, with no maximum.
                        data.Add (new GatewayStatsItem () {
                            SettingDescription = "Limited Admin users (in use)",
                                SettingValue = license.CurrentConcurrentLimitedAdmins,
                                SettingSortOrder = 4
                        });

                    }

                    // Hosts...
                    data.Add (new GatewayStatsItem () {
                        SettingDescription = "Non-Transient workstations (in use / maximum allowed)",
                            SettingValue = license.CurrentManagedHosts + " / " + license.MaxManagedHosts,
                            SettingSortOrder = 1
                    });

                    // Hosts...
                    data.Add (new GatewayStatsItem () {
                        SettingDescription = "Host for RDS (in use / maximum allowed)",
                            SettingValue = license.CurrentManagedHostsTS + " / " + license.MaxManagedHostsTS,
                            SettingSortOrder = 2
                    });

                    //Hosts for HOD...
                    data.Add (new GatewayStatsItem () {
                        SettingDescription = "Host on Demand (session in use / pinned in use / mobile in use / maximum allowed)",
                            SettingValue = license.CurrentManagedHostsHDSession + " / " + license.CurrentManagedHostsHDPinned + " / " + license.CurrentManagedHostsMobile + " / " + license.MaxManagedHostsHD,
                            SettingSortOrder = 3
                    });

                    // The four host rows are added whatever the license model. The Host on Demand
                    // row joins three current counts and one maximum, so session 2, pinned 1,
                    // mobile 0 and maximum 10 read "2 / 1 / 0 / 10".
                    data.Add (new GatewayStatsItem () {
                        SettingDescription = "Host for Transient VDI (in use / maximum allowed)",
                            SettingValue = license.CurrentManagedHostsVDI + " / " + license.MaxManagedHostsVDI,
                            SettingSortOrder = 4
                    });

                    // The data manager's statistics rows are appended after the license rows, and
                    // the using block disposes the manager once AddRange has read them.
                    using (ProxyDataManager proxy = new ProxyDataManager ()) {
                        data.AddRange (proxy.GetGatewayStatistics (IsRecordingSupported));
                    }

                    DataSourceResult resultData = new DataSourceResult () {
                        Data = data
                    };

                    return Json (resultData, JsonRequestBehavior.AllowGet);
                } else {
                    PrxLog.WriteWarning ("HomeController::LoadStatistics::GatewayDisconnect");
                    LogOffRedirectError = CheckInitializationFailedError ();
                    return GenerateContentResult ("logoff");
                }
            } catch (InvalidSessionStartException) {
                PrxLog.WriteWarning ("HomeController::LoadStatistics::InvalidSessionStart");

                LogOffRedirectError = SERVERSESSIONERROR;
                return GenerateContentResult ("logoff");
            } catch (Exception ex) {
                Proxy.Log.LogManager.PrxLog.WriteWarning ("HomeController::LoadStatistics");
                PrxLog.WriteException (ex);

                LogOffRedirectError = (IsSqlException (ex)) ? DBCONNECTIONERROR : UNEXPECTEDERROR;
                return GenerateContentResult ("logoff");
            }
        }


        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ReadGatewayInfo ()
        {
            // {0} is the gateway display name. The license line prints {2}, the license mode,
            // followed by {1}, the expiration message, because the expiration message is the
            // second argument and the mode the third.
            string resultHtml = string.Format (
                "<ul class=\"detailDisplay\"><li class=\"detailText\" style=\"min-width:640px;\"><span class=\"detailWidthSM\">Gateway Server:</span>" +
                "{0}</li><li class=\"detailText\" style=\"min-width:640px;\"><span class=\"detailWidthSM\">License Mode:</span>{2}{1}</li></ul>"
                , GatewayContext.GatewayDisplayName
                , SiteManager.LicenseExpirationMessage ()
                , SiteManager.GatewayLicenseMode ());

            return Content (resultHtml);
        }

        /// <summary>
        /// Load the HOST grid view
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult LoadHostsGrid ()
        {
            try {
                // Prepares the host grid partial. The group toggle is hidden for the All category.
                // The group list preselects the user's home id and group type, and the sort list
                // preselects "StartTime DESC". TotalHosts starts at 0, and the rows come from
                // SelectHosts.
                if (CheckInitialization (true)) {
                    ViewData["DisplayToggle"] = string.Empty;

                    if (ProxyUserCategory == UserCategoryEnum.All) {
                        ViewData["DisplayToggle"] = "style=\"display:none;\"";
                    }

                    IEnumerable<UserGroup> groupCol = AllUserGroupsForLoggedInUser ();

                    // updated to default users' home id/type instead of global/all id/type
                    ViewData["SelectedGroupId"] = SessionRepository.MyHostId;
                    ViewData["SelectedGroupType"] = (int)SessionRepository.MyHostIdGroupType;
                    ViewData["GroupsData"] = BuildGroupsDropDown (ref groupCol, true, true, true);

                    ViewData["GroupsSort"] = new SelectList (SessionRepository.GetSortListItems ("grdHosts", IsRecordingSupported), "Value", "Text", "StartTime DESC");
                    ViewData["TotalHosts"] = 0;

                    return PartialView ("~/Views/Controls/TopTenHostsView.ascx");
                } else {
                    PrxLog.WriteWarning ("HomeController::LoadHostsGrid::GatewayDisconnect");
                    LogOffRedirectError = CheckInitializationFailedError ();
                    return GenerateContentResult ("logoff");
                }
            } catch (InvalidSessionStartException) {
                PrxLog.WriteWarning ("HomeController::LoadHostsGrid::InvalidSessionStart");

                LogOffRedirectError = SERVERSESSIONERROR;
                return GenerateContentResult ("logoff");
            } catch (Exception ex) {
                Proxy.Log.LogManager.PrxLog.WriteWarning ("HomeController::LoadHostsGrid");
                PrxLog.WriteException (ex);

                LogOffRedirectError = (IsSqlException (ex)) ? DBCONNECTIONERROR : UNEXPECTEDERROR;
                return GenerateContentResult ("logoff");
            }
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult SelectHosts (Guid? groupId, string sortExpression)
        {
            try {
                var TotalCount = 0;

                ViewData["DisplayToggle"] = string.Empty;

                if (ProxyUserCategory == UserCategoryEnum.All) {
                    ViewData["DisplayToggle"] = "style=\"display:none;\"";
                }

                // A missing group falls back to the user's home id and a missing sort to
                // "StartTime DESC", the same defaults LoadHostsGrid preselects.
                Guid targetId = groupId ?? SessionRepository.MyHostId;
                string sortExpr = sortExpression ?? "StartTime DESC";

                if (CheckInitialization (true)) {
                    // The search receives 10 and 0 after the group and sort, with every remaining
                    // filter null. TotalCount receives the count it reports.
                    var data = SearchHostsForCriteria (targetId, sortExpr, 10, 0, null, null, null, null, null, null, null, null, null, null, out TotalCount);
                    ViewData["TotalHosts"] = TotalCount;

                    DataSourceResult resultData = new DataSourceResult () {
                        Data = data
                    };

                    return Json (resultData, JsonRequestBehavior.AllowGet);
                } else {
                    PrxLog.WriteWarning ("HomeController::SelectHosts::GatewayDisconnect");
                    LogOffRedirectError = CheckInitializationFailedError ();
                    return GenerateContentResult ("logoff");
                }
            } catch (InvalidSessionStartException) {
                PrxLog.WriteWarning ("HomeController::SelectHosts::InvalidSessionStart");

                LogOffRedirectError = SERVERSESSIONERROR;
                return GenerateContentResult ("logoff");
            } catch (Exception ex) {
                Proxy.Log.LogManager.PrxLog.WriteWarning ("HomeController::SelectHosts");
                PrxLog.WriteException (ex);

                LogOffRedirectError = (IsSqlException (ex)) ? DBCONNECTIONERROR : UNEXPECTEDERROR;
                return GenerateContentResult ("logoff");
            }
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult LoadMastersGrid ()
        {
            try {
                // The masters grid is offered with the host activity submenu or to UserGroup
                // users; anyone else gets an empty JSON result. UserGroup users get a page size of
                // 10 and no view-more link, and others get 5 with the link.
                if (DisplayHostActivitySubMenu || base.ProxyUserCategory == UserCategoryEnum.UserGroup) {
                    ViewData["PageSize"] = 5;
                    ViewData["DisplayViewMore"] = string.Empty;

                    if (ProxyUserCategory == UserCategoryEnum.UserGroup) {
                        ViewData["DisplayViewMore"] = "style=\"display:none\"";
                        ViewData["PageSize"] = 10;
                    }

                    ViewData["TotalMasters"] = 0;
                    ViewData["IsOperationModeHosted"] = IsOperationModeHosted;

                    return PartialView ("~/Views/Controls/TopFiveMastersView.ascx");
                }

                return JsonEmptyResult();
            } catch (Exception ex) {
                Proxy.Log.LogManager.PrxLog.WriteWarning ("HomeController::LoadMastersGrid");
                PrxLog.WriteException (ex);

                LogOffRedirectError = (IsSqlException (ex)) ? DBCONNECTIONERROR : UNEXPECTEDERROR;
                return GenerateContentResult ("logoff");
            }
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult SelectMasters ()
        {
            try {
                ViewData["PageSize"] = 5;
                ViewData["DisplayViewMore"] = string.Empty;

                // UserGroup and PersonalUser users get a page size of 10 and no view-more link in
                // view data. The query below asks for page 1 with 5 rows for every user.
                if (ProxyUserCategory == UserCategoryEnum.UserGroup || ProxyUserCategory == UserCategoryEnum.PersonalUser) {
                    ViewData["DisplayViewMore"] = "style=\"display:none\"";
                    ViewData["PageSize"] = 10;
                }

                if (CheckInitialization (true)) {
                    var TotalCount = 0;
                    var data = SessionActivityRepository.ActiveHosts (
                        new DataSourceRequest () {
                        Page = 1, PageSize = 5
                        }, base.ProxyTokenId, out TotalCount, base.GatewayUserTimeOffset, base.UserDateTimeFormat);
                    // Each returned row is given the console's operation mode before
                    // serialization.
                    foreach(var activeHost in data) {
                        activeHost.IsOperationModeHosted = IsOperationModeHosted;
                    }
                    ViewData["TotalMasters"] = TotalCount;

                    DataSourceResult resultData = new DataSourceResult () {
                        Data = data
                    };

                    return Json (resultData, JsonRequestBehavior.AllowGet);
                } else {
                    PrxLog.WriteWarning ("HomeController::SelectMasters::GatewayDisconnect");
                    LogOffRedirectError = CheckInitializationFailedError ();
                    return GenerateContentResult ("logoff");
                }
            } catch (InvalidSessionStartException) {
                PrxLog.WriteWarning ("HomeController::SelectMasters::InvalidSessionStart");

                LogOffRedirectError = SERVERSESSIONERROR;
                return GenerateContentResult ("logoff");
            } catch (Exception ex) {
                Proxy.Log.LogManager.PrxLog.WriteWarning ("HomeController::SelectMasters");
                PrxLog.WriteException (ex);

                LogOffRedirectError = (IsSqlException (ex)) ? DBCONNECTIONERROR : UNEXPECTEDERROR;
                return GenerateContentResult ("logoff");
            }
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult MoreMastersData ()
        {
            // Leaves the dashboard for the full ActiveHosts page of the Activity controller.
            return Redirect (Url.Action ("ActiveHosts", "Activity"));
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult LoadAccountsGrid ()
        {
            try {
                // The accounts partial starts with a total of 0 and a page size of 10, and the
                // rows come from SelectAccounts.
                ViewData["TotalAccounts"] = 0;
                ViewData["PageSize"] = 10;
                ViewData["IsOperationModeHosted"] = IsOperationModeHosted;
                return PartialView ("~/Views/Controls/TopTenAccountsView.ascx");
            } catch (Exception ex) {
                Proxy.Log.LogManager.PrxLog.WriteWarning ("HomeController::LoadAccountsGrid");
                PrxLog.WriteException (ex);

                LogOffRedirectError = (IsSqlException (ex)) ? DBCONNECTIONERROR : UNEXPECTEDERROR;
                return GenerateContentResult ("logoff");
            }
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult SelectAccounts ()
        {
            try {
                if (CheckInitialization (true)) {
                    var TotalCount = 0;
                    // Requests page 1 with 10 rows of active concurrent users.
                    var activateConcurrentUsersData= SessionActivityRepository.ActiveConcurrentUsers (
                        new DataSourceRequest () {
                        Page = 1, PageSize = 10
                        }, out TotalCount, base.GatewayUserTimeOffset, base.UserDateTimeFormat);
                    foreach(var item in activateConcurrentUsersData) {
                        item.IsOperationModeHosted = IsOperationModeHosted;
                        // With neither display-all setting on, details are allowed only for rows
                        // whose IdentityId equals the user's own ProxyIdentityId. With either
                        // setting on, every row allows details. For example, a user without those
                        // settings who sees three rows can open details on just the one that is
                        // theirs.
                        if (!DisplayAllClientConnections && !DisplayAllMasterConnections) {
                            item.ViewDetailPermission = (item.IdentityId == ProxyIdentityId);
                        } else {
                            item.ViewDetailPermission = true;
                        }

                        // Without recording support, each row's playback image is given the
                        // "nodisplay" value.
                        if (!IsRecordingSupported) {
                            item.RecordingPlaybackImage = "nodisplay";
                        }
                    }
                    ViewData["TotalAccounts"] = TotalCount;

                    DataSourceResult resultData = new DataSourceResult () {
                        Data = activateConcurrentUsersData
                    };

                    return Json (resultData, JsonRequestBehavior.AllowGet);
                } else {
                    PrxLog.WriteWarning ("HomeController::SelectAccounts::GatewayDisconnect");
                    LogOffRedirectError = CheckInitializationFailedError ();
                    return GenerateContentResult ("logoff");
                }
            } catch (InvalidSessionStartException) {
                PrxLog.WriteWarning ("HomeController::SelectAccounts::InvalidSessionStart");

                LogOffRedirectError = SERVERSESSIONERROR;
                return GenerateContentResult ("logoff");
            } catch (Exception ex) {
                Proxy.Log.LogManager.PrxLog.WriteWarning ("HomeController::SelectAccounts");
                PrxLog.WriteException (ex);

                LogOffRedirectError = (IsSqlException (ex)) ? DBCONNECTIONERROR : UNEXPECTEDERROR;
                return GenerateContentResult ("logoff");
            }
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult MoreAccountsData ()
        {
            // Leaves the dashboard for the full ConcurrentUsers page of the Activity controller.
            return Redirect (Url.Action ("ConcurrentUsers", "Activity"));
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult LoadAuditsGrid ()
        {
            try {
                // The filter list comes from the grdAudit sort items with "0" preselected, the
                // value SelectAudits treats as its default filter.
                ViewData["AuditFilter"] = new SelectList (
                    SessionRepository.GetSortListItems ("grdAudit", IsRecordingSupported),
                    "Value", "Text", "0");

                ViewData["TotalAudit"] = 0;
                ViewData["IsOperationModeHosted"] = IsOperationModeHosted;
                return PartialView ("~/Views/Controls/TopFiveAuditView.ascx");
            } catch (Exception ex) {
                Proxy.Log.LogManager.PrxLog.WriteWarning ("HomeController::LoadAuditsGrid");
                PrxLog.WriteException (ex);

                LogOffRedirectError = (IsSqlException (ex)) ? DBCONNECTIONERROR : UNEXPECTEDERROR;
                return GenerateContentResult ("logoff");
            }
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult SelectAudits (string eventId)
        {
            try {
                if (CheckInitialization (true)) {
                    // The window covers the 24 hours ending at the user's GMT time, and the report
                    // is asked for 5 rows starting at 0.
                    var now = GetUserGMTTime ();
                    var start = now.AddDays (-1);
                    var end = now;

                    int totalRow = 0;
                    // A null eventId becomes "0", which is replaced by "1,2,3,4,5,6". Any other
                    // value is passed as given, so "3" stays "3". ToList enumerates the rows while
                    // the report manager is still open inside its using block.
                    string filterExpression = eventId ?? "0";
                    using (PrxReportDataManager proxy = new PrxReportDataManager ()) {
                        var data = proxy.GetEventData (
                            0, 5,
                            string.Empty, null, null, null,
                            start, end, true, null,
                            (filterExpression.Equals ("0") ? "1,2,3,4,5,6" :
                                filterExpression), null, null, null, out totalRow, base.GatewayUserTimeOffset, base.UserDateTimeFormat).ToList ();
                        foreach(var record in data) {
                            record.IsOperationModeHosted = IsOperationModeHosted;
                        }
                        ViewData["TotalAudit"] = totalRow;

                        DataSourceResult resultData = new DataSourceResult () {
                            Data = data
                        };

                        return Json (resultData, JsonRequestBehavior.AllowGet);
                    }
                } else {
                    PrxLog.WriteWarning ("HomeController::SelectAudits::GatewayDisconnect");
                    LogOffRedirectError = CheckInitializationFailedError ();
                    return GenerateContentResult ("logoff");
                }
            } catch (InvalidSessionStartException) {
                PrxLog.WriteWarning ("HomeController::SelectAudits::InvalidSessionStart");

                LogOffRedirectError = SERVERSESSIONERROR;
                return GenerateContentResult ("logoff");
            } catch (Exception ex) {
                Proxy.Log.LogManager.PrxLog.WriteWarning ("HomeController::SelectAudits");
                PrxLog.WriteException (ex);

                LogOffRedirectError = (IsSqlException (ex)) ? DBCONNECTIONERROR : UNEXPECTEDERROR;
                return GenerateContentResult ("logoff");
            }
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult MoreAuditData (string eventId)
        {
            // The Services Audit page takes no query string (it answers 403 to one) and searches
            // by services, not by the dashboard's event categories: it opens unfiltered.
            return Redirect (Url.Action ("EventAudit", "Reports"));
        }
    }
}
