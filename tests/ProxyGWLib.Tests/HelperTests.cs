/*
 * Runs the import helpers against a gateway built from inline XML and checks the rows they write
 * into gwlib_test. TestDb installs that database once per collection through the xUnit collection
 * fixture and drops it at the end. Gateway writes the gateway file, points ProxyGWClass.DataFile
 * at it and waits for the connection. SecurityHelper and HostHelper then read groups and hosts
 * from that gateway and write them to the database.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using MySqlConnector;
using Proxy.Common.Enums;
using Proxy.SDK;
using ProxyDbHelper;
using ProxyGWLib;
using Xunit;

namespace ProxyGWLib.Tests
{
    /// <summary>A fresh product database (the name in App.config), dropped afterwards.</summary>
    public sealed class TestDb : IDisposable
    {
        /// <summary>
        /// The connection starts in the mysql system database because gwlib_test may not exist yet
        /// when the constructor drops it. Count therefore names gwlib_test explicitly.
        /// </summary>
        private const string Root = "Server=/run/mysqld/mysqld.sock;Protocol=Unix;User ID=root;SslMode=None;Database=mysql";

        public TestDb()
        {
            Scalar("DROP DATABASE IF EXISTS gwlib_test");
            new DatabaseInstaller(DatabaseInstaller.Mode.Install, "localhost", "gwlib_test", SqlAuthenticationType.Windows, null, null, true).Run();
        }

        public static object Scalar(string sql)
        {
            using (var c = new MySqlConnection(Root))
            {
                c.Open();
                return new MySqlCommand(sql, c).ExecuteScalar();
            }
        }

        /// <summary>
        /// The where text is pasted in as it is, so callers must pass complete SQL conditions.
        /// </summary>
        public static long Count(string table, string where) => Convert.ToInt64(Scalar("SELECT COUNT(*) FROM gwlib_test." + table + " WHERE " + where));

        public void Dispose() => Scalar("DROP DATABASE IF EXISTS gwlib_test");
    }

    /// <summary>The test classes that work on gwlib_test share one database.</summary>
    [CollectionDefinition("gwlib_test")]
    public class TestDbCollection : ICollectionFixture<TestDb> { }

    [Collection("gwlib_test")]
    public class HelperTests
    {
        /// <summary>
        /// A format string whose {0} takes one digit, so string.Format(Group, 1) ends in
        /// 000000000001.
        /// </summary>
        private const string Group = "a1000000-0000-4000-8000-00000000000{0}";
        private const string User = "S-1-5-21-1004336348-1177238915-682003330-1105";

        /// <summary>A stand-in gateway connected to the given data.</summary>
        private static ProxyGWClass Gateway(string body)
        {
            string file = Path.Combine(Path.GetTempPath(), "gwlib-test-" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(file, "<gateway workstationID=\"G_{6f1c2a40-5d1e-4c3b-9a57-0c8f1e2d3b41}\">" + body + "</gateway>");
            ProxyGWClass.DataFile = file;
            var gateway = new ProxyGWClass();
            var connected = new ManualResetEventSlim();
            // The handler is attached before connect, so a success raised during the call is not
            // missed.
            gateway.onConnectSucceeded += connected.Set;
            gateway.connect("test");
            Assert.True(connected.Wait(TimeSpan.FromSeconds(10)));
            return gateway;
        }

        /// <summary>
        /// Each test here puts exactly one group into the gateway file, so the first group is the
        /// one under test.
        /// </summary>
        private static IProxyGWGroup FirstGroup(ProxyGWClass gateway) => gateway.getGroups().Cast<IProxyGWGroup>().First();

        [Fact]
        public void GroupSecurityDescriptorBecomesAceRowsAndReimportDropsStaleAces()
        {
            string id = string.Format(Group, 1);
            var helper = new SecurityHelper();
            helper.ImportGroupSecurity(FirstGroup(Gateway($"<group groupID=\"{{{id}}}\" groupName=\"G\" " +
                $"security=\"O:BAG:BAD:(A;;0xF0003;;;BA)(D;;0x1;;;{User})\" hostSecurity=\"O:BAG:BAD:(A;;0x1;;;WD)\"/>")), true, false);

            // Every count below narrows to rows with Target 2 and this group's ID as ContextId.
            string group = $"Target = 2 AND ContextId = '{id}'";
            // The allow ACE for BA becomes one row with AceType 0. Its mask 0xF0003 is stored as
            // 983043, the built-in account is resolved to a domain and a name, and the text is
            // groupAllRights.
            Assert.Equal(1, TestDb.Count("PrxSecurityAce", group + " AND RightTypeName = 'GroupRights' AND UserSid = 'S-1-5-32-544' AND AceType = 0 " +
                "AND AccessMask = 983043 AND UserDomain = 'BUILTIN' AND AccountName = 'Administrators' AND PermissionText = 'groupAllRights'"));
            // The deny ACE is stored with AceType 1. The host descriptor's Everyone ACE (S-1-1-0)
            // goes under HostRights, and no SessionRights rows appear because the XML has no such
            // descriptor.
            Assert.Equal(1, TestDb.Count("PrxSecurityAce", group + $" AND RightTypeName = 'GroupRights' AND UserSid = '{User}' AND AceType = 1"));
            Assert.Equal(1, TestDb.Count("PrxSecurityAce", group + " AND RightTypeName = 'HostRights' AND UserSid = 'S-1-1-0'"));
            Assert.Equal(0, TestDb.Count("PrxSecurityAce", group + " AND RightTypeName = 'SessionRights'"));
            Assert.Equal(2, TestDb.Count("PrxImportFlag", group + " AND Action = 2"));

            // The deny ACE is gone from the gateway: the next import removes its row.
            helper.ImportGroupSecurity(FirstGroup(Gateway($"<group groupID=\"{{{id}}}\" groupName=\"G\" security=\"O:BAG:BAD:(A;;0xF0003;;;BA)\"/>")), false, false);
            // The reimported group has no hostSecurity attribute, yet its HostRights row stays:
            // only the group descriptor's stale ACE is removed.
            Assert.Equal(0, TestDb.Count("PrxSecurityAce", group + $" AND UserSid = '{User}'"));
            Assert.Equal(1, TestDb.Count("PrxSecurityAce", group + " AND RightTypeName = 'HostRights'"));
        }

        [Fact]
        public void UserHostListUsesHashedIdsForApplicationHostsAndSkipsOtherVirtualHosts()
        {
            // Three hosts are listed: a real workstation GUID, an Application_ virtual host, and
            // another virtual host whose ID fits neither form.
            var gateway = Gateway("<host key=\"H1\" workstationID=\"{0b3f0a52-8a43-4a35-9a6e-2d2c54f1a001}\" machine=\"pc1\"/>" +
                "<host key=\"GWS\" workstationID=\"Application_GWS01_000\" machine=\"virtual\"/>" +
                "<host key=\"V\" workstationID=\"Something_Else\" machine=\"virtual\"/>");
            new HostHelper().ImportHostsForUser(gateway.getHosts(), "alice", ProxyUserCategory.usercatMaster);

            // An Application_ ID is not a GUID, so its row uses the MD5 hash of the ID read as a
            // GUID; the expected value is computed the same way.
            string hashed = Guid.Parse(Proxy.Common.Utils.ProxyUtils.GetMd5Hash("Application_GWS01_000")).ToString();
            // There are two rows, not three, because the other virtual host is skipped;
            // usercatMaster is stored as category 2.
            Assert.Equal(2, TestDb.Count("PrxUserHost", "UserName = 'alice' AND UserCategory = 2"));
            Assert.Equal(1, TestDb.Count("PrxUserHost", "HostId = '0b3f0a52-8a43-4a35-9a6e-2d2c54f1a001'"));
            Assert.Equal(1, TestDb.Count("PrxUserHost", $"HostId = '{hashed}'"));
        }
    }
}
