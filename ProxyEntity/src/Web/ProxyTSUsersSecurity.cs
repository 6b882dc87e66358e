using Proxy.Common;
using Proxy.Common.Enums;
using Proxy.Common.Utils;
using Proxy.Entity.Security;
using System;
using System.Security.AccessControl;

namespace Proxy.Entity.Web
{
    /// <summary>
    /// One identity's terminal user rights on a host, with its ACE type and display text for the
    /// permissions page.
    /// </summary>
    public partial class ProxyTSUsersSecurity : BrineLioBase
    {
        #region "Properties"
        /// <summary>
        /// Gets/sets the host key.
        /// </summary>
        public string HostKey { get; set; }

        /// <summary>
        /// Gets/sets the station name.
        /// </summary>
        public string StationName { get; set; }

        /// <summary>
        /// Gets/sets the unique ID.
        /// </summary>
        public string UniqueId { get; set; }

        /// <summary>
        /// Gets/sets the user SID.
        /// </summary>
        public string UserSID { get; set; }

        /// <summary>
        /// Get/sets if Identity is a Group or/and User
        /// </summary>
        public String IdentityName { get; set; }

        /// <summary>
        /// Get/sets if Identity has the suffix @Domain name  
        /// </summary>
        public String IdentityUPNName { get; set; }

        /// <summary>
        /// Get/sets if Identity is a Group or/and User
        /// </summary>
        public ProxyAccountType IdentityType { get; set; }

        /// <summary>
        /// Gets/sets the access control's ACE type.
        /// </summary>
        public System.Security.AccessControl.AceType AceType { get; set; }

        /// <summary>
        /// Gets/sets the access control's ACE type's string text.
        /// </summary>
        public String AceTypeText { get; set; }

        /// <summary>
        /// Gets/sets the display string for the TS Users rights.
        /// </summary>
        public string TSUsersRightsDisplay { get; set; }

        /// <summary>
        /// Gets/sets the TS Users rights.
        /// </summary>
        public TSUsersRights TSUsersRights { get; set; }

        /// <summary>
        /// Gets/sets if user has rights to see ts users permissions tab
        /// </summary>
        public bool ViewTSUsersPermissions { get; set; }

        /// <summary>
        /// Gets/sets if security is not editable
        /// </summary>
        public bool IsReadOnly { get; set; }
        #endregion
    }
}
