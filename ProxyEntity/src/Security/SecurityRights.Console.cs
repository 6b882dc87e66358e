/*
 * Adds to each rights class a constructor the console uses to build an entry from an account's
 * parts. The group, host, session and gateway classes pass their arguments to a base constructor.
 * The Wks*, HostAdmin, HostService, HostSettings and TSUsers classes instead chain to their own
 * overload, which takes no identity id. They then set IdentityId in the body, and the Wks* classes
 * also set AccountAuthority.
 */
using System;
using System.Security.AccessControl;
using Proxy.Common.Enums;

namespace Proxy.Entity.Security
{
    // Rights built by the console for an account: (mask, identity id, account name, id, authority,
    // type[, inheritance]); identity id -1 for an account the gateway has no identity for yet.

    public partial class GroupRights
    {
        /// <summary>
        /// Nothing here validates the arguments; they reach the base constructor in the same order
        /// they arrive.
        /// </summary>
        public GroupRights(int accessMask, int identityId, string accountName, string accountId, string accountAuthority, ProxyAccountType accountType, bool isInherited, Guid parentId, string parentName, PropagationType propagationType)
            : base(accessMask, identityId, accountName, accountId, accountAuthority, accountType, isInherited, parentId, parentName, propagationType) { }
    }

    public partial class HostRights
    {
        /// <summary>
        /// Wraps an existing SecurityAce; the base constructor alone decides how its fields are
        /// read.
        /// </summary>
        public HostRights(SecurityAce secAce) : base(secAce) { }

        /// <summary>
        /// The identity overload takes a name, SID and UPN name where the account overload takes an
        /// identity id and an authority.
        /// </summary>
        public HostRights(int accessMask, string identityName, string identitySid, string identityUPNName, ProxyAccountType identityType, bool isAceInherited, Guid parentId, string parentName, PropagationType propagationType)
            : base(accessMask, identityName, identitySid, identityUPNName, identityType, isAceInherited, parentId, parentName, propagationType) { }

        /// <summary>
        /// Same forwarding as GroupRights; the inheritance, parent and propagation values pass
        /// through untouched.
        /// </summary>
        public HostRights(int accessMask, int identityId, string accountName, string accountId, string accountAuthority, ProxyAccountType accountType, bool isInherited, Guid parentId, string parentName, PropagationType propagationType)
            : base(accessMask, identityId, accountName, accountId, accountAuthority, accountType, isInherited, parentId, parentName, propagationType) { }
    }

    public partial class SessionRights
    {
        public SessionRights(SecurityAce secAce) : base(secAce) { }

        public SessionRights(int accessMask, string identityName, string identitySid, string identityUPNName, ProxyAccountType identityType, bool isAceInherited, Guid parentId, string parentName, PropagationType propagationType)
            : base(accessMask, identityName, identitySid, identityUPNName, identityType, isAceInherited, parentId, parentName, propagationType) { }

        public SessionRights(int accessMask, int identityId, string accountName, string accountId, string accountAuthority, ProxyAccountType accountType, bool isInherited, Guid parentId, string parentName, PropagationType propagationType)
            : base(accessMask, identityId, accountName, accountId, accountAuthority, accountType, isInherited, parentId, parentName, propagationType) { }
    }

    public partial class GatewayDataRights
    {
        /// <summary>
        /// Gateway-level rights take only the six account values: no inheritance, parent or
        /// propagation arguments.
        /// </summary>
        public GatewayDataRights(int accessMask, int identityId, string accountName, string accountId, string accountAuthority, ProxyAccountType accountType)
            : base(accessMask, identityId, accountName, accountId, accountAuthority, accountType) { }
    }

    public partial class GatewayOperationRights
    {
        public GatewayOperationRights(int accessMask, int identityId, string accountName, string accountId, string accountAuthority, ProxyAccountType accountType)
            : base(accessMask, identityId, accountName, accountId, accountAuthority, accountType) { }
    }

    public partial class GatewaySettingsRights
    {
        public GatewaySettingsRights(int accessMask, int identityId, string accountName, string accountId, string accountAuthority, ProxyAccountType accountType)
            : base(accessMask, identityId, accountName, accountId, accountAuthority, accountType) { }
    }

    public partial class WksHostRights
    {
        /// <summary>
        /// Chains to this class's own overload with null in its fourth position and without the
        /// identity id or authority, then sets both in the body. The body runs after the chained
        /// constructor, so these two assignments win over anything that constructor stored in those
        /// properties.
        /// </summary>
        public WksHostRights(int accessMask, int identityId, string accountName, string accountId, string accountAuthority, ProxyAccountType accountType, bool isInherited, Guid parentId, string parentName, PropagationType propagationType)
            : this(accessMask, accountName, accountId, null, accountType, isInherited, parentId, parentName, propagationType)
        {
            IdentityId = identityId;
            AccountAuthority = accountAuthority;
        }
    }

    public partial class WksSessionRights
    {
        /// <summary>
        /// Same pattern as WksHostRights: chain with a null fourth argument, then set IdentityId
        /// and AccountAuthority.
        /// </summary>
        public WksSessionRights(int accessMask, int identityId, string accountName, string accountId, string accountAuthority, ProxyAccountType accountType, bool isInherited, Guid parentId, string parentName, PropagationType propagationType)
            : this(accessMask, accountName, accountId, null, accountType, isInherited, parentId, parentName, propagationType)
        {
            IdentityId = identityId;
            AccountAuthority = accountAuthority;
        }
    }

    public partial class HostAdminRights
    {
        /// <summary>
        /// Unlike the Wks* constructors, this one takes no accountAuthority, so AccountAuthority is
        /// whatever the chained overload leaves. The aceType and entryId arguments pass straight
        /// through.
        /// </summary>
        public HostAdminRights(int accessMask, int identityId, string accountName, string accountId, ProxyAccountType accountType, bool isInherited, Guid parentId, string parentName, PropagationType propagationType, AceType aceType, string entryId)
            : this(accessMask, accountName, accountId, null, accountType, isInherited, parentId, parentName, propagationType, aceType, entryId)
        {
            // Set after the chained constructor returns, because the overload it calls has no
            // identity-id parameter.
            IdentityId = identityId;
        }
    }

    public partial class HostServiceRights
    {
        /// <summary>
        /// Same pattern as HostAdminRights: chain with a null fourth argument, then set IdentityId.
        /// </summary>
        public HostServiceRights(int accessMask, int identityId, string accountName, string accountId, ProxyAccountType accountType, bool isInherited, Guid parentId, string parentName, PropagationType propagationType, AceType aceType, string entryId)
            : this(accessMask, accountName, accountId, null, accountType, isInherited, parentId, parentName, propagationType, aceType, entryId)
        {
            IdentityId = identityId;
        }
    }

    public partial class HostSettingsRights
    {
        /// <summary>
        /// Same pattern as HostAdminRights: chain with a null fourth argument, then set IdentityId.
        /// </summary>
        public HostSettingsRights(int accessMask, int identityId, string accountName, string accountId, ProxyAccountType accountType, bool isInherited, Guid parentId, string parentName, PropagationType propagationType, AceType aceType, string entryId)
            : this(accessMask, accountName, accountId, null, accountType, isInherited, parentId, parentName, propagationType, aceType, entryId)
        {
            IdentityId = identityId;
        }
    }

    public partial class TSUsersRights
    {
        /// <summary>
        /// Same pattern as HostAdminRights: chain with a null fourth argument, then set IdentityId.
        /// </summary>
        public TSUsersRights(int accessMask, int identityId, string accountName, string accountId, ProxyAccountType accountType, bool isInherited, Guid parentId, string parentName, PropagationType propagationType, AceType aceType, string entryId)
            : this(accessMask, accountName, accountId, null, accountType, isInherited, parentId, parentName, propagationType, aceType, entryId)
        {
            IdentityId = identityId;
        }
    }
}
