using Proxy.Common;
using Proxy.Common.Enums;
using Proxy.Common.Utils;
using Proxy.Entity.Common;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Proxy.Entity.Security
{
    /*********************************
      Defines session access rights
      with "user rights" values
    *********************************/
    /// <summary>
    /// Rights Entity class for Session.
    /// </summary>
    public partial class SessionRights : SecurityRights
    {
        /// <summary>
        /// A new entry, marked for adding by the base class.
        /// </summary>
        public SessionRights() : base() { }

        /// <summary>
        /// Wraps an existing entry. DataState is left at its default.
        /// </summary>
        public SessionRights(CommonAce ca) : base(ca) { }

    }

    /// <summary>
    /// Collection for Gateway Session rights objects
    /// </summary>
    public class SessionRightsCollection : ProxyCollectionBase<SessionRights>
    {
        /// <summary>
        /// List of session rights.
        /// </summary>
        public SessionRightsCollection() : base() { }
    }
}
