/*
 * Adds the editors' extra row members to the security rows, plus the inheritance test on
 * GroupSecurity and HostSecurity. The masks and display text are computed from the row's rights or
 * type on each read, so they follow later changes without being stored.
 */
using System.Security.AccessControl;
using Proxy.Common.Enums;

namespace Proxy.Entity.Web
{
    /// <summary>The console's permission editors: an entry opened read-only, its masks for sorting, and the account it names.</summary>
    public partial class ProxyGatewaySecurity
    {
        public int IdentityId { get; set; }
        public string AccountId { get { return UserSID; } set { UserSID = value; } }
        public string AccountName { get { return UserName; } set { UserName = value; } }
        public string AccountAuthority { get; set; }
        public ProxyAccountType AccountType { get; set; }
        /// <summary>
        /// The enum member's name, or its number when the value has no name.
        /// </summary>
        public string AccountTypeDisplay { get { return AccountType.ToString(); } }
        public bool IsReadOnly { get; set; }
    }

    public partial class ProxyGroupSecurity
    {
        public bool IsReadOnly { get; set; }
        public string GroupName { get; set; }
        /// <summary>
        /// A row without group rights reads as mask 0, so it sorts with rows that grant nothing;
        /// the session and host masks work the same way.
        /// </summary>
        public int GroupAccesMask { get { return GroupRights?.AccessMask ?? 0; } }
        public int SessionAccesMask { get { return SessionRights?.AccessMask ?? 0; } }
        public int HostAccesMask { get { return HostRights?.AccessMask ?? 0; } }
    }

    public partial class ProxyHostSecurity
    {
        public bool IsReadOnly { get; set; }
        public string StationName { get; set; }
        /// <summary>
        /// Same null-to-0 rule as the group row's masks.
        /// </summary>
        public int SessionAccesMask { get { return SessionRights?.AccessMask ?? 0; } }
        public int HostAccesMask { get { return HostRights?.AccessMask ?? 0; } }
    }

    public partial class ProxySecurityView2
    {
        public int IdentityId { get; set; }
        public string AccountId { get { return UserSID; } set { UserSID = value; } }
        public string AccountName { get { return UserName; } set { UserName = value; } }
        public ProxyAccountType AccountType { get; set; }
        public string AccountImage { get; set; }
    }

    public partial class GroupSecurityView
    {
        public string GroupName { get; set; }
    }

    public partial class HostSecurityView
    {
        public string HostName { get; set; }
        public bool IsRecordingSupported { get; set; }
    }
}

namespace Proxy.Entity.Security
{
    /// <summary>An object inherits its parent's entries while its DACL is not protected.</summary>
    public partial class GroupSecurity
    {
        public bool InheritPermissions
        {
            // No descriptor counts as inheriting. With a descriptor, only the
            // DiscretionaryAclProtected bit decides; other control flags are ignored.
            get { return GroupSecurityDescriptor == null || (GroupSecurityDescriptor.ControlFlags & ControlFlags.DiscretionaryAclProtected) == 0; }
        }
    }

    public partial class HostSecurity
    {
        public bool InheritPermissions
        {
            get { return HostSecurityDescriptor == null || (HostSecurityDescriptor.ControlFlags & ControlFlags.DiscretionaryAclProtected) == 0; }
        }
    }
}
