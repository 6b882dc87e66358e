namespace Proxy.Entity.Web
{
    using Proxy.Common.Enums;

    /// <summary>
    /// Holds a protocol setting whose value is a GatewayProtocolDescriptor.
    /// </summary>
    public class ProtocolSettingItem : SettingItemBase
    {
        /// <summary>
        /// Gets or sets Value
        /// </summary>
        public GatewayProtocolDescriptor Value { get; set; }
    }
}
