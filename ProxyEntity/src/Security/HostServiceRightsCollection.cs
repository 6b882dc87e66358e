namespace Proxy.Entity.Security
{
    /// <summary>
    /// Collection of Rights on "host services" object
    /// </summary>
    public partial class HostServiceRightsCollection : ProxyCollectionBase<HostServiceRights>
    {
        /// <summary>
        /// Starts empty; it holds only HostServiceRights.
        /// </summary>
        public HostServiceRightsCollection()
            : base()
        {
        }
    }
}
