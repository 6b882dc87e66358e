/*
 * Gives the security row classes account-style properties. Where a row already holds a user name,
 * SID or identity type, the Account* property is only an alias over it. The identity id,
 * authority, inheritance, parent, propagation and recording values are stored as properties of
 * their own.
 */
using System;
using Proxy.Common.Enums;

namespace Proxy.Entity.Web
{
    // The console's account names on the security rows: the account is the row's user (name, SID).

    public partial class ProxyGroupSecurity
    {
        public int IdentityId { get; set; }
        /// <summary>
        /// No storage of its own: setting AccountName sets UserName, so the two can never differ.
        /// </summary>
        public string AccountName { get { return UserName; } set { UserName = value; } }
        public string AccountId { get { return UserSID; } set { UserSID = value; } }
        public string AccountAuthority { get; set; }
        public ProxyAccountType AccountType { get; set; }
        public bool IsInherited { get; set; }
        /// <summary>
        /// Nullable, unlike IsInherited; nothing here links the two, so a caller must not assume a
        /// parent exists when IsInherited is true.
        /// </summary>
        public Guid? ParentId { get; set; }
        public string ParentName { get; set; }
        public PropagationType PropagationType { get; set; }
        public bool IsRecordingSupported { get; set; }
    }

    public partial class ProxyHostSecurity
    {
        public int IdentityId { get; set; }
        public string AccountName { get { return UserName; } set { UserName = value; } }
        public string AccountId { get { return UserSID; } set { UserSID = value; } }
        public string AccountAuthority { get; set; }
        public ProxyAccountType AccountType { get; set; }
        public bool IsInherited { get; set; }
        public Guid? ParentId { get; set; }
        public string ParentName { get; set; }
        public bool IsRecordingSupported { get; set; }
    }

    public partial class ProxyRemoteHostSecurity
    {
        /// <summary>
        /// Here AccountName and AccountType alias IdentityName and IdentityType, not UserName as on
        /// the group and host rows.
        /// </summary>
        public string AccountName { get { return IdentityName; } set { IdentityName = value; } }
        public string AccountId { get { return UserSID; } set { UserSID = value; } }
        public ProxyAccountType AccountType { get { return IdentityType; } set { IdentityType = value; } }
    }

    public partial class ProxyTSUsersSecurity
    {
        public string AccountName { get { return IdentityName; } set { IdentityName = value; } }
        public string AccountId { get { return UserSID; } set { UserSID = value; } }
        public ProxyAccountType AccountType { get { return IdentityType; } set { IdentityType = value; } }
    }
}
