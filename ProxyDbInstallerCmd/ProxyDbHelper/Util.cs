namespace ProxyDbHelper
{
  using MySqlConnector;
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Text.RegularExpressions;

  public static partial class Util
  {
    static readonly string[] SystemDatabases = { "master", "model", "msdb", "tempdb", "mysql", "information_schema", "performance_schema", "sys" };

    /// <summary>
    /// A database name is 1 to 64 letters, digits, '_', '$' or '-', starts with a letter or '_',
    /// and is no system database. Returns false, or throws ArgumentException when ThrowOnError.
    /// </summary>
    public static bool ValidateDatabaseName(string DatabaseName, bool ThrowOnError)
    {
      string error = null;
      if (string.IsNullOrEmpty(DatabaseName))
      {
        error = "The database name is empty.";
      }
      else if (!Regex.IsMatch(DatabaseName, @"^[A-Za-z_][A-Za-z0-9_$-]{0,63}$"))
      {
        error = "The database name '" + DatabaseName + "' is not valid: use up to 64 letters, digits, '_', '$' or '-', starting with a letter or '_'.";
      }
      else if (Array.IndexOf(SystemDatabases, DatabaseName.ToLowerInvariant()) >= 0)
      {
        error = "The database name '" + DatabaseName + "' is reserved for the system.";
      }
      if (error != null && ThrowOnError)
      {
        throw new ArgumentException(error);
      }
      return error == null;
    }

    /// <summary>
    /// True when the database does not exist or holds no tables, views or routines.
    /// </summary>
    public static bool ValidateEmptyDatabaseNoSMO(string SqlServerAndInstance, string SqlDatabaseName, SqlAuthenticationType AuthType, string Username, string Password)
    {
      using (var connection = new PrxDbConnectionInfo(SqlServerAndInstance, null, AuthType, Username, Password).Open(null))
      {
        return CountObjects(connection, SqlDatabaseName) <= 0;
      }
    }

    /// <summary>Number of tables, views and routines in the database, -1 when it does not exist.</summary>
    internal static long CountObjects(MySqlConnection connection, string database)
    {
      var cmd = new MySqlCommand(
        "SELECT (SELECT COUNT(*) FROM information_schema.SCHEMATA WHERE SCHEMA_NAME = @db), " +
        "(SELECT COUNT(*) FROM information_schema.TABLES WHERE TABLE_SCHEMA = @db) + " +
        "(SELECT COUNT(*) FROM information_schema.ROUTINES WHERE ROUTINE_SCHEMA = @db)", connection);
      cmd.Parameters.AddWithValue("@db", database);
      using (var reader = cmd.ExecuteReader())
      {
        reader.Read();
        return reader.GetInt64(0) == 0 ? -1 : reader.GetInt64(1);
      }
    }

    /// <summary>
    /// Servers there is no network browsing for: lists this machine when a MariaDB server answers
    /// on the local socket or on 127.0.0.1:3306.
    /// </summary>
    public static List<string> FindAvailableSQLServers(bool IncludeRemote)
    {
      var servers = new List<string>();
      bool up = File.Exists(PrxDbConnectionInfo.LocalSocket);
      if (!up)
      {
        try
        {
          using (var client = new System.Net.Sockets.TcpClient())
          {
            up = client.ConnectAsync("127.0.0.1", 3306).Wait(2000) && client.Connected;
          }
        }
        catch (Exception)
        {
        }
      }
      if (up)
      {
        servers.Add(Environment.MachineName);
      }
      return servers;
    }

    /// <summary>User databases of the server, sorted, without the system databases.</summary>
    public static List<string> FindAvailableDatabases(SqlConnectionParameters Parameters)
    {
      var databases = new List<string>();
      using (var connection = Parameters.ConnectionInfo(null).Open(null))
      using (var reader = new MySqlCommand("SELECT SCHEMA_NAME FROM information_schema.SCHEMATA ORDER BY SCHEMA_NAME", connection).ExecuteReader())
      {
        while (reader.Read())
        {
          string name = reader.GetString(0);
          if (Array.IndexOf(SystemDatabases, name.ToLowerInvariant()) < 0)
          {
            databases.Add(name);
          }
        }
      }
      return databases;
    }
  }
}
