/*
 * Serves the web console's paged lists and detail rows of live gateway activity, read from the
 * PrxActive* tables that the import fills. Each list method builds its SELECT and FROM text and
 * hands them to m_Db.Page with an ORDER BY, a row offset, a row count, a row mapper and name/value
 * parameter pairs; Page returns the mapped rows and the total row count. The Visible and Shifted
 * fragments are spliced in with string.Format, so any query that uses them must also pass @token
 * or @offset. The By-id getters all go through ById, which returns the first row by Id. Order and
 * With are small helpers shared by the mappers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Proxy.Common.Utils;
using Proxy.Entity.Active;
using Proxy.Entity.Web;

namespace Proxy.Data
{
    /// <summary>
    /// The console's views of the live activity. Paged reads take a 0-based page and an ORDER BY text the repository
    /// builds from checked column names. Times are shifted by the user's offset. An account token that is not a system or
    /// administrator account sees only the hosts listed for that account (PrxUserHost).
    /// </summary>
    public partial class PrxActiveDataManager
    {
        /// <summary>
        /// {0} is the SQL expression for the row's host id. A token whose account has UserCategory
        /// 0 or 1 sees every row. Any other token sees a row only when that id is among the HostIds
        /// that PrxUserHost lists for the token's account, matched on both name and category. A
        /// NULL host id never passes the IN test, so rows with no workstation reach only category 0
        /// and 1 tokens.
        /// </summary>
        private const string Visible = "(EXISTS (SELECT 1 FROM PrxAccount ta WHERE ta.TokenId = @token AND ta.UserCategory IN (0, 1)) " +
            "OR {0} IN (SELECT u.HostId FROM PrxUserHost u JOIN PrxAccount ua ON ua.AccountFullName = u.UserName AND ua.UserCategory = u.UserCategory WHERE ua.TokenId = @token))";
        private const string Shifted = "DATE_ADD({0}, INTERVAL @offset SECOND) AS {1}";

        /// <summary>The master connections on active hosts, one row per master process and host (the dashboard's masters).</summary>
        public ActiveHostCollection GetActiveHostData(int tokenId, int page, int pageSize, string sortClause, out int totalCount, TimeSpan localTimeOffset, string dateTimeFormat, bool encodeStationName)
        {
            // Unlike the other list methods, this one copies the total onto every row as well as
            // returning it through totalCount.
            var result = new ActiveHostCollection();
            int total = 0;
            // PAM collapses PrxActiveMaster to one row per HostKey, MasterKey and ProcessId,
            // keeping the earliest Id and StartTime and MAX of the other columns. PA collapses
            // PrxActiveHost to one row per HostKey, so the left join never multiplies master rows.
            // Host and station names fall back to the host key when no workstation row matches.
            result.AddRange(m_Db.Page("PAM.HostKey, IFNULL(PW.MachineName, PAM.HostKey) AS HostName, PA.IpAddress AS HostIpAddress, PA.Protocol AS HostProtocol, " +
                "IFNULL(PW.StationName, PAM.HostKey) AS StationName, PW.MachineName AS HostMachineName, PAM.MasterKey, PAM.EncryptionDescription, PAM.MasterUser, " +
                "IFNULL(PAM.MachineName, '') AS MasterName, PAM.AuthenticatedUser, PAM.Protocol, PAM.IsEncrypted, PAM.IpAddress, PAM.UserCategory AS ProxyUserCategory, " +
                "PAM.IC, CAST(PAM.Id AS CHAR) AS Id, IFNULL(PAM.ApplicationName, '') AS ApplicationName, " + string.Format(Shifted, "PAM.StartTime", "StartValue"),
                "FROM (SELECT HostKey, MasterKey, ProcessId, MIN(Id) AS Id, MAX(EncryptionDescription) AS EncryptionDescription, MAX(MasterUser) AS MasterUser, " +
                "MAX(MachineName) AS MachineName, MAX(AuthenticatedUser) AS AuthenticatedUser, MAX(Protocol) AS Protocol, MAX(IsEncrypted) AS IsEncrypted, MAX(IpAddress) AS IpAddress, " +
                "MAX(IpAddressSortable) AS IpAddressSortable, MAX(UserCategory) AS UserCategory, MAX(HasInputControl) AS IC, MAX(ApplicationName) AS ApplicationName, " +
                "MIN(StartTime) AS StartTime FROM PrxActiveMaster GROUP BY HostKey, MasterKey, ProcessId) PAM " +
                "LEFT JOIN (SELECT HostKey, MAX(IpAddress) AS IpAddress, MAX(Protocol) AS Protocol, MIN(StartTime) AS StartTime FROM PrxActiveHost GROUP BY HostKey) PA ON PA.HostKey = PAM.HostKey " +
                "LEFT JOIN PrxWorkstation PW ON PW.HostKey = PAM.HostKey WHERE " + string.Format(Visible, "PW.HostId"),
                Order(sortClause, "PAM.StartTime DESC"), page * pageSize, pageSize, r =>
                {
                    // The Page offset is page * pageSize, so page 2 with 25 rows per page skips 50
                    // rows.
                    var host = DataManagerDb.Map<ActiveHost>(r);
                    // StartValue was already shifted in SQL by @offset, so only the formatting
                    // happens here.
                    host.StartTime = DataManagerDb.Time(r, "StartValue").ToDateTimeString(dateTimeFormat);
                    // Encoding happens after mapping, so it applies to the fallback host key as
                    // well as to a real station name.
                    if (encodeStationName)
                        host.StationName = ProxyUtils.EncodeString(host.StationName);
                    return host;
                }, out total, "@token", tokenId, "@offset", localTimeOffset.TotalSeconds));
            // total is only set once Page returns, which is why this second pass over the rows is
            // needed.
            result.ForEach(h => h.TotalCount = total);
            totalCount = total;
            return result;
        }

        /// <summary>The services running on one host, by its host key ("w=" and the workstation id, which the import keeps as PrxActiveHost.HostKey).</summary>
        public ActiveHostServiceCollection GetActiveHostServices(string hostKey, TimeSpan localTimeOffset, string dateTimeFormat)
        {
            // The returned list holds every service row of the host, ordered by EnumService, and
            // it is not paged.
            var result = new ActiveHostServiceCollection();
            // A key of "w=abc" is looked up as "abc", and any other key is used unchanged. A null
            // key compares as NULL and matches no row.
            result.AddRange(m_Db.Query("SELECT h.Id, h.HostKey, h.IpAddress, h.EncryptionDescription, h.Protocol, h.IsEncrypted, h.InputControlId AS InputControlid, h.EnumService, " +
                string.Format(Shifted, "h.StartTime", "StartTime") + " FROM PrxActiveHost h WHERE h.HostKey = @hostKey ORDER BY h.EnumService",
                r => With(DataManagerDb.Map<ActiveHostService>(r), s => s.DateTimeFormat = dateTimeFormat), "@hostKey", hostKey != null && hostKey.StartsWith("w=") ? hostKey.Substring(2) : hostKey, "@offset", localTimeOffset.TotalSeconds));
            return result;
        }

        /// <summary>The services one master process (and, when given, one client key and host) runs.</summary>
        public ActiveMasterServiceCollection GetActiveMasterServices(int tokenId, string clientKey, Guid processId, string hostKey, TimeSpan localTimeOffset, string dateTimeFormat)
        {
            // Passing null for clientKey or hostKey switches that filter off, so only processId is
            // always required.
            var result = new ActiveMasterServiceCollection();
            // The master's own Id is returned twice, once as Id and once as MasterId. The Visible
            // test resolves the host id through a correlated lookup of PrxWorkstation by HostKey.
            result.AddRange(m_Db.Query("SELECT m.Id, m.Id AS MasterId, m.HostKey, m.MasterKey, m.IpAddress, m.EncryptionDescription, m.MasterUser, m.MachineName, m.AuthenticatedUser, " +
                "m.Protocol, m.Port, m.IsEncrypted, m.HasInputControl, m.EnumService, m.ProcessId, " + string.Format(Shifted, "m.StartTime", "StartTime") +
                " FROM PrxActiveMaster m WHERE m.ProcessId = @process AND (@clientKey IS NULL OR m.MasterKey = @clientKey) AND (@hostKey IS NULL OR m.HostKey = @hostKey) AND " +
                string.Format(Visible, "(SELECT w.HostId FROM PrxWorkstation w WHERE w.HostKey = m.HostKey)") + " ORDER BY m.EnumService",
                r => With(DataManagerDb.Map<ActiveMasterService>(r), s => s.DateTimeFormat = dateTimeFormat),
                "@process", processId, "@clientKey", clientKey, "@hostKey", hostKey, "@token", tokenId, "@offset", localTimeOffset.TotalSeconds));
            return result;
        }

        /// <summary>The connected clients (clientPerm) and masters (masterPerm), one row per process; without either right, none.</summary>
        public ActiveClientCollection GetActiveClientData(int identityId, bool clientPerm, bool masterPerm, int page, int pageSize, string sortClause, out int totalCount,
            TimeSpan localTimeOffset, string dateTimeFormat)
        {
            // The client rows and master rows are merged into one list, and each kind is gated by
            // a boolean used directly as a WHERE predicate. If a right is false, its half of the
            // UNION yields no rows, and with both false the list is empty.
            var result = new ActiveClientCollection();
            // Column names come from the first SELECT of the UNION. Client rows carry IC 0 and
            // ProxyUserCategory -1. Master rows are grouped per MasterKey and ProcessId, keeping
            // the earliest Id and StartTime. StartValue is left unshifted in SQL, so no @offset is
            // passed.
            result.AddRange(m_Db.Page("*", "FROM (SELECT CAST(c.Id AS CHAR) AS Id, c.ClientKey, c.ProcessId, c.ApplicationName, c.ClientUser, c.AuthenticatedUser, c.AuthenticationMethod, " +
                "IFNULL(c.MachineName, '') AS MachineName, c.Protocol, c.IpAddress, c.IpAddressSortable, 0 AS IC, -1 AS ProxyUserCategory, c.StartTime AS StartValue FROM PrxActiveClient c WHERE @clients " +
                "UNION ALL SELECT CAST(MIN(m.Id) AS CHAR), m.MasterKey, m.ProcessId, MAX(m.ApplicationName), MAX(m.MasterUser), MAX(m.AuthenticatedUser), MAX(m.AuthPackageName), " +
                "IFNULL(MAX(m.MachineName), ''), MAX(m.Protocol), MAX(m.IpAddress), MAX(m.IpAddressSortable), MAX(m.HasInputControl), MAX(m.UserCategory), MIN(m.StartTime) " +
                "FROM PrxActiveMaster m WHERE @masters GROUP BY m.MasterKey, m.ProcessId) T1",
                Order(sortClause, "StartValue DESC"), page * pageSize, pageSize, r => With(DataManagerDb.Map<ActiveClient>(r), c =>
                    c.StartTime = DataManagerDb.Time(r, "StartValue").Add(localTimeOffset).ToDateTimeString(dateTimeFormat)),
                out totalCount, "@clients", clientPerm, "@masters", masterPerm));
            return result;
        }

        /// <summary>
        /// The recordings in progress (of one host when hostKey is given). displayAll (the gateway's right to see every active
        /// recording) shows all; else only those identityId's account started on the hosts the token sees. sessionBasedOnly keeps session-based recordings.
        /// </summary>
        public ActiveRecordingCollection GetActiveRecordings(int identityId, bool displayAll, int page, int pageSize, string sortClause, out int totalCount,
            TimeSpan localTimeOffset, int tokenId, string hostKey, string dateTimeFormat, bool sessionBasedOnly)
        {
            // Three filters apply together: an optional host key, optional session-based
            // filtering, and a visibility rule that @all bypasses.
            var result = new ActiveRecordingCollection();
            // IdentityId is the lowest TokenId of any account whose full name equals StartedBy, or
            // 0 when no account matches.
            result.AddRange(m_Db.Page("PAR.Id, PAR.HostKey, IFNULL(PW.StationName, PAR.HostKey) AS StationName, PW.IpAddress AS HostIpAddress, PAR.WorkstationUser, PAR.StartedBy, " +
                "PAR.SessionKey, PAR.RecordingFile, PAR.RelativeStopTime, PAR.RecordingStatus, PAR.ExtensionTag, IFNULL((SELECT MIN(a.TokenId) FROM PrxAccount a WHERE a.AccountFullName = PAR.StartedBy), 0) AS IdentityId, " + string.Format(Shifted, "PAR.StartTime", "StartTime"),
                "FROM PrxActiveRecording PAR LEFT JOIN PrxWorkstation PW ON PW.HostId = PAR.WorkstationId WHERE (@hostKey IS NULL OR PAR.HostKey = @hostKey) " +
                "AND (NOT @sessionBased OR PAR.IsSessionBased = 1) AND (@all OR (PAR.StartedBy IN (SELECT a.AccountFullName FROM PrxAccount a WHERE a.TokenId = @identity) AND " +
                string.Format(Visible, "PAR.WorkstationId") + "))", Order(sortClause, "PAR.StartTime DESC"), page * pageSize, pageSize,
                r => With(DataManagerDb.Map<ActiveRecording>(r), a => { a.DateTimeFormat = dateTimeFormat; a.NewRelativeStopTime = a.RelativeStopTime; }), out totalCount,
                "@hostKey", hostKey, "@all", displayAll, "@identity", identityId, "@sessionBased", sessionBasedOnly, "@token", tokenId, "@offset", localTimeOffset.TotalSeconds));
            return result;
        }

        /// <summary>The host connections: control connections (reverse connections) when controlConnections, else the status-only ones.</summary>
        public HostControlConnectionCollection GetActiveHostConnectionData(int tokenId, int page, int pageSize, string sortClause, out int totalCount, TimeSpan localTimeOffset,
            bool controlConnections, string dateTimeFormat)
        {
            // Only one kind of connection is returned per call, chosen by the controlConnections
            // flag. Visibility is judged on the connection's WorkstationId.
            var result = new HostControlConnectionCollection();
            result.AddRange(m_Db.Page("PHC.Id, PHC.WorkstationId, PHC.HostName, PHC.IpAddress, PHC.Protocol, PHC.Port, PHC.IsEncrypted, PHC.IsControlConnection, PHC.IsConnected, " +
                "PHC.IsInbound, PHC.HostStatus, PHC.Transience, " + string.Format(Shifted, "PHC.StartTime", "StartTime"),
                "FROM PrxActiveHostConnection PHC WHERE PHC.IsControlConnection = @control AND " + string.Format(Visible, "PHC.WorkstationId"),
                Order(sortClause, "PHC.StartTime DESC"), page * pageSize, pageSize, r => With(DataManagerDb.Map<HostControlConnection>(r), c => c.DateTimeFormat = dateTimeFormat),
                out totalCount, "@control", controlConnections, "@token", tokenId, "@offset", localTimeOffset.TotalSeconds));
            return result;
        }

        /// <summary>The users holding concurrent licenses, with the number of hosts their masters connect to.</summary>
        public ActiveConcurrentUserCollection GetActiveConcurrentData(int page, int pageSize, string sortClause, out int totalCount, TimeSpan localTimeOffset, string dateTimeFormat)
        {
            // As in GetActiveHostData, the total is also copied onto every row.
            var result = new ActiveConcurrentUserCollection();
            int total = 0;
            // MasterIdList is a comma list that may contain spaces. REPLACE strips the spaces so
            // FIND_IN_SET can match: "3, 7" becomes "3,7", and master Id 7 is found at position 2.
            // A null list becomes '' and counts 0 hosts. COUNT DISTINCT counts each host once,
            // even when several masters share it.
            result.AddRange(m_Db.Page("T1.Id AS ConcurrentId, T1.AuthenticatedUser, T1.LicenseCount, T1.IpAddress, T1.UserCategory, T1.WorkstationId, " +
                "(SELECT COUNT(DISTINCT m.HostKey) FROM PrxActiveMaster m WHERE FIND_IN_SET(m.Id, REPLACE(IFNULL(T1.MasterIdList, ''), ' ', '')) > 0) AS ConnectedHostCount, " +
                string.Format(Shifted, "T1.StartTime", "StartTime"), "FROM PrxActiveConcurrentUser T1", Order(sortClause, "T1.StartTime DESC"), page * pageSize, pageSize,
                r => With(DataManagerDb.Map<ActiveConcurrentUser>(r), u => u.DateTimeFormat = dateTimeFormat), out total, "@offset", localTimeOffset.TotalSeconds));
            result.ForEach(u => u.TotalCount = total);
            totalCount = total;
            return result;
        }

        /// <summary>The master and client connections counted in one concurrent user's license (its workstation), as the rights allow.</summary>
        public ActiveConcurrentUserDetailCollection GetActiveConcurrentDetailData(int page, int pageSize, out int totalCount, TimeSpan localTimeOffset, Guid concurrentId,
            int identityId, bool clientPerm, bool masterPerm, string dateTimeFormat)
        {
            // concurrentId is matched against the user's WorkstationId, not its Id. The sort order
            // is fixed at newest first, so there is no sort parameter.
            var result = new ActiveConcurrentUserDetailCollection();
            // Master rows are joined through the space-stripped MasterIdList and take the station
            // name, with the host key as fallback. Client rows come through ClientIdList and fill
            // the host, master and station columns with NULL and IC with 0, so both halves keep
            // the same column count.
            result.AddRange(m_Db.Page("*", "FROM (SELECT CAST(m.Id AS CHAR) AS Id, T1.Id AS ConcurrentId, T1.AuthenticatedUser, T1.LicenseCount, T1.IpAddress, T1.UserCategory, " +
                "T1.WorkstationId, m.ApplicationName, m.HostKey, m.MasterKey, m.ProcessId, IFNULL(PW.StationName, m.HostKey) AS StationName, m.HasInputControl AS IC, " +
                "m.StartTime FROM PrxActiveConcurrentUser T1 JOIN PrxActiveMaster m ON FIND_IN_SET(m.Id, REPLACE(IFNULL(T1.MasterIdList, ''), ' ', '')) > 0 " +
                "LEFT JOIN PrxWorkstation PW ON PW.HostKey = m.HostKey WHERE T1.WorkstationId = @concurrent AND @masters " +
                "UNION ALL SELECT CAST(c.Id AS CHAR), T1.Id, T1.AuthenticatedUser, T1.LicenseCount, T1.IpAddress, T1.UserCategory, T1.WorkstationId, c.ApplicationName, " +
                "NULL, NULL, c.ProcessId, NULL, 0, c.StartTime FROM PrxActiveConcurrentUser T1 JOIN PrxActiveClient c ON FIND_IN_SET(c.Id, REPLACE(IFNULL(T1.ClientIdList, ''), ' ', '')) > 0 " +
                "WHERE T1.WorkstationId = @concurrent AND @clients) D", "D.StartTime DESC", page * pageSize, pageSize,
                r => With(DataManagerDb.Map<ActiveConcurrentUserDetail>(r), d => { d.StartTime = d.StartTime.Add(localTimeOffset); d.DateTimeFormat = dateTimeFormat; }),
                out totalCount, "@concurrent", concurrentId, "@masters", masterPerm, "@clients", clientPerm));
            return result;
        }

        /// <summary>
        /// Looks the row up by WorkstationId, the same key the detail list filters on.
        /// </summary>
        public ConcurrentUserData GetActiveConcurrentUserById(Guid concurrentId) => ById<ConcurrentUserData>("PrxActiveConcurrentUser", "WorkstationId = @id", concurrentId);

        /// <summary>
        /// Matches on ProcessId, so when several rows share a process, the one with the lowest Id
        /// is returned.
        /// </summary>
        public ClientData GetActiveClientById(Guid clientId) => ById<ClientData>("PrxActiveClient", "ProcessId = @id", clientId);

        /// <summary>The first active service row of the workstation's host key.</summary>
        public HostData GetActiveHostById(Guid hostId) => ById<HostData>("PrxActiveHost", "HostKey IN (SELECT w.HostKey FROM PrxWorkstation w WHERE w.HostId = @id)", hostId);

        /// <summary>
        /// Returns the lowest-Id row of the master process, or null when the process has no row.
        /// </summary>
        public MasterData GetActiveMasterById(Guid masterId) => ById<MasterData>("PrxActiveMaster", "ProcessId = @id", masterId);

        /// <summary>
        /// With sessionBasedOnly set, a recording that is not session-based is treated as missing.
        /// </summary>
        public RecordingData GetActiveRecordingById(Guid recordingId, bool sessionBasedOnly) =>
            ById<RecordingData>("PrxActiveRecording", "SessionKey = @id AND (NOT @sessionBased OR IsSessionBased = 1)", recordingId, "@sessionBased", sessionBasedOnly);

        /// <summary>
        /// Gets one of the workstation's connections, of the requested kind.
        /// </summary>
        public HostConnectionData GetActiveHostConnectionById(Guid hostId, bool isControlConnection) =>
            ById<HostConnectionData>("PrxActiveHostConnection", "WorkstationId = @id AND IsControlConnection = @control", hostId, "@control", isControlConnection);

        private T ById<T>(string table, string where, Guid id, params object[] more) where T : new() =>
            m_Db.Query("SELECT * FROM " + table + " WHERE " + where + " ORDER BY Id LIMIT 1", DataManagerDb.Map<T>, new object[] { "@id", id }.Concat(more).ToArray()).FirstOrDefault();

        /// <summary>
        /// A null or empty sortClause falls back to the method's default order.
        /// </summary>
        private static string Order(string sortClause, string fallback) => string.IsNullOrEmpty(sortClause) ? fallback : sortClause;

        /// <summary>
        /// Runs the setter on the item and returns that same item, so a mapper lambda can map a row
        /// and adjust it in one expression.
        /// </summary>
        private static T With<T>(T item, Action<T> set)
        {
            set(item);
            return item;
        }
    }
}
