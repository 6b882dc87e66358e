/*
 * Rights entry for the host settings object. Each constructor builds the entry through
 * SecurityRights: empty, from a SecurityAce, or from explicit identity, inheritance, parent,
 * propagation and ACE-type values. It then sets SpecificRightsKey to the name of
 * ProxySecurityType.HostSpecificSettingsRights.
 */
using System;
using System.Security.AccessControl;
using Proxy.Common.Enums;

namespace Proxy.Entity.Security
{
    /// <summary>
    /// User Rights on "host settings" object
    /// </summary>
    public partial class HostSettingsRights : SecurityRights
    {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public HostSettingsRights()
            : base()
        {
            // This runs after the base constructor, so it replaces any key the base assigned.
            SpecificRightsKey = ProxySecurityType.HostSpecificSettingsRights.ToString();
        }

        /// <summary>
        /// Construct with Ace 
        /// </summary>
        public HostSettingsRights(SecurityAce secAce)
            : base(secAce)
        {
            SpecificRightsKey = ProxySecurityType.HostSpecificSettingsRights.ToString();
        }

        /// <summary>
        /// Construct
        /// </summary>
        public HostSettingsRights(int maxAccess, string identityName, string identitySid, string idenntityUPNName,
            ProxyAccountType identityType, bool isAceInherited, Guid parentId, string parentName, PropagationType propagationType,
            AceType aceType, string entryId)
            : base(maxAccess, identityName, identitySid, idenntityUPNName, identityType, isAceInherited, parentId, parentName, propagationType, aceType, entryId)
        {
            // All eleven arguments go straight to the base; only the key is set here.
            SpecificRightsKey = ProxySecurityType.HostSpecificSettingsRights.ToString();
        }
    }
}
