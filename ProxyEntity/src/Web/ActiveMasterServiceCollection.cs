/*
 * A typed collection of ActiveMasterService rows; all of its behavior comes from
 * ProxyCollectionBase.
 */
namespace Proxy.Entity.Web
{
    public class ActiveMasterServiceCollection : ProxyCollectionBase<ActiveMasterService>
    {

    }
}
