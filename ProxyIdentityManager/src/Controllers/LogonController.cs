/*
 * Handles sign-in, sign-in as another user, and sign-out against an external identity provider.
 * The anonymous entry actions only set a PIM_LogonContext cookie and redirect to the
 * underscore-prefixed actions. _logon has no AllowAnonymous, so the class-level Authorize makes
 * the user sign in before it runs. _logon checks the access token at the provider's userinfo
 * endpoint, and logonsuccess then copies the user name and tokens into a short-lived
 * .PROXYCredentials cookie. A user switch survives the redirects through the session value
 * UserAction, which _logonAs sets and logoutsuccess reads.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Mvc.Filters;
using System.Threading.Tasks;
using ProxyIdentityManager.Models;
using System.Security.Claims;
using IdentityModel.Client;
using System.Net.Http;

namespace ProxyIdentityManager.Controllers
{
    [ProxyExceptionHandler]
    [Authorize]
    public class LogonController : Controller
    {
        /// <summary>
        /// Writes the PIM_LogonContext marker cookie. The lifetime is in minutes from local time,
        /// so the default 1440 keeps it for 24 hours; logonsuccess and logoutsuccess pass 10.
        /// </summary>
        private void MarkContextAsLogonController(int lifetime = 1440)
        {
            HttpCookie cookieLogonContext = new HttpCookie("PIM_LogonContext");
            cookieLogonContext.Value = "true";
            cookieLogonContext.HttpOnly = true;
            cookieLogonContext.Secure = true;
            cookieLogonContext.Expires = DateTime.Now.AddMinutes(lifetime);
            Response.Cookies.Add(cookieLogonContext);
        }

        [AllowAnonymous]
        public ActionResult Index()
        {
            LogManager.PrxLog.WriteInfo(@"PIM LogonController::Index action");
            MarkContextAsLogonController();
            return RedirectToAction("_logon");
        }

        [AllowAnonymous]
        public ActionResult logon()
        {
            LogManager.PrxLog.WriteInfo(@"PIM LogonController::logon action");
            MarkContextAsLogonController();
            return RedirectToAction("_logon");
        }

        [AllowAnonymous]
        public ActionResult logonAs()
        {
            LogManager.PrxLog.WriteInfo(@"PIM LogonController::logonas action");
            MarkContextAsLogonController();
            return RedirectToAction("_logonas");
        }

        [AllowAnonymous]
        public ActionResult logout()
        {
            LogManager.PrxLog.WriteInfo(@"PIM LogonController::logout action");
            MarkContextAsLogonController();
            return RedirectToAction("_logout");
        }

        /// <summary>
        /// Runs only for an authenticated caller because of the class-level Authorize. A userinfo
        /// error sends the user to logonas to sign in again; otherwise the flow goes on to
        /// logonsuccess.
        /// </summary>
        public async Task<ActionResult> _logon()
        {
            LogManager.PrxLog.WriteInfo(@"PIM LogonController::logon action has authenticated user = {0}", ClaimsPrincipal.Current.Identity.Name);
            MarkContextAsLogonController();

            // This stays empty if there is no access_token claim; when several claims match, the
            // last one read wins.
            var accessToken = "";
            LogManager.PrxLog.WriteInfo(@"PIM LogonController::logon action has following info");

            foreach (var claim in ClaimsPrincipal.Current.Claims)
            {
                if (claim.Type.Equals("access_token", StringComparison.CurrentCultureIgnoreCase))
                {
                    accessToken = claim.Value;
                    LogManager.PrxLog.WriteInfo(@"PIM LogonController::logon action has accessToken");
                }
                if (claim.Type.Equals("refresh_token", StringComparison.CurrentCultureIgnoreCase))
                {
                    LogManager.PrxLog.WriteInfo(@"PIM LogonController::logon action has refreshToken");
                }
            }

            // The endpoint path is appended to IdentityManagerRoot as is, so that root needs a
            // trailing slash.
            var userInfoClient = new UserInfoClient(new Uri(GlobalState.StartupConfiguration.IdentityManagerRoot + "core/connect/userinfo"), accessToken);
            var response = await userInfoClient.GetAsync();

            if (response.IsError == true)
            {
                return RedirectToAction("logonas");
            }

            return RedirectToAction("logonsuccess");
        }

        /// <summary>
        /// Signs out any current user, then records the switch so logoutsuccess can restart the
        /// logon flow. Nothing is recorded when no one was signed in.
        /// </summary>
        [AllowAnonymous]
        public ActionResult _logonAs()
        {
            LogManager.PrxLog.WriteInfo(@"PIM LogonController::_logonas action");
            LogManager.PrxLog.WriteInfo(@"PIM LogonController::logonas ClaimsPrincipal = {0}", ClaimsPrincipal.Current.ToString());
            if (LogoffUser(false))
            {
                // This must come after LogoffUser, which removes UserAction as part of signing
                // out.
                HttpContext.Session["UserAction"] = "logonAs";
            }

            return RedirectToAction("/");
        }

        [AllowAnonymous]
        public ActionResult _logout()
        {
            LogManager.PrxLog.WriteInfo(@"PIM LogonController::_logout action");
            MarkContextAsLogonController();
            LogoffUser(true);
            
            return RedirectToAction("/");
        }

        public ActionResult logonsuccess()
        {
            var authuser = ClaimsPrincipal.Current.Identity.Name;
            var accessToken = string.Empty;
            var refreshToken = string.Empty;

            LogManager.PrxLog.WriteInfo(@"PIM LogonController::logonsuccess action has authenticated user = {0}", authuser);
            MarkContextAsLogonController(10);

            // Same claim scan as in _logon: the last match wins, and a missing claim leaves an
            // empty string.
            foreach (var claim in ClaimsPrincipal.Current.Claims)
            {
                if (claim.Type.Equals("access_token", StringComparison.CurrentCultureIgnoreCase))
                {
                    accessToken = claim.Value;
                }
                if (claim.Type.Equals("refresh_token", StringComparison.CurrentCultureIgnoreCase))
                {
                    refreshToken = claim.Value;
                }
            }

            var cookieArtifacts = new HttpCookie(".PROXYCredentials");

            // Example: user u1, access token A and refresh token R give u=u1|a=A|r=R. Without a
            // refresh token the r segment is left out.
            if (refreshToken.ToString() != string.Empty)
            {
                cookieArtifacts.Value = "u=" + authuser + "|a=" + accessToken + "|r=" + refreshToken;
            }
            else
            {
                cookieArtifacts.Value = "u=" + authuser + "|a=" + accessToken;
            }
            cookieArtifacts.HttpOnly = true;
            cookieArtifacts.Secure = true;
            // The credential cookie lasts four minutes, shorter than the ten-minute context cookie
            // set above.
            cookieArtifacts.Expires = DateTime.Now.AddMinutes(4);
            Response.Cookies.Add(cookieArtifacts);

            // Clears any pending logonAs switch now that sign-in has finished.
            Session.Remove("UserAction");

            ViewBag.Message = string.Format("Current server time is {0:HH:mm:ss} in UTC.", DateTime.Now.ToUniversalTime());

            return View("~/Views/Logon/logonsuccess.cshtml");
        }

        [AllowAnonymous]
        public ActionResult logoutsuccess()
        {
            LogManager.PrxLog.WriteInfo(@"PIM LogonController::logoutsuccess action");
            var userAction = HttpContext.Session["UserAction"];

            // Only the value stored by _logonAs triggers this redirect. It is not cleared here;
            // logonsuccess or a later LogoffUser removes it.
            if (userAction != null && ((string)userAction).Equals("logonAs"))
            {
                return Redirect("logon");
            }

            MarkContextAsLogonController(10);

            return View("~/Views/Logon/logoutsuccess.cshtml");
        }

        /// <summary>
        /// Returns true only when a signed-in user was found and signed out. The flag only changes
        /// the page name in the log, so logout and logonas share the same sign-out steps.
        /// </summary>
        private bool LogoffUser(bool logoffAction)
        {
            var logoffInitiated = false;

            if (Request.IsAuthenticated) // another user is already signed in
            {
                var authuser = ClaimsPrincipal.Current.Identity.Name;
                LogManager.PrxLog.WriteInfo(@"PIM {1} page hit when user {0} already authenticated", authuser, logoffAction ? "logoff" : "logonas");

                Request.GetOwinContext().Authentication.SignOut();
                Session.Remove("UserAction");
                logoffInitiated = true;
            }
            else
            {
                LogManager.PrxLog.WriteInfo(@"User is not authenticated");
            }

            return logoffInitiated;
        }
    }
}
