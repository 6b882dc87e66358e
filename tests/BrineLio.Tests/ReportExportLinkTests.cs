/*
 * Checks the round trip of a report export. The export action answers with a relative link, and
 * GetExportedFile is called with that link's query values bound by parameter name. It must return
 * a CSV that holds the audit row the test inserted.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;
using BrineLio.Controllers;
using Xunit;

namespace BrineLio.Tests
{
    [Collection("Console")]
    public class ReportExportLinkTests
    {
        private readonly Database m_Db;

        public ReportExportLinkTests(Database db)
        {
            m_Db = db;
        }

        /// <summary>The report page follows the link the export answers with: GetExportedFile binds its query values by name and serves the file.</summary>
        [Fact]
        public void ExportLinkDownloadsTheReportFile()
        {
            var console = new Console("alice@corp.example.com");
            console.SignIn();
            // BeginTime is stored as a UTC file time from five minutes ago.
            m_Db.Sql("INSERT INTO PrxConnectionAudit (ConnectionKey, BeginTime, UserName, ClientAddress, HostKey, Status, ApplicationName) VALUES ('LINK1', @now, 'frank', '127.0.0.1', 'H1', 0, 'Proxy Master')",
                "@now", DateTime.UtcNow.AddMinutes(-5).ToFileTimeUtc());

            var json = (JsonResult)console.Request<ReportsController>("Reports").ExportConnectionAudit(null, null, null, null, null, null, null, null, 1, 10, "1", "0", "1");
            // Data is read by reflection because only its runtime type has a firstparam property;
            // the relative link is resolved against a base address only so its query can be
            // parsed.
            var link = new Uri(new Uri("https://localhost/"), (string)json.Data.GetType().GetProperty("firstparam").GetValue(json.Data));
            var query = HttpUtility.ParseQueryString(link.Query);
            var action = typeof(RefactorController).GetMethod("GetExportedFile");
            // Each parameter takes the query value of the same name as a string, or null when the
            // query lacks it; Invoke converts nothing.
            var args = action.GetParameters().Select(p => (object)query[p.Name]).ToArray();

            // The method is taken from RefactorController and invoked on the reports controller,
            // which Invoke accepts only because that controller is a RefactorController.
            var file = Assert.IsType<FileContentResult>(action.Invoke(console.Request<ReportsController>("Reports"), args));
            Assert.Equal("ConnectionAudit.csv", file.FileDownloadName);
            Assert.Contains("frank", Encoding.UTF8.GetString(file.FileContents));
        }
    }
}
