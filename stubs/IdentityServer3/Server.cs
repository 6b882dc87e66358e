// Stand-in for IdentityServer3's OpenID Connect endpoints: discovery, keys, authorize (code + PKCE),
// login, token (authorization_code, refresh_token, client_credentials), userinfo, end session,
// revocation and introspection. Access and refresh tokens are reference handles held in memory.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using IdentityServer3.Core.Configuration;
using IdentityServer3.Core.Logging;
using IdentityServer3.Core.Models;
using IdentityServer3.Core.ViewModels;
using Microsoft.Owin;
using Microsoft.Owin.Security;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IdentityServer3.Core
{
    public class Grant
    {
        public string ClientId, RedirectUri, CodeChallenge, Nonce;
        public string[] Scopes;
        public ClaimsPrincipal Subject;
        public DateTime Expires;
    }

    /// <summary>Codes, access and refresh tokens of this process.</summary>
    public static class TokenStore
    {
        public static readonly ConcurrentDictionary<string, Grant> Codes = new ConcurrentDictionary<string, Grant>();
        /// <summary>
        /// Access tokens in this stub are always reference handles, while IdentityServer3 issues
        /// self-contained JWT access tokens unless a client is set to use reference tokens.
        /// </summary>
        public static readonly ConcurrentDictionary<string, Grant> AccessTokens = new ConcurrentDictionary<string, Grant>();
        public static readonly ConcurrentDictionary<string, Grant> RefreshTokens = new ConcurrentDictionary<string, Grant>();

        public static string NewHandle()
        {
            var bytes = new byte[32];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(bytes);
            return BitConverter.ToString(bytes).Replace("-", "");
        }

        public static Grant Find(ConcurrentDictionary<string, Grant> store, string handle)
        {
            Grant grant;
            return handle != null && store.TryGetValue(handle, out grant) && grant.Expires > DateTime.UtcNow ? grant : null;
        }
    }

    public class IdentityServerMiddleware : OwinMiddleware
    {
        private const string SessionCookie = "idsvr.session";
        private readonly IdentityServerOptions options_;
        private readonly ConcurrentDictionary<string, SignInMessage> signIns_ = new ConcurrentDictionary<string, SignInMessage>();

        public IdentityServerMiddleware(OwinMiddleware next, IdentityServerOptions options) : base(next) { options_ = options; }

        private static string BaseUrl(IOwinContext c) => c.Request.Uri.GetLeftPart(UriPartial.Authority) + c.Request.PathBase;
        private Client FindClient(string id) => options_.Factory.Clients.FirstOrDefault(c => c.Enabled && c.ClientId == id);

        public override async Task Invoke(IOwinContext context)
        {
            string path = context.Request.Path.TrimEnd('/').ToLowerInvariant();
            try
            {
                switch (path)
                {
                    case "/.well-known/openid-configuration": Json(context, Discovery(context)); return;
                    case "/.well-known/jwks": Json(context, Keys()); return;
                    case "/connect/token": await Token(context); return;
                    case "/connect/userinfo": await UserInfo(context); return;
                    case "/connect/revocation": Revoke(context); return;
                    case "/connect/introspect": Introspect(context); return;
                }
                if (!options_.ProtocolEndpointsOnly)
                {
                    switch (path)
                    {
                        case "/connect/authorize": Authorize(context); return;
                        case "/login": await Login(context); return;
                        case "/connect/endsession": await EndSession(context); return;
                        // This stub returns an empty page, while IdentityServer3 serves a script
                        // page that answers session-state checks from clients.
                        case "/connect/checksession": Html(context, "<html><body></body></html>"); return;
                    }
                }
            }
            catch (Exception e)
            {
                LogProvider.Log(LogLevel.Error, "IdentityServer " + path + " failed", e);
                Error(context, 500, "server_error");
                return;
            }
            await Next.Invoke(context);
        }

        private static void Json(IOwinContext c, object value, int status = 200)
        {
            c.Response.StatusCode = status;
            c.Response.ContentType = "application/json";
            c.Response.Headers.Set("Cache-Control", "no-store");
            c.Response.Write(JsonConvert.SerializeObject(value));
        }

        private static void Error(IOwinContext c, int status, string error) => Json(c, new { error }, status);

        private static void Html(IOwinContext c, string html)
        {
            c.Response.ContentType = "text/html; charset=utf-8";
            c.Response.Write(html);
        }

        private async Task Page(IOwinContext c, Task<Stream> view)
        {
            using (var reader = new StreamReader(await view))
                Html(c, await reader.ReadToEndAsync());
        }

        private Dictionary<string, object> Discovery(IOwinContext c)
        {
            string b = BaseUrl(c);
            var d = new Dictionary<string, object>
            {
                ["issuer"] = b, ["jwks_uri"] = b + "/.well-known/jwks",
                ["authorization_endpoint"] = b + "/connect/authorize", ["token_endpoint"] = b + "/connect/token",
                ["userinfo_endpoint"] = b + "/connect/userinfo", ["end_session_endpoint"] = b + "/connect/endsession",
                ["check_session_iframe"] = b + "/connect/checksession", ["revocation_endpoint"] = b + "/connect/revocation",
                ["introspection_endpoint"] = b + "/connect/introspect",
                ["scopes_supported"] = options_.Factory.Scopes.Select(s => s.Name).ToArray(),
                ["response_types_supported"] = new[] { "code" },
                ["grant_types_supported"] = new[] { "authorization_code", "refresh_token", "client_credentials" },
                ["code_challenge_methods_supported"] = new[] { "plain", "S256" },
                ["id_token_signing_alg_values_supported"] = new[] { "RS256" },
            };
            foreach (var entry in options_.DiscoveryOptions.CustomEntries)
                d[entry.Key] = entry.Value;
            return d;
        }

        private static string B64(byte[] data) => Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        private object Keys()
        {
            var p = options_.SigningCertificate.GetRSAPublicKey().ExportParameters(false);
            // The key entry here has no x5t or x5c members, while IdentityServer3 adds both from
            // the signing certificate.
            return new { keys = new[] { new { kty = "RSA", use = "sig", alg = "RS256", kid = options_.SigningCertificate.Thumbprint, n = B64(p.Modulus), e = B64(p.Exponent) } } };
        }

        private ClaimsPrincipal SessionUser(IOwinContext c)
        {
            var identity = DataProtector.UnprotectIdentity(c.Request.Cookie(SessionCookie));
            return identity == null ? null : new ClaimsPrincipal(identity);
        }

        private void Authorize(IOwinContext c)
        {
            var client = FindClient(c.Request.Query("client_id"));
            string redirectUri = c.Request.Query("redirect_uri");
            if (client == null || !client.RedirectUris.Contains(redirectUri))
            {
                // An unknown client or redirect URI gets a JSON error in this stub, while
                // IdentityServer3 renders its error page.
                Error(c, 400, "invalid_client");
                return;
            }
            string state = c.Request.Query("state");
            string Back(string query) => redirectUri + (redirectUri.Contains("?") ? "&" : "?") + query + (state == null ? "" : "&state=" + Uri.EscapeDataString(state));
            string challenge = c.Request.Query("code_challenge");
            if (c.Request.Query("response_type") != "code" || (client.Flow == Flows.AuthorizationCodeWithProofKey && challenge == null))
            {
                c.Response.Redirect(Back("error=invalid_request"));
                return;
            }
            var user = SessionUser(c);
            if (user == null)
            {
                string id = TokenStore.NewHandle();
                signIns_[id] = new SignInMessage { ClientId = client.ClientId, ReturnUrl = c.Request.Uri.PathAndQuery };
                c.Response.Redirect(BaseUrl(c) + "/login?signin=" + id);
                return;
            }
            if (c.Request.Query("code_challenge_method") == "S256" || challenge == null) { }
            else challenge = "plain:" + challenge;
            string code = TokenStore.NewHandle();
            // The requested scopes are stored as given, without the check against the client's
            // AllowedScopes that IdentityServer3 makes.
            TokenStore.Codes[code] = new Grant
            {
                ClientId = client.ClientId, RedirectUri = redirectUri, CodeChallenge = challenge, Nonce = c.Request.Query("nonce"),
                Scopes = (c.Request.Query("scope") ?? "").Split(' '), Subject = user, Expires = DateTime.UtcNow.AddMinutes(5)
            };
            c.Response.Redirect(Back("code=" + code));
        }

        private async Task Login(IOwinContext c)
        {
            SignInMessage message;
            string id = c.Request.Query("signin") ?? "";
            if (!signIns_.TryGetValue(id, out message))
            {
                Error(c, 400, "unknown sign-in request");
                return;
            }
            // This stub shows the page without calling the user service's PreAuthenticateAsync,
            // which IdentityServer3 calls before the login page, and it never lists external
            // providers.
            var model = new LoginViewModel { SiteName = options_.SiteName, LoginUrl = BaseUrl(c) + "/login?signin=" + id };
            if (c.Request.Method == "POST")
            {
                // This stub checks no anti-forgery token on the posted form, unlike
                // IdentityServer3's login page.
                var form = c.Request.ReadForm();
                var local = new LocalAuthenticationContext { UserName = form.ContainsKey("username") ? form["username"] : "", Password = form.ContainsKey("password") ? form["password"] : "", SignInMessage = message };
                await options_.Factory.UserService.Instance.AuthenticateLocalAsync(local);
                var post = new PostAuthenticationContext { SignInMessage = message, AuthenticateResult = local.AuthenticateResult };
                if (local.AuthenticateResult != null && !local.AuthenticateResult.IsError)
                    await options_.Factory.UserService.Instance.PostAuthenticateAsync(post);
                var result = post.AuthenticateResult;
                if (result != null && !result.IsError)
                {
                    signIns_.TryRemove(id, out message);
                    c.Response.AppendCookie(SessionCookie, DataProtector.ProtectIdentity((ClaimsIdentity)result.User.Identity, TimeSpan.FromHours(10)), null, c.Request.PathBase + "/");
                    c.Response.Redirect(message.ReturnUrl);
                    return;
                }
                model.Username = local.UserName;
                model.ErrorMessage = result?.ErrorMessage ?? "Invalid username or password";
            }
            await Page(c, options_.Factory.ViewService.Instance.Login(model, message));
        }

        private async Task EndSession(IOwinContext c)
        {
            var user = SessionUser(c);
            c.Response.DeleteCookie(SessionCookie, c.Request.PathBase + "/");
            string hint = c.Request.Query("id_token_hint");
            // This stub decodes the id_token_hint only to read its aud, while IdentityServer3
            // validates the token before using it.
            string clientId = hint == null ? null : (string)JObject.Parse(Encoding.UTF8.GetString(FromB64(hint.Split('.')[1])))["aud"];
            if (user != null)
                await options_.Factory.UserService.Instance.SignOutAsync(new Models.SignOutContext { Subject = user, ClientId = clientId });
            var client = FindClient(clientId);
            string back = c.Request.Query("post_logout_redirect_uri");
            if (client != null && back != null && client.PostLogoutRedirectUris.Contains(back))
            {
                c.Response.Redirect(back);
                return;
            }
            await Page(c, options_.Factory.ViewService.Instance.LoggedOut(new LoggedOutViewModel { SiteName = options_.SiteName, ClientName = client?.ClientName }, new SignOutMessage { ClientId = clientId }));
        }

        private static byte[] FromB64(string s)
        {
            s = s.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(s + new string('=', (4 - s.Length % 4) % 4));
        }

        /// <summary>The client named by Basic authentication or the form, when its secret matches.</summary>
        private Client AuthenticateClient(IOwinContext c, IDictionary<string, string> form)
        {
            string id = null, secret = null;
            string header = c.Request.GetHeader("Authorization");
            if (header != null && header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                string[] pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim())).Split(new[] { ':' }, 2);
                id = Uri.UnescapeDataString(pair[0]);
                secret = pair.Length > 1 ? Uri.UnescapeDataString(pair[1]) : "";
            }
            else if (form.ContainsKey("client_id"))
            {
                id = form["client_id"];
                secret = form.ContainsKey("client_secret") ? form["client_secret"] : "";
            }
            var client = FindClient(id);
            return client != null && client.HasSecret(secret) ? client : null;
        }

        private async Task Token(IOwinContext c)
        {
            var form = c.Request.Method == "POST" ? c.Request.ReadForm() : new Dictionary<string, string>();
            string F(string name) => form.ContainsKey(name) ? form[name] : null;
            var client = AuthenticateClient(c, form);
            if (client == null)
            {
                Error(c, 401, "invalid_client");
                return;
            }
            Grant grant;
            string reused = null;
            switch (F("grant_type"))
            {
                case "authorization_code":
                    if (!TokenStore.Codes.TryRemove(F("code") ?? "", out grant) || grant.Expires < DateTime.UtcNow || grant.ClientId != client.ClientId
                        || grant.RedirectUri != F("redirect_uri") || !VerifierMatches(grant.CodeChallenge, F("code_verifier")))
                    {
                        Error(c, 400, "invalid_grant");
                        return;
                    }
                    break;
                case "refresh_token":
                    reused = client.RefreshTokenUsage == TokenUsage.ReUse ? F("refresh_token") : null;
                    if (!(reused != null ? TokenStore.RefreshTokens.TryGetValue(reused, out grant) : TokenStore.RefreshTokens.TryRemove(F("refresh_token") ?? "", out grant))
                        || grant.Expires < DateTime.UtcNow || grant.ClientId != client.ClientId)
                    {
                        Error(c, 400, "invalid_grant");
                        return;
                    }
                    var active = new Models.IsActiveContext { Subject = grant.Subject, Client = client };
                    await options_.Factory.UserService.Instance.IsActiveAsync(active);
                    if (!active.IsActive)
                    {
                        Error(c, 400, "invalid_grant");
                        return;
                    }
                    grant.Nonce = null;
                    break;
                case "client_credentials":
                    if (client.Flow != Flows.ClientCredentials && !client.AllowClientCredentials)
                    {
                        Error(c, 400, "unauthorized_client");
                        return;
                    }
                    // This stub does not check the scopes against the client's AllowedScopes,
                    // which IdentityServer3 enforces for this grant.
                    grant = new Grant { ClientId = client.ClientId, Scopes = (F("scope") ?? "").Split(' ') };
                    break;
                default:
                    Error(c, 400, "unsupported_grant_type");
                    return;
            }
            var response = new Dictionary<string, object> { ["token_type"] = "Bearer", ["expires_in"] = client.AccessTokenLifetime };
            string access = TokenStore.NewHandle();
            TokenStore.AccessTokens[access] = new Grant { ClientId = client.ClientId, Scopes = grant.Scopes, Subject = grant.Subject, Expires = DateTime.UtcNow.AddSeconds(client.AccessTokenLifetime) };
            response["access_token"] = access;
            if (grant.Subject != null && grant.Scopes.Contains("offline_access"))
            {
                string refresh = reused ?? TokenStore.NewHandle();
                if (reused == null)
                    TokenStore.RefreshTokens[refresh] = new Grant { ClientId = client.ClientId, Scopes = grant.Scopes, Subject = grant.Subject, Expires = DateTime.UtcNow.AddSeconds(client.AbsoluteRefreshTokenLifetime) };
                response["refresh_token"] = refresh;
            }
            if (grant.Subject != null && grant.Scopes.Contains("openid"))
                response["id_token"] = await IdToken(c, client, grant);
            Json(c, response);
        }

        private static bool VerifierMatches(string challenge, string verifier)
        {
            if (challenge == null)
                return true;
            if (verifier == null)
                return false;
            if (challenge.StartsWith("plain:"))
                return challenge.Substring(6) == verifier;
            using (var sha = SHA256.Create())
                return B64(sha.ComputeHash(Encoding.ASCII.GetBytes(verifier))) == challenge;
        }

        private async Task<IEnumerable<Claim>> Profile(Grant grant, Client client, string caller)
        {
            // This stub asks for all claims, while IdentityServer3 asks only for the claim types
            // of the granted scopes.
            var context = new ProfileDataRequestContext { Subject = grant.Subject, Client = client, Caller = caller, AllClaimsRequested = true };
            await options_.Factory.UserService.Instance.GetProfileDataAsync(context);
            return context.IssuedClaims ?? new Claim[0];
        }

        private async Task<string> IdToken(IOwinContext c, Client client, Grant grant)
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var payload = new JObject { ["iss"] = BaseUrl(c), ["aud"] = client.ClientId, ["iat"] = now, ["nbf"] = now, ["exp"] = now + 300, ["sub"] = grant.Subject.FindFirst("sub").Value };
            foreach (var type in new[] { "auth_time", "idp", "amr" })
                if (grant.Subject.FindFirst(type) != null)
                    payload[type] = grant.Subject.FindFirst(type).Value;
            if (grant.Nonce != null)
                payload["nonce"] = grant.Nonce;
            foreach (var claim in (await Profile(grant, client, "ClaimsProviderIdentityToken")).Where(x => payload[x.Type] == null))
                payload[claim.Type] = claim.Value;
            string head = B64(Encoding.UTF8.GetBytes(new JObject { ["alg"] = "RS256", ["typ"] = "JWT", ["kid"] = options_.SigningCertificate.Thumbprint }.ToString(Formatting.None)));
            string body = B64(Encoding.UTF8.GetBytes(payload.ToString(Formatting.None)));
            using (var rsa = options_.SigningCertificate.GetRSAPrivateKey())
                return head + "." + body + "." + B64(rsa.SignData(Encoding.ASCII.GetBytes(head + "." + body), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
        }

        private async Task UserInfo(IOwinContext c)
        {
            string header = c.Request.GetHeader("Authorization") ?? "";
            var grant = header.StartsWith("Bearer ") ? TokenStore.Find(TokenStore.AccessTokens, header.Substring(7).Trim()) : null;
            // This stub accepts any live token that has a subject, while IdentityServer3 also
            // requires the openid scope.
            if (grant == null || grant.Subject == null)
            {
                c.Response.Headers.Set("WWW-Authenticate", "Bearer error=\"invalid_token\"");
                Error(c, 401, "invalid_token");
                return;
            }
            var result = new JObject { ["sub"] = grant.Subject.FindFirst("sub").Value };
            foreach (var claim in await Profile(grant, FindClient(grant.ClientId), "UserInfoEndpoint"))
                if (claim.Type != "sub")
                    result[claim.Type] = claim.Value;
            c.Response.ContentType = "application/json";
            c.Response.Write(result.ToString(Formatting.None));
        }

        private void Revoke(IOwinContext c)
        {
            var form = c.Request.ReadForm();
            var client = AuthenticateClient(c, form);
            if (client == null)
            {
                Error(c, 401, "invalid_client");
                return;
            }
            string token = form.ContainsKey("token") ? form["token"] : "";
            foreach (var store in new[] { TokenStore.AccessTokens, TokenStore.RefreshTokens })
            {
                Grant grant;
                if (store.TryGetValue(token, out grant) && grant.ClientId == client.ClientId)
                    store.TryRemove(token, out grant);
            }
            c.Response.StatusCode = 200;
        }

        private void Introspect(IOwinContext c)
        {
            var form = c.Request.ReadForm();
            // This stub authenticates the caller as a client, while IdentityServer3's
            // introspection endpoint authenticates a scope by its name and scope secret.
            if (AuthenticateClient(c, form) == null)
            {
                Error(c, 401, "invalid_client");
                return;
            }
            var grant = TokenStore.Find(TokenStore.AccessTokens, form.ContainsKey("token") ? form["token"] : null);
            Json(c, grant == null ? (object)new { active = false }
                : new { active = true, client_id = grant.ClientId, sub = grant.Subject?.FindFirst("sub")?.Value, scope = string.Join(" ", grant.Scopes) });
        }
    }
}

namespace IdentityServer3.Core.Validation
{
    public class ClientSecretValidationResult
    {
        public bool IsError { get; set; }
        public Client Client { get; set; }
    }

    /// <summary>
    /// Accepts a request that names a registered client with its secret (Basic authentication), or
    /// that carries a live access token issued to such a client.
    /// </summary>
    public class ClientSecretValidator
    {
        private readonly IEnumerable<Client> clients_;
        public ClientSecretValidator(IEnumerable<Client> clients) { clients_ = clients; }

        public Task<ClientSecretValidationResult> ValidateAsync(HttpRequestHeaders headers)
        {
            Client client = null;
            var auth = headers.Authorization;
            try
            {
                if (auth != null && auth.Scheme.Equals("Basic", StringComparison.OrdinalIgnoreCase))
                {
                    string[] pair = Encoding.UTF8.GetString(Convert.FromBase64String(auth.Parameter ?? "")).Split(new[] { ':' }, 2);
                    client = clients_.FirstOrDefault(c => c.Enabled && c.ClientId == Uri.UnescapeDataString(pair[0]) && pair.Length == 2 && c.HasSecret(Uri.UnescapeDataString(pair[1])));
                }
                else if (auth != null && auth.Scheme.Equals("Bearer", StringComparison.OrdinalIgnoreCase))
                {
                    var grant = TokenStore.Find(TokenStore.AccessTokens, auth.Parameter);
                    client = grant == null ? null : clients_.FirstOrDefault(c => c.Enabled && c.ClientId == grant.ClientId);
                }
            }
            catch (FormatException)
            {
            }
            return Task.FromResult(new ClientSecretValidationResult { IsError = client == null, Client = client });
        }
    }
}

namespace Owin
{
    public static class UseIdentityServerExtension
    {
        public static IAppBuilder UseIdentityServer(this IAppBuilder app, IdentityServerOptions options) =>
            app.Use(next => new IdentityServer3.Core.IdentityServerMiddleware(next, options));
    }
}
