/*
 * Typed ProxyCollectionBase of HostControlConnection items, declaring no members of its own.
 */
using Proxy.Common;

namespace Proxy.Entity.Web
{
    public class HostControlConnectionCollection : ProxyCollectionBase<HostControlConnection>
    {
    }
}
