/*
 * Integration tests that rebuild a MySQL database, seed two hosts and two accounts, then call the
 * web console data managers and assert what they return. The constructor drops the database, runs
 * the installer to recreate the schema, and inserts the seed rows. Dispose drops the database
 * again. xUnit builds a new instance for each test, so every test starts from the same fresh seed.
 * The Sql helper sends each statement over the local socket and binds @p0, @p1 and so on in
 * argument order. Master adds active-master rows that several tests build on.
 */
using System;
using System.Linq;
using MySqlConnector;
using Proxy.Common.Enums;
using Proxy.Data;
using ProxyDbHelper;
using Xunit;

namespace ProxyData.Tests
{
    /// <summary>The data manager reads the web console's dashboard and start-up rest on, against a database the installer makes.</summary>
    [Collection("db")]
    public sealed class WebConsoleDataTests : IDisposable
    {
        /// <summary>
        /// The name is concatenated unquoted into DROP DATABASE and the connection string, so it
        /// must stay a plain identifier.
        /// </summary>
        private const string Db = "proxydata_test";
        /// <summary>
        /// Static, so every test in a run shares these two ids. This is harmless because each test
        /// reinstalls the database before seeding them.
        /// </summary>
        private static readonly Guid HostA = Guid.NewGuid(), HostB = Guid.NewGuid();

        /// <summary>
        /// Order matters: the drop connects without a database (inDb false) because the database
        /// may not exist yet. The installer must finish before any seed insert can find its tables.
        /// </summary>
        public WebConsoleDataTests()
        {
            Sql("DROP DATABASE IF EXISTS " + Db, false);
            new DatabaseInstaller(DatabaseInstaller.Mode.Install, "localhost", Db, SqlAuthenticationType.Windows, null, null, true).Run();
            // Each tuple holds id, name and IsRunning. Alpha is running (1) and beta is not (0).
            // @p1 fills HostKey, StationName and MachineName, so all three read "w=alpha" or
            // "w=beta".
            foreach (var host in new[] { Tuple.Create(HostA, "alpha", 1), Tuple.Create(HostB, "beta", 0) })
                Sql("INSERT INTO PrxHost (HostId, HostType, LastConnect, LastStatus, LastUpdate) VALUES (@p0, 0, NOW(), 0, NOW());" +
                    "INSERT INTO PrxWorkstation (HostId, HostKey, StationName, MachineName, IpAddress, LastKnownIpAddress, Protocol, SerialNumber, HostCRC, HostVersion, HostCaps, " +
                    "IsKnownGateway, IsManaged, IsRunning, IsSharedSecret, LastStatusIsControlConnection) VALUES (@p0, @p1, @p1, @p1, '', '', 'TCP', '', 0, '', 0, 0, 1, @p2, 0, 0)",
                    true, host.Item1, "w=" + host.Item2, host.Item3);
            // Token 1 is an administrator (category 1) and token 2, ann, is category 2. The
            // PrxUserHost row links ann only to HostB, which is why the limited-user queries below
            // see only beta. The C# text CORP\\\\admin reaches MySQL as CORP\\admin, and MySQL's
            // backslash escape stores it as CORP\admin.
            Sql("INSERT INTO PrxAccount (TokenId, AccountSid, AccountFullName, UserCategory) VALUES (1, 'S-1', 'CORP\\\\admin', 1), (2, 'S-2', 'CORP\\\\ann', 2);" +
                "INSERT INTO PrxUserHost (UserName, HostId, UserCategory) VALUES ('CORP\\\\ann', @p0, 2)", true, HostB);
        }

        /// <summary>
        /// Runs after each test, so the next constructor begins with the database gone.
        /// </summary>
        public void Dispose() => Sql("DROP DATABASE IF EXISTS " + Db, false);

        /// <summary>
        /// With inDb true the connection names the test database. With inDb false it does not,
        /// which the drop statements need.
        /// </summary>
        private static void Sql(string sql, bool inDb, params object[] values)
        {
            using (var c = new MySqlConnection("Server=/run/mysqld/mysqld.sock;Protocol=Unix;User ID=root;SslMode=None" + (inDb ? ";Database=" + Db : "")))
            {
                c.Open();
                var command = new MySqlCommand(sql, c);
                for (int i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("@p" + i, values[i] is Guid ? values[i].ToString() : values[i]);
                // Semicolon-joined statements go out as one command text, so one call can seed
                // several tables.
                command.ExecuteNonQuery();
            }
        }

        private static void Master(long id, string hostKey, string ip, int service, string process)
        {
            Sql("INSERT INTO PrxActiveMaster (Id, HostKey, MasterKey, MasterUser, IpAddress, MachineName, AuthenticatedUser, Protocol, Port, IsEncrypted, HasInputControl, EnumService, " +
                "StartTime, ProcessId, ApplicationName, UserCategory) VALUES (@p0, @p1, 'm1', 'ann', @p2, 'pc1.corp.local', 'CORP\\\\ann', 'TCP', 2303, 1, @p3, @p3, UTC_TIMESTAMP(), @p4, 'Master', 2)",
                true, id, hostKey, ip, service, process);
        }

        /// <summary>
        /// There is one session on each host. The administrator (token 0) is expected to count
        /// both, so all is 2. Ann (token 2) reaches only beta through PrxUserHost, so own is 1.
        /// </summary>
        [Fact]
        public void SessionsOfEveryHostForASignedInAdministratorOfTheListedHostsForOthers()
        {
            Sql("INSERT INTO PrxSession (SessionId, GatewayId, HostKey, WorkstationId, WorkstationUser, RecordingFile, SizeBytes, StartTime, Duration, StartedBy, FileTypeVersion, ExtensionTag) " +
                "VALUES (UUID(), UUID(), 'w=alpha', @p0, 'ann', 'a.rec', 1, NOW(), 5, 'ann', 1, ''), (UUID(), UUID(), 'w=beta', @p1, 'ann', 'b.rec', 1, NOW(), 5, 'ann', 1, '')", true, HostA, HostB);

            using (var sessions = new PrxSessionDataManager())
            {
                // Token 0: an administrator the gateway signed in, with no account row.
                sessions.GetSessionForCriteria(new Proxy.Entity.Web.UserSessionSearchCriteria { UserCategory = ProxyUserCategory.usercatAdministrator, RowsPerPage = 10 }, 0, out int all);
                var listed = sessions.GetSessionForCriteria(new Proxy.Entity.Web.UserSessionSearchCriteria { UserCategory = ProxyUserCategory.usercatMaster, RowsPerPage = 10 }, 2, out int own);
                Assert.Equal(new[] { 2, 1 }, new[] { all, own });
                Assert.Equal("w=beta", listed.Single().HostKey);
                // A 1-byte size is expected to display as "1".
                Assert.Equal("1", listed.Single().SizeBytesDisplay);
            }
        }

        /// <summary>
        /// 3145728 bytes is 3 × 1048576, which the test expects to show as "3.0" MB next to a count
        /// of 1.
        /// </summary>
        [Fact]
        public void DashboardStatisticsCountTheDatabaseAndShowRecordingRowsOnlyWhereRecorded()
        {
            Sql("INSERT INTO PrxGroup (GroupId, Name, Ordinal, GroupType) VALUES (UUID(), 'Sales', 1, 0); " +
                "INSERT INTO PrxSession (SessionId, GatewayId, HostKey, WorkstationId, WorkstationUser, RecordingFile, SizeBytes, StartTime, Duration, StartedBy, FileTypeVersion, ExtensionTag) " +
                "VALUES (UUID(), UUID(), 'w=alpha', @p0, 'ann', 'a.rec', 3145728, NOW(), 5, 'ann', 1, '')", true, HostA);
            Master(1, "w=alpha", "10.0.0.9", 1, Guid.NewGuid().ToString());

            using (var data = new ProxyDataManager())
            {
                var withRecording = data.GetGatewayStatistics(true).ToDictionary(s => s.SettingDescription, s => s.SettingValue);
                // Only alpha is seeded with IsRunning 1, out of two hosts, giving "1 / 2".
                Assert.Equal("1 / 2", withRecording["Hosts (running / total)"]);
                Assert.Equal("1", withRecording["Host groups"]);
                // One master row and no client rows give "1 / 0".
                Assert.Equal("1 / 0", withRecording["Active connections (masters / clients)"]);
                Assert.Equal("1 / 3.0", withRecording["Recorded sessions (count / MB)"]);
                // Passing false must drop every recording row from the statistics.
                Assert.DoesNotContain(data.GetGatewayStatistics(false), s => s.SettingDescription.StartsWith("Recorded") || s.SettingDescription.StartsWith("Active recordings"));
            }
        }

        [Fact]
        public void MastersWidgetGroupsServicesAndShowsALimitedUserOnlyItsHosts()
        {
            string process = Guid.NewGuid().ToString();
            // Masters 1 and 2 share the same IP and process id and are expected to merge into one
            // alpha entry. That is why the total is 2 rather than 3.
            Master(1, "w=alpha", "10.0.0.20", 1, process);
            Master(2, "w=alpha", "10.0.0.20", 3, process);
            Master(3, "w=beta", "10.0.0.3", 1, Guid.NewGuid().ToString());

            using (var active = new PrxActiveDataManager())
            {
                int total;
                var all = active.GetActiveHostData(1, 0, 5, "PAM.IpAddressSortable ASC", out total, TimeSpan.FromHours(2), "yyyy-MM-dd", false);
                Assert.Equal(2, total);
                Assert.Equal(new[] { "w=beta", "w=alpha" }, all.Select(h => h.StationName));
                // Alpha's merged entry includes master 1, whose service 1 also set
                // HasInputControl.
                Assert.True(all[1].IC);

                // Token 2 is ann, linked only to HostB, so only beta comes back and the total is
                // 1.
                var own = active.GetActiveHostData(2, 0, 5, "", out total, TimeSpan.Zero, "yyyy-MM-dd", false);
                Assert.Equal("w=beta", own.Single().HostKey);
                Assert.Equal(1, total);
            }
        }

        [Fact]
        public void AccountsWidgetCountsTheHostsOfEachLicenseHolder()
        {
            Master(1, "w=alpha", "10.0.0.1", 1, Guid.NewGuid().ToString());
            Master(2, "w=beta", "10.0.0.1", 1, Guid.NewGuid().ToString());
            // Ann's MasterIdList names masters 1 and 2, so ann is expected to count 2 hosts. Bob's
            // list is NULL, so bob counts 0.
            Sql("INSERT INTO PrxActiveConcurrentUser (Id, LicenseCount, StartTime, AuthenticatedUser, UserCategory, IpAddress, MasterIdList) VALUES " +
                "(7, 1, UTC_TIMESTAMP(), 'CORP\\\\ann', 2, '10.0.0.1', '1, 2'), (8, 1, UTC_TIMESTAMP() - INTERVAL 1 HOUR, 'CORP\\\\bob', 2, '10.0.0.2', NULL)", true);

            using (var active = new PrxActiveDataManager())
            {
                int total;
                var users = active.GetActiveConcurrentData(0, 5, "T1.IpAddressSortable DESC", out total, TimeSpan.Zero, "yyyy-MM-dd");
                Assert.Equal(new[] { 0, 2 }, users.Select(u => u.ConnectedHostCount));
                Assert.Equal(2, users[0].TotalCount);
            }
        }

        [Fact]
        public void AuditsOfTheLastDayFilterByServiceAndStatusAndPage()
        {
            DateTime now = DateTime.UtcNow;
            int n = 0;
            // Each tuple holds an hour offset, an EventType and a ConnectionStatus. The stations
            // are host0 to host4 in order. Times are stored as UTC FILETIME values.
            foreach (var e in new[] { Tuple.Create(-1, 1, 1), Tuple.Create(-2, 3, 1), Tuple.Create(-3, 8, 1), Tuple.Create(-4, 1, 0), Tuple.Create(-30, 1, 1) })
                Sql("INSERT INTO PrxEventAudit (EventId, ClientUser, MasterUser, StartTime, ConnectionStatus, EventType, StationName, MachineName) VALUES (UUID(), 'ann', 'ann', @p0, @p1, @p2, @p3, @p3)",
                    true, now.AddHours(e.Item1).ToFileTimeUtc(), e.Item3, e.Item2, "host" + n++);

            using (var reports = new PrxReportDataManager())
            {
                int total;
                // Both window bounds are now shifted by -5 hours and span one day. Host4, at -30
                // hours, falls outside the window.
                TimeSpan offset = TimeSpan.FromHours(-5);
                // Host2 (type 8) is outside the type list "1,2,3,4,5,6", and host3 has status 0.
                // That leaves host0 and host1, so the total is 2. A page size of 1 returns only
                // the newest, host0.
                var page = reports.GetEventData(0, 1, string.Empty, null, null, null, now.Add(offset).AddDays(-1), now.Add(offset), true, null, "1,2,3,4,5,6",
                    null, null, null, out total, offset, "yyyy-MM-dd HH:mm");
                Assert.Equal(2, total);
                Assert.Equal("host0", page.Single().StationName);
                // The test expects event type 1 to read back as HostService.RemoteDisplay.
                Assert.Equal(HostService.RemoteDisplay, page[0].EventType);
            }
        }

        [Fact]
        public void ServicesAuditFindsTheEventsWhoseProtocolPortAndSubscriptionContainTheSearchedText()
        {
            Sql("INSERT INTO PrxEventAudit (EventId, StartTime, ConnectionStatus, EventType, StationName, Protocol, Port, Subscription) VALUES " +
                "(UUID(), @p0, 1, 1, 'a', 'TCP', '2303', 'Contoso'), (UUID(), @p0, 1, 1, 'b', 'SSL', '443', 'Fabrikam')", true, DateTime.UtcNow.ToFileTimeUtc());

            using (var reports = new PrxReportDataManager())
            {
                // "TC", "230" and "onto" are substrings of TCP, 2303 and Contoso. All three match
                // row a. Row b matches none.
                var rows = reports.GetEventData(0, 10, null, null, null, null, null, null, null, null, null, "TC", "230", "onto", out int total, TimeSpan.Zero, "yyyy-MM-dd");
                Assert.Equal("a", rows.Single().StationName);
            }
        }

        [Fact]
        public void ConnectionReportFindsTheUsersThatContainTheSearchedText()
        {
            // The stored names become CORP\bob and CORP\alice after MySQL's backslash escape, so
            // the search text "bob" matches only the first.
            Sql("INSERT INTO PrxConnectionAudit (ConnectionKey, BeginTime, UserName) VALUES ('c1', @p0, 'CORP\\\\bob'), ('c2', @p0, 'CORP\\\\alice')", true, DateTime.UtcNow.ToFileTimeUtc());

            using (var reports = new PrxReportDataManager())
            {
                var rows = reports.GetConnectionData(0, 10, null, "bob", null, null, null, null, null, null, null, out int total, TimeSpan.Zero, "yyyy-MM-dd");
                Assert.Equal("CORP\\bob", rows.Single().ClientUser);
            }
        }

        [Fact]
        public void ConsoleConfigurationComesFromItsTables()
        {
            // The ON DUPLICATE KEY clause lets the PIM insert update values when the installer has
            // already created those keys.
            Sql("INSERT INTO PrxNetworkConfig (ConfigKey, ConfigValue) VALUES ('LocalNetworkAddresses', '10.0.0.0/8'), ('TrustedDeviceList', '10.1.1.1');" +
                "INSERT INTO PrxPIMSetting (SettingName, SettingValue) VALUES ('IdentityManagerRoot', 'https://h/pim/'), ('ExternalLoginAllowed', 'True') ON DUPLICATE KEY UPDATE SettingValue = VALUES(SettingValue);" +
                "UPDATE PrxConfiguration SET ConfigValue = 'Enabled' WHERE ConfigKey = 'HodIsEnabled'", true);

            using (var config = new PrxConfigDataManager())
            {
                string local, exceptions, trusted;
                config.GetNetworkConfiguration(out local, out exceptions, out trusted);
                // No exception list was inserted, and the test expects an empty string for it.
                Assert.Equal(new[] { "10.0.0.0/8", "", "10.1.1.1" }, new[] { local, exceptions, trusted });
                Assert.Equal("https://h/pim/", config.GetRootUrlConfiguration().Single().ConfigValue);
                Assert.Equal("True", config.GetWebConsoleConfiguration().Single(c => c.ConfigKey == "ExternalLoginAllowed").ConfigValue);
                Assert.Contains(config.GetAccessConfiguration(), c => c.ConfigKey == "GatewayProtocolInternal");
                // Setting HodIsEnabled alone is expected to leave the feature off.
                Assert.False(config.IsHodEnabled());
                Sql("UPDATE PrxConfiguration SET ConfigValue = 'Y' WHERE ConfigKey = 'HodIsLicensed'", true);
                // The same manager instance reports the change, so the value is read from the
                // table on each call.
                Assert.True(config.IsHodEnabled());
            }
        }

        [Fact]
        public void LoginGatewayListsEnabledProtocolsSslFirst()
        {
            // UDP is inserted but disabled, and SSL is inserted after TCP.
            Sql("INSERT INTO PrxGateway (WorkstationId, DisplayName, ServerName, IpAddress, Protocol, RunAs, GatewayVersion) VALUES (@p0, 'GW', 'gw.local', '127.0.0.1', 'TCP', 'svc', '11');" +
                "INSERT INTO PrxGatewayProtSetting (ProtocolName, GatewayId, IsEnabled, Port) VALUES ('TCP', @p0, 1, 2303), ('SSL', @p0, 1, 443), ('UDP', @p0, 0, 2303)", true, Guid.NewGuid());

            using (var data = new ProxyDataManager())
            using (var gateways = new PrxGatewayDataManager())
            {
                // Only enabled protocols appear, SSL before TCP, each shown as protocol|port.
                Assert.Equal(new[] { "SSL|443", "TCP|2303" }, data.GetLoginGateway().Select(g => g.ProtocolName + "|" + g.Port));
                Assert.Equal("GW", gateways.GetGateway().DisplayName);
            }
        }

        [Fact]
        public void HostProvisioningAccountCarriesItsPrimaryWorkstation()
        {
            // This gives ann (token 2) HostA as its workstation.
            Sql("UPDATE PrxAccount SET WorkstationId = @p0 WHERE TokenId = 2", true, HostA);

            using (var accounts = new PrxAccountDataManager())
            {
                int total;
                // The name is passed with the same doubled backslash used in the seed text, with
                // category 2. One row is expected, and its station name "w=alpha" comes from
                // HostA's workstation row.
                var rows = accounts.GetUserCategoryData("CORP\\\\ann", null, null, 2, 0, 10, null, 2, out total, TimeSpan.Zero, null, null, "yyyy-MM-dd");
                Assert.Equal(1, total);
                Assert.Equal(HostA, rows[0].WorkstationId);
                Assert.Equal("w=alpha", rows[0].StationName);
                // Ann is category 2, so a query for category 1 is expected to return nothing.
                Assert.Empty(accounts.GetUserCategoryData("CORP\\\\ann", null, null, 1, 0, 10, null, null, out total, TimeSpan.Zero, null, null, null));
            }
        }
    }
}
