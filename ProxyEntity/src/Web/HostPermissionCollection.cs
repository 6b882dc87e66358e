/*
 * A typed collection of HostPermissionText rows; all of its behavior comes from
 * ProxyCollectionBase.
 */
namespace Proxy.Entity.Web
{
    public class HostPermissionCollection : ProxyCollectionBase<HostPermissionText>
    {

    }
}
