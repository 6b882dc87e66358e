/*
 * Runs the product's diagnostics reports and checks the text they write. Each test gets a fresh
 * database from the product installer, under a random name, and the report writes into an
 * in-memory StringWriter. Disposal drops that database and any login of the same name. The SQL
 * report is run with Windows and with SQL logins and against a server it cannot reach. The IIS and
 * certificate reports read a generated applicationHost.config and a self-signed certificate.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using MySqlConnector;
using Proxy.Utility.NorroTix;
using Proxy.Utility.NorroTix.Example;
using ProxyDbHelper;
using Xunit;

namespace ProxyUtilityNorroTix.Tests
{
    /// <summary>The diagnostics reports against a database made by the product's installer, and IIS's stand-in config.</summary>
    public class SysInfoReportTests : IDisposable
    {
        private const string Root = "Server=/run/mysqld/mysqld.sock;Protocol=Unix;User ID=root";
        /// <summary>
        /// An eight-hex-digit suffix keeps each test's database apart; the same string also names
        /// the login, the temp folder, the certificate CN and the password suffix.
        /// </summary>
        private readonly string db = "diag_test_" + Guid.NewGuid().ToString("N").Substring(0, 8);
        private readonly StringWriter text = new StringWriter();
        /// <summary>
        /// Wraps text, so assertions read text.ToString() after the calls; findings also collect in
        /// report.PossibleIssues.
        /// </summary>
        private readonly TextReportFile report;

        public SysInfoReportTests()
        {
            report = new TextReportFile(text);
            // Installing in the constructor means every test starts on a full schema, including
            // the PrxGateway and PrxPIMSetting tables used below.
            new DatabaseInstaller(DatabaseInstaller.Mode.Install, ".", db, SqlAuthenticationType.Windows, null, null, true).Run();
        }

        public void Dispose()
        {
            // IF EXISTS is needed on the user because only the SQL-login test creates one.
            Exec($"DROP DATABASE `{db}`; DROP USER IF EXISTS '{db}'@'localhost'");
        }

        private void Exec(string sql)
        {
            // Root names no database, so the test's own database is appended on each call.
            using (var c = new MySqlConnection(Root + ";Database=" + db))
            {
                c.Open();
                new MySqlCommand(sql, c).ExecuteNonQuery();
            }
        }

        [Fact]
        public void SqlReportHoldsConfigurationRows()
        {
            Guid gw = Guid.NewGuid();
            Exec($"INSERT INTO PrxGateway (WorkstationId, DisplayName, IpAddress, Protocol, RunAs, GatewayVersion) VALUES ('{gw}', 'gw', '127.0.0.1', 'TCP', 'svc', '10');" +
                 "INSERT INTO PrxPIMSetting (SettingName, SettingValue) VALUES ('identitymanagerroot', 'https://127.0.0.1/pim')");

            // The row-count query's CAST(... AS NUMERIC(36, 2)) is not MariaDB syntax: it fails last.
            Assert.Throws<MySqlException>(() => new PrxSysInfoNet().DoSQLReporting(report, ".", db, 0, "", ""));

            string s = text.ToString();
            Assert.Matches(@"Version: \d+\.\d+\.\d+-MariaDB", s);
            Assert.Contains("GatewayId: " + gw, s);
            Assert.Contains("SchemaVersion: " + DatabaseInstaller.SchemaVersion, s);
            Assert.Contains("IdentityManagerRoot: https://127.0.0.1/pim", s);
            Assert.Contains("UseAzureAD: << not defined >>", s);
        }

        [Fact]
        public void SqlAuthenticationUsesTheGivenLogin()
        {
            // The login can only read the test database, and its password embeds db, so a leak
            // would show up as "Pw-" in the text.
            Exec($"CREATE USER '{db}'@'localhost' IDENTIFIED BY 'Pw-{db}'; GRANT SELECT ON `{db}`.* TO '{db}'@'localhost'");

            // Record.Exception swallows any failure; the test only checks the lines written before
            // it and that the password shows only as asterisks.
            Record.Exception(() => new PrxSysInfoNet().DoSQLReporting(report, ".", db, 1, db, "Pw-" + db));

            string s = text.ToString();
            Assert.Contains("Authentication: SQL", s);
            Assert.Contains("Password: **********", s);
            Assert.DoesNotContain("Pw-", s);
            Assert.Contains("SchemaVersion: ", s);
        }

        [Fact]
        public void UnreachableServerStopsAfterConnectionStatus()
        {
            // No server answers at this address, so the call must return without throwing, and the
            // report stops after the connection status without querying the version.
            new PrxSysInfoNet().DoSQLReporting(report, "127.0.0.1,1", db, 0, "", "");

            string s = text.ToString();
            Assert.Contains("Connection Status: Exception occurred:", s);
            Assert.DoesNotContain("@@VERSION", s);
        }

        [Fact]
        public void IisBindingCertificatesAreShownWithTheirProblemOrReportedMissing()
        {
            // Holds the key, the certificate and both config files; it is deleted in the finally
            // block.
            string dir = Path.Combine(Path.GetTempPath(), db);
            Directory.CreateDirectory(dir);
            // A self-signed certificate in the machine's personal store: present, but untrusted.
            var openssl = System.Diagnostics.Process.Start("openssl", $"req -x509 -newkey rsa:2048 -nodes -days 30 -subj /CN={db} -keyout {dir}/k.pem -outform DER -out {dir}/c.cer");
            openssl.WaitForExit();
            var untrusted = new X509Certificate2(Path.Combine(dir, "c.cer"));
            var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            store.Add(untrusted);
            // The config has two https bindings. One names a hash that matches no certificate and
            // should give the store error and the PossibleIssues line. The other names the
            // self-signed certificate and should give UntrustedRoot.
            string config = Path.Combine(dir, "applicationHost.config");
            File.WriteAllText(config, $@"<configuration>
  <system.applicationHost>
    <applicationPools><add name='DiagPool' managedPipelineMode='Classic' /></applicationPools>
    <sites><site name='Diag' id='7'>
      <bindings><binding protocol='https' bindingInformation='*:8443:' certificateHash='00DEADBEEF' certificateStoreName='My' />
        <binding protocol='https' bindingInformation='*:9443:' certificateHash='{untrusted.Thumbprint}' certificateStoreName='My' /></bindings>
      <application path='/' applicationPool='DiagPool'><virtualDirectory path='/' physicalPath='{dir}' /></application>
    </site></sites>
  </system.applicationHost>
  <location path='Diag'><system.webServer><security><authentication><anonymousAuthentication enabled='true' /></authentication></security></system.webServer></location>
</configuration>");
            // Sits at the site's physicalPath; its Forms mode is what yields "Forms Auth: Yes".
            File.WriteAllText(Path.Combine(dir, "web.config"), "<configuration><system.web><authentication mode='Forms' /></system.web></configuration>");
            // Points the IIS report at the generated file; it is cleared in finally so other tests
            // see no override.
            Environment.SetEnvironmentVariable("IIS_APPLICATIONHOST_CONFIG", config);
            try
            {
                var info = new PrxSysInfoNet();
                info.DoIISReporting(report);
                info.DoCertificateReporting(report, null);
            }
            finally
            {
                // The machine store outlives the test, so the certificate is removed even when
                // reporting throws.
                store.Remove(untrusted);
                store.Close();
                Environment.SetEnvironmentVariable("IIS_APPLICATIONHOST_CONFIG", null);
                Directory.Delete(dir, true);
            }

            string s = text.ToString();
            Assert.Contains("ManagedPipelineMode: Classic", s);
            Assert.Contains("ERROR: Unable to find certificate in store 'My'", s);
            Assert.Contains($"Certificate: CN={db}", s);
            Assert.Contains("Status: UntrustedRoot", s);
            Assert.Contains("Anonymous Auth: Yes", s);
            Assert.Contains("Forms Auth: Yes", s);
            Assert.Contains("Windows Auth: No", s);
            Assert.Contains("Certificate 00DEADBEEF configured for use but missing from LocalMachine/MY store", report.PossibleIssues);
            Assert.Contains("==== Certificate Store: LocalMachine/Root ====", s);
        }
    }
}
