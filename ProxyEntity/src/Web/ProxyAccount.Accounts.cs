namespace Proxy.Entity.Web
{
    public partial class ProxyAccount
    {
        /// <summary>The account's token in the gateway database (PrxAccount.TokenId).</summary>
        public int IdentityId { get; set; }
    }
}
