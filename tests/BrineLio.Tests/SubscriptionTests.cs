/*
 * Tests the subscription pages of a hosted gateway. Hosted makes temporary copies of two data
 * files: the sample gateway file, with an account bound to the subscription, and the directory
 * file, with a tenant, two subscription groups and any lines the test adds. It points
 * ProxyGWClass.DataFile and PROXY_DIRECTORY_FILE at the copies, signs in and runs the test.
 * Afterwards it restores both settings and deletes the copies. Every controller call goes through
 * Page, which sets the hosted operation mode after the request is made. Assertions read JSON grid
 * data, partial view models or the directory file's text.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using BrineLio.Controllers;
using BrineLio.Models;
using Kendo.Mvc.UI;
using Proxy.Entity.Web;
using Xunit;

namespace BrineLio.Tests
{
    /// <summary>A hosted gateway's subscription pages, signed in as alice (system administrator, subscription Acme) over copies of the data files.</summary>
    [Collection("Console")]
    public class SubscriptionTests
    {
        private readonly Database m_Db;

        public SubscriptionTests(Database db) { m_Db = db; }

        /// <summary>
        /// Sample files are read relative to the output folder, five levels up.
        /// </summary>
        private static string Sample(string path) => File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../" + path));

        private static void Hosted(string directoryLines, Action<Console, string> test)
        {
            var console = new Console("alice@corp.example.com");
            string gateway = Path.GetTempFileName(), directory = Path.GetTempFileName(), gatewayBefore = ProxyGWLib.ProxyGWClass.DataFile;
            string directoryBefore = Environment.GetEnvironmentVariable("PROXY_DIRECTORY_FILE");
            // The added account element binds SID ...1001 to the subscription.
            File.WriteAllText(gateway, Sample("ProxyGWCSvc/ProxyGW.xml").Replace("</gateway>", "<account id=\"S-1-5-21-100-1001\" subscription=\"Acme\"/></gateway>"));
            // Directory lines are pipe-separated. The added lines give an entra tenant, then the
            // subscription's admins group (g-1) and users group (g-2), then the test's own lines.
            File.WriteAllText(directory, Sample("web/directory.sample.txt") + "entra|tenant.example\ngroup|tenant.example|Acme_Admins|Acme admins|g-1\n" +
                "group|tenant.example|Acme_Users|Acme users|g-2\n" + directoryLines);
            ProxyGWLib.ProxyGWClass.DataFile = gateway;
            Environment.SetEnvironmentVariable("PROXY_DIRECTORY_FILE", directory);
            GlobalState.StartupConfiguration = GlobalState.StartupConfiguration ?? new RootUrlSettings();
            try
            {
                console.SignIn();
                test(console, directory);
            }
            finally
            {
                ProxyGWLib.ProxyGWClass.DataFile = gatewayBefore;
                // Restoring a null value removes the variable again.
                Environment.SetEnvironmentVariable("PROXY_DIRECTORY_FILE", directoryBefore);
                File.Delete(gateway);
                File.Delete(directory);
            }
        }

        private static SubscriptionController Page(Console console)
        {
            var page = console.Request<SubscriptionController>("Subscription");
            // The mode is set after Request, on the application state reached through
            // HttpContext.Current, so the controller returned here runs in hosted mode.
            HttpContext.Current.Application["OPERATIONMODE"] = "Hosted";
            return page;
        }

        private static T Json<T>(ActionResult result) => (T)((JsonResult)result).Data;

        [Fact]
        public void HostedSubscriptionsAreListedWithoutLicencesForAnAdministratorWhoIsNoGlobalAdmin()
        {
            // INSERT IGNORE leaves an existing row with the same key untouched, so the test still
            // runs after another one has created the subscription. The row lists two licence keys,
            // yet the listing must show "" for this administrator.
            m_Db.Sql("INSERT IGNORE INTO PrxHostedSubscription (SubscriptionName, Licenses) VALUES ('Acme', 'KEY-1,KEY-2')");
            Hosted("", (console, _) =>
            {
                var rows = Json<DataSourceResult>(Page(console).GetHostedSubscription(new DataSourceRequest { PageSize = 10 }, "cm")).Data.Cast<HostedSubscription>();
                HostedSubscription acme = rows.Single(s => s.SubscriptionName == "Acme");
                Assert.Equal(new object[] { true, true, "" }, new object[] { acme.EditPermission, acme.DeletePermission, acme.Licenses });
            });
        }

        private sealed class PostedFile : HttpPostedFileBase
        {
            private readonly byte[] m_Bytes;
            public PostedFile(byte[] bytes) { m_Bytes = bytes; }
            public override int ContentLength => m_Bytes.Length;
            /// <summary>
            /// Each read of InputStream gets a new stream at position 0; only the length and the
            /// stream are overridden.
            /// </summary>
            public override Stream InputStream => new MemoryStream(m_Bytes);
        }

        [Fact]
        public void UploadedLogoIsShownAsADataUriAndARemovedOneIsGone()
        {
            m_Db.Sql("INSERT IGNORE INTO PrxHostedSubscription (SubscriptionName) VALUES ('Acme')");
            Hosted("", (console, _) =>
            {
                Page(console).UpdateHostedSubscriptionLogo("Acme", new[] { new PostedFile(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }) });
                var logo = (HostedSubscriptionLogo)((PartialViewResult)Page(console).HostedSubscriptionLogoPopup("Acme")).Model;
                // The popup shows the stored bytes as a base64 PNG data URI.
                Assert.Equal("data:image/png;base64,iVBORw==", logo.ImageSource);

                // Passing no files with true removes the logo, after which the popup has no model.
                Page(console).UpdateHostedSubscriptionLogo("Acme", null, true);
                Assert.Null(((PartialViewResult)Page(console).HostedSubscriptionLogoPopup("Acme")).Model);
            });
        }

        [Fact]
        public void InvitedUserIsListedInTheSubscriptionAsAPendingInvitation()
        {
            Hosted("", (console, directory) =>
            {
                Page(console).InviteUser("carol@example.com", "SubscriptionUser", "Acme");

                var rows = Json<DataSourceResult>(Page(console).GetSubscriptionAccounts(new DataSourceRequest { PageSize = 10 }, null, null)).Data.Cast<UserCategoryData>();
                // Single requires the invitation to be the only account listed.
                UserCategoryData carol = rows.Single();
                Assert.Equal(new[] { "carol@example.com", "Acme", "Invitation Pending" }, new[] { carol.AccountName, carol.GroupName, carol.AccountStatus });
                // Compared with a seeded line (user|tenant|name|password|display|mail|id|group),
                // the invited line has the e-mail as name, display and mail and an empty password
                // field.
                Assert.Contains("user|tenant.example|carol@example.com||carol@example.com|carol@example.com|", File.ReadAllText(directory));
            });
        }

        [Fact]
        public void RemovedSubscriptionUserIsDeletedFromTheDirectory()
        {
            // The seeded user line puts this user in the subscription's users group with id u-4.
            Hosted("user|tenant.example|dave@example.com|Pass1|Dave|dave@example.com|u-4|Acme_Users\n", (console, directory) =>
            {
                Page(console).RemoveSubscriptionUser("dave@example.com", "Acme");
                Assert.DoesNotContain("dave@example.com", File.ReadAllText(directory));
            });
        }
        [Fact]
        public void PromotedUserMovesToTheSubscriptionAdmins()
        {
            Hosted("user|tenant.example|dave@example.com|Pass1|Dave|dave@example.com|u-4|Acme_Users\n", (console, directory) =>
            {
                Page(console).PromoteDemoteSubscriptionUser("dave@example.com", "Acme", true);
                // Promotion rewrites the group field of the u-4 line to the admins group.
                Assert.Contains("|u-4|Acme_Admins", File.ReadAllText(directory));
            });
        }

        [Fact]
        public void SubscriptionLicenceRefusedByTheGatewayIsNotRecorded()
        {
            Hosted("", (console, _) =>
            {
                // The gateway context is taken from the session under GATEWAYCONTEXT.
                var gateway = (BrineLio.Core.GatewayContext)console.Session["GATEWAYCONTEXT"];
                Assert.Throws<NotSupportedException>(() => gateway.ProxyGatewayManager.AddSubscriptionLicense("SUB-KEY-1"));
                // After the refusal, no hosted subscription lists the key among its licences.
                Assert.DoesNotContain(SessionConfigurationRepository.GetHostedSubscriptions(0, 100, null, null, out int total), s => s.Licenses.Contains("SUB-KEY-1"));
            });
        }
    }
}
