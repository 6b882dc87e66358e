using System;
using System.Security.AccessControl;
using Proxy.Common.Enums;

namespace Proxy.Entity.Security
{
    /// <summary>
    /// User Rights on "workstation host" object
    /// </summary>
    public partial class WksHostRights : HostRights
    {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public WksHostRights()
            : base()
        {
            // The key marks this entry as a workstation host right. The workstation constructors
            // take no aceType or entryId.
            SpecificRightsKey = ProxySecurityType.WksHostSpecificRights.ToString();
        }

        /// <summary>
        /// Construct with an entry of the host's descriptor
        /// </summary>
        public WksHostRights(CommonAce ca)
            : base(ca)
        {
            SpecificRightsKey = ProxySecurityType.WksHostSpecificRights.ToString();
        }

        /// <summary>
        /// Construct with Ace 
        /// </summary>
        public WksHostRights(SecurityAce secAce)
            : base(secAce)
        {
            // Assigned after base(secAce), so it replaces any key the base sets.
            SpecificRightsKey = ProxySecurityType.WksHostSpecificRights.ToString();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public WksHostRights(int maxAccess, string identityName, string identitySid, string idenntityUPNName, ProxyAccountType identityType, bool isAceInherited, Guid parentId, string parentName, PropagationType propagationType)
            : base(maxAccess, identityName, identitySid, idenntityUPNName, identityType, isAceInherited, parentId, parentName, propagationType)
        {
            // Nine-argument base overload; aceType and entryId are left to that overload's
            // behavior.
            SpecificRightsKey = ProxySecurityType.WksHostSpecificRights.ToString();
        }
    }
}
