using System;
using System.Linq;

namespace Proxy.Data
{
    public partial class ProxyDataManager
    {
        /// <summary>The validity of the newest gateway certificate in the database, or null when there is none.</summary>
        public Tuple<DateTime, DateTime> GetGatewayCertificateValidity()
        {
            return m_Db.Query("SELECT c.CertNotBefore, c.CertNotAfter FROM PrxGatewayCertificate c ORDER BY c.DateModified DESC, c.Id DESC LIMIT 1",
                r => Tuple.Create(r.GetDateTime(0), r.GetDateTime(1))).FirstOrDefault();
        }
    }
}
