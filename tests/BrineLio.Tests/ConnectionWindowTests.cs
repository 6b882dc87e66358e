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
