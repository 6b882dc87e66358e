using System.Collections.Generic;
using Proxy.Entity.Web;

namespace Proxy.Data
{
    /// <summary>A gateway address clients log in through: server name, protocol and port (0: the protocol's default).</summary>
    public class LoginGateway
    {
        public string ServerName { get; set; }
        public string ProtocolName { get; set; }
        public int Port { get; set; }
    }

    public class LoginGatewayCollection : List<LoginGateway> { }

    public partial class ProxyDataManager
    {
        /// <summary>The enabled protocols of the installed gateways, SSL first (procedure PrxGetLoginGateway).</summary>
        public LoginGatewayCollection GetLoginGateway()
        {
            var result = new LoginGatewayCollection();
            result.AddRange(m_Db.Query("CALL PrxGetLoginGateway()", r => new LoginGateway
            {
                ServerName = r.IsDBNull(0) ? string.Empty : r.GetString(0),
                ProtocolName = r.GetString(1),
                Port = r.GetInt32(2)
            }));
            return result;
        }

        /// <summary>
        /// The dashboard's database figures, after the license rows: hosts, groups, live connections and,
        /// where the gateway records, live recordings and stored sessions.
        /// </summary>
        public GatewayStatsItemCollection GetGatewayStatistics(bool recordingSupported)
        {
            var result = new GatewayStatsItemCollection();
            result.AddRange(m_Db.Query(
                "SELECT 'Hosts (running / total)', CONCAT(IFNULL(SUM(w.IsRunning = 1), 0), ' / ', COUNT(*)), 5 FROM PrxHost h JOIN PrxWorkstation w ON w.HostId = h.HostId " +
                "UNION ALL SELECT 'Host groups', COUNT(*), 6 FROM PrxGroup " +
                "UNION ALL SELECT 'Active connections (masters / clients)', CONCAT((SELECT COUNT(DISTINCT MasterKey, HostKey) FROM PrxActiveMaster), ' / ', " +
                "(SELECT COUNT(DISTINCT ClientKey) FROM PrxActiveClient)), 7 " +
                "UNION ALL SELECT 'Active recordings', COUNT(*), 8 FROM PrxActiveRecording HAVING @recording " +
                "UNION ALL SELECT 'Recorded sessions (count / MB)', CONCAT(COUNT(*), ' / ', ROUND(IFNULL(SUM(SizeBytes), 0) / 1048576, 1)), 9 FROM PrxSession HAVING @recording",
                r => new GatewayStatsItem { SettingDescription = r.GetString(0), SettingValue = r.GetValue(1).ToString(), SettingSortOrder = r.GetInt32(2) },
                "@recording", recordingSupported));
            return result;
        }
    }
}
