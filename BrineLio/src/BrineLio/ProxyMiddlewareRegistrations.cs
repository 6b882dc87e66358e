/*
 * Holds OWIN middlewares that run before the application and either end a request with a redirect
 * or pass it on. Each Invoke sets a 3xx status and a Location header and returns without calling
 * Next, which ends the pipeline, or else awaits Next.Invoke. The canonical URL middleware sorts
 * each client as internal or external and caches that in GlobalState.RemoteAddressMap, then picks
 * the matching root URI and path prefix. Both redirect-by-address middlewares read X-Forwarded-For
 * through the System.Web context stored in the OWIN environment.
 */
using System;
using System.Threading.Tasks;
using System.Web;
using Microsoft.Owin;
using BrineLio.Models;
using BrineLio.Core;
using System.Runtime.InteropServices;

namespace BrineLio
{
    //This class redirects every request other than a bare '/' (static css, js, png, woff and ico files excepted) 
    //back to the root of the site.
    public class ProxyRedirectToRootOnly : OwinMiddleware
    {
        public ProxyRedirectToRootOnly(OwinMiddleware next) : base(next)
        {

        }

        public override async Task Invoke(IOwinContext context)
        {
            var absPath = context.Request.Uri.AbsolutePath;
            // Only a bare '/' with no query gets through unchanged. Any query string, even on '/',
            // leads to the static file check below.
            if (context.Request.Uri.Query.ToString() != "" || absPath != "/")
            {
                // The check is a case-sensitive match on the end of the path only. '/a/site.css'
                // and also '/foocss' pass, while '/app.CSS' is redirected.
                if (!absPath.EndsWith("css") && !absPath.EndsWith("js") && !absPath.EndsWith("png") && !absPath.EndsWith("woff") && !absPath.EndsWith("ico"))
                {
                    context.Response.StatusCode = 307;
                    var redirect = context.Request.Uri.GetLeftPart(UriPartial.Authority) + "/";
                    context.Response.Headers.Set("Location", redirect);
                    // The placeholders are not in argument order: {1} is the redirect target and
                    // {2} is the path.
                    LogManager.PrxLog.WriteError("ProxyRedirectToRootOnly('{0}') found path='{2}'; redirecting to '{1}'", context.Request.Uri, redirect, context.Request.Uri.AbsolutePath.ToString());
                    return;
                }
            }
            await Next.Invoke(context);
        }
    }

    //This class handles redirecting requests to the canonicalized URL specified by GlobalState.RootUriInternalLowerCase 
    //or GlobalState.RootUriExternalLowerCase. If a bare IP address or don't-care URL such as http://localhost:5000 is 
    //received, redirect to the canonical expected URL.
    public class ProxyRedirectToCannonicalURLClass : OwinMiddleware
    {
        public ProxyRedirectToCannonicalURLClass(OwinMiddleware next) : base(next)
        {

        }

        public override async Task Invoke(IOwinContext context)
        {
            // This requires the environment entry to be an HttpContextWrapper. Otherwise the
            // as-cast yields null and the dereference throws.
            var xForwardedFor = (context.Environment["System.Web.HttpContextBase"] as HttpContextWrapper).Request.ServerVariables["HTTP_X_FORWARDED_FOR"];
            var remoteIPAddress = context.Request.RemoteIpAddress;

            // If the request is from a trusted device, skip redirect and use default bindings. 
            bool trustedDevice = false;
            // The trust check runs only when a trusted device list is configured. A nonzero result
            // from EvaluateLocalNetworkAddress marks the client as trusted.
            if (!string.IsNullOrWhiteSpace(GlobalState.StartupConfiguration.TrustedDeviceList))
            {
                LogManager.PrxLog.WriteInfo("ProxyRedirectToCannonicalURLClass remote ipaddress='{0}'", remoteIPAddress);
                ProxySDKv10.ProxyNetworkUtilities networkUtils = new ProxySDKv10.ProxyNetworkUtilitiesClass();
                trustedDevice = networkUtils.EvaluateLocalNetworkAddress(remoteIPAddress, GlobalState.StartupConfiguration.TrustedDeviceList) != 0;
            }

            // Trusted clients keep these empty and skip both redirect branches below.
            string rootUri = string.Empty;
            string prefix = string.Empty;
            if (!trustedDevice)
            {
                string remoteAddressMapKey = string.Format("{0}|{1}", xForwardedFor, remoteIPAddress);
                string locale = string.Empty;
                // Once stored, a classification is reused for that key instead of being
                // recomputed. GetOrAdd returns the value already stored if a concurrent request
                // added it first, so all requests agree.
                if (!GlobalState.RemoteAddressMap.ContainsKey(remoteAddressMapKey))
                {
                    LogManager.PrxLog.WriteInfo("ProxyRedirectToCannonicalURLClass remoteAddressMapKey:{0}", remoteAddressMapKey);
                    if (SiteManager.IsIPAddressLocal(xForwardedFor, remoteIPAddress))
                    {
                        locale = GlobalState.RemoteAddressMap.GetOrAdd(remoteAddressMapKey, "internal");
                    }
                    else
                    {
                        locale = GlobalState.RemoteAddressMap.GetOrAdd(remoteAddressMapKey, "external");
                    }
                }
                else
                {
                    locale = GlobalState.RemoteAddressMap[remoteAddressMapKey];
                }

                // Any locale other than "internal" selects the external root and prefix.
                rootUri = locale.Equals("internal") ? GlobalState.RootUriInternalLowerCase : GlobalState.RootUriExternalLowerCase;
                prefix = locale.Equals("internal") ? GlobalState.PathPrefixInternal : GlobalState.PathPrefixExternal;
            }

            // Only the request URL is lowercased here, so a match needs rootUri to be lower case
            // already.
            if (!trustedDevice && !context.Request.Uri.ToString().ToLower().StartsWith(rootUri))
            {
                // Only redirect to the root when PathAndQuery does not start with the path prefix, 
                // since a path starting with the prefix is a valid path request.
                if (!context.Request.Uri.PathAndQuery.ToString().ToLower().StartsWith(prefix))
                {
                    LogManager.PrxLog.WriteError("ProxyRedirectToCannonicalURLClass('{0}' expected '{2}' at start of {1}", context.Request.Uri, context.Request.Uri.PathAndQuery.ToString().ToLower(), prefix);
                    context.Response.StatusCode = 307;
                    context.Response.Headers.Set("Location", rootUri);
                    return;
                }

                // Can't use 301 to redirect since Safari 13 breaks signalr if we 301 between IP-based URL and localhost. Works if URL we send back is
                // the hostname we recieved the request from, but is broken if we send back a different URL.

                // Redirect with 307 so we don't overlay 301 cache. Safari is bad like this, unlike Chrome that lets us nuke caches. 
                // Hang on to the rest of the request URL in our redirection, though.
                var redir = rootUri + context.Request.Uri.PathAndQuery.ToString().Substring(prefix.Length);
                LogManager.PrxLog.WriteDebug("Redirecting {0} to {1}", context.Request.Uri, redir);

                // A 307 keeps the request method and body on the redirected request.
                context.Response.StatusCode = 307;
                context.Response.Headers.Set("Location", redir);
                return;
            }

            // Trusted clients and requests already on the canonical root reach the next
            // middleware.
            await Next.Invoke(context);
        }
    }

    //This class handles redirecting users who connect from an external net to the default page level by popping a redirect. In 
    //WebInterface XML config we can flag whether or not to allow this; it's disabled by default so users will be redirected to '/' if they try.
    public class ProxyRedirectIfExternalAccessDenied : OwinMiddleware
    {
        public ProxyRedirectIfExternalAccessDenied(OwinMiddleware next) : base(next)
        {
            LogManager.PrxLog.WriteInfo("ProxyRedirectIfExternalAccessDenied initialized");
        }

        public override async Task Invoke(IOwinContext context)
        {
            string remoteIPAddress = context.Request.RemoteIpAddress;

            // The restriction applies only when external login is disabled. Otherwise every
            // request passes.
            if (GlobalState.StartupConfiguration.ExternalLoginAllowed == false)
            {
                string xForwardedFor = (context.Environment["System.Web.HttpContextBase"] as HttpContextWrapper).Request.ServerVariables["HTTP_X_FORWARDED_FOR"];

                string absPath = context.Request.Uri.AbsolutePath.ToLower();
                // The root page, static content, bundles, wcapps and the favicon stay open to any
                // client, and only other paths need a local address. Paths are lowercased, so the
                // match ignores case. StartsWith also admits names such as '/rootx'. The
                // local-address test runs only for paths outside this list.
                if (!absPath.Equals("/") &&
                    !absPath.StartsWith("/root") &&
                    !absPath.StartsWith("/content") &&
                    !absPath.StartsWith("/bundles") &&
                    !absPath.StartsWith("/wcapps") &&
                    !absPath.Equals("/favicon.ico") &&
                    !SiteManager.IsIPAddressLocal(xForwardedFor, remoteIPAddress))
                {
                    LogManager.PrxLog.WriteError("ProxyRedirectIfExternalAccessDenied disallowed external access for ABSOLUTEPATH='{0}', from IP='{1}' X-Forwarded-For='{2}'", absPath, remoteIPAddress, xForwardedFor);
                    // Unlike the 307 redirects above, this is a permanent 301, which browsers may
                    // cache.
                    context.Response.StatusCode = 301;
                    context.Response.Headers.Set("Location", "/");
                    return;
                }
            }
            await Next.Invoke(context);
        }
    }
    
    /// <summary>
    /// Logs the path of every request at info level, then always passes the request on unchanged.
    /// </summary>
    public class ProxySecurityLoggingMiddleware : OwinMiddleware
    {
        public ProxySecurityLoggingMiddleware(OwinMiddleware next) : base(next)
        {
            LogManager.PrxLog.WriteInfo("ProxySecurityLoggingMiddleware initialized");
        }

        public override async Task Invoke(IOwinContext context)
        {
            LogManager.PrxLog.WriteInfo("ProxySecurityLoggingMiddleware @ {0}", context.Request.Path);
            await Next.Invoke(context);
        }
    }
}
