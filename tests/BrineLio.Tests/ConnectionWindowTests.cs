using System.Web.Mvc;
using BrineLio.Core;
using ConnectionWindow.Controllers;
using ConnectionWindow.RCConnectionSessions;
using Xunit;

namespace BrineLio.Tests
{
    /// <summary>
    /// The connection window as the console joins it. Under Mono a launch cannot make its session
    /// (RCConnectionSession's AcceptWebSocket names System.Web.WebSockets.AspNetWebSocketContext,
    /// which Mono's System.Web lacks, so the class does not load): only what needs no session runs.
    /// </summary>
    [Collection("Console")]
    public class ConnectionWindowTests
    {
        public ConnectionWindowTests(Database db)
        {
        }

        private static RCConnectionWindowController Window()
        {
            var console = new Console("alice@corp.example.com");
            var window = console.Request<RCConnectionWindowController>("RCConnectionWindow");
            if (RCConfig.CWSite == null)
            {
                // As Global.asax joins the connection window at start-up (within a request here).
                RCConfig.SetConnectionWindowSite(new WebRCContext());
                RCConfig.SetLogging(new WebRCLogger(), LogManager.GetDebugLogFiterFlags("WebRC", 0));
                RCConfig.Initialize();
            }
            return window;
        }

        [Fact]
        public void ConnectInBrowserUrlReachesTheRcAction()
        {
            new Console("alice@corp.example.com");
            var request = new System.Web.HttpContext(new System.Web.Hosting.SimpleWorkerRequest("/", System.AppDomain.CurrentDomain.BaseDirectory,
                "Hosts/RC/w={0b3f0a52-8a43-4a35-9a6e-2d2c54f1a001}/1", "", new System.IO.StringWriter()));

            var route = System.Web.Routing.RouteTable.Routes.GetRouteData(new System.Web.HttpContextWrapper(request));

            Assert.Equal("Hosts RC w={0b3f0a52-8a43-4a35-9a6e-2d2c54f1a001} 1", string.Join(" ", route.Values["controller"], route.Values["action"], route.Values["id"], route.Values["vOnly"]));
        }

        [Fact]
        public void CloseOfAnUnknownConnectionIsNotFound()
        {
            Assert.Equal(404, ((HttpStatusCodeResult)Window().Close("no-such-connection", "closed")).StatusCode);
        }

        [Fact]
        public void AudioOfARecordingTheConsoleDoesNotDescribeIsNotFound()
        {
            Assert.Equal(404, ((HttpStatusCodeResult)Window().GetAudio("no-such-description")).StatusCode);
        }
    }
}
