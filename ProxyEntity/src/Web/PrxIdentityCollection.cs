/*
 * Typed ProxyCollectionBase of PrxIdentity items, declaring no members of its own.
 */
using Proxy.Common;

namespace Proxy.Entity.Web
{
    public class PrxIdentityCollection : ProxyCollectionBase<PrxIdentity>
    {
    }
}
