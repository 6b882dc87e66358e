/*
 * Answers PIM look-ups by loading the directory file again on every call, with nothing cached
 * between calls. Authorities passed in are cut down to their NetBIOS part for the directory
 * search, while the results keep the caller's full authority text. The operation-mode, UPN and
 * LDAPS answers are fixed strings.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using DirectoryStandIn;
using ProxySDKv10;
using static Proxy.Identity.Log.LogManager;

namespace Proxy.Identity.PIMInterfaceLib
{
    /// <summary>
    /// Answers PIM look-ups from the directory this machine belongs to (here the directory file of
    /// the Active Directory stand-in). Authorities read "NETBIOS (dns.name)" for each domain, then the machine name.
    /// </summary>
    public class LocalMachineInterface : IPIMInterfaceImpl
    {
        /// <summary>
        /// Upper bound for SearchForAccounts; a requested limit of 0 also means this value.
        /// </summary>
        public const int MAX_LIMIT = 1000;
        private static readonly char[] parens = { '(', ')' };
        /// <summary>
        /// Only PreferSAMAccountName is read here, by SearchForAccounts when it chooses the name of
        /// a found account.
        /// </summary>
        private readonly PIMLocalAccessFlags localAccessFlags_;

        public LocalMachineInterface(PIMLocalAccessFlags localAccessFlags)
        {
            localAccessFlags_ = localAccessFlags;
        }

        /// <summary>
        /// The local directory has no discovery data, so callers get null.
        /// </summary>
        public PIMDiscoveryInformation GetDiscoveryInformation() => null;

        private string GetAllAuthorities()
        {
            var directory = DirectoryFile.Load();
            // With one domain CORP mapped to corp.example.com on machine WS01, this gives "CORP
            // (corp.example.com),WS01". The machine name always comes last.
            return string.Join(",", directory.Domains.Select(d => d.Key + " (" + d.Value + ")").Concat(new[] { Environment.MachineName }));
        }

        public Task<string> GetAccountAuthorities() => Task.FromResult(GetAllAuthorities());
        public Task<string> GetComputerAuthorities() => Task.FromResult(GetAllAuthorities());

        /// <summary>"CORP (corp.example.com)" gives "CORP"; a value without parentheses is taken whole.</summary>
        public static string NetBIOSName(string authority) => (authority ?? "").Split(parens)[0].Trim();

        public Task<PIMAccountCollection> SearchForAccounts(string Authority, string SearchText, PIMSearchFlags Flags, int SizeLimit)
        {
            // A limit of 0 becomes 1000, and 1 to 1000 pass unchanged. A negative value or 1001
            // throws before the directory is read.
            if (SizeLimit == 0)
                SizeLimit = MAX_LIMIT;
            else if (SizeLimit < 1 || SizeLimit > MAX_LIMIT)
                throw new Exception("Limit " + SizeLimit.ToString() + " out of bounds.");

            string netBIOSName = NetBIOSName(Authority);
            var accounts = new PIMAccountCollection();
            // The Users bit asks for people and the Groups bit asks for groups, so Flags of None
            // passes false for both.
            foreach (var found in DirectoryFile.Load().Search(netBIOSName, SearchText, (Flags & PIMSearchFlags.Users) != 0, (Flags & PIMSearchFlags.Groups) != 0, SizeLimit))
            {
                // Groups, the PreferSAMAccountName option, or an account without email get
                // "NETBIOS\name". Otherwise the email address is the name, so a user with an email
                // and no option set is listed by address.
                string name = found.IsGroup || (localAccessFlags_ & PIMLocalAccessFlags.PreferSAMAccountName) != 0 || found.Email.Length == 0
                    ? netBIOSName + @"\" + found.Name : found.Email;
                // The friendly name falls back to the chosen name. The account keeps the caller's
                // full Authority text, not the NetBIOS part.
                accounts.Add(new PIMAccount(name, Authority, string.IsNullOrEmpty(found.FriendlyName) ? name : found.FriendlyName,
                    found.Email ?? string.Empty, found.Id, found.IsGroup));
            }
            PrxLog.WriteInfo("LocalMachineInterface::SearchForAccounts('{0}', '{1}', {2}, {3}) found {4}", Authority, SearchText, Flags, SizeLimit, accounts.Count);
            return Task.FromResult(accounts);
        }

        /// <summary>
        /// Gives "" when the computer is not found or has no distinguished name.
        /// </summary>
        public Task<string> GetDistinguishedNameForComputer(string Authority, string MachineName) =>
            Task.FromResult(DirectoryFile.Load().Computer(NetBIOSName(Authority), MachineName)?.DistinguishedName ?? "");

        /// <summary>Group DNs joined with ';' (the DNs hold commas); "" for an unknown computer.</summary>
        public Task<string> GetMembershipsForComputer(string Authority, string MachineName)
        {
            var computer = DirectoryFile.Load().Computer(NetBIOSName(Authority), MachineName);
            return Task.FromResult(computer == null ? "" : string.Join(";", computer.Groups));
        }

        public Task<string> GetPIMOperationMode() => Task.FromResult("domain");
        public Task<string> GetPIMPreferUPNname() => Task.FromResult("True");
        public Task<string> GetPIMRequireLDAPS() => Task.FromResult("False");

        public Task<IProxyNamedValues> GetPIMSignonInfo()
        {
            PrxLog.WriteError("LocalMachineInterface::GetPIMSignonInfo no one should be calling this!");
            // Always throws after logging the error, so this call never succeeds on the local back
            // end.
            throw new COMException("ERROR in GetPIMSignonInfo", -2147467263);
        }
    }
}
