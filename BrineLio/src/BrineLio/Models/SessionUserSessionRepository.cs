/*
 * Forwards user-session queries to PrxSessionDataManager, opening a new manager for each call and
 * disposing it when the call returns. One method returns the sessions matching a criteria object,
 * with the total count as an out value. The other returns a single session by id, passing the
 * offset and date format on to the manager.
 */
using Proxy.Entity.Web;
using Proxy.Data;
using System;

namespace BrineLio.Models
{
    public static class SessionUserSessionRepository
    {
        public static UserSessionCollection GetUserSessionForCriteria(UserSessionSearchCriteria sc, int tokenId, out int totalCount)
        {
            using (var dm = new PrxSessionDataManager())
            {
                return dm.GetSessionForCriteria(sc, tokenId, out totalCount);
            }
        }

        public static UserSession GetUserSessionById(Guid sessionId, TimeSpan localTimeOffset, string dateTimeFormat)
        {
            using (var dm = new PrxSessionDataManager())
            {
                return dm.GetSessionById(sessionId, localTimeOffset, dateTimeFormat);
            }
        }
    }
}
