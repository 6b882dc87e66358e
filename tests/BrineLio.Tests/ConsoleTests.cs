/*
 * Covers the console's home page for signed-in users: sign-in and the dashboard view, the main
 * menu by rights, the audits and hosts widgets reading the shared database, back-channel logout,
 * gateway notifications and whether an address counts as local. Widget tests seed rows with raw
 * SQL through the Database fixture and call the same controller actions the page's grids call.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using BrineLio.Controllers;
using BrineLio.Core;
using BrineLio.Models.Home;
using Proxy.Common.Enums;
using Proxy.Entity.Web;
using Xunit;

namespace BrineLio.Tests
{
    [Collection("Console")]
    public class ConsoleTests
    {
        private readonly Database m_Db;

        public ConsoleTests(Database db)
        {
            m_Db = db;
        }

        [Fact]
        public void SignInBuildsTheSessionAndHomeShowsTheDashboard()
        {
            var console = new Console("alice@corp.example.com");
            // Before sign-in the home page answers with the log-on view.
            Assert.Equal("~/Views/Account/LogOn.aspx", ((ViewResult)console.Request<HomeController>("Home").Index()).ViewName);

            // SignIn returns the gateway context it built; alice signs in as a system
            // administrator.
            GatewayContext gateway = console.SignIn();

            Assert.Equal(UserCategoryEnum.SystemAdministrator, gateway.UserCategory);
            Assert.Equal("~/Views/Home/Index.aspx", ((ViewResult)console.Request<HomeController>("Home").Index()).ViewName);
        }
        [Fact]
        public void MenuOfAnAdministratorAndOfAUserWithoutGatewayRights()
        {
            // Signs in as the given account and returns its menu's link texts, each disabled link
            // marked " (off)".
            string[] Menu(string account)
            {
                var console = new Console(account);
                console.SignIn();
                console.Request<HomeController>("Home").Index();
                var menu = (ProxyMenu)((PartialViewResult)console.Request<HomeController>("Home").MainMenu()).Model;
                return menu.MenuLinks.Select(l => l.LinkText + (l.IsEnabled ? "" : " (off)")).ToArray();
            }

            Assert.Equal(new[] { "[<icon>]", "Hosts", "At-A-Glance", "Recordings", "Accounts", "Activity", "Analytics", "Gateway" }, Menu("alice@corp.example.com"));
            // bob sees the same links, but the four after Recordings are disabled.
            Assert.Equal(new[] { "[<icon>]", "Hosts", "At-A-Glance", "Recordings", "Accounts (off)", "Activity (off)", "Analytics (off)", "Gateway (off)" }, Menu("bob@corp.example.com"));
        }

        [Fact]
        public void AuditsWidgetReadsTheLastDayFromTheDatabase()
        {
            var console = new Console("alice@corp.example.com");
            console.SignIn();
            // Start times are stored as UTC FILETIME values; one audit is from now and one three
            // days old, and only the recent one is expected back.
            m_Db.Sql("INSERT INTO PrxEventAudit (EventId, ClientUser, StartTime, ConnectionStatus, EventType, StationName) VALUES (UUID(), 'CORP\\alice', @now, 1, 1, 'PC-AUDIT'), " +
                "(UUID(), 'CORP\\alice', @old, 1, 1, 'PC-OLD')", "@now", DateTime.UtcNow.ToFileTimeUtc(), "@old", DateTime.UtcNow.AddDays(-3).ToFileTimeUtc());

            // With a null argument the widget uses its default range, which must leave out the
            // three-day-old audit.
            var result = (Kendo.Mvc.UI.DataSourceResult)((JsonResult)console.Request<HomeController>("Home").SelectAudits(null)).Data;

            Assert.Equal(new[] { "PC-AUDIT" }, result.Data.Cast<dynamic>().Select(a => (string)a.StationName));
        }

        [Fact]
        public void HostsWidgetShowsForAUserWhoSeesGroups()
        {
            var console = new Console("alice@corp.example.com");
            console.SignIn();
            // Once a group exists in the database the hosts widget is displayed for alice.
            m_Db.Sql("INSERT INTO PrxGroup (GroupId, Name, Ordinal, GroupType) VALUES (UUID(), 'Widget group', 1, 2)");

            Assert.True(((HomeGrids)((PartialViewResult)console.Request<HomeController>("Home").LoadGridWrappers()).Model).DisplayHosts);
        }

        [Fact]
        public void HostsWidgetSortsActiveRecordingsFirst()
        {
            var console = new Console("alice@corp.example.com");
            console.SignIn();
            HttpContext.Current.Session["BROWSERINFO"] = new Proxy.Entity.Common.BrowserInfo(); // as the session bootstrap leaves it
            // AA-IDLE sorts before ZZ-RECORDING by name, so the recording host can only come first
            // if the active-recording sort works.
            m_Db.Host("AA-IDLE", "key-idle-" + Guid.NewGuid());
            Guid recording = m_Db.Host("ZZ-RECORDING", "key-rec-" + Guid.NewGuid());
            // A random id and fresh UUIDs keep this row from clashing with rows other tests left
            // in the shared database.
            m_Db.Sql("INSERT INTO PrxActiveRecording (Id, WorkstationId, SessionKey, IsSessionBased, StartTime, RelativeStopTime, RecordingStatus, ProcessId) " +
                "VALUES (FLOOR(RAND() * 1000000000), @host, UUID(), 0, '2199-01-01', 0, 1, UUID())", "@host", recording.ToString());

            // The sort puts hosts with an active recording first, then the newest recording start.
            var result = (Kendo.Mvc.UI.DataSourceResult)((JsonResult)console.Request<HomeController>("Home").SelectHosts(null, "ActiveRecording DESC,RecordingStartTime DESC")).Data;

            Assert.Equal("ZZ-RECORDING", result.Data.Cast<UserHost>().First().StationName);
        }

        [Fact]
        public void BackChannelLogoutEndsTheSignedInSession()
        {
            var console = new Console("alice@corp.example.com");
            console.SignIn();
            // The token's sub and sid go into the session before ProcessOnStartSession registers
            // it, so InvalidateLoginSession can match on them.
            HttpContext.Current.Session["TokenSUB"] = "sub-1";
            HttpContext.Current.Session["TokenSID"] = "sid-1";
            SessionCollectionManager.ProcessOnStartSession(console.Session);

            // A logout for the same sub with another sid must leave this session signed in.
            SessionCollectionManager.InvalidateLoginSession("sub-1", "sid-other");
            Assert.IsType<ViewResult>(console.Request<HomeController>("Home").Index());

            // A matching sub and sid ends the session; the next home request is a temporary
            // redirect.
            SessionCollectionManager.InvalidateLoginSession("sub-1", "sid-1");
            var ended = Assert.IsType<RedirectResult>(console.Request<HomeController>("Home").Index());
            Assert.False(ended.Permanent);
            // Ends the registered session so it does not stay in the session collection for later
            // tests.
            SessionCollectionManager.ProcessOnEndSession(console.Session);
        }

        /// <summary>A recording the gateway reports failed is the notification the menu's timer asks for and shows.</summary>
        [Fact]
        public void RecordingErrorTheGatewayReportsIsANotification()
        {
            var console = new Console("alice@corp.example.com");
            using (var data = new GatewayDataCopy())
            {
                console.SignIn();
                // The recording's status in the data file becomes -2147024891, the signed 32-bit
                // form of 0x80070005, which the notification prints in hex.
                data.Write(System.IO.File.ReadAllText(data.File).Replace("status=\"1\" relativeStopTime", "status=\"-2147024891\" relativeStopTime"));

                // The gateway's change reaches the console in the background; this polls up to 100
                // times 100 ms until the check reports exactly one notification ("firstparam = 1
                // ").
                for (int i = 0; i < 100 && !((JsonResult)console.Request<HomeController>("Home").CheckNotifications()).Data.ToString().Contains("firstparam = 1 "); i++)
                    System.Threading.Thread.Sleep(100);
                var shown = (Notifications)((PartialViewResult)console.Request<HomeController>("Home").GetNotifications()).Model;

                // Assert.Single fails unless exactly one notification is shown.
                Assert.Contains("Unable to record", Assert.Single(shown.Items).Value);
                Assert.Contains("(0x80070005)", shown.Items.Single().Value);
            }
        }

        [Fact]
        public void LoopbackIsInternalOnlyWhenInTheLocalNetworkList()
        {
            // Only the request's side effect is wanted; its controller is discarded.
            new Console("alice@corp.example.com").Request<HomeController>("Home");
            // With no local network list configured, loopback is not local.
            Assert.False(SiteManager.IsIPAddressLocal("", "127.0.0.1"));
            m_Db.Sql("INSERT INTO PrxNetworkConfig (ConfigKey, ConfigValue) VALUES ('LocalNetworkAddresses', '127.0.0.0/8')");
            // The finally removes the row even if the assert fails, so later tests in the shared
            // database again see no local network list.
            try
            {
                Assert.True(SiteManager.IsIPAddressLocal("", "127.0.0.1"));
            }
            finally
            {
                m_Db.Sql("DELETE FROM PrxNetworkConfig WHERE ConfigKey = 'LocalNetworkAddresses'");
            }
        }
    }
}
