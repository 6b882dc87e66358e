using Proxy.Entity.Web;

namespace Proxy.Entity.Common
{
    /// <summary>What the console's About box shows: the product name and the gateway's facts as rows.</summary>
    public class AboutProxy
    {
        public string ProductName { get; set; }
        public GatewayStatsItemCollection Items { get; set; }
    }
}
