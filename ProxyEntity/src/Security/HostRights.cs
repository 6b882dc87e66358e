using System.Security.AccessControl;

namespace Proxy.Entity.Security
{
    /// <summary>
    /// Data Item In Host Bag
    /// </summary>
    public partial class HostRights : SecurityRights
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public HostRights()
            : base()
        {
        }

        /// <summary>
        /// Construct with a Ace
        /// </summary>
        public HostRights(CommonAce ca)
            : base(ca)
        {
        }

    }
}
