/*
 * Connects console sessions to a gateway described by a per-test XML file, then checks the
 * category, identity, rights and licence the connection reports. A static constructor writes the
 * user directory once and publishes it through an environment variable. Connect writes the gateway
 * file, points the process-wide ProxyGWClass.DataFile at it and waits for the connect result.
 * Every test therefore starts with Connect and reads only what that connection holds.
 */
using System;
using System.IO;
using System.Threading;
using Proxy.Common.Enums;
using Proxy.Entity.Common;
using Proxy.SDK;
using Proxy.Security;
using Xunit;

// The gateway stand-in's data file and the directory file are process-wide settings.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ProxyGWLib.Tests
{
    public partial class ConsoleTests
    {
        /// <summary>
        /// These SIDs are shared by the directory and the descriptors. The Alice user is listed as
        /// a member of the group whose SID is Admins, so an ACE for Admins applies to that user;
        /// the Bob SID belongs to no group.
        /// </summary>
        private const string Admins = "S-1-5-21-100-2001", Alice = "S-1-5-21-100-1001", Bob = "S-1-5-21-100-1002";

        static ConsoleTests()
        {
            string directory = Path.Combine(Path.GetTempPath(), "gwlib-directory.txt");
            // Each record is pipe-separated with its kind first. A user record ends with its SID
            // and its group names, and the group record ends with the group SID.
            File.WriteAllLines(directory, new[]
            {
                "domain|CORP|corp.example.com",
                $"user|CORP|alice|pw|Alice|alice@corp.example.com|{Alice}|GatewayAdmins",
                $"user|CORP|bob|pw|Bob|bob@corp.example.com|{Bob}|",
                $"group|CORP|GatewayAdmins|admins|{Admins}",
            });
            Environment.SetEnvironmentVariable("PROXY_DIRECTORY_FILE", directory);
        }

        /// <summary>A console connection of the user to a gateway holding the given descriptors and children.</summary>
        private static GatewayManager Connect(string user, string security, string body, out ProxyEventArgs failure)
        {
            // A new file name for every call keeps one test's gateway data from being read by a
            // later connection.
            string file = Path.Combine(Path.GetTempPath(), "gwlib-console-" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(file, $"<gateway workstationID=\"G_{{6f1c2a40-5d1e-4c3b-9a57-0c8f1e2d3b41}}\" security=\"{security}\" " +
                $"settingsSecurity=\"O:BAG:BAD:(A;;0xEFFFF;;;{Admins})\">{body}</gateway>");
            ProxyGWClass.DataFile = file;
            var manager = new GatewayManager("test");
            var done = new ManualResetEventSlim();
            ProxyEventArgs failed = null;
            // Both handlers are attached before the connect call, so a result raised while
            // ConnectToGatewayByName runs still sets done. On success, failed stays null.
            manager.ProxyConnectSucceededEvent += (s, e) => done.Set();
            manager.ProxyConnectFailedEvent += (s, e) => { failed = e; done.Set(); };
            manager.ConnectToGatewayByName("TCP|2303", "localhost", user, "access-token", "127.0.0.1", "key");
            // Waits up to ten seconds for either event, so a missing result fails the test here
            // instead of hanging it.
            Assert.True(done.Wait(TimeSpan.FromSeconds(10)));
            failure = failed;
            return manager;
        }

        [Fact]
        public void SignedInAdministratorConnectsWithGroupRightsAndFullControlMakesSystemAdministrator()
        {
            // The Admins ACE grants 0xE3FFF and the Everyone ACE grants 0x1, a bit already inside
            // 0xE3FFF, so the data maximum is 0xE3FFF. The settingsSecurity written by Connect
            // gives Admins 0xEFFFF.
            var manager = Connect("CORP\\alice", $"O:BAG:BAD:(A;;0xE3FFF;;;{Admins})(A;;0x1;;;WD)", "", out var failure);

            Assert.Null(failure);
            Assert.Equal(GateWayConnectedState.CONNECTED, manager.ConnectedState);
            Assert.Equal(UserCategoryEnum.SystemAdministrator, manager.UserCategory);
            Assert.Equal(Alice, manager.AccountId);
            // The authority is the directory domain's short name followed by its DNS name in
            // parentheses.
            Assert.Equal("CORP (corp.example.com)", manager.Authority);
            var access = new ProxySecurityManager(manager.GatewayRightsList).GetGatewayPermission(manager.AccountName, manager.AccountId, 0, 0, 0);
            Assert.Equal(0xE3FFF, access.DataMaxAccess);
            Assert.Equal(0xEFFFF, access.SettingMaxAccess);
        }

        [Fact]
        public void UserWithConnectOnlyIsMasterAndDeniedRightsAreTakenAway()
        {
            // Signing in by mail address must resolve to the same directory user. Everyone is
            // allowed 0x101 and the Bob SID is denied 0x100, so 0x101 minus 0x100 leaves 0x1,
            // which is checked below.
            var manager = Connect("bob@corp.example.com", $"O:BAG:BAD:(A;;0x101;;;WD)(D;;0x100;;;{Bob})", "", out var failure);

            Assert.Null(failure);
            Assert.Equal(UserCategoryEnum.Master, manager.UserCategory);
            var security = new ProxySecurityManager(manager.GatewayRightsList);
            Assert.Equal(1, security.GetGatewayPermission(null, Bob, 2, 0, 0).DataMaxAccess);
            // A query for the Alice SID, which is not the connected account, must throw
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => security.GetGatewayPermission(null, Alice, 2, 0, 0));
        }

        [Fact]
        public void UnknownUserAndUserWithoutGatewayRightsAreRefused()
        {
            // An account missing from the directory is refused with the first code. A known user
            // who matches no allow entry, because only Admins is allowed, gets the second code.
            var manager = Connect("CORP\\mallory", "O:BAG:BAD:(A;;0x1;;;WD)", "", out var failure);
            Assert.Equal(unchecked((int)0x80070534), failure.Hr);
            Assert.Equal(GateWayConnectedState.NotConnected, manager.ConnectedState);
            Assert.False(string.IsNullOrEmpty(manager.GatewayConnectError));

            Connect("CORP\\bob", $"O:BAG:BAD:(A;;0x1;;;{Admins})", "", out failure);
            Assert.Equal(unchecked((int)0x80070005), failure.Hr);
        }

        [Fact]
        public void LicenceCountsValidLicencesOnlyAndReportsTrial()
        {
            // Licence A is a trial with a far expiry and limits; B's expiry has already passed, so
            // its larger master count must not count. One host is managed and one active master
            // exists, hence the two counts of "1".
            string licences = "<license key=\"A\" trial=\"1\" expires=\"2999-01-31\" concurrentMasters=\"5\" managedHosts=\"10\" recording=\"1\"/>" +
                "<license key=\"B\" expires=\"2001-01-01\" concurrentMasters=\"50\"/>" +
                "<host key=\"H1\" isManaged=\"1\"/><host key=\"H2\" isManaged=\"0\"/><activeMaster key=\"1\"/>";
            var license = Connect("CORP\\alice", $"O:BAG:BAD:(A;;0xE3FFF;;;{Admins})", licences, out _).GetGatewayLicense();

            Assert.True(license.IsLicenseValid);
            Assert.True(license.IsTrialLicense);
            Assert.Equal("Trial license expires on 2999-01-31.", license.TrialInfo);
            Assert.Equal(5, license.MaxConcurrentMastersCount);
            Assert.True(license.RecordingSupported);
            Assert.Equal("1", license.CurrentManagedHosts);
            Assert.Equal("1", license.CurrentConcurrentMasters);

            // With only the expired licence left, the gateway licence is invalid and its text
            // reports the expiry.
            license = Connect("CORP\\alice", $"O:BAG:BAD:(A;;0xE3FFF;;;{Admins})", "<license key=\"B\" expires=\"2001-01-01\"/>", out _).GetGatewayLicense();
            Assert.False(license.IsLicenseValid);
            Assert.Equal("The Gateway license has expired.", license.TrialInfo);
        }

        [Fact]
        public void GroupRightsAreTheUsersAndPermissionTextNamesTheGeneralRight()
        {
            // The group's own descriptor allows Everyone 0x1 and the built-in Administrators
            // 0xF0003. The Bob user is not in that group, so only 0x1 applies; the host descriptor
            // allows the Bob SID 0x3.
            string group = "<group groupID=\"{a1000000-0000-4000-8000-000000000001}\" groupName=\"G\" " +
                $"security=\"O:BAG:BAD:(A;;0x1;;;WD)(A;;0xF0003;;;S-1-5-32-544)\" hostSecurity=\"O:BAG:BAD:(A;;0x3;;;{Bob})\"/>";
            var manager = Connect("CORP\\bob", "O:BAG:BAD:(A;;0x1;;;WD)", group, out _);
            var security = new ProxySecurityManager(manager.GatewayRightsList);

            var rights = security.GetGroupPermissionForUser(Guid.Parse("a1000000-0000-4000-8000-000000000001"), null, null, 2, null, 0, null);
            Assert.Equal(1, rights.GroupMaxAccess);
            Assert.Equal(3, rights.HostMaxAccess);
            // GetPermissionText turns a mask into text for the named right set and culture, and a
            // zero mask reads None.
            Assert.Equal("View Information", security.GetPermissionText((int)GatewayRights.gatewayViewInformationGeneral, "GatewayRightsGeneral", "en"));
            Assert.Equal("None", security.GetPermissionText(0, "GatewayRightsGeneral", "en"));
            // Parsing 0x101 against GatewayRights must mark gatewayReadActiveHosts as selected.
            Assert.Contains(security.ParseAccessRights("GatewayRights", 0x101, null, "en"), r => r.RightName == "gatewayReadActiveHosts" && r.IsSelected);
        }
    
        [Fact]
        public void HostConnectionNeedsARunningHostAndTheHostAdminRight()
        {
            // H1 is running and allows the Bob SID 0x801. H2 has the same descriptor but is
            // stopped, and H3 is running but allows only 0x1. Only H1 may connect.
            string hosts = $"<host key=\"H1\" isRunning=\"1\" security=\"O:BAG:BAD:(A;;0x801;;;{Bob})\"/>" +
                $"<host key=\"H2\" isRunning=\"0\" security=\"O:BAG:BAD:(A;;0x801;;;{Bob})\"/><host key=\"H3\" isRunning=\"1\" security=\"O:BAG:BAD:(A;;0x1;;;{Bob})\"/>";
            Connect("CORP\\bob", "O:BAG:BAD:(A;;0x1;;;WD)", hosts, out _);
            HostConnectedState Open(string key, out HostManager host)
            {
                host = new HostManager();
                host.ConnectToHost("TCP|2303", "localhost", key, "CORP\\bob", "access-token", "CORP\\bob", null, false);
                // The state follows the connection's events (their handlers run first).
                var manager = host;
                // The condition reads the local copy because a lambda cannot capture the out
                // parameter host. It waits until the state leaves Connecting or ten seconds pass.
                Assert.True(SpinWait.SpinUntil(() => manager.ConnectedState != HostConnectedState.Connecting, TimeSpan.FromSeconds(10)));
                return host.ConnectedState;
            }

            Assert.Equal(HostConnectedState.Connected, Open("H1", out var connected));
            // The host rights the connection reports are the 0x801 from H1's descriptor.
            Assert.Equal(0x801, new ProxyHostSecurityManager(connected).GetRemoteHostPermission().HostAdminRights.AccessMask);
            Assert.Equal(Bob, connected.AccountId);
            Assert.Equal(HostConnectedState.AuthenticationFailed, Open("H2", out _));
            // H3 is refused with the same code as the gateway refusal above, because its 0x1 does
            // not carry the host administration right.
            Assert.Equal(HostConnectedState.AuthenticationFailed, Open("H3", out var refused));
            Assert.Equal(unchecked((int)0x80070005), refused.HostConnectErrorCode);
        }
    }
}
