using System;
using System.Runtime.Serialization;
using System.Security.AccessControl;
using System.Security.Principal;
using Proxy.Common.Enums;

namespace Proxy.Entity.Security
{
    /// <summary>
    /// The console's view of a right: the account it names and how its entry is inherited, read
    /// from the ACE. A right built for an account gets an allow ACE for the account's SID, with
    /// the inheritance flags of its propagation; until its rights lists are parsed, SpecificRights
    /// holds one selected right per bit of the mask, so AccessMask reads that mask.
    /// </summary>
    public abstract partial class SecurityRights
    {
        private string m_SpecificRightsKey;

        protected SecurityRights(int accessMask, int identityId, string accountName, string accountId, string accountAuthority, ProxyAccountType accountType)
            : this(accessMask, identityId, accountName, accountId, accountAuthority, accountType, false, Guid.Empty, null, PropagationType.CurrentObject) { }

        protected SecurityRights(int accessMask, int identityId, string accountName, string accountId, string accountAuthority, ProxyAccountType accountType,
            bool isInherited, Guid parentId, string parentName, PropagationType propagationType)
            : this(AccountAce(accessMask, accountId, isInherited, propagationType))
        {
            SpecificRights = MaskRights(accessMask);
            IdentityId = identityId;
            UserName = accountName;
            UserSID = accountId;
            AccountAuthority = accountAuthority;
            AccountType = accountType;
            ParentId = parentId;
            ParentName = parentName;
        }

        public int IdentityId { get; set; }

        public string AccountName { get { return UserName; } set { UserName = value; } }

        /// <summary>The account's SID: the one set, else the ACE's.</summary>
        public string AccountId { get { return UserSID ?? ACE?.SecurityIdentifier.Value; } set { UserSID = value; } }

        public string AccountAuthority { get; set; }

        public ProxyAccountType AccountType { get; set; }

        public bool IsInherited { get { return ACE != null && ACE.IsInherited; } set { ACE = AccountAce(ACE.AccessMask, AccountId, value, PropagationType, ACE.AceType); } }

        /// <summary>No inheritance flags: this object only; inherit-only: its children; else both.</summary>
        public PropagationType PropagationType
        {
            get
            {
                if (ACE == null || ACE.InheritanceFlags == InheritanceFlags.None)
                    return PropagationType.CurrentObject;
                return (ACE.PropagationFlags & PropagationFlags.InheritOnly) != 0 ? PropagationType.ChildObjects : PropagationType.CurrentAndChildObjects;
            }
            set { ACE = AccountAce(ACE.AccessMask, AccountId, IsInherited, value, ACE.AceType); }
        }

        public Guid ParentId { get; set; }

        public string ParentName { get; set; }

        public string EntryId { get; set; }

        public DataState CurrentState { get { return DataState; } set { DataState = value; } }

        /// <summary>The rights list the entry's bits are named from: the gateway rights enum of its kind.</summary>
        public string SpecificRightsKey
        {
            get
            {
                return m_SpecificRightsKey ?? (this is GatewayDataRights ? "GatewayRights" : this is GatewaySettingsRights ? "SettingsRights"
                    : this is GatewayOperationRights ? "OperationRights" : GetType().Name);
            }
            set { m_SpecificRightsKey = value; }
        }

        public string GeneralRightsKey { get { return SpecificRightsKey + "General"; } }

        public int ComputedAccessMask { get { return AccessMask; } }

        /// <summary>Back to the mask of a new entry, 0x1, until the rights lists are parsed again.</summary>
        public void ResetAccessMaskToNew()
        {
            SpecificRights = MaskRights(0x1);
        }

        private static AccessRightCollecton MaskRights(int mask)
        {
            var rights = new AccessRightCollecton();
            for (int bit = 0; bit < 32; bit++)
            {
                if ((mask & (1 << bit)) != 0)
                    rights.Add(new AccessRight { BitMask = 1 << bit, IsSelected = true });
            }
            return rights;
        }

        private static CommonAce AccountAce(int accessMask, string accountId, bool isInherited, PropagationType propagationType, AceType aceType = AceType.AccessAllowed)
        {
            AceFlags flags = isInherited ? AceFlags.Inherited : AceFlags.None;
            if (propagationType != PropagationType.CurrentObject)
                flags |= AceFlags.ContainerInherit | AceFlags.ObjectInherit;
            if (propagationType == PropagationType.ChildObjects)
                flags |= AceFlags.InheritOnly;
            return new CommonAce(flags, aceType == AceType.AccessDenied ? AceQualifier.AccessDenied : AceQualifier.AccessAllowed, accessMask, new SecurityIdentifier(accountId), false, null);
        }
    }

    /// <summary>
    /// Rights read from a gateway entry or its values (the host-side rights): an ACE of the given
    /// type for the identity's SID, the mask as selected rights until the rights lists are parsed.
    /// </summary>
    public abstract partial class SecurityRights
    {
        protected SecurityRights(SecurityAce secAce)
            : this(secAce.AccessMask, secAce.IdentitySAMName, secAce.IdentitySid, secAce.IdentityUPNName, secAce.IdentityType, secAce.IsInherited, secAce.ParentId, secAce.ParentName, secAce.PropagatinType) { }

        protected SecurityRights(int accessMask, string identityName, string identitySid, string identityUPNName, ProxyAccountType identityType, bool isAceInherited, Guid parentId, string parentName, PropagationType propagationType)
            : this(accessMask, identityName, identitySid, identityUPNName, identityType, isAceInherited, parentId, parentName, propagationType, AceType.AccessAllowed, null) { }

        protected SecurityRights(int accessMask, string identityName, string identitySid, string identityUPNName, ProxyAccountType identityType, bool isAceInherited, Guid parentId, string parentName, PropagationType propagationType, AceType aceType, string entryId)
            : this(AccountAce(accessMask, identitySid, isAceInherited, propagationType, aceType))
        {
            SpecificRights = MaskRights(accessMask);
            UserName = identityName;
            UserSID = identitySid;
            IdentityUPNName = identityUPNName;
            AccountType = identityType;
            ParentId = parentId;
            ParentName = parentName;
            EntryId = entryId;
        }

        public string IdentityName { get { return UserName; } set { UserName = value; } }

        public string IdentityUPNName { get; set; }

        public ProxyAccountType IdentityType { get { return AccountType; } set { AccountType = value; } }

        /// <summary>"True|SID|{parent id}": entries inherited from different parents stay apart.</summary>
        [IgnoreDataMember]
        public string UniqueIdExt { get { return IsInherited.ToString() + "|" + UserSID + "|" + ParentId.ToString("B"); } }

        /// <summary>"True|SID|Allow": allow and deny entries of one account stay apart.</summary>
        [IgnoreDataMember]
        public string UniqueIdWithACE { get { return IsInherited.ToString() + "|" + UserSID + "|" + AceTypeText; } }
    }
}
