/*
 * Keeps the hosted subscriptions in PrxHostedSubscription, one row per SubscriptionName, with its
 * licence keys as a comma list and a logo stored as a data URI. Adding a licence uses an upsert
 * that depends on SubscriptionName being a unique key. Removing one reads the list, filters it in
 * C# and writes it back.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Proxy.Entity.Web;

namespace Proxy.Data
{
    /// <summary>The hosted subscriptions page: subscriptions listed, their licence keys, logos, removal (PrxHostedSubscription).</summary>
    public partial class PrxConfigDataManager
    {
        /// <summary>
        /// Accepts only one or more "SubscriptionName|Licenses|DateCreated ASC|DESC" terms joined
        /// by ", ", such as "Licenses DESC, SubscriptionName ASC". Any other text is replaced by
        /// the default order.
        /// </summary>
        private static readonly Regex s_SubscriptionSort = new Regex(@"^((SubscriptionName|Licenses|DateCreated) (ASC|DESC)(, )?)+$");

        /// <summary>Page pageIndex (from 0) of the subscriptions whose name contains the text (null: all).</summary>
        public HostedSubscriptionCollection GetHostedSubscriptions(int pageIndex, int pageSize, string orderBy, string subscriptionName, out int totalRows)
        {
            var result = new HostedSubscriptionCollection();
            // The offset is computed in long and capped at int.MaxValue, so pageIndex 100000000
            // with pageSize 50 gives 2147483647 instead of wrapping. A null or empty name lists
            // every subscription.
            result.AddRange(m_Db.Page("SubscriptionName, Licenses, DateCreated", "FROM PrxHostedSubscription WHERE (@name IS NULL OR @name = '' OR SubscriptionName LIKE CONCAT('%', @name, '%'))",
                orderBy != null && s_SubscriptionSort.IsMatch(orderBy) ? orderBy : "SubscriptionName", (int)Math.Min((long)pageIndex * pageSize, int.MaxValue), pageSize,
                r => new HostedSubscription { SubscriptionName = r.GetString(0), Licenses = DataManagerDb.Text(r, "Licenses") ?? string.Empty, DateCreated = r.GetDateTime(2) },
                out totalRows, "@name", subscriptionName));
            return result;
        }

        /// <summary>Records a licence key the gateway accepted for the subscription, adding the subscription when it is new.</summary>
        public void AddHostedSubscriptionLicense(string subscriptionName, string licenseKey)
        {
            // On a duplicate name the key is appended: "A" plus "B" gives "A,B", and an empty or
            // null list becomes just "B". Adding a key that is already listed appends it again.
            m_Db.Execute("INSERT INTO PrxHostedSubscription (SubscriptionName, Licenses) VALUES (@name, @key) " +
                "ON DUPLICATE KEY UPDATE Licenses = IF(Licenses IS NULL OR Licenses = '', @key, CONCAT(Licenses, ',', @key))", "@name", subscriptionName, "@key", licenseKey);
        }

        public void RemoveHostedSubscriptionLicense(string subscriptionName, string licenseKey)
        {
            // Both a missing row and a null list yield null, and then nothing is written.
            string licenses = m_Db.Query("SELECT Licenses FROM PrxHostedSubscription WHERE SubscriptionName = @name", r => DataManagerDb.Text(r, "Licenses"), "@name", subscriptionName).FirstOrDefault();
            if (licenses == null)
                return;
            // Every copy of the key is removed: "A,B,A" minus "A" leaves "B". Removing the only
            // key stores "".
            m_Db.Execute("UPDATE PrxHostedSubscription SET Licenses = @licenses WHERE SubscriptionName = @name", "@name", subscriptionName,
                "@licenses", string.Join(",", licenses.Split(',').Where(k => k != licenseKey)));
        }

        public void RemoveHostedSubscription(string subscriptionName)
        {
            m_Db.Execute("DELETE FROM PrxHostedSubscription WHERE SubscriptionName = @name", "@name", subscriptionName);
        }

        /// <summary>Sets the logo from the uploaded image (stored as a data URI); an empty image removes it.</summary>
        public void ModifyHostedSubscriptionLogo(string subscriptionName, byte[] logo)
        {
            // The image type is chosen from the first byte only: 0xFF gives jpeg, 'G' gives gif,
            // and anything else gives png. A null logo would fail at Length, so it must be passed
            // as an array.
            string type = logo.Length == 0 ? null : logo[0] == 0xFF ? "jpeg" : logo[0] == (byte)'G' ? "gif" : "png";
            m_Db.Execute("UPDATE PrxHostedSubscription SET LogoImageSource = @logo WHERE SubscriptionName = @name", "@name", subscriptionName,
                "@logo", type == null ? null : "data:image/" + type + ";base64," + Convert.ToBase64String(logo));
        }
    }
}
