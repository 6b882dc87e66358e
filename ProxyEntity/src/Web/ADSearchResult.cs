/*
 * Plain data holder for one directory search hit: several name forms and a SID, all settable
 * strings, no logic.
 */
using Proxy.Common;

namespace Proxy.Entity.Web
{
    public class ADSearchResult : BrineLioBase
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string UserPrincipalName { get; set; }
        public string SAMAccountName { get; set; }
        public string SID { get; set; }
    }
}
