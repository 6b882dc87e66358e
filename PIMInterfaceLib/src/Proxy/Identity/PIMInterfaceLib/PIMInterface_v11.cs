/*
 * Wraps an identity back end behind blocking calls: the first member that touches Impl picks the
 * implementation, the identity manager's web API when serverURL is non-empty and the local machine
 * otherwise, and keeps it. Every asynchronous call is run on the thread pool and waited on. Token
 * validation gets the user-info endpoint from that implementation's discovery information and asks
 * it for claims. If the access token yields nothing, the refresh token is traded for a new access
 * token and the request is tried once more. The claims found are then mapped into a PIMAccount, so
 * configuration must be complete before any of these members is used.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Security.Claims;
using System.Threading.Tasks;
using Duende.IdentityModel.Client;
using ProxySDKv10;
using static Proxy.Identity.Log.LogManager;

namespace Proxy.Identity.PIMInterfaceLib
{
    /// <summary>
    /// The .NET PIM interface: with a serverURL it asks the identity manager's web API, without one
    /// the local directory. The choice is made on first use, so serverURL must be set before.
    /// </summary>
    public partial class PIMInterface_v11
    {
        /// <summary>
        /// Assigned once, under syncImpl_, by the Impl getter and never replaced, so later changes
        /// to serverURL or localAccessFlags do not switch implementations.
        /// </summary>
        private IPIMInterfaceImpl impl_;
        private readonly object syncImpl_ = new object();

        public PIMInterface_v11()
        {
            // The configuration object exists from construction, so a caller can fill it in before
            // the first call that reaches Impl.
            configuration = new PIMConfiguration();
        }

        public IPIMConfiguration configuration { get; }

        private IPIMInterfaceImpl Impl
        {
            get
            {
                // The outer check skips the lock once impl_ is set; the inner check stops two
                // threads that both saw null from each building an implementation.
                if (impl_ == null)
                {
                    lock (syncImpl_)
                    {
                        if (impl_ == null)
                        {
                            // A null serverURL throws here and leaves impl_ null, so the next call
                            // tries again; an empty one, for example "", selects the local
                            // machine.
                            if (configuration.serverURL.Length > 0)
                                impl_ = new PIMWebInterface(configuration);
                            else
                                impl_ = new LocalMachineInterface(configuration.localAccessFlags);
                        }
                    }
                }
                return impl_;
            }
        }

        // The web calls run on the pool, so a caller's synchronization context cannot deadlock them.
        private static T Wait<T>(Func<Task<T>> call) => Task.Run(call).GetAwaiter().GetResult();

        /// <summary>
        /// GetResult rethrows the implementation's own exception rather than an AggregateException,
        /// so callers see the original error type.
        /// </summary>
        public string accountAuthorities => Wait(() => Impl.GetAccountAuthorities());
        public string computerAuthorities => Wait(() => Impl.GetComputerAuthorities());
        public string GetPIMOperationMode => Wait(() => Impl.GetPIMOperationMode());
        public string GetPIMPreferUPNname => Wait(() => Impl.GetPIMPreferUPNname());
        public string GetPIMRequireLDAPS => Wait(() => Impl.GetPIMRequireLDAPS());

        public IPIMAccountCollection SearchForAccounts(string Authority, string SearchText, PIMSearchFlags Flags, int SizeLimit) =>
            Wait(() => Impl.SearchForAccounts(Authority, SearchText, Flags, SizeLimit));

        public string GetDistinguishedNameForComputer(string Authority, string MachineName) =>
            Wait(() => Impl.GetDistinguishedNameForComputer(Authority, MachineName));

        public string GetMembershipsForComputer(string Authority, string MachineName) =>
            Wait(() => Impl.GetMembershipsForComputer(Authority, MachineName));

        public IProxyNamedValues GetPIMSignonInfo() => Wait(() => Impl.GetPIMSignonInfo());

        private static string DescribeToken(string token) => string.IsNullOrEmpty(token) ? "<none>" : "<redacted>";

        /// <summary>
        /// The access token is tried first; the refresh token only when that gives no claims.
        /// Claims of the listed types fill the account; without sub and PIMauthority it is refused.
        /// </summary>
        public IPIMAccount ValidateToken(string accessToken, string refreshToken, out string groupMemberships)
        {
            IEnumerable<Claim> claims = null;
            PrxLog.WriteInfo("ValidateToken(access={0}, refresh={1})", DescribeToken(accessToken), DescribeToken(refreshToken));
            if (!string.IsNullOrEmpty(accessToken))
            {
                // A failed user-info fetch is logged and treated like an empty result, so the
                // refresh-token path below still gets its chance.
                try { claims = Wait(() => GetUserInfoClaims(accessToken)); }
                catch (Exception ex) { PrxLog.WriteException(ex); }
                if (claims == null)
                    PrxLog.WriteWarning("ValidateToken(access={0}) failed", DescribeToken(accessToken));
            }
            if (claims == null && !string.IsNullOrEmpty(refreshToken))
            {
                try
                {
                    string newRefreshToken;
                    // The new refresh token obtained here is not passed back to the caller.
                    accessToken = RefreshToken(refreshToken, out newRefreshToken);
                    claims = Wait(() => GetUserInfoClaims(accessToken));
                }
                catch (Exception ex) { PrxLog.WriteException(ex); }
                if (claims == null)
                    PrxLog.WriteWarning("ValidateToken(refresh={0}) failed", DescribeToken(refreshToken));
            }
            // Set before the null check, so groupMemberships stays empty when no groups claim is
            // present.
            groupMemberships = "";
            if (claims == null)
                throw new COMException("UserInfo claims is null - invalid token", -1978924580);

            string accountID = "", authority = "", name = "", friendlyName = "", emailAddress = "";
            foreach (var claim in claims)
            {
                // A later claim of the same type overwrites an earlier one; two groups claims
                // leave only the second value in groupMemberships.
                switch (claim.Type)
                {
                    case "sub": accountID = claim.Value; break;
                    case "name": name = claim.Value; break;
                    case ClaimTypes.Email: emailAddress = claim.Value; break;
                    case ClaimTypes.Name: friendlyName = claim.Value; break;
                    case "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/groups": groupMemberships = claim.Value; break;
                    case "PIMauthority": authority = claim.Value; break;
                }
            }
            // Whitespace-only values count as blank, so a sub of " " is refused the same way as a
            // missing one; both refusals use the same error code.
            if (string.IsNullOrWhiteSpace(accountID) || string.IsNullOrWhiteSpace(authority))
                throw new COMException("AccountID or Authority is blank - invalid data", -1978924580);
            return new PIMAccount(name, authority, friendlyName, emailAddress, accountID, false);
        }

        /// <summary>Returns the new access token; the new refresh token comes back in refreshTokenOut.</summary>
        public string RefreshToken(string refreshTokenIn, out string refreshTokenOut)
        {
            // Item1 holds the access token and Item2 the refresh token, as built in
            // RefreshTokenAsync.
            var result = Wait(() => RefreshTokenAsync(refreshTokenIn));
            refreshTokenOut = result.Item2;
            return result.Item1;
        }

        public async Task<Tuple<string, string>> RefreshTokenAsync(string refreshTokenIn)
        {
            // Without discovery information there is no token endpoint, so this throws rather than
            // returning nulls.
            var info = Impl.GetDiscoveryInformation();
            if (info == null)
                throw new InvalidOperationException("RefreshToken: no discovery information for server '" + configuration.serverURL + "'");
            // The client ID and secret come from configuration and are sent with every refresh
            // request.
            var response = await new HttpClient().RequestRefreshTokenAsync(new RefreshTokenRequest
            {
                Address = info._TokenEndpoint,
                ClientId = configuration.PIMAPIClient,
                ClientSecret = configuration.PIMAPIKey,
                RefreshToken = refreshTokenIn
            });
            if (response.IsError)
            {
                PrxLog.WriteError("RefreshToken: error! Type={0} Error={1} Description={2}", response.ErrorType, response.Error, response.ErrorDescription);
                // Transport failures rethrow the caught exception; protocol errors become a plain
                // Exception carrying only the error code text.
                if (response.ErrorType == ResponseErrorType.Exception)
                    throw response.Exception;
                throw new Exception(response.Error);
            }
            return new Tuple<string, string>(response.AccessToken, response.RefreshToken);
        }

        private async Task<IEnumerable<Claim>> GetUserInfoClaims(string token)
        {
            // Returns null instead of throwing, which ValidateToken reads as "no claims" and falls
            // back to the refresh token.
            var info = Impl.GetDiscoveryInformation();
            if (info == null)
            {
                PrxLog.WriteInfo("GetUserInfoClaims: error! DiscoveryInfo == null with server={0}", configuration.serverURL);
                return null;
            }
            var response = await new HttpClient().GetUserInfoAsync(new UserInfoRequest { Address = info._UserInfoEndpoint, Token = token });
            if (response.IsError)
            {
                // The format arguments are numbered out of order, so the type is logged before the
                // error text.
                PrxLog.WriteError("GetUserInfoClaims: error! Type={1} Error={0}", response.Error, response.ErrorType);
                return null;
            }
            return response.Claims;
        }
    }
}
