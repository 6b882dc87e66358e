/*
 * Typed ProxyCollectionBase of ADSearchResult2 items, declaring no members of its own.
 */
using Proxy.Common;

namespace Proxy.Entity.Web
{
    public class ADSearchResultCollection2 : ProxyCollectionBase<ADSearchResult2>
    {
    }
}
