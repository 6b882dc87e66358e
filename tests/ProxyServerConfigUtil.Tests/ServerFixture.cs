/*
 * Builds a throwaway server for the config-check tests: a temp folder whose name is also the
 * MariaDB database name, with the Mono registry, the IIS applicationHost.config and the HTTP.SYS
 * URL ACL file all redirected into that folder through environment variables. The constructor's
 * order matters: certificates come first because their thumbprints feed the gateway certificate
 * row and the IIS binding, the installer must create the tables before any rows go in, and
 * registry values and the IIS file follow. Sql and Scalar open a fresh Unix-socket connection on
 * each call. Collect runs the checker's first three phases against this server, and Dispose
 * removes the certificates, the database and the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;
using MySqlConnector;
using ProxyDbHelper;
using ServerConfigCheck;

namespace ProxyServerConfigUtil.Tests
{
    /// <summary>
    /// A server holding all three components: a database made by the product's installer, the
    /// registry (Mono's, moved to a temp folder), the IIS and HTTP.SYS stand-ins' files, and two
    /// certificates in the machine store (removed again at the end).
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        public const string Product = @"Software\Proxy Networks, Inc.\Proxy v10\";
        /// <summary>
        /// Eight hex digits of a fresh GUID keep fixtures apart; the constructor reuses this
        /// folder's name as the database name, e.g. scc_test_1a2b3c4d.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "scc_test_" + Guid.NewGuid().ToString("N").Substring(0, 8));
        public readonly string Database;
        public readonly string ServerThumb, MovedThumb;
        public readonly Guid Machine = Guid.NewGuid();

        public ServerFixture()
        {
            Directory.CreateDirectory(Dir);
            Database = Path.GetFileName(Dir);
            // Set before any registry or IIS access so that everything reads and writes inside
            // Dir; these variables are process-wide, so other code in the same process sees them
            // too.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Dir, "registry"));
            Environment.SetEnvironmentVariable("IIS_APPLICATIONHOST_CONFIG", Path.Combine(Dir, "applicationHost.config"));
            Environment.SetEnvironmentVariable("HTTPSYS_URLACL_FILE", Path.Combine(Dir, "urlacl.txt"));
            // ServerThumb is bound in the database and in IIS below; MovedThumb is a second
            // certificate for another host name that nothing here binds.
            ServerThumb = AddCertificate("srv.example.test");
            MovedThumb = AddCertificate("new.example.test");

            // Windows authentication with an empty login and password; the rows inserted below
            // need the tables this creates.
            new DatabaseInstaller(DatabaseInstaller.Mode.Install, "localhost", Database, SqlAuthenticationType.Windows, "", "", true).Run();
            // Three component rows of types 0 to 2, all recorded on old.example.test, which
            // differs from the certificate's host name srv.example.test.
            Sql("INSERT INTO PrxComponent (ComponentId, ComponentType, ServerName, RunAs, ComponentVersion) VALUES (@id,0,'old.example.test','LocalSystem','10.4'),(@id,1,'old.example.test','[ApplicationPoolIdentity]','10.4'),(@id,2,'old.example.test','[ApplicationPoolIdentity]','10.4')");
            // ON DUPLICATE KEY UPDATE overwrites any values the installer already seeded under
            // these setting names.
            Sql("INSERT INTO PrxPIMSetting (SettingName, SettingValue) VALUES ('IdentityManagerRoot','https://srv.example.test/pim/'),('WebConsoleRootInternal','https://srv.example.test/'),('WebConsoleRootExternal','https://srv.example.test/') ON DUPLICATE KEY UPDATE SettingValue = VALUES(SettingValue)");
            Sql("INSERT INTO PrxGatewayProtSetting (ProtocolName, GatewayId, IsEnabled, Port) VALUES ('SSL', @id, 1, 4443)");
            Sql("INSERT INTO PrxGatewaySetting (GatewayId, TabName, GroupName, SettingName, SettingValue) VALUES (@id,'Security','PIM','TrustedDeviceList','')");
            // Records ServerThumb as the gateway certificate, valid from now for 30 days; the
            // thumbprint's hex text is turned into bytes first.
            new FarmDbInfo("localhost", Database, "0", "", "").SetGatewayCertificate(new byte[] { 1 }, 0x10001, "srv.example.test", ProxyServerConfigUtil.IISConfigHelper.ThumbprintStringToByteArray(ServerThumb), DateTime.UtcNow, DateTime.UtcNow.AddDays(30));

            Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + ProxyHelperManaged.CommonHelper.REGKEY_SOFTWARE_PROXYV10_HKLM, "WorkstationId", Machine.ToString("B"));
            // Both product keys point at the same database and at Default Web Site on port 443.
            foreach (string p in new[] { "Proxy Identity Manager", "BrineLio" })
            {
                string key = @"HKEY_LOCAL_MACHINE\" + Product + p;
                Registry.SetValue(key, "SQLInstance", "localhost");
                Registry.SetValue(key, "SQLDatabase", Database);
                Registry.SetValue(key, "SecureSiteName", "Default Web Site");
                Registry.SetValue(key, "SecureSitePort", "443");
            }
            // Agrees with the SSL row on port 4443 inserted into PrxGatewayProtSetting above.
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + Product + "Proxy Gateway", "SSLPort", "4443");
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + Product + @"Proxy Gateway\Settings", "DatabaseServer", "localhost");
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + Product + @"Proxy Gateway\Settings", "DatabaseName", Database);
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\ProxyGatewayService", "ObjectName", "LocalSystem");

            // Default Web Site serves the console at / and /pim from a stopped pool running as
            // ApplicationPoolIdentity, behind an https binding on 443 that uses ServerThumb from
            // store My; Other Site has no bindings. Single quotes avoid escaping inside the
            // verbatim string.
            File.WriteAllText(Environment.GetEnvironmentVariable("IIS_APPLICATIONHOST_CONFIG"), $@"<configuration><system.applicationHost>
<applicationPools><add name='PIMPool' state='Stopped'><processModel identityType='ApplicationPoolIdentity'/></add><add name='WCPool'/></applicationPools>
<sites><site name='Default Web Site' id='1'>
<application path='/' applicationPool='WCPool'><virtualDirectory path='/' physicalPath='{Dir}'/></application>
<application path='/pim' applicationPool='PIMPool'><virtualDirectory path='/' physicalPath='{Dir}'/></application>
<bindings><binding protocol='https' bindingInformation='*:443:' certificateHash='{ServerThumb}' certificateStoreName='My'/></bindings></site>
<site name='Other Site' id='2'><application path='/'><virtualDirectory path='/' physicalPath='{Dir}'/></application></site></sites>
</system.applicationHost></configuration>");
        }

        public void Sql(string sql)
        {
            // Root over the local Unix socket with no password; the connection is closed again
            // when the call returns.
            using (var c = new MySqlConnection("Server=/run/mysqld/mysqld.sock;Protocol=Unix;User ID=root;Database=" + Database))
            {
                c.Open();
                var cmd = new MySqlCommand(sql, c);
                // Every statement gets @id bound to Machine, whether or not it uses it.
                cmd.Parameters.AddWithValue("@id", Machine.ToString());
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs sql without parameters and returns the first column of the first row; Dispose also
        /// uses it to drop the database.
        /// </summary>
        public object Scalar(string sql)
        {
            using (var c = new MySqlConnection("Server=/run/mysqld/mysqld.sock;Protocol=Unix;User ID=root;Database=" + Database))
            {
                c.Open();
                return new MySqlCommand(sql, c).ExecuteScalar();
            }
        }

        /// <summary>The state the start builds: phases 1 to 3 collected from this server.</summary>
        internal ConfigurationState Collect()
        {
            // Phases 1 and 2 throw with the state's unsupportedConfigDetails when they return
            // false, while phase 3's result goes unchecked; the state is also stored in
            // GlobalState, so code reading the current configuration sees this server.
            var state = new ConfigurationState();
            Assert(state.CollectPhase1_InstalledSoftware(), state.unsupportedConfigDetails);
            Assert(state.CollectPhase2_DatabaseInforation(), state.unsupportedConfigDetails);
            state.CollectPhase3_IISConfiguration();
            return GlobalState._currentConfiguration = state;
        }

        private static void Assert(bool ok, string why)
        {
            if (!ok)
                throw new Exception(why);
        }

        /// <summary>
        /// A self-signed certificate for name with its key in the machine's personal store; returns its thumbprint. Mono's
        /// store does not pair a certificate with every key (one whose private exponent is a byte short, say): such a
        /// certificate is taken out again and a new key made.
        /// </summary>
        private string AddCertificate(string name)
        {
            // Each pass imports a new key pair and keeps it only if exactly one certificate with
            // that thumbprint is found and it has its private key; otherwise the matches are
            // removed and the loop tries again.
            while (true)
            {
                string thumb = ImportCertificate(name);
                var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                store.Open(OpenFlags.ReadWrite);
                var found = store.Certificates.Find(X509FindType.FindByThumbprint, thumb, false);
                bool paired = found.Count == 1 && found[0].HasPrivateKey;
                if (!paired)
                    store.RemoveRange(found);
                store.Close();
                if (paired)
                    return thumb;
            }
        }

        private string ImportCertificate(string name)
        {
            // All four files are named after the host and sit in Dir, so Dispose's folder delete
            // removes them.
            string pem = Path.Combine(Dir, name + ".pem"), key = Path.Combine(Dir, name + ".key"), cer = Path.Combine(Dir, name + ".cer"), pfx = Path.Combine(Dir, name + ".pfx");
            // A 2048-bit RSA key with no passphrase, self-signed for 30 days, with the host name
            // as both CN and DNS subject alternative name.
            Run("openssl", $"req -x509 -newkey rsa:2048 -nodes -days 30 -subj /CN={name} -addext subjectAltName=DNS:{name} -keyout {key} -out {pem}");
            Run("openssl", $"x509 -in {pem} -outform der -out {cer}");
            // PKCS#12 with password x, using SHA1 and 3DES for encryption and MAC instead of
            // openssl's defaults.
            Run("openssl", $"pkcs12 -export -in {pem} -inkey {key} -out {pfx} -passout pass:x -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1");
            // The DER certificate goes into LocalMachine My first, then the key is imported from
            // the PFX with the same password x.
            Run("certmgr", $"-add -c -m My {cer}");
            Run("certmgr", $"-importKey -c -m -p x My {pfx}");
            // openssl prints a line such as SHA1 Fingerprint=AB:CD:...; the part after '=' loses
            // its colons and is lowercased to abcd..., the form used for the store lookup and the
            // IIS binding.
            return Run("openssl", $"x509 -in {pem} -noout -fingerprint -sha1").Split('=')[1].Replace(":", "").Trim().ToLowerInvariant();
        }

        private static string Run(string file, string args)
        {
            // Both streams are redirected; standard output is read to the end and kept, and
            // standard error is read and discarded before waiting for exit.
            var p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            string output = p.StandardOutput.ReadToEnd();
            p.StandardError.ReadToEnd();
            p.WaitForExit();
            // A non-zero exit throws with the command line, so setup stops at the first tool that
            // fails.
            if (p.ExitCode != 0)
                throw new Exception(file + " " + args + " failed");
            return output;
        }

        public void Dispose()
        {
            // Certificates come out first, then the database, then the folder holding the registry
            // and key files; if one step throws, the later ones are skipped.
            var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            foreach (string thumb in new[] { ServerThumb, MovedThumb })
                store.RemoveRange(store.Certificates.Find(X509FindType.FindByThumbprint, thumb, false));
            store.Close();
            Scalar("DROP DATABASE " + Database);
            Directory.Delete(Dir, true);
        }
    }
}
