/*
 * Carries user groups and dashboard hosts together as two independent sequences, each null until
 * assigned.
 */
using System.Collections.Generic;

namespace Proxy.Entity.Web
{
    public class DashboardData: ProxyBase
    {
        public IEnumerable<UserGroup> UserGroups {get; set;}
        public IEnumerable<DashboardUserHost> DashboardUserHosts { get; set; }
    }
}
