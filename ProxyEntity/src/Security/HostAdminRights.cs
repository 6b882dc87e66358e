/*
 * Rights entry for the host advanced object. Each constructor lets SecurityRights fill the entry:
 * empty, from a SecurityAce, or from explicit identity, inheritance, parent, propagation and
 * ACE-type values. It then sets SpecificRightsKey to the name of
 * ProxySecurityType.HostSpecificAdminRights.
 */
using System;
using System.Security.AccessControl;
using Proxy.Common.Enums;

namespace Proxy.Entity.Security
{
    /// <summary>
    /// User Rights on "host advanced" object
    /// </summary>
    public partial class HostAdminRights : SecurityRights
    {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public HostAdminRights()
            : base()
        {
            // This runs after the base constructor, so it replaces any key the base assigned.
            SpecificRightsKey = ProxySecurityType.HostSpecificAdminRights.ToString();
        }

        /// <summary>
        /// Construct with Ace 
        /// </summary>
        public HostAdminRights(SecurityAce secAce)
            : base(secAce)
        {
            SpecificRightsKey = ProxySecurityType.HostSpecificAdminRights.ToString();
        }

        /// <summary>
        /// Construct
        /// </summary>
        public HostAdminRights(int maxAccess, string identityName, string identitySid, string idenntityUPNName,
            ProxyAccountType identityType, bool isAceInherited, Guid parentId, string parentName, PropagationType propagationType,
            AceType aceType, string entryId)
            : base(maxAccess, identityName, identitySid, idenntityUPNName, identityType, isAceInherited, parentId, parentName, propagationType, aceType, entryId)
        {
            // All eleven arguments go straight to the base; only the key is set here.
            SpecificRightsKey = ProxySecurityType.HostSpecificAdminRights.ToString();
        }
    }
}
