/*
 * Answers two kinds of rights questions from one ProxyRightsList. The console's editors call
 * ParseAccessRights and GetPermissionText, which read only the list: they match each right's
 * RightTypeName, IsSpecific flag and BitMask against a mask through CheckPermission, and Display
 * makes the names readable. The per-object queries read the maxAccess masks of the GatewayManager
 * that owns a GatewayRightsList. Gateway() guards them, so they work only when the manager was
 * built from such a list, and only for that connection's account. Kind() maps the host-specific
 * keys onto the host and session rights before any lookup.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Proxy.Common.Enums;
using Proxy.Entity.Security;
using Proxy.Entity.Web;
using Proxy.SDK;

namespace Proxy.Security
{
    /// <summary>
    /// Rights of the signed-in user on the gateway's objects, and the rights lists behind the
    /// console's permission editors (which rights a mask holds, and its text).
    /// </summary>
    public partial class ProxySecurityManager
    {
        /// <summary>
        /// Every right the editors can list; ParseAccessRights and GetPermissionText filter it
        /// again on each call.
        /// </summary>
        private readonly ProxyRightsList m_Rights;
        /// <summary>
        /// Null unless the rights list is a GatewayRightsList, in which case every per-object query
        /// throws from Gateway().
        /// </summary>
        private readonly GatewayManager m_Gateway;

        /// <summary>A GatewayManager's rights list brings its connection: the rights asked for are the signed-in user's there.</summary>
        public ProxySecurityManager(ProxyRightsList rights)
        {
            m_Rights = rights;
            m_Gateway = (rights as GatewayRightsList)?.Owner;
        }

        /// <summary>True when the mask holds every bit of the right.</summary>
        public bool CheckPermission(int right, int maxAccess)
        {
            // A right of 0 always passes, which is why the callers drop zero masks. Example: right
            // 6 against mask 7 gives 6 == 6, true; against mask 5 it gives 4, false.
            return (maxAccess & right) == right;
        }

        /// <summary>
        /// The rights of one kind ("GatewayRights", or "GatewayRightsGeneral" for the general
        /// sets), selected where the mask holds all their bits; a general right lists the specific
        /// rights of specificKey it is made of.
        /// </summary>
        public AccessRightCollecton ParseAccessRights(string rightsKey, int accessMask, string specificKey, string locale)
        {
            // Example: "GatewayRightsGeneral" gives general true and kind "GatewayRights", so only
            // rights with IsSpecific false are listed; "GatewayRights" lists the specific ones
            // instead.
            bool general = rightsKey.EndsWith("General");
            string kind = Kind(general ? rightsKey.Substring(0, rightsKey.Length - "General".Length) : rightsKey);
            // With no specificKey, the dependent rights come from the same kind as the general
            // right.
            specificKey = specificKey == null ? null : Kind(specificKey);
            var result = new AccessRightCollecton();
            foreach (var item in m_Rights.Where(r => r.RightTypeName == kind && r.IsSpecific != general && r.BitMask != 0))
            {
                var right = new AccessRight { RightName = item.RightName, RightNameDisplay = Display(item.RightName), BitMask = item.BitMask, IsSelected = CheckPermission(item.BitMask, accessMask) };
                if (general)
                {
                    right.DependentRights = new DependentRightCollecton();
                    // A specific right belongs to the general one when all its bits lie inside the
                    // general mask. With general 7, specific rights 1, 2 and 4 qualify and 8 does
                    // not. Dependents take the general right's IsSelected and don't test their own
                    // bits.
                    foreach (var part in m_Rights.Where(r => r.RightTypeName == (specificKey ?? kind) && r.IsSpecific && (r.BitMask & item.BitMask) == r.BitMask))
                        right.DependentRights.Add(new DependentRight { RightName = part.RightName, RightNameDisplay = Display(part.RightName), BitMask = part.BitMask, IsSelected = right.IsSelected });
                }
                result.Add(right);
            }
            return result;
        }

        /// <summary>The general rights the mask holds whole, largest first, else "Special"; "None" for 0.</summary>
        public string GetPermissionText(int accessMask, string generalRightsKey, string locale)
        {
            // A zero mask returns before any lookup, so no list entry is consulted.
            if (accessMask == 0)
                return "None";
            string kind = Kind(generalRightsKey.EndsWith("General") ? generalRightsKey.Substring(0, generalRightsKey.Length - "General".Length) : generalRightsKey);
            // Keeps the general rights whose bits the mask holds whole, largest mask first.
            var whole = m_Rights.Where(r => r.RightTypeName == kind && !r.IsSpecific && r.BitMask != 0 && CheckPermission(r.BitMask, accessMask))
                .OrderByDescending(r => r.BitMask).ToList();
            var exact = whole.FirstOrDefault(r => r.BitMask == accessMask);
            // Example with general rights of masks 1 and 3: mask 3 matches exactly and returns
            // that name alone. Mask 7 holds both but matches neither, so it returns the name for 3
            // plus ", Special". Mask 4 holds neither and returns "Special".
            return exact != null ? Display(exact.RightName) : whole.Count > 0 ? Display(whole[0].RightName) + ", Special" : "Special";
        }

        /// <summary>A host's own entries (WksHostSpecificRights, WksSessionSpecificRights) are named from the host and session rights.</summary>
        private static string Kind(string key) => Regex.Replace(key, "^Wks(Host|Session)SpecificRights$", "$1Rights");

        /// <summary>"gatewayViewInformationGeneral" reads "View Information".</summary>
        protected static string Display(string rightName)
        {
            // The lookahead strips a prefix only when a capital letter follows, so a bare "group"
            // stays whole; both spellings of autoRecording are listed. The last pass puts a space
            // before each capital that follows a lower-case letter.
            string name = Regex.Replace(rightName, "^(gateway|settings|operation|group|host|session|autoRecording|autorecording)(?=[A-Z])", "");
            name = Regex.Replace(name, "General$", "");
            return Regex.Replace(name, "(?<=[a-z])(?=[A-Z])", " ").Trim();
        }

        /// <summary>The signed-in account's rights on the gateway's data, settings and operation security.</summary>
        public GatewayAccessPermission GetGatewayPermission(string accountName, string accountId, int userCategory, int tokenId, int identityId)
        {
            // Throws unless a gateway connection exists and accountId is either null or that
            // connection's account.
            GatewayManager gateway = Gateway(accountId);
            return new GatewayAccessPermission
            {
                DataMaxAccess = gateway.DataSecurity.maxAccess,
                SettingMaxAccess = gateway.SettingsSecurity.maxAccess,
                OperationMaxAccess = gateway.OperationSecurity.maxAccess,
            };
        }

        /// <summary>
        /// Reads the group's own, host and session maxAccess masks from the connected gateway and
        /// wraps each in a rights object with PropagationType.CurrentObject. The account named in
        /// the results is always the connection's, whatever accountName holds.
        /// </summary>
        public ProxyGroupSecurity GetGroupPermissionForUser(Guid groupId, string accountName, string accountId, int userCategory, int? tokenId, int identityId, string authority)
        {
            var group = Gateway(accountId).FindGroup(groupId);
            return new ProxyGroupSecurity
            {
                GroupId = groupId,
                UserSID = m_Gateway.AccountId,
                UserName = m_Gateway.AccountName,
                GroupMaxAccess = group.security.maxAccess,
                HostMaxAccess = group.hostSecurity.maxAccess,
                SessionMaxAccess = group.sessionSecurity.maxAccess,
                GroupRights = new GroupRights(group.security.maxAccess, identityId, m_Gateway.AccountName, m_Gateway.AccountId, authority, ProxyAccountType.User, false, groupId, group.groupName, PropagationType.CurrentObject),
                HostRights = new HostRights(group.hostSecurity.maxAccess, identityId, m_Gateway.AccountName, m_Gateway.AccountId, authority, ProxyAccountType.User, false, groupId, group.groupName, PropagationType.CurrentObject),
                SessionRights = new SessionRights(group.sessionSecurity.maxAccess, identityId, m_Gateway.AccountName, m_Gateway.AccountId, authority, ProxyAccountType.User, false, groupId, group.groupName, PropagationType.CurrentObject),
            };
        }

        /// <summary>
        /// Works like the group query, but for one host; its rights carry Guid.Empty and a null
        /// group name.
        /// </summary>
        public ProxyHostSecurity GetHostPermissionForUser(string hostKey, string accountName, string accountId, int userCategory, int? tokenId, int identityId, string authority)
        {
            var host = Gateway(accountId).FindHost(hostKey);
            return new ProxyHostSecurity
            {
                HostKey = hostKey,
                UserSID = m_Gateway.AccountId,
                UserName = m_Gateway.AccountName,
                HostMaxAccess = host.security.maxAccess,
                SessionMaxAccess = host.sessionSecurity.maxAccess,
                HostRights = new HostRights(host.security.maxAccess, identityId, m_Gateway.AccountName, m_Gateway.AccountId, authority, ProxyAccountType.User, false, Guid.Empty, null, PropagationType.CurrentObject),
                SessionRights = new SessionRights(host.sessionSecurity.maxAccess, identityId, m_Gateway.AccountName, m_Gateway.AccountId, authority, ProxyAccountType.User, false, Guid.Empty, null, PropagationType.CurrentObject),
            };
        }

        private GatewayManager Gateway(string accountId)
        {
            if (m_Gateway == null)
                throw new InvalidOperationException("This security manager has no gateway connection.");
            // The comparison ignores letter case, and a null accountId skips it.
            if (accountId != null && !string.Equals(accountId, m_Gateway.AccountId, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Rights are known only for the account connected to the gateway.", nameof(accountId));
            return m_Gateway;
        }
    }
}
