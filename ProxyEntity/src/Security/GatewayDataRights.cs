using System.Security.AccessControl;

namespace Proxy.Entity.Security
{
    /*********************************
      Defines Gateway Data Rights
      with "user rights" values
    *********************************/
    /// <summary>
    /// Rights Entity class for Gateway Data.
    /// </summary>
    public partial class GatewayDataRights : SecurityRights
    {
        /// <summary>
        /// A new entry, marked for adding by the base class.
        /// </summary>
        public GatewayDataRights() : base() { }

        /// <summary>
        /// Wraps an existing entry. DataState is left at its default.
        /// </summary>
        public GatewayDataRights(CommonAce ca) : base(ca) { }

    }

    /// <summary>
    /// Collection for Gateway Data rights
    /// </summary>
    public class GatewayDataRightsCollection : ProxyCollectionBase<GatewayDataRights>
    {
        /// <summary>
        /// List of gateway data rights.
        /// </summary>
        public GatewayDataRightsCollection() : base() { }
    }
}
