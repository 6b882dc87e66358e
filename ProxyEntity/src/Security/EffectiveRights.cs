using System.Security.AccessControl;

namespace Proxy.Entity.Security
{
    /// <summary>
    /// Effective Rights on "host" object
    /// </summary>
    public class EffectiveRights : SecurityRights
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public EffectiveRights()
            : base()
        {
        }

        /// <summary>
        /// Construct with a Ace
        /// </summary>
        public EffectiveRights(CommonAce ca)
            : base(ca)
        {
        }

    }
}
