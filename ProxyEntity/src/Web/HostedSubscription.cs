namespace Proxy.Entity.Web
{
    /// <summary>A subscription of a hosted (multi-tenant) gateway, reached at /Service/{SubscriptionName}.</summary>
    public partial class HostedSubscription
    {
        public string SubscriptionName { get; set; }
    }

    /// <summary>The logo a hosted subscription shows on its pages; ImageSource is the image URL or data URI.</summary>
    public class HostedSubscriptionLogo
    {
        public string SubscriptionName { get; set; }
        public string ImageSource { get; set; }
    }
}
