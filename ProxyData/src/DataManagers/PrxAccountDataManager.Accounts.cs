/*
 * Reads and writes gateway accounts in PrxAccount and the tables hung on it. Lookups by token, SID
 * or name share one column list and map rows to ProxyAccount; the gateway account listings instead
 * read a derived table whose columns carry GatewayAccount's member names, so rows can be mapped by
 * name and then adjusted. UpdateUserCategory and GetTokenId first write the account row keyed by
 * its SID, then read its TokenId back, because the upsert returns no token; the group links use
 * that token, while the per-user group and host lists are keyed by account name.
 */
using System;
using System.Data;
using System.Linq;
using Proxy.Common.Enums;
using Proxy.Entity.Web;

namespace Proxy.Data
{
    public partial class PrxAccountDataManager
    {
        /// <summary>
        /// Accounts reads columns 0, 1, 2 and 6 by position, so this order must stay; the trailing
        /// space lets a WHERE clause be appended directly.
        /// </summary>
        private const string AccountColumns = "SELECT TokenId, AccountSid, AccountFullName, DisplayName, EmailAddress, AccountAuthority, AccountType FROM PrxAccount ";

        /// <summary>The account of this token (none or one).</summary>
        public ProxyAccountCollection GetAccountById(int identityId) => Accounts("WHERE TokenId = @id", "@id", identityId);

        /// <summary>The account of this SID (none or one).</summary>
        public ProxyAccountCollection GetAccountBySid(string accountId) => Accounts("WHERE AccountSid = @sid", "@sid", accountId);

        /// <summary>Accounts whose name matches the LIKE pattern's text anywhere, by name.</summary>
        public ProxyAccountCollection GetAccountByName(string accountName) =>
            Accounts("WHERE AccountFullName LIKE CONCAT('%', @name, '%') ORDER BY AccountFullName", "@name", accountName ?? "");

        private ProxyAccountCollection Accounts(string where, params object[] nameValues)
        {
            var result = new ProxyAccountCollection();
            // TokenId, AccountSid and AccountFullName are read by position; the other text columns
            // go through DataManagerDb.Text by column name.
            result.AddRange(m_Db.Query(AccountColumns + where, r => new ProxyAccount
            {
                IdentityId = r.GetInt32(0), AccountId = r.GetString(1), AccountName = r.GetString(2), DisplayName = DataManagerDb.Text(r, "DisplayName"),
                EmailAddress = DataManagerDb.Text(r, "EmailAddress"), AccountAuthority = DataManagerDb.Text(r, "AccountAuthority"), AccountType = (ProxyAccountType)r.GetByte(6)
            }, nameValues));
            return result;
        }

        /// <summary>
        /// Saves an account with its category (by SID: a new one is added), the rights it is given (gateway data, settings, operations;
        /// group, host, session), its primary workstation (hostId, a GUID) and, replaced or added to, the groups it is given.
        /// Its per-user group and host lists are dropped: they are filled again on its next lookup.
        /// </summary>
        public void UpdateUserCategory(int identityId, string accountId, string accountName, UserCategoryEnum userCategory, bool replaceGroups,
            string accountAuthority, ProxyAccountType accountType, string[] groupIds, string hostId, string ipAddress, string emailAddress, string displayName,
            int dataAccess, int settingAccess, int operationAccess, int groupAccess, int hostAccess, int sessionAccess)
        {
            // Only the out target of the TryParse in the statement below.
            Guid workstation;
            // On a duplicate key the update branch copies the new row's values through VALUES()
            // and stamps DateModified. A hostId that does not parse as a GUID, null included,
            // stores NULL as the workstation, since Value turns null into DBNull.
            m_Db.Execute("INSERT INTO PrxAccount (AccountSid, AccountFullName, UserCategory, SettingMaxAccess, EmailAddress, DisplayName, AccountAuthority, AccountType, " +
                "WorkstationId, IpAddress, DataMaxAccess, OperationMaxAccess, GroupAccess, HostAccess, SessionAccess) " +
                "VALUES (@sid, @name, @category, @settings, @email, @display, @authority, @type, @station, @ip, @data, @operations, @groups, @hosts, @sessions) " +
                "ON DUPLICATE KEY UPDATE AccountFullName = VALUES(AccountFullName), UserCategory = VALUES(UserCategory), SettingMaxAccess = VALUES(SettingMaxAccess), " +
                "EmailAddress = VALUES(EmailAddress), DisplayName = VALUES(DisplayName), AccountAuthority = VALUES(AccountAuthority), AccountType = VALUES(AccountType), " +
                "WorkstationId = VALUES(WorkstationId), IpAddress = VALUES(IpAddress), DataMaxAccess = VALUES(DataMaxAccess), OperationMaxAccess = VALUES(OperationMaxAccess), " +
                "GroupAccess = VALUES(GroupAccess), HostAccess = VALUES(HostAccess), SessionAccess = VALUES(SessionAccess), DateModified = UTC_TIMESTAMP(6)",
                "@sid", accountId, "@name", accountName, "@category", (int)userCategory, "@settings", settingAccess, "@email", emailAddress, "@display", displayName,
                "@authority", accountAuthority, "@type", (byte)accountType, "@station", Guid.TryParse(hostId, out workstation) ? workstation.ToString() : null, "@ip", ipAddress,
                "@data", dataAccess, "@operations", operationAccess, "@groups", groupAccess, "@hosts", hostAccess, "@sessions", sessionAccess);
            // Read back by SID so that new and existing accounts both yield their token.
            int token = Convert.ToInt32(m_Db.Scalar("SELECT TokenId FROM PrxAccount WHERE AccountSid = @sid", "@sid", accountId));
            // Without replaceGroups the existing links stay and the INSERT IGNORE below skips
            // pairs already present.
            if (replaceGroups)
                m_Db.Execute("DELETE FROM PrxAccountGroup WHERE TokenId = @token", "@token", token);
            // A null groupIds adds nothing, and ids that are not GUIDs are skipped: {"abc", a
            // GUID} gives one insert.
            foreach (string id in groupIds ?? new string[0])
                if (Guid.TryParse(id, out Guid groupId))
                    m_Db.Execute("INSERT IGNORE INTO PrxAccountGroup (TokenId, GroupId) VALUES (@token, @id)", "@token", token, "@id", groupId.ToString());
            // Two statements in one command, both matched on the account name passed in, not on
            // the token.
            m_Db.Execute("DELETE FROM PrxUserGroup WHERE UserName = @name; DELETE FROM PrxUserHost WHERE UserName = @name", "@name", accountName);
        }

        /// <summary>The token (TokenId) of a signed-in account; an account never imported is added with the category the gateway gives it.</summary>
        public int GetTokenId(string accountId, string accountName, int userCategory)
        {
            // INSERT IGNORE leaves a known SID's row as it is, so its name and category are not
            // updated here.
            m_Db.Execute("INSERT IGNORE INTO PrxAccount (AccountSid, AccountFullName, UserCategory) VALUES (@sid, @name, @category)",
                "@sid", accountId, "@name", accountName, "@category", userCategory);
            return Convert.ToInt32(m_Db.Scalar("SELECT TokenId FROM PrxAccount WHERE AccountSid = @sid", "@sid", accountId));
        }

        /// <summary>Removes the account, the groups it was given and its per-user group and host lists.</summary>
        public void RemoveUserCategory(int identityId)
        {
            // The per-user lists go first: their subqueries find the account name through the
            // PrxAccount row that the last statement deletes.
            m_Db.Execute("DELETE FROM PrxUserGroup WHERE UserName IN (SELECT AccountFullName FROM PrxAccount WHERE TokenId = @token); " +
                "DELETE FROM PrxUserHost WHERE UserName IN (SELECT AccountFullName FROM PrxAccount WHERE TokenId = @token); " +
                "DELETE FROM PrxAccountGroup WHERE TokenId = @token; DELETE FROM PrxAccount WHERE TokenId = @token", "@token", identityId);
        }

        /// <summary>
        /// Renames PrxAccount's columns to GatewayAccount's member names, which the WHERE clauses,
        /// the ORDER BY and DataManagerDb.Map then use; callers put their own SELECT list in front.
        /// </summary>
        private const string GatewayAccountRows = "FROM (SELECT TokenId AS IdentityId, AccountSid AS AccountId, AccountFullName AS AccountName, AccountAuthority, DisplayName, " +
            "EmailAddress, AccountType, LastLogin, UserCategory FROM PrxAccount) x ";

        /// <summary>
        /// A page of the gateway's identities matching every filter given (null: any): name and authority as a part of the text, SID, logged in
        /// since lastLogin, token. LastLogin is shifted by localTimeOffset. orderBy names the row's members.
        /// </summary>
        public GatewayAccountCollection GetGatewayAccounts(string accountName, string accountAuthority, string accountId, int offset, int rows, string orderBy,
            DateTime? lastLogin, int? identityId, out int totalRows, TimeSpan localTimeOffset, string dateTimeFormat)
        {
            var result = new GatewayAccountCollection();
            // A null parameter switches its filter off. orderBy becomes part of the statement text
            // rather than a parameter, so it is used only when it matches s_OrderBy, otherwise
            // AccountName; totalRows is filled by Page.
            result.AddRange(m_Db.Page("*", GatewayAccountRows + "WHERE (@name IS NULL OR AccountName LIKE CONCAT('%', @name, '%')) AND (@authority IS NULL OR AccountAuthority LIKE CONCAT('%', @authority, '%')) " +
                "AND (@sid IS NULL OR AccountId = @sid) AND (@since IS NULL OR LastLogin >= @since) AND (@token IS NULL OR IdentityId = @token)",
                !string.IsNullOrEmpty(orderBy) && s_OrderBy.IsMatch(orderBy) ? orderBy : "AccountName", offset, rows, r => GatewayAccount(r, localTimeOffset, dateTimeFormat), out totalRows,
                "@name", accountName, "@authority", accountAuthority, "@sid", accountId, "@since", lastLogin, "@token", identityId));
            return result;
        }

        /// <summary>Identities whose name holds the text, by name.</summary>
        public GatewayAccountCollection GetGatewayAccountByName(string accountName)
        {
            var result = new GatewayAccountCollection();
            // A null name becomes empty, and LIKE '%%' then matches every non-null name.
            result.AddRange(m_Db.Query("SELECT * " + GatewayAccountRows + "WHERE AccountName LIKE CONCAT('%', @name, '%') ORDER BY AccountName",
                r => GatewayAccount(r, TimeSpan.Zero, null), "@name", accountName ?? ""));
            return result;
        }

        private static GatewayAccount GatewayAccount(IDataRecord r, TimeSpan localTimeOffset, string dateTimeFormat)
        {
            // Map fills the members named by x's columns; the lines below adjust what the columns
            // alone do not give.
            var account = DataManagerDb.Map<GatewayAccount>(r);
            // AccountSid is a copy of AccountId.
            account.AccountSid = account.AccountId;
            // The stored AccountType number, shown as its ProxyAccountType name; a number without
            // a name shows as its digits.
            account.AccountTypeString = ((ProxyAccountType)Convert.ToInt32(r["AccountType"])).ToString();
            // AccountType is overwritten from UserCategory, so the stored AccountType column only
            // feeds the string above.
            account.AccountType = UserAccountTypeOf((ProxyUserCategory)Convert.ToInt32(r["UserCategory"]));
            // A null LastLogin stays null; with an offset of +02:00, 10:00 becomes 12:00.
            account.LastLogin = account.LastLogin?.Add(localTimeOffset);
            account.DateTimeFormat = dateTimeFormat;
            return account;
        }

        /// <summary>
        /// Personal and Master map to themselves, Administrator and System both to Admin, and any
        /// other category to Unknown.
        /// </summary>
        private static UserAccountType UserAccountTypeOf(ProxyUserCategory category) =>
            category == ProxyUserCategory.usercatPersonal ? UserAccountType.Personal : category == ProxyUserCategory.usercatMaster ? UserAccountType.Master
            : category == ProxyUserCategory.usercatAdministrator || category == ProxyUserCategory.usercatSystem ? UserAccountType.Admin : UserAccountType.Unknown;

        /// <summary>
        /// Splits comma-separated text and drops empty entries: "a,,b," gives ["a", "b"]; null text
        /// gives an empty array.
        /// </summary>
        private static string[] GroupIds(IDataRecord r) =>
            DataManagerDb.Text(r, "GroupIds")?.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries) ?? new string[0];
    }
}
