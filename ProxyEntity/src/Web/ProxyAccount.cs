using Proxy.Common.Enums;

namespace Proxy.Entity.Web
{
    /// <summary>An account known to the gateway (user or group of a directory).</summary>
    public partial class ProxyAccount : BrineLioBase
    {
        public string AccountId { get; set; }
        public string AccountName { get; set; }
        public string DisplayName { get; set; }
        public string EmailAddress { get; set; }
        public string AccountAuthority { get; set; }
        public ProxyAccountType AccountType { get; set; }
        public string AccountImage { get; set; }
    }

    public class ProxyAccountCollection : ProxyCollectionBase<ProxyAccount>
    {
    }
}
