/*
 * Holds one access entry on a group, identified by GroupId, for display. Rights are split into
 * group, session and host, each with a typed rights value, a max access number, display text and a
 * view flag. All of these are set by callers and none is derived here, and AceTypeText is stored
 * separately from AceType.
 */
using Proxy.Entity.Security;
using System;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Proxy.Entity.Web
{
    public partial class ProxyGroupSecurity : BrineLioBase
    {
        public Guid GroupId { get; set; }
        public string UniqueId { get; set; }
        public string UserSID { get; set; }
        public string UserName { get; set; }
        public AceType AceType { get; set; }
        public string AceTypeText { get; set; }
        public int GroupMaxAccess { get; set; }
        public int SessionMaxAccess { get; set; }
        public int HostMaxAccess { get; set; }
        public string GroupRightsDisplay { get; set; }
        public string SessionRightsDisplay { get; set; }
        public string HostRightsDisplay { get; set; }
        public GroupRights GroupRights { get; set; }
        public SessionRights SessionRights { get; set; }
        public HostRights HostRights { get; set; }

        public bool ViewGroupPermissions { get; set; }
        public bool ViewSessionPermissions { get; set; }
        public bool ViewHostPermissions { get; set; }
    }
}
