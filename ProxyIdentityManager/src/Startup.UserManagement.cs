/*
 * OWIN middleware run on each request to the Identity Manager site. Each class checks the request
 * and either writes a redirect or denial itself or passes the request on to the next middleware.
 * One handles posts that arrive after the session has ended, one sends everything except static
 * files back to the root page, one denies non-local callers when external login is off, and one
 * forces requests onto the configured canonical root URI.
 */
using System;
using System.Security.Principal;
using Microsoft.Owin;

using static ProxyIdentityManager.LogManager;
using ProxySDKv10;

namespace ProxyIdentityManager
{
    /// <summary>
    /// Sends unauthenticated non-GET requests to the session-expired page instead of letting them
    /// run.
    /// </summary>
    public class ProxyAutoLogoutOnPostHandler : OwinMiddleware
    {
        public ProxyAutoLogoutOnPostHandler(OwinMiddleware next) : base(next) { }

        public async override System.Threading.Tasks.Task Invoke(IOwinContext context)
        {
            IIdentity identity = (context.Request.User != null) ? context.Request.User.Identity : null;
            if (identity == null || identity.IsAuthenticated == false)
            {
                // The exempt paths are compared exactly, ignoring case. "/pim/logon/" is exempt,
                // but "/pim/logon" without the trailing slash is not, so a POST to it is
                // redirected.
                if (!context.Request.Method.Equals("GET", StringComparison.CurrentCultureIgnoreCase) &&
                    !context.Request.Uri.AbsolutePath.Equals("/pim/", StringComparison.CurrentCultureIgnoreCase) &&
                    !context.Request.Uri.AbsolutePath.Equals("/pim/logon/", StringComparison.CurrentCultureIgnoreCase) &&
                    !context.Request.Uri.AbsolutePath.Equals("/pim/logon/logonsuccess", StringComparison.CurrentCultureIgnoreCase))
                {
                    // Doesn't apply to a signin page, home page, or during signing itself...

                    // Respond to POST method by assuming user is attempting to stay logged in...  inform user nicely they can't.
                    context.Response.StatusCode = 303; // Tell our HTML GUI to redirect to SessionExpired handle so we can inform user nicely
                    // The redirect keeps the request's scheme, host and port and replaces only the
                    // path.
                    string sessionExpired = context.Request.Uri.GetLeftPart(UriPartial.Authority) + "/pim/Home/SessionExpired";
                    context.Response.Headers.Set("Location", sessionExpired);
                    PrxLog.WriteError("ProxyAutoLogoutOnPostHandler('{0}') redirecting to '{1}'", context.Request.Uri, sessionExpired);

                    return;
                }
            }

            // Authenticated requests, GETs and the exempt paths continue down the pipeline.
            await Next.Invoke(context);
        }
    }

    /// <summary>
    /// Lets only the bare "/pim/" root and static files through; everything else is redirected to
    /// the root.
    /// </summary>
    public class ProxyRedirectToRootOnly : OwinMiddleware
    {
        public ProxyRedirectToRootOnly(OwinMiddleware next) : base(next) { }

        public async override System.Threading.Tasks.Task Invoke(IOwinContext context)
        {
            string path = context.Request.Uri.AbsolutePath;

            // Any query string forces the redirect, so "/pim/?x=1" is sent back to "/pim/".
            if (context.Request.Uri.Query.ToString() != "" || path != "/pim/")
            {
                // Files are exempted by suffix only, without a dot. For example,
                // "/pim/site.css?v=2" passes because its path ends in "css".
                if (!path.EndsWith("css") && !path.EndsWith("js") && !path.EndsWith("png"))
                {
                    // A 307 keeps the original method and body when the client follows the
                    // redirect.
                    string redirectTo = context.Request.Uri.GetLeftPart(UriPartial.Authority) + "/pim/";

                    context.Response.StatusCode = 307;

                    context.Response.Headers.Set("Location", redirectTo);
                    PrxLog.WriteError("ProxyRedirectToRootOnly('{0}') found path='{2}'; redirecting to '{1}'", context.Request.Uri, redirectTo, context.Request.Uri.AbsolutePath.ToString());

                    return;
                }
            }

            await Next.Invoke(context);
        }
    }

    /// <summary>
    /// Analyzes request for origin and targret usage.  Denies routing of external network to internal IP if setting
    /// indicates external login is not allowed.  All requests must be from local address or via external reverse proxy.
    /// </summary>
    public class ProxyRedirectIfExternalAccessDenied : OwinMiddleware
    {
        /// <summary>
        /// Logs once when the pipeline builds the middleware.
        /// </summary>
        public ProxyRedirectIfExternalAccessDenied(OwinMiddleware next) : base(next)
        {
            LogManager.PrxLog.WriteInfo("ProxyRedirectIfExternalAccessDenied initialized");
        }

        public async override System.Threading.Tasks.Task Invoke(IOwinContext context)
        {
            string ipaddr = context.Request.RemoteIpAddress;
            // The setting is read on every request, so a change in the startup configuration takes
            // effect without rebuilding the pipeline.
            if (GlobalState.StartupConfiguration.ExternalLoginAllowed == false)
            {
                // Relies on the System.Web host placing an HttpContextWrapper in the OWIN
                // environment, which gives access to server variables.
                System.Web.HttpContextWrapper whc = context.Environment["System.Web.HttpContextBase"] as System.Web.HttpContextWrapper;
                string xff = whc.Request.ServerVariables["HTTP_X_FORWARDED_FOR"];
                // Both the X-Forwarded-For value and the socket address go to IsIPAddressLocal;
                // when it reports not local, the request ends with 403 and no body.
                if (!GlobalState.IsIPAddressLocal(xff, ipaddr))
                {
                    PrxLog.WriteError("ProxyRedirectIfExternalAccessDenied disallowed external access for IP='{0}' X-Forwarded-For='{1}'", ipaddr, xff);
                    context.Response.StatusCode = 403;
                    return;
                }
            }
            await Next.Invoke(context);
        }
    }

    /// <summary>
    /// Analyzes request for origin and target usage.  Redirects if the target is trusted and the request is from
    /// an external network.
    /// </summary>
    public class ProxyRedirectToCannonicalURLClass : OwinMiddleware
    {
        /// <summary>
        /// These fields are static and are overwritten by each constructor call, so every instance
        /// uses the values from the most recently built one.
        /// </summary>
        private static string pathprefix_;
        private static string rooturi_;
        private static string trusteddevicelist_;

        public ProxyRedirectToCannonicalURLClass(OwinMiddleware next) : base(next)
        {
            // The root is lowercased so later prefix checks can compare against lowercased request
            // URIs; the startup configuration must be loaded before this middleware is built.
            rooturi_ = GlobalState.StartupConfiguration.IdentityManagerRoot.ToLower();
            trusteddevicelist_ = GlobalState.StartupConfiguration.TrustedDeviceList;

            // IdentityManagerRoot must be an absolute URI, or the Uri constructor throws and the
            // pipeline fails to build.
            Uri uri1 = new Uri(rooturi_);
            pathprefix_ = uri1.AbsolutePath.ToLower();

            LogManager.PrxLog.WriteInfo("ProxyRedirectToCannonicalURLClass rooturi='{0}' pathprefix='{1}' trusteddevicelist='{2}'",
                rooturi_, pathprefix_, trusteddevicelist_);
        }

        public async override System.Threading.Tasks.Task Invoke(IOwinContext context)
        {
            // Disallow external access when disallowed (eg. block access to WC login button to login to PIM from outside)
            // Disallow external access if set to from configuration - conflicts with redirecting...  need something targeted to the login page literal.
            string ipaddr = context.Request.RemoteIpAddress;
            // Same locality test as ProxyRedirectIfExternalAccessDenied, but a non-local caller is
            // redirected to the external Web Console URL instead of getting 403.
            if (GlobalState.StartupConfiguration.ExternalLoginAllowed == false)
            {
                System.Web.HttpContextWrapper whcw = context.Environment["System.Web.HttpContextBase"] as System.Web.HttpContextWrapper;
                string xff = whcw.Request.ServerVariables["HTTP_X_FORWARDED_FOR"];
                if (!GlobalState.IsIPAddressLocal(xff, ipaddr))
                {
                    PrxLog.WriteError("ProxyRedirectToCannonicalURLClass disallowed external access for IP='{0}' X-Forwarded-For='{1}'", ipaddr, xff);
                    // A 307 keeps the request method when the browser follows the redirect.
                    context.Response.StatusCode = 307;
                    context.Response.Headers.Set("Location", GlobalState.StartupConfiguration.WebConsoleRootExternal);
                    return;
                }
            }

            // If address is in special list of IP ips (US, GB, EU, APAC) and network is not "internal", redirect to trusted/allowed address

            bool blnIsPIMTrustedDevice = false;

            // Are we checking special IP networks (such as US, EU, GB, APAC) - if not, skip calling the function

            if (String.IsNullOrWhiteSpace(trusteddevicelist_) == false)
            {
                PrxLog.WriteInfo("ProxyRedirectToCannonicalURLClass remote ipaddress='{0}'", ipaddr);
                ProxyNetworkUtilities proxyNetLoc = new ProxyNetworkUtilities();
                // A nonzero result from EvaluateLocalNetworkAddress marks the caller as a trusted
                // device; trusted devices skip the canonical redirect below.
                blnIsPIMTrustedDevice = proxyNetLoc.EvaluateLocalNetworkAddress(ipaddr, trusteddevicelist_) == 0 ? false : true;
            }

            // Requests already under the root URI, compared in lowercase, go on unchanged.
            if (!blnIsPIMTrustedDevice && !context.Request.Uri.ToString().ToLower().StartsWith(rooturi_))
            {
                // Confirm path at least matches
                if (!context.Request.Uri.PathAndQuery.ToString().ToLower().StartsWith(pathprefix_))
                {
                    // When the path is not under the root's path prefix, nothing can be kept, so
                    // the client is sent to the root itself.
                    PrxLog.WriteError("ProxyRedirectToCannonicalURLClass('{0}' expected '{2}' at start of {1}",
                        context.Request.Uri, context.Request.Uri.PathAndQuery.ToString().ToLower(), pathprefix_);
                    context.Response.StatusCode = 307;
                    context.Response.Headers.Set("Location", GlobalState.StartupConfiguration.IdentityManagerRoot);
                    return;
                }

                // Build new url from supplied URL path (after first slash)
                string redirectTo = rooturi_ + context.Request.Uri.PathAndQuery.ToString().Substring(pathprefix_.Length);

                // Redirect to forced cannonical URL
                PrxLog.WriteDebug("Redirecting {0} to {1}", context.Request.Uri, redirectTo);

                context.Response.StatusCode = 307;
                context.Response.Headers.Set("Location", redirectTo);

                return;
            }
            await Next.Invoke(context);
        }
    }
}
