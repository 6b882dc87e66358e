using System.Linq;
using Proxy.Entity.Web;

namespace Proxy.Data
{
    /// <summary>The hosted gateway's subscriptions (PrxHostedSubscription) by name, as the console's /Service/{name} pages look them up.</summary>
    public partial class PrxConfigDataManager
    {
        public HostedSubscription GetHostedSubscriptionByName(string subscriptionName) =>
            m_Db.Query("SELECT SubscriptionName, Licenses FROM PrxHostedSubscription WHERE SubscriptionName = @name",
                r => new HostedSubscription { SubscriptionName = r.GetString(0), Licenses = DataManagerDb.Text(r, "Licenses") ?? string.Empty }, "@name", subscriptionName).FirstOrDefault();

        /// <summary>Null when the subscription is unknown or has no logo.</summary>
        public HostedSubscriptionLogo GetHostedSubscriptionLogoByName(string subscriptionName) =>
            m_Db.Query("SELECT SubscriptionName, LogoImageSource FROM PrxHostedSubscription WHERE SubscriptionName = @name AND LogoImageSource IS NOT NULL",
                r => new HostedSubscriptionLogo { SubscriptionName = r.GetString(0), ImageSource = r.GetString(1) }, "@name", subscriptionName).FirstOrDefault();
    }
}
