/*
 * Plain data object for one account or group, holding name, authority, friendly name, email
 * address, account id and a group flag, which PIMAccountCollection stores and returns.
 */
namespace Proxy.Identity.PIMInterfaceLib
{
    public class PIMAccount : IPIMAccount
    {
        public PIMAccount() { }
        /// <summary>
        /// Copies each argument straight into the matching property without any checks, so null
        /// strings stay null.
        /// </summary>
        public PIMAccount(string Name, string Authority, string FriendlyName, string EmailAddress, string AccountID, bool IsGroup)
        {
            this.name = Name;
            this.authority = Authority;
            this.friendlyName = FriendlyName;
            this.emailAddress = EmailAddress;
            this.accountID = AccountID;
            this.isGroup = IsGroup;

        }
        public string? name { get; set; }
        public string? authority{ get; set; }
        public string? friendlyName{ get; set; }
        public string? emailAddress{ get; set; }
        public string? accountID{ get; set; }
        public bool isGroup { get; set; }
    }
}
