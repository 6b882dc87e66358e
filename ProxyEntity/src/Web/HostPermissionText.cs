/*
 * Adds a station name and the host and session permission text to the AccountPermissionText
 * members.
 */
using Proxy.Common.Utils;
using System.Security.Principal;

namespace Proxy.Entity.Web
{
    public class HostPermissionText: AccountPermissionText
    {
        public string StationName { get; set; }
        public string HostPermission { get; set; }
        public string SessionPermission { get; set; }
    }
}
