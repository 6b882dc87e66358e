/*
 * Reads the audited service events in PrxEventAudit one page at a time for the audit grid.
 * GetEventData normalises the service list and builds a WHERE text in which every null filter
 * turns its clause true. It lets a caller's ORDER BY through only when s_OrderBy accepts it, and
 * asks DataManagerDb.Page for the rows and total, mapping each row to a ProxyEventData. The regex
 * and the DataManagerDb instance are shared with Order and the connection, recording and licence
 * reports.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Proxy.Common.Enums;
using Proxy.Entity.Web;

namespace Proxy.Data
{
    /// <summary>The audit reports: the service events the gateway audited (PrxEventAudit).</summary>
    public partial class PrxReportDataManager : IDisposable
    {
        /// <summary>
        /// Released in Dispose; GetEventData and the report methods all run through this one
        /// instance.
        /// </summary>
        private readonly DataManagerDb m_Db = new DataManagerDb();
        /// <summary>
        /// Anchored at both ends, so a sort expression passes only if every character is a word
        /// character (letter, digit or underscore), dot, comma or space. Parentheses, quotes,
        /// semicolons and dashes fail it.
        /// </summary>
        private static readonly Regex s_OrderBy = new Regex(@"^[\w\., ]*$");

        /// <summary>
        /// Events of rows [lowerBound, upperBound), newest first unless sortExpression says otherwise, matching every filter given
        /// (null: any). begin/end are the user's local times (UTC + localTimeOffset); status true keeps successful events;
        /// serviceFlags lists HostService numbers ("1,2,3"); names and addresses match where they contain the text (LIKE-escaped).
        /// </summary>
        public ProxyEventDataCollection GetEventData(int lowerBound, int upperBound, string sortExpression, string clientUser, string clientUserAuthority, string ipAddress,
            DateTime? begin, DateTime? end, bool? status, string stationName, string serviceFlags, string protocol, string port, string subscription,
            out int totalCount, TimeSpan localTimeOffset, string dateTimeFormat)
        {
            // Splits on commas, drops blanks and reparses each item as an int, so FIND_IN_SET sees
            // plain numbers: " 1, 02,,3" becomes "1,2,3". A non-numeric item makes int.Parse throw
            // before any query runs. A value made only of commas yields "", which no EventType
            // matches.
            string services = string.IsNullOrEmpty(serviceFlags) ? null :
                string.Join(",", serviceFlags.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).Select(int.Parse));
            var result = new ProxyEventDataCollection();
            // Page's total lands here first, because the ForEach lambda can capture a local but
            // not the out parameter.
            int total = 0;
            // The user filter matches either the client user or the master user. Duration is in
            // whole seconds because FILETIME and TimeSpan ticks are both 100 ns: an EndTime
            // 900,000,000 ticks after StartTime gives 90. An EndTime of -1 gives 0.
            result.AddRange(m_Db.Page("e.*", "FROM PrxEventAudit e WHERE (@user IS NULL OR e.ClientUser LIKE CONCAT('%', @user, '%') OR e.MasterUser LIKE CONCAT('%', @user, '%')) " +
                "AND (@authority IS NULL OR e.ClientUserAuthority LIKE CONCAT('%', @authority, '%')) AND (@ip IS NULL OR e.ClientAddress LIKE CONCAT('%', @ip, '%')) " +
                "AND (@begin IS NULL OR e.StartTime >= @begin) AND (@end IS NULL OR e.StartTime <= @end) AND (@status IS NULL OR e.ConnectionStatus = @status) " +
                "AND (@station IS NULL OR e.StationName LIKE CONCAT('%', @station, '%') OR e.MachineName LIKE CONCAT('%', @station, '%')) AND (@services IS NULL OR FIND_IN_SET(e.EventType, @services) > 0) " +
                "AND (@protocol IS NULL OR e.Protocol LIKE CONCAT('%', @protocol, '%')) AND (@port IS NULL OR e.Port LIKE CONCAT('%', @port, '%')) " +
                "AND (@subscription IS NULL OR e.Subscription LIKE CONCAT('%', @subscription, '%'))",
                !string.IsNullOrEmpty(sortExpression) && s_OrderBy.IsMatch(sortExpression) ? sortExpression : "e.StartTime DESC",
                lowerBound, upperBound - lowerBound, r => new ProxyEventData(localTimeOffset, dateTimeFormat)
                {
                    EventId = DataManagerDb.Id(r, "EventId"), ClientWksId = DataManagerDb.Text(r, "ClientWksId"), ClientAppId = DataManagerDb.Text(r, "ClientAppId"),
                    ClientAddress = DataManagerDb.Text(r, "ClientAddress") ?? string.Empty, ClientUser = DataManagerDb.Text(r, "ClientUser") ?? string.Empty,
                    ClientUserAuthority = DataManagerDb.Text(r, "ClientUserAuthority"), Subscription = DataManagerDb.Text(r, "Subscription"),
                    MasterUser = DataManagerDb.Text(r, "MasterUser") ?? string.Empty, ProcessId = DataManagerDb.Id(r, "ProcessId"),
                    StartTime = DataManagerDb.Long(r, "StartTime"), ConnectTime = DataManagerDb.Long(r, "ConnectTime"), EndTime = DataManagerDb.Long(r, "EndTime"),
                    Duration = DataManagerDb.Long(r, "EndTime") == -1 ? 0 : (DataManagerDb.Long(r, "EndTime") - DataManagerDb.Long(r, "StartTime")) / TimeSpan.TicksPerSecond,
                    ConnectionStatus = DataManagerDb.Bool(r, "ConnectionStatus"), EventType = (HostService)DataManagerDb.Long(r, "EventType"),
                    HostId = DataManagerDb.Id(r, "HostId"), StationName = DataManagerDb.Text(r, "StationName") ?? string.Empty,
                    MachineName = DataManagerDb.Text(r, "MachineName") ?? string.Empty, Protocol = DataManagerDb.Text(r, "Protocol"), Port = DataManagerDb.Text(r, "Port"),
                    HostIpAddress = DataManagerDb.Text(r, "HostIpAddress"), ProxyUserCategory = (ProxyUserCategory)DataManagerDb.Long(r, "UserCategory")
                }, out total,
                "@user", clientUser, "@authority", clientUserAuthority, "@ip", ipAddress, "@begin", begin?.Subtract(localTimeOffset).ToFileTimeUtc(),
                "@end", end?.Subtract(localTimeOffset).ToFileTimeUtc(), "@status", status, "@station", stationName, "@services", services,
                "@protocol", protocol, "@port", port, "@subscription", subscription));
            result.ForEach(e => e.TotalCount = total);
            // Assigned last; the out parameter must be set before the method returns.
            totalCount = total;
            return result;
        }

        public void Dispose()
        {
            m_Db.Dispose();
        }
    }
}
