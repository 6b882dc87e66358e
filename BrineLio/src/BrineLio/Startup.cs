/*
 * Builds the OWIN pipeline at application start, the class being picked up through the OwinStartup
 * attribute. It checks that the database's CompatibleWebConsole value matches what the code
 * expects, then loads root URL settings into GlobalState and derives lower-case internal and
 * external roots and path prefixes. With that done, it registers cookie authentication and an
 * OpenID Connect authorization-code flow with PKCE, followed by redirect middleware. If any setup
 * step throws, the exception is kept on GlobalState and only a redirect-to-root middleware is
 * added, so authentication is never wired. Each OIDC notification decides per request between
 * internal and external URLs by passing X-Forwarded-For and the remote address to
 * SiteManager.IsIPAddressLocal.
 */
using System;
using System.Configuration;
using System.IdentityModel.Tokens.Jwt;
using System.Threading.Tasks;
using System.Security.Claims;
using System.Web.Helpers;
using System.Web;
using Owin;
using Microsoft.Owin;
using Microsoft.Owin.Host.SystemWeb;
using Microsoft.Owin.Security.Cookies;
using Microsoft.Owin.Security.OpenIdConnect;
using Microsoft.Owin.Security.Notifications;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using BrineLio.Core;
using static BrineLio.Core.LogManager;
using BrineLio.Models;

[assembly: OwinStartup(typeof(BrineLio.Startup))]

namespace BrineLio
{
  public class Startup
  {
    /// <summary>
    /// Configures Modules in PWC/Webconsole that are being used to handle authentication.
    /// </summary>
    /// <param name="app"></param>
    public void Configuration(IAppBuilder app)
    {
      PrxLog.WriteDebug( "Startup::Configuration" );
      try
      {
        // Registered before any check that can fail, so this middleware is in the pipeline on both
        // the success and the failure path.
        app.Use<ProxySecurityLoggingMiddleware>();

        // Sanity check that we have the right database.

        using (var dbManager = new Proxy.Data.PrxConfigDataManager())
        {
          string value = dbManager.GetConfiguration("CompatibleWebConsole");
          // A missing setting comes back as null and is turned into an exception so that it lands
          // in the catch below.
          if (value == null)
            throw new Exception("Database does not have a Configuration value for CompatibleWebConsole");

          PrxLog.WriteDebug("Startup::Configuration found CompatibleWebConsole={0}", value);
          // The check is an exact string comparison, so a stored value with extra whitespace or
          // leading zeros fails startup just as a different number would.
          if (value != 1005170.ToString())
            throw new Exception($"Database Configuration value for CompatibleWebConsole is {value}, expected {1005170}");
        }

        // Later code reads GlobalState.StartupConfiguration, including RewriteToPublicOrigin from
        // inside the notifications, so this assignment must come before the middleware is built.
        GlobalState.StartupConfiguration = RootUrlSettings.InitializeSettingsFromDatabase();

        // Setup the externa host keep it in normalized lower case for easy matchup
        GlobalState.RootUriExternalLowerCase = GlobalState.StartupConfiguration.WebConsoleRootExternal.ToLower();
        // A relative or malformed root makes new Uri throw, which also ends in the catch; for a
        // root whose path is /Proxy/ the prefix becomes /proxy/.
        var rootUriExternal = new Uri( GlobalState.RootUriExternalLowerCase );
        GlobalState.PathPrefixExternal = rootUriExternal.AbsolutePath.ToLower();

        // Setup the internal host, keep it in normalized lower case for easy matchup
        GlobalState.RootUriInternalLowerCase = GlobalState.StartupConfiguration.WebConsoleRootInternal.ToLower();
        var rootUriInternal = new Uri( GlobalState.RootUriInternalLowerCase );
        GlobalState.PathPrefixInternal = rootUriInternal.AbsolutePath.ToLower();

        // Replaced with a new, empty map on every run of Configuration.
        GlobalState.RemoteAddressMap = new System.Collections.Concurrent.ConcurrentDictionary<String, String>();

        GlobalState.WebConsoleKey = SiteManager.GetWebConsoleKey();

        // Reached only after every step above has succeeded.
        GlobalState.Initialized = true;

        SiteManager.EventLogger.LogEvent( 0x420301A5u, null );

        PrxLog.WriteDebug( "Startup::Configuration -- global state is fully initialized" );
      }
      catch (Exception e)
      {
        // Stored rather than rethrown, so startup completes and the application keeps serving
        // through the fallback middleware.
        GlobalState.StartupException = e;
        PrxLog.WriteError( "Startup::Configuration fatal error: cannot read settings" );
        PrxLog.WriteException(e);
        SiteManager.EventLogger.LogEvent( 0xC2030195u, null );

        // For robustness, just redirect everything to the root for now
        app.Use<ProxyRedirectToRootOnly>();

        // Returning here skips cookie and OpenID Connect registration entirely, leaving only the
        // logging and redirect-to-root middleware.
        return;
      }

      // Blocks on the task and discards its result; because this is outside the try, an exception
      // here propagates out of Configuration instead of reaching the fallback path.
      _ = SiteManager.PIMAvailability().Result;

      RootUrlSettings settings = GlobalState.StartupConfiguration;

      // Anti-forgery tokens are tied to the sub claim, which keeps that short name only because
      // the inbound claim map is cleared just below.
      System.Web.Helpers.AntiForgeryConfig.UniqueClaimTypeIdentifier = "sub";

      PrxLog.WriteDebug( "Startup::Configuration::Get - IdentityManagerRoot: {0}, WebConsoleInternal: {1}, WebConsoleExternal: {2}",
          settings.IdentityManagerRoot, settings.WebConsoleRootInternal, settings.WebConsoleRootExternal );

      var idTokenClaims = JwtSecurityTokenHandler.DefaultInboundClaimTypeMap;
      // Clearing the map leaves JWT claim names such as sub and sid unmapped, which the FindFirst
      // calls in SecurityTokenValidated rely on.
      idTokenClaims.Clear();

      // The session cookie lasts 40 minutes, renewed by activity, and is sent only over HTTPS.
      app.UseCookieAuthentication( new CookieAuthenticationOptions
      {
        AuthenticationType = "Cookies",
        CookieName = ".PROXYWCAUTH",
        ExpireTimeSpan = TimeSpan.FromMinutes( 40 ),
        SlidingExpiration = true,
        CookieSecure = CookieSecureOption.Always,
        CookieHttpOnly = true,
        CookieSameSite = Microsoft.Owin.SameSiteMode.Lax
      } );

      // The defaults point at the internal root plus wc/; the notifications below switch them to
      // the external root for non-local callers. UseTokenLifetime false lets the cookie settings,
      // not token expiry, decide session length.
      app.UseOpenIdConnectAuthentication( new OpenIdConnectAuthenticationOptions
      {
        ClientId = "proxy.gatewaysystem",
        ClientSecret = GlobalState.WebConsoleKey,
        Authority = SiteManager.IdentityManagerAuthority,
        RedirectUri = settings.WebConsoleRootInternal + "wc/",
        PostLogoutRedirectUri = settings.WebConsoleRootInternal,
        Scope = "openid proxyidentity offline_access",
        // Set ResponseType to "code".
        ResponseType = "code",
        // Enable 'Use Proof Key for Code Exchange' (PKCE).
        UsePkce = true,
        SaveTokens = true,
        RedeemCode = true,
        SignInAsAuthenticationType = "Cookies",

        UseTokenLifetime = false,

        Notifications = new OpenIdConnectAuthenticationNotifications
        {
          AuthenticationFailed = notification =>
          {
            // HandleResponse stops the middleware's own error handling, so a failed sign-in simply
            // sends the browser to the site root.
            notification.HandleResponse();
            notification.OwinContext.Response.Redirect( "/" );
            return Task.FromResult( 0 );
          },

          AuthorizationCodeReceived = n =>
          {
            // The as cast yields null when the environment entry is missing or of another type.
            var httpContext = n.OwinContext.Environment[ "System.Web.HttpContextBase" ] as HttpContextWrapper;
            var forwardedFor = httpContext.Request.ServerVariables[ "HTTP_X_FORWARDED_FOR" ];
            var redirectUri = n.RedirectUri;
            // The redirect_uri sent when redeeming the code has to match the one used in the
            // authorize request, which RedirectToIdentityProvider set to the external root for
            // non-local callers, so both places apply the same test.
            if (!SiteManager.IsIPAddressLocal( forwardedFor, n.OwinContext.Request.RemoteIpAddress ))
            {
              redirectUri = settings.WebConsoleRootExternal + "wc/";
              PrxLog.WriteDebug( "AuthorizationCodeReceived with (X-Forwarded-For={0}, RemoteIpAddress={1}) is external, redirectUri is {2}",
                  forwardedFor, n.OwinContext.Request.RemoteIpAddress, redirectUri);
            }
            n.RedirectUri = redirectUri;
            n.TokenEndpointRequest.RedirectUri = redirectUri;
            return Task.FromResult( 0 );
          },

          MessageReceived = n =>
          {
            // Pass-through handler that completes without changing anything, as is the one for
            // TokenResponseReceived.
            return Task.FromResult( 0 );
          },

          SecurityTokenReceived =  n =>
          {
            return Task.FromResult( 0 );
          },

          SecurityTokenValidated = n =>
          {
            var httpContext = n.OwinContext.Environment[ "System.Web.HttpContextBase" ] as HttpContextWrapper;
            var forwardedFor = httpContext.Request.ServerVariables[ "HTTP_X_FORWARDED_FOR" ];
            if (!SiteManager.IsIPAddressLocal( forwardedFor, n.OwinContext.Request.RemoteIpAddress ))
            {
              PrxLog.WriteDebug( "SecurityTokenValidated with (X-Forwarded-For={0}, RemoteIpAddress={1}) is external, redirecting to {2}",
                  forwardedFor, n.OwinContext.Request.RemoteIpAddress, n.AuthenticationTicket.Properties.RedirectUri );
              // Moves the post-login return URL onto the external root's scheme, host and port
              // while keeping its path and query.
              n.AuthenticationTicket.Properties.RedirectUri = RewriteToPublicOrigin( n.AuthenticationTicket.Properties.RedirectUri, GlobalState.StartupConfiguration.WebConsoleRootExternal );
            }
            else
            {
              n.AuthenticationTicket.Properties.RedirectUri = RewriteToPublicOrigin( n.AuthenticationTicket.Properties.RedirectUri, GlobalState.StartupConfiguration.WebConsoleRootInternal );
              PrxLog.WriteDebug( "SecurityTokenValidated with (X-Forwarded-For={0}, RemoteIpAddress={1}) is internal, redirecting to {2}",
                  forwardedFor, n.OwinContext.Request.RemoteIpAddress, n.AuthenticationTicket.Properties.RedirectUri );
            }

            // The ticket and the sid and sub values are copied into session state for use outside
            // the cookie.
            httpContext.Session["AuthenticationTicket"] = n.AuthenticationTicket;
            var Sid = n.AuthenticationTicket.Identity.FindFirst( "sid" )?.Value;
            var Sub = n.AuthenticationTicket.Identity.FindFirst( "sub" )?.Value;
            httpContext.Session["TokenSID"] = Sid;
            httpContext.Session["TokenSUB"] = Sub;

            var idToken = n.ProtocolMessage.IdToken;
            // Adding the tokens as claims keeps them in the auth cookie; the id token claim is
            // read back on logout to set the id_token_hint.
            n.AuthenticationTicket.Identity.AddClaim( new Claim( "prx_id_token", idToken ) );
            n.AuthenticationTicket.Identity.AddClaim( new Claim( "prx_refresh_token", n.ProtocolMessage.RefreshToken) );

            return Task.CompletedTask;
          },

          RedirectToIdentityProvider = n =>
          {
            // When sign out we want to make sure we set the id token hint
            if (n.ProtocolMessage.RequestType == OpenIdConnectRequestType.Logout)
            {
              var httpContext = n.OwinContext.Environment[ "System.Web.HttpContextBase" ] as HttpContextWrapper;
              var forwardedFor = httpContext.Request.ServerVariables[ "HTTP_X_FORWARDED_FOR" ];
              if (!SiteManager.IsIPAddressLocal( forwardedFor, n.OwinContext.Request.RemoteIpAddress ))
              {
                // Only external callers change the post-logout target; internal callers keep the
                // internal root set in the options.
                n.ProtocolMessage.PostLogoutRedirectUri = settings.WebConsoleRootExternal;
                PrxLog.WriteDebug( "RedirectToIdentityProvider::LogoutRequest with (X-Forwarded-For={0}, RemoteIpAddress={1}) is external, PostLogoutRedirectUri is {2}",
                    forwardedFor, n.OwinContext.Request.RemoteIpAddress, n.ProtocolMessage.PostLogoutRedirectUri);
              }

              var idTokenHint = n.OwinContext.Authentication.User.FindFirst( "prx_id_token" )?.Value;
              // With no stored id token, logout goes out without a hint.
              if (idTokenHint != null)
              {
                n.ProtocolMessage.IdTokenHint = idTokenHint;
              }
            }
            else if (n.ProtocolMessage.RequestType == OpenIdConnectRequestType.Authentication)
            {
              // If this is an external request, we need externalized redirect URLs
              var httpContext = n.OwinContext.Environment[ "System.Web.HttpContextBase" ] as HttpContextWrapper;
              var forwardedFor = httpContext.Request.ServerVariables[ "HTTP_X_FORWARDED_FOR" ];
              if (!SiteManager.IsIPAddressLocal( forwardedFor, n.OwinContext.Request.RemoteIpAddress ))
              {
                var rootUri = settings.WebConsoleRootExternal;
                // For external sign-in requests, both the callback URL and the post-logout URL
                // move to the external root.
                n.ProtocolMessage.RedirectUri = rootUri + "wc/";
                n.ProtocolMessage.PostLogoutRedirectUri = rootUri;
                PrxLog.WriteDebug( "Set External RedirectUri {0} and PostLogoutRedirectUri {1} in ProtocolMessage.", rootUri + "wc/", rootUri );
              }
            }
            return Task.FromResult( 0 );
          },

          TokenResponseReceived = n =>
          {
            return Task.FromResult( 0 );
          }
        }
      } );

      if (!settings.ExternalLoginAllowed)
      {
        // Added only when external login is disabled, and placed after authentication.
        app.Use<ProxyRedirectIfExternalAccessDenied>();
      }

      // Always added, as the last middleware registered here.
      app.Use<ProxyRedirectToCannonicalURLClass>();

      // Records this process's id in the database under component 1, and only on the successful
      // startup path.
      SqlClientDatabase.UpdateComponentProcessID(1, System.Diagnostics.Process.GetCurrentProcess().Id);
    }

    /// <summary>
    /// Rewrites the URL only when TrustedDeviceList is non-blank and otherwise returns it
    /// unchanged. For example, an http URL on port 8080 with path /wc/page?x=1, rewritten against
    /// an https root with no port, takes that root's scheme, host and port 443, giving an https URL
    /// with the same path and query and no explicit port.
    /// </summary>
    private static string RewriteToPublicOrigin(string originalUrl, string destinationUrl)
    {
      if (!string.IsNullOrWhiteSpace(GlobalState.StartupConfiguration.TrustedDeviceList) )
      {
        var destination = destinationUrl;
        var uriBuilder = new UriBuilder(originalUrl);
        var destinationUri = new Uri(destination);
        uriBuilder.Host = destinationUri.Host;
        uriBuilder.Scheme = destinationUri.Scheme;
        uriBuilder.Port = destinationUri.Port;
        return uriBuilder.Uri.AbsoluteUri;
      }

      return originalUrl;
    }
  }
}
