/*
 * One statistic row: a description, up to two values, and an integer sort order.
 */
namespace Proxy.Entity.Web
{
    public class GatewayStatsItem: BrineLioBase
    {
        public string SettingDescription { get; set; }
        public string SettingValue { get; set; }
        public string SettingValue2 { get; set; }
        public int SettingSortOrder { get; set; }
    }
}
