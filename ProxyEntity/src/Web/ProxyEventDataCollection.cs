/*
 * A typed collection of ProxyEventData rows; all of its behavior comes from ProxyCollectionBase.
 */
namespace Proxy.Entity.Web
{
    public class ProxyEventDataCollection : ProxyCollectionBase<ProxyEventData>
    {

    }
}
