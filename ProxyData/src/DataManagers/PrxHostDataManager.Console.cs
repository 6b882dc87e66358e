/*
 * Builds the web console's host grid from PrxHost joined to PrxWorkstation. GetUserHosts composes
 * one WHERE text and one parameter array and first runs a COUNT over them to get the total. It
 * then runs the paged SELECT, with an ORDER BY built only from the SortColumns whitelist. ReadHost
 * turns each row into a ProxyHost stamped with that total. The account and group filters are
 * subqueries against PrxUserHost/PrxAccount and PrxGroupMember, so both queries see exactly the
 * same rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Proxy.Common.Enums;
using Proxy.Entity.Web;

namespace Proxy.Data
{
    /// <summary>
    /// The web console's host lists. A user sees every host when allHosts is set, else the hosts
    /// listed for its account (PrxUserHost rows under the account name of its token). Null filters
    /// are not applied; text filters match a part of the column. The sort is a list of "Member [ASC|DESC]" (the dashboard's
    /// sorts: the host's latest master connection, its reverse connection, its recording in progress); an unknown member sorts by station name.
    /// </summary>
    public partial class PrxHostDataManager
    {
        /// <summary>
        /// Shared tail of the reverse-connection subqueries: only control connections of this host
        /// count. The trailing parenthesis closes the "(SELECT" or "EXISTS (SELECT" opened in the
        /// SortColumns entries.
        /// </summary>
        private const string ReverseConnection = "FROM PrxActiveHostConnection c WHERE c.WorkstationId = h.HostId AND c.IsControlConnection = 1)";
        /// <summary>
        /// Same tail for recordings in progress; its closing parenthesis pairs with the opening one
        /// in the SortColumns entries.
        /// </summary>
        private const string Recording = "FROM PrxActiveRecording r WHERE r.WorkstationId = h.HostId)";
        /// <summary>
        /// Maps sort member names to SQL expressions; only these texts ever reach ORDER BY. Keys
        /// match case-sensitively, so "stationName" is unknown and falls back to w.StationName.
        /// StartTime orders by the newest master for the host's key: a host with masters started at
        /// 09:00 and 10:30 sorts as 10:30.
        /// </summary>
        private static readonly Dictionary<string, string> SortColumns = new Dictionary<string, string>
        {
            ["StationName"] = "w.StationName", ["MachineName"] = "w.MachineName", ["IpAddress"] = "w.IpAddress", ["HostKey"] = "w.HostKey",
            ["HostVersion"] = "w.HostVersion", ["LoggedInUser"] = "w.LoggedInUser", ["LastConnect"] = "h.LastConnect", ["LastUpdate"] = "h.LastUpdate",
            ["StartTime"] = "(SELECT MAX(m.StartTime) FROM PrxActiveMaster m WHERE m.HostKey = w.HostKey)",
            ["ReverseConnect"] = "EXISTS (SELECT 1 " + ReverseConnection, ["ReverseConnectTime"] = "(SELECT MAX(c.StartTime) " + ReverseConnection,
            ["ActiveRecording"] = "EXISTS (SELECT 1 " + Recording, ["RecordingStartTime"] = "(SELECT MAX(r.StartTime) " + Recording
        };

        /// <summary>
        /// tokenId matters only when allHosts is false; totalCount is the number of matching hosts
        /// before paging.
        /// </summary>
        public List<ProxyHost> GetUserHosts(int tokenId, bool allHosts, Guid? groupId, Guid? hostId, string hostKey, string hostPin,
            string stationName, string machineName, string ipAddress, string loggedInUser, string hostVersion,
            string sortMember, bool descending, int pageNumber, int rowsPerPage, TimeSpan localTimeOffset, string dateTimeFormat, out int totalCount)
        {
            // Starts at FROM so the same text serves both the COUNT and the page query. A null
            // argument turns its clause true. An empty string is not null: "" in a LIKE filter
            // matches every non-null value, and "" for @key or @pin matches only empty columns.
            const string where = " FROM PrxHost h JOIN PrxWorkstation w ON w.HostId = h.HostId WHERE " +
                "(@all = 1 OR h.HostId IN (SELECT uh.HostId FROM PrxUserHost uh JOIN PrxAccount a ON a.AccountFullName = uh.UserName AND a.UserCategory = uh.UserCategory WHERE a.TokenId = @token)) " +
                "AND (@group IS NULL OR h.HostId IN (SELECT m.HostId FROM PrxGroupMember m WHERE m.GroupId = @group AND m.IsActive = 1)) " +
                "AND (@id IS NULL OR h.HostId = @id) AND (@key IS NULL OR w.HostKey = @key) AND (@pin IS NULL OR w.HostPIN = @pin) " +
                "AND (@station IS NULL OR w.StationName LIKE CONCAT('%', @station, '%')) AND (@machine IS NULL OR w.MachineName LIKE CONCAT('%', @machine, '%')) " +
                "AND (@ip IS NULL OR w.IpAddress LIKE CONCAT('%', @ip, '%')) AND (@user IS NULL OR w.LoggedInUser LIKE CONCAT('%', @user, '%')) " +
                "AND (@version IS NULL OR w.HostVersion LIKE CONCAT('%', @version, '%'))";
            // Names and values alternate. A rowsPerPage of zero or less takes every row from the
            // start. Otherwise pageNumber is 1-based and anything below 1 acts as 1; for example,
            // page 3 at 25 rows gives skip 50, take 25.
            object[] values = { "@all", allHosts, "@token", tokenId, "@group", groupId, "@id", hostId, "@key", hostKey, "@pin", hostPin,
                "@station", stationName, "@machine", machineName, "@ip", ipAddress, "@user", loggedInUser, "@version", hostVersion,
                "@take", rowsPerPage > 0 ? rowsPerPage : int.MaxValue, "@skip", rowsPerPage > 0 ? Math.Max(pageNumber - 1, 0) * rowsPerPage : 0 };

            // The COUNT ignores @take and @skip. The result is also kept in a local because an out
            // parameter can't be captured by the ReadHost lambda below.
            int total = totalCount = m_Db.Query("SELECT COUNT(*)" + where, r => Convert.ToInt32(r.GetValue(0)), values)[0];
            // Each comma-separated item is "Member [direction]". An explicit ASC or DESC wins, and
            // a missing one follows descending. For example, "LastConnect DESC, HostKey" with
            // descending false gives "h.LastConnect DESC, w.HostKey ASC". A null or empty
            // sortMember yields a single w.StationName item.
            string order = string.Join(", ", (sortMember ?? "").Split(',').Select(s => s.Trim().Split(' ')).Select(s =>
                (SortColumns.TryGetValue(s[0], out string column) ? column : "w.StationName") +
                (s.Length > 1 ? (s[1].Equals("DESC", StringComparison.OrdinalIgnoreCase) ? " DESC" : " ASC") : descending ? " DESC" : " ASC")));
            // LIMIT and OFFSET apply after ORDER BY, so the page is cut from the sorted set.
            // ReadHost's column names must match this select list.
            return m_Db.Query("SELECT h.HostId, h.HostType, h.LastConnect, h.LastStatus, h.LastUpdate, h.HostHash, w.HostKey, w.StationName, w.MachineName, w.DNSName, " +
                "w.IpAddress, w.LastKnownIpAddress, w.Protocol, w.SerialNumber, w.HostCRC, w.HostVersion, w.OperatingSystem, w.MacAddress, w.HostCaps, w.GpxFlags, " +
                "w.IsKnownGateway, w.IsManaged, w.IsRunning, w.IsSharedSecret, w.Transience, w.LoggedInUser" + where + " ORDER BY " + order + " LIMIT @take OFFSET @skip",
                r => ReadHost(r, localTimeOffset, dateTimeFormat, total), values);
        }

        /// <summary>
        /// Copies totalCount onto every host so the caller can build its pager from any item.
        /// </summary>
        private static ProxyHost ReadHost(IDataRecord r, TimeSpan offset, string format, int totalCount)
        {
            // DBNull becomes null and any other value becomes its ToString text; this is also how
            // HostId reaches Guid.Parse.
            string Text(string name) => r[name] is DBNull ? null : r[name].ToString();
            // Adds the offset to the stored time and formats it, using the general "g" pattern
            // when no format is given.
            string Time(string name) => (Convert.ToDateTime(r[name]) + offset).ToString(string.IsNullOrEmpty(format) ? "g" : format);
            // GpxFlags reverses the unchecked int cast that WriteHostToDb stores, so the high bit
            // survives: a stored -2147483648 reads back as 0x80000000.
            return new ProxyHost
            {
                HostId = Guid.Parse(Text("HostId")),
                HostType = (HostType)Convert.ToInt32(r["HostType"]),
                LastConnect = Time("LastConnect"),
                LastStatus = (LastHostStatus)Convert.ToInt32(r["LastStatus"]),
                LastUpdate = Time("LastUpdate"),
                HostHash = Convert.ToInt64(r["HostHash"]),
                HostKey = Text("HostKey"),
                StationName = Text("StationName"),
                DisplayName = Text("StationName"),
                MachineName = Text("MachineName"),
                DNSName = Text("DNSName"),
                IpAddress = Text("IpAddress"),
                LastKnownIpAddress = Text("LastKnownIpAddress"),
                Protocol = Text("Protocol"),
                SerialNumber = Text("SerialNumber"),
                HostCRC = Convert.ToInt32(r["HostCRC"]),
                HostVersion = Text("HostVersion"),
                OS = Text("OperatingSystem"),
                MacAddress = Text("MacAddress"),
                HostCaps = Convert.ToInt32(r["HostCaps"]),
                GpxFlags = unchecked((uint)Convert.ToInt32(r["GpxFlags"])),
                IsKnownGateway = Convert.ToBoolean(r["IsKnownGateway"]),
                IsManaged = Convert.ToBoolean(r["IsManaged"]),
                IsRunning = Convert.ToBoolean(r["IsRunning"]),
                IsSharedSecret = Convert.ToBoolean(r["IsSharedSecret"]),
                Transience = Convert.ToInt32(r["Transience"]),
                LoggedInUser = Text("LoggedInUser"),
                TotalCount = totalCount
            };
        }
    }
}
