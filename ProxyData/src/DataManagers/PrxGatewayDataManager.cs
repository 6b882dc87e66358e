/*
 * Reads the installed gateway from PrxGateway through a DataManagerDb that the manager owns and
 * releases in Dispose.
 */
using System;
using System.Linq;
using Proxy.Entity.Gateway;

namespace Proxy.Data
{
    /// <summary>The installed gateway servers (PrxGateway).</summary>
    public partial class PrxGatewayDataManager : IDisposable
    {
        private readonly DataManagerDb m_Db = new DataManagerDb();

        /// <summary>The gateway installed first, null when none is.</summary>
        public Gateway GetGateway()
        {
            // Rows are ordered by DateCreated with WorkstationId breaking ties, so the same row
            // comes back every time. Columns are read by position except ServerName and
            // WorkstationId.
            return m_Db.Query("SELECT WorkstationId, DisplayName, ServerName, IpAddress, Protocol, RunAs, GatewayVersion FROM PrxGateway ORDER BY DateCreated, WorkstationId LIMIT 1",
                r => new Gateway
                {
                    GatewayId = DataManagerDb.Id(r, "WorkstationId"), DisplayName = r.GetString(1), ServerName = DataManagerDb.Text(r, "ServerName"),
                    IpAddress = r.GetString(3), Protocol = r.GetString(4), RunAs = r.GetString(5), GatewayVersion = r.GetString(6)
                }).FirstOrDefault();
        }

        public void Dispose()
        {
            // Disposing releases m_Db, and GetGateway cannot be called after that.
            m_Db.Dispose();
        }
    }
}
