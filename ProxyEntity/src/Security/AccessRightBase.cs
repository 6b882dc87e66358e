using System.ComponentModel.DataAnnotations;

namespace Proxy.Entity.Security
{
    /// <summary>
    /// Base Entity class for Security Access Right
    /// </summary>
    public class AccessRightBase : ProxySDKBase
    {
        /// <summary>
        /// One selectable right. BitMask is the bit or bits it contributes to an access mask.
        /// </summary>
        public string RightName { get; set; }
        public string RightNameDisplay { get; set; }
        public int BitMask { get; set; }
        /// <summary>
        /// Selection state that the rights classes OR into their computed masks.
        /// </summary>
        public bool IsSelected { get; set; }
    }
}
