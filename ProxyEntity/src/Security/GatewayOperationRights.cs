using System.Security.AccessControl;

namespace Proxy.Entity.Security
{
    /*********************************
      Defines Gateway Operation Rights
      with "user rights" values
    *********************************/
    /// <summary>
    /// Rights Entity class for Gateway Operations.
    /// </summary>
    public partial class GatewayOperationRights : SecurityRights
    {
        /// <summary>
        /// A new entry, marked for adding by the base class.
        /// </summary>
        public GatewayOperationRights() : base() { }

        /// <summary>
        /// Wraps an existing entry. DataState is left at its default.
        /// </summary>
        public GatewayOperationRights(CommonAce ca) : base(ca) { }

    }

    /// <summary>
    /// Collection for Gateway Operation rights
    /// </summary>
    public class GatewayOperationRightsCollection : ProxyCollectionBase<GatewayOperationRights>
    {
        /// <summary>
        /// List of gateway operation rights.
        /// </summary>
        public GatewayOperationRightsCollection() : base() { }
    }
}
