using Proxy.Common.Enums;

namespace Proxy.Entity.Web
{
    /// <summary>
    /// An authority of the identity manager: "NETBIOS (dns.name)" for a directory domain, a bare
    /// name for the machine's own accounts. Searches name the authority as it was given.
    /// </summary>
    public partial class DomainInfo
    {
        public DomainInfo() { }

        public DomainInfo(string authority)
        {
            DomainSearchName = authority ?? string.Empty;
            int open = DomainSearchName.IndexOf('(');
            int close = DomainSearchName.LastIndexOf(')');
            IsActiveDirectory = open > 0 && close > open + 1;
            NetBIOSName = (open > 0 ? DomainSearchName.Substring(0, open) : DomainSearchName).Trim();
            DomainDNSName = IsActiveDirectory ? DomainSearchName.Substring(open + 1, close - open - 1).Trim() : NetBIOSName;
            DomainType = IsActiveDirectory ? "Active Directory" : "Local";
        }

        public string DomainSearchName { get; set; }

        public bool IsActiveDirectory { get; set; }
    }

    /// <summary>A search hit as the console names it: the account is the hit's name and SID.</summary>
    public partial class ADSearchResult
    {
        public string AccountName { get { return Name; } set { Name = value; } }
        public string AccountId { get { return SID; } set { SID = value; } }
        public string AccountAuthority { get; set; }
        public ProxyAccountType AccountType { get; set; }
    }
}
