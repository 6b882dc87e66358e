using System.Security.AccessControl;

namespace Proxy.Entity.Security
{
    /// <summary>
    /// Session Bag
    /// </summary>
    public class SessionSecurity
    {
        /// <summary>
        /// Max Session Effective Access Mask
        /// </summary>
        public int EffectiveAccessMask { get; set; }

        /// <summary>
        /// Session Specifc Effective Rights
        /// </summary>
        public AccessRightCollecton EffectiveSpecificRightsBase { get; set; }

        /// <summary>
        /// Session General Effective Rights
        /// </summary>
        public AccessRightCollecton EffectiveGeneralRightsBase { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public SessionSecurity(int effectiveAccessMask)
        {
            // Only the mask is set; both rights collections remain null until assigned.
            this.EffectiveAccessMask = effectiveAccessMask;
        }
    }
}
