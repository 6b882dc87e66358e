/*
 * Passes the hosted subscriptions page's paging, removal and logo changes straight to the
 * database, opening and disposing a PrxConfigDataManager per call. Unlike the polling methods,
 * these never read the session's gateway context.
 */
using Proxy.Data;
using Proxy.Entity.Web;

namespace BrineLio.Models
{
    /// <summary>The hosted subscriptions page's reads and writes of the database.</summary>
    public static partial class SessionConfigurationRepository
    {
        /// <summary>
        /// pageIndex, pageSize, orderBy and the name filter go to the data manager unchanged;
        /// totalRows is the count it reports.
        /// </summary>
        public static HostedSubscriptionCollection GetHostedSubscriptions(int pageIndex, int pageSize, string orderBy, string subscriptionName, out int totalRows)
        {
            using (var dm = new PrxConfigDataManager())
                return dm.GetHostedSubscriptions(pageIndex, pageSize, orderBy, subscriptionName, out totalRows);
        }

        public static void RemoveHostedSubscription(string subscriptionName)
        {
            using (var dm = new PrxConfigDataManager())
                dm.RemoveHostedSubscription(subscriptionName);
        }

        /// <summary>
        /// The logo bytes are stored under the subscription name.
        /// </summary>
        public static void ModifyHostedSubscriptionLogo(string subscriptionName, byte[] logo)
        {
            using (var dm = new PrxConfigDataManager())
                dm.ModifyHostedSubscriptionLogo(subscriptionName, logo);
        }
    }
}
