/*
 * Typed collection of ProxyNamedValue items, adding nothing beyond its base.
 */
namespace Proxy.Entity.Common
{
    public class ProxyNamedValueCollection : ProxyCollectionBase<ProxyNamedValue>
    {
        public ProxyNamedValueCollection()
            : base()
        { }
    }
}
