/*
 * Looks up hosts a console user can see through PrxHostDataManager.GetUserHosts. Single lookups by
 * id, key or PIN all go through Find, and group listings through GetHostForGroup. Empty filter
 * strings are turned into nulls before the query. Station names can optionally be HTML-encoded in
 * place on the returned objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Proxy.Common.Enums;
using Proxy.Data;
using Proxy.Entity.Web;

namespace BrineLio.Models
{
    /// <summary>The hosts a console user sees: all hosts for administrators, else those listed for the account. Each call opens and disposes its own PrxHostDataManager.</summary>
    public static partial class SessionUserHostRepository
    {
        /// <summary>
        /// Only SystemAdministrator and Administrator see every host; other categories are limited
        /// to the hosts listed for their token.
        /// </summary>
        private static bool SeesAll(UserCategoryEnum category) =>
            category == UserCategoryEnum.SystemAdministrator || category == UserCategoryEnum.Administrator;

        public static ProxyHost GetHostByHostKey(string hostKey, UserCategoryEnum category, TimeSpan localTimeOffset, string dateTimeFormat, int tokenId, bool isOperationModeHosted)
        {
            // Null when the key is empty, or when no visible host has it.
            return Find(category, tokenId, null, hostKey, null, localTimeOffset, dateTimeFormat, false).FirstOrDefault();
        }

        public static ProxyHost GetHostById(Guid hostId, UserCategoryEnum category, TimeSpan localTimeOffset, string dateTimeFormat, int tokenId, bool encodeStationName, bool isOperationModeHosted)
        {
            return Find(category, tokenId, hostId, null, null, localTimeOffset, dateTimeFormat, encodeStationName).FirstOrDefault();
        }

        /// <summary>
        /// An empty PIN returns an empty collection without touching the database.
        /// </summary>
        public static ProxyHostCollection SearchHostByPin(string pin, UserCategoryEnum category, TimeSpan localTimeOffset, string dateTimeFormat, int tokenId, bool encodeStationName, bool isOperationModeHosted)
        {
            var hosts = new ProxyHostCollection();
            hosts.AddRange(Find(category, tokenId, null, null, pin, localTimeOffset, dateTimeFormat, encodeStationName));
            return hosts;
        }

        /// <summary>A page of the group's hosts matching the criteria; the All Hosts and My Hosts groups list every host the user sees.</summary>
        public static IEnumerable<UserHost> GetHostForGroup(UserHostSearchCriteria sc, out int totalCount, bool isOperationModeHosted)
        {
            // The All Hosts and My Hosts ids, and an empty id, all become a null group, so the
            // query is not limited to one group. Any other id lists only that group's hosts.
            Guid? groupId = sc.GroupId == SessionRepository.AllHostId || sc.GroupId == SessionRepository.MyHostId || sc.GroupId == Guid.Empty ? (Guid?)null : sc.GroupId;
            using (var dm = new PrxHostDataManager())
            {
                var hosts = dm.GetUserHosts(sc.TokenId, SeesAll(sc.UserCategory), groupId, Workstation(sc.WorkstationId), null, Filter(sc.HostPIN),
                    Filter(sc.StationName), Filter(sc.MachineName), Filter(sc.IpAddress), Filter(sc.LoggedInUser), Filter(sc.HostVersion),
                    sc.SortExpression, false, sc.PageNumber, sc.RowsPerPage,
                    sc.LocalTimeOffset, sc.DateTimeFormat, out totalCount);
                // Encoding runs inside the using block, on the list just returned.
                return Encode(hosts, sc.EncodeStationName);
            }
        }

        /// <summary>A workstation restriction that is not a host id matches no host.</summary>
        private static Guid? Workstation(string workstationId) =>
            string.IsNullOrEmpty(workstationId) ? (Guid?)null : Guid.TryParse(workstationId, out Guid id) ? id : Guid.Empty;

        /// <summary>
        /// Turns an empty string into null so the query does not filter on that field.
        /// </summary>
        private static string Filter(string value) => string.IsNullOrEmpty(value) ? null : value;

        private static List<ProxyHost> Find(UserCategoryEnum category, int tokenId, Guid? hostId, string hostKey, string pin, TimeSpan localTimeOffset, string dateTimeFormat, bool encodeStationName)
        {
            // With no id, key or PIN, returns an empty list rather than querying every visible
            // host.
            if (hostId == null && string.IsNullOrEmpty(hostKey) && string.IsNullOrEmpty(pin))
                return new List<ProxyHost>();
            using (var dm = new PrxHostDataManager())
            {
                // Page number and size 0, and a null sort, are the same for all three lookups.
                var hosts = dm.GetUserHosts(tokenId, SeesAll(category), null, hostId, Filter(hostKey), Filter(pin), null, null, null, null, null,
                    null, false, 0, 0, localTimeOffset, dateTimeFormat, out _);
                return Encode(hosts, encodeStationName);
            }
        }

        private static List<ProxyHost> Encode(List<ProxyHost> hosts, bool encodeStationName)
        {
            if (encodeStationName)
                hosts.ForEach(h => h.StationName = HttpUtility.HtmlEncode(h.StationName));
            return hosts;
        }
    }
}
