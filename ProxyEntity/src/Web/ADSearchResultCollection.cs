/*
 * Typed collection of ADSearchResult items built on ProxyCollectionBase, declaring no members of
 * its own.
 */
using Proxy.Common;

namespace Proxy.Entity.Web
{
    public class ADSearchResultCollection : ProxyCollectionBase<ADSearchResult>
    {
    }
}
