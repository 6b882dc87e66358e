using System;
using System.Collections.Generic;
using System.Linq;
using BrineLio.Core;
using Proxy.Common.Enums;
using Proxy.Data;
using Proxy.Entity.Web;

namespace BrineLio.Models
{
    /// <summary>The hosts page's group edits: folders of the console's group tree.</summary>
    public static partial class SessionUserGroupRepository
    {
        /// <summary>Parent id and name of each listed group (a parent the user does not see still names it).</summary>
        private static void SetParents(PrxGroupDataManager dm, UserGroupCollection groups)
        {
            var parents = dm.GetParentGroups();
            var names = groups.ToDictionary(g => g.GroupId, g => g.GroupName);
            foreach (var g in groups)
            {
                g.ParentGroupId = parents.TryGetValue(g.GroupId, out Guid? p) ? p : null;
                g.ParentGroupName = g.ParentGroupId.HasValue && names.TryGetValue(g.ParentGroupId.Value, out string n) ? n : null;
                g.HasChildren = parents.Values.Contains(g.GroupId);
            }
            SetMaxAccess(groups, parents);
        }

        /// <summary>The group the gateway holds that gives a group its rights: the group itself, else (a console folder) its nearest parent the gateway holds, else null.</summary>
        internal static Guid? GatewayGroup(GatewayContext context, Dictionary<Guid, Guid?> parents, Guid? id)
        {
            while (id.HasValue && !context.ProxyGatewayManager.HasGroup(id.Value))
                id = parents.TryGetValue(id.Value, out Guid? p) ? p : null;
            return id;
        }

        /// <summary>
        /// The signed-in user's rights on each group, from the session's gateway connection; a group the
        /// gateway does not hold (a console folder) has those of its nearest parent the gateway holds, else All Hosts'.
        /// </summary>
        private static void SetMaxAccess(UserGroupCollection groups, Dictionary<Guid, Guid?> parents)
        {
            var context = System.Web.HttpContext.Current?.Session?["GATEWAYCONTEXT"] as GatewayContext;
            if (context == null)
                return;
            foreach (var g in groups)
            {
                Guid? id = GatewayGroup(context, parents, g.GroupId);
                if (!id.HasValue && !context.ProxyGatewayManager.HasGroup(SessionRepository.AllHostId))
                    continue;
                var rights = context.SecurityManager.GetGroupPermissionForUser(id ?? SessionRepository.AllHostId, null, null, 0, null, 0, null);
                g.GroupMaxAccess = rights.GroupMaxAccess;
                g.HostMaxAccess = rights.HostMaxAccess;
                g.SessionMaxAccess = rights.SessionMaxAccess;
            }
        }

        public static Guid Insert(string groupName, string groupDescription, bool touch, Guid parentGroupId, GroupType groupType)
        {
            using (var dm = new PrxGroupDataManager())
                return dm.InsertConsoleGroup(groupName, groupDescription, Parent(parentGroupId), groupType);
        }

        /// <summary>parentGroupId: the new parent ("" or a system group: the root); touch marks the group modified now.</summary>
        public static void Update(Guid groupId, string groupName, string groupDescription, bool touch, string parentGroupId, bool sticky)
        {
            using (var dm = new PrxGroupDataManager())
                dm.UpdateConsoleGroup(groupId, groupName, groupDescription,
                    Guid.TryParse(parentGroupId, out Guid parent) ? Parent(parent) : null, sticky, touch);
        }

        public static void Delete(Guid groupId)
        {
            using (var dm = new PrxGroupDataManager())
                dm.DeleteConsoleGroup(groupId);
        }

        /// <summary>Groups whose name holds the text, without the group exceptGroupId and (when excludeSystem) the system groups.</summary>
        public static IEnumerable<UserGroup> GetGroupsByName(string text, Guid? exceptGroupId, int tokenId, UserCategoryEnum category, bool isGWAAccessAllowed, bool isOperationModeHosted, bool excludeSystem)
        {
            return Read(tokenId, SeesAll(category) || isGWAAccessAllowed, null, text, 0, isGWAAccessAllowed)
                .Where(g => g.GroupId != exceptGroupId && !(excludeSystem && g.IsGroupTypeSystem)).ToList();
        }

        /// <summary>All Hosts, My Hosts, the unmanaged group and Guid.Empty stand for the root of the tree.</summary>
        private static Guid? Parent(Guid id) =>
            id == Guid.Empty || id == SessionRepository.AllHostId || id == SessionRepository.MyHostId || id == SessionRepository.UnmanagedGroupId ? (Guid?)null : id;
    }
}
