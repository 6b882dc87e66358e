using Proxy.Entity.Web;

namespace BrineLio.Models
{
    public static partial class SessionUserGroupRepository
    {
        /// <summary>The groups of the account's token; every group when gateway-administrator access is allowed.</summary>
        public static UserGroupCollection GetUserGroups(int tokenId, bool isGWAAccessAllowed)
        {
            return Read(tokenId, isGWAAccessAllowed, null, null, 0, isGWAAccessAllowed);
        }
    }
}
