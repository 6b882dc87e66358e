/*
 * A typed collection of GatewayAccount rows; all of its behavior comes from ProxyCollectionBase.
 */
namespace Proxy.Entity.Web
{
    public class GatewayAccountCollection : ProxyCollectionBase<GatewayAccount>
    {

    }
}
