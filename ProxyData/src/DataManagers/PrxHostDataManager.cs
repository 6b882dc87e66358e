/*
 * Writes and prunes the gateway's host records. WriteHostToDb and UpdateHeartbeat stamp
 * DateModified with the database's UTC clock. CleanupHost later deletes workstation hosts whose
 * stamp is older than a given UTC start, then drops memberships and user-list rows whose host is
 * gone. A refresh cycle therefore records its start, writes every host it sees, and calls
 * CleanupHost last. The per-user methods add and remove PrxUserHost rows keyed by user name and
 * category.
 */
using System;
using System.Data;
using Proxy.Common.Enums;
using Proxy.Entity.Host;

namespace Proxy.Data
{
    /// <summary>The gateway's hosts (PrxHost with PrxWorkstation) and the hosts listed per user (PrxUserHost).</summary>
    public partial class PrxHostDataManager : IDisposable
    {
        /// <summary>
        /// Owned by this manager and released in Dispose; every method runs through it, so none may
        /// be called after Dispose.
        /// </summary>
        private readonly DataManagerDb m_Db = new DataManagerDb();

        /// <summary>Adds or refreshes a workstation host; DateModified marks it as seen now.</summary>
        public void WriteHostToDb(Workstation ws)
        {
            // Two statements run in one batch. PrxHost is upserted, so its existing row keeps any
            // column not listed, while REPLACE rewrites the whole PrxWorkstation row from ws. Null
            // texts in the first group become "", but DNSName, OperatingSystem, MacAddress and the
            // later ones pass null through. The Sortable columns hold the hex of INET6_ATON's
            // binary address, or "" when the text isn't an address; the TS client one has no
            // IFNULL and stays NULL then.
            m_Db.Execute("INSERT INTO PrxHost (HostId, HostType, LastConnect, LastStatus, LastUpdate, DateModified) VALUES (@id, @type, @lastConnect, @lastStatus, @lastUpdate, UTC_TIMESTAMP(6)) " +
                "ON DUPLICATE KEY UPDATE HostType = @type, LastConnect = @lastConnect, LastStatus = @lastStatus, LastUpdate = @lastUpdate, DateModified = UTC_TIMESTAMP(6);" +
                "REPLACE INTO PrxWorkstation (HostId, HostKey, StationName, MachineName, DNSName, IpAddress, LastKnownIpAddress, Protocol, SerialNumber, HostCRC, HostVersion, " +
                "OperatingSystem, MacAddress, HostCaps, GpxFlags, TrialExp, SessionId, IsKnownGateway, IsManaged, IsRunning, IsSharedSecret, LastStatusIsControlConnection, " +
                "Transience, TransientRecordingId, TSClientIpAddress, TSClientName, LoggedInUser, IpAddressSortable, LastKnownIpAddressSortable, TSClientIpAddressSortable) " +
                "VALUES (@id, @hostKey, @station, @machine, @dns, @ip, @lastIp, @protocol, @serial, @crc, @version, @os, @mac, @caps, @gpx, @trial, @session, " +
                "@knownGw, @managed, @running, @sharedSecret, @statusIsControl, @transience, @transientRec, @tsIp, @tsName, @user, " +
                "IFNULL(HEX(INET6_ATON(@ip)), ''), IFNULL(HEX(INET6_ATON(@lastIp)), ''), HEX(INET6_ATON(@tsIp)))",
                "@id", ws.WorkstationId, "@type", ws.HostType, "@lastConnect", ws.LastConnect, "@lastStatus", ws.LastStatus, "@lastUpdate", ws.LastUpdate,
                "@hostKey", ws.HostKey ?? "", "@station", ws.StationName ?? "", "@machine", ws.MachineName ?? "", "@dns", ws.DNSName,
                "@ip", ws.IpAddress ?? "", "@lastIp", ws.LastKnownIpAddress ?? "", "@protocol", ws.Protocol ?? "", "@serial", ws.SerialNumber ?? "",
                "@crc", ws.HostCRC, "@version", ws.HostVersion ?? "", "@os", ws.OperatingSystem, "@mac", ws.MacAddress, "@caps", ws.HostCaps,
                "@gpx", unchecked((int)ws.GpxFlags), "@trial", ws.TrialExp, "@session", ws.SessionId, "@knownGw", ws.IsKnownGateway, "@managed", ws.IsManaged,
                "@running", ws.IsRunning, "@sharedSecret", ws.IsSharedSecret, "@statusIsControl", ws.LastStatusIsControlConnection, "@transience", ws.Transience,
                "@transientRec", ws.TransientRecordingId, "@tsIp", ws.TSClientIpAddress, "@tsName", ws.TSClientName, "@user", ws.LoggedInUser);
        }

        /// <summary>Status-only refresh of a host the gateway reports as seen.</summary>
        public void UpdateHeartbeat(Guid hostId, HostType hostType, LastHostStatus lastStatus, DateTime lastConnect, DateTime lastUpdate)
        {
            // Touches only PrxHost, and an unknown hostId changes nothing. Stamping DateModified
            // keeps the host out of CleanupHost's next sweep.
            m_Db.Execute("UPDATE PrxHost SET HostType = @type, LastStatus = @status, LastConnect = @connect, LastUpdate = @update, DateModified = UTC_TIMESTAMP(6) WHERE HostId = @id",
                "@type", hostType, "@status", lastStatus, "@connect", lastConnect, "@update", lastUpdate, "@id", hostId);
        }

        /// <summary>Removes the workstation hosts not written since startTime (UTC), with their memberships.</summary>
        public void CleanupHost(DateTime startTime)
        {
            // startTime is compared with UTC_TIMESTAMP values, so it must be UTC. The JOIN limits
            // the delete to hosts that have a workstation row. The two later statements then
            // remove every membership or user-list row whose HostId no longer exists in PrxHost,
            // including rows orphaned earlier.
            m_Db.Execute("DELETE h FROM PrxHost h JOIN PrxWorkstation w ON w.HostId = h.HostId WHERE h.DateModified < @start;" +
                "DELETE FROM PrxGroupMember WHERE HostId NOT IN (SELECT HostId FROM PrxHost);" +
                "DELETE FROM PrxUserHost WHERE HostId NOT IN (SELECT HostId FROM PrxHost);", "@start", startTime);
        }

        public void DeleteHost(Guid hostId)
        {
            // Deletes the host row and its membership and user-list rows by id; an unknown id
            // deletes nothing.
            m_Db.Execute("DELETE FROM PrxHost WHERE HostId = @id; DELETE FROM PrxGroupMember WHERE HostId = @id; DELETE FROM PrxUserHost WHERE HostId = @id;", "@id", hostId);
        }

        /// <summary>Adds the hosts in the ObjectId column of hostIds to the user's host list.</summary>
        public void AddHostForUser(string userName, int userCategory, DataTable hostIds)
        {
            // Each ObjectId value must be a Guid or the cast throws. Rows are inserted one
            // statement at a time, and userCategory is cast to ProxyUserCategory unchanged.
            foreach (DataRow row in hostIds.Rows)
                AddHostForUser((Guid)row["ObjectId"], userName, (ProxyUserCategory)userCategory);
        }

        public void AddHostForUser(Guid hostId, string userName, ProxyUserCategory userCategory)
        {
            // INSERT IGNORE skips, without error, a row whose key the table already holds.
            m_Db.Execute("INSERT IGNORE INTO PrxUserHost (UserName, HostId, UserCategory) VALUES (@user, @id, @category)",
                "@user", userName, "@id", hostId, "@category", userCategory);
        }

        /// <summary>Removes one host (or, with null, every host) from the user's host list.</summary>
        public void CleanupHostForUser(Guid? hostId, string userName, ProxyUserCategory userCategory)
        {
            // A null hostId makes the id clause true. For example, CleanupHostForUser(null, "x",
            // c) clears that user's whole list for category c only.
            m_Db.Execute("DELETE FROM PrxUserHost WHERE UserName = @user AND UserCategory = @category AND (@id IS NULL OR HostId = @id)",
                "@user", userName, "@category", userCategory, "@id", hostId);
        }

        public void Dispose()
        {
            m_Db.Dispose();
        }
    }
}
