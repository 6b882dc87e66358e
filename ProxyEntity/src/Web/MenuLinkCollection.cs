/*
 * A typed MenuLink collection, used for top-level and nested links alike.
 */
namespace Proxy.Entity.Web
{
    public class MenuLinkCollection : ProxyCollectionBase<MenuLink>
    {

    }
}
