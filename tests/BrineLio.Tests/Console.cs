using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Claims;
using System.Threading;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.SessionState;
using BrineLio.Controllers;
using BrineLio.Core;

namespace BrineLio.Tests
{
    /// <summary>The gateway stand-in on a copy of the sample data file (a test's saves go to the copy) until disposed.</summary>
    public sealed class GatewayDataCopy : IDisposable
    {
        private readonly string m_Original = ProxyGWLib.ProxyGWClass.DataFile;
        public readonly string File = Path.Combine(Path.GetTempPath(), "ProxyGW-" + Guid.NewGuid() + ".xml");

        public GatewayDataCopy()
        {
            System.IO.File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../ProxyGWCSvc/ProxyGW.xml"), File);
            ProxyGWLib.ProxyGWClass.DataFile = File;
        }

        /// <summary>Puts the text in place of the copy whole, as the stand-in writes it: gateway connections of earlier tests read it on their timers.</summary>
        public void Write(string text)
        {
            System.IO.File.WriteAllText(File + ".new", text);
            System.IO.File.Replace(File + ".new", File, null);
        }

        public void Dispose()
        {
            ProxyGWLib.ProxyGWClass.DataFile = m_Original;
            System.IO.File.Delete(File);
        }
    }

    /// <summary>A browser session of the console: one HttpContext per request over the same session state, signed in as a directory user.</summary>
    public sealed class Console
    {
        private readonly HttpSessionStateContainer m_Session = new HttpSessionStateContainer(Guid.NewGuid().ToString("N"), new SessionStateItemCollection(),
            new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false);
        private readonly ClaimsPrincipal m_User;

        static Console()
        {
            MvcApplication.RegisterRoutes(RouteTable.Routes);
            ProxyGWLib.ProxyGWClass.DataFile = "../../../../../ProxyGWCSvc/ProxyGW.xml";
            Environment.SetEnvironmentVariable("PROXY_DIRECTORY_FILE", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../web/directory.sample.txt"));
        }

        public Console(string account, string sub = "sub-1", string sid = "sid-1")
        {
            m_User = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim("name", account), new Claim("sub", sub), new Claim("sid", sid) }, "Cookies", "name", ClaimTypes.Role));
        }

        public HttpSessionState Session => (HttpSessionState)Activator.CreateInstance(typeof(HttpSessionState),
            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new object[] { m_Session }, null);

        /// <summary>A controller for a request to the path, routed to the controller name.</summary>
        public T Request<T>(string controller, string path = "/wc") where T : Controller, new()
        {
            var context = new HttpContext(new System.Web.Hosting.SimpleWorkerRequest(path.TrimStart('/'), "", new StringWriter()));
            SessionStateUtility.AddHttpSessionStateToContext(context, m_Session);
            context.User = m_User;
            Thread.CurrentPrincipal = m_User;
            HttpContext.Current = context;
            context.Application["OPERATIONMODE"] = "Normal";
            var route = new RouteData();
            route.Values["controller"] = controller;
            context.Request.RequestContext.RouteData = route;
            var wrapper = new HttpContextWrapper(context);
            var c = new T();
            c.ControllerContext = new ControllerContext(new RequestContext(wrapper, route), c);
            c.Url = new UrlHelper(new RequestContext(wrapper, route), RouteTable.Routes);
            return c;
        }

        /// <summary>The log-on page's first visit makes the gateway context; the user's token connects it and the session starts (as CompleteLogOn does).</summary>
        public GatewayContext SignIn()
        {
            if (((System.Web.SessionState.IHttpSessionState)m_Session)["GATEWAYCONTEXT"] == null)
                Request<HomeController>("Home").Index();
            HttpContext.Current.Session["LOGGEDINUSERNAME"] = m_User.Identity.Name;
            var gateway = (GatewayContext)HttpContext.Current.Session["GATEWAYCONTEXT"];
            if (!gateway.Connect("localhost", "TCP|2303", m_User.Identity.Name, "a=token"))
                throw new InvalidOperationException("gateway connection failed");
            Request<CompleteLogOn>("Logon").RefreshLicense();
            gateway.InitSession(DateTime.UtcNow, TimeSpan.Zero, "M/d/yyyy h:mm:ss tt");
            return gateway;
        }

        /// <summary>The licence model the log-on reads from the gateway into the session.</summary>
        private sealed class CompleteLogOn : HomeController
        {
            public void RefreshLicense() => RefreshLicenseModel();
        }
    }
}
