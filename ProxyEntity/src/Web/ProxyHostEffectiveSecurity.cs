/*
 * Holds one account's effective rights on the host given by HostKey, for display. Host and session
 * effective rights each come as an EffectiveRights value with display text, next to max access
 * numbers and view flags. All are set by callers; none is derived here.
 */
using Proxy.Common.Utils;
using Proxy.Entity.Security;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Proxy.Entity.Web
{
    public class ProxyHostEffectiveSecurity : BrineLioBase
    {
        public string HostKey { get; set; }
        public string UniqueId { get; set; }
        public string UserSID { get; set; }
        public string UserName { get; set; }
        public AceType AceType { get; set; }
        public string AceTypeText { get; set; }
        public int HostMaxAccess { get; set; }
        public int SessionMaxAccess { get; set; }
        public string EffectiveRightsDisplay { get; set; }
        public EffectiveRights EffectiveRights { get; set; }
        public string SessionEffectiveRightsDisplay { get; set; }
        public EffectiveRights SessionEffectiveRights { get; set; }

        public bool ViewSessionPermissions { get; set; }
        public bool ViewHostPermissions { get; set; }
    }
}
