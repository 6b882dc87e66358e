namespace Proxy.Entity.Security
{
    /// <summary>
    /// TSUsersSecurity Bag
    /// </summary>
    public class TSUsersSecurity : ProxySecurity
    {
        /// <summary>
        /// Collection of TSUsers Rights
        /// </summary>
        public TSUsersRightsCollection TSUsersRights { get; set; }
    }
}
