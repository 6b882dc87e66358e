/*
 * Completes and ends gateway sign-ins. After OIDC authentication posts back, CompleteLogOn copies
 * the current principal's name, refresh token and sid claims into the shared controller state,
 * then runs the gateway initialization check. On success it redirects to a same-origin referrer or
 * the hosts list. Failures log the user off where attempted and return to the site root, often
 * with an error code. LogOut and DisconnectGateway end the session on request, and OidcSignOut
 * clears the auth cookie only when the caller's sid matches.
 */
namespace BrineLio.Controllers
{
    using System;
    using System.Linq;
    using System.Security.Principal;
    using System.Security.Claims;
    using System.Web;
    using System.Web.Mvc;
    using System.Web.Mvc.Filters;
    using BrineLio.Core;
    /// <summary>
    /// Handles OIDC logins and log-offs for the PIM gateway
    /// </summary>
    public class AuthController : ApplicationController
    {

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult CompleteLogOn()
        {
            LogManager.PrxLog.WriteDebug("AuthController::CompleteLogon - ENTER");

            // The identity name is only a fallback, because a "name" claim overrides it. Claim
            // types match case-insensitively, and if a type repeats, the last value wins.
            LoggedinUserName = ClaimsPrincipal.Current.Identity.Name;

            foreach (Claim claim in ClaimsPrincipal.Current.Claims)
            {
                if (claim.Type.Equals("name", StringComparison.CurrentCultureIgnoreCase))
                {
                    LoggedinUserName = claim.Value;
                    LogManager.PrxLog.WriteDebug("Loggedin user name value from claims: {0}", LoggedinUserName);
                }
                if (claim.Type.Equals("refresh_token", StringComparison.CurrentCultureIgnoreCase))
                {
                    LoggedinRefreshToken = claim.Value;
                }
                if (claim.Type.Equals("sid", StringComparison.CurrentCultureIgnoreCase))
                {
                    Sid = claim.Value;
                    LogManager.PrxLog.WriteDebug("SID value from claims: {0}", Sid);
                }
            }

            // Claims are copied above, before this check runs.
            try
            {
                if (CheckInitialization(false))
                {   // SUCCESS

                    LogManager.PrxLog.WriteDebug("AuthController::CompleteLogon - Gateway Logon SUCCESS");

                    // The referrer is reused only when it is not /wc and shares scheme and server
                    // with this request, so a forged Referer header cannot send the user off-site.
                    if (Request.UrlReferrer != null && !Request.UrlReferrer.AbsolutePath.Equals("/wc") && IsSameOrigin(Request.UrlReferrer))
                    {
                        return Redirect(Request.UrlReferrer.AbsoluteUri);
                    }
                    else
                    {
                        return RedirectToAction("Index", "Hosts");
                    }
                }
                else
                {   // FAILURE
                    LogManager.PrxLog.WriteDebug("AuthController::CompleteLogon - Gateway Logon FAILED");

                    // Log off user
                    try
                    {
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

                SiteManager.PrxLog.WriteException(x);

                // Log off user
                try
                {
                    LogOffUser();
                }
                catch (Exception y)
                {
                    SiteManager.PrxLog.WriteException(y);
                }

                // Only this branch reports a server session error; the other caught failures use
                // the unexpected-error code or none.
                LogOffRedirectError = ApplicationController.SERVERSESSIONERROR;
                return Redirect("/");
            }
            catch (PrxException.InvalidSessionStartException)
            {
                LogManager.PrxLog.WriteWarning("AuthController::CompleteLogon - InvalidSessionStartException occured, search for SESSION START in log file to see the incorrect path.");
                // Log off user
                try
                {
                    LogOffUser();
                }
                catch (Exception y)
                {
                    SiteManager.PrxLog.WriteException(y);
                }
                LogOffRedirectError = ApplicationController.UNEXPECTEDERROR;
                return Redirect("/");
            }
            catch (PrxException.ProxyGatewayContextNullException)
            {
                // No log-off and no error code here; the user is simply sent to the root.
                LogManager.PrxLog.WriteWarning("AuthController::CompleteLogon - ProxyGatewayContextNullException occured");
                return Redirect("/");
            }
            catch (Exception e)
            {
                LogManager.PrxLog.WriteWarning("AuthController::CompleteLogon - Exception occured");
                LogManager.PrxLog.WriteException(e);

                // Unlike the branches above, this catch does not log the user off.
                LogOffRedirectError = ApplicationController.UNEXPECTEDERROR;
                return Redirect("/");
            }
        }

        private bool IsSameOrigin(Uri target)
        {
            Uri current = Request.Url;
            return target.IsAbsoluteUri && current != null
                && Uri.Compare(target, current, UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0;
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DisconnectGateway()
        {
            try
            {
                DisconnectFromGateway();
                // The client gets "1" on success and an error result carrying "0" on any
                // exception.
                return GenerateJsonResult("1");
            }
            catch (Exception e)
            {
                SiteManager.PrxLog.WriteException(e);
                return GenerateJsonResultError("0");
            }
        }

        public ActionResult LogOut()
        {
            try
            {
                // Errors are logged only, so the user always lands on the portal root.
                LogOffUser();
            }
            catch (Exception x)
            {
                // handle exception to return portal
                SiteManager.PrxLog.WriteException(x);
            }

            return Redirect("/");
        }

        [AllowAnonymous]
        public void OidcSignOut(string sid)
        {
            try
            {
                // This proceeds only when the referrer is the end-session callback path. A missing
                // referrer throws, is caught below, and signs nothing out.
                if (Core.PrxContext.Current.HttpContext.Request.UrlReferrer.AbsolutePath.Equals("/pim/core/connect/endsessioncallback"))
                {
                    Claim sidClaim = ((ClaimsPrincipal)User).FindFirst("sid");
                    if (sidClaim != null)
                    {
                        // The sid must match exactly, so a request for another session's sid
                        // leaves this cookie intact.
                        if (sidClaim.Value == sid)
                        {
                            // Only the "Cookies" authentication type is signed out; no redirect or
                            // response body is produced.
                            Request.GetOwinContext().Authentication.SignOut(new[] { "Cookies" });
                        }
                    }
                }
            }
            catch (Exception x)
            {
                SiteManager.PrxLog.WriteException(x);
            }
        }
    }
}
