/*
 * Implements IdentityServer3's user service over a directory file that is reloaded on every call.
 * Password sign-in validates the credentials, then Allowed checks, by the account's authority,
 * whether that kind of sign-in is switched on in the startup settings. IsActiveAsync repeats the
 * same check, and ProfileClaims builds the claims both at sign-in and on profile requests.
 * External sign-in is always refused and the other hooks do nothing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using DirectoryStandIn;
using IdentityServer3.Core.Extensions;
using IdentityServer3.Core.Models;
using IdentityServer3.Core.Services;

namespace ProxyIdentityManager
{
    /// <summary>
    /// Signs users in against the Windows domain (and the Entra ID tenant when allowed) and gives
    /// their profile claims: sub, name, e-mail, display name, group ids and PIMauthority.
    /// </summary>
    public class ProxyUserService : IUserService
    {
        /// <summary>
        /// The standard WS identity groups claim type; its value here is one comma-separated string
        /// of group ids, not one claim per group.
        /// </summary>
        private const string GroupsClaim = "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/groups";

        private static bool Allowed(DirectoryFile directory, DirectoryAccount account)
        {
            SettingsModel settings = GlobalState.StartupConfiguration;
            // The length test keeps an account with an empty authority from counting as Entra ID
            // when no tenant is set.
            bool entra = account.Authority == directory.EntraTenant && directory.EntraTenant.Length > 0;
            return entra ? settings.UseAzureADAuthentication : settings.UseLocalDomainAuthentication;
        }

        /// <summary>"CORP (corp.example.com)" for a domain, the tenant name for Entra ID.</summary>
        private static string Authority(DirectoryFile directory, DirectoryAccount account)
        {
            var domain = directory.Domains.FirstOrDefault(d => d.Key == account.Authority);
            // When no domain matches, FirstOrDefault yields a default pair whose Key is null, and
            // the raw authority is used.
            return domain.Key == null ? account.Authority : domain.Key + " (" + domain.Value + ")";
        }

        private static string AccountName(DirectoryAccount account) =>
            GlobalState.StartupConfiguration.PreferUPNname && account.Email.Length > 0 ? account.Email : account.Authority + "\\" + account.Name;

        public static List<Claim> ProfileClaims(DirectoryFile directory, DirectoryAccount account) => new List<Claim>
        {
            new Claim("name", AccountName(account)),
            new Claim(ClaimTypes.Email, account.Email),
            new Claim(ClaimTypes.Name, account.FriendlyName),
            new Claim(GroupsClaim, string.Join(",", directory.GroupsOf(account).Select(g => g.Id))),
            new Claim("PIMauthority", Authority(directory, account)),
        };

        public Task AuthenticateLocalAsync(LocalAuthenticationContext context)
        {
            var directory = DirectoryFile.Load();
            var account = directory.Validate(null, context.UserName, context.Password);
            if (account == null || !Allowed(directory, account))
            {
                // Unknown accounts and accounts whose kind of sign-in is off get the same message.
                // The bad-password record is skipped when no manager is set.
                GlobalState._badPasswordManager?.RecordBadPassword(context.UserName);
                LogManager.PrxLog.WriteWarning("ProxyUserService: sign-in refused for '{0}'", context.UserName);
                context.AuthenticateResult = new AuthenticateResult("Invalid username or password");
            }
            else
            {
                LogManager.PrxLog.WriteInfo("ProxyUserService: '{0}' signed in", context.UserName);
                // The subject id is the account Id, which GetProfileDataAsync and IsActiveAsync
                // later match against.
                context.AuthenticateResult = new AuthenticateResult(account.Id, AccountName(account), ProfileClaims(directory, account), "idsrv", "password");
            }
            return Task.FromResult(0);
        }

        public Task GetProfileDataAsync(ProfileDataRequestContext context)
        {
            var directory = DirectoryFile.Load();
            // Groups are excluded, so a subject id that names a group gets null claims.
            var account = directory.Accounts.FirstOrDefault(a => !a.IsGroup && a.Id == context.Subject.GetSubjectId());
            context.IssuedClaims = account == null ? null : ProfileClaims(directory, account);
            return Task.FromResult(0);
        }

        public Task IsActiveAsync(IsActiveContext context)
        {
            var directory = DirectoryFile.Load();
            var account = directory.Accounts.FirstOrDefault(a => !a.IsGroup && a.Id == context.Subject.GetSubjectId());
            // Because Allowed is checked again, turning off an authority's sign-in also
            // deactivates subjects already signed in through it.
            context.IsActive = account != null && Allowed(directory, account);
            return Task.FromResult(0);
        }

        public Task PreAuthenticateAsync(PreAuthenticationContext context) => Task.FromResult(0);
        public Task AuthenticateExternalAsync(ExternalAuthenticationContext context)
        {
            context.AuthenticateResult = new AuthenticateResult("External sign-in is not available");
            return Task.FromResult(0);
        }
        public Task PostAuthenticateAsync(PostAuthenticationContext context) => Task.FromResult(0);
        public Task SignOutAsync(SignOutContext context) => Task.FromResult(0);
    }
}
