using System;
using System.Security.AccessControl;
using Proxy.Common.Enums;

namespace Proxy.Entity.Security
{
    /// <summary>
    /// User Rights on "workstation session" object
    /// </summary>
    public partial class WksSessionRights : SessionRights
    {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public WksSessionRights()
            : base()
        {
            // The key marks this entry as a workstation session right.
            SpecificRightsKey = ProxySecurityType.WksSessionSpecificRights.ToString();
        }

        /// <summary>
        /// Construct with an entry of the host's descriptor
        /// </summary>
        public WksSessionRights(CommonAce ca)
            : base(ca)
        {
            SpecificRightsKey = ProxySecurityType.WksSessionSpecificRights.ToString();
        }

        /// <summary>
        /// Construct with Ace 
        /// </summary>
        public WksSessionRights(SecurityAce secAce)
            : base(secAce)
        {
            // Assigned after base(secAce), so it replaces any key the base sets.
            SpecificRightsKey = ProxySecurityType.WksSessionSpecificRights.ToString();
        }

        /// <summary>
        /// Construct
        /// </summary>
        public WksSessionRights(int maxAccess, string identityName, string identitySid, string idenntityUPNName, ProxyAccountType identityType, bool isAceInherited, Guid parentId, string parentName, PropagationType propagationType)
            : base(maxAccess, identityName, identitySid, idenntityUPNName, identityType, isAceInherited, parentId, parentName, propagationType)
        {
            // Nine-argument base overload; aceType and entryId are not passed.
            SpecificRightsKey = ProxySecurityType.WksSessionSpecificRights.ToString();
        }
    }
}
