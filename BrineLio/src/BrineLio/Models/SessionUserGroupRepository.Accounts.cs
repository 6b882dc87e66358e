/*
 * Loads a group's security descriptors from the gateway and prepares every entry for the rights
 * editor. It also wraps a single visible group as a sequence and switches a group's permission
 * inheritance in the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Proxy.Common.Enums;
using Proxy.Entity.Security;
using Proxy.Entity.Web;

namespace BrineLio.Models
{
    public static partial class SessionUserGroupRepository
    {
        /// <summary>The group's three descriptors from the gateway, each entry's rights parsed for the editor.</summary>
        public static GroupSecurity GetGroupSecurity(Guid groupId, string locale)
        {
            var sm = SessionConfigurationRepository.SecurityManager;
            GroupSecurity gs = sm.GetGroupSecurity(groupId);
            // The group, host and session entries are run through SessionUserHostRepository.Parse
            // in one pass. The group's id is passed as the parent, so each inherited entry gets
            // ParentId set to this group.
            foreach (SecurityRights r in gs.GroupRights.Cast<SecurityRights>().Concat(gs.HostRights).Concat(gs.SessionRights))
                SessionUserHostRepository.Parse(sm, r, groupId, locale);
            return gs;
        }

        /// <summary>The group when the user sees it (none or one).</summary>
        public static IEnumerable<UserGroup> GetGroups(int tokenId, UserCategoryEnum category, Guid groupId, bool isGWAAccessAllowed, bool isOperationModeHosted)
        {
            UserGroup group = GetGroupById(tokenId, category, groupId, isGWAAccessAllowed);
            // Yields an empty array when GetGroupById finds nothing the user can see, so callers
            // never get null.
            return group == null ? new UserGroup[0] : new[] { group };
        }

        public static void ToggleInheritence(Guid groupId, bool inherit)
        {
            // This writes to the database only, through PrxGroupDataManager; nothing is sent to
            // the gateway here.
            using (var dm = new Proxy.Data.PrxGroupDataManager())
                dm.SetInheritPermissions(groupId, inherit);
        }
    }
}
