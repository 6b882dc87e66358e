using System;
using System.Data;
using Proxy.Common.Enums;
using Proxy.Entity.Web;

namespace Proxy.Data
{
    /// <summary>
    /// The web console's group lists. A user sees every group when allGroups is set, else the
    /// groups listed for its account (PrxUserGroup rows under the account name of its token).
    /// </summary>
    public partial class PrxGroupDataManager
    {
        private const string UserGroups = "SELECT ug.GroupId FROM PrxUserGroup ug JOIN PrxAccount a ON a.AccountFullName = ug.UserName AND a.UserCategory = ug.UserCategory WHERE a.TokenId = @token";

        /// <summary>Null filters are not applied; the name matches a part of the group name; groupTypeMask keeps groups sharing a type bit (0 or -1: every type, plain folders of type 0 included).</summary>
        public UserGroupCollection GetUserGroups(int tokenId, bool allGroups, Guid? groupId, string groupName, int groupTypeMask)
        {
            var groups = new UserGroupCollection();
            groups.AddRange(m_Db.Query("SELECT g.GroupId, g.Name, g.Description, g.Ordinal, g.GroupType, " +
                "(SELECT COUNT(*) FROM PrxGroupMember m WHERE m.GroupId = g.GroupId AND m.IsActive = 1) AS HostCount FROM PrxGroup g " +
                "WHERE (@all = 1 OR g.GroupId IN (" + UserGroups + ")) AND (@id IS NULL OR g.GroupId = @id) " +
                "AND (@name IS NULL OR g.Name LIKE CONCAT('%', @name, '%')) AND (@mask IN (0, -1) OR (g.GroupType & @mask) <> 0) ORDER BY g.Ordinal, g.Name",
                ReadGroup, "@all", allGroups, "@token", tokenId, "@id", groupId, "@name", groupName, "@mask", groupTypeMask));
            return groups;
        }

        private static UserGroup ReadGroup(IDataRecord r)
        {
            return new UserGroup
            {
                GroupId = Guid.Parse(r["GroupId"].ToString()),
                GroupName = r["Name"].ToString(),
                GroupDescription = r["Description"] is DBNull ? null : r["Description"].ToString(),
                Ordinal = Convert.ToInt64(r["Ordinal"]),
                GroupType = (GroupType)Convert.ToInt32(r["GroupType"]),
                HostCount = Convert.ToInt32(r["HostCount"])
            };
        }
    }
}
