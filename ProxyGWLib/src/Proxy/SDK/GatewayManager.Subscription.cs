using System.Linq;
using PRXCMNLib;
using Proxy.Data;

namespace Proxy.SDK
{
    public partial class GatewayManager
    {
        /// <summary>
        /// Hands a subscription licence key to the gateway, which checks it (a refused key throws); the licence's
        /// description names its subscription, which is recorded with the key. Returns the subscription's name.
        /// </summary>
        public string AddSubscriptionLicense(string licenseKey)
        {
            Gateway.settings.licenseSummary.addLicense(licenseKey);
            IProxyLicense added = Licenses().First(l => l.license == licenseKey);
            using (var dm = new PrxConfigDataManager())
                dm.AddHostedSubscriptionLicense(added.description, licenseKey);
            return added.description;
        }

        /// <summary>Deletes the key from the gateway's licences and from the subscription's keys.</summary>
        public void RemoveSubscriptionLicense(string subscriptionName, string licenseKey)
        {
            IProxyLicense license = Licenses().FirstOrDefault(l => l.license == licenseKey);
            if (license != null)
                license.deleteLicense();
            using (var dm = new PrxConfigDataManager())
                dm.RemoveHostedSubscriptionLicense(subscriptionName, licenseKey);
        }

        private System.Collections.Generic.IEnumerable<IProxyLicense> Licenses() =>
            Gateway.settings.licenseSummary.getLicenses().Cast<IProxyLicense>();
    }
}
