/*
 * Builds the group rows of an account's permissions page. It resolves the identity to an account
 * SID and reads every group in the database. For each group on the session's gateway it loads the
 * descriptors and keeps only that account's entries, then pages the rows in memory. Every group is
 * examined on each call, whatever page is asked for.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Proxy.Data;
using Proxy.Entity.Security;
using Proxy.Entity.Web;

namespace BrineLio.Models
{
    public static partial class SessionUserGroupRepository
    {
        /// <summary>
        /// A page of the groups holding entries of the identity's account (inherited: null all, false the group's own, true inherited ones),
        /// one row per group with the entries' rights text; sorted by the grid's members (mask columns by their rights).
        /// </summary>
        public static ProxyGroupSecurityCollection GetGroupSecurityForUser(int page, int pageSize, string orderBy, int identityId, bool? inherited, string locale, out int totalRows)
        {
            var rows = new List<ProxyGroupSecurity>();
            // Null when no account has this identity id; Of then matches nothing, so the result is
            // an empty page with totalRows from Page.
            string sid = AccountSid(identityId);
            UserGroupCollection groups;
            using (var dm = new PrxGroupDataManager())
                groups = dm.GetUserGroups(0, true, null, null, 0);
            var gateway = ((BrineLio.Core.GatewayContext)BrineLio.Core.PrxContext.Current.HttpContext.Session["GATEWAYCONTEXT"]).ProxyGatewayManager;
            // A console folder has no security on the gateway.
            foreach (UserGroup group in groups.Cast<UserGroup>().Where(g => gateway.HasGroup(g.GroupId)))
            {
                // One gateway call per group, and every entry is parsed, even in groups that end
                // up skipped.
                GroupSecurity gs = GetGroupSecurity(group.GroupId, locale);
                var g = Of(gs.GroupRights, sid, inherited);
                var h = Of(gs.HostRights, sid, inherited);
                var s = Of(gs.SessionRights, sid, inherited);
                // A group where the account holds no entry of any kind gets no row.
                if (g.Count + h.Count + s.Count == 0)
                    continue;
                rows.Add(new ProxyGroupSecurity
                {
                    GroupId = group.GroupId, GroupName = group.GroupName, UserSID = sid,
                    ParentName = groups.Cast<UserGroup>().FirstOrDefault(p => p.GroupId == group.ParentGroupId)?.GroupName,
                    GroupMaxAccess = Mask(g), HostMaxAccess = Mask(h), SessionMaxAccess = Mask(s),
                    GroupRightsDisplay = Text(g), HostRightsDisplay = Text(h), SessionRightsDisplay = Text(s),
                    ViewGroupPermissions = true, ViewHostPermissions = true, ViewSessionPermissions = true
                });
            }
            var result = new ProxyGroupSecurityCollection();
            // The extra names are passed to Page in pairs, each grid column name followed by a
            // member of the row.
            result.AddRange(SessionConfigurationRepository.Page(rows, orderBy, page, pageSize, out totalRows,
                "GroupAccessMask", "GroupMaxAccess", "HostAccessMask", "HostMaxAccess", "SessionAccessMask", "SessionMaxAccess"));
            return result;
        }

        internal static string AccountSid(int identityId)
        {
            using (var dm = new PrxAccountDataManager())
                return dm.GetAccountById(identityId).FirstOrDefault()?.AccountId;
        }

        /// <summary>
        /// The SID match ignores case. With inherited null both kinds are kept; true keeps only
        /// inherited entries and false only direct ones.
        /// </summary>
        internal static List<SecurityRights> Of(IEnumerable<SecurityRights> rights, string sid, bool? inherited) =>
            rights.Where(r => sid != null && string.Equals(r.AccountId, sid, StringComparison.OrdinalIgnoreCase) && (inherited == null || r.IsInherited == inherited)).ToList();

        /// <summary>
        /// ORs the entries' masks together: masks 0x1 and 0x4 give 0x5, and no entries gives 0.
        /// </summary>
        internal static int Mask(IEnumerable<SecurityRights> rights) => rights.Aggregate(0, (m, r) => m | r.CurrentMask);

        /// <summary>
        /// Drops empty texts and duplicates (case-sensitive), so "Read", "Read" and "Write" display
        /// as "Read, Write".
        /// </summary>
        internal static string Text(IEnumerable<SecurityRights> rights) =>
            string.Join(", ", rights.Select(r => r.PermissionString).Where(t => !string.IsNullOrEmpty(t)).Distinct());
    }
}
