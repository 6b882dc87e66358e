/*
 * Drives the installer executable end to end: each test launches it under mono with a command and
 * its arguments, then inspects the local MariaDB server to check schemas, routines, configuration
 * rows and backups. Every test instance gets its own database name with a random suffix, so
 * repeated or parallel runs do not collide. Dispose drops that database and every schema whose
 * name begins with it, which also removes backups made by upgrades. The constructor writes a
 * registry value before any test runs because the separate installer process reads it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Microsoft.Win32;
using MySqlConnector;
using Xunit;

namespace ProxyDbInstallerCmd.Tests
{
    /// <summary>Runs ProxyDbInstallerCmd.exe under Mono against the local MariaDB.</summary>
    public class DbInstallerCmdTests : IDisposable
    {
        /// <summary>
        /// Connects as root over the Unix socket with no password. Every Query opens a fresh
        /// connection with it, so no session state carries over between calls.
        /// </summary>
        private const string Root = "Server=/run/mysqld/mysqld.sock;Protocol=Unix;User ID=root";
        /// <summary>
        /// Eight hex characters from the GUID's "N" form follow the dbi_test_ prefix. That prefix
        /// matches the GRANT pattern in the SQL authentication test, so the user created there can
        /// reach this database.
        /// </summary>
        private readonly string db = "dbi_test_" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public DbInstallerCmdTests()
        {
            // The Visual C++ runtime marker the installer checks for (README: how a machine gets it).
            // Closed at once: Mono writes a key to its registry files only when it is closed, and the installer runs as another process.
            using (RegistryKey machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (RegistryKey runtime = machine.CreateSubKey(@"SOFTWARE\Wow6432Node\Microsoft\VisualStudio\12.0\VC\Runtimes\x86"))
            {
                runtime.SetValue("Bld", 40664);
            }
        }

        public void Dispose()
        {
            // GROUP_CONCAT yields NULL when nothing matches, and Query turns that into "". Split
            // then gives one empty entry, which the length check skips. The LIKE prefix also
            // catches the db_backup_ copies made by upgrades.
            foreach (object name in Query("SELECT GROUP_CONCAT(SCHEMA_NAME) FROM information_schema.SCHEMATA WHERE SCHEMA_NAME LIKE '" + db + "%'").ToString().Split(','))
            {
                if (name.ToString().Length > 0) Query("DROP DATABASE `" + name + "`");
            }
        }

        /// <summary>
        /// Returns the first column of the first row, or "" when the result is NULL or there are no
        /// rows, so callers can call ToString directly. Several statements joined by semicolons go
        /// in one command, as the tests send them.
        /// </summary>
        private static object Query(string sql)
        {
            using (var c = new MySqlConnection(Root))
            {
                c.Open();
                return new MySqlCommand(sql, c).ExecuteScalar() ?? "";
            }
        }

        /// <summary>
        /// Arguments are joined with single spaces and are not quoted, so no argument may contain a
        /// space. Output is read to the end before WaitForExit, so the child never stalls on a full
        /// output pipe. Standard input is redirected, but nothing is written to it.
        /// </summary>
        private static (int Code, string Output) Run(params string[] args)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ProxyDbInstallerCmd.exe");
            var psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args))
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardInput = true
            };
            // Asks mono to map Windows-style paths and file-name case when the installer touches
            // files.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var p = Process.Start(psi))
            {
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return (p.ExitCode, output);
            }
        }

        /// <summary>
        /// Reads the SchemaVersion row from this test's PrxConfiguration table.
        /// </summary>
        private string SchemaVersion() => Query("SELECT ConfigValue FROM `" + db + "`.PrxConfiguration WHERE ConfigKey = 'SchemaVersion'").ToString();

        /// <summary>
        /// The column prefix is spliced twice. For example, ("TABLES", "TABLE", "PrxWorkstation")
        /// queries information_schema.TABLES on TABLE_SCHEMA and TABLE_NAME, and ("ROUTINES",
        /// "ROUTINE", …) uses ROUTINE_SCHEMA and ROUTINE_NAME.
        /// </summary>
        private long Count(string catalog, string column, string name) =>
            Convert.ToInt64(Query($"SELECT COUNT(*) FROM information_schema.{catalog} WHERE {column}_SCHEMA = '{db}' AND {column}_NAME = '{name}'"));

        [Fact]
        public void InstallCreatesTheSchemaInAFreshDatabase()
        {
            var r = Run("install", ".", db);

            Assert.Equal(0, r.Code);
            Assert.Equal("1004362", SchemaVersion());
            Assert.Equal(1, Count("TABLES", "TABLE", "PrxWorkstation"));
            Assert.Equal(1, Count("ROUTINES", "ROUTINE", "PrxGetUserCategory"));
        }

        [Fact]
        public void UpgradeBringsAnOlderSchemaToTheCurrentOne()
        {
            Assert.Equal(0, Run("install", ".", db).Code);
            // Makes the fresh install look older: one table and one procedure are removed and the
            // version is set to 1004000. Upgrade then has objects to restore and an old version to
            // report.
            Query($"DROP TABLE `{db}`.PrxPIMApplication; DROP PROCEDURE `{db}`.PrxLookupWorkstation; UPDATE `{db}`.PrxConfiguration SET ConfigValue = '1004000'");

            var r = Run("upgrade", ".", db, "/nobackup");

            Assert.Equal(0, r.Code);
            Assert.Contains("(was 1004000)", r.Output);
            Assert.Equal("1004362", SchemaVersion());
            Assert.Equal(1, Count("TABLES", "TABLE", "PrxPIMApplication"));
            Assert.Equal(1, Count("ROUTINES", "ROUTINE", "PrxLookupWorkstation"));
            // With /nobackup, no schema named after the database with a _backup_ suffix may exist.
            Assert.Equal(0L, Convert.ToInt64(Query($"SELECT COUNT(*) FROM information_schema.SCHEMATA WHERE SCHEMA_NAME LIKE '{db}_backup_%'")));
        }

        [Fact]
        public void RemoveDropsTheDatabase()
        {
            Assert.Equal(0, Run("install", ".", db).Code);

            Assert.Equal(0, Run("remove", ".", db).Code);
            Assert.Equal(0L, Convert.ToInt64(Query($"SELECT COUNT(*) FROM information_schema.SCHEMATA WHERE SCHEMA_NAME = '{db}'")));
        }

        [Fact]
        public void InstallOrUpgradeInstallsWhereNoDatabaseIsWithSqlAuthentication()
        {
            // The escaped underscores make the grant pattern match dbi_test_ literally. IF NOT
            // EXISTS keeps a second run from failing, since Dispose drops only databases, not this
            // user.
            Query("CREATE USER IF NOT EXISTS 'dbi_test_user'@'localhost' IDENTIFIED BY 'Dbi-pass1'; GRANT ALL ON `dbi\\_test\\_%`.* TO 'dbi_test_user'@'localhost'");

            var r = Run("installorupgrade", ".", db, "/sqlauth", "/username", "dbi_test_user", "/password", "Dbi-pass1");

            Assert.Equal(0, r.Code);
            Assert.Contains("Creating database " + db, r.Output);
            Assert.Equal("1004362", SchemaVersion());
        }

        [Fact]
        public void InstallOrUpgradeUpgradesAnInstalledDatabaseFromTheBundleContextWithBackup()
        {
            Assert.Equal(0, Run("install", ".", db).Code);
            // The bundle context is UTF-8 text of newline-separated KEY=VALUE lines, encoded as
            // base64. It supplies server, database and certificate thumbprint in place of
            // positional arguments.
            string context = Convert.ToBase64String(Encoding.UTF8.GetBytes(
                "PROXY_SQLSERVER_SERVER=.\nPROXY_SQLSERVER_DATABASE=" + db + "\nPROXY_SECRETCERTTHUMBPRINT=0aff\n"));

            var r = Run("installorupgrade", "/bundlecontext", context);

            Assert.Equal(0, r.Code);
            Assert.Contains("Backing up " + db, r.Output);
            Assert.Equal("0aff", Query($"SELECT SettingValue FROM `{db}`.PrxPIMSetting WHERE SettingName = 'SecretStorageCertThumbprint'"));
            // The backup is a separate schema named after the database plus _backup_ and a suffix,
            // and it must hold a copy of PrxPIMSetting.
            Assert.Equal(1L, Convert.ToInt64(Query($"SELECT COUNT(*) FROM information_schema.TABLES WHERE TABLE_SCHEMA LIKE '{db}_backup_%' AND TABLE_NAME = 'PrxPIMSetting'")));
        }

        [Fact]
        public void MissingDatabaseArgumentPrintsUsage()
        {
            // Omitting the database name must end with exit code 1 and print both the reason and
            // the usage text.
            var r = Run("install", ".");

            Assert.Equal(1, r.Code);
            Assert.Contains("Missing SQL Database Name parameter", r.Output);
            Assert.Contains("Usage:", r.Output);
        }

        [Fact]
        public void UpgradeRefusesADatabaseWithoutTheSchema()
        {
            // The database exists and has a table, but not the installer's schema, so upgrade must
            // refuse it rather than treat it as empty.
            Query($"CREATE DATABASE `{db}`; CREATE TABLE `{db}`.Other (Id INT)");

            var r = Run("upgrade", ".", db);

            Assert.Equal(1, r.Code);
            Assert.Contains("does not hold a valid Proxy Server schema", r.Output);
        }

        [Fact]
        public void ReservedDatabaseNameIsRejected()
        {
            // mysql is one of the server's own schemas, so the name is refused before anything is
            // created.
            var r = Run("install", ".", "mysql");

            Assert.Equal(1, r.Code);
            Assert.Contains("reserved for the system", r.Output);
        }
    }
}
