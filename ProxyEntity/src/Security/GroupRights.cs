using Proxy.Common;
using Proxy.Common.Enums;
using Proxy.Common.Utils;
using Proxy.Entity.Common;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Proxy.Entity.Security
{
    /*********************************
      Defines group rights
      with "user rights" values
    *********************************/
    /// <summary>
    /// Rights Entity class for Groups.
    /// </summary>
    public partial class GroupRights : SecurityRights
    {
        /// <summary>
        /// A new entry, marked for adding by the base class.
        /// </summary>
        public GroupRights() : base() { }

        /// <summary>
        /// Wraps an existing entry. DataState is left at its default.
        /// </summary>
        public GroupRights(CommonAce ca) : base(ca) { }

    }

    /// <summary>
    /// Collection for Groups rights
    /// </summary>
    public class GroupRightsCollection : ProxyCollectionBase<GroupRights>
    {
        /// <summary>
        /// List of group rights.
        /// </summary>
        public GroupRightsCollection() : base() { }
    }
}
