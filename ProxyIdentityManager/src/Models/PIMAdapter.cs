/*
 * Puts the directory look-ups (authorities, account search, a computer's distinguished name and
 * memberships) behind IPIMAdapter. A static slot holds the instance the rest of the identity
 * manager uses, and the one implementation here wraps PIMInterface_v11, configured from the
 * startup settings.
 */
using System.Threading.Tasks;
using Proxy.Identity.PIMInterfaceLib;

namespace ProxyIdentityManager.Models
{
    /// <summary>The directory look-ups the PIM API answers.</summary>
    public interface IPIMAdapter
    {
        string GetAccountAuthorities();
        string GetComputerAuthorities();
        Task<IPIMAccountCollection> SearchForAccountsAsync(string Authority, string SearchText, PIMSearchFlags Flags, int SizeLimit);
        string GetDistinguishedNameForComputer(string Authority, string MachineName);
        string GetMembershipsForComputer(string Authority, string MachineName);
    }

    public static class PIMAdapter
    {
        /// <summary>
        /// Shared, settable slot: callers get whatever adapter was last assigned, and null until
        /// one is.
        /// </summary>
        public static IPIMAdapter Instance { get; set; }
    }

    /// <summary>
    /// Answers from the local directory through PIMInterfaceLib, with the LDAPS and account-name
    /// choices of the current settings; with local domain sign-in off there are no authorities.
    /// </summary>
    public class PIMInterfaceLibAdapter : IPIMAdapter
    {
        private readonly PIMInterface_v11 pim_ = new PIMInterface_v11();
        /// <summary>
        /// The settings object is captured when the adapter is built; if StartupConfiguration is
        /// later replaced, this adapter keeps the old one.
        /// </summary>
        private readonly SettingsModel settings_ = GlobalState.StartupConfiguration;

        public PIMInterfaceLibAdapter()
        {
            var flags = PIMLocalAccessFlags.None;
            if (settings_.RequireLDAPS) flags |= PIMLocalAccessFlags.UseLDAPS;
            if (!settings_.PreferUPNname) flags |= PIMLocalAccessFlags.PreferSAMAccountName;
            // LDAPS is required only when the settings ask for it, and SAM account names are
            // preferred unless UPN names are.
            pim_.configuration.localAccessFlags = flags;
        }

        public string GetAccountAuthorities() => settings_.UseLocalDomainAuthentication ? pim_.accountAuthorities : "";
        public string GetComputerAuthorities() => settings_.UseLocalDomainAuthentication ? pim_.computerAuthorities : "";

        public Task<IPIMAccountCollection> SearchForAccountsAsync(string Authority, string SearchText, PIMSearchFlags Flags, int SizeLimit) =>
            Task.FromResult(settings_.UseLocalDomainAuthentication ? pim_.SearchForAccounts(Authority, SearchText, Flags, SizeLimit) : new PIMAccountCollection());

        /// <summary>
        /// These two pass straight through to PIMInterface_v11 without consulting the sign-in
        /// setting.
        /// </summary>
        public string GetDistinguishedNameForComputer(string Authority, string MachineName) => pim_.GetDistinguishedNameForComputer(Authority, MachineName);
        public string GetMembershipsForComputer(string Authority, string MachineName) => pim_.GetMembershipsForComputer(Authority, MachineName);
    }
}
