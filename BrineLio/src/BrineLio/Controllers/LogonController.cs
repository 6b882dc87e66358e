/*
 * Completes sign-in and handles the sign-out paths for the web site. CompleteLogOn records the
 * time offset and client capabilities from the posted values, then takes the user name and refresh
 * token from the session's authentication ticket and the current claims. It then calls
 * CheckInitialization. On success it redirects to the referrer, to the subscription page for some
 * user categories in hosted mode, or to the hosts list. Failures redirect to the root, and some of
 * them also log the user off and set LogOffRedirectError. DisconnectGateway and LogOut wrap
 * base-class calls, and OidcSignOut signs out the cookie session when an end-session callback
 * carries a matching sid.
 */
using Proxy.Common.Enums;
using Proxy.PrxException;
using BrineLio.Core;
using static BrineLio.Core.LogManager;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Web;
using System.Web.Mvc;

namespace BrineLio.Controllers
{
    public class LogonController : ApplicationController
    {
        #region SITE ACTIONS
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult CompleteLogOn(string ct, string co, string wrc, string uach)
        {
            PrxLog.WriteDebug("LogonController::CompleteLogon - ENTER");
            // Parse query arguments
            #region Parse Query String Arguments
            SetUserOffset(ct);
            // These flags are true only for the exact string "1", so null, empty or any other
            // value leaves them false.
            ClickOnceReadyDetected = co == "1";
            WebRCReady = wrc == "1";

            // Save Client Hints to the session so it can be picked up when we finish logging in
            if (string.IsNullOrEmpty(uach) == false)
            {
                PrxContext.Current.HttpContext.Session[WebSessionKey.UAClientHints] = uach;
            }

            InitBrowserInfo(co == "1");
            #endregion
            // This identity name is only a starting value, because an accountName claim found in
            // the loop below replaces it.
            LoggedinUserName = System.Security.Claims.ClaimsPrincipal.Current.Identity.Name;

            // Get our refresh token if there is one
            var ticket = (Microsoft.Owin.Security.AuthenticationTicket)Session[WebSessionKey.AuthenticationTicket];
            // A null ticket means no authentication ticket is stored in the session, so
            // LoggedinRefreshToken is left as it was.
            if (ticket != null)
            {
                string refreshToken = null;
                // TryGetValue sets refreshToken to null when the key is absent, so in that case
                // the stored token is cleared.
                ticket.Properties.Dictionary.TryGetValue("refresh_token", out refreshToken);
                this.LoggedinRefreshToken = refreshToken;
            }

            // Claims are read in order, so if several accountName claims exist the last one wins.
            // A non-empty prx_refresh_token claim overrides the token taken from the ticket above.
            foreach (var claim in System.Security.Claims.ClaimsPrincipal.Current.Claims)
            {
                if (claim.Type.Equals("accountName", StringComparison.CurrentCultureIgnoreCase))
                {
                    LoggedinUserName = claim.Value;
                    PrxLog.WriteDebug("Loggedin user name value from claims: {0}", LoggedinUserName);
                }

                // Empty claim values are skipped so that they cannot overwrite a token already
                // read from the ticket.
                if (claim.Type.Equals("prx_refresh_token", StringComparison.CurrentCultureIgnoreCase) && string.IsNullOrEmpty(claim.Value) == false)
                {
                    this.LoggedinRefreshToken = claim.Value;
                }
            }

            try
            {
                if (CheckInitialization(false) == true)
                {
                    PrxLog.WriteDebug("LogonController::CompleteLogon - Gateway Logon SUCCESS");
                    // If the user clicked on a protected link before loggin in, redirect to that link (referrer), else back to the host.
                    if (Request.UrlReferrer != null && !Request.UrlReferrer.AbsolutePath.Equals("/wc") // avoid 'redirect' loop :)
                        && Uri.Compare(Request.UrlReferrer, Request.Url, UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        // Reached only when the referrer's scheme and host equal the current
                        // request's. For example, a referrer on another host fails Uri.Compare and
                        // falls through to the hosted-mode check.
                        return Redirect(Request.UrlReferrer.AbsoluteUri);
                    }
                    else if (IsOperationModeHosted)
                    {
                        // Only these five categories go to the subscription page. Any other
                        // category in hosted mode falls through to the hosts index.
                        if (ProxyUserCategory == UserCategoryEnum.BillingAdmin ||
                            ProxyUserCategory == UserCategoryEnum.PortalUser ||
                            ProxyUserCategory == UserCategoryEnum.Reseller ||
                            ProxyUserCategory == UserCategoryEnum.ServerAdmin ||
                            ProxyUserCategory == UserCategoryEnum.RemoteManager)
                        {
                            return RedirectToAction("HostedSubscription", "Subscription");
                        }
                    }
                    return RedirectToAction("Index", "Hosts");
                }
                else
                {
                    PrxLog.WriteDebug("LogonController::CompleteLogon - Gateway Logon FAILED");
                    try
                    {
                        // The logoff is wrapped in its own try, so a failure there is logged and
                        // the user still reaches the root page.
                        LogOffUser();
                    }
                    catch (Exception x)
                    {
                        SiteManager.PrxLog.WriteException(x);
                    }
                    return Redirect("/");
                }
            }
            catch (AggregateException x)
            {
                // The catch order matters: the specific exception types must come before the
                // general Exception handler or they would never be reached.
                SiteManager.PrxLog.WriteException(x);
                try
                {
                    LogOffUser();
                }
                catch (Exception xx)
                {
                    SiteManager.PrxLog.WriteException(xx);
                }
                LogOffRedirectError = SERVERSESSIONERROR;
                return Redirect("/");
            }
            catch (InvalidSessionStartException)
            {
                PrxLog.WriteWarning("LogonController::CompleteLogon - InvalidSessionStartException occured, search for SESSION START in log file to see the incorrect path.");
                try
                {
                    LogOffUser();
                }
                catch (Exception x)
                {
                    SiteManager.PrxLog.WriteException(x);
                }
                LogOffRedirectError = UNEXPECTEDERROR;
                return Redirect("/");
            }
            catch (ProxyGatewayContextNullException)
            {
                // This path neither logs the user off nor sets LogOffRedirectError.
                PrxLog.WriteWarning("LogonController::CompleteLogon - ProxyGatewayContextNullException occured");
                return Redirect("/");
            }
            catch (Exception x)
            {
                // The catch-all records UNEXPECTEDERROR but, unlike the failed-check path, does
                // not log the user off.
                PrxLog.WriteWarning("LogonController::CompleteLogon - Exception occured");
                PrxLog.WriteException(x);
                LogOffRedirectError = UNEXPECTEDERROR;
                return Redirect("/");
            }
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DisconnectGateway()
        {
            try
            {
                DisconnectFromGateway();
                // Success returns a JSON "1". Any exception is logged and the method falls through
                // to an error result carrying "0".
                return GenerateJsonResult("1");
            }
            catch (Exception x)
            {
                SiteManager.PrxLog.WriteException(x);
            }
            return GenerateJsonResultError("0");
        }
        public ActionResult LogOut()
        {
            try
            {
                // Logoff errors are only logged, so the redirect to the root happens either way.
                LogOffUser();
            }
            catch (Exception x)
            {
                SiteManager.PrxLog.WriteException(x);
            }
            return Redirect("/");
        }
        [AllowAnonymous]
        public void OidcSignOut(string sid)
        {
            // If UrlReferrer is null, reading its path throws. The catch logs that exception and
            // nothing is signed out.
            try
            {
                /// Validate the state of the request.
                if (BrineLio.Core.PrxContext.Current.HttpContext.Request.UrlReferrer.AbsolutePath.Equals("/connect/endsessioncallback") == true)
                {
                    /// Get the 'sid' claim.
                    Claim sidClaim = ((ClaimsPrincipal)User).FindFirst("sid");
                    // Sign-out happens only when the sid argument equals the user's first sid
                    // claim. A missing claim or a mismatch leaves the cookie session intact.
                    if (sidClaim != null && sidClaim.Value == sid)
                    {
                        /// SignOut() - Signs out the current user.
                        Request.GetOwinContext().Authentication.SignOut("Cookies");
                    }
                }
            }
            catch (Exception x)
            {
                SiteManager.PrxLog.WriteException(x);
            }
        }
        #endregion SITE ACTIONS
    }
}
