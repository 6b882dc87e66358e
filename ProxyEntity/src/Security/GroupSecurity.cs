using System.Security.AccessControl;
using System.Security.Principal;
using Proxy.Common.Enums;

namespace Proxy.Entity.Security
{
    /// <summary>
    /// Group Bag
    /// </summary>
    public partial class GroupSecurity : ProxySecurity
    {
        /// <summary>
        /// Max Access Mask
        /// </summary>
        public int GroupAccessMask { get; set; }

        /// <summary>
        /// Max Session Access Mask
        /// </summary>
        public int SessionAccessMask { get; set; }

        /// <summary>
        /// Max Host Access Mask
        /// </summary>
        public int HostAccessMask { get; set; }

        /// <summary>
        /// Group Specific Rights
        /// </summary>
        public AccessRightCollecton GroupSpecificRightsBase { get; set; }

        /// <summary>
        /// Group General Rights
        /// </summary>
        public AccessRightCollecton GroupGeneralRightsBase { get; set; }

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
        /// Group Security Descriptor
        /// </summary>
        public CommonSecurityDescriptor GroupSecurityDescriptor { get; set; }

        /// <summary>
        /// Host Security Descriptor
        /// </summary>
        public CommonSecurityDescriptor HostSecurityDescriptor { get; set; }

        /// <summary>
        /// Session Security Descriptor
        /// </summary>
        public CommonSecurityDescriptor SessionSecurityDescriptor { get; set; }

        /// <summary>
        /// Collection of Group Rights
        /// </summary>
        public GroupRightsCollection GroupRights { get; private set; }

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
        /// Parses up to three binary descriptors, one each for group, host and session. A null
        /// array leaves that descriptor null rather than throwing, so readers must null-check each
        /// descriptor separately.
        /// </summary>
        public GroupSecurity(byte[] groupSec, byte[] hostSec, byte[] sessionSec)
        {
            // The two true flags mark the descriptor as a container whose DACL is directory-style,
            // and parsing starts at offset 0. A malformed byte array throws from the
            // CommonSecurityDescriptor constructor, so no GroupSecurity is created.
            this.GroupSecurityDescriptor = groupSec == null ? null : new CommonSecurityDescriptor(true, true, groupSec, 0);
            this.HostSecurityDescriptor = hostSec == null ? null : new CommonSecurityDescriptor(true, true, hostSec, 0);
            this.SessionSecurityDescriptor = sessionSec == null ? null : new CommonSecurityDescriptor(true, true, sessionSec, 0);

            // The rights collections start empty even when a descriptor was parsed; nothing here
            // turns the descriptor's ACEs into rights entries.
            this.GroupRights = new Security.GroupRightsCollection();
            this.HostRights = new Security.HostRightsCollection();
            this.SessionRights = new Security.SessionRightsCollection();
            // OK is set after all three parses, so an object that exists never holds a partly
            // parsed state.
            this.DataState = Proxy.Common.Enums.DataState.OK;
        }

        /// <summary>
        /// This mask-only constructor parses no descriptors and never creates the rights
        /// collections. GroupRights, HostRights and SessionRights stay null, and their setters are
        /// private, so callers must not add to them on an object built this way.
        /// </summary>
        public GroupSecurity(int groupAccesssMask, int sessionAccessMask, int hostAccessMask)
        {
            this.GroupAccessMask = groupAccesssMask;
            this.SessionAccessMask = sessionAccessMask;
            this.HostAccessMask = hostAccessMask;
            this.DataState = Proxy.Common.Enums.DataState.OK;
        }
    }
}
