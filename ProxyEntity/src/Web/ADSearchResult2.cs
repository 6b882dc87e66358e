/*
 * Declares directory search hit fields as settable strings, here including an email address and a
 * UPN account name, with no computed members or logic.
 */
using Proxy.Common;

namespace Proxy.Entity.Web
{
    public partial class ADSearchResult : BrineLioBase
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string EmailAddress { get; set; }
        public string SAMAccountName { get; set; }
        public string UPNAccountName { get; set; }
        public string SID { get; set; }
    }
}
