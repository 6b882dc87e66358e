/*
 * Typed ProxyCollectionBase of UserCategoryData items, declaring no members of its own.
 */
using Proxy.Common;

namespace Proxy.Entity.Web
{
    public class UserCategoryDataCollection : ProxyCollectionBase<UserCategoryData>
    {
    }
}
