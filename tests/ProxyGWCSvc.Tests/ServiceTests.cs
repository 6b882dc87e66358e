/*
 * Runs the gateway companion service's managers against the shared TestDb database and a gateway
 * data file. The start test points ProxyGWClass.DataFile at a temporary copy and starts
 * ServiceManager. It waits for the mirrored rows, then rewrites the file and waits for the change
 * to reach the database. Other tests cover the heartbeat's retry limit, the audit transform and
 * cleanup passes, and how the installer reads account parameters. DataFile is static, so each test
 * that changes it restores it in finally.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using Proxy.GWCSvc;
using Proxy.SDK;
using Xunit;

namespace ProxyGWCSvc.Tests
{
    public class ServiceTests : IClassFixture<TestDb>
    {
        /// <summary>
        /// Polls every 100 ms, up to seconds × 10 times, so 10 seconds means at most 100 polls. The
        /// final assertion checks once more, so a timeout fails the test instead of passing
        /// silently.
        /// </summary>
        private static void WaitFor(Func<bool> done, int seconds = 10)
        {
            for (int i = 0; i < seconds * 10 && !done(); i++)
                Thread.Sleep(100);
            Assert.True(done());
        }

        [Fact]
        public void StartMirrorsTheGatewayAndFollowsItsChanges()
        {
            // The service works on a copy, so the edit below never touches the shared data file.
            string file = Path.Combine(Path.GetTempPath(), "gwc-test-" + Guid.NewGuid().ToString("N") + ".xml");
            File.Copy(ProxyGWLib.ProxyGWClass.DataFile, file);
            string before = ProxyGWLib.ProxyGWClass.DataFile;
            ProxyGWLib.ProxyGWClass.DataFile = file;
            var mgr = new ServiceManager();
            try
            {
                mgr.StartOperation();
                // The counts below are read only after the import flag row has appeared.
                WaitFor(() => TestDb.Count("PrxImportFlag", "RightTypeName = 'ALL' AND Target = 3 AND Action = 2") == 1);
                Assert.Equal(4, TestDb.Count("PrxWorkstation"));
                Assert.Equal(3, TestDb.Count("PrxGroup"));
                Assert.Equal(5, TestDb.Count("PrxGroupMember"));
                Assert.Equal(1, TestDb.Count("PrxSession"));
                Assert.Equal(1, TestDb.Count("PrxActiveConcurrentUser", "MasterIdList = '43' AND ClientIdList = '60'"));
                Assert.Equal(1, TestDb.Count("PrxConfiguration", "ConfigKey = 'Heartbeat' AND Module = 'Service'"));

                // The gateway drops a host: the change event removes it with its membership.
                // Replaced whole, as the gateway stand-in writes it: the service reads it on its timer.
                File.WriteAllText(file + ".new", File.ReadAllText(file).Replace("<host key=\"w={0b3f0a52-8a43-4a35-9a6e-2d2c54f1a002}\"", "<removed key=\"w={0b3f0a52-8a43-4a35-9a6e-2d2c54f1a002}\"").Replace("<member key=\"w={0b3f0a52-8a43-4a35-9a6e-2d2c54f1a002}\"/>", ""));
                // The whole new file takes the old one's place, so the service never reads a
                // partly written file.
                File.Replace(file + ".new", file, null);
                // Removing the host also removes its two membership rows, taking the count from 5
                // to 3.
                WaitFor(() => TestDb.Count("PrxHost", "HostId = '0b3f0a52-8a43-4a35-9a6e-2d2c54f1a002'") == 0);
                Assert.Equal(3, TestDb.Count("PrxGroupMember"));
            }
            finally
            {
                mgr.StopOperation();
                ProxyGWLib.ProxyGWClass.DataFile = before;
                File.Delete(file);
            }
        }

        [Fact]
        public void HeartbeatGivesUpAfterRetryCountFailedReconnects()
        {
            string before = ProxyGWLib.ProxyGWClass.DataFile;
            // A path that cannot exist makes every reconnect attempt fail.
            ProxyGWLib.ProxyGWClass.DataFile = "/nonexistent/gateway.xml";
            var gateway = new GatewayManager(true, "test");
            var heartbeat = new HeartbeatManager(gateway, 0);
            var exhausted = new ManualResetEventSlim();
            heartbeat.GatewayRetryErrorEvent += (s, e) => exhausted.Set();
            try
            {
                heartbeat.InitializeHeartbeat();
                // Waits up to 40 seconds for GatewayRetryErrorEvent, which signals that retries
                // are exhausted.
                Assert.True(exhausted.Wait(TimeSpan.FromSeconds(40)));
                Assert.NotEqual(GateWayConnectedState.Connected, gateway.ConnectedState);
                // The heartbeat row is still written, exactly once, while the gateway is
                // unreachable.
                Assert.Equal(1, TestDb.Count("PrxConfiguration", "ConfigKey = 'Heartbeat'"));
            }
            finally
            {
                heartbeat.ClearHeartbeatTimer();
                ProxyGWLib.ProxyGWClass.DataFile = before;
            }
        }

        [Fact]
        public void AuditTransformThenCleanupOfOldRows()
        {
            // UTC FILETIME values: "old" is four months back, so cleanup removes it, and "recent"
            // is now.
            long old = DateTime.UtcNow.AddMonths(-4).ToFileTimeUtc(), recent = DateTime.UtcNow.ToFileTimeUtc();
            // Connection "old" has a type 1 event and a type 2 event ten ticks later. Connection
            // "new" has only a type 1 event, so its EndTime stays null.
            TestDb.Scalar("INSERT INTO PrxAuditLog (AuditTime, EventType, ConnectionKey, UserName, ClientAddress, ApplicationName, ClientUserAuthority, Subscription) VALUES " +
                $"({old}, 1, 'old', 'a', '127.0.0.1', NULL, NULL, NULL), ({old + 10}, 2, 'old', NULL, NULL, NULL, NULL, NULL), ({recent}, 1, 'new', 'b', '127.0.0.1', 'Master', 'CORP', 'Contoso')");
            var transform = new AuditTransformManager();
            transform.InitializeAuditTransform();
            try
            {
                WaitFor(() => TestDb.Count("PrxAuditLog", "IsTransformed = 0") == 0);
            }
            finally
            {
                transform.ClearTimer();
            }
            // The two "old" events fold into one PrxConnectionAudit row whose EndTime is the later
            // event's time.
            Assert.Equal(1, TestDb.Count("PrxConnectionAudit", $"ConnectionKey = 'old' AND EndTime = {old + 10}"));
            Assert.Equal(1, TestDb.Count("PrxConnectionAudit", "ConnectionKey = 'new' AND EndTime IS NULL AND ApplicationName = 'Master' AND ClientUserAuthority = 'CORP' AND Subscription = 'Contoso'"));

            var cleanup = new AuditCleanupManager();
            cleanup.InitializeAuditCleanup();
            // The assertions follow without waiting, so InitializeAuditCleanup must have done a
            // pass before returning.
            cleanup.ClearTimer();
            Assert.Equal(0, TestDb.Count("PrxConnectionAudit", "ConnectionKey = 'old'"));
            Assert.Equal(1, TestDb.Count("PrxConnectionAudit", "ConnectionKey = 'new'"));
            // Only the recent log row survives, because both "old" log rows are removed with their
            // connection.
            Assert.Equal(1, TestDb.Count("PrxAuditLog"));
        }

        /// <summary>
        /// Exposes the protected OnBeforeInstall so the test can call it with an empty state table.
        /// </summary>
        private class Installer : PrxGWCInstaller
        {
            public void BeforeInstall() => OnBeforeInstall(new Hashtable());
        }

        [Fact]
        public void InstallerTakesTheUserAccountFromItsParameters()
        {
            var installer = new Installer { Context = new InstallContext() };
            installer.Context.Parameters["account"] = "User";
            // The user name is trimmed, an empty password becomes null, and the service name is
            // fixed whatever the parameters.
            installer.Context.Parameters["user"] = " CORP\\svc ";
            installer.Context.Parameters["password"] = "";
            installer.BeforeInstall();
            Assert.Equal(ServiceAccount.User, installer.Account);
            Assert.Equal("CORP\\svc", installer.ServiceUsername);
            Assert.Null(installer.ServicePassword);
            Assert.Equal("ProxyGatewayCompanion", installer.ServiceName);
        }
    }
}
