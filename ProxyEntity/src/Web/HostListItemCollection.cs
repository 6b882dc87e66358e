/*
 * Typed ProxyCollectionBase of HostListItem items, declaring no members of its own.
 */
using Proxy.Common;

namespace Proxy.Entity.Web
{
    public class HostListItemCollection : ProxyCollectionBase<HostListItem>
    {
    }
}
