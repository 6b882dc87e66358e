/*
 * Builds the OWIN pipeline once at startup. It reads the settings and the PIM API key from the
 * database, loads or creates the signing certificate, and registers two clients that share the
 * key's hash as their secret. It then configures IdentityServer with a caching user service,
 * file-or-embedded views and extra discovery entries, and Join wires the middleware. Its results
 * go into GlobalState for the rest of the site. Any exception is stored, and only the root-only
 * redirect middleware is added. The settings hash is recorded last, so the database-change check
 * stays off unless startup fully succeeded.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Security.Claims;
using System.Security.Cryptography.X509Certificates;
using System.Web.Hosting;
using IdentityServer3.Core.Configuration;
using IdentityServer3.Core.Models;
using IdentityServer3.Core.Services;
using IdentityServer3.Core.Services.Default;
using IdentityServer3.Core.Validation;
using Microsoft.Owin;
using Microsoft.Owin.Security.Cookies;
using Microsoft.Owin.Security.OpenIdConnect;
using Owin;

[assembly: OwinStartup(typeof(ProxyIdentityManager.Startup))]

namespace ProxyIdentityManager
{
    /// <summary>
    /// Reads the settings from the database, registers the clients (the web console and this site's
    /// own logon broker, both with the PIM API key as secret), mounts IdentityServer at /core and the
    /// request filters. Any failure leaves the site showing only its home page with the reason.
    /// </summary>
    public class Startup
    {
        /// <summary>
        /// LogonClientId must be the same in the client registration and in the OpenID Connect
        /// middleware in Join, or this site's own sign-in is rejected.
        /// </summary>
        public const string WebConsoleClientId = "proxy.gatewaysystem", LogonClientId = "proxy.identitymanager";

        public void Configuration(IAppBuilder app)
        {
            // This runs outside the try block, so IdentityServer logging is wired even when
            // startup fails.
            IdentityServer3.Core.Logging.LogProvider.SetCurrentLogProvider(LogManager.GetILogProvider("IdentityServer", "IDSVR"));
            try
            {
                // The 30-minute span is the window PruneUnneededBadPasswordEntries keeps failures
                // for.
                GlobalState._badPasswordManager = new BadPasswordManager(TimeSpan.FromMinutes(30));
                SettingsModel settings = SettingsModel.Parse(Database.GetAllPIMSettings(), Database.GetNetworkConfig());
                // This is stored before validation, so it is set even when the root check below
                // throws.
                GlobalState.StartupConfiguration = settings;
                if (string.IsNullOrEmpty(settings.IdentityManagerRoot))
                    throw new ConfigurationErrorsException("The PIM setting IdentityManagerRoot is not set");
                string root = settings.IdentityManagerRoot.TrimEnd('/') + "/";
                GlobalState.SigningCertificate = LoadSigningCertificate();
                string apiKey = Database.GetPIMAPIKey();
                if (apiKey.Length == 0)
                    throw new ConfigurationErrorsException("No PIM API key is registered for the identity manager component");

                var redirectURIs = new List<string>();
                var postLogoutRedirectURIs = new List<string>();
                // The registered URIs go only to the web console client. The logon client accepts
                // just its own two URIs under root.
                Database.GetRegisteredApplicationURIs(ref redirectURIs, ref postLogoutRedirectURIs);
                // This one list is shared by both clients and is also turned into the in-memory
                // scope definitions.
                var scopes = new List<string> { "openid", "profile", "email", "offline_access", "api.identity" };
                // The clients store the SHA-256 of the API key, while Join's OpenID Connect
                // middleware sends the raw key as ClientSecret. Only the web console client may
                // use client credentials, and its refresh tokens are reused rather than replaced.
                GlobalState._clients = new List<Client>
                {
                    new Client { ClientId = WebConsoleClientId, ClientName = "Web Console", ClientSecrets = { new Secret(apiKey.Sha256()) },
                        RedirectUris = redirectURIs, PostLogoutRedirectUris = postLogoutRedirectURIs, AllowedScopes = scopes, AllowClientCredentials = true,
                        RefreshTokenUsage = TokenUsage.ReUse },
                    new Client { ClientId = LogonClientId, ClientName = "Identity Manager", ClientSecrets = { new Secret(apiKey.Sha256()) },
                        RedirectUris = { root + "signin-oidc" }, PostLogoutRedirectUris = { root + "logon/logoutsuccess" }, AllowedScopes = scopes },
                };
                // The validator checks against the same client list object that IdentityServer
                // uses.
                GlobalState._clientValidator = new ClientSecretValidator(GlobalState._clients);

                var factory = new IdentityServerServiceFactory()
                    .UseInMemoryClients(GlobalState._clients)
                    .UseInMemoryScopes(scopes.ConvertAll(s => new Scope { Name = s }));
                // ProxyUserService is wrapped by the caching service, with a cache of claim sets
                // given a five-minute span.
                factory.UserService = new Registration<IUserService>(new ProxyCachingUserService(new ProxyUserService(), new ProxyDefaultCache<IEnumerable<Claim>>(TimeSpan.FromMinutes(5))));
                // Views come from the "templates" folder under the application path, with embedded
                // views as fallback. When the physical path is null, "templates" resolves relative
                // to the current directory.
                factory.ViewService = new Registration<IViewService>(new ProxyViewService(new DefaultViewServiceOptions(),
                    new FileSystemWithEmbeddedFallbackViewLoader(Path.Combine(HostingEnvironment.ApplicationPhysicalPath ?? "", "templates"))));
                var options = new IdentityServerOptions { SiteName = "Proxy Identity Manager", SigningCertificate = GlobalState.SigningCertificate, Factory = factory };
                var entries = options.DiscoveryOptions.CustomEntries;
                // These custom entries appear in the discovery document that the web console
                // reads.
                entries["PIMOperationMode"] = settings.UseLocalDomainAuthentication ? "domain" : "azure";
                entries["PIMSignonURL"] = root + "logon/logon";
                entries["PIMSignonCompleteURL"] = root + "logon/logonsuccess";
                entries["PIMSignonCookie"] = ".PROXYCredentials";
                entries["PIMSignonWindowSize"] = "600,720";
                // bool.ToString gives "True" or "False".
                entries["PIMPreferUPNname"] = settings.PreferUPNname.ToString();
                entries["PIMRequireLDAPS"] = settings.RequireLDAPS.ToString();

                Join(app, options, root, apiKey);
                // CanCallDatabaseChangeCheck returns false until a hash is recorded, so skipping
                // this leaves change detection off.
                if (MvcApplication.State != null)
                    SiteManager.RecordSettingsHash(MvcApplication.State, SiteManager.ComputeSettingsHash());
                LogManager.PrxLog.WriteInfo("Startup: identity manager ready at {0}", root);
            }
            catch (Exception e)
            {
                GlobalState.StartupException = e;
                LogManager.PrxLog.WriteError("Startup failed; only the home page is served");
                LogManager.PrxLog.WriteException(e);
                // After a failure, no IdentityServer, cookie or sign-in middleware is added.
                app.Use<ProxyRedirectToRootOnly>();
            }
        }

        /// <summary>
        /// The request pipeline: the request filters, IdentityServer (whose protocol endpoints answer for themselves), then
        /// this site's own sign-in at IdentityServer for the pages behind it.
        /// </summary>
        public static void Join(IAppBuilder app, IdentityServerOptions options, string root, string apiKey)
        {
            // The filters come first, so they run on every request, including /core and the root
            // protocol endpoints.
            app.Use<ProxyRedirectIfExternalAccessDenied>();
            app.Use<ProxyRedirectToCannonicalURLClass>();
            // Join's OpenID Connect middleware uses root + "core" as its Authority, which points
            // at this mapping.
            app.Map("/core", core => core.UseIdentityServer(options));
            // The PIM interface library addresses the protocol endpoints from the site root (/pim/connect/token), and the
            // web console signs in through the discovery document there (/pim/.well-known/openid-configuration).
            app.UseIdentityServer(options);
            // The OpenID Connect middleware's SignInAsAuthenticationType must equal this
            // AuthenticationType "Cookies" for the signed-in identity to be kept in this cookie.
            app.UseCookieAuthentication(new CookieAuthenticationOptions { AuthenticationType = "Cookies", CookieName = ".PIM.Session", ExpireTimeSpan = TimeSpan.FromMinutes(30) });
            app.UseOpenIdConnectAuthentication(new OpenIdConnectAuthenticationOptions
            {
                Authority = root + "core", ClientId = LogonClientId, ClientSecret = apiKey, RedirectUri = root + "signin-oidc",
                PostLogoutRedirectUri = root + "logon/logoutsuccess", Scope = "openid profile email offline_access", SignInAsAuthenticationType = "Cookies"
            });
            // This is added after the cookie and sign-in middleware, so it runs after them on each
            // request.
            app.Use<ProxyAutoLogoutOnPostHandler>();
        }

        /// <summary>The PKCS#12 file named by the app setting SigningCertificateFile, made first when missing.</summary>
        private static X509Certificate2 LoadSigningCertificate()
        {
            string file = ConfigurationManager.AppSettings["SigningCertificateFile"];
            if (string.IsNullOrEmpty(file))
                throw new ConfigurationErrorsException("The app setting SigningCertificateFile is not set");
            // A relative setting is resolved against the application base directory. An absolute
            // one stays as it is, because Path.Combine keeps a rooted second path.
            file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);
            // A certificate is created only when the file is missing, and a false result from the
            // helper stops startup.
            if (!File.Exists(file) && !ProxyOnDemandManagerHelper.CreateIdentityManagerSigningCert())
                throw new InvalidOperationException("The signing certificate could not be created");
            // MachineKeySet keeps the private key in the machine key store rather than in the
            // process user's profile.
            return new X509Certificate2(file, "", X509KeyStorageFlags.Exportable | X509KeyStorageFlags.MachineKeySet);
        }
    }
}
