using System;

namespace Proxy.Data
{
    public partial class PrxHostDataManager
    {
        /// <summary>The number of groups the host is an active member of.</summary>
        public int MembershipCount(Guid hostId)
        {
            return m_Db.Query("SELECT COUNT(*) FROM PrxGroupMember WHERE HostId = @host AND IsActive = 1", r => Convert.ToInt32(r.GetValue(0)), "@host", hostId)[0];
        }
    }
}
