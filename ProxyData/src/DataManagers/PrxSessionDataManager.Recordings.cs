using System;
using System.Collections.Generic;
using Proxy.Entity.Web;

namespace Proxy.Data
{
    public partial class PrxSessionDataManager
    {
        /// <summary>The recorded sessions of one host (its workstation id).</summary>
        public IList<Guid> GetAllSessionId(Guid workstationId)
        {
            return m_Db.Query("SELECT SessionId FROM PrxSession WHERE WorkstationId = @ws", r => Guid.Parse(r.GetValue(0).ToString()), "@ws", workstationId);
        }

        /// <summary>System and gateway administrators (categories 0 and 1: as signed in, or the token's account) hold every session right.</summary>
        private bool IsAdministrator(int tokenId, Proxy.Common.Enums.ProxyUserCategory category)
        {
            return category == Proxy.Common.Enums.ProxyUserCategory.usercatSystem || category == Proxy.Common.Enums.ProxyUserCategory.usercatAdministrator || Convert.ToInt32(m_Db.Scalar("SELECT COUNT(*) FROM PrxAccount WHERE TokenId = @token AND UserCategory IN (0, 1)", "@token", tokenId)) > 0;
        }

        /// <summary>A row's session rights: all for administrators, else read and play (the hosts listed for the user).</summary>
        private static UserSession With(UserSession session, bool admin)
        {
            session.SessionMaxAccess = admin ? -1 : 0x3;
            return session;
        }
    }
}
