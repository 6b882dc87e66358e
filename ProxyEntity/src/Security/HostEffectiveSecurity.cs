using System.Security.AccessControl;

namespace Proxy.Entity.Security
{
    /// <summary>
    /// Host Effective Security
    /// </summary>
    public class HostEffectiveSecurity : ProxySecurity
    {
        /// <summary>
        /// Max Host Access Mask
        /// </summary>
        public int EffectiveAccessMask { get; set; }

        /// <summary>
        /// Max Session Access Mask
        /// </summary>
        public int SessionEffectiveAccessMask { get; set; }

        /// <summary>
        /// Host Specific Effective Rights
        /// </summary>
        public AccessRightCollecton EffectiveSpecificRightsBase { get; set; }

        /// <summary>
        /// Host General Effective Rights
        /// </summary>
        public AccessRightCollecton EffectiveGeneralRightsBase { get; set; }

        /// <summary>
        /// Session Specifc Effective Rights
        /// </summary>
        public AccessRightCollecton SessionEffectiveSpecificRightsBase { get; set; }

        /// <summary>
        /// Session General Effective Rights
        /// </summary>
        public AccessRightCollecton SessionEffectiveGeneralRightsBase { get; set; }

        /// <summary>
        /// Host Security Effective Descriptor
        /// </summary>
        public CommonSecurityDescriptor EffectiveSecurityDescriptor { get; set; }

        /// <summary>
        /// Host Session Effective Security Descriptor
        /// </summary>
        public CommonSecurityDescriptor SessionEffectiveSecurityDescriptor { get; set; }

        /// <summary>
        /// Collection of Effective Rights
        /// </summary>
        public EffectiveRightsCollection EffectiveRights { get; private set; }

        /// <summary>
        /// Collection of Effective Session Rights
        /// </summary>
        public EffectiveRightsCollection SessionEffectiveRights { get; private set; }

        /// <summary>
        /// Parses the effective host and session descriptors; a null array yields a null
        /// descriptor. Unlike HostSecurity, no DataState is set here.
        /// </summary>
        public HostEffectiveSecurity(byte[] effectiveSec, byte[] sessionEffSec)
        {
            // A malformed array throws and no object is returned.
            this.EffectiveSecurityDescriptor = effectiveSec == null ? null : new CommonSecurityDescriptor(true, true, effectiveSec, 0);
            this.SessionEffectiveSecurityDescriptor = sessionEffSec == null ? null : new CommonSecurityDescriptor(true, true, sessionEffSec, 0);

            // The host and session effective entries are kept in two separate collections of the
            // same type. Which one an entry goes into decides whether it counts as a host or a
            // session right.
            this.EffectiveRights = new EffectiveRightsCollection();
            this.SessionEffectiveRights = new EffectiveRightsCollection();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public HostEffectiveSecurity(int effectiveAccessMask, int sessionEffectiveAccessMask)
        {
            // Only the masks are set; the descriptors and both EffectiveRights collections stay
            // null and cannot be assigned from outside.
            this.EffectiveAccessMask = effectiveAccessMask;
            this.SessionEffectiveAccessMask = sessionEffectiveAccessMask;
        }
    }
}
