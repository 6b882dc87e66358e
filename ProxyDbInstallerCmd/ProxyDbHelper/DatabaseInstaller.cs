/*
 * Brings one MySQL database to this installer's schema. The constructor validates the database
 * name and stores the mode and connection details, and SetParameter only collects values. Run does
 * all the work on one connection: it counts the database's objects, reads the recorded version,
 * checks both against the mode, and then creates, backs up or drops the database. For install and
 * upgrade it then selects the database, sets the collected parameters, runs the scripts and writes
 * SchemaVersion, so every parameter must be set before Run. Each step is written to the log and
 * raised through ProgressMessage.
 */
namespace ProxyDbHelper
{
  using MySqlConnector;
  using Proxy.Log;
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Reflection;

  /// <summary>
  /// Installs, upgrades or removes the product database. Install and upgrade both run every
  /// embedded Schema/*.sql script in name order (the scripts are written to be re-run: IF NOT
  /// EXISTS, CREATE OR REPLACE, INSERT IGNORE), then record SchemaVersion in PrxConfiguration.
  /// Parameters set with SetParameter are session variables (@name) while the scripts run.
  /// </summary>
  public class DatabaseInstaller
  {
    public const int SchemaVersion = 1004362;

    public enum Mode
    {
      Install = 0,
      Upgrade,
      Remove
    }

    private readonly Mode mode;
    private readonly PrxDbConnectionInfo connectionInfo;
    private readonly bool noBackup;
    private readonly Dictionary<string, string> parameters = new Dictionary<string, string>();

    public event EventHandler<string> ProgressMessage;

    public DatabaseInstaller(Mode InstallMode, string SqlServerAndInstance, string SqlDatabaseName, SqlAuthenticationType AuthType, string Username, string Password, bool NoBackup)
    {
      Util.ValidateDatabaseName(SqlDatabaseName, true);
      mode = InstallMode;
      connectionInfo = new PrxDbConnectionInfo(SqlServerAndInstance, SqlDatabaseName, AuthType, Username, Password);
      noBackup = NoBackup;
    }

    public void SetParameter(string Name, string Value)
    {
      parameters[Name] = Value;
    }

    public void Run()
    {
      string db = connectionInfo.SqlDatabaseName;
      // The connection is opened with null instead of the database name. Queries before
      // ChangeDatabase name the database explicitly, because for install it does not exist until
      // the CREATE below.
      using (var connection = connectionInfo.Open(null))
      {
        long objects = Util.CountObjects(connection, db);
        // A database with no objects skips the version query and counts as version 0, so Upgrade
        // and Remove reject it and Install accepts it.
        int installed = objects > 0 ? InstalledSchemaVersion(connection, db) : 0;
        switch (mode)
        {
          case Mode.Install:
            if (objects > 0)
            {
              throw new InvalidOperationException("Database " + db + " is not empty; install needs a new or empty database.");
            }
            Progress("Creating database " + db);
            Execute(connection, "CREATE DATABASE IF NOT EXISTS `" + db + "` CHARACTER SET utf8mb4 COLLATE utf8mb4_unicode_ci");
            break;
          case Mode.Upgrade:
            // Upgrade needs a recorded version from 1 up to SchemaVersion. An equal version still
            // runs every script again.
            if (installed <= 0)
            {
              throw new InvalidOperationException("Database " + db + " does not hold a valid " + BrandName + " schema.");
            }
            if (installed > SchemaVersion)
            {
              throw new InvalidOperationException("Database " + db + " has schema " + installed + ", newer than this installer's " + SchemaVersion + ".");
            }
            if (!noBackup)
            {
              Backup(connection, db);
            }
            break;
          case Mode.Remove:
            if (installed <= 0)
            {
              throw new InvalidOperationException("Database " + db + " does not hold a valid " + BrandName + " schema.");
            }
            Progress("Dropping database " + db);
            Execute(connection, "DROP DATABASE `" + db + "`");
            Progress("Done.");
            return;
        }

        // Selecting the database makes the scripts' unqualified table names resolve to it.
        connection.ChangeDatabase(db);
        foreach (var pair in parameters)
        {
          // These are set after ChangeDatabase and before any script runs. For example,
          // SetParameter("Name", "x") runs SET @Name = @value with 'x' bound as the parameter.
          var set = new MySqlCommand("SET @" + pair.Key + " = @value", connection);
          set.Parameters.AddWithValue("@value", pair.Value);
          set.ExecuteNonQuery();
        }
        foreach (var script in Scripts())
        {
          Progress("Running " + script.Key);
          try
          {
            Execute(connection, script.Value);
          }
          catch (MySqlException ex)
          {
            // The wrapper adds the script name to the error. The remaining scripts are skipped,
            // and with no transaction around them, the scripts already run stay applied.
            throw new InvalidOperationException("Schema script " + script.Key + " failed: " + ex.Message, ex);
          }
        }
        // ON DUPLICATE KEY UPDATE turns the insert into an update when the SchemaVersion key
        // already has a row, so repeated runs keep a single row.
        var version = new MySqlCommand("INSERT INTO PrxConfiguration (ConfigKey, ConfigValue) VALUES ('SchemaVersion', @v) ON DUPLICATE KEY UPDATE ConfigValue = @v", connection);
        version.Parameters.AddWithValue("@v", SchemaVersion.ToString());
        version.ExecuteNonQuery();
        Progress(string.Format("Database {0} holds schema # {1} (was {2}).", db, SchemaVersion, installed));
      }
    }

    private static string BrandName => BrandInfoManaged.Resource1.ProductName + " Server";

    /// <summary>The embedded schema scripts, by resource name in ordinal order.</summary>
    public static IEnumerable<KeyValuePair<string, string>> Scripts()
    {
      var assembly = Assembly.GetExecutingAssembly();
      // Ordinal order compares character codes, so 10_a.sql sorts before 9_a.sql unless the names
      // share a fixed-width number prefix. The key drops the ProxyDbHelper.Schema. prefix. Each
      // resource is read only when the caller's loop reaches it.
      foreach (string name in assembly.GetManifestResourceNames().Where(n => n.StartsWith("ProxyDbHelper.Schema.") && n.EndsWith(".sql")).OrderBy(n => n, StringComparer.Ordinal))
      {
        using (var reader = new StreamReader(assembly.GetManifestResourceStream(name)))
        {
          yield return new KeyValuePair<string, string>(name.Substring("ProxyDbHelper.Schema.".Length), reader.ReadToEnd());
        }
      }
    }

    /// <summary>SchemaVersion recorded in PrxConfiguration, 0 when absent.</summary>
    private static int InstalledSchemaVersion(MySqlConnection connection, string db)
    {
      var cmd = new MySqlCommand("SELECT COUNT(*) FROM information_schema.TABLES WHERE TABLE_SCHEMA = @db AND TABLE_NAME = 'PrxConfiguration'", connection);
      cmd.Parameters.AddWithValue("@db", db);
      // The table check comes first, so a database without PrxConfiguration returns 0 instead of
      // failing the SELECT.
      if (Convert.ToInt64(cmd.ExecuteScalar()) == 0)
      {
        return 0;
      }
      cmd = new MySqlCommand("SELECT ConfigValue FROM `" + db + "`.PrxConfiguration WHERE ConfigKey = 'SchemaVersion'", connection);
      // A missing row or a non-string value makes the as-cast yield null; TryParse then fails and
      // version stays 0.
      int.TryParse(cmd.ExecuteScalar() as string, out int version);
      return version;
    }

    /// <summary>Copies every table of the database into a new database named db_backup_yyyyMMddHHmmss.</summary>
    private void Backup(MySqlConnection connection, string db)
    {
      string backup = db + "_backup_" + DateTime.Now.ToString("yyyyMMddHHmmss");
      Progress("Backing up " + db + " to " + backup);
      var tables = new List<string>();
      var cmd = new MySqlCommand("SELECT TABLE_NAME FROM information_schema.TABLES WHERE TABLE_SCHEMA = @db AND TABLE_TYPE = 'BASE TABLE'", connection);
      cmd.Parameters.AddWithValue("@db", db);
      // The whole list is read and the reader closed before any CREATE runs, because the
      // connection cannot run another command while a reader is open.
      using (var reader = cmd.ExecuteReader())
      {
        while (reader.Read())
        {
          tables.Add(reader.GetString(0));
        }
      }
      Execute(connection, "CREATE DATABASE `" + backup + "`");
      foreach (string table in tables)
      {
        // CREATE TABLE LIKE copies the columns and indexes, then INSERT SELECT copies the rows.
        // Views and routines are not copied.
        Execute(connection, string.Format("CREATE TABLE `{0}`.`{2}` LIKE `{1}`.`{2}`; INSERT INTO `{0}`.`{2}` SELECT * FROM `{1}`.`{2}`", backup, db, table));
      }
    }

    private static void Execute(MySqlConnection connection, string sql)
    {
      // CommandTimeout is in seconds, so each statement may run for up to ten minutes.
      new MySqlCommand(sql, connection) { CommandTimeout = 600 }.ExecuteNonQuery();
    }

    private void Progress(string message)
    {
      LogManager.PrxLog.WriteInfo("DatabaseInstaller: {0}", message);
      ProgressMessage?.Invoke(this, message);
    }
  }
}
