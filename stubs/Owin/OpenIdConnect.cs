// Stand-in for Microsoft.Owin.Security.OpenIdConnect: signs users in at an OpenID Connect provider
// with the authorization code flow and PKCE, keeps the tokens as claims, and signs out there.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Owin.Security.OpenIdConnect;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.Owin.Security.OpenIdConnect
{
    public partial class OpenIdConnectAuthenticationOptions
    {
        public string AuthenticationType { get; set; } = "OpenIdConnect";
        public string Authority { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string RedirectUri { get; set; }
        public string PostLogoutRedirectUri { get; set; }
        public string Scope { get; set; } = "openid profile";
        public string SignInAsAuthenticationType { get; set; } = "Cookies";
    }

    public class OpenIdConnectAuthenticationMiddleware : OwinMiddleware, IAuthenticationHandler
    {
        private const string StateCookie = "OpenIdConnect.state", SignOutKey = "oidc.SignOut";
        private readonly OpenIdConnectAuthenticationOptions options_;
        private JObject discovery_;
        private static readonly HttpClient http_ = new HttpClient();

        public OpenIdConnectAuthenticationMiddleware(OwinMiddleware next, OpenIdConnectAuthenticationOptions options) : base(next)
        {
            options_ = options;
            AuthenticationHandlers.All.Add(this);
        }

        public string AuthenticationType => options_.AuthenticationType;

        /// <summary>
        /// The discovery document is fetched once per middleware and never refreshed; Katana
        /// reloads its configuration periodically.
        /// </summary>
        private JObject Discovery => discovery_ ?? (discovery_ = JObject.Parse(
            http_.GetStringAsync(options_.Authority.TrimEnd('/') + "/.well-known/openid-configuration").GetAwaiter().GetResult()));

        private static string Random() => Base64Url(Guid.NewGuid().ToByteArray().Concat(Guid.NewGuid().ToByteArray()).ToArray());
        public static string Base64Url(byte[] data) => Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        public static byte[] FromBase64Url(string text)
        {
            string s = text.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(s + new string('=', (4 - s.Length % 4) % 4));
        }

        public override async Task Invoke(IOwinContext context)
        {
            AuthenticationHandlers.Reached(context, this);
            var redirect = new Uri(options_.RedirectUri);
            if (!context.Request.Uri.AbsolutePath.Equals(redirect.AbsolutePath, StringComparison.OrdinalIgnoreCase))
            {
                await Next.Invoke(context);
                return;
            }
            var values = context.Request.Method == "POST" ? context.Request.ReadForm() : new Dictionary<string, string>();
            string Get(string name) => values.ContainsKey(name) ? values[name] : context.Request.Query(name);
            var state = JsonConvert.DeserializeObject<Dictionary<string, string>>(DataProtector.Unprotect(context.Request.Cookie(StateCookie) ?? "") ?? "{}");
            if (Get("code") == null || !state.ContainsKey("state") || state["state"] != Get("state"))
            {
                context.Response.StatusCode = 400;
                context.Response.Write("OpenID Connect sign-in failed: " + (Get("error") ?? "invalid state"));
                return;
            }
            context.Response.DeleteCookie(StateCookie, "/");

            var request = new HttpRequestMessage(HttpMethod.Post, (string)Discovery["token_endpoint"])
            {
                Content = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    ["grant_type"] = "authorization_code", ["code"] = Get("code"),
                    ["redirect_uri"] = options_.RedirectUri, ["code_verifier"] = state["verifier"]
                })
            };
            // The client authenticates with HTTP Basic here; Katana sends client_id and
            // client_secret in the form body of the token request.
            request.Headers.Authorization = new AuthenticationHeaderValue("Basic",
                Convert.ToBase64String(Encoding.UTF8.GetBytes(Uri.EscapeDataString(options_.ClientId) + ":" + Uri.EscapeDataString(options_.ClientSecret ?? ""))));
            var response = await http_.SendAsync(request);
            var tokens = JObject.Parse(await response.Content.ReadAsStringAsync());
            if (!response.IsSuccessStatusCode)
                throw new InvalidOperationException("OpenID Connect token request failed: " + tokens);

            var claims = ValidateIdToken((string)tokens["id_token"], state["nonce"]);
            var identity = new ClaimsIdentity(options_.SignInAsAuthenticationType, "name", "role");
            identity.AddClaims(claims.Where(c => !new[] { "iss", "aud", "exp", "iat", "nbf", "nonce", "at_hash", "c_hash", "auth_time", "amr", "idp" }.Contains(c.Type)));
            // Tokens become claims of the identity; Katana does not add them as claims but, with
            // SaveTokens, keeps them in the ticket's properties.
            foreach (var name in new[] { "access_token", "refresh_token", "id_token" })
                if (tokens[name] != null)
                    identity.AddClaim(new Claim(name, (string)tokens[name]));
            context.Authentication.SignIn(identity);
            context.Response.Redirect(state["returnUrl"]);
        }

        /// <summary>Checks the id_token's RS256 signature against the provider's keys, its issuer, audience, nonce and lifetime.</summary>
        private IEnumerable<Claim> ValidateIdToken(string idToken, string nonce)
        {
            string[] parts = idToken.Split('.');
            var header = JObject.Parse(Encoding.UTF8.GetString(FromBase64Url(parts[0])));
            var payload = JObject.Parse(Encoding.UTF8.GetString(FromBase64Url(parts[1])));
            var keys = JObject.Parse(http_.GetStringAsync((string)Discovery["jwks_uri"]).GetAwaiter().GetResult());
            var key = keys["keys"].First(k => header["kid"] == null || (string)k["kid"] == (string)header["kid"]);
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.ImportParameters(new RSAParameters { Modulus = FromBase64Url((string)key["n"]), Exponent = FromBase64Url((string)key["e"]) });
                if (!rsa.VerifyData(Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]), "SHA256", FromBase64Url(parts[2])))
                    throw new SecurityException("id_token signature is invalid");
            }
            // Expiry is compared with no clock skew, whereas Katana's token validation allows five
            // minutes by default.
            if ((string)payload["iss"] != (string)Discovery["issuer"] || (string)payload["aud"] != options_.ClientId
                || (string)payload["nonce"] != nonce || DateTimeOffset.FromUnixTimeSeconds((long)payload["exp"]) < DateTimeOffset.UtcNow)
                throw new SecurityException("id_token is not valid for this client");
            return payload.Properties().SelectMany(p => p.Value is JArray a ? a.Select(v => new Claim(p.Name, (string)v)) : new[] { new Claim(p.Name, (string)p.Value) });
        }

        public void SignIn(IOwinContext context, ClaimsIdentity identity) { }

        public void SignOut(IOwinContext context)
        {
            context.Environment[SignOutKey] = (context.Request.User as ClaimsPrincipal)?.FindFirst("id_token")?.Value ?? "";
        }

        public bool Challenge(IOwinContext context)
        {
            if (context.Environment.ContainsKey(SignOutKey))
            {
                string url = (string)Discovery["end_session_endpoint"] + "?id_token_hint=" + Uri.EscapeDataString((string)context.Environment[SignOutKey]);
                if (options_.PostLogoutRedirectUri != null)
                    url += "&post_logout_redirect_uri=" + Uri.EscapeDataString(options_.PostLogoutRedirectUri);
                context.Response.Redirect(url);
                return true;
            }
            if (context.Response.StatusCode != 401)
                return false;
            // State, verifier, nonce and return URL all travel in one protected cookie, and the
            // state parameter is a bare random value; Katana puts the protected properties in the
            // state parameter and the nonce in a cookie of its own.
            string verifier = Random(), nonce = Random(), stateValue = Random();
            context.Response.AppendCookie(StateCookie, DataProtector.Protect(JsonConvert.SerializeObject(new Dictionary<string, string>
            {
                ["state"] = stateValue, ["verifier"] = verifier, ["nonce"] = nonce, ["returnUrl"] = context.Request.Uri.PathAndQuery
            })), null, "/");
            string challenge;
            using (var sha = SHA256.Create())
                challenge = Base64Url(sha.ComputeHash(Encoding.ASCII.GetBytes(verifier)));
            context.Response.Redirect((string)Discovery["authorization_endpoint"] + "?response_type=code"
                + "&client_id=" + Uri.EscapeDataString(options_.ClientId) + "&redirect_uri=" + Uri.EscapeDataString(options_.RedirectUri)
                + "&scope=" + Uri.EscapeDataString(options_.Scope) + "&state=" + stateValue + "&nonce=" + nonce
                + "&code_challenge=" + challenge + "&code_challenge_method=S256");
            return true;
        }
    }

    public class SecurityException : Exception
    {
        public SecurityException(string message) : base(message) { }
    }
}

namespace Owin
{
    public static class OpenIdConnectAuthenticationExtensions
    {
        public static IAppBuilder UseOpenIdConnectAuthentication(this IAppBuilder app, OpenIdConnectAuthenticationOptions options) =>
            app.Use(next => new OpenIdConnectAuthenticationMiddleware(next, options));
    }
}
