namespace Proxy.Entity.Security
{
    /// <summary>
    /// Collection of Rights on "host settings" object
    /// </summary>
    public partial class HostSettingsRightsCollection : ProxyCollectionBase<HostSettingsRights>
    {
        /// <summary>
        /// Starts empty; it holds only HostSettingsRights.
        /// </summary>
        public HostSettingsRightsCollection()
            : base()
        {
        }
    }
}
