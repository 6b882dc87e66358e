using Proxy.Entity.Common;

namespace Proxy.Data
{
    /// <summary>The root site's use: every configuration row and the network lists, on the site's own connection string.</summary>
    public partial class PrxConfigDataManager
    {
        public PrxConfigDataManager()
        {
        }

        public PrxConfigDataManager(string connectionString)
        {
            m_Db = new DataManagerDb(connectionString);
        }

        /// <summary>PrxConfiguration's rows, then PrxNetworkConfig's (LocalNetworkAddresses, LocalNetworkAddressExceptions, TrustedDeviceList).</summary>
        public ProxyConfigCollection GetAllConfiguration()
        {
            ProxyConfigCollection result = GetConfiguration(null, null, null);
            result.AddRange(Pairs("SELECT ConfigKey, ConfigValue FROM PrxNetworkConfig", null));
            return result;
        }
    }
}
