/*
 * Serves three paged audit grids from PrxConnectionAudit, PrxRecordingAudit and PrxLicenseEvent.
 * Each method builds a filtered FROM/WHERE text and hands it to DataManagerDb.Page, together with
 * a vetted ORDER BY, a row offset and a count. It maps each row with a reader lambda, then copies
 * the total that Page reports onto every item. Order and FileTime are the shared helpers: Order
 * admits a sort expression only when s_OrderBy accepts it, and FileTime turns a local filter time
 * into the FILETIME stored in audit rows.
 */
using System;
using System.Linq;
using Proxy.Common.Enums;
using Proxy.Entity.Web;

namespace Proxy.Data
{
    /// <summary>
    /// The connection, recording and licence reports. Times are FILETIME (UTC); begin/end are the user's local times
    /// (UTC + localTimeOffset); names and addresses match where they contain the text (LIKE-escaped); null filters are not applied.
    /// </summary>
    public partial class PrxReportDataManager
    {
        /// <summary>
        /// A sort expression passes only when it is non-empty and made solely of word characters,
        /// dots, commas and spaces. For example, "UserName ASC, BeginTime" passes, while
        /// "UserName-1" or an empty string gives the fallback.
        /// </summary>
        private string Order(string sortExpression, string fallback) =>
            !string.IsNullOrEmpty(sortExpression) && s_OrderBy.IsMatch(sortExpression) ? sortExpression : fallback;

        /// <summary>
        /// Subtracting the offset turns a local time into UTC before conversion; for example, 10:00
        /// at offset +02:00 becomes 08:00 UTC, as 100-ns ticks since 1601. A null time stays null,
        /// so that filter is not applied.
        /// </summary>
        private static long? FileTime(DateTime? time, TimeSpan localTimeOffset) => time?.Subtract(localTimeOffset).ToFileTimeUtc();

        /// <summary>Connections of rows [lowerBound, upperBound); status 1 keeps successful ones, 0 failed; userName matches the application.</summary>
        public ProxyConnectionDataCollection GetConnectionData(int lowerBound, int upperBound, string sortExpression, string clientUser, string clientUserAuthority,
            string ipAddress, DateTime? begin, DateTime? end, byte? status, string userName, string subscription, out int totalCount, TimeSpan localTimeOffset, string dateTimeFormat)
        {
            var result = new ProxyConnectionDataCollection();
            // The select repeats Subscription as Tenant. The status clause compares a boolean with
            // @status, so status 1 keeps rows whose Status is 0, matching ConnectionStatus =
            // Status == 0 below. The offset is lowerBound and the count is the width: [40, 60)
            // reads 20 rows starting at row 40. A NULL EndTime maps to -1.
            result.AddRange(m_Db.Page("c.*, c.Subscription AS Tenant", "FROM PrxConnectionAudit c WHERE (@user IS NULL OR c.UserName LIKE CONCAT('%', @user, '%')) " +
                "AND (@authority IS NULL OR c.ClientUserAuthority LIKE CONCAT('%', @authority, '%')) AND (@ip IS NULL OR c.ClientAddress LIKE CONCAT('%', @ip, '%')) " +
                "AND (@begin IS NULL OR c.BeginTime >= @begin) AND (@end IS NULL OR c.BeginTime <= @end) AND (@status IS NULL OR (c.Status = 0) = @status) " +
                "AND (@app IS NULL OR c.ApplicationName LIKE CONCAT('%', @app, '%')) AND (@subscription IS NULL OR c.Subscription LIKE CONCAT('%', @subscription, '%'))",
                Order(sortExpression, "BeginTime DESC"), lowerBound, upperBound - lowerBound, r => new ProxyConnectionData(localTimeOffset, dateTimeFormat)
                {
                    ClientWksId = DataManagerDb.Text(r, "HostKey"), ClientAppId = DataManagerDb.Text(r, "ClientAppId"),
                    ClientAddress = DataManagerDb.Text(r, "ClientAddress") ?? string.Empty, ClientUser = DataManagerDb.Text(r, "UserName") ?? string.Empty,
                    ClientUserAuthority = DataManagerDb.Text(r, "ClientUserAuthority"), BeginTime = DataManagerDb.Long(r, "BeginTime"),
                    EndTime = DataManagerDb.Text(r, "EndTime") == null ? -1 : DataManagerDb.Long(r, "EndTime"), ConnectionStatus = DataManagerDb.Long(r, "Status") == 0,
                    ApplicationName = DataManagerDb.Text(r, "ApplicationName") ?? string.Empty, Subscription = DataManagerDb.Text(r, "Subscription")
                }, out totalCount, "@user", clientUser, "@authority", clientUserAuthority, "@ip", ipAddress, "@begin", FileTime(begin, localTimeOffset),
                "@end", FileTime(end, localTimeOffset), "@status", status, "@app", userName, "@subscription", subscription));
            // Copied to a local because C# does not let a lambda capture an out parameter.
            int total = totalCount;
            // Every row carries the full count so the grid can build its pager from any item.
            result.ForEach(c => c.TotalCount = total);
            return result;
        }

        /// <summary>Recording events of rows [lowerBound, upperBound), newest first; events without a station are the gateway's own (gatewayName).</summary>
        public ProxyRecordingEventCollection GetRecordingEventData(int lowerBound, int upperBound, string sortExpression, string clientUser, string clientUserAuthority,
            string ipAddress, string stationName, DateTime? begin, DateTime? end, string subscription, out int totalCount, TimeSpan localTimeOffset, string gatewayName, string dateTimeFormat)
        {
            var result = new ProxyRecordingEventCollection();
            // The station filter matches either the station name or the machine name. A NULL
            // StationName shows gatewayName instead, and EventId, read as a long, is narrowed to
            // int.
            result.AddRange(m_Db.Page("a.*, a.Subscription AS Tenant", "FROM PrxRecordingAudit a WHERE (@user IS NULL OR a.ClientUser LIKE CONCAT('%', @user, '%')) " +
                "AND (@authority IS NULL OR a.ClientUserAuthority LIKE CONCAT('%', @authority, '%')) AND (@ip IS NULL OR a.ClientAddress LIKE CONCAT('%', @ip, '%')) " +
                "AND (@station IS NULL OR a.StationName LIKE CONCAT('%', @station, '%') OR a.MachineName LIKE CONCAT('%', @station, '%')) AND (@begin IS NULL OR a.AuditTime >= @begin) " +
                "AND (@end IS NULL OR a.AuditTime <= @end) AND (@subscription IS NULL OR a.Subscription LIKE CONCAT('%', @subscription, '%'))",
                Order(sortExpression, "AuditTime DESC"), lowerBound, upperBound - lowerBound, r => new ProxyRecordingEvent(localTimeOffset, dateTimeFormat)
                {
                    RecordingId = DataManagerDb.Long(r, "Id"), RecordingFile = DataManagerDb.Text(r, "RecordingFile") ?? string.Empty,
                    StationName = DataManagerDb.Text(r, "StationName") ?? gatewayName, MachineName = DataManagerDb.Text(r, "MachineName") ?? string.Empty,
                    Protocol = DataManagerDb.Text(r, "Protocol"), HostIpAddress = DataManagerDb.Text(r, "HostIpAddress"),
                    ClientAddress = DataManagerDb.Text(r, "ClientAddress") ?? string.Empty, ClientUser = DataManagerDb.Text(r, "ClientUser") ?? string.Empty,
                    ClientUserAuthority = DataManagerDb.Text(r, "ClientUserAuthority"), Subscription = DataManagerDb.Text(r, "Subscription"),
                    EventId = (int)DataManagerDb.Long(r, "EventId"), AuditTime = DataManagerDb.Long(r, "AuditTime"), SessionId = DataManagerDb.Text(r, "SessionId")
                }, out totalCount, "@user", clientUser, "@authority", clientUserAuthority, "@ip", ipAddress, "@station", stationName,
                "@begin", FileTime(begin, localTimeOffset), "@end", FileTime(end, localTimeOffset), "@subscription", subscription));
            // Local copy for the ForEach lambda, for the same reason as in GetConnectionData.
            int total = totalCount;
            result.ForEach(e => e.TotalCount = total);
            return result;
        }

        /// <summary>Licence-limit events, page pageIndex (0-based) of pageSize rows; eventId 0 or less: every kind.</summary>
        public ProxyLicenseEventCollection GetLicenseEvent(int pageIndex, int pageSize, string sortExpression, string clientUser, string clientUserAuthority, string ipAddress,
            DateTime? begin, DateTime? end, int eventId, string subscription, out int totalCount, TimeSpan localTimeOffset, string dateTimeFormat)
        {
            var result = new ProxyLicenseEventCollection();
            // Unlike the other two reports, this one takes a 0-based page: pageIndex 2 at pageSize
            // 50 gives offset 100 and count 50. The event clause tests "<= 0" rather than null
            // because eventId is a plain int. UserCategory and MaxLicenseCount come back as longs
            // and are cast.
            result.AddRange(m_Db.Page("l.*, l.Subscription AS Tenant", "FROM PrxLicenseEvent l WHERE (@user IS NULL OR l.ClientUser LIKE CONCAT('%', @user, '%')) " +
                "AND (@authority IS NULL OR l.ClientUserAuthority LIKE CONCAT('%', @authority, '%')) AND (@ip IS NULL OR l.ClientAddress LIKE CONCAT('%', @ip, '%')) " +
                "AND (@begin IS NULL OR l.LicenseExceedTime >= @begin) AND (@end IS NULL OR l.LicenseExceedTime <= @end) " +
                "AND (@event <= 0 OR l.EventId = @event) AND (@subscription IS NULL OR l.Subscription LIKE CONCAT('%', @subscription, '%'))",
                Order(sortExpression, "LicenseExceedTime DESC"), pageIndex * pageSize, pageSize, r => new ProxyLicenseEvent(localTimeOffset, dateTimeFormat)
                {
                    LicenseEventId = DataManagerDb.Long(r, "LicenseEventId"), ClientWksId = DataManagerDb.Text(r, "ClientWksId"), ClientAppId = DataManagerDb.Text(r, "ClientAppId"),
                    ClientAddress = DataManagerDb.Text(r, "ClientAddress") ?? string.Empty, ClientUser = DataManagerDb.Text(r, "ClientUser") ?? string.Empty,
                    ClientUserAuthority = DataManagerDb.Text(r, "ClientUserAuthority"), Subscription = DataManagerDb.Text(r, "Subscription"),
                    LicenseExceedTime = DataManagerDb.Long(r, "LicenseExceedTime"), EventId = (int)DataManagerDb.Long(r, "EventId"),
                    UserCategory = (ProxyUserCategory)DataManagerDb.Long(r, "UserCategory"), MaxLicenseCount = (int)DataManagerDb.Long(r, "MaxLicenseCount"),
                    StationName = DataManagerDb.Text(r, "StationName"), WorkstationId = DataManagerDb.Text(r, "WorkstationId")
                }, out totalCount, "@user", clientUser, "@authority", clientUserAuthority, "@ip", ipAddress, "@begin", FileTime(begin, localTimeOffset),
                "@end", FileTime(end, localTimeOffset), "@event", eventId, "@subscription", subscription));
            // Captured by the ForEach lambda, which cannot read the out parameter.
            int total = totalCount;
            // The export's Account Type column reads UserCategoryName: the category's name, as the grid shows it.
            result.ForEach(l => { l.TotalCount = total; l.UserCategoryName = l.UserCategoryDisplay; });
            return result;
        }
    }
}
