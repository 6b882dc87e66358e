/*
 * A typed collection of ProxyConnectionData rows; all of its behavior comes from
 * ProxyCollectionBase.
 */
namespace Proxy.Entity.Web
{
    public class ProxyConnectionDataCollection : ProxyCollectionBase<ProxyConnectionData>
    {
    }
}
