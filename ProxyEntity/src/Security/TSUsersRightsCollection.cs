namespace Proxy.Entity.Security
{
    /// <summary>
    /// Collection of Rights on "host sessions" object
    /// </summary>
    public class TSUsersRightsCollection : ProxyCollectionBase<TSUsersRights>
    {
        /// <summary>
        /// Starts empty; it holds only TSUsersRights.
        /// </summary>
        public TSUsersRightsCollection()
            : base()
        {
        }
    }
}
