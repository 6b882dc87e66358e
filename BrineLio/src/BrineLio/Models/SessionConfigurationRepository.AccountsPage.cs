using System;
using System.Collections.Generic;
using System.Linq;
using Proxy.Entity.Web;

namespace BrineLio.Models
{
    public static partial class SessionConfigurationRepository
    {
        /// <summary>A page (zero-based) of the gateway's entries, sorted by the grid's members (mask columns by their rights).</summary>
        public static ProxyGatewaySecurityCollection GetGatewaySecurity(int page, int pageSize, string orderBy, string locale, out int totalRows)
        {
            var result = new ProxyGatewaySecurityCollection();
            result.AddRange(Page(GatewayRows(locale), orderBy, page, pageSize, out totalRows, GatewayMasks));
            return result;
        }

        /// <summary>A page of the identity's gateway entries (of the account SID when given; with editPermOnly those holding right on all three kinds).</summary>
        public static ProxyGatewaySecurityCollection GetGatewaySecurity(int page, int pageSize, string orderBy, int identityId, string accountId, bool editPermOnly, string locale, out int totalRows)
        {
            const int WRITE_DAC = 0x40000;
            var rows = GatewayRows(locale).Where(r => r.IdentityId == identityId && (accountId == null || r.AccountId == accountId) && (!editPermOnly
                || ((r.DataMaxAccess & WRITE_DAC) != 0 && (r.SettingMaxAccess & WRITE_DAC) != 0 && (r.OperationMaxAccess & WRITE_DAC) != 0)));
            var result = new ProxyGatewaySecurityCollection();
            foreach (var row in Page(rows, orderBy, page, pageSize, out totalRows, GatewayMasks))
            {
                row.ViewDataPermissions = row.ViewSettingsPermissions = row.ViewOperationPermissions = true;
                result.Add(row);
            }
            return result;
        }

        private static readonly string[] GatewayMasks = { "DataServicesAccessMask", "DataMaxAccess", "SettingsAccessMask", "SettingMaxAccess", "OperationsAccessMask", "OperationMaxAccess" };

        /// <summary>Rows sorted by "Member ASC, Member DESC" (renames: grid name, property pairs; unknown members skipped), then page (zero-based) of pageSize; total is all rows.</summary>
        internal static List<T> Page<T>(IEnumerable<T> rows, string orderBy, int page, int pageSize, out int total, params string[] renames)
        {
            var list = rows.ToList();
            total = list.Count;
            IOrderedEnumerable<T> sorted = null;
            foreach (string part in (orderBy ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] words = part.Trim().Split(' ');
                int rename = Array.IndexOf(renames, words[0]);
                var property = typeof(T).GetProperty(rename >= 0 && rename % 2 == 0 ? renames[rename + 1] : words[0]);
                if (property == null)
                    continue;
                Func<T, object> key = x => property.GetValue(x);
                bool descending = words.Length > 1 && words[1].Equals("DESC", StringComparison.OrdinalIgnoreCase);
                sorted = sorted == null ? (descending ? list.OrderByDescending(key) : list.OrderBy(key)) : (descending ? sorted.ThenByDescending(key) : sorted.ThenBy(key));
            }
            return (sorted ?? (IEnumerable<T>)list).Skip(Math.Max(page, 0) * pageSize).Take(pageSize).ToList();
        }
    }
}
