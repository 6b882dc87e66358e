/*
 * Reads and writes gateway configuration through stored procedures on the database named by the
 * RemoteControlGatewayDb connection string. Each data method opens its own connection in a using
 * block and runs one command. It hands the reader to ReadSetting, which yields flat name/value
 * pairs, or to ReadMultiSetting, which yields one row of named values per record, and callers then
 * pick fields out by column name. Most methods first log the connection string with its password
 * removed by ConnectionStringForLog. No state is kept between calls. UpdateComponentProcessID also
 * asks a COM object for the workstation identifier it records.
 */
using System;
using System.Configuration;
using System.Data;
using MySqlConnector;
using System.Linq;
using System.Runtime.InteropServices;

using Proxy.Log;

namespace ProxyIdentityManager
{
    public class Database
    {
        /// <summary>
        /// Parses the configured connection string, drops the Password key and returns the rest for
        /// log lines. Any failure, such as a missing RemoteControlGatewayDb entry or a malformed
        /// string, is caught and yields an empty string, so this method never throws.
        /// </summary>
        private static string ConnectionStringForLog()
        {
            try
            {
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings["RemoteControlGatewayDb"].ConnectionString);
                builder.Remove("Password");
                return builder.ConnectionString;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Executes the command and appends one pair per record, taking the name from
        /// settingNameColumn and the value from settingValueColumn. Convert.ToString turns a
        /// database NULL into an empty string. Only the first result set is read, and with no rows
        /// the collection is left as it was. If the result lacks a named column, the reader indexer
        /// throws and the exception reaches the caller.
        /// </summary>
        private static void ReadSetting(SqlCommand command,
                                        string settingNameColumn,
                                        string settingValueColumn,
                                        ref ProxyNameValuePairCollection settingCollection)
        {
            using (SqlDataReader reader = command.ExecuteReader())
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        settingCollection.Add(new ProxyNameValuePair(Convert.ToString(reader[settingNameColumn]),
                                                                     Convert.ToString(reader[settingValueColumn])));
                    }
                    if (!reader.IsClosed)
                    {
                        reader.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Works like ReadSetting, but builds one ProxyRow per record. Each row holds a pair for
        /// every name in settingValueColumn, in array order, and each pair is named after its
        /// column. Because every requested column always gets a pair, callers that look values up
        /// by name find them whenever a row exists; a column missing from the result throws
        /// instead.
        /// </summary>
        private static void ReadMultiSetting(SqlCommand command,
                                        string[] settingValueColumn,
                                        ref ProxyRowCollection rowCollection)
        {
            using (SqlDataReader reader = command.ExecuteReader())
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        ProxyRow row = new ProxyRow();
                        foreach (string item in settingValueColumn)
                        {
                            row.Properties.Add(new ProxyNameValuePair(item, Convert.ToString(reader[item])));
                        }
                        rowCollection.Add(row);
                    }
                    if (!reader.IsClosed)
                    {
                        reader.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Returns ComponentType to PIMAPIKey pairs from PrxGetComponent. Errors are not caught
        /// here, so IsSQLDatabaseAccessible can use this call as a reachability probe.
        /// </summary>
        internal static ProxyNameValuePairCollection GetComponentAPIKeys()
        {
            ProxyNameValuePairCollection collection = new ProxyNameValuePairCollection();

            LogManager.PrxLog.WriteInfo("GetComponentAPIKeys: Accessing database via '{0}'",
                                        ConnectionStringForLog());
            // The using block closes the connection even when the read throws; the explicit Close
            // below runs only on the success path.
            using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["RemoteControlGatewayDb"].ConnectionString))
            {
                SqlCommand command = new SqlCommand("PrxGetComponent");
                command.Connection = connection;
                command.CommandType = CommandType.StoredProcedure;
                command.Connection.Open();
                ReadSetting(command, "ComponentType", "PIMAPIKey", ref collection);
                command.Connection.Close();
            }

            return collection;
        }

        /// <summary>
        /// Follows the same pattern, reading ConfigKey/ConfigValue pairs from PrxGetConfiguration;
        /// exceptions propagate to the caller.
        /// </summary>
        internal static ProxyNameValuePairCollection GetDatabaseSchemaInformation()
        {
            ProxyNameValuePairCollection collection = new ProxyNameValuePairCollection();

            LogManager.PrxLog.WriteInfo("GetDatabaseSchemaInformation: Accessing database via '{0}'",
                                        ConnectionStringForLog());
            using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["RemoteControlGatewayDb"].ConnectionString))
            {
                SqlCommand command = new SqlCommand("PrxGetConfiguration");
                command.Connection = connection;
                command.CommandType = CommandType.StoredProcedure;
                command.Connection.Open();
                ReadSetting(command, "ConfigKey", "ConfigValue", ref collection);
                command.Connection.Close();
            }

            return collection;
        }

        /// <summary>
        /// Reads every SettingName/SettingValue pair from PrxGetPIMSetting. UpdateOnePIMSetting and
        /// UpdatePIMSettings send these same two names as their parameter names.
        /// </summary>
        internal static ProxyNameValuePairCollection GetAllPIMSettings()
        {
            ProxyNameValuePairCollection collection = new ProxyNameValuePairCollection();

            LogManager.PrxLog.WriteInfo("GetAllPIMSettings: Accessing database via '{0}'",
                                        ConnectionStringForLog());
            using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["RemoteControlGatewayDb"].ConnectionString))
            {
                SqlCommand command = new SqlCommand("PrxGetPIMSetting");
                command.Connection = connection;
                command.CommandType = CommandType.StoredProcedure;
                command.Connection.Open();
                string settingName = "SettingName";
                string settingValue = "SettingValue";
                ReadSetting(command, settingName, settingValue, ref collection);
                command.Connection.Close();
            }

            return collection;
        }

        /// <summary>
        /// Reads ConfigKey/ConfigValue pairs, this time from PrxGetNetworkConfig.
        /// </summary>
        internal static ProxyNameValuePairCollection GetNetworkConfig()
        {
            ProxyNameValuePairCollection collection = new ProxyNameValuePairCollection();

            LogManager.PrxLog.WriteInfo("GetNetworkConfig: Accessing database via '{0}'",
                                        ConnectionStringForLog());
            using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["RemoteControlGatewayDb"].ConnectionString))
            {
                SqlCommand command = new SqlCommand("PrxGetNetworkConfig");
                command.Connection = connection;
                command.CommandType = CommandType.StoredProcedure;
                command.Connection.Open();
                string settingName = "ConfigKey";
                string settingValue = "ConfigValue";
                ReadSetting(command, settingName, settingValue, ref collection);
                command.Connection.Close();
            }

            return collection;
        }

        /// <summary>
        /// Writes one setting through PrxUpdatePIMSetting; the parameter types are inferred from
        /// the string values. Unlike the readers it logs nothing, and errors reach the caller.
        /// </summary>
        internal static void UpdateOnePIMSetting(string settingName, string settingValue)
        {
            using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["RemoteControlGatewayDb"].ConnectionString))
            {
                SqlCommand command = new SqlCommand("PrxUpdatePIMSetting")
                {
                    Connection = connection,
                    CommandType = CommandType.StoredProcedure,
                    Parameters =
                    {
                        new SqlParameter("SettingName", settingName),
                        new SqlParameter("SettingValue", settingValue)
                    }
                };
                command.Connection.Open();
                command.ExecuteNonQuery();
                command.Connection.Close();
            }
        }

        /// <summary>
        /// Writes each pair in the collection with one reused command: the two parameters are
        /// declared once, and only their values change per item. Each execution stands alone with
        /// no transaction, so an exception partway through leaves earlier pairs written and the
        /// rest unsent. An empty collection opens and closes the connection without writing
        /// anything.
        /// </summary>
        internal static void UpdatePIMSettings(ProxyNameValuePairCollection collection)
        {
            using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["RemoteControlGatewayDb"].ConnectionString))
            {
                SqlCommand command = new SqlCommand("PrxUpdatePIMSetting");
                command.Connection = connection;
                command.CommandType = CommandType.StoredProcedure;

                command.Parameters.Add(new SqlParameter("SettingName", SqlDbType.NVarChar));
                command.Parameters.Add(new SqlParameter("SettingValue", SqlDbType.NVarChar));

                command.Connection.Open();

                foreach (var item in collection)
                {
                    command.Parameters[0].Value = item.Name;
                    command.Parameters[1].Value = item.Value;
                    command.ExecuteNonQuery();
                }
                command.Connection.Close();
            }
        }

        /// <summary>
        /// Sends the caller's identity attributes to PrxGetUserCategory and reads UserCategory and
        /// TokenId from the first returned row. With no rows, the results stay usercatUnknown and
        /// -1.
        /// </summary>
        internal static ProxyUserCategory GetUserCategory(string accountId,
                                                          string accountName,
                                                          string emailAddress,
                                                          string friendlyName,
                                                          string groupsList,
                                                          string authority,
                                                          out int tokenId)
        {
            ProxyUserCategory proxyUserCategory = ProxyUserCategory.usercatUnknown;
            tokenId = -1;

            LogManager.PrxLog.WriteInfo("GetUserCategory: Accessing database via '{0}'",
                                        ConnectionStringForLog());
            using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["RemoteControlGatewayDb"].ConnectionString))
            {
                //  return UserCategory and TokenId
                ProxyRowCollection rowCollection = new ProxyRowCollection();

                SqlCommand command = new SqlCommand("PrxGetUserCategory");
                command.Connection = connection;
                command.CommandType = CommandType.StoredProcedure;

                command.Parameters.Add(new SqlParameter("AccountName", SqlDbType.NVarChar, 255));
                command.Parameters.Add(new SqlParameter("AccountId", SqlDbType.NVarChar, 128));
                // Size -1 declares an nvarchar(max) parameter, so the group list is not
                // length-bounded like the other parameters.
                command.Parameters.Add(new SqlParameter("SecurityGroupIdList", SqlDbType.NVarChar, -1));
                command.Parameters.Add(new SqlParameter("EmailAddress", SqlDbType.NVarChar, 512));
                command.Parameters.Add(new SqlParameter("DisplayName", SqlDbType.NVarChar, 512));
                command.Parameters.Add(new SqlParameter("AccountAuthority", SqlDbType.NVarChar, 512));

                // These indexes follow the Add order above, not the argument order: accountName
                // goes to slot 0 and accountId to slot 1. Adding or reordering parameters means
                // updating these indexes too.
                command.Parameters[0].Value = accountName;
                command.Parameters[1].Value = accountId;
                command.Parameters[2].Value = groupsList;
                command.Parameters[3].Value = emailAddress;
                command.Parameters[4].Value = friendlyName;
                command.Parameters[5].Value = authority;

                command.Connection.Open();
                string[] settingValueColumn = new string[] { "UserCategory", "TokenId" };
                ReadMultiSetting(command, settingValueColumn, ref rowCollection);
                command.Connection.Close();

                // Only the first row counts; any further rows are ignored.
                if (rowCollection.Count > 0)
                {
                    ProxyRow row = rowCollection.First();
                    ProxyNameValuePair pvpItem = row.Properties.Where(p => p.Name.Equals("UserCategory")).FirstOrDefault();
                    if (pvpItem != null)
                    {
                        // Enum.TryParse accepts either a member name or its numeric value as text,
                        // so the procedure may return either form.
                        Enum.TryParse<ProxyUserCategory>(pvpItem.Value, out proxyUserCategory);
                    }
                    pvpItem = row.Properties.Where(p => p.Name.Equals("TokenId")).FirstOrDefault();
                    if (pvpItem != null)
                    {
                        int.TryParse(pvpItem.Value, out tokenId);
                    }
                }
            }
            return proxyUserCategory;
        }

        /// <summary>
        /// Looks up the settings access level only for administrators; every other category returns
        /// 0 without touching the database. For an administrator it sends the token and the
        /// category's integer value to PrxGetGatewayPermission and parses SettingMaxAccess from the
        /// first row, so a returned "3" gives 3. No rows, or a value that is not an integer, gives
        /// 0, because int.TryParse also writes 0 on failure.
        /// </summary>
        internal static int GetSettingsMaxAccess(ProxyUserCategory proxyUserCategory,
                                                 int tokenId)
        {
            int settingsMaxAccess = 0;

            if (proxyUserCategory == ProxyUserCategory.usercatAdministrator)
            {
                LogManager.PrxLog.WriteInfo("GetGatewaySettingMaxAccess: Accessing database via '{0}'",
                                            ConnectionStringForLog());
                using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["RemoteControlGatewayDb"].ConnectionString))
                {
                    //  returns SettingMaxAccess
                    ProxyRowCollection rowCollection = new ProxyRowCollection();

                    SqlCommand command = new SqlCommand("PrxGetGatewayPermission");
                    command.Connection = connection;
                    command.CommandType = CommandType.StoredProcedure;

                    command.Parameters.Add(new SqlParameter("TokenId", SqlDbType.Int));
                    command.Parameters.Add(new SqlParameter("UserCategory", SqlDbType.Int));
                    //input parameters
                    command.Parameters[0].Value = tokenId;//i.e. the user ID
                    command.Parameters[1].Value = (int)proxyUserCategory;

                    command.Connection.Open();
                    string[] settingValueColumn = new string[] { "SettingMaxAccess" };
                    ReadMultiSetting(command, settingValueColumn, ref rowCollection);
                    command.Connection.Close();

                    if (rowCollection.Count > 0)
                    {
                        ProxyRow row = rowCollection.First();
                        ProxyNameValuePair pvpItem = row.Properties.Where(p => p.Name.Equals("SettingMaxAccess")).FirstOrDefault();
                        if (pvpItem != null)
                        {
                            int.TryParse(pvpItem.Value, out settingsMaxAccess);
                        }
                    }
                }
            }
            return settingsMaxAccess;
        }

        /// <summary>
        /// Returns the value of the first component entry whose name is "2". If there is none,
        /// First throws. That exception, like any database error, is logged, and the result is then
        /// an empty string.
        /// </summary>
        public static string GetPIMAPIKey()
        {
            string APIKey = String.Empty;
            try
            {
                APIKey = GetComponentAPIKeys().Where(t => t.Name == "2")
                                              .First().Value;
            }
            catch (Exception except)
            {
                LogManager.PrxLog.WriteWarning("GetPIMAPIKey - Error getting API key");
                LogManager.PrxLog.WriteException(except);
            }
            return APIKey;
        }

        /// <summary>
        /// Treats a successful PrxGetComponent call as proof that the database is reachable, even
        /// when it returns no rows. Any exception is logged and gives false. DatabaseChangeMonitor
        /// calls this before recycling after a failed startup.
        /// </summary>
        public static bool IsSQLDatabaseAccessible()
        {
            try
            {
                var settingsList = GetComponentAPIKeys();
                LogManager.PrxLog.WriteInfo("IsSQLDatabaseAccessible - yes it is, found {0} ComponentAPIKeys", settingsList.Count());
            }
            catch (Exception except)
            {
                LogManager.PrxLog.WriteWarning("IsSQLDatabaseAccessible - hit error touching SQL Server database");
                LogManager.PrxLog.WriteException(except);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Records a process ID for a component in two stages: it reads the workstation identifier
        /// from the ProxyGW COM object, then calls PrxUpdateComponentProcessID. Each stage catches
        /// and logs its own exceptions. The update still runs with Guid.Empty when the identifier
        /// could not be read.
        /// </summary>
        public static void UpdateComponentProcessID(int componentType, int processID)
        {
            LogManager.PrxLog.WriteInfo("UpdateComponentProcessID: Accessing database via '{0}'",
                                        ConnectionStringForLog());

            Guid workstationId = Guid.Empty;
            ProxySDKv10.ProxyGW proxyGW = null;
            try
            {
                Type proxyGwType = Type.GetTypeFromCLSID(new Guid("F632313B-2910-11E2-A0AC-005056C00008"));
                proxyGW = new ProxySDKv10.ProxyGW();
                // The first two characters are dropped before parsing. A string shorter than two
                // characters throws into the catch below. A remainder that is not a GUID leaves
                // workstationId as Guid.Empty, since Guid.TryParse writes Guid.Empty on failure.
                Guid.TryParse(proxyGW.workstationID.Substring(2), out workstationId);
                LogManager.PrxLog.WriteInfo("UpdateComponentProcessID found workstationId: " + workstationId.ToString());
            }
            catch (Exception noWsIdExcept)
            {
                LogManager.PrxLog.WriteInfo("UpdateComponentProcessID - Exception occured getting workstationId");
                LogManager.PrxLog.WriteException(noWsIdExcept);
            }
            finally
            {
                // ReleaseComObject frees the COM reference now rather than at garbage collection.
                // The IsComObject check keeps it from throwing on an object that is not a COM
                // wrapper.
                if (proxyGW != null && Marshal.IsComObject(proxyGW))
                {
                    Marshal.ReleaseComObject(proxyGW);
                }
            }

            try
            {
                using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["RemoteControlGatewayDb"].ConnectionString))
                {
                    SqlCommand command = new SqlCommand("PrxUpdateComponentProcessID")
                    {
                        Connection = connection,
                        CommandType = CommandType.StoredProcedure,
                        Parameters =
                        {
                            new SqlParameter("ComponentId", SqlDbType.UniqueIdentifier),
                            new SqlParameter("ComponentType", SqlDbType.TinyInt),
                            new SqlParameter("ProcessID", SqlDbType.Int)
                        }
                    };

                    command.Parameters[0].Value = workstationId;
                    // ComponentType is declared TinyInt, so a value outside 0 to 255 fails when
                    // the command executes and lands in the catch below.
                    command.Parameters[1].Value = componentType;
                    command.Parameters[2].Value = processID;

                    command.Connection.Open();
                    command.ExecuteNonQuery();
                    command.Connection.Close();
                }

            }
            catch (Exception except)
            {
                LogManager.PrxLog.WriteError("Error in UpdateComponentProcessID({0}, {1}):", componentType, processID);
                LogManager.PrxLog.WriteException(except);
            }
        }

        #region application-related

        /// <summary>
        /// Appends every non-empty PIMRedirectURI and PIMPostLogoutRedirectURI value from the
        /// PrxPIMApplication table to the caller's lists, keeping any entries already in them. The
        /// table is read with plain SQL text rather than a stored procedure.
        /// </summary>
        internal static void GetRegisteredApplicationURIs(ref System.Collections.Generic.List<string> redirectURIs,
                                                          ref System.Collections.Generic.List<string> postLogoutRedirectURIs)
        {
            LogManager.PrxLog.WriteInfo("GetRegisteredApplicationURIs: Accessing database via '{0}'",
                                        ConnectionStringForLog());

            using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["RemoteControlGatewayDb"].ConnectionString))
            {
                ProxyRowCollection collection = new ProxyRowCollection();
                try
                {
                    SqlCommand command = new SqlCommand("SELECT * FROM PrxPIMApplication");
                    command.Connection = connection;
                    command.CommandType = CommandType.Text;
                    command.Connection.Open();
                    string[] values = new string[] { "PIMRedirectURI", "PIMPostLogoutRedirectURI" };
                    ReadMultiSetting(command, values, ref collection);
                    command.Connection.Close();

                    // All rows are read before any value is added, so a read failure adds nothing
                    // to either list.
                    foreach (var row in collection)
                    {
                        ProxyNameValuePair nvpRedirectURI = row.Properties.Where(p => p.Name.Equals("PIMRedirectURI")).FirstOrDefault();
                        if (nvpRedirectURI != null)
                        {
                            // Convert.ToString already turned NULL columns into empty strings, so
                            // this length check drops both NULL and empty values.
                            if ((nvpRedirectURI.Value != null) && (nvpRedirectURI.Value.ToString().Length > 0))
                            {
                                redirectURIs.Add(nvpRedirectURI.Value.ToString());
                            }
                        }
                        ProxyNameValuePair nvpPostLogoutRedirectURI = row.Properties.Where(p => p.Name.Equals("PIMPostLogoutRedirectURI")).FirstOrDefault();
                        if (nvpPostLogoutRedirectURI != null)
                        {
                            if ((nvpPostLogoutRedirectURI.Value != null) && (nvpPostLogoutRedirectURI.Value.ToString().Length > 0))
                            {
                                postLogoutRedirectURIs.Add(nvpPostLogoutRedirectURI.Value.ToString());
                            }
                        }
                    }
                }
                catch (Exception except)
                {
                    // An error naming the missing PrxPIMApplication table is ignored quietly and
                    // leaves the lists untouched; every other error is logged. No exception
                    // escapes this method. The match is on message text, so it depends on the
                    // server reporting that exact wording.
                    if (!except.Message.Contains("Invalid object name 'PrxPIMApplication'"))
                    {
                        LogManager.PrxLog.WriteError("GetRegisteredApplicationURIs caught exception:");
                        LogManager.PrxLog.WriteException(except);
                    }
                }
            }
        }

        #endregion application - related

    }
}
