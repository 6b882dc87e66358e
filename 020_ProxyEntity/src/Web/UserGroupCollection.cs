namespace Proxy.Entity.Web
{
    /// <summary>
    /// Typed list of user groups. All behaviour comes from the base collection.
    /// </summary>
    public class UserGroupCollection : ProxyCollectionBase<UserGroup>
    {

    }
}
