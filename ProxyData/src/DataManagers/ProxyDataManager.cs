using System;

namespace Proxy.Data
{
    /// <summary>Audit upkeep and the imported gateway security (ACE rows and import flags).</summary>
    public partial class ProxyDataManager : IDisposable
    {
        private const byte ImportStarted = 1, ImportCompleted = 2;
        private readonly DataManagerDb m_Db = new DataManagerDb();

        /// <summary>Turns the gateway's new audit events into connection audit rows.</summary>
        public void AuditTransform()
        {
            m_Db.Execute("CALL PrxAuditTransform()");
        }

        /// <summary>Deletes audit rows older than endTimeUtcTicks (UTC FILETIME).</summary>
        public void AuditCleanup(long endTimeUtcTicks)
        {
            m_Db.Execute("CALL PrxAuditCleanup(@endTime)", "@endTime", endTimeUtcTicks);
        }

        /// <summary>
        /// Started records when an import of one right category began; Completed removes the ACE
        /// rows that import did not write again, then records the completion. "ALL" covers every
        /// category of the target, and with an empty context every object of the target.
        /// </summary>
        public void UpdateImportFlag(string rightTypeName, byte action, byte target, Guid contextId)
        {
            if (action == ImportCompleted)
            {
                m_Db.Execute("DELETE a FROM PrxSecurityAce a JOIN PrxImportFlag f ON f.RightTypeName = @right AND f.Target = @target AND f.ContextId = @context " +
                    "WHERE f.Action = @started AND a.Target = @target AND a.DateModified < f.DateModified " +
                    "AND (@right = 'ALL' OR a.RightTypeName = @right) AND ((@right = 'ALL' AND @context = @empty) OR a.ContextId = @context)",
                    "@right", rightTypeName, "@target", target, "@context", contextId, "@started", ImportStarted, "@empty", Guid.Empty);
            }
            m_Db.Execute("INSERT INTO PrxImportFlag (RightTypeName, Target, ContextId, Action, DateModified) VALUES (@right, @target, @context, @action, UTC_TIMESTAMP(6)) " +
                "ON DUPLICATE KEY UPDATE Action = @action, DateModified = UTC_TIMESTAMP(6)",
                "@right", rightTypeName, "@target", target, "@context", contextId, "@action", action);
        }

        /// <summary>Adds or refreshes one ACE of an object's security.</summary>
        public void SaveSecurity(string userSid, string userName, string domain, string account, bool accountActive, string accountType,
            string rightTypeName, byte aceType, int accessMask, byte target, Guid contextId, string permissionText)
        {
            m_Db.Execute("INSERT INTO PrxSecurityAce (Target, ContextId, RightTypeName, UserSid, AceType, UserName, UserDomain, AccountName, AccountActive, AccountType, AccessMask, PermissionText, DateModified) " +
                "VALUES (@target, @context, @right, @sid, @aceType, @user, @domain, @account, @active, @accountType, @mask, @text, UTC_TIMESTAMP(6)) " +
                "ON DUPLICATE KEY UPDATE UserName = @user, UserDomain = @domain, AccountName = @account, AccountActive = @active, AccountType = @accountType, " +
                "AccessMask = @mask, PermissionText = @text, DateModified = UTC_TIMESTAMP(6)",
                "@target", target, "@context", contextId, "@right", rightTypeName, "@sid", userSid, "@aceType", aceType, "@user", userName,
                "@domain", domain, "@account", account, "@active", accountActive, "@accountType", accountType, "@mask", accessMask, "@text", permissionText);
        }

        public void Dispose()
        {
            m_Db.Dispose();
        }
    }
}
