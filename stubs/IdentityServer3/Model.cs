// Stand-in for IdentityServer3: the service interfaces, contexts, models and options the identity manager uses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using IdentityServer3.Core.Models;
using IdentityServer3.Core.Services;
using IdentityServer3.Core.ViewModels;

namespace IdentityServer3.Core.Logging
{
    public enum LogLevel { Trace, Debug, Info, Warn, Error, Fatal }

    public delegate bool Logger(LogLevel logLevel, Func<string> messageFunc, Exception exception = null, params object[] formatParameters);

    public interface ILogProvider
    {
        Logger GetLogger(string name);
        IDisposable OpenNestedContext(string message);
        IDisposable OpenMappedContext(string key, string value);
    }

    public static class LogProvider
    {
        private static Logger logger_;
        public static void SetCurrentLogProvider(ILogProvider provider) => logger_ = provider?.GetLogger("IdentityServer3");
        public static void Log(LogLevel level, string message, Exception exception = null) => logger_?.Invoke(level, () => message, exception);
    }
}

namespace IdentityServer3.Core.Models
{
    /// <summary>
    /// Only these three flows exist in this stub, while IdentityServer3's Flows enum also has
    /// Implicit, Hybrid, ResourceOwner and Custom.
    /// </summary>
    public enum Flows { AuthorizationCode, AuthorizationCodeWithProofKey, ClientCredentials }
    /// <summary>ReUse: a refresh token stays valid after use; OneTimeOnly: each refresh replaces it.</summary>
    public enum TokenUsage { ReUse, OneTimeOnly }

    /// <summary>
    /// This stub holds only a value, while IdentityServer3's Secret also carries a type, a
    /// description and an expiration.
    /// </summary>
    public class Secret
    {
        public Secret(string value) { Value = value; }
        public string Value { get; set; }
    }

    public static class HashExtensions
    {
        /// <summary>
        /// This stub hashes a null or empty input as the empty string, while IdentityServer3's
        /// Sha256 returns an empty string for missing input.
        /// </summary>
        public static string Sha256(this string input)
        {
            using (var sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(input ?? "")));
        }
    }

    public class Client
    {
        public string ClientId { get; set; }
        public string ClientName { get; set; }
        public bool Enabled { get; set; } = true;
        /// <summary>
        /// A client here defaults to the proof-key code flow, while an IdentityServer3 client
        /// defaults to the implicit flow.
        /// </summary>
        public Flows Flow { get; set; } = Flows.AuthorizationCodeWithProofKey;
        /// <summary>Lets a code-flow client also take client_credentials tokens.</summary>
        public bool AllowClientCredentials { get; set; }
        public List<Secret> ClientSecrets { get; set; } = new List<Secret>();
        public List<string> RedirectUris { get; set; } = new List<string>();
        public List<string> PostLogoutRedirectUris { get; set; } = new List<string>();
        public List<string> AllowedScopes { get; set; } = new List<string>();
        public int AccessTokenLifetime { get; set; } = 3600;
        public int AbsoluteRefreshTokenLifetime { get; set; } = 2592000;
        public TokenUsage RefreshTokenUsage { get; set; } = TokenUsage.OneTimeOnly;

        public bool HasSecret(string secret) => ClientSecrets.Any(s => s.Value == secret.Sha256());
    }

    public class Scope
    {
        public string Name { get; set; }
        public List<string> Claims { get; set; } = new List<string>();
    }

    public class SignInMessage
    {
        public string ClientId { get; set; }
        public string ReturnUrl { get; set; }
    }

    public class SignOutMessage
    {
        public string ClientId { get; set; }
        public string ReturnUrl { get; set; }
    }

    public class AuthenticateResult
    {
        public AuthenticateResult(string errorMessage) { ErrorMessage = errorMessage; }

        public AuthenticateResult(string subject, string name, IEnumerable<Claim> claims = null, string identityProvider = "idsrv", string authenticationMethod = "password")
        {
            var all = new List<Claim> { new Claim("sub", subject), new Claim("name", name), new Claim("idp", identityProvider), new Claim("amr", authenticationMethod),
                new Claim("auth_time", DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString()) };
            all.AddRange((claims ?? new Claim[0]).Where(c => !all.Any(a => a.Type == c.Type)));
            User = new ClaimsPrincipal(new ClaimsIdentity(all, "idsrv", "name", "role"));
        }

        public ClaimsPrincipal User { get; }
        public string ErrorMessage { get; }
        public bool IsError => ErrorMessage != null;
    }

    public class PreAuthenticationContext { public SignInMessage SignInMessage { get; set; } public AuthenticateResult AuthenticateResult { get; set; } }
    public class LocalAuthenticationContext
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public SignInMessage SignInMessage { get; set; }
        public AuthenticateResult AuthenticateResult { get; set; }
    }
    public class ExternalAuthenticationContext { public SignInMessage SignInMessage { get; set; } public AuthenticateResult AuthenticateResult { get; set; } }
    public class PostAuthenticationContext { public SignInMessage SignInMessage { get; set; } public AuthenticateResult AuthenticateResult { get; set; } }
    public class SignOutContext { public ClaimsPrincipal Subject { get; set; } public string ClientId { get; set; } }
    public class IsActiveContext { public ClaimsPrincipal Subject { get; set; } public Client Client { get; set; } public bool IsActive { get; set; } = true; }

    public class ProfileDataRequestContext
    {
        public ClaimsPrincipal Subject { get; set; }
        public Client Client { get; set; }
        public string Caller { get; set; }
        public bool AllClaimsRequested { get; set; }
        public IEnumerable<string> RequestedClaimTypes { get; set; } = new string[0];
        public IEnumerable<Claim> IssuedClaims { get; set; } = new Claim[0];
    }
}

namespace IdentityServer3.Core.ViewModels
{
    public class LoginPageLink { public string Type { get; set; } public string Text { get; set; } public string Href { get; set; } }

    public class LoginViewModel
    {
        public string SiteName { get; set; }
        public string LoginUrl { get; set; }
        public string Username { get; set; }
        public string ErrorMessage { get; set; }
        public IEnumerable<LoginPageLink> ExternalProviders { get; set; } = new LoginPageLink[0];
    }

    public class LogoutViewModel { public string SiteName { get; set; } public string LogoutUrl { get; set; } }
    public class LoggedOutViewModel { public string SiteName { get; set; } public string RedirectUrl { get; set; } public string ClientName { get; set; } }
}

namespace IdentityServer3.Core.Extensions
{
    public static class PrincipalExtensions
    {
        public static string GetSubjectId(this ClaimsPrincipal principal) => principal?.FindFirst("sub")?.Value;
    }

    public static class ICacheExtensions
    {
        /// <summary>The cached item, else the one the getter makes (then cached; a null is not).</summary>
        public static async Task<T> GetAsync<T>(this ICache<T> cache, string key, Func<Task<T>> get) where T : class
        {
            T item = await cache.GetAsync(key);
            if (item == null)
            {
                item = await get();
                if (item != null)
                    await cache.SetAsync(key, item);
            }
            return item;
        }
    }
}

namespace IdentityServer3.Core.Services
{
    public interface IUserService
    {
        Task PreAuthenticateAsync(PreAuthenticationContext context);
        Task AuthenticateLocalAsync(LocalAuthenticationContext context);
        Task AuthenticateExternalAsync(ExternalAuthenticationContext context);
        Task PostAuthenticateAsync(PostAuthenticationContext context);
        Task SignOutAsync(SignOutContext context);
        Task GetProfileDataAsync(ProfileDataRequestContext context);
        Task IsActiveAsync(IsActiveContext context);
    }

    public interface ICache<T> where T : class
    {
        Task<T> GetAsync(string key);
        Task SetAsync(string key, T item);
    }

    public interface IViewService
    {
        Task<Stream> Login(LoginViewModel model, SignInMessage message);
        Task<Stream> Logout(LogoutViewModel model, SignOutMessage message);
        Task<Stream> LoggedOut(LoggedOutViewModel model, SignOutMessage message);
    }

    /// <summary>Loads the page frame the views are shown in; "{body}" marks where a view goes.</summary>
    public interface IViewLoader
    {
        Task<string> LoadAsync(string name);
    }
}

namespace IdentityServer3.Core.Services.Default
{
    public class DefaultViewServiceOptions
    {
        public List<string> Stylesheets { get; set; } = new List<string>();
    }

    /// <summary>The built-in frame; a file "templates/{name}.html" under the site overrides it.</summary>
    public class FileSystemWithEmbeddedFallbackViewLoader : IViewLoader
    {
        private readonly string directory_;
        public FileSystemWithEmbeddedFallbackViewLoader(string directory) { directory_ = directory; }

        public Task<string> LoadAsync(string name)
        {
            string file = Path.Combine(directory_, name + ".html");
            // When no file is found, the fallback is a bare frame with {title}, {styles} and
            // {body} markers rather than IdentityServer3's embedded page assets.
            return Task.FromResult(File.Exists(file) ? File.ReadAllText(file)
                : "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{title}</title>{styles}</head><body><div class=\"container\">{body}</div></body></html>");
        }
    }

    /// <summary>
    /// This stub builds each view as plain server-side HTML forms, while IdentityServer3's default
    /// view service serves a page that renders the model, passed to it as JSON, in the browser.
    /// </summary>
    public class DefaultViewService : IViewService
    {
        private readonly DefaultViewServiceOptions config_;
        private readonly IViewLoader viewLoader_;

        public DefaultViewService(DefaultViewServiceOptions config, IViewLoader viewLoader)
        {
            config_ = config;
            viewLoader_ = viewLoader;
        }

        private static string E(string s) => System.Net.WebUtility.HtmlEncode(s ?? "");

        private async Task<Stream> Render(string title, string body)
        {
            string page = (await viewLoader_.LoadAsync("page")).Replace("{title}", E(title)).Replace("{body}", body)
                .Replace("{styles}", string.Concat(config_.Stylesheets.Select(s => "<link rel=\"stylesheet\" href=\"" + E(s) + "\">")));
            return new MemoryStream(new UTF8Encoding(false).GetBytes(page));
        }

        public virtual Task<Stream> Login(LoginViewModel model, SignInMessage message) => Render(model.SiteName,
            "<h1>" + E(model.SiteName) + "</h1>" + (model.ErrorMessage == null ? "" : "<p class=\"error\" id=\"error\">" + E(model.ErrorMessage) + "</p>")
            + "<form method=\"post\" action=\"" + E(model.LoginUrl) + "\"><label>User name <input id=\"username\" name=\"username\" value=\"" + E(model.Username) + "\"></label>"
            + "<label>Password <input id=\"password\" name=\"password\" type=\"password\"></label><button id=\"signin\" type=\"submit\">Sign in</button></form>"
            + string.Concat(model.ExternalProviders.Select(p => "<p><a href=\"" + E(p.Href) + "\">" + E(p.Text) + "</a></p>")));

        public virtual Task<Stream> Logout(LogoutViewModel model, SignOutMessage message) => Render(model.SiteName,
            "<p>Sign out?</p><form method=\"post\" action=\"" + E(model.LogoutUrl) + "\"><button type=\"submit\">Yes</button></form>");

        public virtual Task<Stream> LoggedOut(LoggedOutViewModel model, SignOutMessage message) => Render(model.SiteName,
            "<p>You are now signed out.</p>" + (model.RedirectUrl == null ? "" : "<p><a href=\"" + E(model.RedirectUrl) + "\">Return to " + E(model.ClientName) + "</a></p>"));
    }
}

namespace IdentityServer3.Core.Configuration
{
    /// <summary>
    /// This stub only wraps a ready instance, while IdentityServer3's registrations can also name a
    /// type or a factory function.
    /// </summary>
    public class Registration<T> where T : class
    {
        public Registration(T instance) { Instance = instance; }
        public T Instance { get; }
    }

    public class IdentityServerServiceFactory
    {
        public Registration<IUserService> UserService { get; set; }
        public Registration<IViewService> ViewService { get; set; }
        public List<Client> Clients { get; } = new List<Client>();
        public List<Scope> Scopes { get; } = new List<Scope>();

        /// <summary>
        /// Each call here appends to the list, so clients from two calls add up, while
        /// IdentityServer3 replaces the client store registration.
        /// </summary>
        public IdentityServerServiceFactory UseInMemoryClients(IEnumerable<Client> clients) { Clients.AddRange(clients); return this; }
        public IdentityServerServiceFactory UseInMemoryScopes(IEnumerable<Scope> scopes) { Scopes.AddRange(scopes); return this; }
    }

    public class DiscoveryOptions
    {
        public Dictionary<string, object> CustomEntries { get; } = new Dictionary<string, object>();
    }

    public class IdentityServerOptions
    {
        public string SiteName { get; set; } = "IdentityServer3";
        public X509Certificate2 SigningCertificate { get; set; }
        public IdentityServerServiceFactory Factory { get; set; }
        public DiscoveryOptions DiscoveryOptions { get; } = new DiscoveryOptions();
        /// <summary>Serve only discovery and the /connect endpoints (for a second mount point).</summary>
        public bool ProtocolEndpointsOnly { get; set; }
    }
}
