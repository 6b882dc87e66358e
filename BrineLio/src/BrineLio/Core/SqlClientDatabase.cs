/*
 * Records the running process ID of a component in a MySQL database, keyed by the workstation ID.
 * It first reads the workstation ID from a COM gateway object and parses it into a Guid. It
 * releases that object whether or not the read worked. It then calls a stored procedure with that
 * ID, the component type and the process ID. Failures in either step are logged, not thrown, so
 * the caller never learns whether the update happened.
 */
using System;
using System.Data;
using System.Runtime.InteropServices;
using ProxySDKv10;
using Proxy.Entity;
using MySqlConnector;
using SqlConnection = MySqlConnector.MySqlConnection;
using SqlCommand = MySqlConnector.MySqlCommand;
using SqlParameter = MySqlConnector.MySqlParameter;

namespace BrineLio.Core
{
    public class SqlClientDatabase
    {
        /// <summary>
        /// Update the database indicating <paramref name="processID"/> is the current
        /// process ID (PID) for <paramref name="componentType"/>.
        /// </summary>
        /// <param name="componentType">PROXIS Service Type Enum value for the PROXIS component type to be updated.</param>
        /// <param name="processID">Current PROXIS service process ID (PID)</param>
        public static void UpdateComponentProcessID(int componentType, int processID)
        {
            string connection = PROXYDatabaseConfiguration.GetDatabaseConnectionString();
            LogManager.PrxLog.WriteInfo("UpdateComponentProcessID: Accessing database");

            string strWorkstationId;
            Guid gWorkstationId = Guid.Empty;
            ProxyGW objProxyGW = null;

            // A failure here is not fatal. The update still runs, using Guid.Empty as the
            // component ID.
            try
            {
                // Create a gateway object to get the workstation id.
                objProxyGW = new ProxyGW();
                strWorkstationId = objProxyGW.workstationID;
                // The first two characters of the ID are skipped before parsing. If parsing fails,
                // gWorkstationId stays Guid.Empty. A string shorter than two characters throws,
                // and the catch below handles it.
                Guid.TryParse(strWorkstationId.Substring(2), out gWorkstationId);
                LogManager.PrxLog.WriteInfo("UpdateComponentProcessID found workstationId: " + gWorkstationId.ToString());
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteInfo("UpdateComponentProcessID - Exception occured getting workstationId");
                LogManager.PrxLog.WriteException(ex);
                // Unable to get workstationID. Continue.
            }
            finally
            {
                // The release sits in finally so the COM reference is freed even when reading the
                // ID throws.
                if (objProxyGW != null && Marshal.IsComObject(objProxyGW))
                {
                    Marshal.ReleaseComObject(objProxyGW);
                }
            }

            try
            {
                using (var conn = new SqlConnection(connection))
                {
                    var cmd = new SqlCommand("PrxUpdateComponentProcessID")
                    {
                        Connection = conn,
                        CommandType = CommandType.StoredProcedure,
                    };
                    // Parameters are filled by index below, so the order of these Add calls must
                    // match indexes 0, 1 and 2.
                    cmd.Parameters.Add(new SqlParameter("ComponentId", MySqlDbType.Guid));
                    // The parameter is declared as an unsigned byte, so componentType is expected
                    // to fall within 0–255.
                    cmd.Parameters.Add(new SqlParameter("ComponentType", MySqlDbType.UByte));
                    cmd.Parameters.Add(new SqlParameter("ProcessID", MySqlDbType.Int32));
                    cmd.Parameters[0].Value = gWorkstationId;
                    cmd.Parameters[1].Value = componentType;
                    cmd.Parameters[2].Value = processID;
                    cmd.Connection.Open();
                    cmd.ExecuteNonQuery();
                    cmd.Connection.Close();

                    LogManager.PrxLog.WriteInfo("UpdateComponentProcessID({0}, {1}) updated database", componentType, processID);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so a failed update leaves the stored
                // process ID unchanged without notice.
                LogManager.PrxLog.WriteError("Error in UpdateComponentProcessID({0}, {1}):", componentType, processID);
                LogManager.PrxLog.WriteException(ex);
            }
        }
    }
}
