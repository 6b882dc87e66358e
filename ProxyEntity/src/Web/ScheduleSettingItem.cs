namespace Proxy.Entity.Web
{
    using Proxy.Common.Enums;

    /// <summary>
    /// Holds a schedule setting whose value is a GatewaySchedule.
    /// </summary>
    public class ScheduleSettingItem : SettingItemBase
    {
        /// <summary>
        /// Gets or sets Value
        /// </summary>
        public GatewaySchedule Value { get; set; }
    }
}
