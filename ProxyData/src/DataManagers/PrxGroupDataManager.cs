using System;
using System.Data;
using Proxy.Common.Enums;
using Proxy.Entity.Group;

namespace Proxy.Data
{
    /// <summary>Host groups (PrxGroup), their members (PrxGroupMember) and the groups listed per user (PrxUserGroup).</summary>
    public partial class PrxGroupDataManager : IDisposable
    {
        private readonly DataManagerDb m_Db = new DataManagerDb();

        /// <summary>Adds the group or, when it exists, refreshes it; DateModified marks it as seen now.</summary>
        public void InsertGroup(ProxyGroup group)
        {
            m_Db.Execute("INSERT INTO PrxGroup (GroupId, Name, Description, Ordinal, GroupType, DateModified) VALUES (@id, @name, @description, @ordinal, @type, UTC_TIMESTAMP(6)) " +
                "ON DUPLICATE KEY UPDATE Name = @name, Description = @description, Ordinal = @ordinal, GroupType = @type, DateModified = UTC_TIMESTAMP(6)",
                "@id", group.GroupId, "@name", group.Name ?? "", "@description", group.Description, "@ordinal", group.Ordinal, "@type", group.Type);
        }

        public void UpdateGroup(ProxyGroup group)
        {
            m_Db.Execute("UPDATE PrxGroup SET Name = @name, Description = @description, Ordinal = @ordinal, GroupType = @type, DateModified = UTC_TIMESTAMP(6) WHERE GroupId = @id",
                "@id", group.GroupId, "@name", group.Name ?? "", "@description", group.Description, "@ordinal", group.Ordinal, "@type", group.Type);
        }

        public void DeleteGroup(Guid groupId)
        {
            m_Db.Execute("DELETE FROM PrxGroup WHERE GroupId = @id; DELETE FROM PrxGroupMember WHERE GroupId = @id; DELETE FROM PrxUserGroup WHERE GroupId = @id;", "@id", groupId);
        }

        /// <summary>Removes the groups and memberships not written since startTime (UTC).</summary>
        public void CleanupGroup(DateTime startTime)
        {
            m_Db.Execute("DELETE FROM PrxGroup WHERE DateModified < @start; DELETE FROM PrxGroupMember WHERE DateModified < @start;" +
                "DELETE FROM PrxUserGroup WHERE GroupId NOT IN (SELECT GroupId FROM PrxGroup);", "@start", startTime);
        }

        public void AddGroupMember(Guid groupId, Guid hostId)
        {
            m_Db.Execute("INSERT INTO PrxGroupMember (GroupId, HostId, IsActive, DateModified) VALUES (@group, @host, 1, UTC_TIMESTAMP(6)) " +
                "ON DUPLICATE KEY UPDATE IsActive = 1, DateModified = UTC_TIMESTAMP(6)", "@group", groupId, "@host", hostId);
        }

        public void RemoveGroupMember(Guid groupId, Guid hostId)
        {
            m_Db.Execute("DELETE FROM PrxGroupMember WHERE GroupId = @group AND HostId = @host", "@group", groupId, "@host", hostId);
        }

        /// <summary>Adds the groups in the ObjectId column of groupIds to the user's group list.</summary>
        public void AddGroupForUser(string userName, int userCategory, DataTable groupIds)
        {
            foreach (DataRow row in groupIds.Rows)
                AddGroupForUser((Guid)row["ObjectId"], userName, (ProxyUserCategory)userCategory);
        }

        public void AddGroupForUser(Guid groupId, string userName, ProxyUserCategory userCategory)
        {
            m_Db.Execute("INSERT IGNORE INTO PrxUserGroup (UserName, GroupId, UserCategory) VALUES (@user, @id, @category)",
                "@user", userName, "@id", groupId, "@category", userCategory);
        }

        /// <summary>Removes one group (or, with null, every group) from the user's group list.</summary>
        public void CleanupGroupsForUser(Guid? groupId, string userName, ProxyUserCategory userCategory)
        {
            m_Db.Execute("DELETE FROM PrxUserGroup WHERE UserName = @user AND UserCategory = @category AND (@id IS NULL OR GroupId = @id)",
                "@user", userName, "@category", userCategory, "@id", groupId);
        }

        /// <summary>
        /// After a security change of the group, the per-user lists it fed are stale: the group's
        /// own rights drop it from the user group lists, its host or session rights drop its member
        /// hosts from the user host lists. They are filled again on the users' next lookup.
        /// </summary>
        public void InvalidateUserCache(Guid groupId, bool groupSecurity, bool sessionSecurity, bool hostSecurity)
        {
            if (groupSecurity)
                m_Db.Execute("DELETE FROM PrxUserGroup WHERE GroupId = @id", "@id", groupId);
            if (sessionSecurity || hostSecurity)
                m_Db.Execute("DELETE FROM PrxUserHost WHERE HostId IN (SELECT HostId FROM PrxGroupMember WHERE GroupId = @id)", "@id", groupId);
        }

        public void Dispose()
        {
            m_Db.Dispose();
        }
    }
}
