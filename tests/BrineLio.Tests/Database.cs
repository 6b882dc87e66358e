using System;
using MySqlConnector;
using ProxyDbHelper;

namespace BrineLio.Tests
{
    /// <summary>The product database (brinelio_test, named in App.config) made by the installer; rows added by the tests.</summary>
    public sealed class Database : IDisposable
    {
        static Database()
        {
            // The console reads its settings through System.Web: the test folder is the application's folder (Web.config).
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            // As ApplicationHost marks a hosted domain: without it Mono's System.Web reads the entry program's .config there, not Web.config.
            AppDomain.CurrentDomain.SetData(".:!MonoAspNetHostedApp!:.", "yes");
        }

        private const string Name = "brinelio_test";
        public const string Connection = "Server=/run/mysqld/mysqld.sock;Protocol=Unix;User ID=root;Database=" + Name;

        public Database()
        {
            new DatabaseInstaller(DatabaseInstaller.Mode.Install, ".", Name, SqlAuthenticationType.Windows, null, null, true).Run();
        }

        public long Sql(string sql, params object[] nameValues)
        {
            using (var c = new MySqlConnection(Connection))
            {
                c.Open();
                var command = new MySqlCommand(sql + "; SELECT LAST_INSERT_ID();", c);
                for (int i = 0; i < nameValues.Length; i += 2)
                    command.Parameters.AddWithValue((string)nameValues[i], nameValues[i + 1]);
                return Convert.ToInt64(command.ExecuteScalar());
            }
        }

        /// <summary>A host with its workstation row; returns its id.</summary>
        public Guid Host(string stationName, string hostKey)
        {
            var id = Guid.NewGuid();
            Sql("INSERT INTO PrxHost (HostId, HostType, LastConnect, LastStatus, LastUpdate) VALUES (@id, 0, UTC_TIMESTAMP(6), 0, UTC_TIMESTAMP(6));" +
                "INSERT INTO PrxWorkstation (HostId, HostKey, StationName, MachineName, IpAddress, LastKnownIpAddress, Protocol, SerialNumber, HostCRC, HostVersion, HostCaps, " +
                "IsKnownGateway, IsManaged, IsRunning, IsSharedSecret, LastStatusIsControlConnection) " +
                "VALUES (@id, @key, @name, @name, '127.0.0.1', '127.0.0.1', 'TCP', '', 0, '10.0', 0, 0, 1, 1, 0, 0)",
                "@id", id.ToString(), "@key", hostKey, "@name", stationName);
            return id;
        }

        /// <summary>An account of the category; returns its token id.</summary>
        public int Account(string name, int userCategory)
        {
            return (int)Sql("INSERT INTO PrxAccount (AccountSid, AccountFullName, UserCategory) VALUES (@sid, @name, @category)",
                "@sid", "S-" + Guid.NewGuid().ToString("N"), "@name", name, "@category", userCategory);
        }

        public void Dispose()
        {
            Sql("DROP DATABASE IF EXISTS `" + Name + "`");
        }
    }

    /// <summary>The tests share one database and run one after another (one session state at a time).</summary>
    [Xunit.CollectionDefinition("Console")]
    public class ConsoleCollection : Xunit.ICollectionFixture<Database> { }
}
