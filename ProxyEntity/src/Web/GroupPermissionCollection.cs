/*
 * A typed collection of GroupPermissionText rows; all of its behavior comes from
 * ProxyCollectionBase.
 */
namespace Proxy.Entity.Web
{
    public class GroupPermissionCollection : ProxyCollectionBase<GroupPermissionText>
    {

    }
}
