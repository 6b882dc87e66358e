/*
 * Reads gateway accounts from the PrxAccount table. GetUserCategoryData returns one filtered,
 * sorted page with the total count, joined with the workstation name and the account's group IDs;
 * GetAccount returns all accounts matching exact values. Each filter is a nullable parameter
 * tested as "@x IS NULL OR ...", so passing null switches that filter off. Both go through one
 * DataManagerDb owned by the instance and released in Dispose.
 */
using System;
using System.Text.RegularExpressions;
using Proxy.Common.Enums;
using Proxy.Entity.Web;

namespace Proxy.Data
{
    /// <summary>The gateway's accounts and their user categories (PrxAccount).</summary>
    public partial class PrxAccountDataManager : IDisposable
    {
        private readonly DataManagerDb m_Db = new DataManagerDb();
        /// <summary>
        /// Sort text is used only when made of word characters, dots, commas and spaces; anything
        /// else falls back to sorting by account name.
        /// </summary>
        private static readonly Regex s_OrderBy = new Regex(@"^[\w\., ]*$");

        /// <summary>
        /// A page of accounts matching every filter given (null: any). Names are LIKE patterns; identityId is the account's
        /// token. LastLogin is shifted by localTimeOffset; a personal user carries its primary workstation.
        /// </summary>
        public UserCategoryDataCollection GetUserCategoryData(string accountName, string accountId, string displayName, byte? userCategory, int offset, int rows,
            string orderBy, int? identityId, out int totalRows, TimeSpan localTimeOffset, string accountAuthority, byte? accountType, string dateTimeFormat)
        {
            var result = new UserCategoryDataCollection();
            // The added % signs let name and authority match anywhere in the value, while the
            // display name is used as given as a LIKE pattern. An empty orderBy passes the pattern
            // and leaves the page unsorted, since Page then drops ORDER BY. Fields are read partly
            // by position, so the column list must keep its order; ordinal 9, for instance, is
            // TokenId as IdentityId. LastLogin is shifted (10:00 with an offset of +2 hours reads
            // 12:00) and stays null when NULL.
            result.AddRange(m_Db.Page("a.AccountFullName, a.AccountSid, a.AccountType, a.LastLogin, a.DateCreated, a.DateModified, a.WorkstationId, w.StationName, a.UserCategory, " +
                "a.TokenId AS IdentityId, a.EmailAddress, a.DisplayName, a.AccountAuthority, a.AccountFullName AS AccountName, (SELECT GROUP_CONCAT(g.GroupId) FROM PrxAccountGroup g WHERE g.TokenId = a.TokenId) AS GroupIds",
                "FROM PrxAccount a LEFT JOIN PrxWorkstation w ON w.HostId = a.WorkstationId WHERE (@name IS NULL OR a.AccountFullName LIKE CONCAT('%', @name, '%')) " +
                "AND (@sid IS NULL OR a.AccountSid = @sid) AND (@display IS NULL OR a.DisplayName LIKE @display) AND (@category IS NULL OR a.UserCategory = @category) " +
                "AND (@token IS NULL OR a.TokenId = @token) AND (@authority IS NULL OR a.AccountAuthority LIKE CONCAT('%', @authority, '%')) AND (@type IS NULL OR a.AccountType = @type)",
                orderBy != null && s_OrderBy.IsMatch(orderBy) ? orderBy : "a.AccountFullName", offset, rows, r => new UserCategoryData
                {
                    ObjectName = r.GetString(0), ObjectSID = r.GetString(1), ObjectType = ((ProxyAccountType)r.GetByte(2)).ToString(),
                    LastLogin = r.IsDBNull(3) ? (DateTime?)null : r.GetDateTime(3).Add(localTimeOffset), DateCreated = r.GetDateTime(4), DateModified = r.GetDateTime(5),
                    WorkstationId = r.IsDBNull(6) ? (Guid?)null : DataManagerDb.Id(r, "WorkstationId"), StationName = DataManagerDb.Text(r, "StationName"),
                    ProxyUserCategory = (ProxyUserCategory)r.GetInt32(8), DateTimeFormat = dateTimeFormat,
                    IdentityId = r.GetInt32(9), EmailAddress = DataManagerDb.Text(r, "EmailAddress"), DisplayName = DataManagerDb.Text(r, "DisplayName"),
                    AccountAuthority = DataManagerDb.Text(r, "AccountAuthority"), GroupIds = GroupIds(r), SavedGroupIds = GroupIds(r)
                }, out totalRows,
                "@name", accountName, "@sid", accountId, "@display", displayName, "@category", userCategory, "@token", identityId, "@authority", accountAuthority, "@type", accountType));
            return result;
        }

        /// <summary>The accounts matching every filter given (null: any).</summary>
        public ProxyAccountCollection GetAccount(string accountName, string accountId, string accountAuthority, byte? accountType)
        {
            var result = new ProxyAccountCollection();
            // Unlike the page query, every filter here is an exact match, and results are always
            // sorted by account name.
            result.AddRange(m_Db.Query("SELECT AccountSid, AccountFullName, DisplayName, EmailAddress, AccountAuthority, AccountType FROM PrxAccount " +
                "WHERE (@name IS NULL OR AccountFullName = @name) AND (@sid IS NULL OR AccountSid = @sid) AND (@authority IS NULL OR AccountAuthority = @authority) " +
                "AND (@type IS NULL OR AccountType = @type) ORDER BY AccountFullName",
                r => new ProxyAccount
                {
                    AccountId = r.GetString(0), AccountName = r.GetString(1), DisplayName = DataManagerDb.Text(r, "DisplayName"), EmailAddress = DataManagerDb.Text(r, "EmailAddress"),
                    AccountAuthority = DataManagerDb.Text(r, "AccountAuthority"), AccountType = (ProxyAccountType)r.GetByte(5)
                },
                "@name", accountName, "@sid", accountId, "@authority", accountAuthority, "@type", accountType));
            return result;
        }

        public void Dispose()
        {
            m_Db.Dispose();
        }
    }
}
