namespace Proxy.Entity.Security
{
    /// <summary>
    /// Collection of Rights on "host advanced" object
    /// </summary>
    public partial class HostAdminRightsCollection : ProxyCollectionBase<HostAdminRights>
    {
        /// <summary>
        /// Starts empty; only HostAdminRights items may be added.
        /// </summary>
        public HostAdminRightsCollection()
            : base()
        {
        }
    }
}
