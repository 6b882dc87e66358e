/*
 * Builds the host rows of an account's permissions page: every managed host in the database is
 * checked for the account's host and session entries, and the resulting rows are paged in memory.
 * It also offers a shorter GetHostById that never encodes the station name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Proxy.Common.Enums;
using Proxy.Data;
using Proxy.Entity.Security;
using Proxy.Entity.Web;

namespace BrineLio.Models
{
    public static partial class SessionUserHostRepository
    {
        /// <summary>The host if the user sees it, its station name as stored.</summary>
        public static ProxyHost GetHostById(Guid hostId, UserCategoryEnum category, TimeSpan localTimeOffset, string dateTimeFormat, int tokenId)
        {
            // Passes false both for HTML-encoding the station name and for the hosted mode.
            return GetHostById(hostId, category, localTimeOffset, dateTimeFormat, tokenId, false, false);
        }

        /// <summary>A page of the hosts holding entries of the identity's account, as the group rows of GetGroupSecurityForUser.</summary>
        public static ProxyHostSecurityCollection GetHostSecurityForUser(int page, int pageSize, string orderBy, int identityId, bool? inherited, string locale, out int totalRows)
        {
            var rows = new List<ProxyHostSecurity>();
            string sid = SessionUserGroupRepository.AccountSid(identityId);
            List<ProxyHost> hosts;
            using (var dm = new PrxHostDataManager())
                hosts = dm.GetUserHosts(0, true, null, null, null, null, null, null, null, null, null, null, false, 0, 0, TimeSpan.Zero, null, out _);
            // An unmanaged host has no security on the gateway.
            foreach (ProxyHost host in hosts.Where(x => x.IsManaged))
            {
                // One gateway call per managed host, made before it is known whether the host will
                // produce a row.
                HostSecurity hs = GetHostSecurity(host.HostKey, locale);
                var h = SessionUserGroupRepository.Of(hs.HostRights, sid, inherited);
                var s = SessionUserGroupRepository.Of(hs.SessionRights, sid, inherited);
                // Hosts have no group-level rights, so only the host and session entries decide
                // whether a row is kept.
                if (h.Count + s.Count == 0)
                    continue;
                rows.Add(new ProxyHostSecurity
                {
                    HostKey = host.HostKey, StationName = host.StationName, UserSID = sid,
                    HostMaxAccess = SessionUserGroupRepository.Mask(h), SessionMaxAccess = SessionUserGroupRepository.Mask(s),
                    HostRightsDisplay = SessionUserGroupRepository.Text(h), SessionRightsDisplay = SessionUserGroupRepository.Text(s),
                    ViewHostPermissions = true, ViewSessionPermissions = true
                });
            }
            var result = new ProxyHostSecurityCollection();
            // The extra names are passed to Page in pairs, as in the group rows.
            result.AddRange(SessionConfigurationRepository.Page(rows, orderBy, page, pageSize, out totalRows,
                "HostAccessMask", "HostMaxAccess", "SessionAccessMask", "SessionMaxAccess"));
            return result;
        }
    }
}
