/*
 * Gives the installer typed reads and writes of farm data in the product database: components, PIM
 * and gateway settings, gateway protocols and the gateway certificate. Every public method opens
 * its own connection through Open and disposes it before returning, so calls share nothing but the
 * connection details. Command binds the values as numbered parameters, and Scalar and NonQuery
 * wrap it for single-value reads and plain writes. Methods that read several columns call Command
 * or MySqlCommand directly and map NULL columns to null.
 */
namespace ProxyDbHelper
{
  using MySqlConnector;
  using System;
  using System.Collections.Generic;
  using System.Data;
  using System.Linq;

  /// <summary>A row of PrxComponent: one installed product component on one machine.</summary>
  public class PrxComponent
  {
    /// <summary>
    /// Filled from the ComponentId column in GetComponentTable, and matched against ComponentId in
    /// SetComponentTable.
    /// </summary>
    public Guid WorkstationId { get; set; }
    public int ComponentType { get; set; }
    public string ServerName { get; set; }
    public string RunAs { get; set; }
    public string Version { get; set; }
  }

  /// <summary>
  /// Reads and writes the farm settings kept in the product database. A setting that is not
  /// stored reads as null.
  /// </summary>
  public class FarmDbInfo
  {
    private readonly PrxDbConnectionInfo info;

    public FarmDbInfo(PrxDbConnectionInfo ConnectionInfo)
    {
      info = ConnectionInfo;
    }

    /// <param name="SqlAuthentication">"1" for SQL authentication, anything else Windows.</param>
    public FarmDbInfo(string SqlServerAndInstance, string SqlDatabaseName, string SqlAuthentication, string Username, string Password)
      : this(new PrxDbConnectionInfo(SqlServerAndInstance, SqlDatabaseName, SqlAuthentication == "1" ? SqlAuthenticationType.Sql : SqlAuthenticationType.Windows, Username, Password))
    {
    }

    /// <summary>
    /// Passes the stored database name; the unqualified table names in the queries below rely on
    /// it.
    /// </summary>
    private MySqlConnection Open() => info.Open(info.SqlDatabaseName);

    private object Scalar(string sql, params object[] values)
    {
      using (var connection = Open())
      {
        return Command(connection, sql, values).ExecuteScalar();
      }
    }

    private void NonQuery(string sql, params object[] values)
    {
      using (var connection = Open())
      {
        Command(connection, sql, values).ExecuteNonQuery();
      }
    }

    /// <summary>Command whose @p0, @p1, ... take the values in order.</summary>
    private static MySqlCommand Command(MySqlConnection connection, string sql, object[] values)
    {
      var cmd = new MySqlCommand(sql, connection);
      for (int i = 0; i < values.Length; i++)
      {
        // A null value is bound as DBNull.Value, so it reaches the database as SQL NULL. The
        // array's positions must follow the @pN numbering used in the SQL.
        cmd.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
      }
      return cmd;
    }

    /// <summary>Components of one ComponentType, or all when ComponentType is negative.</summary>
    public List<PrxComponent> GetComponentTable(int ComponentType)
    {
      var list = new List<PrxComponent>();
      using (var connection = Open())
      using (var reader = Command(connection, "SELECT ComponentId, ComponentType, ServerName, RunAs, ComponentVersion FROM PrxComponent WHERE @p0 < 0 OR ComponentType = @p0 ORDER BY ComponentType", new object[] { ComponentType }).ExecuteReader())
      {
        while (reader.Read())
        {
          list.Add(new PrxComponent
          {
            WorkstationId = reader.GetGuid(0),
            ComponentType = reader.GetInt32(1),
            ServerName = reader.IsDBNull(2) ? null : reader.GetString(2),
            RunAs = reader.IsDBNull(3) ? null : reader.GetString(3),
            Version = reader.IsDBNull(4) ? null : reader.GetString(4)
          });
        }
      }
      return list;
    }

    public void SetComponentTable(PrxComponent Component)
    {
      // Matches on both ComponentId and ComponentType and only updates. When no row matches,
      // nothing changes and no error is raised. The arguments bind in order as @p0 to @p4.
      NonQuery("UPDATE PrxComponent SET ServerName = @p2, RunAs = @p3, ComponentVersion = @p4 WHERE ComponentId = @p0 AND ComponentType = @p1",
        Component.WorkstationId, Component.ComponentType, Component.ServerName, Component.RunAs, Component.Version);
    }

    public string GetPIMSetting(string SettingName)
    {
      // The as-cast turns both a missing row (null) and a NULL value (DBNull) into null.
      return Scalar("SELECT SettingValue FROM PrxPIMSetting WHERE SettingName = @p0", SettingName) as string;
    }

    public void SetPIMSetting(string SettingName, string SettingValue)
    {
      // The write goes through PrxUpdatePIMSetting rather than an UPDATE statement, with the name
      // and value as its two arguments.
      NonQuery("CALL PrxUpdatePIMSetting(@p0, @p1)", SettingName, SettingValue);
    }

    public string GetGatewaySetting(string SettingName)
    {
      // When several rows share the name, the one with the lowest Id is returned.
      return Scalar("SELECT SettingValue FROM PrxGatewaySetting WHERE SettingName = @p0 ORDER BY Id LIMIT 1", SettingName) as string;
    }

    public void GetGatewayProtocolSetting(string Protocol, out bool Active, out ushort Port, out int ServerAccessMode, out int ServerAccessModeHost, out string ServerRestrictions, out string ServerRestrictionsHost)
    {
      using (var connection = Open())
      using (var reader = Command(connection, "SELECT IsEnabled, Port, ServerAccessMode, ServerAccessModeHost, ServerRestrictions, ServerRestrictionsHost FROM PrxGatewayProtSetting WHERE ProtocolName = @p0 LIMIT 1", new object[] { Protocol }).ExecuteReader())
      {
        // Throws when the protocol has no row, so all the out values are set whenever the method
        // returns normally.
        if (!reader.Read())
        {
          throw new KeyNotFoundException("Gateway protocol " + Protocol + " is not configured.");
        }
        Active = reader.GetBoolean(0);
        Port = (ushort)reader.GetInt32(1);
        ServerAccessMode = reader.GetInt32(2);
        ServerAccessModeHost = reader.GetInt32(3);
        ServerRestrictions = reader.IsDBNull(4) ? null : reader.GetString(4);
        ServerRestrictionsHost = reader.IsDBNull(5) ? null : reader.GetString(5);
      }
    }

    public ushort GetGatewayProtocolPort(string Protocol)
    {
      // Reads the whole row and keeps only the port. It throws the same KeyNotFoundException when
      // the protocol is missing.
      GetGatewayProtocolSetting(Protocol, out bool active, out ushort port, out int a, out int b, out string c, out string d);
      return port;
    }

    public void SetGatewayProtocolPort(string Protocol, int Port)
    {
      // DateModified is set to the server's UTC time with microsecond precision. A protocol with
      // no row updates nothing and raises no error.
      NonQuery("UPDATE PrxGatewayProtSetting SET Port = @p1, DateModified = UTC_TIMESTAMP(6) WHERE ProtocolName = @p0", Protocol, Port);
    }

    /// <summary>Thumbprint is returned as lowercase hex.</summary>
    public void GetGatewayCertificate(out string CertificateName, out string Thumbprint, out DateTime NotBefore, out DateTime NotAfter, out string IssuerCertificate, out string RootCertificate)
    {
      // When several certificates are stored, only the most recently modified one is read.
      using (var connection = Open())
      using (var reader = new MySqlCommand("SELECT CertificateName, Thumbprint, CertNotBefore, CertNotAfter, IssuerCertificate, RootCertificate FROM PrxGatewayCertificate ORDER BY DateModified DESC LIMIT 1", connection).ExecuteReader())
      {
        if (!reader.Read())
        {
          throw new KeyNotFoundException("No gateway certificate is stored.");
        }
        CertificateName = reader.IsDBNull(0) ? null : reader.GetString(0);
        // Each byte becomes two lowercase hex digits, so the bytes 0xAB 0x01 read as ab01.
        Thumbprint = reader.IsDBNull(1) ? null : string.Concat(((byte[])reader[1]).Select(x => x.ToString("x2")));
        NotBefore = reader.GetDateTime(2);
        NotAfter = reader.GetDateTime(3);
        IssuerCertificate = reader.IsDBNull(4) ? null : reader.GetString(4);
        RootCertificate = reader.IsDBNull(5) ? null : reader.GetString(5);
      }
    }

    /// <summary>Replaces the stored gateway certificate.</summary>
    public void SetGatewayCertificate(byte[] RawData, int EncodingType, string CommonName, byte[] Thumbprint, DateTime NotBefore, DateTime NotAfter)
    {
      using (var connection = Open())
      using (var tx = connection.BeginTransaction())
      {
        // The delete and insert share one transaction, so after commit exactly one row remains. If
        // the insert throws, disposing the uncommitted transaction rolls back the delete.
        new MySqlCommand("DELETE FROM PrxGatewayCertificate", connection, tx).ExecuteNonQuery();
        var cmd = Command(connection, "INSERT INTO PrxGatewayCertificate (CertificateName, CertificateBody, EncodingType, Thumbprint, CertNotBefore, CertNotAfter) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
          new object[] { CommonName, RawData, EncodingType, Thumbprint, NotBefore, NotAfter });
        // Command builds the command outside the transaction, so it is attached here before it
        // runs.
        cmd.Transaction = tx;
        cmd.ExecuteNonQuery();
        tx.Commit();
      }
    }

    /// <summary>The server's version text; Version gets its leading numeric part.</summary>
    public string GetSqlVersionString(out Version Version)
    {
      string text = Convert.ToString(Scalar("SELECT @@version"));
      // Keeps the leading digits and dots: "1.2.3-abc" gives "1.2.3" and Version 1.2.3. Text that
      // starts with anything else, or a bare "8", fails TryParse and gives null.
      string number = new string(text.TakeWhile(c => char.IsDigit(c) || c == '.').ToArray());
      Version = System.Version.TryParse(number, out Version v) ? v : null;
      return text;
    }

    /// <summary>Runs the query; returns its rows, or null when it returns none.</summary>
    public DataTable ExecuteQueryWithTimeout(int TimeoutMilliseconds, string Query)
    {
      using (var connection = Open())
      using (var reader = new MySqlCommand(Query, connection) { CommandTimeout = Math.Max(1, TimeoutMilliseconds / 1000) }.ExecuteReader())
      {
        var table = new DataTable();
        table.Load(reader);
        // Load reads the reader to its end before the row count is checked.
        return table.Rows.Count > 0 ? table : null;
      }
    }

    /// <summary>True when the database holds no tables, views or routines.</summary>
    public bool IsDatabaseEmpty()
    {
      using (var connection = Open())
      {
        return Util.CountObjects(connection, info.SqlDatabaseName) <= 0;
      }
    }
  }
}
