using System.Security.AccessControl;
using System.Security.Principal;
using Proxy.Common.Enums;

namespace Proxy.Entity.Security
{
    /// <summary>
    /// Host Bag
    /// </summary>
    public partial class HostSecurity : ProxySecurity
    {
        /// <summary>
        /// Max Session Access Mask
        /// </summary>
        public int SessionAccessMask { get; set; }

        /// <summary>
        /// Max Host Access Mask
        /// </summary>
        public int HostAccessMask { get; set; }

        /// <summary>
        /// Host Specific Rights
        /// </summary>
        public AccessRightCollecton HostSpecificRightsBase { get; set; }

        /// <summary>
        /// Host General Rights
        /// </summary>
        public AccessRightCollecton HostGeneralRightsBase { get; set; }

        /// <summary>
        /// Session Specifc Rights
        /// </summary>
        public AccessRightCollecton SessionSpecificRightsBase { get; set; }

        /// <summary>
        /// Session General rights
        /// </summary>
        public AccessRightCollecton SessionGeneralRightsBase { get; set; }

        /// <summary>
        /// Host Security Descriptor
        /// </summary>
        public CommonSecurityDescriptor HostSecurityDescriptor { get; set; }

        /// <summary>
        /// Session Security Descriptor
        /// </summary>
        public CommonSecurityDescriptor SessionSecurityDescriptor { get; set; }

        /// <summary>
        /// Collection of Session Rights
        /// </summary>
        public SessionRightsCollection SessionRights { get; private set; }

        /// <summary>
        /// Collection of Host Rights
        /// </summary>
        public HostRightsCollection HostRights { get; private set; }

        /// <summary>
        /// DataState
        /// </summary>
        public DataState DataState { get; set; }

        /// <summary>
        /// Two-descriptor counterpart of GroupSecurity: host and session only. A null array leaves
        /// the matching descriptor null.
        /// </summary>
        public HostSecurity(byte[] hostSec, byte[] sessionSec)
        {
            // A malformed array throws here. The host descriptor is parsed before the session one,
            // so a bad session array still fails the whole constructor.
            this.HostSecurityDescriptor = hostSec == null ? null : new CommonSecurityDescriptor(true, true, hostSec, 0);
            this.SessionSecurityDescriptor = sessionSec == null ? null : new CommonSecurityDescriptor(true, true, sessionSec, 0);

            // The rights collections start empty; filling them from the descriptors is left to the
            // caller.
            this.HostRights = new Security.HostRightsCollection();
            this.SessionRights = new Security.SessionRightsCollection();
            this.DataState = Proxy.Common.Enums.DataState.OK;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public HostSecurity(int hostAccessMask, int sessionAccessMask)
        {
            // The mask-only path leaves both descriptors and both rights collections null.
            // HostRights and SessionRights cannot be assigned afterwards from outside.
            this.HostAccessMask = hostAccessMask;
            this.SessionAccessMask = sessionAccessMask;
            this.DataState = Proxy.Common.Enums.DataState.OK;
        }
    }
}
