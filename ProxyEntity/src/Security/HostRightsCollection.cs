namespace Proxy.Entity.Security
{
    /// <summary>
    /// Collection of HostRights Items
    /// </summary>
    public class HostRightsCollection : ProxyCollectionBase<HostRights>
    {
        /// <summary>
        /// Contructor
        /// </summary>
        public HostRightsCollection()
            : base()
        {
        }
    }
}
