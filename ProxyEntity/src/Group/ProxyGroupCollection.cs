/*
 * Typed collection of ProxyGroup items, adding no members beyond its base.
 */
namespace Proxy.Entity.Group
{
    public class ProxyGroupCollection : ProxyCollectionBase<ProxyGroup>
    {
        public ProxyGroupCollection()
            : base()
        { }
    }
}
