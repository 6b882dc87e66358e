using Proxy.Common.Enums;
using Proxy.Entity.Web;

namespace Proxy.Data
{
    public partial class PrxAccountDataManager
    {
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
            result.AddRange(m_Db.Query(AccountColumns + where, r => new ProxyAccount
            {
                IdentityId = r.GetInt32(0), AccountId = r.GetString(1), AccountName = r.GetString(2), DisplayName = DataManagerDb.Text(r, "DisplayName"),
                EmailAddress = DataManagerDb.Text(r, "EmailAddress"), AccountAuthority = DataManagerDb.Text(r, "AccountAuthority"), AccountType = (ProxyAccountType)r.GetByte(6)
            }, nameValues));
            return result;
        }
    }
}
