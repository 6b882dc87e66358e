/*
 * Drives the console's report, popup and recording controllers against the shared test database,
 * then checks what their grids, detail views and exports return. Each test signs in through Admin,
 * which also stores the signed-in token as an administrator row in PrxAccount. The test then seeds
 * rows with Database.Sql or Database.Host and calls one controller action. Exports are not read
 * from the action's result: the tests take the file bytes out of the console session and read them
 * as UTF-8 CSV or as an xlsx workbook. The tests that change the gateway's XML data file work on a
 * temporary copy and put ProxyGWClass.DataFile back in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.Mvc;
using System.Xml.Linq;
using BrineLio.Controllers;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Kendo.Mvc.UI;
using Proxy.Entity.Web;
using Xunit;

namespace BrineLio.Tests
{
    /// <summary>
    /// Joining the "Console" collection shares the Database fixture and keeps these tests from
    /// running alongside the other console test classes.
    /// </summary>
    [Collection("Console")]
    public class ReportsTests
    {
        private readonly Database m_Db;

        /// <summary>
        /// xUnit passes in the collection's single Database instance, which is built once for every
        /// class in the collection.
        /// </summary>
        public ReportsTests(Database db)
        {
            m_Db = db;
        }

        /// <summary>Alice signed in, her token (0 on the stand-in gateway) an administrator account in the database.</summary>
        private Console Admin()
        {
            var console = new Console("alice@corp.example.com");
            int token = console.SignIn().TokenId;
            // NO_AUTO_VALUE_ON_ZERO makes MySQL store an explicit TokenId of 0 as 0 instead of
            // taking the next auto-increment value. The mode is set on the same connection that
            // Sql opens for this one call. ON DUPLICATE KEY UPDATE lets every test call Admin:
            // once the row exists, only its category is reset to 0.
            m_Db.Sql("SET SESSION sql_mode = CONCAT(@@sql_mode, ',NO_AUTO_VALUE_ON_ZERO'); INSERT INTO PrxAccount (TokenId, AccountSid, AccountFullName, UserCategory) VALUES (@t, CONCAT('S-test-', @t), 'alice', 0) " +
                "ON DUPLICATE KEY UPDATE UserCategory = 0", "@t", token);
            return console;
        }

        [Fact]
        public void GroupsOfAHostComeWithTheirMoveAndRemoveChoices()
        {
            var console = Admin();
            // The group row below has GroupType 0 and holds this new host as its only member.
            Guid host = m_Db.Host("PC-POPUP", "HP1"), group = Guid.NewGuid();
            m_Db.Sql("INSERT INTO PrxGroup (GroupId, Name, Ordinal, GroupType) VALUES (@g, 'Popup group', 1, 0); INSERT INTO PrxGroupMember (GroupId, HostId) VALUES (@g, @h)",
                "@g", group.ToString(), "@h", host.ToString());

            // The host is addressed as "w=" followed by its Guid in braces (the "B" format), the
            // same key form the recording and security tests use.
            var json = (JsonResult)console.Request<PopupsController>("Popups").GetGroupForHost("w=" + host.ToString("B"), Guid.Empty, 1, 0, 0, 0);

            var item = ((DataSourceResult)json.Data).Data.Cast<GroupsListItem>().Single();
            // Comparing one array checks all four fields in a single assertion: the group's name,
            // both permissions on, and HostTypesSelected 1.
            Assert.Equal(new object[] { "Popup group", true, true, 1 }, new object[] { item.GroupName, item.AllowMove, item.AllowRemove, item.HostTypesSelected });
        }

        [Fact]
        public void ConnectionAuditShowsTheLastDayAndExportsItAsCsv()
        {
            var console = Admin();
            // BeginTime holds FILETIME ticks (ToFileTimeUtc), which puts the two rows 5 minutes
            // and 3 days in the past. Only the first lies within the last day.
            m_Db.Sql("INSERT INTO PrxConnectionAudit (ConnectionKey, BeginTime, UserName, ClientAddress, HostKey, Status, ApplicationName) VALUES " +
                "('RC1', @now, 'carol', '127.0.0.1', 'H1', 0, 'Proxy Master'), ('RC2', @old, 'dave', '127.0.0.1', 'H1', 5, 'Proxy Master')",
                "@now", DateTime.UtcNow.AddMinutes(-5).ToFileTimeUtc(), "@old", DateTime.UtcNow.AddDays(-3).ToFileTimeUtc());

            // With every filter null the grid uses its default period, so only the 5-minute-old
            // row is expected.
            var grid = (JsonResult)console.Request<ReportsController>("Reports").GetConnectionAudit(new DataSourceRequest { PageSize = 10 }, null, null, null, null, null, null, null, null);
            Assert.Equal(new[] { "carol" }, ((DataSourceResult)grid.Data).Data.Cast<ProxyConnectionData>().Select(c => c.ClientUser));

            console.Request<ReportsController>("Reports").ExportConnectionAudit(null, null, null, null, null, null, null, null, 1, 10, "1", "1", "1");
            var session = console.Session;
            // This keeps only the session values that are byte arrays. Single fails if the export
            // stored none or more than one.
            string csv = session.Keys.Cast<string>().Select(k => session[k]).OfType<byte[]>().Select(Encoding.UTF8.GetString).Single();
            Assert.Contains("carol", csv);
            Assert.Contains("H1", csv);
            // The 3-day-old row must be left out of the export as well as the grid.
            Assert.DoesNotContain("dave", csv);
        }

        [Fact]
        public void CsvExportQuotesAValueHoldingACommaOrAQuote()
        {
            var console = Admin();
            // The user name holds both a comma and double quotes, the two characters that force a
            // CSV field into quotes.
            m_Db.Sql("INSERT INTO PrxConnectionAudit (ConnectionKey, BeginTime, UserName, ClientAddress, HostKey, Status, ApplicationName) VALUES ('RQ1', @now, 'quinn, \"jr\"', '127.0.0.1', 'H1', 0, 'Proxy Master')",
                "@now", DateTime.UtcNow.AddMinutes(-5).ToFileTimeUtc());

            console.Request<ReportsController>("Reports").ExportConnectionAudit(null, null, null, null, null, null, null, null, 1, 10, "1", "1", "1");
            var session = console.Session;
            string csv = session.Keys.Cast<string>().Select(k => session[k]).OfType<byte[]>().Select(Encoding.UTF8.GetString).Single();
            // The usual CSV rule is expected: the field is wrapped in quotes and each inner quote
            // is doubled, so a value a, "b" becomes "a, ""b""". The commas on both sides show it
            // is a whole field.
            Assert.Contains(",\"quinn, \"\"jr\"\"\",", csv);
        }

        [Fact]
        public void LicenseAuditExportNamesTheAccountType()
        {
            var console = Admin();
            m_Db.Sql("INSERT INTO PrxLicenseEvent (LicenseExceedTime, EventId, ClientUser, UserCategory, WorkstationId) VALUES (@now, 700, 'erin', 0, 'W1')",
                "@now", DateTime.UtcNow.AddMinutes(-5).ToFileTimeUtc());

            // The first argument filters on the client user seeded above.
            console.Request<ReportsController>("Reports").ExportLicenseAudit("erin", null, null, null, null, null, 0, 1, 10, "1", "1", "1");
            var session = console.Session;
            string csv = session.Keys.Cast<string>().Select(k => session[k]).OfType<byte[]>().Select(Encoding.UTF8.GetString).Single();
            // The expected label comes from ProxyLicenseEvent's own UserCategoryDisplay for
            // category 0, so the test follows whatever text the entity shows instead of a fixed
            // string.
            Assert.Contains(new ProxyLicenseEvent(TimeSpan.Zero, null) { UserCategory = 0 }.UserCategoryDisplay, csv);
        }

        [Fact]
        public void RecordingsOfAHostAreListedWithTheirDetails()
        {
            var console = Admin();
            Guid host = m_Db.Host("PC-REC", "HR1"), session = Guid.NewGuid();
            // This is one session of 2048 bytes, tied to the new host by WorkstationId and by its
            // key HR1.
            m_Db.Sql("INSERT INTO PrxSession (SessionId, GatewayId, HostKey, WorkstationId, WorkstationUser, RecordingFile, SizeBytes, StartTime, Duration, StartedBy, FileTypeVersion, ExtensionTag) " +
                "VALUES (@s, @s, 'HR1', @h, 'erin', 'rec/hr1.prx', 2048, UTC_TIMESTAMP(), 90, 'alice', 3, '')", "@s", session.ToString(), "@h", host.ToString());

            // The browser description is recorded in the session before the list is requested, as
            // the console's first page would do.
            console.Request<Browser>("Recordings").Init();
            // Only the host id filter is set (the argument after the ten nulls), with page 1 of 10
            // rows.
            var list = (DataSourceResult)Assert.IsType<JsonResult>(console.Request<RecordingsController>("Recordings").SelectUserSession(new DataSourceRequest { Page = 1, PageSize = 10 },
                null, null, null, null, null, null, null, null, null, null, host.ToString(), null)).Data;
            // The host is new to this test, so its one seeded session makes up the whole total.
            Assert.Equal(1, list.Total);

            var detail = (DetailDisplay)((PartialViewResult)console.Request<RecordingsController>("Recordings").UserSessionDetail(session.ToString())).Model;
            // Values come out in the order of the detail's items, so the file type version comes
            // before the station name. The station name is the host's StationName, reached through
            // the session's WorkstationId.
            Assert.Equal(new[] { "3", "PC-REC" }, detail.Items.Where(i => i.SettingDescription == "Station name" || i.SettingDescription == "File Type version").Select(i => i.SettingValue));
        }

        /// <summary>The recordings' Export... popup offers CSV and the current page with the values ExportUserSession reads for them.</summary>
        [Fact]
        public void RecordingsExportPopupChoicesMeanWhatTheExportReads()
        {
            var console = Admin();
            Guid host = m_Db.Host("PC-EXP", "HE1");
            // These are three sessions on one host, started 3, 2 and 1 minutes ago.
            foreach (var (user, minutes) in new[] { ("ursula", 3), ("victor", 2), ("wendy", 1) })
                m_Db.Sql("INSERT INTO PrxSession (SessionId, GatewayId, HostKey, WorkstationId, WorkstationUser, RecordingFile, SizeBytes, StartTime, Duration, StartedBy, FileTypeVersion, ExtensionTag) " +
                    "VALUES (@s, @s, 'HE1', @h, @u, 'rec/he1.prx', 2048, UTC_TIMESTAMP() - INTERVAL @m MINUTE, 90, 'alice', 3, '')", "@s", Guid.NewGuid().ToString(), "@h", host.ToString(), "@u", user, "@m", minutes);

            // The popup's model supplies the values the export reads for the CSV format and
            // current-page choices, so the test passes those values instead of literals.
            var choices = (Models.Misc.Export)((PartialViewResult)console.Request<PopupsController>("Popups").ExportPopup("Section.Recordings")).Model;
            // This asks for page 2 with a page size of 2. The assertion expects page 2 to hold
            // only the newest session: the third row when the three are ordered by start time,
            // oldest first.
            var json = (JsonResult)console.Request<RecordingsController>("Recordings").ExportUserSession(null, null, null, null, null, null, null, null, null, null, host.ToString(),
                2, 2, choices.CsvValue.ToString(), "0", choices.CurrentPageValue.ToString());

            // firstparam of the JSON result carries the export file's name.
            Assert.Contains("Recordings.csv", (string)((dynamic)json.Data).firstparam);
            var session = console.Session;
            string csv = session.Keys.Cast<string>().Select(k => session[k]).OfType<byte[]>().Select(Encoding.UTF8.GetString).Single();
            // Each user is mapped to whether the CSV contains it, so only the 1-minute-old
            // session's user may appear.
            Assert.Equal(new[] { false, false, true }, new[] { "ursula", "victor", "wendy" }.Select(csv.Contains));
        }

        /// <summary>The recordings' Excel export of all columns writes the raw numbers as number cells.</summary>
        [Fact]
        public void RecordingsExcelExportWritesNumbersAsNumbers()
        {
            var console = Admin();
            Guid host = m_Db.Host("PC-XLS", "HX1");
            // SizeBytes 4096 is the value checked in the workbook below.
            m_Db.Sql("INSERT INTO PrxSession (SessionId, GatewayId, HostKey, WorkstationId, WorkstationUser, RecordingFile, SizeBytes, StartTime, Duration, StartedBy, FileTypeVersion, ExtensionTag) " +
                "VALUES (@s, @s, 'HX1', @h, 'xena', 'rec/hx1.prx', 4096, UTC_TIMESTAMP(), 75, 'alice', 3, '')", "@s", Guid.NewGuid().ToString(), "@h", host.ToString());

            console.Request<RecordingsController>("Recordings").ExportUserSession(null, null, null, null, null, null, null, null, null, null, host.ToString(), 1, 10, "1", "1", "1");
            var session = console.Session;
            // The workbook is opened read-only from the single byte array the export left in the
            // session.
            using (var xlsx = SpreadsheetDocument.Open(new MemoryStream(session.Keys.Cast<string>().Select(k => session[k]).OfType<byte[]>().Single()), false))
            {
                // Each row becomes a list of its cells: row 0 is the header and row 1 is the only
                // session's data.
                var rows = xlsx.WorkbookPart.WorksheetParts.Single().Worksheet.Descendants<Row>().Select(r => r.Elements<Cell>().ToList()).ToList();
                // The column is found by its header text, so the check does not depend on column
                // order.
                Cell size = rows[1][rows[0].FindIndex(c => c.InnerText == "Size (bytes)")];
                // A number cell must carry DataType Number and the raw value "4096", not a string
                // cell.
                Assert.Equal(new object[] { CellValues.Number, "4096" }, new object[] { size.DataType.Value, size.InnerText });
            }
        }

        /// <summary>The session's browser description, as the console's first page records it.</summary>
        private sealed class Browser : RecordingsController
        {
            /// <summary>
            /// The class derives from the controller only so a test can call its InitBrowserInfo.
            /// </summary>
            public void Init() => InitBrowserInfo(false);
        }

        [Fact]
        public void RecordingStartedAdjustedAndStoppedBecomesASessionOfItsHost()
        {
            // The gateway's data file is copied to a temp file and DataFile is pointed at it, so
            // the recording calls never change the file in the output folder. The finally block
            // restores the path and deletes the copy.
            string data = Path.GetTempFileName(), before = ProxyGWLib.ProxyGWClass.DataFile;
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, before), data, true);
            ProxyGWLib.ProxyGWClass.DataFile = data;
            try
            {
                var console = Admin();
                // The new recording is found in the data file by its extension tag t17, because
                // the session key the later calls need is only read back from the file.
                console.Request<RecordingsController>("Recordings").BeginRecording("5", "w={0b3f0a52-8a43-4a35-9a6e-2d2c54f1a001}", "t17");
                string key = (string)XElement.Load(data).Elements("recording").Single(r => (string)r.Attribute("extensiontag") == "t17").Attribute("sessionKey");

                // The adjusted stop time of 9 is checked through the recording's relativeStopTime
                // attribute.
                console.Request<RecordingsController>("Recordings").AdjustRecording("9", key);
                Assert.Equal("9", (string)XElement.Load(data).Elements("recording").Single(r => (string)r.Attribute("sessionKey") == key).Attribute("relativeStopTime"));
                console.Request<RecordingsController>("Recordings").EndRecording(key);

                // Ending the recording must leave a session with the same key under a host
                // element.
                Assert.Contains(XElement.Load(data).Elements("host").Elements("session"), s => (string)s.Attribute("key") == key);
            }
            finally
            {
                ProxyGWLib.ProxyGWClass.DataFile = before;
                File.Delete(data);
            }
        }

        [Fact]
        public void DeletingARecordingRemovesItFromTheGateway()
        {
            string data = Path.GetTempFileName(), before = ProxyGWLib.ProxyGWClass.DataFile;
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, before), data, true);
            ProxyGWLib.ProxyGWClass.DataFile = data;
            try
            {
                var console = Admin();
                // This local function deletes one recording and returns the status field of the
                // JSON result; dynamic reads the property of the anonymous object.
                string Status(string key) => (string)((dynamic)((JsonResult)console.Request<RecordingsController>("Recordings").DeleteRecording(key)).Data).status;

                // The first key is expected to exist in the copied file and the second is not, so
                // the two calls must report different statuses.
                string deleted = Status("{9d0c1e8a-1111-4b2c-8d3e-4f5a6b7c8d01}"), unknown = Status("{00000000-0000-0000-0000-000000000001}");
                Assert.NotEqual(deleted, unknown);
                // The deleted key's leading digits must no longer appear anywhere in the file
                // text.
                Assert.DoesNotContain("9d0c1e8a-1111", File.ReadAllText(data));
            }
            finally
            {
                ProxyGWLib.ProxyGWClass.DataFile = before;
                File.Delete(data);
            }
        }
    }
}
