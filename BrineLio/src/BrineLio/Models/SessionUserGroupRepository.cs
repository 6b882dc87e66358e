/*
 * Answers group list queries by mapping the caller's category or criteria onto one database query
 * in Read. Read also stamps IsGWAAccessAllowed on every group and sets parents while the data
 * manager is still open. The other methods only choose the arguments and trim or count the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Proxy.Common.Enums;
using Proxy.Data;
using Proxy.Entity.Web;

namespace BrineLio.Models
{
    /// <summary>The groups a console user sees: all groups for administrators, else those listed for the account. Each call opens and disposes its own PrxGroupDataManager.</summary>
    public static partial class SessionUserGroupRepository
    {
        /// <summary>
        /// Only these two categories widen the query to every group; every other category gets the
        /// groups listed for its token.
        /// </summary>
        private static bool SeesAll(UserCategoryEnum category) =>
            category == UserCategoryEnum.SystemAdministrator || category == UserCategoryEnum.Administrator;

        public static UserGroupCollection GetGroupsForUser(int tokenId, UserCategoryEnum category, bool isGWAAccessAllowed, bool isOperationModeHosted)
        {
            return Read(tokenId, SeesAll(category), null, null, 0, isGWAAccessAllowed);
        }

        public static IEnumerable<UserGroup> GetGroupsForUser(UserGroupSearchCriteria sc, bool isOperationModeHosted)
        {
            // IsAdmin from the criteria both widens the query and becomes each group's
            // IsGWAAccessAllowed.
            return Read(sc.TokenId, sc.IsAdmin || SeesAll(sc.UserCategory), sc.GroupId, sc.GroupName, sc.GroupType, sc.IsAdmin);
        }

        public static UserGroup GetGroupById(int tokenId, UserCategoryEnum category, Guid groupId, bool isGWAAccessAllowed)
        {
            // Null when the user cannot see the group or it does not exist.
            return Read(tokenId, SeesAll(category), groupId, null, 0, isGWAAccessAllowed).FirstOrDefault();
        }

        /// <summary>The number of groups the user sees (GetGroupsForUser).</summary>
        public static int GetUserGroupCount(int tokenId, UserCategoryEnum category, bool isGWAAccessAllowed, bool isOperationModeHosted)
        {
            // Loads the full list just to count it.
            return GetGroupsForUser(tokenId, category, isGWAAccessAllowed, isOperationModeHosted).Count;
        }

        private static UserGroupCollection Read(int tokenId, bool all, Guid? groupId, string groupName, int groupType, bool isGWAAccessAllowed)
        {
            using (var dm = new PrxGroupDataManager())
            {
                // An empty name becomes null, so it does not act as a filter.
                var groups = dm.GetUserGroups(tokenId, all, groupId, string.IsNullOrEmpty(groupName) ? null : groupName, groupType);
                groups.ForEach(g => g.IsGWAAccessAllowed = isGWAAccessAllowed);
                // Must run before the using block ends, because it reuses dm.
                SetParents(dm, groups);
                return groups;
            }
        }
    }
}
