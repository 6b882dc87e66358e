/*
 * A typed collection of ActiveHostService rows; all of its behavior comes from
 * ProxyCollectionBase.
 */
namespace Proxy.Entity.Web
{
    public class ActiveHostServiceCollection : ProxyCollectionBase<ActiveHostService>
    {

    }
}
