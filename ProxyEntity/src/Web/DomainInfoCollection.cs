/*
 * A typed collection of DomainInfo rows; all of its behavior comes from ProxyCollectionBase.
 */
namespace Proxy.Entity.Web
{
    public class DomainInfoCollection : ProxyCollectionBase<DomainInfo>
    {

    }
}
