/*
 * A typed collection of UserHost items with no added members.
 */
namespace Proxy.Entity.Web
{
    public class UserHostCollection : ProxyCollectionBase<UserHost>
    {
    }
}
