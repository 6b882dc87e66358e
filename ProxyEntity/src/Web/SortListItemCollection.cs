/*
 * Typed ProxyCollectionBase of SortListItem items, declaring no members of its own.
 */
using Proxy.Common;

namespace Proxy.Entity.Web
{
    public class SortListItemCollection : ProxyCollectionBase<SortListItem>
    {
    }
}
