using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using MySqlConnector;

namespace Proxy.Data
{
    /// <summary>
    /// Database access of the Prx*DataManager classes: one connection per manager, opened on first
    /// use (and again after it broke), on the connection string "RemoteControlGatewayDb". Calls
    /// from several threads run one at a time. Statements take their values as parameters, given
    /// as name/value pairs.
    /// </summary>
    internal sealed partial class DataManagerDb : IDisposable
    {
        public const string ConnectionStringName = "RemoteControlGatewayDb";
        private MySqlConnection m_Connection;

        private MySqlConnection Connection
        {
            get
            {
                if (m_Connection != null && m_Connection.State != ConnectionState.Open)
                    Dispose();
                if (m_Connection == null)
                {
                    ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[ConnectionStringName];
                    if (settings == null)
                        throw new ConfigurationErrorsException("The connection string " + ConnectionStringName + " is missing.");
                    m_Connection = new MySqlConnection(settings.ConnectionString);
                    m_Connection.Open();
                }
                return m_Connection;
            }
        }

        private MySqlCommand Command(string sql, object[] nameValues)
        {
            var command = new MySqlCommand(sql, Connection);
            for (int i = 0; i < nameValues.Length; i += 2)
                command.Parameters.AddWithValue((string)nameValues[i], Value(nameValues[i + 1]));
            return command;
        }

        /// <summary>Guids are stored as CHAR(36), enums as their numbers.</summary>
        private static object Value(object value)
        {
            if (value == null) return DBNull.Value;
            if (value is Guid) return value.ToString();
            if (value is Enum) return Convert.ToInt64(value);
            return value;
        }

        public int Execute(string sql, params object[] nameValues)
        {
            lock (this)
                using (MySqlCommand command = Command(sql, nameValues))
                    return command.ExecuteNonQuery();
        }

        public List<T> Query<T>(string sql, Func<IDataRecord, T> read, params object[] nameValues)
        {
            var rows = new List<T>();
            lock (this)
            using (MySqlCommand command = Command(sql, nameValues))
            using (MySqlDataReader reader = command.ExecuteReader())
                while (reader.Read())
                    rows.Add(read(reader));
            return rows;
        }

        public void Dispose()
        {
            if (m_Connection != null)
                m_Connection.Dispose();
            m_Connection = null;
        }
    }
}
