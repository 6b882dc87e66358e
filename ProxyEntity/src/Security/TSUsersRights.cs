/*
 * Rights entry for the host sessions object. Each constructor builds the entry through
 * SecurityRights: empty, from a SecurityAce, or from explicit identity, inheritance, parent,
 * propagation and ACE-type values. It then sets SpecificRightsKey to the name of
 * ProxySecurityType.SessionSpecificViewRights.
 */
using System;
using System.Security.AccessControl;
using Proxy.Common.Enums;

namespace Proxy.Entity.Security
{
    /// <summary>
    /// User Rights on "host sessions" object
    /// </summary>
    public partial class TSUsersRights : SecurityRights
    {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public TSUsersRights()
            : base()
        {
            // This runs after the base constructor, so it replaces any key the base assigned.
            SpecificRightsKey = ProxySecurityType.SessionSpecificViewRights.ToString();
        }

        /// <summary>
        /// Construct with Ace 
        /// </summary>
        public TSUsersRights(SecurityAce secAce)
            : base(secAce)
        {
            SpecificRightsKey = ProxySecurityType.SessionSpecificViewRights.ToString();
        }

        /// <summary>
        /// Construct
        /// </summary>
        public TSUsersRights(int maxAccess, string identityName, string identitySid, string idenntityUPNName,
            ProxyAccountType identityType, bool isAceInherited, Guid parentId, string parentName, PropagationType propagationType,
            AceType aceType, string entryId)
            : base(maxAccess, identityName, identitySid, idenntityUPNName, identityType, isAceInherited, parentId, parentName, propagationType, aceType, entryId)
        {
            // All eleven arguments go straight to the base; only the key is set here.
            SpecificRightsKey = ProxySecurityType.SessionSpecificViewRights.ToString();
        }
    }
}
