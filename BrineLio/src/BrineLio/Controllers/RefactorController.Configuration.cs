using System.Collections.Generic;
using Proxy.Entity.Web;

namespace BrineLio.Controllers
{
    public partial class RefactorController
    {
        /// <summary>The groups a host grouping rule can place hosts in: every group, no "My Hosts" entry, in tree order.</summary>
        protected IEnumerable<GroupsListItem> BuildGroupsDropDown(ref UserGroupCollection groups)
        {
            IEnumerable<UserGroup> all = groups;
            return BuildGroupsDropDown(ref all, false, false, false);
        }
    }
}
