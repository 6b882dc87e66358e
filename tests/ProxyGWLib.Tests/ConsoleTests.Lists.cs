/*
 * Checks which groups, hosts and active hosts a console connection exposes. Each test connects
 * through Connect to a gateway built from inline XML, then counts the rows that connection left in
 * the shared gwlib_test database. The tests run in that collection, so they share one database and
 * must clear any table whose rows they count.
 */
using System;
using Proxy.Data;
using Proxy.Entity.Security;
using Proxy.Security;
using Xunit;

namespace ProxyGWLib.Tests
{
    [Collection("gwlib_test")]
    public partial class ConsoleTests
    {
        private const string Pc1 = "0b3f0a52-8a43-4a35-9a6e-2d2c54f1a0c1", Pc2 = "0b3f0a52-8a43-4a35-9a6e-2d2c54f1a0c2";

        [Fact]
        public void MastersConnectionListsTheGroupsAndHostsHisRightsGiveUnderHisToken()
        {
            // Rows left by earlier tests would be counted too, so both user tables start empty.
            TestDb.Scalar("DELETE FROM gwlib_test.PrxUserHost; DELETE FROM gwlib_test.PrxUserGroup");
            var manager = Connect("CORP\\bob", "O:BAG:BAD:(A;;0x1;;;WD)",
                $"<host key=\"w={{{Pc1}}}\" workstationID=\"{{{Pc1}}}\" machine=\"pc1\"/><host key=\"w={{{Pc2}}}\" workstationID=\"{{{Pc2}}}\" machine=\"pc2\"/>" +
                $"<group groupID=\"{{a1000000-0000-4000-8000-000000000001}}\" groupName=\"Lab\" hostSecurity=\"O:BAG:BAD:(A;;0x60F;;;{Bob})\"><member key=\"w={{{Pc1}}}\"/></group>", out var failure);

            Assert.Null(failure);
            // Selects the connected account's rows through its token with category 2, the category
            // HostHelper stores for a master connection.
            string account = $"UserName IN (SELECT AccountFullName FROM gwlib_test.PrxAccount WHERE TokenId = {manager.TokenId} AND UserCategory = 2)";
            Assert.Equal(1, TestDb.Count("PrxUserGroup", account));
            // Only pc1 is a member of the group whose host descriptor allows the Bob SID, so only
            // pc1 may be listed for that account and pc2 must not be.
            Assert.Equal(1, TestDb.Count("PrxUserHost", account + $" AND HostId = '{Pc1}'"));
            Assert.Equal(0, TestDb.Count("PrxUserHost", account + $" AND HostId = '{Pc2}'"));
        }

        [Fact]
        public void HostWhoseLastOwnEntryIsRemovedIsReadAgain()
        {
            var manager = Connect("CORP\\alice", $"O:BAG:BAD:(A;;0xE3FFF;;;{Admins})",
                $"<host key=\"w={{{Pc1}}}\" workstationID=\"{{{Pc1}}}\" machine=\"pc1\" security=\"O:BAG:BAD:(A;;0x1;;;{Bob})\"/>", out _);
            var security = new ProxySecurityManager(manager.GatewayRightsList);

            HostSecurity host = security.GetHostSecurity("w={" + Pc1 + "}");
            // The host's descriptor holds a single entry, for the Bob SID. Marking it removed and
            // saving leaves the host with no own rights, so reading the host again must report an
            // empty list.
            host.HostRights[0].CurrentState = Proxy.Common.Enums.DataState.Removed;
            security.SetHostSecurity(host, Guid.Parse(Pc1), false, true, false);

            Assert.Empty(security.GetHostSecurity("w={" + Pc1 + "}").HostRights);
        }

        [Fact]
        public void SystemAdministratorNeverImportedSeesTheActiveHosts()
        {
            // The administrator's account row is deleted, so the connection meets an account that
            // was never imported. Exactly one active master row is set up for the list to return.
            TestDb.Scalar($"DELETE FROM gwlib_test.PrxAccount WHERE AccountSid = '{Alice}'; DELETE FROM gwlib_test.PrxActiveMaster; " +
                "INSERT INTO gwlib_test.PrxActiveMaster (Id, HostKey, MasterKey, Port, IsEncrypted, HasInputControl, EnumService, StartTime, ProcessId, UserCategory) " +
                "VALUES (1, 'w=H', '2B', 0, 1, 1, 1, UTC_TIMESTAMP(), UUID(), 1)");
            var manager = Connect("CORP\\alice", $"O:BAG:BAD:(A;;0xE3FFF;;;{Admins})", "", out _);

            // Exactly one row is expected: the active master inserted above, seen through the
            // administrator's token.
            using (var active = new PrxActiveDataManager())
                Assert.Single(active.GetActiveHostData(manager.TokenId, 0, 10, null, out _, TimeSpan.Zero, null, false));
        }
    }
}
