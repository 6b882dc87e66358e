using System.Security.AccessControl;
using Proxy.Common.Enums;

namespace Proxy.Entity.Security
{
    /// <summary>
    /// Access rights and security descriptor that control automatic recording.
    /// </summary>
    public class AutoRecordingSecurity : ProxySecurity
    {
        /// <summary>
        /// Base set of Auto recording access rights
        /// </summary>
        public AccessRightCollecton AutoRecordingSpecificRightsBase { get; set; }
        public AccessRightCollecton AutoRecordingGeneralRightsBase { get; set; }

        public AutoRecordingRightsCollection AutoRecordingRights { get; set; }

        /// <summary>
        /// Auto Recording Security Descriptor
        /// </summary>
        public CommonSecurityDescriptor AutoRecordingSecurityDescriptor { get; set; }

        /// <summary>
        /// Data State
        /// </summary>
        public DataState DataState { get; set; }
        
        /// <summary>
        /// Auto Recording Selected Access Mask
        /// </summary>
        public int AutoRecordingAccessMask { get; set; }

        /// <summary>
        /// Used to indicate if the user has the right to view auto recording permissions
        /// </summary>
        public bool ViewAutoRecordingPermissions { get; set; }

        /// <summary>
        /// Used to indicate if the user has the right to edit auto recording permissions
        /// </summary>
        public bool EditAutoRecordingPermissions { get; set; }


        /// <summary>
        /// Parses the binary descriptor as a container, directory-object descriptor starting at
        /// offset 0. Null input leaves the descriptor null. Malformed bytes throw from the parser.
        /// </summary>
        public AutoRecordingSecurity(byte[] autoRecSec)
        {
            this.AutoRecordingSecurityDescriptor = (autoRecSec == null) ? null :
                new CommonSecurityDescriptor(true, true, autoRecSec, 0);

            // Starts with an empty rights list, which callers fill from the descriptor's entries.
            this.AutoRecordingRights = new AutoRecordingRightsCollection();

            this.DataState = DataState.None;
        }
        
        /// <summary>
        /// Mask-only form. The descriptor, base rights and rights list stay null here, so callers
        /// must not enumerate AutoRecordingRights.
        /// </summary>
        public AutoRecordingSecurity(int autoRecAccesssMask)
        {
            this.AutoRecordingAccessMask = autoRecAccesssMask;
            this.DataState = DataState.None;
        }
    }
}
