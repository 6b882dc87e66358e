namespace ProxyDbHelper
{
  using MySqlConnector;
  using System;

  /// <summary>Windows: the OS user's own MariaDB login; Sql: a MariaDB user and password.</summary>
  public enum SqlAuthenticationType
  {
    Windows = 0,
    Sql = 1
  }

  public enum SqlCredentialsValidation
  {
    NOT_VALIDATED = 0,
    PASSED_CAN_ACCESS_INSTANCE,
    FAILED_INSTANCE_INACCESSIBLE
  }

  /// <summary>
  /// Server, database and credentials of one connection. A server named ".", "(local)",
  /// "localhost" or this machine's name (any "\instance" is ignored) is reached on MariaDB's local
  /// socket, any other "host[\instance][,port]" over TCP.
  /// </summary>
  public class PrxDbConnectionInfo
  {
    public const string LocalSocket = "/run/mysqld/mysqld.sock";

    public PrxDbConnectionInfo(string SqlServerAndInstance, string SqlDatabaseName, SqlAuthenticationType AuthType, string Username, string Password)
    {
      this.SqlServerAndInstance = SqlServerAndInstance;
      this.SqlDatabaseName = SqlDatabaseName;
      this.AuthType = AuthType;
      this.Username = Username;
      this.Password = Password;
    }

    public string SqlServerAndInstance { get; }
    public string SqlDatabaseName { get; }
    public SqlAuthenticationType AuthType { get; }
    public string Username { get; }
    public string Password { get; }

    /// <summary>Connection string; database null or empty connects without a default database.</summary>
    public string ConnectionString(string database)
    {
      string server = (SqlServerAndInstance ?? "").Trim();
      uint port = 3306;
      int comma = server.IndexOf(',');
      if (comma >= 0)
      {
        port = uint.Parse(server.Substring(comma + 1).Trim());
        server = server.Substring(0, comma);
      }
      int slash = server.IndexOf('\\');
      string host = slash >= 0 ? server.Substring(0, slash) : server;
      bool local = host == "" || host == "." || host.Equals("(local)", StringComparison.OrdinalIgnoreCase)
        || host.Equals("localhost", StringComparison.OrdinalIgnoreCase) || host.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase);
      var b = new MySqlConnectionStringBuilder
      {
        Server = local && comma < 0 ? LocalSocket : (local ? "127.0.0.1" : host),
        Port = port,
        Database = database ?? "",
        AllowUserVariables = true,
        DefaultCommandTimeout = 120,
        SslMode = MySqlSslMode.None
      };
      if (local && comma < 0)
      {
        b.ConnectionProtocol = MySqlConnectionProtocol.UnixSocket;
      }
      if (AuthType == SqlAuthenticationType.Sql)
      {
        b.UserID = Username;
        b.Password = Password;
      }
      else
      {
        b.UserID = Environment.UserName;
      }
      return b.ConnectionString;
    }

    public MySqlConnection Open(string database)
    {
      var connection = new MySqlConnection(ConnectionString(database));
      connection.Open();
      return connection;
    }
  }

  /// <summary>
  /// Connection choices the installer wizard collects.
  /// </summary>
  public class SqlConnectionParameters
  {
    public string SqlServerAndInstance { get; set; }
    public string SqlDatabaseName { get; set; }
    public SqlAuthenticationType authType { get; set; }
    public string authUsername { get; set; }
    public string authPassword { get; set; }
    public SqlCredentialsValidation authValidation { get; set; }

    public PrxDbConnectionInfo ConnectionInfo(string database)
    {
      return new PrxDbConnectionInfo(SqlServerAndInstance, database, authType, authUsername, authPassword);
    }

    /// <summary>
    /// Trims the name and drops a trailing '\'; "." and "(local)" become this machine's name and
    /// the default instance "\MSSQLSERVER" is dropped, so equal servers compare equal.
    /// </summary>
    public static string NormalizeSqlServerAndInstanceName(string SqlServerAndInstance)
    {
      string name = (SqlServerAndInstance ?? "").Trim().TrimEnd('\\');
      int slash = name.IndexOf('\\');
      string host = slash >= 0 ? name.Substring(0, slash) : name;
      string instance = slash >= 0 ? name.Substring(slash + 1) : "";
      if (host == "." || host.Equals("(local)", StringComparison.OrdinalIgnoreCase))
      {
        host = Environment.MachineName;
      }
      if (instance.Equals("MSSQLSERVER", StringComparison.OrdinalIgnoreCase))
      {
        instance = "";
      }
      return instance.Length > 0 ? host + "\\" + instance : host;
    }
  }
}
