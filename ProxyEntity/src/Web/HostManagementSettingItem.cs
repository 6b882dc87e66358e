namespace Proxy.Entity.Web
{
    using Proxy.Common.Enums;

    public class HostManagementSettingItem : SettingItemBase
    {
        /// <summary>
        /// Gets or sets Value
        /// </summary>
        public HostManagement Value { get; set; }

        /// <summary>
        /// Gets a value indicating whether AutoMoveHosts
        /// </summary>
        public bool AutoMoveHosts
        {
            get
            {
                // AutoWithUsers also moves hosts automatically, not only Auto.
                return this.Value == HostManagement.Auto || this.Value == HostManagement.AutoWithUsers;
            }
        }

        /// <summary>
        /// Gets a value indicating whether AutoMoveUsers
        /// </summary>
        public bool AutoMoveUsers
        {
            get
            {
                // Users are moved for both AutoWithUsers and Manual, so Manual does not mean that
                // nothing moves.
                return this.Value == HostManagement.AutoWithUsers || this.Value == HostManagement.Manual;
            }
        }
    }
}
