namespace Proxy.Entity.Web
{
    /// <summary>A row of the hosted subscriptions page: its licence keys (comma-separated) and what the viewer may do with it.</summary>
    public partial class HostedSubscription
    {
        public string Licenses { get; set; }
        public System.DateTime DateCreated { get; set; }
        public bool EditPermission { get; set; }
        public bool DeletePermission { get; set; }
    }

    public class HostedSubscriptionCollection : ProxyCollectionBase<HostedSubscription>
    {
    }
}
