/*
 * Typed collection of User records with no behavior beyond its base.
 */
namespace Proxy.Entity.Host
{
    public class UserCollection : ProxyCollectionBase<User>
    {
        public UserCollection()
            : base()
        { }
    }
}
