namespace Proxy.Entity.Web
{
    /// <summary>
    /// Typed list of user groups. All behaviour comes from the base collection.
    /// </summary>
    public partial class UserGroupCollection : ProxyCollectionBase<UserGroup>
    {

    }
}
