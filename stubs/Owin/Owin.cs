// Stand-in for Owin/Microsoft.Owin (Katana): an OWIN-style middleware pipeline run on System.Web.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Web;
using Microsoft.Owin;
using Microsoft.Owin.Security;

namespace Owin
{
    public interface IAppBuilder
    {
        IDictionary<string, object> Properties { get; }
        IAppBuilder Use(Func<OwinMiddleware, OwinMiddleware> factory);
    }

    public class AppBuilder : IAppBuilder
    {
        private readonly List<Func<OwinMiddleware, OwinMiddleware>> factories_ = new List<Func<OwinMiddleware, OwinMiddleware>>();
        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        public IAppBuilder Use(Func<OwinMiddleware, OwinMiddleware> factory)
        {
            factories_.Add(factory);
            return this;
        }

        /// <summary>The pipeline in registration order, ending in the given middleware.</summary>
        public OwinMiddleware Build(OwinMiddleware last)
        {
            OwinMiddleware next = last;
            for (int i = factories_.Count - 1; i >= 0; i--)
                next = factories_[i](next);
            return next;
        }
    }

    public static class AppBuilderExtensions
    {
        public static IAppBuilder Use<T>(this IAppBuilder app, params object[] args) where T : OwinMiddleware =>
            app.Use(next => (OwinMiddleware)Activator.CreateInstance(typeof(T), new object[] { next }.Concat(args).ToArray()));

        /// <summary>Requests under pathMatch ("/core") run the branch; its path then excludes the prefix.</summary>
        public static IAppBuilder Map(this IAppBuilder app, string pathMatch, Action<IAppBuilder> configuration)
        {
            var branch = new AppBuilder();
            configuration(branch);
            return app.Use(next => new MapMiddleware(next, pathMatch, branch.Build(new NotFoundMiddleware())));
        }

        private class MapMiddleware : OwinMiddleware
        {
            private readonly string path_;
            private readonly OwinMiddleware branch_;
            public MapMiddleware(OwinMiddleware next, string path, OwinMiddleware branch) : base(next) { path_ = path.TrimEnd('/'); branch_ = branch; }

            public override Task Invoke(IOwinContext context)
            {
                string path = context.Request.Path;
                if (!path.Equals(path_, StringComparison.OrdinalIgnoreCase) && !path.StartsWith(path_ + "/", StringComparison.OrdinalIgnoreCase))
                    return Next.Invoke(context);
                // PathBase and Path stay changed after the branch returns; Katana's map middleware
                // restores them afterwards.
                context.Request.PathBase += path_;
                context.Request.Path = path.Substring(path_.Length);
                return branch_.Invoke(context);
            }
        }

        private class NotFoundMiddleware : OwinMiddleware
        {
            public NotFoundMiddleware() : base(null) { }
            public override Task Invoke(IOwinContext context)
            {
                context.Response.StatusCode = 404;
                return Task.FromResult(0);
            }
        }
    }
}

namespace Microsoft.Owin
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public class OwinStartupAttribute : Attribute
    {
        public OwinStartupAttribute(Type startupType) { StartupType = startupType; }
        public Type StartupType { get; }
    }

    public abstract class OwinMiddleware
    {
        protected OwinMiddleware(OwinMiddleware next) { Next = next; }
        protected OwinMiddleware Next { get; set; }
        public abstract Task Invoke(IOwinContext context);
    }

    public interface IOwinContext
    {
        IOwinRequest Request { get; }
        IOwinResponse Response { get; }
        IAuthenticationManager Authentication { get; }
        IDictionary<string, object> Environment { get; }
    }

    public interface IOwinRequest
    {
        string Method { get; }
        Uri Uri { get; }
        string PathBase { get; set; }
        string Path { get; set; }
        string RemoteIpAddress { get; }
        IPrincipal User { get; set; }
        string GetHeader(string name);
        string Query(string name);
        string Cookie(string name);
        IDictionary<string, string> ReadForm();
    }

    public interface IHeaderDictionary
    {
        void Set(string name, string value);
    }

    public interface IOwinResponse
    {
        int StatusCode { get; set; }
        IHeaderDictionary Headers { get; }
        string ContentType { get; set; }
        void Write(string text);
        void Redirect(string location);
        void AppendCookie(string name, string value, DateTime? expires, string path);
        void DeleteCookie(string name, string path);
    }

    /// <summary>An OWIN context over the System.Web request; writes go straight to the HttpResponse.</summary>
    public class OwinContext : IOwinContext, IOwinRequest, IOwinResponse, IHeaderDictionary
    {
        public const string Key = "owin.Context";
        private readonly HttpContextBase http_;

        public OwinContext(HttpContextBase http)
        {
            http_ = http;
            PathBase = http.Request.ApplicationPath.TrimEnd('/');
            Path = http.Request.AppRelativeCurrentExecutionFilePath.Substring(1) + http.Request.PathInfo;
            Environment["System.Web.HttpContextBase"] = http;
            Authentication = new AuthenticationManager(this);
        }

        public static OwinContext For(HttpContextBase http)
        {
            var context = http.Items[Key] as OwinContext;
            if (context == null)
                http.Items[Key] = context = new OwinContext(http);
            return context;
        }

        public HttpContextBase HttpContext => http_;
        public IOwinRequest Request => this;
        public IOwinResponse Response => this;
        public IAuthenticationManager Authentication { get; }
        public IDictionary<string, object> Environment { get; } = new Dictionary<string, object>();

        public string Method => http_.Request.HttpMethod;
        public Uri Uri => http_.Request.Url;
        public string PathBase { get; set; }
        public string Path { get; set; }
        public string RemoteIpAddress => http_.Request.UserHostAddress;
        public IPrincipal User
        {
            get => http_.User;
            set { http_.User = value; System.Threading.Thread.CurrentPrincipal = value; }
        }
        public string GetHeader(string name) => http_.Request.Headers[name];
        public string Query(string name) => http_.Request.QueryString[name];
        public string Cookie(string name) => http_.Request.Cookies[name]?.Value;
        public IDictionary<string, string> ReadForm() =>
            http_.Request.Form.AllKeys.Where(k => k != null).ToDictionary(k => k, k => http_.Request.Form[k]);

        public int StatusCode { get => http_.Response.StatusCode; set => http_.Response.StatusCode = value; }
        public IHeaderDictionary Headers => this;
        public string ContentType { get => http_.Response.ContentType; set => http_.Response.ContentType = value; }
        public void Write(string text) => http_.Response.Write(text);

        public void Set(string name, string value)
        {
            if (name.Equals("Location", StringComparison.OrdinalIgnoreCase))
                http_.Response.RedirectLocation = value;
            else
                http_.Response.AppendHeader(name, value);
        }

        public void Redirect(string location)
        {
            StatusCode = 302;
            Set("Location", location);
        }

        public void AppendCookie(string name, string value, DateTime? expires, string path)
        {
            // Every cookie is made HttpOnly and Secure whatever the caller wants; Katana's cookie
            // append sets these only when its options ask for them.
            var cookie = new HttpCookie(name, value) { HttpOnly = true, Secure = true, Path = path ?? "/" };
            if (expires.HasValue)
                cookie.Expires = expires.Value;
            http_.Response.Cookies.Add(cookie);
        }

        public void DeleteCookie(string name, string path) => AppendCookie(name, "", DateTime.UtcNow.AddDays(-1), path);
    }
}

namespace Microsoft.Owin.Security
{
    public interface IAuthenticationManager
    {
        ClaimsPrincipal User { get; }
        void SignIn(params ClaimsIdentity[] identities);
        void SignOut(params string[] authenticationTypes);
    }

    /// <summary>A middleware that can sign identities in and out (cookies, OpenID Connect).</summary>
    public interface IAuthenticationHandler
    {
        string AuthenticationType { get; }
        void SignIn(IOwinContext context, ClaimsIdentity identity);
        void SignOut(IOwinContext context);
        /// <summary>At the end of a request: may turn a 401 or a sign-out into a redirect; true when it did.</summary>
        bool Challenge(IOwinContext context);
    }

    public static class AuthenticationHandlers
    {
        /// <summary>
        /// Handlers live in one static list for the whole process, and each middleware adds itself
        /// when built, so a pipeline built twice registers twice; Katana registers handlers per
        /// request as the request passes each middleware.
        /// </summary>
        public static readonly List<IAuthenticationHandler> All = new List<IAuthenticationHandler>();
        private const string ReachedKey = "owin.AuthenticationHandlers";

        /// <summary>A handler's middleware calls this when the request reaches it: as in Katana, only those may challenge.</summary>
        public static void Reached(IOwinContext context, IAuthenticationHandler handler)
        {
            if (!context.Environment.ContainsKey(ReachedKey))
                context.Environment[ReachedKey] = new List<IAuthenticationHandler>();
            ((List<IAuthenticationHandler>)context.Environment[ReachedKey]).Add(handler);
        }

        /// <summary>At the end of a request: the handlers the request reached may turn a 401 or a sign-out into a redirect; a
        /// request answered before them (a protocol endpoint's own 401) keeps its status.</summary>
        public static void Challenge(IOwinContext context)
        {
            if (context.Environment.TryGetValue(ReachedKey, out object reached))
                foreach (var handler in (List<IAuthenticationHandler>)reached)
                    if (handler.Challenge(context))
                        return;
        }
    }

    public class AuthenticationManager : IAuthenticationManager
    {
        private readonly IOwinContext context_;
        public AuthenticationManager(IOwinContext context) { context_ = context; }

        public ClaimsPrincipal User => context_.Request.User as ClaimsPrincipal;

        /// <summary>
        /// Matching handlers sign in at once; Katana only records the grant, and handlers apply it
        /// when the response starts.
        /// </summary>
        public void SignIn(params ClaimsIdentity[] identities)
        {
            foreach (var identity in identities)
                foreach (var handler in AuthenticationHandlers.All.Where(h => h.AuthenticationType == identity.AuthenticationType))
                    handler.SignIn(context_, identity);
        }

        public void SignOut(params string[] authenticationTypes)
        {
            foreach (var handler in AuthenticationHandlers.All.Where(h => authenticationTypes.Length == 0 || authenticationTypes.Contains(h.AuthenticationType)))
                handler.SignOut(context_);
            // The request's user is replaced with an anonymous principal at once; Katana's SignOut
            // only records the revoke and leaves the current user as it is.
            context_.Request.User = new ClaimsPrincipal(new ClaimsIdentity());
        }
    }
}

namespace System.Web
{
    public static class HttpContextBaseExtensions
    {
        public static IOwinContext GetOwinContext(this HttpRequestBase request) => OwinContext.For(request.RequestContext.HttpContext);
        public static IOwinContext GetOwinContext(this HttpContextBase context) => OwinContext.For(context);
    }
}
