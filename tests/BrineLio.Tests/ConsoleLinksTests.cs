/*
 * Checks two console paths against a private copy of the gateway data file: the dashboard's link
 * to the Services Audit page, and the auto-recording users list read back after a save.
 */
using System;
using System.IO;
using System.Linq;
using System.Web.Mvc;
using BrineLio.Controllers;
using Kendo.Mvc.UI;
using Proxy.Common.Enums;
using Proxy.Entity.Web;
using Xunit;

namespace BrineLio.Tests
{
    /// <summary>The dashboard's More link to the Services Audit page; auto-recording users named when read back from the gateway (on a copy of its data file).</summary>
    [Collection("Console")]
    public class ConsoleLinksTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own copy, disposed after the test.
        /// </summary>
        private readonly GatewayDataCopy m_Gateway = new GatewayDataCopy();
        private readonly Console m_Console = new Console("alice@corp.example.com");

        public ConsoleLinksTests()
        {
            m_Console.SignIn();
        }

        public void Dispose()
        {
            m_Gateway.Dispose();
        }

        [Fact]
        public void MoreAuditsOpensTheServicesAuditPageWithoutTheQueryStringItRefuses()
        {
            // The "2" passed in does not appear in the redirect, which goes to the plain page
            // path.
            var more = (RedirectResult)m_Console.Request<HomeController>("Home").MoreAuditData("2");

            Assert.Equal("/Reports/EventAudit", more.Url);
        }

        [Fact]
        public void AutoRecordingUserIsListedByNameAfterTheSave()
        {
            ConfigurationController Page() => m_Console.Request<ConfigurationController>("Configuration");
            Page().CancelUpdateSettings();
            // bob is added by SID with his name, display name, email and domain, then saved with
            // auto recording on and no group.
            Page().AddAutoRecordingUser("S-1-5-21-100-1002", ProxyAccountType.User, "bob", "Bob Example", "bob@corp.example.com", "CORP");
            Page().UpdateAutoRecordingSettings(true, "");
            Page().CancelUpdateSettings();

            var users = (ProxyAccountCollection)((DataSourceResult)((JsonResult)Page().GetAutoRecordingUsers()).Data).Data;
            ProxyAccount bob = users.Single();
            // The user comes back with his SID, name and domain.
            Assert.Equal(new[] { "S-1-5-21-100-1002", "bob", "CORP" }, new[] { bob.AccountId, bob.AccountName, bob.AccountAuthority });
        }
    }
}
