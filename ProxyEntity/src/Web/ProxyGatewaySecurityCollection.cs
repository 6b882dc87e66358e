/*
 * A typed collection of ProxyGatewaySecurity rows, with no members of its own.
 */
namespace Proxy.Entity.Web
{
    public class ProxyGatewaySecurityCollection : ProxyCollectionBase<ProxyGatewaySecurity>
    {
    }
}
