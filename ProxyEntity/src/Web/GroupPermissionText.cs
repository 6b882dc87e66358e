/*
 * Adds a group name and the group, host and session permission text to the members inherited from
 * AccountPermissionText.
 */
using Proxy.Common.Utils;
using System.Security.Principal;

namespace Proxy.Entity.Web
{
    public class GroupPermissionText: AccountPermissionText
    {
        public string GroupName { get; set; }
        public string GroupPermission { get; set; }
        public string HostPermission { get; set; }
        public string SessionPermission { get; set; }
    }
}
