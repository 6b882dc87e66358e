using System;

namespace Proxy.Data
{
    public partial class PrxGroupDataManager
    {
        /// <summary>The groups a host is an active member of, among those the token's account sees (all for administrator accounts or when allGroups).</summary>
        public Proxy.Entity.Web.UserGroupCollection GetGroupsForHost(Guid hostId, int tokenId, bool allGroups)
        {
            var groups = new Proxy.Entity.Web.UserGroupCollection();
            groups.AddRange(m_Db.Query("SELECT g.GroupId, g.Name, g.Description, g.Ordinal, g.GroupType, " +
                "(SELECT COUNT(*) FROM PrxGroupMember m WHERE m.GroupId = g.GroupId AND m.IsActive = 1) AS HostCount FROM PrxGroup g " +
                "WHERE g.GroupId IN (SELECT m.GroupId FROM PrxGroupMember m WHERE m.HostId = @host AND m.IsActive = 1) " +
                "AND (@all = 1 OR EXISTS (SELECT 1 FROM PrxAccount a WHERE a.TokenId = @token AND a.UserCategory IN (0, 1)) OR g.GroupId IN (" + UserGroups + ")) " +
                "ORDER BY g.Ordinal, g.Name", ReadGroup, "@host", hostId, "@all", allGroups, "@token", tokenId));
            return groups;
        }
    }
}
