using BrineLio.Core;
using Proxy.Data;
using Proxy.Entity.Web;

namespace BrineLio.Models
{
    /// <summary>The gateway's configuration as the console reads it: the licence from the session's gateway connection, hosted subscriptions from the database.</summary>
    public static partial class SessionConfigurationRepository
    {
        private const string LicenseKey = "GATEWAYLICENSE";

        /// <summary>The licence read once per session; refresh reads it again from the gateway.</summary>
        public static GatewayLicense GetGatewayLicense(bool refresh = false)
        {
            var session = PrxContext.Current.HttpContext.Session;
            if (!refresh && session?[LicenseKey] is GatewayLicense cached)
                return cached;
            var gatewayContext = session?["GATEWAYCONTEXT"] as GatewayContext;
            if (gatewayContext == null)
                throw new Proxy.PrxException.ProxyGatewayContextNullException("The session has no gateway connection to read the licence from.");
            GatewayLicense license = gatewayContext.ProxyGatewayManager.GetGatewayLicense();
            if (session != null)
                session[LicenseKey] = license;
            return license;
        }

        public static HostedSubscription GetHostedSubscriptionByName(string subscriptionName)
        {
            using (var dm = new PrxConfigDataManager())
            {
                return dm.GetHostedSubscriptionByName(subscriptionName);
            }
        }

        public static HostedSubscriptionLogo getHostedSubscriptionLogoByName(string subscriptionName)
        {
            using (var dm = new PrxConfigDataManager())
            {
                return dm.GetHostedSubscriptionLogoByName(subscriptionName);
            }
        }
    }
}
