using System.Security.AccessControl;
using System.Security.Principal;
using Proxy.Common.Enums;

namespace Proxy.Entity.Security
{
    /// <summary>
    /// Host Security
    /// </summary>
    public class RemoteHostSecurity : ProxySecurity
    {
        /// <summary>
        /// Collection of Host Service Rights
        /// </summary>
        public HostServiceRightsCollection HostServiceRights { get; set; }

        /// <summary>
        /// Collection of Host Admin Rights
        /// </summary>
        public HostAdminRightsCollection HostAdminRights { get; set; }

        /// <summary>
        /// Collection of Host Settings Rights
        /// </summary>
        public HostSettingsRightsCollection HostSettingsRights { get; set; }
    }
}
