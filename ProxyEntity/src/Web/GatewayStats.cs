/*
 * Groups gateway statistic rows under an optional header, with a concurrent-license-mode flag
 * carried for the view.
 */
namespace Proxy.Entity.Web
{
    public class GatewayStats : BrineLioBase
    {
        public bool DisplayHeader { get; set; }
        public bool IsConcurrentLicenseMode { get; set; }
        public string Header { get; set; }
        public GatewayStatsItemCollection Items { get; set; }
    }
}
