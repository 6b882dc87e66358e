using System.Collections.Generic;

namespace Proxy.Identity.PIMInterfaceLib
{
    /// <summary>The accounts of a search as a .NET list, for callers that enumerate them with foreach.</summary>
    public class PIMAccountCollectionNet : List<IPIMAccount>
    {
    }

    public static class PIMInterfaceNetExtensions
    {
        /// <summary>SearchForAccounts, its result copied into a .NET list (null when the search gives none).</summary>
        public static PIMAccountCollectionNet SearchForAccounts_forNET(this PIMInterface_v11 pim, string authority, string searchText, PIMSearchFlags flags, int sizeLimit)
        {
            IPIMAccountCollection found = pim.SearchForAccounts(authority, searchText, flags, sizeLimit);
            if (found == null)
                return null;
            var accounts = new PIMAccountCollectionNet();
            var e = found._NewEnum();
            while (e.MoveNext())
                accounts.Add((IPIMAccount)e.Current);
            return accounts;
        }
    }
}
