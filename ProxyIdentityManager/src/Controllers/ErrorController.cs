/*
 * Renders the shared error view for anonymous visitors and fills the ViewBag for it. Each public
 * action sets ErrorCode, ErrorMessage, IsStandaloneLogon and ApplicationUrl, and the nonce action
 * adds two more keys. The view model is the route's errorInfo value in developer mode and null
 * otherwise. The landing URL depends on whether the caller counts as local, and any failure while
 * choosing it is logged and falls back to the site root.
 */
using System;
using System.Web;
using System.Web.Mvc;

namespace ProxyIdentityManager.Controllers
{
    /// <summary>
    /// Anonymous access lets these pages render for requests that have not been authorized.
    /// </summary>
    [AllowAnonymous]
    public class ErrorController : Controller
    {
        #region 'partials'

        /// <summary>
        /// Only developer mode passes errorInfo through as the view model; in every other case the
        /// view receives null.
        /// </summary>
        private object ErrorModelIfDetailedErrorsEnabled()
        {
            // This function is used below to send exception details down to the user when trying to gain access.
            // This should NEVER be set to True in a deployed application, only use for troubleshooting.
            // Setting this to True will give users error details including host/environment information about your apps.

            if (SiteManager.IsDeveloperMode())
                return RouteData.Values["errorInfo"];

            return null;
        }

        /// <summary>
        /// Returns the string "true" or null rather than a bool, so the view can test the value for
        /// presence.
        /// </summary>
        private string IsStandaloneLogon()
        {
            string result = null;
            HttpCookie context_cookie = Request.Cookies.Get("PIM_LogonContext");

            // A cookie that exists but has a null value still yields null.
            if ((context_cookie != null) && (context_cookie.Value != null))
                result = "true";

            return result;
        }

        protected string GetLandingPageUrl()
        {
            try
            {
                SettingsModel startSettings = GlobalState.StartupConfiguration;
                string clientIp = Request.UserHostAddress;

                // The raw forwarded-for header is null when the request carries none; it is passed
                // along with the direct client address for the locality check.
                string requestHeaderForwardedFor = Request.ServerVariables["HTTP_X_FORWARDED_FOR"];
                // A local caller is sent to the internal console root, and any other caller to the
                // external root.
                if (GlobalState.IsIPAddressLocal(requestHeaderForwardedFor, clientIp))
                {
                    return startSettings.WebConsoleRootInternal;
                }
                else
                {
                    return startSettings.WebConsoleRootExternal;
                }
            }
            catch (Exception e)
            {
                LogManager.PrxLog.WriteError("Exception caught in ErrorController::GetLandingPageUrl");
                LogManager.PrxLog.WriteException(e);
            }
            // Reached only when reading the settings or the locality check throws.
            return "/";
        }
        #endregion 'partials'

        public ActionResult Index()
        {
            ViewBag.ErrorCode = string.Empty;
            ViewBag.ErrorMessage = string.Empty;
            ViewBag.IsStandaloneLogon = IsStandaloneLogon();
            ViewBag.ApplicationUrl = GetLandingPageUrl();

            return View("~/Views/Shared/Error.cshtml", ErrorModelIfDetailedErrorsEnabled());
        }

        //" THIS IS AN HTTP 400 ERROR: BAD REQUEST "
        public ActionResult Error400()
        {
            ViewBag.ErrorCode = "400: Bad Request";
            ViewBag.ErrorMessage = "The request could not be understood by the server due to malformed syntax.";
            ViewBag.IsStandaloneLogon = IsStandaloneLogon();
            ViewBag.ApplicationUrl = GetLandingPageUrl();

            return View("~/Views/Shared/Error.cshtml", ErrorModelIfDetailedErrorsEnabled());
        }

        //" THIS IS AN HTTP 404 ERROR: NOT FOUND "
        public ActionResult Error404()
        {
            ViewBag.ErrorCode = "404: Not Found";
            ViewBag.ErrorMessage = "Server can not find requested resource.";
            ViewBag.IsStandaloneLogon = IsStandaloneLogon();
            ViewBag.ApplicationUrl = GetLandingPageUrl();

            return View("~/Views/Shared/Error.cshtml", ErrorModelIfDetailedErrorsEnabled());
        }

        //" THIS IS THE SPECFIC SECURITY ERROR CAUSE THE INVALID STATE ERROR "
        public ActionResult ErrorInvalidNonceException()
        {
            ViewBag.ErrorCode = "400: Bad Request - missing 'nonce' cookie";
            ViewBag.ErrorMessage = "A security cookie was missing in the request. Common causes for this are using the browser BACK button to navigate through the authentication process, if the client clock is offset from the server clock (allowing for time zones), or if the authentication process took more than 15 minutes to complete.";
            // For example, a server clock reading 14:05:09 UTC gives "Current server time is
            // 14:05:09 in UTC", which the user can compare with their own clock.
            ViewBag.ErrorMessage2 = string.Format("Current server time is {0:HH:mm:ss} in UTC", DateTime.Now.ToUniversalTime());
            // Read through HttpContext.Current; the value is null when the browser sends no
            // User-Agent header.
            ViewBag.UserAgentString = System.Web.HttpContext.Current.Request.Headers["User-Agent"];
            ViewBag.IsStandaloneLogon = IsStandaloneLogon();
            ViewBag.ApplicationUrl = GetLandingPageUrl();

            return View("~/Views/Shared/Error.cshtml", ErrorModelIfDetailedErrorsEnabled());
        }

        //" THIS IS THE GENERAL ERROR FOR ANY OTHER CASE "
        public ActionResult Error()
        {
            // Empty code and message let the view show its generic text, the same as Index.
            ViewBag.ErrorCode = string.Empty;
            ViewBag.ErrorMessage = string.Empty;
            ViewBag.IsStandaloneLogon = IsStandaloneLogon();
            ViewBag.ApplicationUrl = GetLandingPageUrl();

            return View("~/Views/Shared/Error.cshtml", ErrorModelIfDetailedErrorsEnabled());
        }
    }
}
