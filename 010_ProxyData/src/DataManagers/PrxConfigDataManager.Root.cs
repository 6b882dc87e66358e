using Proxy.Entity.Common;

namespace Proxy.Data
{
    /// <summary>The root site's use: every configuration row, on the site's own connection string.</summary>
    public partial class PrxConfigDataManager
    {
        public PrxConfigDataManager()
        {
        }

        public PrxConfigDataManager(string connectionString)
        {
            m_Db = new DataManagerDb(connectionString);
        }

        public ProxyConfigCollection GetAllConfiguration()
        {
            return GetConfiguration(null, null, null);
        }
    }
}
