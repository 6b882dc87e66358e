/*
 * Typed ProxyCollectionBase of UserCategory items, declaring no members of its own.
 */
using Proxy.Common;

namespace Proxy.Entity.Web
{
    public class UserCategoryCollection : ProxyCollectionBase<UserCategory>
    {
    }
}
