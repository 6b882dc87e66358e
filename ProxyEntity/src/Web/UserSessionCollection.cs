/*
 * Typed ProxyCollectionBase of UserSession items, declaring no members of its own.
 */
using Proxy.Common;

namespace Proxy.Entity.Web
{
    public class UserSessionCollection : ProxyCollectionBase<UserSession>
    {
    }
}
