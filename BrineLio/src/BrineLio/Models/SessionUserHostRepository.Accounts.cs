/*
 * Loads a host's host and session descriptors from the gateway and prepares each entry for the
 * rights editor through Parse. Parse is shared with the group code. It also switches a host's
 * permission inheritance in the database.
 */
using System;
using System.Linq;
using Proxy.Common.Enums;
using Proxy.Entity.Security;
using Proxy.Security;

namespace BrineLio.Models
{
    public static partial class SessionUserHostRepository
    {
        /// <summary>The host's descriptors from the gateway, each entry's rights parsed for the editor.</summary>
        public static HostSecurity GetHostSecurity(string hostKey, string locale)
        {
            var sm = SessionConfigurationRepository.SecurityManager;
            HostSecurity hs = sm.GetHostSecurity(hostKey);
            foreach (SecurityRights r in hs.HostRights.Cast<SecurityRights>().Concat(hs.SessionRights))
                Parse(sm, r, Guid.Empty, locale);
            return hs;
        }

        internal static void Parse(ProxySecurityManager sm, SecurityRights r, Guid parentId, string locale)
        {
            // The mask is read once, and all three texts below are derived from it.
            int mask = r.CurrentMask;
            if (r.IsInherited)
                r.ParentId = parentId;
            // Fills the name from the ACE's SID only when the gateway gave none.
            r.AccountName = r.AccountName ?? Proxy.Common.Utils.TransformUtils.UserSIDToName(r.ACE.SecurityIdentifier);
            r.UserSID = r.AccountId;   // the entry's SID names it (UniqueId, UniqueIdExt)
            r.SpecificRights = sm.ParseAccessRights(r.SpecificRightsKey, mask, null, locale);
            // Parsed after the specific rights, and given the specific key in addition to the
            // general one.
            r.GeneralRights = sm.ParseAccessRights(r.GeneralRightsKey, mask, r.SpecificRightsKey, locale);
            // A zero mask yields empty text, which Text in the accounts page then leaves out of
            // the display.
            r.PermissionString = mask == 0 ? string.Empty : sm.GetPermissionText(mask, r.GeneralRightsKey, locale);
            r.CurrentState = DataState.OK;
        }

        public static void ToggleInheritence(Guid hostId, bool inherit)
        {
            // This writes to the database only, through PrxHostDataManager.
            using (var dm = new Proxy.Data.PrxHostDataManager())
                dm.SetInheritPermissions(hostId, inherit);
        }
    }
}
