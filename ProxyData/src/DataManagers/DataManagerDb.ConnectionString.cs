/*
 * Constructors for the database manager; the string form opens a MySQL connection immediately.
 */
using MySqlConnector;

namespace Proxy.Data
{
    internal sealed partial class DataManagerDb
    {
        public DataManagerDb()
        {
        }

        /// <summary>On a connection string the caller holds (the root site's ProxyRootDbEntities).</summary>
        public DataManagerDb(string connectionString)
        {
            var connection = new MySqlConnection(connectionString);
            try
            {
                connection.Open();
            }
            catch
            {
                // A failed open disposes the connection and rethrows, so no half-built manager
                // keeps it.
                connection.Dispose();
                throw;
            }
            m_Connection = connection;
        }
    }
}
