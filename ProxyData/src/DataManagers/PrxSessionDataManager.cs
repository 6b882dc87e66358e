/*
 * Keeps PrxSession in step with the gateway's recordings. WriteSession stamps each written session
 * with the database's UTC time, and CleanupSession afterwards removes every session whose stamp is
 * older than a UTC start. A refresh therefore writes all current sessions before cleaning up.
 */
using System;
using System.Collections.Generic;
using Proxy.Entity;

namespace Proxy.Data
{
    /// <summary>The gateway's recorded sessions (PrxSession).</summary>
    public partial class PrxSessionDataManager : IDisposable
    {
        private readonly DataManagerDb m_Db = new DataManagerDb();

        /// <summary>Adds or refreshes a session; DateModified marks it as seen now.</summary>
        public void WriteSession(Session session)
        {
            // REPLACE rewrites the whole row for SessionId; null texts are stored as "".
            m_Db.Execute("REPLACE INTO PrxSession (SessionId, GatewayId, HostKey, WorkstationId, WorkstationUser, RecordingFile, SizeBytes, StartTime, Duration, " +
                "StartedBy, FileTypeVersion, ExtensionTag, DateModified) VALUES (@id, @gateway, @hostKey, @ws, @user, @file, @size, @start, @duration, @startedBy, @fileType, @tag, UTC_TIMESTAMP(6))",
                "@id", session.SessionId, "@gateway", session.GatewayId, "@hostKey", session.HostKey ?? "", "@ws", session.WorkstationId,
                "@user", session.WorkstationUser ?? "", "@file", session.RecordingFile ?? "", "@size", session.SizeBytes, "@start", session.StartTime,
                "@duration", session.Duration, "@startedBy", session.StartedBy ?? "", "@fileType", session.FileTypeVersion, "@tag", session.ExtensionTag ?? "");
        }

        public IList<Guid> GetAllSessionId()
        {
            // Each SessionId is read as text and parsed, so every stored value must be a Guid
            // string or Guid.Parse throws.
            return m_Db.Query("SELECT SessionId FROM PrxSession", r => Guid.Parse(r.GetValue(0).ToString()));
        }

        public void DeleteSession(Guid sessionId)
        {
            m_Db.Execute("DELETE FROM PrxSession WHERE SessionId = @id", "@id", sessionId);
        }

        /// <summary>Removes the sessions not written since startTime (UTC).</summary>
        public void CleanupSession(DateTime startTime)
        {
            // startTime must be UTC, since DateModified holds UTC_TIMESTAMP values.
            m_Db.Execute("DELETE FROM PrxSession WHERE DateModified < @start", "@start", startTime);
        }

        public void Dispose()
        {
            m_Db.Dispose();
        }
    }
}
