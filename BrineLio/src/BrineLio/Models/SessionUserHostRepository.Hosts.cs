using System;
using System.Collections.Generic;
using System.Linq;
using Proxy.Common.Enums;
using Proxy.Data;
using Proxy.Entity.Web;

namespace BrineLio.Models
{
    public static partial class SessionUserHostRepository
    {
        /// <summary>The hosts the user sees whose station name holds the text (a LIKE fragment); managedOnly leaves out unmanaged hosts.</summary>
        public static IEnumerable<ProxyHost> SearchHostByName(string text, UserCategoryEnum category, TimeSpan localTimeOffset, string dateTimeFormat, int tokenId, bool managedOnly, bool isOperationModeHosted)
        {
            using (var dm = new PrxHostDataManager())
            {
                var hosts = dm.GetUserHosts(tokenId, SeesAll(category), null, null, null, null, Filter(text), null, null, null, null,
                    "StationName", false, 0, 0, localTimeOffset, dateTimeFormat, out _);
                return hosts.Where(h => !managedOnly || h.IsManaged).ToList();
            }
        }
    }
}
