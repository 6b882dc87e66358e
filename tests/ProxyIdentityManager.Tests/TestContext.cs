/*
 * An in-memory OWIN context for tests, which also acts as its own request, response and header
 * dictionary. The static Setup writes a small directory file to the temp folder, points
 * PROXY_DIRECTORY_FILE at it and installs fixed startup settings in GlobalState. The constructor
 * takes a method, a URL and an optional form. Request and response reads are served from public
 * dictionaries, and the response is recorded into other dictionaries and a StringWriter so tests
 * can inspect it afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Principal;
using Microsoft.Owin;
using Microsoft.Owin.Security;
using ProxyIdentityManager;

/// <summary>An OWIN context held in memory, and the settings and directory the tests run with.</summary>
public class TestContext : IOwinContext, IOwinRequest, IOwinResponse, IHeaderDictionary
{
    /// <summary>
    /// Every call overwrites the same temp file, so repeated calls leave the same domain, user and
    /// group lines in place.
    /// </summary>
    public static void Setup()
    {
        string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "pim-tests-directory.txt");
        File.WriteAllLines(file, new[] { "domain|CORP|corp.example.com", "user|CORP|alice|pw|Alice Example|alice@corp.example.com|S-1|Admins", "group|CORP|Admins|Admins|S-9" });
        System.Environment.SetEnvironmentVariable("PROXY_DIRECTORY_FILE", file);
        GlobalState.StartupConfiguration = new SettingsModel { IdentityManagerRoot = "https://localhost/pim/", LocalNetworkAddresses = "10.0.0.0/8", TrustedDeviceList = "10.9.9.9" };
    }

    public TestContext(string method, string url, IDictionary<string, string> form = null)
    {
        Method = method;
        Uri = new Uri(url);
        PathBase = "/pim/core";
        Path = Uri.AbsolutePath.Substring(PathBase.Length);
        // A missing form becomes an empty dictionary, so ReadForm never returns null.
        form_ = form ?? new Dictionary<string, string>();
    }

    private readonly IDictionary<string, string> form_;
    public Dictionary<string, string> RequestHeaders = new Dictionary<string, string>(), RequestCookies = new Dictionary<string, string>();
    public Dictionary<string, string> ResponseHeaders = new Dictionary<string, string>(), ResponseCookies = new Dictionary<string, string>();
    public StringWriter Body = new StringWriter();

    public IOwinRequest Request => this;
    public IOwinResponse Response => this;
    /// <summary>
    /// No authentication manager is offered; Authentication is always null.
    /// </summary>
    public IAuthenticationManager Authentication => null;
    public IDictionary<string, object> Environment { get; } = new Dictionary<string, object>();
    public string Method { get; }
    public Uri Uri { get; }
    public string PathBase { get; set; }
    public string Path { get; set; }
    public string RemoteIpAddress => "127.0.0.1";
    public IPrincipal User { get; set; }
    /// <summary>
    /// Missing request headers, query keys and cookies all read as null.
    /// </summary>
    public string GetHeader(string name) => RequestHeaders.TryGetValue(name, out var v) ? v : null;
    public string Query(string name) => System.Web.HttpUtility.ParseQueryString(Uri.Query)[name];
    public string Cookie(string name) => RequestCookies.TryGetValue(name, out var v) ? v : null;
    public IDictionary<string, string> ReadForm() => form_;
    public int StatusCode { get; set; } = 200;
    public IHeaderDictionary Headers => this;
    public string ContentType { get; set; }
    public void Write(string text) => Body.Write(text);
    public void Set(string name, string value) => ResponseHeaders[name] = value;
    /// <summary>
    /// A redirect records status 302 and a Location response header.
    /// </summary>
    public void Redirect(string location) { StatusCode = 302; Set("Location", location); }
    /// <summary>
    /// The expiry and path are dropped, and a later cookie with the same name replaces the earlier
    /// value.
    /// </summary>
    public void AppendCookie(string name, string value, DateTime? expires, string path) => ResponseCookies[name] = value;
    /// <summary>
    /// Deleting a cookie leaves its name in ResponseCookies with an empty value; the entry is not
    /// removed.
    /// </summary>
    public void DeleteCookie(string name, string path) => ResponseCookies[name] = "";
}
