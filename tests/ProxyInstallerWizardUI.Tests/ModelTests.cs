/*
 * Integration tests for the bundle wizard's state model and its SQL pickers, run against a local
 * MySQL-compatible server. FarmDatabase runs once per test class: it loads a catalog script, has
 * DatabaseInstaller create wiz_test_farm, seeds gateway and PIM settings, and builds a second
 * database that holds only licence keys. The tests point a ProxyGWSBundleWizardStateModel at these
 * databases and check what PreLoadDbData reads, and how ProcessPackagePlan rewrites each package's
 * request state for a given installation mode. StubPicker stands in for the picker dialogs and
 * lets a test wait until a presenter has finished loading its list.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using MySqlConnector;
using ProxyDbHelper;
using ProxyInstallerSharedLib;
using WixToolset.BootstrapperApplicationApi;
using Xunit;

namespace ProxyInstallerWizardUI.Tests
{
    /// <summary>Makes the SQL Server catalog stand-in and a farm database wiz_test_farm made by the product's database installer, and wiz_test_farm2 holding only licence keys.</summary>
    public class FarmDatabase : IDisposable
    {
        /// <summary>
        /// Both names are dropped before creation and again in Dispose, so a failed earlier run
        /// leaves nothing behind.
        /// </summary>
        public const string Name = "wiz_test_farm", Other = "wiz_test_farm2";

        public FarmDatabase()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test binaries' folder until a folder holds
            // stubs/SqlServerCatalog/catalog.sql. If no ancestor has it, dir eventually becomes
            // null and the loop throws.
            while (!File.Exists(Path.Combine(dir, "stubs", "SqlServerCatalog", "catalog.sql")))
                dir = Path.GetDirectoryName(dir);
            // The catalog script runs first. Dropping any leftover farm database afterwards lets
            // the installer start from an empty server.
            Execute(File.ReadAllText(Path.Combine(dir, "stubs", "SqlServerCatalog", "catalog.sql")) + "DROP DATABASE IF EXISTS " + Name + ";");
            var installer = new DatabaseInstaller(DatabaseInstaller.Mode.Install, "localhost", Name, SqlAuthenticationType.Windows, null, null, true);
            // The test ExistingFarmDatabasePreFillsTheModel reads this value back as
            // SecretCertThumbprint.
            installer.SetParameter("__SECRETCERTTHUMBPRINT", "ab12");
            installer.Run();
            // The licence value 'K1,,K2, ' contains an empty entry and a trailing space, which the
            // tests expect to disappear: it yields K1 and K2. The OnDemandAppsMode value 2 and the
            // SSL port 4443 are also checked after loading.
            Execute("USE " + Name + "; INSERT INTO PrxGatewaySetting (GatewayId, TabName, GroupName, SettingName, SettingValue) VALUES " +
                "('g1', 't', 'g', 'Licenses', 'K1,,K2, '), ('g1', 't', 'g', 'OnDemandAppsMode', '2');" +
                "INSERT INTO PrxGatewayProtSetting (ProtocolName, GatewayId, IsEnabled, Port) VALUES ('SSL', 'g1', 1, 4443);");
            var farm = new FarmDbInfo(new PrxDbConnectionInfo("localhost", Name, SqlAuthenticationType.Windows, null, null));
            // The host of this URL, gw.example.test, is what the tests expect as PreferredFQDN.
            // The AzureADDomain setting is expected to switch on IsAzureActiveDirectoryInUse.
            farm.SetPIMSetting("IdentityManagerRoot", "https://gw.example.test/pim");
            farm.SetPIMSetting("AzureADDomain", "contoso.test");
            // The second database has just a minimal PrxGatewaySetting table whose licence value '
            // K3 ,K4' carries spaces around its keys.
            Execute("DROP DATABASE IF EXISTS " + Other + "; CREATE DATABASE " + Other + "; CREATE TABLE " + Other + ".PrxGatewaySetting (Id INT, SettingName TEXT, SettingValue TEXT);" +
                "INSERT INTO " + Other + ".PrxGatewaySetting VALUES (1, 'Licenses', ' K3 ,K4');");
        }

        private static void Execute(string sql)
        {
            // Connects over the local Unix socket as the current OS user, with no password. Each
            // call opens its own connection, which is disposed when the call ends.
            using (var connection = new MySqlConnection("Server=" + PrxDbConnectionInfo.LocalSocket + ";Protocol=Unix;User ID=" + Environment.UserName))
            {
                connection.Open();
                new MySqlCommand(sql, connection).ExecuteNonQuery();
            }
        }

        public void Dispose() => Execute("DROP DATABASE IF EXISTS " + Name + "; DROP DATABASE IF EXISTS " + Other);
    }

    /// <summary>
    /// With IClassFixture, one FarmDatabase is created before the first test of this class and
    /// disposed after the last one, so the tests share both databases.
    /// </summary>
    public class ModelTests : IClassFixture<FarmDatabase>
    {
        /// <summary>
        /// Builds a model over a fresh TestBootstrapper and fills only the server and database
        /// fields that PreLoadDbData and the pickers read.
        /// </summary>
        private static ProxyGWSBundleWizardStateModel Model(string server, string database, RelationType relation = RelationType.None)
        {
            var model = new ProxyGWSBundleWizardStateModel(new TestBootstrapper(relation));
            model.SqlAdmin.SqlServerAndInstance = server;
            model.SqlAdmin.SqlDatabaseName = database;
            return model;
        }

        [Fact]
        public void ExistingFarmDatabasePreFillsTheModel()
        {
            // The machine name is used as the server here and is expected to reach the same local
            // server that localhost reaches.
            var model = Model(Environment.MachineName, FarmDatabase.Name);
            Assert.NotNull(model.PreLoadDbData(false));
            Assert.Equal(FarmDbInstallationModeEnum.Join, model.FarmDbInstallationMode);
            Assert.Equal(SqlCredentialsValidation.PASSED_CAN_ACCESS_INSTANCE, model.SqlAdmin.authValidation);
            Assert.Equal(new[] { "K1", "K2" }, model.GatewayLicenseKeys);
            Assert.Equal(4443, model.GatewaySSLProtocolPort);
            Assert.Equal("gw.example.test", model.PreferredFQDN);
            Assert.Equal((OnDemandApplicationAccessType)2, model.OnDemandApplicationAccess);
            Assert.Equal("ab12", model.SecretCertThumbprint);
            Assert.True(model.IsAzureActiveDirectoryInUse);
            Assert.NotNull(model.SqlVersionNumber);
        }

        [Fact]
        public void LicenceKeysAreThoseOfTheDatabaseLastLoadedWithoutSpaces()
        {
            // Loading twice in a row must replace the keys, not merge them: K1 and K2 are gone and
            // ' K3 ,K4' becomes K3 and K4.
            var model = Model("localhost", FarmDatabase.Name);
            model.PreLoadDbData(false);
            model.SqlAdmin.SqlDatabaseName = FarmDatabase.Other;
            model.PreLoadDbData(false);
            Assert.Equal(new[] { "K3", "K4" }, model.GatewayLicenseKeys);
        }

        [Fact]
        public void MissingDatabaseMeansANewFarmAlsoAfterTheFarmWasRead()
        {
            var model = Model("localhost", FarmDatabase.Name);
            Assert.NotNull(model.PreLoadDbData(false));
            // After a successful read, a missing database makes PreLoadDbData return null and sets
            // the mode back to Create, so the earlier Join does not linger.
            model.SqlAdmin.SqlDatabaseName = "wiz_test_absent";
            Assert.Null(model.PreLoadDbData(false));
            Assert.Equal(FarmDbInstallationModeEnum.Create, model.FarmDbInstallationMode);
            // The server's version description is still filled in even though the database itself
            // is absent.
            Assert.Contains("MariaDB", model.SqlVersionDescription);
        }

        [Fact]
        public void UnreachableServerThrowsAndMarksTheCredentials()
        {
            // The port after the comma has no server listening, so the connection fails and the
            // credentials are marked as having an inaccessible instance.
            var model = Model("127.0.0.1,1", "wiz_test_absent");
            Assert.ThrowsAny<Exception>(() => model.PreLoadDbData(false));
            Assert.Equal(SqlCredentialsValidation.FAILED_INSTANCE_INACCESSIBLE, model.SqlAdmin.authValidation);
        }

        [Theory]
        [InlineData(InstallationModeEnum.NewQuick, "proxygwsinstaller", false, RequestState.Present)]
        [InlineData(InstallationModeEnum.NewQuick, "sqlexpresscleaninstall", false, RequestState.Present)]
        [InlineData(InstallationModeEnum.NewQuick, "sqlexpresscleaninstall", true, RequestState.None)]
        [InlineData(InstallationModeEnum.NewDatabaseOnly, "proxydbinstaller", true, RequestState.Present)]
        [InlineData(InstallationModeEnum.NewDatabaseOnly, "proxywcinstaller", true, RequestState.None)]
        [InlineData(InstallationModeEnum.Remove, "proxydbinstaller", true, RequestState.None)]
        [InlineData(InstallationModeEnum.Remove, "proxygwsinstaller", true, RequestState.Absent)]
        [InlineData(InstallationModeEnum.ContinueInstallation, "proxybundlesettings", true, RequestState.Present)]
        [InlineData(InstallationModeEnum.ModifyExistingInstallation, "proxydbinstaller", true, RequestState.None)]
        public void PackagePlanFollowsTheInstallationMode(InstallationModeEnum mode, string packageId, bool sqlFound, RequestState expected)
        {
            var model = Model("localhost", "db");
            model.InstallationMode = mode;
            // Rows with sqlFound false leave SqlVersionNumber null. For example,
            // sqlexpresscleaninstall under NewQuick stays Present without SQL but becomes None
            // when version 10.11 is found.
            model.SqlVersionNumber = sqlFound ? new Version(10, 11) : null;
            model.DetectedDatabaseSchemaVersion = 1004876;
            // The starting state matches what the engine proposes, Absent for Remove and Present
            // otherwise, and ProcessPackagePlan may overwrite it through ref.
            RequestState state = mode == InstallationModeEnum.Remove ? RequestState.Absent : RequestState.Present;
            model.ProcessPackagePlan(packageId, ref state);
            Assert.Equal(expected, state);
        }

        [Theory]
        [InlineData(UserRequestState.Install, RequestState.Present)]
        [InlineData(UserRequestState.Remove, RequestState.Absent)]
        [InlineData(UserRequestState.LeaveAlone, RequestState.None)]
        [InlineData(UserRequestState.None, RequestState.Cache)]
        public void ModifyPlansEachProductAsTheUserAsked(UserRequestState request, RequestState expected)
        {
            var model = Model("localhost", "db");
            model.InstallationMode = InstallationModeEnum.ModifyExistingInstallation;
            model.UserRequestedLocalWCInstall = request;
            // The state starts as Cache, so the UserRequestState.None row shows that the model
            // then leaves the engine's state untouched.
            RequestState state = RequestState.Cache;
            model.ProcessPackagePlan("proxywcinstaller", ref state);
            Assert.Equal(expected, state);
        }

        [Fact]
        public void RemovalDuringAnUpgradeLeavesTheProductsInPlace()
        {
            // The Upgrade relation makes a Remove keep the product installed, giving None instead
            // of the proposed Absent.
            var model = Model("localhost", "db", RelationType.Upgrade);
            model.InstallationMode = InstallationModeEnum.Remove;
            RequestState state = RequestState.Absent;
            model.ProcessPackagePlan("proxypiminstaller", ref state);
            Assert.Equal(RequestState.None, state);
        }

        [Fact]
        public void RestartAndResumeAreReadFromTheEngineVariables()
        {
            var bootstrapper = new TestBootstrapper();
            var model = new ProxyGWSBundleWizardStateModel(bootstrapper);
            Assert.False(model.HasResumeStatePersisted || model.RestartedAfterNetfxForBootstrapper);
            // The variables are set only after the model exists, so the model must read them from
            // the engine each time it is asked rather than once at construction.
            bootstrapper.StandIn.SetVariableString("PROXYBUNDLERESUMESTATE", "3", false);
            bootstrapper.StandIn.SetVariableString("WixBundleForcedRestartPackage", "NetfxForBootstrapper", false);
            Assert.True(model.HasResumeStatePersisted && model.RestartedAfterNetfxForBootstrapper);
        }

        [Fact]
        public void PickersListTheServerAndItsDatabasesAndStoreTheChoice()
        {
            var model = Model(null, null);
            var servers = new StubPicker();
            // The presenter's RequestClose is expected to fire once a choice is made; the handler
            // records that in Closed.
            new SQLServerPickerPresenter(servers, null, model).RequestClose += (s, e) => servers.Closed = true;
            Assert.Contains(Environment.MachineName, servers.WaitForItems());
            servers.Choose(Environment.MachineName);
            Assert.Equal(Environment.MachineName, model.SqlAdmin.SqlServerAndInstance);

            var databases = new StubPicker();
            new SQLDatabasePickerPresenter(databases, null, model).RequestClose += (s, e) => databases.Closed = true;
            List<string> names = databases.WaitForItems();
            Assert.Contains(FarmDatabase.Name, names);
            // The server's own system database mysql must not be offered in the list.
            Assert.DoesNotContain("mysql", names);
            databases.Choose(FarmDatabase.Name);
            Assert.Equal(FarmDatabase.Name, model.SqlAdmin.SqlDatabaseName);
            Assert.True(servers.Closed && databases.Closed);
        }

        [Fact]
        public void DatabasePickerShowsTheConnectionError()
        {
            var picker = new StubPicker();
            new SQLDatabasePickerPresenter(picker, null, Model("127.0.0.1,1", null));
            // On a connection failure the item list is never set, so WaitForItems returns null
            // while the error text is kept.
            Assert.Null(picker.WaitForItems());
            Assert.StartsWith("Exception: ", picker.Error);
        }
    }

    /// <summary>
    /// A picker view for the presenters. The presenter pushes the items, then clears UIBusy, which
    /// releases WaitForItems. Choose plays the user's selection back through
    /// RequestSelectionComplete.
    /// </summary>
    internal class StubPicker : IPickerView
    {
        private readonly ManualResetEventSlim done = new ManualResetEventSlim();
        private List<string> items;
        public string Error, Selected;
        public bool Closed;
        public string StartupMessage { set { } }
        /// <summary>
        /// Only a change to not-busy signals. The event is never reset, so after the first load
        /// every later wait returns at once.
        /// </summary>
        public bool UIBusy { set { if (!value) done.Set(); } }
        public List<string> ItemList { set => items = value; }
        public string SelectedItem => Selected;
        public event EventHandler RequestCancel;
        public event EventHandler RequestSelectionComplete;
        public void ShowErrorMessage(string Message) => Error = Message;
        /// <summary>
        /// Waits at most 30 seconds for loading to end and fails the test otherwise.
        /// </summary>
        public List<string> WaitForItems() { Assert.True(done.Wait(30000)); return items; }
        /// <summary>
        /// Requires the presenter to have subscribed to RequestSelectionComplete; with no handler,
        /// the event is null and raising it throws.
        /// </summary>
        public void Choose(string item) { Selected = item; RequestSelectionComplete(this, EventArgs.Empty); }
    }
}
