namespace Proxy.Entity.Security
{
    /// <summary>
    /// Collection of Rights on "workstation session" object
    /// </summary>
    public class WksSessionRightsCollection : ProxyCollectionBase<WksSessionRights>
    {
        /// <summary>
        /// Starts empty; it holds only WksSessionRights.
        /// </summary>
        public WksSessionRightsCollection()
            : base()
        {
        }
    }
}
