/*
 * Typed collection of NetAddr entries built on ProxyCollectionBase.
 */
using Proxy.Common;

namespace Proxy.Entity.Web
{
    public class NetAddrCollection : ProxyCollectionBase<NetAddr>
    {
    }
}
