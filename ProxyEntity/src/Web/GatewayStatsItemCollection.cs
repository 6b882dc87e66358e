/*
 * A typed collection of GatewayStatsItem rows; all of its behavior comes from ProxyCollectionBase.
 */
namespace Proxy.Entity.Web
{
    public class GatewayStatsItemCollection : ProxyCollectionBase<GatewayStatsItem>
    {
    }
}
