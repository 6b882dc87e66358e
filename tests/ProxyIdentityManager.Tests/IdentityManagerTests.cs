/*
 * Drives the identity manager's IdentityServer3 pipeline in-process. Server builds the middleware
 * with in-memory clients and the product's user and view services, and Run feeds it a TestContext
 * and returns that same context holding the response. The tests cover the authorization-code flow,
 * token refusal, the site pipeline, the API controller, the redirect middleware and settings
 * parsing. The static constructor registers the single client in GlobalState before any test
 * reaches the server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using IdentityServer3.Core;
using IdentityServer3.Core.Configuration;
using IdentityServer3.Core.Models;
using IdentityServer3.Core.Services;
using IdentityServer3.Core.Services.Default;
using IdentityServer3.Core.Validation;
using Microsoft.Owin;
using Newtonsoft.Json.Linq;
using ProxyIdentityManager;
using ProxyIdentityManager.Controllers;
using Xunit;

public class IdentityManagerTests
{
    private const string Base = "https://localhost/pim/core";
    /// <summary>
    /// The only client. Its secret is stored as a SHA-256 hash, so requests send the plain secret,
    /// and client credentials are allowed for the site pipeline test.
    /// </summary>
    private static readonly Client WebConsole = new Client { ClientId = "proxy.gatewaysystem", ClientSecrets = { new Secret("key".Sha256()) }, RedirectUris = { "https://localhost/cb" }, AllowClientCredentials = true };

    static IdentityManagerTests()
    {
        // GlobalState's client list and validator are static and are read by the server, the site
        // pipeline and the API controller, so they are set once here.
        TestContext.Setup();
        GlobalState._clients = new List<Client> { WebConsole };
        GlobalState._clientValidator = new ClientSecretValidator(GlobalState._clients);
    }

    /// <summary>
    /// Lazy runs openssl at most once per test run, on first use. It creates a one-day self-signed
    /// RSA certificate, then a PKCS#12 file with an empty password that matches the empty password
    /// used to load it.
    /// </summary>
    private static readonly Lazy<X509Certificate2> Certificate = new Lazy<X509Certificate2>(() =>
    {
        string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "pim-tests-" + Guid.NewGuid().ToString("N"));
        System.IO.Directory.CreateDirectory(dir);
        // The two commands run in order in a fresh temporary directory, each waited for, because
        // the export reads the key and certificate the first command writes.
        foreach (string args in new[] { "req -x509 -newkey rsa:2048 -nodes -days 1 -subj /CN=test -keyout k.pem -out c.pem",
            "pkcs12 -export -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1 -passout pass: -inkey k.pem -in c.pem -out s.pfx" })
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("openssl", args) { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardError = true }).WaitForExit();
        return new X509Certificate2(System.IO.Path.Combine(dir, "s.pfx"), "", X509KeyStorageFlags.Exportable);
    });

    private static IdentityServerMiddleware Server()
    {
        var factory = new IdentityServerServiceFactory().UseInMemoryClients(GlobalState._clients).UseInMemoryScopes(new[] { new Scope { Name = "openid" } });
        factory.UserService = new Registration<IUserService>(new ProxyUserService());
        factory.ViewService = new Registration<IViewService>(new ProxyViewService(new DefaultViewServiceOptions(), new FileSystemWithEmbeddedFallbackViewLoader("none")));
        // The next middleware is null, so only requests the server answers itself can be run
        // through it.
        return new IdentityServerMiddleware(null, new IdentityServerOptions { SigningCertificate = Certificate.Value, Factory = factory });
    }

    private static async Task<TestContext> Run(IdentityServerMiddleware server, TestContext context, string sessionCookie = null)
    {
        // The session cookie set at sign-in must be sent back for the authorize step to see the
        // signed-in user.
        if (sessionCookie != null)
            context.RequestCookies["idsvr.session"] = sessionCookie;
        await server.Invoke(context);
        return context;
    }

    /// <summary>
    /// Builds HTTP Basic credentials: the Base64 of id:secret in UTF-8.
    /// </summary>
    private static string Basic(string id, string secret) => "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(id + ":" + secret));

    [Fact]
    public async Task SignInGivesCodeThenTokensThenUserInfo()
    {
        var server = Server();
        string verifier = "verifier-0123456789-0123456789-0123456789", challenge;
        using (var sha = SHA256.Create())
            challenge = Convert.ToBase64String(sha.ComputeHash(Encoding.ASCII.GetBytes(verifier))).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        string authorize = Base + "/connect/authorize?response_type=code&client_id=proxy.gatewaysystem&redirect_uri=" + HttpUtility.UrlEncode("https://localhost/cb")
            + "&scope=openid%20offline_access&state=s1&code_challenge=" + challenge + "&code_challenge_method=S256";

        // The first authorize request has no session, so it redirects to the login page, and that
        // address is reused for both posts.
        var toLogin = await Run(server, new TestContext("GET", authorize));
        string login = toLogin.ResponseHeaders["Location"];
        // A wrong password renders the login page again with the error message.
        var bad = await Run(server, new TestContext("POST", login, new Dictionary<string, string> { ["username"] = @"CORP\alice", ["password"] = "wrong" }));
        Assert.Contains("Invalid username or password", bad.Body.ToString());
        var signedIn = await Run(server, new TestContext("POST", login, new Dictionary<string, string> { ["username"] = @"CORP\alice", ["password"] = "pw" }));
        // Following the redirect with the session cookie lets authorize issue the code in the
        // callback's query.
        var coded = await Run(server, new TestContext("GET", "https://localhost" + signedIn.ResponseHeaders["Location"]), signedIn.ResponseCookies["idsvr.session"]);
        string code = HttpUtility.ParseQueryString(new Uri(coded.ResponseHeaders["Location"]).Query)["code"];

        // The code is exchanged with the same redirect URI and the plain verifier, while the
        // client authenticates with Basic credentials.
        var token = new TestContext("POST", Base + "/connect/token", new Dictionary<string, string> { ["grant_type"] = "authorization_code", ["code"] = code, ["redirect_uri"] = "https://localhost/cb", ["code_verifier"] = verifier });
        token.RequestHeaders["Authorization"] = Basic("proxy.gatewaysystem", "key");
        var tokens = JObject.Parse((await Run(server, token)).Body.ToString());
        // Requesting offline_access yields a refresh token, and the ID token is a JWT with three
        // dot-separated parts.
        Assert.NotNull(tokens["refresh_token"]);
        Assert.Equal(3, ((string)tokens["id_token"]).Split('.').Length);

        var userInfo = new TestContext("GET", Base + "/connect/userinfo");
        userInfo.RequestHeaders["Authorization"] = "Bearer " + tokens["access_token"];
        var claims = JObject.Parse((await Run(server, userInfo)).Body.ToString());
        // The user-info claims carry the user's SID as subject, the authority string and the group
        // SID.
        Assert.Equal("S-1", (string)claims["sub"]);
        Assert.Equal("CORP (corp.example.com)", (string)claims["PIMauthority"]);
        Assert.Equal("S-9", (string)claims["http://schemas.xmlsoap.org/ws/2005/05/identity/claims/groups"]);
    }

    [Fact]
    public async Task TokenWithoutTheVerifierIsRefused()
    {
        var server = Server();
        // The grant is placed straight into the code store with a challenge, skipping the sign-in
        // steps. Redeeming it without a code_verifier must give 400.
        TokenStore.Codes["c1"] = new Grant { ClientId = "proxy.gatewaysystem", RedirectUri = "https://localhost/cb", CodeChallenge = "x", Scopes = new[] { "openid" }, Expires = DateTime.UtcNow.AddMinutes(1) };
        var token = new TestContext("POST", Base + "/connect/token", new Dictionary<string, string> { ["grant_type"] = "authorization_code", ["code"] = "c1", ["redirect_uri"] = "https://localhost/cb" });
        token.RequestHeaders["Authorization"] = Basic("proxy.gatewaysystem", "key");
        Assert.Equal(400, (await Run(server, token)).StatusCode);
    }

    [Fact]
    public async Task ProtocolEndpointsInTheSitePipelineAnswerTheirOwn401()
    {
        var app = new Owin.AppBuilder();
        Startup.Join(app, new IdentityServerOptions { SigningCertificate = Certificate.Value, Factory = new IdentityServerServiceFactory().UseInMemoryClients(GlobalState._clients) }, "https://localhost/pim/", "key");
        // PathBase and Path are split so that the pipeline sees the site prefix with the token
        // endpoint under it.
        var token = new TestContext("POST", Base + "/connect/token", new Dictionary<string, string> { ["grant_type"] = "client_credentials" }) { PathBase = "/pim", Path = "/core/connect/token" };
        token.RequestHeaders["Authorization"] = Basic("proxy.gatewaysystem", "wrong");
        await app.Build(null).Invoke(token);
        // The authentication challenge runs after the pipeline, and the endpoint's own 401 with
        // invalid_client must survive it.
        Microsoft.Owin.Security.AuthenticationHandlers.Challenge(token);
        Assert.Equal(401, token.StatusCode);
        Assert.Contains("invalid_client", token.Body.ToString());
    }

    [Fact]
    public async Task ApiAnswersWithTheSecretAndRefusesAWrongOne()
    {
        var api = new PIMAPIController { Request = new HttpRequestMessage() };
        api.Request.Headers.Authorization = AuthenticationHeaderValue.Parse(Basic("proxy.gatewaysystem", "wrong"));
        // A wrong Basic secret gets an empty list rather than an error, and the right secret lists
        // the authority.
        Assert.Empty(await api.GetAccountAuthorities());
        api.Request.Headers.Authorization = AuthenticationHeaderValue.Parse(Basic("proxy.gatewaysystem", "key"));
        Assert.Contains("CORP (corp.example.com)", await api.GetAccountAuthorities());
    }

    [Fact]
    public async Task RedirectToRootOnlySendsOtherPathsHome()
    {
        var context = new TestContext("GET", "https://localhost/pim/core/x?y=1");
        // With a null next, the middleware must answer the path itself: here with a 307 to the
        // site root that drops the rest of the path and the query.
        await new ProxyRedirectToRootOnly(null).Invoke(context);
        Assert.Equal(307, context.StatusCode);
        Assert.Equal("https://localhost/pim/", context.ResponseHeaders["Location"]);
    }

    [Theory]
    [InlineData("203.0.113.7", "10.1.1.1", "10.1.1.1")]
    [InlineData("203.0.113.7, 10.2.2.2", "10.9.9.9", "203.0.113.7")]
    [InlineData(null, "10.1.1.1", "10.1.1.1")]
    public void ClientAddressSkipsTheTrustedDevice(string forwardedFor, string remote, string expected)
    {
        // Row one expects the remote address even though a forwarded value is present. Row two
        // expects the first forwarded entry, and row three the remote address when nothing is
        // forwarded.
        Assert.Equal(expected, GlobalState.EvaluateClientIpAddress(forwardedFor, remote));
    }

    [Fact]
    public void SettingsParseByUINameAndKeepDefaultsForBadValues()
    {
        var pim = new ProxyNameValuePairCollection { new ProxyNameValuePair("UseLocalDomain", "False"), new ProxyNameValuePair("ExternalLoginAllowed", "maybe"), new ProxyNameValuePair("IdentityManagerRoot", "https://h/pim/") };
        var network = new ProxyNameValuePairCollection { new ProxyNameValuePair("TrustedDeviceList", "10.0.0.1") };
        // Values are keyed by the names the settings UI uses, for example UseLocalDomain for
        // UseLocalDomainAuthentication. TrustedDeviceList is read from the network collection.
        var settings = SettingsModel.Parse(pim, network);
        Assert.False(settings.UseLocalDomainAuthentication);
        // "maybe" is not a boolean, so ExternalLoginAllowed keeps its default, which this
        // assertion expects to be true.
        Assert.True(settings.ExternalLoginAllowed);
        Assert.Equal("https://h/pim/", settings.IdentityManagerRoot);
        Assert.Equal("10.0.0.1", settings.TrustedDeviceList);
    }
}
