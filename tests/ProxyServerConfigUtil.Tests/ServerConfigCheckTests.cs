/*
 * Tests for the server configuration checker against a prepared server from ServerFixture. Collect
 * runs the collection phases over the registry, the database and IIS. The tests then check what
 * was read, rerun only the validation phase on altered bindings, compare a state proposed for a
 * new host name against the current one, and finally execute single change requests and read the
 * results back from the database and from IIS.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Web.Administration;
using PrxCertificateLib;
using ServerConfigCheck;
using Xunit;

namespace ProxyServerConfigUtil.Tests
{
    /// <summary>
    /// With IClassFixture, one ServerFixture is shared by all the tests in this class.
    /// </summary>
    public class ServerConfigCheckTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture server;

        public ServerConfigCheckTests(ServerFixture fixture)
        {
            server = fixture;
        }

        [Fact]
        public void CollectionPhasesReadRegistryDatabaseAndIis()
        {
            ConfigurationState state = server.Collect();

            Assert.True(state.bIsPIMInstalled && state.bIsWCInstalled && state.bIsGWSInstalled);
            Assert.Equal("https://srv.example.test/pim/", state.urlPIM);
            Assert.Equal("srv.example.test", state.fqdn);
            Assert.Equal("4443", state.gwsSSLPort);
            Assert.Equal(server.ServerThumb, state.gwsCertInfo.Thumbprint);
            Assert.Equal("LocalSystem", state.gwsServiceAccount);
            Assert.Equal("10.4", state.GetComponentVersion(2));
            Assert.Equal("443", state.actualWebSitePorts);
            Assert.Equal(server.ServerThumb, state.webBindings.Single().cert.Thumbprint);
            Assert.Equal("[ApplicationPoolIdentity]", state.applicationPoolPIMIdentity);
            Assert.True(state.applicationPoolPIMIsRunning);
            // This reads the live application pool state from IIS, not the collected copy, to show
            // that collecting left the pool running.
            Assert.Equal(ObjectState.Started, new ServerManager().ApplicationPools["PIMPool"].State);
        }

        [Fact]
        public void ValidationFlagsABindingCertificateThatNamesAnotherServer()
        {
            ConfigurationState state = server.Collect();
            var other = new CertificateUtils().GetCertificateInfo(server.MovedThumb, null);
            // The one binding is on port 8443 and uses the certificate issued for another server,
            // so neither the port nor the certificate name matches the Identity Manager URL.
            state.webBindings = new List<IISBindings> { new IISBindings("https", "8443", other) };

            // Only the validation phase runs again, so the rest of the collected state stays as
            // read.
            state.CollectPhase99_ValidateConfiguration();

            Assert.Contains("Identity Manager url 'https://srv.example.test/pim/' has neither a matching port nor certificate name", state.explainConfigDetails);
            Assert.Contains("database entry specifying old.example.test will be updated", state.explainConfigDetails);
        }

        [Fact]
        public void MovedServerGetsNewUrlsCertificateAndRegistryChanges()
        {
            ConfigurationState current = server.Collect();

            ConfigurationState proposed = Program.Propose(current, "new.example.test");
            // ComputeChanges returns true because the proposed state differs from the current one
            // and produces a list of change requests.
            Assert.True(proposed.ComputeChanges(current));

            string[] changes = proposed.changeRequestList.Select(c => c.TypeDescription + ": " + c).ToArray();
            Assert.Contains("Database: Setting 'IdentityManagerRoot' will be set to 'https://new.example.test/pim/'", changes);
            Assert.Contains("Database: Setting 'WebConsoleRootExternal' will be set to 'https://new.example.test/'", changes);
            Assert.Contains("IIS Certificate: Select certificate 'new.example.test'", string.Join("\n", changes));
            Assert.Contains("GWS Certificate: Select certificate 'new.example.test'", string.Join("\n", changes));
            Assert.Contains("HTTP.SYS Reservation: HTTP.SYS Reservation for [https://+:443/ws/gws/] will be made", changes);
            Assert.Contains(@"Registry: Registry name/value pair [https://+:443/]=[443] in 'Software\BrisaRix, Inc.\Proxy v10\BrineLio\Bindings'", changes);
            // The port stays 443, so no IIS binding change and no GWS SSL port change are
            // expected.
            Assert.DoesNotContain(changes, c => c.StartsWith("IIS Binding") || c.StartsWith("GWS SSL Port"));
        }

        [Fact]
        public void ExecutingChangesWritesTheDatabaseAndTheIisConfiguration()
        {
            ConfigurationState state = server.Collect();
            // The change requests read the proposed configuration from this global, so the binding
            // lands on the site set as actualWebSite, Other Site.
            GlobalState._proposedConfiguration = state;
            state.actualWebSite = "Other Site";
            var cert = new CertificateUtils().GetCertificateInfo(server.MovedThumb, null);

            new ChangeRequest_UpdatePIMSetting("WebConsoleRootExternal", "https://new.example.test:8443/").ExecuteChange();
            new ChangeRequest_ChangeIISBinding("Add", "8443", cert).ExecuteChange();

            // The new value is read back directly from PrxPIMSetting, which proves the change was
            // written to the database.
            Assert.Equal("https://new.example.test:8443/", server.Scalar("SELECT SettingValue FROM PrxPIMSetting WHERE SettingName = 'WebConsoleRootExternal'"));
            Binding binding = new ServerManager().Sites["Other Site"].Bindings.Single();
            Assert.Equal(8443, binding.EndPoint.Port);
            // IIS stores the certificate as a hash byte array, so it is turned back into a
            // thumbprint string before comparing.
            Assert.Equal(server.MovedThumb, IISConfigHelper.ByteArrayToThumbprintString(binding.CertificateHash));

            // The removal is given only the port, and afterwards the site is expected to have no
            // bindings left.
            new ChangeRequest_ChangeIISBinding("Remove", "8443").ExecuteChange();
            Assert.Empty(new ServerManager().Sites["Other Site"].Bindings);
        }
    }
}
