/*
 * Gives the gateway-service tests a freshly installed MySQL product database. The constructor
 * drops any leftover copy, runs the installer and points the gateway data file at ProxyGW.xml in
 * the test output directory. Dispose drops the database again, and Scalar and Count run ad-hoc SQL
 * as root over the local socket.
 */
using System;
using System.IO;
using MySqlConnector;
using ProxyDbHelper;

namespace ProxyGWCSvc.Tests
{
    /// <summary>A fresh product database (the name in App.config) for the tests, dropped afterwards.</summary>
    public sealed class TestDb : IDisposable
    {
        public const string Name = "gwc_svc_test";
        private const string Root = "Server=/run/mysqld/mysqld.sock;Protocol=Unix;User ID=root;SslMode=None";

        public TestDb()
        {
            // Runs before the installer so that each test run starts from an empty install, even
            // if an earlier run never reached Dispose.
            Scalar("DROP DATABASE IF EXISTS " + Name);
            new DatabaseInstaller(DatabaseInstaller.Mode.Install, "localhost", Name, SqlAuthenticationType.Windows, null, null, true).Run();
            // Later gateway calls read their data from this file in the test output directory.
            ProxyGWLib.ProxyGWClass.DataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ProxyGW.xml");
        }

        public static object Scalar(string sql)
        {
            using (var c = new MySqlConnection(Root))
            {
                c.Open();
                // DROP runs before the install, when the product database may not exist yet, so
                // DROP statements select the mysql system database; all other statements run
                // inside the product database.
                c.ChangeDatabase(sql.StartsWith("DROP DATABASE") ? "mysql" : Name);
                return new MySqlCommand(sql, c).ExecuteScalar();
            }
        }

        /// <summary>
        /// The default condition "1" counts every row of the table.
        /// </summary>
        public static long Count(string table, string where = "1") => Convert.ToInt64(Scalar("SELECT COUNT(*) FROM " + table + " WHERE " + where));

        public void Dispose() => Scalar("DROP DATABASE IF EXISTS " + Name);
    }
}
