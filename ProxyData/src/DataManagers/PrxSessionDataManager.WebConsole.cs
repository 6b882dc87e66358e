/*
 * Searches recorded sessions for the web console, joining each PrxSession row to its host's
 * PrxWorkstation row. GetSessionForCriteria decides once whether the caller is an administrator,
 * then runs a paged query with the criteria as parameters. For non-administrators, that query
 * keeps only sessions whose workstation is listed for the token's account. GetSessionById uses the
 * same column list for one id, and ReadSession is the single row mapper for both.
 */
using System;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Proxy.Entity.Web;

namespace Proxy.Data
{
    /// <summary>The console's recording searches over PrxSession, with the recorded host's workstation row.</summary>
    public partial class PrxSessionDataManager
    {
        /// <summary>
        /// These are the column names ReadSession reads; a column added here must also be mapped
        /// there, and vice versa.
        /// </summary>
        private const string SessionColumns = "s.SessionId, s.HostKey, s.WorkstationId, s.WorkstationUser, s.RecordingFile, s.SizeBytes, s.StartTime, s.Duration, s.StartedBy, " +
            "s.ExtensionTag, s.FileTypeVersion, w.StationName, w.MachineName, w.IpAddress, w.Transience";
        /// <summary>
        /// Same whitelist rule as the report manager: a sort expression made only of word
        /// characters, dots, commas and spaces is used exactly as given.
        /// </summary>
        private static readonly Regex s_OrderBy = new Regex(@"^[\w\., ]*$");

        /// <summary>
        /// A page (0-based PageNumber) of the sessions matching the criteria (null or empty: any; texts match a part, LIKE-escaped; recording spans in seconds). A user who is
        /// neither signed in as nor imported as a system or administrator account (criteria's category, token's account) sees only the hosts listed for its token's account.
        /// </summary>
        public UserSessionCollection GetSessionForCriteria(UserSessionSearchCriteria sc, int tokenId, out int totalCount)
        {
            var result = new UserSessionCollection();
            // Computed once per call and used twice: as @admin, to lift the host-list restriction,
            // and again in the mapping of each row.
            bool admin = IsAdministrator(tokenId, sc.UserCategory);
            // The LEFT JOIN keeps sessions whose workstation row is gone, with NULL station
            // fields. Text filters go through NULLIF, so "" counts as no filter, while the id,
            // time and span filters are skipped only when null. PageNumber is 0-based: page 2 at
            // 20 rows reads from offset 40.
            result.AddRange(m_Db.Page(SessionColumns, "FROM PrxSession s LEFT JOIN PrxWorkstation w ON w.HostId = s.WorkstationId " +
                "WHERE (NULLIF(@station, '') IS NULL OR w.StationName LIKE CONCAT('%', @station, '%')) AND (NULLIF(@machine, '') IS NULL OR w.MachineName LIKE CONCAT('%', @machine, '%')) AND (@ws IS NULL OR s.WorkstationId = @ws) AND (@from IS NULL OR s.StartTime >= @from) AND (@to IS NULL OR s.StartTime <= @to) " +
                "AND (NULLIF(@startedBy, '') IS NULL OR s.StartedBy LIKE CONCAT('%', @startedBy, '%')) AND (@minSpan IS NULL OR s.Duration >= @minSpan) AND (@maxSpan IS NULL OR s.Duration <= @maxSpan) " +
                "AND (NULLIF(@wsUser, '') IS NULL OR s.WorkstationUser LIKE CONCAT('%', @wsUser, '%')) AND (@admin = 1 " +
                "OR s.WorkstationId IN (SELECT u.HostId FROM PrxUserHost u JOIN PrxAccount a ON a.AccountFullName = u.UserName AND a.UserCategory = u.UserCategory WHERE a.TokenId = @token))",
                !string.IsNullOrEmpty(sc.SortExpression) && s_OrderBy.IsMatch(sc.SortExpression) ? sc.SortExpression : "StartTime DESC",
                sc.PageNumber * sc.RowsPerPage, sc.RowsPerPage, r => With(ReadSession(r, sc.LocalTimeOffset, sc.DateTimeFormat), admin), out totalCount,
                "@station", sc.StationName, "@from", sc.StartTime, "@to", sc.EndTime, "@startedBy", sc.StartedBy, "@minSpan", sc.StartRecSpan, "@maxSpan", sc.EndRecSpan,
                "@wsUser", sc.WorkstationUser, "@machine", sc.MachineName, "@ws", sc.WorkstationId, "@token", tokenId, "@admin", admin));
            return result;
        }

        /// <summary>One session with its start shifted by localTimeOffset, null when it is unknown.</summary>
        public UserSession GetSessionById(Guid sessionId, TimeSpan localTimeOffset, string dateTimeFormat)
        {
            // FirstOrDefault returns null when no session has this id.
            return m_Db.Query("SELECT " + SessionColumns + " FROM PrxSession s LEFT JOIN PrxWorkstation w ON w.HostId = s.WorkstationId WHERE s.SessionId = @id",
                r => ReadSession(r, localTimeOffset, dateTimeFormat), "@id", sessionId).FirstOrDefault();
        }

        private static UserSession ReadSession(IDataRecord r, TimeSpan localTimeOffset, string dateTimeFormat)
        {
            // StartTime is shifted into the caller's local time. StationName falls back to the
            // session's HostKey when no workstation row joined, and SizeBytesDisplay is the plain
            // byte count as text.
            return new UserSession
            {
                SessionId = DataManagerDb.Id(r, "SessionId"), HostKey = DataManagerDb.Text(r, "HostKey"), WorkstationId = DataManagerDb.Id(r, "WorkstationId"),
                WorkstationUser = DataManagerDb.Text(r, "WorkstationUser"), RecordingFile = DataManagerDb.Text(r, "RecordingFile"), SizeBytes = DataManagerDb.Long(r, "SizeBytes"),
                SizeBytesDisplay = DataManagerDb.Long(r, "SizeBytes").ToString(),
                StartTime = DataManagerDb.Time(r, "StartTime").Add(localTimeOffset), Duration = Convert.ToDouble(r["Duration"]), StartedBy = DataManagerDb.Text(r, "StartedBy"),
                ExtensionTag = DataManagerDb.Text(r, "ExtensionTag"), StationName = DataManagerDb.Text(r, "StationName") ?? DataManagerDb.Text(r, "HostKey"),
                HostIpAddress = DataManagerDb.Text(r, "IpAddress"), MachineName = DataManagerDb.Text(r, "MachineName"), FileTypeVersion = DataManagerDb.Long(r, "FileTypeVersion"), Transience = (int)DataManagerDb.Long(r, "Transience"), DateTimeFormat = dateTimeFormat
            };
        }
    }
}
