/*
 * Looks up Azure AD security groups and enabled users whose names begin with a search text,
 * querying Microsoft Graph with application credentials, and returns them as PIM accounts. A null
 * result tells the caller to fall back to local search. This happens when Azure AD is off, the
 * authority does not match, the client cannot be built, or either query throws; otherwise a
 * collection, possibly empty, is returned. Groups are queried before users, and both append to one
 * collection. GetAccountAuthorities reports the authority name a caller must pass to reach the
 * Graph path.
 */
#pragma warning disable IDE1006 // Naming Styles
using System;
using System.Threading.Tasks;

using Microsoft.Graph;
using Microsoft.Identity.Client;

using Proxy.Interface.Log;
using IPrxLog = Proxy.Interface.Log.IPrxLog;

using Proxy.Identity.PIMInterfaceLib;
using IPIMAccount = Proxy.Identity.PIMInterfaceLib.IPIMAccount;
using IPIMAccountCollection = Proxy.Identity.PIMInterfaceLib.IPIMAccountCollection;
using PIMSearchFlags = Proxy.Identity.PIMInterfaceLib.PIMSearchFlags;


namespace ProxyIdentityManager.Models
{
    // Support for Microsoft Graph Azure AD client library  Version 4.x
    public class AzureADGraphClient
    {
        #region public methods

        public string GetAccountAuthorities()
        {
            SettingsModel settings = GlobalState.StartupConfiguration;
            // Returns an empty string when Azure AD is disabled or no domain is configured;
            // otherwise returns the UI name that SearchForAccountsAsync compares against.
            if (settings.UseAzureADAuthentication == false
                || settings.AzureAD_azureDomain.Length == 0)
            {
                return "";
            }
            return settings.AzureAD_AuthorityUIName;
        }

        #endregion public methods


        // encode a user defined string so that it cannot exit the double quoted string in a .Net filter query value
        private static string EncodeForMicrosoftGraph(string parm)
        {
            //https://docs.microsoft.com/en-us/rest/api/storageservices/querying-entities#specifying-string-or-datetime-values
            //A quote within a string must be escaped by a preceding quote (Uri escaping)
            string encodedParm = System.Net.WebUtility.UrlEncode(parm.Replace("'", "''"));
            // Quotes are doubled before URL encoding, so O'Hara becomes O''Hara before being
            // encoded; the result is placed between single quotes in the filters below.
            return encodedParm;
        }

        //If Microsoft graph fails, let the caller know so that it can fall back on local search

         #region AuthenticationController
        public async Task<IPIMAccountCollection> SearchForAccountsAsync(string Authority, string SearchTextParameter, PIMSearchFlags Flags, int SizeLimit)
        {
            //ensures that the searchTest cannot exit the Graph service call's double quotes
            string SearchText = EncodeForMicrosoftGraph(SearchTextParameter);
            // Placeholders are picked by index: {1} is the raw text, {2} the flags and {3} the
            // encoded text.
            LogManager.PrxLog.WriteInfo("SearchForAccounts Authority({0}), SearchText({1}) encoded=({3}), Flags({2})",
                Authority, SearchTextParameter, Flags.ToString(), SearchText);

            SettingsModel settings = GlobalState.StartupConfiguration;
            // The comparison ignores letter case, so an authority that differs from the configured
            // UI name only in case still takes the Graph path.
            if (settings.UseAzureADAuthentication == false || String.Equals(Authority, settings.AzureAD_AuthorityUIName, StringComparison.OrdinalIgnoreCase) == false )
            {
                // let caller know that it must fallback
                LogManager.PrxLog.WriteInfo("SearchForAccounts authority '{1}' does not match Azure domain '{0}', will try local", settings.AzureAD_azureDomain, Authority);
                return null;
            }

            GraphServiceClient graphClient;
            try
            {
                //https://docs.microsoft.com/en-us/graph/sdks/choose-authentication-providers?tabs=CS#client-credentials-provider
                string[] scopes = new string[] { AzureCloudEndpoints.MicrosoftGraphEndpoint + ".default" };

                string AzureAD_ClientId = settings.AzureAD_ClientId.ToLower();
                string AzureAD_azureDomain = settings.AzureAD_azureDomain.ToLower();
                string AzureAD_AppKey = settings.AzureAD_AppKey;
                // The client id and domain are lower-cased and the secret is passed unchanged; the
                // authority is the Azure AD endpoint, then the domain, then "/v2.0".
                string authority = $@"{AzureCloudEndpoints.AzureADEndpoint}{AzureAD_azureDomain}/v2.0";
                IConfidentialClientApplication confidentialClientApplication = ConfidentialClientApplicationBuilder
                    .Create(AzureAD_ClientId)
                    .WithClientSecret(AzureAD_AppKey)
                    .WithAuthority(authority)
                    .Build();
                // Only the client is built here and no network call is made. Token failures
                // therefore arise inside the delegate during the queries and are caught by those
                // try blocks, not this one.
                graphClient = new GraphServiceClient(
                    AzureCloudEndpoints.MicrosoftGraphEndpoint + "v1.0",
                    new DelegateAuthenticationProvider(
                        async (requestMessage) =>
                        {
                            // The delegate runs for each Graph request and attaches an app bearer
                            // token; MSAL can answer repeat calls from its token cache.
                            AuthenticationResult authResult = await confidentialClientApplication.AcquireTokenForClient(scopes)
                                .ExecuteAsync();
                            requestMessage.Headers.Authorization
                                = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", authResult.AccessToken); 
                        })
                );
            }
            catch (Exception x)
            {
                LogManager.PrxLog.WriteError("SearchForAccountsAsync({0}, '{1}', flags={2}, size={3}) failed to create GraphServiceClient:", Authority, SearchText, Flags, SizeLimit);
                LogManager.PrxLog.WriteException(x);
                return null; //let caller know it must fallback
            }

            // From this point the method returns a collection, possibly empty; a Graph query
            // failure returns null so that the caller falls back to local search.
            PIMInterface.PIMAccountCollection results = new PIMInterface.PIMAccountCollection();


            // The flags form a bit set. When both bits are set, groups are added first and users
            // follow in the same collection.
            if ((Flags & PIMSearchFlags.PIMSEARCH_FLAG_SECGROUP) != 0)
            {
                // The counter covers groups only, so SizeLimit applies to groups and users
                // separately.
                int nnResults = 0;
                LogManager.PrxLog.WriteInfo("SearchForAccounts querying groups...");
                try
                {
                    // The body runs at most once and reads only the first page Graph returns; no
                    // further pages are requested. With SizeLimit 0 or below the query still runs
                    // but nothing is added.
                    for (IGraphServiceGroupsCollectionPage groups = await graphClient.Groups
                            .Request()
                            .Filter($"securityEnabled eq true and startswith(displayName, '{SearchText}')")
                            .Select("id,displayName,description,securityEnabled")
                            .GetAsync(); 
                        nnResults < SizeLimit && groups != null; 
                        groups = null) // this will cause the loop to exit after executing block ONCE
                    {
                        foreach (var group in groups)
                        {
                            // securityEnabled is in the Select list, so this check sees the
                            // server's value; a null value counts as not enabled.
                            if (group.SecurityEnabled == true)
                            {
                                results.Add(new PIMInterface.PIMAccount(group.DisplayName, Authority, group.Description, null, group.Id, true));
                                LogManager.PrxLog.WriteDebug("Group {0} = {1}", group.Id, group.DisplayName);
                                nnResults = nnResults + 1;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogManager.PrxLog.WriteError("SearchForAccounts({0}, '{1}', flags={2}, size={3}) failed to enuerate groups:", Authority, SearchText, Flags, SizeLimit);
                    LogManager.PrxLog.WriteException(ex);
                    return null; //let caller know it must fallback
                }
            }

            if ((Flags & PIMSearchFlags.PIMSEARCH_FLAG_PERSON) != 0)
            {
                int nnResults = 0;
                LogManager.PrxLog.WriteInfo("SearchForAccounts querying users...");
                // Get users

                //https://docs.microsoft.com/en-us/graph/aad-advanced-queries?tabs=csharp
                //https://docs.microsoft.com/en-us/graph/api/user-list?view=graph-rest-1.0&tabs=csharp#http-request

                // NOTES: endsWith is not supported
                try
                {
                    // As with groups, only the first page is read. A user matches when display
                    // name, principal name, given name or surname starts with the text, and the
                    // same encoded text fills all four slots.
                    for (IGraphServiceUsersCollectionPage users = await graphClient.Users
                            .Request()
                            .Filter($"accountEnabled eq true and (startswith(displayName,'{SearchText}') or startswith(userPrincipalName,'{SearchText}') or startswith(givenName,'{SearchText}') or startswith(surname,'{SearchText}'))")
                            .Select("id,userPrincipalName,displayName,mail,accountEnabled")
                            .GetAsync(); 
                        nnResults < SizeLimit && users != null; 
                        users = null) // this will cause the loop to exit after executing block ONCE
                    {
                        foreach (var user in users)
                        {
                            // accountEnabled is selected so that this check sees its value; a
                            // missing value counts as disabled.
                            if (user.AccountEnabled == true)
                            {
                                results.Add(new PIMInterface.PIMAccount(user.UserPrincipalName, Authority, user.DisplayName, user.Mail, user.Id, true));
                                LogManager.PrxLog.WriteDebug("User {0} = {1}", user.Id, user.UserPrincipalName);
                                nnResults = nnResults + 1;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogManager.PrxLog.WriteError("SearchForAccounts({0}, '{1}', flags={2}, size={3}) failed to enuerate users:", Authority, SearchText, Flags, SizeLimit);
                    LogManager.PrxLog.WriteException(ex);
                    // Returning here drops any groups already collected, so the caller falls back
                    // entirely.
                    return null; //let caller know it must fallback
                }

            }

            // The count covers groups and users together.
            LogManager.PrxLog.WriteInfo("SearchForAccounts returning {0} results", results.Count.ToString());
            return results;
        }

        #endregion

    }

}
#pragma warning restore IDE1006 // Naming Styles
