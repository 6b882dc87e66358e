using System;
using System.Collections;
using System.IO;
using System.Web;
using System.Web.Hosting;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.SessionState;
using BrineLioRoot;
using BrineLioRoot.Controllers;
using MySqlConnector;
using ProxyDbHelper;

namespace BrineLioRoot.Tests
{
    /// <summary>A product database made by the installer, and requests run through HomeController.</summary>
    public sealed class Site : IDisposable
    {
        private readonly string m_Db = "rootsite_test_" + Guid.NewGuid().ToString("N").Substring(0, 8);

        static Site()
        {
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            MvcApplication.RegisterRoutes(RouteTable.Routes);
        }

        public Site()
        {
            new DatabaseInstaller(DatabaseInstaller.Mode.Install, ".", m_Db, SqlAuthenticationType.Windows, null, null, true).Run();
        }

        public string ConnectionString => "Server=/run/mysqld/mysqld.sock;Protocol=Unix;User ID=root;Database=" + m_Db;

        public void Set(string key, string value, string table = "PrxConfiguration")
        {
            Sql("INSERT INTO " + table + " (ConfigKey, ConfigValue) VALUES (@k, @v) ON DUPLICATE KEY UPDATE ConfigValue = @v", key, value);
        }

        private void Sql(string sql, string key = null, string value = null)
        {
            using (var c = new MySqlConnection(ConnectionString))
            {
                c.Open();
                var command = new MySqlCommand(sql, c);
                command.Parameters.AddWithValue("@k", key);
                command.Parameters.AddWithValue("@v", value);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>A POST from 127.0.0.1; the controller's context is set as MVC sets it.</summary>
        public HomeController Controller(string userAgent)
        {
            var request = new Request(userAgent);
            var context = new HttpContext(request);
            context.Request.Browser = new HttpBrowserCapabilities { Capabilities = new Hashtable { { "cookies", "true" }, { "ismobiledevice", "false" } } };
            SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("s", new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            HttpContext.Current = context;
            context.Application["CONNECTIONSTRING"] = ConnectionString;
            context.Application["REMOTEDESKTOPAPPNAME"] = "/wcapps";
            var controller = new HomeController();
            var routeData = new RouteData(RouteTable.Routes["Default"], new MvcRouteHandler());
            routeData.Values["controller"] = "Home";
            routeData.Values["action"] = "ShareLink";
            controller.ControllerContext = new ControllerContext(new HttpContextWrapper(context), routeData, controller);
            controller.Url = new UrlHelper(controller.ControllerContext.RequestContext, RouteTable.Routes);
            return controller;
        }

        public void Dispose()
        {
            Sql("DROP DATABASE IF EXISTS `" + m_Db + "`");
        }

        private sealed class Request : SimpleWorkerRequest
        {
            private readonly string m_UserAgent;

            public Request(string userAgent)
                : base("/", AppDomain.CurrentDomain.BaseDirectory, "Home/ShareLink", "", new StringWriter())
            {
                m_UserAgent = userAgent;
            }

            public override string GetHttpVerbName() => "POST";
            public override string GetRemoteAddress() => "127.0.0.1";
            public override string GetServerName() => "rootsite.localhost";
            public override string MapPath(string path) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path.TrimStart('/'));
            public override string GetKnownRequestHeader(int index) => index == HeaderUserAgent ? m_UserAgent : base.GetKnownRequestHeader(index);
        }
    }
}
