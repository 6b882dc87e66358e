using Proxy.Common;
using Proxy.Common.Enums;
using Proxy.Common.Utils;
using Proxy.Entity.Common;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Proxy.Entity.Security
{
    /*********************************
      Defines Gateway Settings Rights
      with "user rights" values
    *********************************/
    /// <summary>
    /// Rights Entity class for Gateway Settings.
    /// </summary>
    public partial class GatewaySettingsRights : SecurityRights
    {
        /// <summary>
        /// A new entry, marked for adding by the base class.
        /// </summary>
        public GatewaySettingsRights() : base() { }

        /// <summary>
        /// Wraps an existing entry. DataState is left at its default.
        /// </summary>
        public GatewaySettingsRights(CommonAce ca) : base(ca) { }

    }

    /// <summary>
    /// Collection for Gateway Settings rights
    /// </summary>
    public class GatewaySettingsRightsCollection : ProxyCollectionBase<GatewaySettingsRights>
    {
        /// <summary>
        /// List of gateway settings rights.
        /// </summary>
        public GatewaySettingsRightsCollection() : base() { }
    }
}
