/*
 * Holds one access entry on the host given by HostKey, for display. Host and session rights each
 * have a typed value, display text, a max access number and a view flag, all set by callers.
 * AceTypeText is stored separately from AceType.
 */
using Proxy.Common.Utils;
using Proxy.Entity.Security;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Proxy.Entity.Web
{
    public partial class ProxyHostSecurity : BrineLioBase
    {
        public string HostKey { get; set; }
        public string UniqueId { get; set; }
        public string UserSID { get; set; }
        public string UserName { get; set; }
        public AceType AceType { get; set; }
        public string AceTypeText { get; set; }
        public int HostMaxAccess { get; set; }
        public int SessionMaxAccess { get; set; }
        public string SessionRightsDisplay { get; set; }
        public string HostRightsDisplay { get; set; }
        public SessionRights SessionRights { get; set; }
        public HostRights HostRights { get; set; }

        public bool ViewSessionPermissions { get; set; }
        public bool ViewHostPermissions { get; set; }
    }
}
