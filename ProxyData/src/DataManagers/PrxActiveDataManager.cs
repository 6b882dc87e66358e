/*
 * Keeps the PrxActive* tables in step with the gateway's live activity, which is what the console
 * queries read. An import first calls CleanupActiveData to empty all six tables, then calls the
 * Write methods for each host, master, client, recording, host connection and concurrent user. The
 * Delete methods remove single rows by Id. Every call runs through the one DataManagerDb the
 * instance owns, and Dispose releases it, so the manager must not be used after it is disposed.
 */
using System;
using Proxy.Entity.Active;

namespace Proxy.Data
{
    /// <summary>The gateway's live activity: active hosts, masters, clients, recordings, host control connections and concurrent users.</summary>
    public partial class PrxActiveDataManager : IDisposable
    {
        /// <summary>
        /// The connection wrapper is created with the manager and lives as long as it does; Dispose
        /// is where it is released.
        /// </summary>
        private readonly DataManagerDb m_Db = new DataManagerDb();

        /// <summary>Empties the active tables before the gateway's current activity is imported.</summary>
        public void CleanupActiveData()
        {
            // All six tables are emptied in one batch, so an import starts from no rows. A
            // recording or connection left over from earlier activity does not survive unless it
            // is written again.
            m_Db.Execute("DELETE FROM PrxActiveHost; DELETE FROM PrxActiveMaster; DELETE FROM PrxActiveClient; " +
                "DELETE FROM PrxActiveRecording; DELETE FROM PrxActiveHostConnection; DELETE FROM PrxActiveConcurrentUser;");
        }

        public void WriteActiveHost(Host host)
        {
            // REPLACE INTO deletes any row with the same key and inserts the new one. Writing the
            // same Id twice therefore leaves only the later values, with no duplicate row.
            m_Db.Execute("REPLACE INTO PrxActiveHost (Id, HostKey, EncryptionDescription, IpAddress, Protocol, IsEncrypted, InputControlId, EnumService, StartTime) " +
                "VALUES (@id, @hostKey, @encryption, @ip, @protocol, @encrypted, @inputControl, @service, @start)",
                "@id", host.Id, "@hostKey", host.HostKey, "@encryption", host.EncryptionDescription, "@ip", host.IpAddress, "@protocol", host.Protocol,
                "@encrypted", host.IsEncrypted, "@inputControl", host.InputControlId, "@service", host.EnumService, "@start", host.StartTime);
        }

        public void WriteActiveMaster(Master master)
        {
            // ProcessId and HostKey are stored so the console can group a master's services per
            // process and per host. SessionKey and AuthPackageName are stored here too.
            m_Db.Execute("REPLACE INTO PrxActiveMaster (Id, HostKey, MasterKey, EncryptionDescription, MasterUser, IpAddress, MachineName, AuthenticatedUser, Protocol, Port, " +
                "IsEncrypted, HasInputControl, EnumService, StartTime, ProcessId, ApplicationName, UserCategory, SessionKey, AuthPackageName) " +
                "VALUES (@id, @hostKey, @masterKey, @encryption, @user, @ip, @machine, @authenticated, @protocol, @port, @encrypted, @input, @service, @start, @process, @app, @category, @session, @authPackage)",
                "@id", master.Id, "@hostKey", master.HostKey, "@masterKey", master.MasterKey, "@encryption", master.EncryptionDescription, "@user", master.MasterUser,
                "@ip", master.IpAddress, "@machine", master.MachineName, "@authenticated", master.AuthenticatedUser, "@protocol", master.Protocol, "@port", master.Port,
                "@encrypted", master.IsEncrypted, "@input", master.HasInputControl, "@service", master.EnumService, "@start", master.StartTime, "@process", master.ProcessId,
                "@app", master.ApplicationName, "@category", master.UserCategory, "@session", master.SessionKey, "@authPackage", master.AuthPackageName);
        }

        public void WriteActiveClient(Client client)
        {
            // Each client row is stored with its ProcessId, which GetActiveClientById later
            // searches on.
            m_Db.Execute("REPLACE INTO PrxActiveClient (Id, ApplicationName, ClientKey, EncryptionDescription, ClientUser, IpAddress, MachineName, AuthenticatedUser, " +
                "AuthenticationMethod, Protocol, Port, IsEncrypted, StartTime, ProcessId) " +
                "VALUES (@id, @app, @clientKey, @encryption, @user, @ip, @machine, @authenticated, @method, @protocol, @port, @encrypted, @start, @process)",
                "@id", client.Id, "@app", client.ApplicationName, "@clientKey", client.ClientKey, "@encryption", client.EncryptionDescription, "@user", client.ClientUser,
                "@ip", client.IpAddress, "@machine", client.MachineName, "@authenticated", client.AuthenticatedUser, "@method", client.AuthenticationMethod,
                "@protocol", client.Protocol, "@port", client.Port, "@encrypted", client.IsEncrypted, "@start", client.StartTime, "@process", client.ProcessId);
        }

        public void WriteActiveRecording(Recording recording)
        {
            // WorkstationId links the recording to PrxWorkstation.HostId in the console's join.
            // StartedBy holds the account name that the visibility filter compares.
            m_Db.Execute("REPLACE INTO PrxActiveRecording (Id, WorkstationId, HostKey, WorkstationUser, SessionKey, IsSessionBased, RecordingFile, StartTime, " +
                "RelativeStopTime, RecordingStatus, StartedBy, ExtensionTag, ProcessId) " +
                "VALUES (@id, @ws, @hostKey, @user, @session, @sessionBased, @file, @start, @stop, @status, @startedBy, @tag, @process)",
                "@id", recording.Id, "@ws", recording.WorkstationId, "@hostKey", recording.HostKey, "@user", recording.WorkstationUser, "@session", recording.SessionKey,
                "@sessionBased", recording.IsSessionBased, "@file", recording.RecordingFile, "@start", recording.StartTime, "@stop", recording.RelativeStopTime,
                "@status", recording.RecordingStatus, "@startedBy", recording.StartedBy, "@tag", recording.ExtensionTag, "@process", recording.ProcessId);
        }

        public void WriteActiveHostConnection(HostConnection connection)
        {
            // IsControlConnection decides which console list the row appears in.
            m_Db.Execute("REPLACE INTO PrxActiveHostConnection (Id, WorkstationId, HostName, EncryptionDescription, IpAddress, Protocol, Port, IsEncrypted, IsConnected, " +
                "IsControlConnection, IsInbound, HostStatus, StartTime, Transience) " +
                "VALUES (@id, @ws, @name, @encryption, @ip, @protocol, @port, @encrypted, @connected, @control, @inbound, @status, @start, @transience)",
                "@id", connection.Id, "@ws", connection.WorkstationId, "@name", connection.HostName, "@encryption", connection.EncryptionDescription,
                "@ip", connection.IpAddress, "@protocol", connection.Protocol, "@port", connection.Port, "@encrypted", connection.IsEncrypted,
                "@connected", connection.IsConnected, "@control", connection.IsControlConnection, "@inbound", connection.IsInbound,
                "@status", connection.HostStatus, "@start", connection.StartTime, "@transience", connection.Transience);
        }

        public void WriteActiveConcurrentUser(ConcurrentUser user)
        {
            // MasterIdList and ClientIdList are stored as given. The console splits them with
            // FIND_IN_SET after removing spaces, so each should be a comma list of row Ids.
            m_Db.Execute("REPLACE INTO PrxActiveConcurrentUser (Id, WorkstationId, LicenseCount, StartTime, AuthenticatedUser, UserCategory, IpAddress, MasterIdList, ClientIdList) " +
                "VALUES (@id, @ws, @licenses, @start, @authenticated, @category, @ip, @masters, @clients)",
                "@id", user.Id, "@ws", user.WorkstationId, "@licenses", user.LicenseCount, "@start", user.StartTime, "@authenticated", user.AuthenticatedUser,
                "@category", user.UserCategory, "@ip", user.IpAddress, "@masters", user.MasterIdList, "@clients", user.ClientIdList);
        }

        /// <summary>
        /// Each delete passes a fixed table name, so Delete only builds SQL from these six
        /// constants.
        /// </summary>
        public void DeleteActiveHost(long id) { Delete("PrxActiveHost", id); }
        public void DeleteActiveMaster(long id) { Delete("PrxActiveMaster", id); }
        public void DeleteActiveClient(long id) { Delete("PrxActiveClient", id); }
        public void DeleteActiveRecording(long id) { Delete("PrxActiveRecording", id); }
        public void DeleteActiveHostConnection(long id) { Delete("PrxActiveHostConnection", id); }
        public void DeleteActiveConcurrentUser(long id) { Delete("PrxActiveConcurrentUser", id); }

        /// <summary>
        /// Removes at most one row, because Id is compared for equality. An unknown Id simply
        /// deletes nothing.
        /// </summary>
        private void Delete(string table, long id)
        {
            m_Db.Execute("DELETE FROM " + table + " WHERE Id = @id", "@id", id);
        }

        public void Dispose()
        {
            // After this call m_Db is released and every other method of the manager depends on
            // it.
            m_Db.Dispose();
        }
    }
}
