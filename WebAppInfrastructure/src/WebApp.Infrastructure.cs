/*
 * Reads and writes gateway settings in a SQL database, mostly through stored procedures, using one
 * connection string that is built once and shared by every call. GetDatabaseConnectionString reads
 * the server, database name, authentication type and encrypted credentials from the 64-bit
 * LocalMachine registry under a lock and caches the result. Most public methods log a
 * password-masked copy of that string, open a new connection, run one command and close it. Reads
 * go through ReadSetting, which makes one name/value pair per row, or ReadMultiSetting, which
 * makes one ProxyRow of named columns per row. Callers then use the first row or scan all pairs;
 * some catch errors and return defaults, others let exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Data;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Security.Cryptography;
using MySqlConnector;
using ProxyProtection;
using Proxy;
using Proxy.Log;


namespace WebApp.Infrastructure
{
  public static class DatabaseAccess
  {
    /// <summary>
    /// Makes sure only one caller builds and assigns _connectionString when several threads ask for
    /// it at the same time for the first time.
    /// </summary>
    private static readonly object _synchronize = new object();
    /// <summary>
    /// Empty means the string has not been built yet. Once it is set, nothing here clears it, so
    /// registry changes are only seen by a new process.
    /// </summary>
    private static string _connectionString = string.Empty;

    /// <summary>
    /// The numbers match the integer stored in the registry. Only SqlAccountExplicitCredentials and
    /// AzureADExplicitCredentials lead to an explicit login when the connection is built. Every
    /// other value, including numbers outside the enum, uses the Windows login.
    /// </summary>
    public enum SqlAuthenticationType
    {
      WindowsIntegrated = 0,
      SqlAccountExplicitCredentials = 1,
      WindowsExplicitCredentials = 2,
      AzureADExplicitCredentials = 3,
    }

    private static string GetDatabaseConnectionString()
    {
      lock (_synchronize)
      {
        if (string.IsNullOrEmpty(_connectionString))
        {
          // These defaults stay in force when the registry key is missing, or when a value is
          // absent or not a string.
          string serverName = @".\";
          string databaseString = "RemoteControlGatewayDb";

          // OpenSubKey returns null when the key does not exist, which is why every later read
          // uses the null-conditional operator.
          RegistryKey database = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(@"Software\Proxy Networks, Inc.\Proxy v10\Proxy Server Database", RegistryKeyPermissionCheck.Default, System.Security.AccessControl.RegistryRights.ExecuteKey);
          if (database != null)
          {
            serverName = database.GetValue("SQLInstance") as string ?? serverName;
            databaseString = database.GetValue("SQLDatabase") as string ?? databaseString;
          }

          // This direct cast needs a string value, unlike the "as" casts above. A missing key or
          // value gives null, which then takes the fallback below.
          string authenticationString = (string)database?.GetValue("SQLServiceAuthenticationType");
          if (string.IsNullOrEmpty(authenticationString))
          {
            LogManager.PrxLog.WriteInfo("GetDatabaseConnectionString: SQLServiceAuthenticationType missing from registry");
            // The lookup order is SQLServiceAuthenticationType, then SQLAuthenticationType, then
            // "0" (WindowsIntegrated).
            authenticationString = database?.GetValue("SQLAuthenticationType") as string ?? "0";
          }

          // int.Parse throws on text that is not a number. Numbers outside the enum still cast.
          // For example, "2" becomes WindowsExplicitCredentials and is handled as a Windows login.
          SqlAuthenticationType authenticationType = (SqlAuthenticationType)int.Parse(authenticationString);
          string auxAccount = (string)database?.GetValue("SQLServiceUsername");
          string auxPassword = (string)database?.GetValue("SQLServicePassword");
          // The password is stored encrypted and is decrypted only when present. A missing or
          // empty value gives an empty password.
          string auxPasswordInClear = string.IsNullOrEmpty(auxPassword) ? string.Empty : ProxyProtectMachineData.Decrypt(auxPassword);

          string credentialsString = "";
          switch (authenticationType)
          {
            case SqlAuthenticationType.SqlAccountExplicitCredentials:
              credentialsString = $"Authentication=Sql Password;User ID={auxAccount};Password={auxPasswordInClear}";
              break;
            case SqlAuthenticationType.AzureADExplicitCredentials:
              credentialsString = $"Authentication=Active Directory Password;User ID={auxAccount};Password={auxPasswordInClear}";
              break;
            default:
              credentialsString = $"Integrated Security=true";
              break;
          }

          // Application Name tags these sessions as AuthenticationMgr on the server side.
          // MultipleActiveResultSets is off, so a connection can have only one open reader at a
          // time.
          // On MariaDB the connection follows ProxyDbHelper's rules (a local server on the socket;
          // Windows credentials are the OS user's own login, explicit ones a MariaDB login).
          bool explicitLogin = authenticationType == SqlAuthenticationType.SqlAccountExplicitCredentials || authenticationType == SqlAuthenticationType.AzureADExplicitCredentials;
          // Worked examples: type 1 or 3 sets explicitLogin to true, and the helper is given the
          // Sql type together with the registry account and the decrypted password. Type 0 or 2
          // passes the Windows type. The helper's string for the database name gets the
          // application name appended.
          _connectionString = new ProxyDbHelper.PrxDbConnectionInfo(serverName, databaseString, explicitLogin ? ProxyDbHelper.SqlAuthenticationType.Sql : ProxyDbHelper.SqlAuthenticationType.Windows,
            auxAccount, auxPasswordInClear).ConnectionString(databaseString) + ";Application Name=AuthenticationMgr";
        }
      }
      // Read outside the lock. This works because the field is only assigned once, inside the
      // lock.
      return _connectionString;
    }

    /// <summary>
    /// Gives a copy of the connection string that is fit for logs, with any password replaced by
    /// asterisks. If the builder cannot parse the string, the result is an empty string instead of
    /// an exception. Errors while building the string itself happen before the try, so they still
    /// reach the caller.
    /// </summary>
    private static string GetLoggableConnectionString()
    {
      string connectionString = GetDatabaseConnectionString();
      try
      {
        SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(connectionString);
        if (!string.IsNullOrEmpty(builder.Password))
          builder.Password = "********";
        return builder.ConnectionString;
      }
      catch (Exception)
      {
        return string.Empty;
      }
    }

    /// <summary>
    /// Runs the command and adds one pair per result row, named by settingNameColumn and valued by
    /// settingValueColumn. DBNull and null both become empty strings, and duplicate names are all
    /// kept. An error while reading rows is logged and swallowed, so the collection may hold only
    /// the rows read before it. A failure in ExecuteReader happens before the try and reaches the
    /// caller.
    /// </summary>
    private static void ReadSetting(SqlCommand command, string settingNameColumn, string settingValueColumn, ref ProxyNameValuePairCollection settingCollection)
    {
      using (SqlDataReader reader = command.ExecuteReader())
      {
        if (reader.HasRows)
        {
          try
          {
            while (reader.Read())
            {
              string settingName = Convert.ToString(reader[settingNameColumn]) ?? "";
              string settingValue = Convert.ToString(reader[settingValueColumn]) ?? "";
              settingCollection.Add(new ProxyNameValuePair(settingName, settingValue));
            }
          }
          catch (Exception x)
          {
            LogManager.PrxLog.WriteError("Exception in Database.ReadSetting");
            LogManager.PrxLog.WriteException(x);
          }
          finally
          {
            // Closes the reader even after a read error. The using block then disposes it.
            if (!reader.IsClosed)
              reader.Close();
          }
        }
      }
    }

    /// <summary>
    /// Makes one ProxyRow per result row, holding one pair per requested column in the order given,
    /// with DBNull turned into an empty string. There is no try here, so a missing column or a read
    /// error reaches the caller. Callers can count on every requested column being present in every
    /// row.
    /// </summary>
    private static void ReadMultiSetting(SqlCommand command, string[] settingValueColumn, ref ProxyRowCollection rowCollection)
    {
      using (SqlDataReader reader = command.ExecuteReader())
      {
        if (reader.HasRows)
        {
          while (reader.Read())
          {
            ProxyRow proxyRow = new ProxyRow();
            foreach (string column in settingValueColumn)
              proxyRow.Properties.Add(new ProxyNameValuePair(column, Convert.ToString(reader[column]) ?? ""));
            
            rowCollection.Add(proxyRow);
          }

          if (!reader.IsClosed)
            reader.Close();
        }
      }
    }

    /// <summary>
    /// Returns the stored PIM configuration hash. A missing setting, a name mismatch or any
    /// database error gives an empty string, and errors are logged instead of thrown.
    /// </summary>
    public static string GetLatestPIMConfigHash()
    {
      try
      {
        ProxyNameValuePairCollection configCollection = new ProxyNameValuePairCollection();

        LogManager.PrxLog.WriteInfo("GetLatestPIMConfigHash: Accessing database via '{0}'", GetLoggableConnectionString());
        using (SqlConnection connection = new SqlConnection(GetDatabaseConnectionString()))
        {
          SqlCommand command = new SqlCommand("PrxGetPIMSetting")
          {
            Connection = connection, CommandType = CommandType.StoredProcedure
          };

          // Asks the procedure for one named setting instead of all of them.
          command.Parameters.Add("@SettingName", SqlDbType.VarChar).Value = "PIMConfigHash";

          command.Connection.Open();
          ReadSetting(command, "SettingName", "SettingValue", ref configCollection);
          command.Connection.Close();
        }

        // Only the first pair is checked. A result whose first row carries a different name is
        // treated as not found.
        if (configCollection.Count > 0 && configCollection[0].Name == "PIMConfigHash")
           return configCollection[0].Value;

      }
      catch (Exception x)
      {
        LogManager.PrxLog.WriteWarning("GetLatestPIMConfigHash - hit error touching SQL Server database");
        LogManager.PrxLog.WriteException(x);
      }

      return string.Empty;
    }

    /// <summary>
    /// Each pair has the component type as its name and that component's API key as its value.
    /// Errors are not caught here, and IsSQLDatabaseAccessible depends on that to detect a failure.
    /// </summary>
    public static ProxyNameValuePairCollection GetComponentAPIKeys()
    {
      ProxyNameValuePairCollection configCollection = new ProxyNameValuePairCollection();

      LogManager.PrxLog.WriteInfo("GetComponentAPIKeys: Accessing database via '{0}'", GetLoggableConnectionString());
      using (SqlConnection connection = new SqlConnection(GetDatabaseConnectionString()))
      {
        SqlCommand command = new SqlCommand("PrxGetComponent")
        {
          Connection = connection, CommandType = CommandType.StoredProcedure
        };

        command.Connection.Open();
        ReadSetting(command, "ComponentType", "PIMAPIKey", ref configCollection);
        command.Connection.Close();
      }

      return configCollection;
    }

    /// <summary>
    /// Returns the ConfigKey/ConfigValue rows of the configuration procedure as pairs. Connection
    /// and command errors reach the caller.
    /// </summary>
    public static ProxyNameValuePairCollection GetDatabaseSchemaInformation()
    {
      ProxyNameValuePairCollection configCollection = new ProxyNameValuePairCollection();

      LogManager.PrxLog.WriteInfo("GetDatabaseSchemaInformation: Accessing database via '{0}'", GetLoggableConnectionString());
      using (SqlConnection connection = new SqlConnection(GetDatabaseConnectionString()))
      {
        SqlCommand command = new SqlCommand("PrxGetConfiguration")
        {
          Connection = connection,
          CommandType = CommandType.StoredProcedure
        };

        command.Connection.Open();
        ReadSetting(command, "ConfigKey", "ConfigValue", ref configCollection);
        command.Connection.Close();
      }

      return configCollection;
    }

    public static ProxyNameValuePairCollection GetAllPIMSettings()
    {
      ProxyNameValuePairCollection configCollection = new ProxyNameValuePairCollection();

      LogManager.PrxLog.WriteInfo("GetAllPIMSettings: Accessing database via '{0}'", GetLoggableConnectionString());
      using (SqlConnection connection = new SqlConnection(GetDatabaseConnectionString()))
      {
        SqlCommand command = new SqlCommand("PrxGetPIMSetting")
        {
          Connection = connection, CommandType = CommandType.StoredProcedure
        };

        command.Connection.Open();
        string keyColumn = "SettingName";
        string valueColumn = "SettingValue";
        ReadSetting(command, keyColumn, valueColumn, ref configCollection);
        command.Connection.Close();
      }

      return configCollection;
    }

    /// <summary>
    /// Returns the network configuration as ConfigKey/ConfigValue pairs. GetNetworkConfigStrings
    /// builds on this.
    /// </summary>
    public static ProxyNameValuePairCollection GetNetworkConfig()
    {
      ProxyNameValuePairCollection networkCollection = new ProxyNameValuePairCollection();

      LogManager.PrxLog.WriteInfo("GetNetworkConfig: Accessing database via '{0}'", GetLoggableConnectionString());
      using (SqlConnection connection = new SqlConnection(GetDatabaseConnectionString()))
      {
        SqlCommand command = new SqlCommand("PrxGetNetworkConfig")
        {
          Connection = connection,
          CommandType = CommandType.StoredProcedure
        };

        command.Connection.Open();
        string keyColumn = "ConfigKey";
        string valueColumn = "ConfigValue";

        ReadSetting(command, keyColumn, valueColumn, ref networkCollection);
        command.Connection.Close();
      }

      return networkCollection;
    }

    /// <summary>
    /// All three outputs start empty, and a key the database does not return leaves its output
    /// empty. Unknown names are ignored. If a name appears more than once, the last pair wins.
    /// </summary>
    public static void GetNetworkConfigStrings(out string networkAddress, out string networkAddressExceptions, out string trustedDeviceList)
    {
      trustedDeviceList = networkAddressExceptions = networkAddress = string.Empty;

      ProxyNameValuePairCollection networkCollection = GetNetworkConfig();
      foreach (ProxyNameValuePair pair in networkCollection)
      {
        switch (pair.Name)
        {
          case "LocalNetworkAddresses":
            networkAddress = pair.Value;
            break;
          case "LocalNetworkAddressExceptions":
            networkAddressExceptions = pair.Value;
            break;
          case "TrustedDeviceList":
            trustedDeviceList = pair.Value;
            break;
        }
      }
    }

    /// <summary>
    /// Returns null when the procedure returns no rows. Otherwise it uses only the first row.
    /// </summary>
    public static GatewayConnectionInfo GetGatewayConnectInfo()
    {
      GatewayConnectionInfo info = null;
      ProxyRowCollection rowCollection = new ProxyRowCollection();

      LogManager.PrxLog.WriteInfo("GetGatewayConnectInfo: Accessing database via '{0}'", GetLoggableConnectionString());
      using (SqlConnection connection = new SqlConnection(GetDatabaseConnectionString()))
      {
        SqlCommand command = new SqlCommand("PrxGetLoginGateway");
        command.Connection = connection;
        command.CommandType = CommandType.StoredProcedure;

        command.Connection.Open();

        // ServerName, ProtocolName, Port
        string[] settingValues = new string[] { "ServerName", "ProtocolName", "Port" };
        ReadMultiSetting(command, settingValues, ref rowCollection);

        command.Connection.Close();

        if (rowCollection.Count > 0)
        {
          ProxyRow row = rowCollection.First();
          // FirstOrDefault always finds a pair here, because ReadMultiSetting adds every requested
          // column to each row.
          string specifier = row.Properties.Where(p => p.Name.Equals("ServerName")).FirstOrDefault().Value;

          // Converted to upper case, so the protocol checks below compare upper-case names.
          string protocolName = row.Properties.Where(p => p.Name.Equals("ProtocolName")).FirstOrDefault().Value.ToUpper();
          if (protocolName.Equals("HTTPSYS", StringComparison.InvariantCultureIgnoreCase))
          {
            protocolName = "WSS"; // legacy only - use stream server protocol
          }

          string port = row.Properties.Where(p => p.Name.Equals("Port")).FirstOrDefault().Value;
          long portNumber = 0;
          // The port falls back when it is not a number or is outside 1–65535. For example, "abc"
          // with TCP becomes 2303, while "0" or "70000" with WSS becomes 443.
          if (!long.TryParse(port, out portNumber) || portNumber <= 0 || portNumber > 65535)
          {
            if ((protocolName == "UDP") || (protocolName == "TCP") || (protocolName == "WS"))
            {
              portNumber = 2303;
            }
            else
            {
              portNumber = 443;
            }
          }

          info = new GatewayConnectionInfo(protocolName, portNumber, specifier);
        }

        command.Connection.Close();
      }

      // When no row was found, info is null, so all three fields are logged as empty.
      LogManager.PrxLog.WriteInfo("GetGatewayConnectInfo => {0}|{1}, {2}", info?.Protocol, info?.Port, info?.Specifier);
      return info;
    }

    /// <summary>
    /// Looks up the workstation registered for a host key.
    /// </summary>
    /// <param name="hostkey"></param>
    /// <returns>The station name to pass as the context.</returns>
    public static ProxyNameValuePairCollection GetHostInfo(string hostkey)
    {
      LogManager.PrxLog.WriteInfo("GetHostInfo: Accessing database via '{0}'", GetLoggableConnectionString());

      ProxyNameValuePairCollection contextCollection = new ProxyNameValuePairCollection();
      using (SqlConnection connection = new SqlConnection(GetDatabaseConnectionString()))
      {
        ProxyRowCollection rowCollection = new ProxyRowCollection();

        SqlCommand command = new SqlCommand("PrxLookupWorkstation");
        command.Connection = connection;
        command.CommandType = CommandType.StoredProcedure;

        // The parameter is added without a value. The value is filled in once the host key has
        // been parsed below.
        command.Parameters.Add(new SqlParameter("HostId", SqlDbType.UniqueIdentifier));

        var stationId = hostkey; // accept "w=" encoding
        // Strips an optional "w=" prefix in any letter case, so "W=<guid>" and "<guid>" give the
        // same id. A key shorter than two characters makes Substring throw, and a null key throws
        // as well.
        if (string.Compare(hostkey.Substring(0, 2), "w=", ignoreCase: true) == 0)
        {
          stationId = hostkey.Substring(2);
        }
        // Guid.Parse throws FormatException when the rest of the key is not a GUID, so the
        // database is never queried in that case.
        command.Parameters[0].Value = Guid.Parse(stationId);

        command.Connection.Open();

        // StationName
        string[] settingValues = new string[] { "StationName" };
        ReadMultiSetting(command, settingValues, ref rowCollection);

        command.Connection.Close();

        if (rowCollection.Count > 0)
        {
          // The pair is named StationName and comes from the first row only. No matching
          // workstation leaves the returned collection empty.
          ProxyNameValuePair pair = rowCollection.First().Properties.Where(p => p.Name.Equals("StationName")).FirstOrDefault();
          contextCollection.Add(pair);
        }
      }

      return contextCollection;
    }

    /// <summary>
    /// Writes a single setting. It does not log, and errors reach the caller. The parameter types
    /// are inferred from the string values.
    /// </summary>
    public static void UpdateOnePIMSetting(string settingName, string settingValue)
    {
        using (SqlConnection connection = new SqlConnection(GetDatabaseConnectionString()))
        {
            SqlCommand command = new SqlCommand("PrxUpdatePIMSetting")
            {
                Connection = connection,
                CommandType = CommandType.StoredProcedure
            };

            command.Parameters.Add(new SqlParameter("SettingName", settingName));
            command.Parameters.Add(new SqlParameter("SettingValue", settingValue));
            command.Connection.Open();
            command.ExecuteNonQuery();
            command.Connection.Close();
        }
    }

    /// <summary>
    /// Reuses one open connection and one command for all pairs, updating only the two parameter
    /// values before each call. Pairs are written in collection order with no transaction, so a
    /// failure partway through leaves the earlier updates in place. An empty collection opens and
    /// closes the connection without running anything.
    /// </summary>
    public static void UpdatePIMSettings(ProxyNameValuePairCollection collection)
    {
      using (SqlConnection connection = new SqlConnection(GetDatabaseConnectionString()))
      {
        SqlCommand command = new SqlCommand("PrxUpdatePIMSetting");
        command.Connection = connection;
        command.CommandType = CommandType.StoredProcedure;

        command.Parameters.Add(new SqlParameter("SettingName", SqlDbType.NVarChar));
        command.Parameters.Add(new SqlParameter("SettingValue", SqlDbType.NVarChar));

        command.Connection.Open();
        foreach (ProxyNameValuePair nvp in collection)
        {
          command.Parameters[0].Value = nvp.Name;
          command.Parameters[1].Value = nvp.Value;
          command.ExecuteNonQuery();
        }
        command.Connection.Close();
      }
    }

    /// <summary>
    /// Gives Unknown and a tokenId of -1 when the procedure returns no rows. Null inputs are sent
    /// as empty strings.
    /// </summary>
    public static ProxyUserCategory GetUserCategory(string accountId, string accountName,
      string emailAddress, string friendlyName, string groupsList, string authority, out int tokenId)
    {
      ProxyUserCategory category = ProxyUserCategory.Unknown;
      tokenId = -1;

      LogManager.PrxLog.WriteInfo("GetUserCategory: Accessing database via '{0}'", GetLoggableConnectionString());
      using (SqlConnection connection = new SqlConnection(GetDatabaseConnectionString()))
      {
        ProxyRowCollection rowCollection = new ProxyRowCollection();

        SqlCommand command = new SqlCommand("PrxGetUserCategory");
        command.Connection = connection;
        command.CommandType = CommandType.StoredProcedure;

        command.Parameters.Add(new SqlParameter("AccountName", SqlDbType.NVarChar, 255));
        command.Parameters.Add(new SqlParameter("AccountId", SqlDbType.NVarChar, 128));        
        // A size of -1 declares an NVARCHAR(MAX) parameter, so group lists of any length are sent.
        command.Parameters.Add(new SqlParameter("SecurityGroupIdList", SqlDbType.NVarChar, -1));
        command.Parameters.Add(new SqlParameter("EmailAddress", SqlDbType.NVarChar, 512));
        command.Parameters.Add(new SqlParameter("DisplayName", SqlDbType.NVarChar, 512));
        command.Parameters.Add(new SqlParameter("AccountAuthority", SqlDbType.NVarChar, 512));

        command.Parameters[0].Value = accountName ?? string.Empty;
        command.Parameters[1].Value = accountId ?? string.Empty;
        command.Parameters[2].Value = groupsList ?? string.Empty;
        command.Parameters[3].Value = emailAddress ?? string.Empty;
        command.Parameters[4].Value = friendlyName ?? string.Empty;
        command.Parameters[5].Value = authority ?? string.Empty;

        command.Connection.Open();
        
        // UserCategory, TokenId
        string[] settingValues = new string[] { "UserCategory", "TokenId" };
        ReadMultiSetting(command, settingValues, ref rowCollection);

        command.Connection.Close();

        if (rowCollection.Count > 0)
        {
          ProxyRow row = rowCollection.First();

          ProxyNameValuePair pair = row.Properties.Where(p => p.Name.Equals("UserCategory")).FirstOrDefault();
          if (pair != null)
          {
            // Enum.TryParse accepts either a member name or a numeric string. When it fails,
            // category becomes the enum's zero value instead of staying Unknown.
            Enum.TryParse(pair.Value, out category);
          }

          pair = row.Properties.Where(p => p.Name.Equals("TokenId")).FirstOrDefault();
          if (pair != null)
          {
            // When parsing fails, tokenId becomes 0, not -1. For example, an empty TokenId column
            // gives 0.
            int.TryParse(pair.Value, out tokenId);
          }
        }
      }

      return category;
    }

    /// <summary>
    /// Returns the permission mask for settings. Only ProxyAdmin users reach the database; every
    /// other category gets ProxyPermissionFlags.None straight away.
    /// </summary>
    public static int GetSettingsMaxAccess(ProxyUserCategory proxyUserCategory, int tokenId)
    {
      int settingsMaxAccess = (int)ProxyPermissionFlags.None;

      // This query applies to admins only
      if (proxyUserCategory != ProxyUserCategory.ProxyAdmin) return settingsMaxAccess;

      LogManager.PrxLog.WriteInfo("GetGatewaySettingMaxAccess: Accessing database via '{0}'", GetLoggableConnectionString());
      using (SqlConnection connection = new SqlConnection(GetDatabaseConnectionString()))
      {
        ProxyRowCollection rowCollection = new ProxyRowCollection();

        SqlCommand command = new SqlCommand("PrxGetGatewayPermission");
        command.Connection = connection;
        command.CommandType = CommandType.StoredProcedure;

        command.Parameters.Add(new SqlParameter("TokenId", SqlDbType.Int));
        command.Parameters.Add(new SqlParameter("UserCategory", SqlDbType.Int));

        command.Parameters[0].Value = tokenId;
        command.Parameters[1].Value = (int)proxyUserCategory;

        command.Connection.Open();

        // SettingMaxAccess
        string[] settingValues = new string[] { "SettingMaxAccess" };
        ReadMultiSetting(command, settingValues, ref rowCollection);

        command.Connection.Close();

        if (rowCollection.Count > 0)
        {
          ProxyRow row = rowCollection.First();

          ProxyNameValuePair pair = row.Properties.Where(p => p.Name.Equals("SettingMaxAccess")).FirstOrDefault();
          if (pair != null)
          {
            // A value that is not numeric gives 0.
            int.TryParse(pair.Value, out settingsMaxAccess);
          }
        }
      }

      return settingsMaxAccess;
    }

    /// <summary>
    /// Works as a probe: any exception while reading the component keys counts as the database
    /// being unreachable, and is logged as a warning.
    /// </summary>
    public static bool IsSQLDatabaseAccessible()
    {
      try
      {
        ProxyNameValuePairCollection configCollection = GetComponentAPIKeys();
        LogManager.PrxLog.WriteInfo("IsSQLDatabaseAccessible - yes it is, found {0} ComponentAPIKeys", configCollection.Count());
      }
      catch (Exception x)
      {
        LogManager.PrxLog.WriteWarning("IsSQLDatabaseAccessible - hit error touching SQL Server database");
        LogManager.PrxLog.WriteException(x);
        return false;
      }

      return true;
    }

    /// <summary>
    /// Records a component's process id. Database errors are logged, not thrown, so callers cannot
    /// tell whether the update succeeded.
    /// </summary>
    public static void UpdateComponentProcessID(ProxyComponentType componentType, int processID)
    {
      LogManager.PrxLog.WriteInfo("UpdateComponentProcessID: Accessing database via '{0}'", GetLoggableConnectionString());

      // The ComponentId parameter is not used by the stored procedure that is invoked, so an
      // empty guid is acceptable. The logic below still obtains the workstationId during the call.
      Guid workstationGuid = Guid.Empty;
      ProxySDKv10.ProxyGW proxyGW = null;
      try
      {
        proxyGW = new ProxySDKv10.ProxyGWClass();

        // WorkstationId
        Guid.TryParse(proxyGW.workstationID.Substring(2), out workstationGuid);
        LogManager.PrxLog.WriteInfo("UpdateComponentProcessID found workstationId: " + workstationGuid.ToString());
      }
      catch (Exception x)
      {
        LogManager.PrxLog.WriteInfo("UpdateComponentProcessID - Exception occured getting workstationId");
        LogManager.PrxLog.WriteException(x);
      }
      finally
      {
        if (proxyGW != null)
        {
          // Releases the COM object whether or not reading the workstation id succeeded.
          Marshal.ReleaseComObject(proxyGW);
        }
      }

      try
      {
        using (SqlConnection connection = new SqlConnection(GetDatabaseConnectionString()))
        {
          SqlCommand command = new SqlCommand("PrxUpdateComponentProcessID")
          {
            Connection = connection,
            CommandType = CommandType.StoredProcedure
          };

          command.Parameters.Add(new SqlParameter("ComponentId", SqlDbType.UniqueIdentifier));
          command.Parameters.Add(new SqlParameter("ComponentType", SqlDbType.TinyInt));
          command.Parameters.Add(new SqlParameter("ProcessID", SqlDbType.Int));

          command.Parameters[0].Value = workstationGuid;  // this parameter isn't used anymore and can be empty
          // The enum is sent as an int to a TinyInt parameter, so only component type values from
          // 0 to 255 fit.
          command.Parameters[1].Value = (int)componentType;
          command.Parameters[2].Value = processID;

          command.Connection.Open();
          command.ExecuteNonQuery();
          command.Connection.Close();

          LogManager.PrxLog.WriteInfo("UpdateComponentProcessID({0}, {1}) completed", componentType, processID);
        }
      }
      catch (Exception x)
      {
        LogManager.PrxLog.WriteError("Error in UpdateComponentProcessID({0}, {1}):", componentType, processID);
        LogManager.PrxLog.WriteException(x);
      }
    }

    /// <summary>
    /// Appends to the caller's lists without clearing them first. Blank URIs are skipped, and URIs
    /// repeated across rows are added again.
    /// </summary>
    public static void GetRegisteredApplicationURIs(ref List<string> redirectURIs, ref List<string> postLogoutRedirectURIs)
    {
      LogManager.PrxLog.WriteInfo("GetRegisteredApplicationURIs: Accessing database via '{0}'", GetLoggableConnectionString());
      using (SqlConnection connection = new SqlConnection(GetDatabaseConnectionString()))
      {
        ProxyRowCollection rowCollection = new ProxyRowCollection();

        // When the PrxPIMApplication table does not exist, the thrown exception is caught
        // and swallowed. The error is expected because clients can choose to not enable
        // PIM support and therefore not create the new tables.
        try
        {
           // Plain text query. Columns are then picked by name from whatever columns the table
           // has.
           SqlCommand command = new SqlCommand("SELECT * FROM PrxPIMApplication")
           {
               Connection = connection,
               CommandType = CommandType.Text
           };
          
           command.Connection.Open();
           ReadMultiSetting(command, new string[] { "PIMRedirectURI", "PIMPostLogoutRedirectURI" }, ref rowCollection);
           command.Connection.Close();
           
           // Rows are only handled after the whole read has succeeded. An error during the read
           // leaves both lists as they were.
           foreach (ProxyRow row in rowCollection)
           {
              ProxyNameValuePair pair = row.Properties.Where(p => p.Name.Equals("PIMRedirectURI")).FirstOrDefault();
              if (pair != null && pair.Value != null && pair.Value.ToString().Length > 0)
              {
                  redirectURIs.Add(pair.Value.ToString());
              }
              pair = row.Properties.Where(p => p.Name.Equals("PIMPostLogoutRedirectURI")).FirstOrDefault();
              if (pair != null && pair.Value != null && pair.Value.ToString().Length > 0)
              {
                  postLogoutRedirectURIs.Add(pair.Value.ToString());
              }
           }
        }
        catch (Exception x)
        {
            // Only the error for a missing PrxPIMApplication table is silenced, by matching its
            // message text. Any other failure is logged, and the method still returns normally.
            if (!x.Message.Contains("Invalid object name 'PrxPIMApplication'"))
            {
               LogManager.PrxLog.WriteError("GetRegisteredApplicationURIs caught exception:");
               LogManager.PrxLog.WriteException(x);
            }
        }
      }
    }

    /// <summary>
    /// Sends the account id list to the procedure and returns the validated list it sets in its
    /// output parameter. A null or DBNull output gives an empty string.
    /// </summary>
    public static string PrxFilterExistingAccountIds(string groupList)
    {
      LogManager.PrxLog.WriteInfo("PrxFilterExistingAccountIds: Accessing database via '{0}'", GetLoggableConnectionString());

      string resultList = string.Empty;

      using (SqlConnection connection = new SqlConnection(GetDatabaseConnectionString()))
      {
        SqlCommand command = new SqlCommand("PrxFilterExistingAccountIdsAsString")
        {
          Connection = connection, CommandType = CommandType.StoredProcedure
        };

        command.Parameters.Add(new SqlParameter("InputAccountIdList", SqlDbType.NVarChar, -1));
        command.Parameters[0].Value = groupList;

        // Size -1 makes the output NVARCHAR(MAX), so a result of any length is returned without
        // being cut short.
        SqlParameter outputParameter = command.Parameters.Add("ValidatedAccountIdList", SqlDbType.NVarChar, -1);
        outputParameter.Direction = ParameterDirection.Output;

        command.Connection.Open();
        command.ExecuteNonQuery();
        resultList = outputParameter.Value?.ToString() ?? string.Empty;
        command.Connection.Close();
      }

      return resultList;
    }
  }
}
