/*
 * Wraps an identity manager REST API behind IPIMInterfaceImpl. Each data call builds a URL from
 * the configured server address plus a path and query, then goes through GetStringResultFromIdMgr,
 * which attaches a bearer token from ComputeBearerTokenValue and sends a GET on a shared
 * HttpClient. The token comes from a client-credentials request to the server's connect/token
 * endpoint and is cached in static fields until shortly before it expires. The shared client and
 * the token are static, so every instance shares them under lock_, and any failure discards both.
 * Discovery data is fetched once per instance and feeds the GetPIM methods.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;
using Duende.IdentityModel.Client;
using static Proxy.Identity.Log.LogManager;
using ProxySDKv10;

namespace Proxy.Identity.PIMInterfaceLib
{
    /// <summary>
    /// IPIMInterfaceImpl implementation that communicates with the identity manager REST API.
    /// </summary>
    public class PIMWebInterface : IPIMInterfaceImpl
    {
        private IPIMConfiguration pimconfiguration_;
        /// <summary>
        /// Stays null until a discovery succeeds, and goes back to null when one fails, so the next
        /// GetDiscoveryInformation call tries again.
        /// </summary>
        private PIMDiscoveryInformation pimdiscoveryinfo_;

        /// <summary>
        /// Static, so it guards the shared client and token fields across all instances, not just
        /// this one.
        /// </summary>
        private static object lock_ = new object();
        /// <summary>
        /// Null means the next GetSharedHttpClient call builds a new client.
        /// GetStringResultFromIdMgr sets it to null after a 401 or an exception.
        /// </summary>
        private static HttpClient sharedHttpClient_ = null;
	/// <summary>
	/// With expires_in = 3600, the token is treated as valid for 3540 seconds.
	/// </summary>
	private static int s_cacheBuffer = 60; // Avoid using access token that is expiring soon (seconds).
        private static String s_access_token = String.Empty;
        /// <summary>
        /// MinValue is earlier than any UtcNow, so the first call, and any call after an
        /// invalidation, fetches a new token.
        /// </summary>
        private static DateTime s_access_token_expiration = DateTime.MinValue;


        /// <summary>
        /// Creates the client lazily under lock_ and returns the same instance until something sets
        /// the field back to null.
        /// </summary>
        private HttpClient GetSharedHttpClient()
        {
            // The token is not fetched here: each request fetches it outside this lock.
            lock (lock_) // C# 4.8 doesn't support lock with await so use this inside function
            {
                if (sharedHttpClient_ == null)
                {
                    // Call in case another version of .NETFramework is loaded first
                    TLSEnvironment.ConfigureTLSSecureProtocol();

                    // For app software interface we must declare the media type in the header.
                    sharedHttpClient_ = new HttpClient(new HttpClientHandler())
                    {
                        Timeout = new TimeSpan(0, 2, 0) // identity manager timeout is 2 mins
                    };
                    // These defaults apply to every request sent on this client.
                    sharedHttpClient_.DefaultRequestHeaders.Accept.Clear();
                    sharedHttpClient_.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    sharedHttpClient_.DefaultRequestHeaders.Add("User-Agent", "PIMInterfaceLib");
                }
                // The Authorization header is set on each request, not on the shared client.
                return sharedHttpClient_;
            }
        }

        /// <summary>
        /// Only stores the configuration. No network call or discovery happens until a method needs
        /// it.
        /// </summary>
        public PIMWebInterface(IPIMConfiguration configuration)
        {
            pimconfiguration_ = configuration;
        }

        /// <summary>
        /// URL-encodes the user name and the password separately, joins them as "name:password",
        /// and returns the UTF-8 bytes as Base64.
        /// </summary>
        private static string EncodeCredential(string userName, string password)
        {
            Encoding encoding = Encoding.UTF8;
            string credential = string.Format("{0}:{1}", (string)UrlEncoder.Default.Encode(userName), (string)UrlEncoder.Default.Encode(password));
            return Convert.ToBase64String(encoding.GetBytes(credential));
        }

        // Call this before calling GetStringResultFromIdMgr
        private async Task<String> ComputeBearerTokenValue()
        {
            // The cached token is returned only while its adjusted expiration is still in the
            // future. The check is done under lock_ because other instances may write these
            // fields.
            lock (lock_)
            {
                if (s_access_token_expiration > DateTime.UtcNow)
                    return s_access_token;
            }

            // The token request uses its own client rather than the shared one, so it does not
            // carry the shared Accept and User-Agent headers, and clearing the shared client does
            // not affect it.
            var client = new HttpClient(new HttpClientHandler());
            // Uses Duende IdentityModel's client-credentials grant with the configured client id
            // and secret and the scope "api.identity".
            TokenResponse response = await client.RequestClientCredentialsTokenAsync(new ClientCredentialsTokenRequest
            {
                Address = pimconfiguration_.serverURL + "connect/token",

                ClientId = pimconfiguration_.PIMAPIClient,
                ClientSecret = pimconfiguration_.PIMAPIKey,

                Scope = "api.identity"
            });

            // On failure it logs and throws, and the cache is left unchanged, so the next call
            // tries again.
            if (response.IsError)
            {
                PrxLog.WriteError("Error in ComputeBearerTokenValue hitting {0}", pimconfiguration_.serverURL + "connect/token");
                PrxLog.WriteError(response.Error + "; " + response.ErrorDescription);
                if (response.Exception != null)
                {
                    PrxLog.WriteException(response.Exception);
                }
                throw new HttpRequestException(response.Error + "; " + response.HttpErrorReason + "; " + response.ErrorDescription);
            }

            String newToken = String.Empty;
            DateTime newExpirationTime = DateTime.UtcNow;
            try
            {
                // Reads the raw body again to get the fields. If "access_token" or "expires_in" is
                // missing, GetProperty throws, and the catch below rethrows that as an
                // InvalidOperationException.
                var json = JsonDocument.Parse(response.Raw)?.RootElement;
                newToken = json?.GetProperty("access_token").GetString();
                // ToString on a numeric element gives its text, for example "3600". int.Parse then
                // rejects fractional or out-of-range values.
                String expires_in = json?.GetProperty("expires_in").ToString();
                // If expires_in is 60 or less, the computed expiration is already past. This
                // request still uses the token, but the next call fetches a new one.
                newExpirationTime = DateTime.UtcNow.AddSeconds(int.Parse(expires_in) - s_cacheBuffer);
            } catch (Exception ex)
            {
                PrxLog.WriteError("ComputeBearerTokenValue failed with exception");
                PrxLog.WriteException(ex);
                // Only the body length is logged, so the token text does not reach the log.
                PrxLog.WriteError("JSON content length = {0}", response.Raw?.Length ?? 0);
                throw new InvalidOperationException("Invalid JSON response", ex);
            }

            // Two callers that both missed the cache can each fetch a token. Whichever stores last
            // wins, and both tokens remain usable.
            lock (lock_)  // C# 4.8 doesn't support lock with await so use this inside function after await
            {
                s_access_token = newToken;
                s_access_token_expiration = newExpirationTime;
                return newToken;
            }

        }

        /// <summary>
        /// Locks the configuration object, so concurrent callers on the same configuration run
        /// discovery only once. On failure it returns null instead of throwing.
        /// </summary>
        public PIMDiscoveryInformation GetDiscoveryInformation()
        {
            lock (pimconfiguration_)
            {
                if (pimdiscoveryinfo_ == null)
                {
                    try
                    {
                        pimdiscoveryinfo_ = new PIMDiscoveryInformation(pimconfiguration_.serverURL);
                        // Blocks on Init. A failure surfaces as an AggregateException, which the
                        // catch below logs.
                        var tmp = pimdiscoveryinfo_.Init().Result;
                    }
                    catch (Exception ex)
                    {
                        PrxLog.WriteError("PIMWebInterface::GetDiscoveryInformation failed on discovery:");
                        PrxLog.WriteException(ex);
                        pimdiscoveryinfo_ = null;
                    }
                }
            }
            return pimdiscoveryinfo_;
        }


        // urlSuffix is the url of the target to hit e.g. "api/MembershipsForComputer" or "Discovery" etc
        // returns string containing JSON text from call.
        // throws exception on errors.
        private async Task<string> GetStringResultFromIdMgr(string urlSuffix)
        {
            // Any exception in this block, including a token fetch failure or a non-200 status,
            // reaches the catch below. That catch clears the shared state and rethrows.
            try
            {
		int retryCount = 0;
                // At most two attempts. The second happens only when the first gets a 401.
                while (retryCount < 2)
                {
                    var client = GetSharedHttpClient();
                    Uri uri = new Uri(pimconfiguration_.serverURL + urlSuffix);
                    var request = new HttpRequestMessage(HttpMethod.Get, uri);
                    // The token is fetched for each request. After a 401 clears the expiration,
                    // the second attempt gets a fresh token and a freshly built client.
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", await ComputeBearerTokenValue());
                    HttpResponseMessage response = await client.SendAsync(request);

                    // The request is not resent inside this branch. Clearing the state and looping
                    // back rebuilds the client and fetches a new token.
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        // 401 when bearer token expired so retry
                        PrxLog.WriteError("PIMWebInterface::GetStringResultFromIdMgr({0}) got status={1}, retrying...", urlSuffix, response.StatusCode);
                        lock (lock_)  // C# 4.8 doesn't support lock with await so use this inside function after await
                        {
                            // Invalidate bearer token and HttpClient after potential server reboot
                            sharedHttpClient_ = null;
                            // Setting the expiration to MinValue makes the next
                            // ComputeBearerTokenValue call skip the cache.
                            s_access_token_expiration = DateTime.MinValue;
                        }

                    }
                    else if (response.StatusCode != HttpStatusCode.OK)
                        throw new HttpRequestException(
                                String.Format("PIMWebInterface::GetStringResultFromIdMgr({0}) http error StatusCode={1}",
                                              urlSuffix, response.StatusCode));
		    else
		    {
                        // Blocks on reading the body.
                        var jsonString = response.Content.ReadAsStringAsync().Result;
                        // A null or empty body is returned as an empty string, never null.
                        return string.IsNullOrEmpty(jsonString) ? string.Empty : jsonString;
		    }
		    retryCount++;
		}
            }
            catch (Exception ex)
            {
                PrxLog.WriteError("PIMWebInterface::GetStringResultFromIdMgr({0}) threw exception:", urlSuffix);
                PrxLog.WriteException(ex);
                // something is wrong with host, invalidate the shared HttpClient for retry
                lock (lock_)  // C# 4.8 doesn't support lock with await so use this inside function after await
                {
                    sharedHttpClient_ = null;
                    s_access_token_expiration = DateTime.MinValue;
                }
                throw;
            }
            // Reached only when both attempts returned 401.
            throw new HttpRequestException(String.Format("PIMWebInterface::GetStringResultFromIdMgr({0}) http error StatusCode={1}",
                                              urlSuffix, HttpStatusCode.Unauthorized));
        }

        /// <summary>
        /// Joins the returned JSON array with commas. For example, ["A","B"] becomes "A,B", and an
        /// empty array becomes "".
        /// </summary>
        public async Task<String> GetAccountAuthorities()
        {
            String authorities = "";
            try
            {
                List<String> lst = JsonSerializer.Deserialize<List<String>>(await GetStringResultFromIdMgr("api/AccountAuthorities"));
                foreach (String auth in lst)
                {
                    if (authorities.Length > 0)
                        authorities += ",";
                    authorities += auth;
                }
            }
            catch (Exception ex)
            {
                PrxLog.WriteError("PIMWebInterface::PIMWebInterface::GetAccountAuthorities threw exception:");
                PrxLog.WriteException(ex);
                throw;
            }
            PrxLog.WriteInfo("GetAccountAuthorities returning '{0}'", authorities);
            return authorities;
        }

        /// <summary>
        /// Same as GetAccountAuthorities, but reads the computer endpoint.
        /// </summary>
        public async Task<String> GetComputerAuthorities()
        {
            String authorities = "";
            try
            {
                List<String> lst = JsonSerializer.Deserialize<List<String>>(await GetStringResultFromIdMgr("api/ComputerAuthorities"));
                foreach (String auth in lst)
                {
                    if (authorities.Length > 0)
                        authorities += ",";
                    authorities += auth;
                }
            }
            catch (Exception ex)
            {
                PrxLog.WriteError("PIMWebInterface::PIMWebInterface::GetComputerAuthorities threw exception:");
                PrxLog.WriteException(ex);
                throw;
            }
            PrxLog.WriteInfo("GetComputerAuthorities returning '{0}'", authorities);
            return authorities;
        }

        /// <summary>
        /// Authority and SearchText are URL-encoded. Flags is formatted through the enum's
        /// ToString, and SizeLimit as a plain number.
        /// </summary>
        public async Task<PIMAccountCollection> SearchForAccounts(String Authority, String SearchText, PIMSearchFlags Flags, Int32 SizeLimit)
        {
            try
            {
                String urlTail = string.Format("api/SearchForAccounts?Authority={0}&SearchText={1}&Flags={2}&SizeLimit={3}", WebUtility.UrlEncode(Authority), WebUtility.UrlEncode(SearchText), Flags, SizeLimit);
                List<PIMAccount> lst = JsonSerializer.Deserialize<List<PIMAccount>>(await GetStringResultFromIdMgr(urlTail));
                return new PIMAccountCollection(lst);
            }
            catch (Exception ex)
            {
                PrxLog.WriteError("PIMWebInterface::PIMWebInterface::SearchForAccounts threw exception:");
                PrxLog.WriteException(ex);
                throw;
            }
        }

        public async Task<String> GetDistinguishedNameForComputer(String Authority, String MachineName)
        {
            try
            {
                String urlTail = string.Format("api/DistinguishedNameForComputer?Authority={0}&MachineName={1}", WebUtility.UrlEncode(Authority), WebUtility.UrlEncode(MachineName));
                // The body is a JSON string literal, so the surrounding quotes are trimmed.
                // "\"CN=PC1\"" becomes CN=PC1. Escape sequences inside are left as they are.
                return (await GetStringResultFromIdMgr(urlTail)).Trim(new[] { '\"' });
            }
            catch (Exception ex)
            {
                PrxLog.WriteError("PIMWebInterface::PIMWebInterface::GetDistinguishedNameForComputer threw exception:");
                PrxLog.WriteException(ex);
                throw;
            }
        }

        public async Task<String> GetPIMOperationMode()
        {
            try
            {
                // Runs the blocking discovery call on a pool thread so the caller is not blocked
                // while it waits.
                PIMDiscoveryInformation pimdiscoveryinfo = await Task.Run(() => GetDiscoveryInformation());

                if (pimdiscoveryinfo == null)
                    throw new Exception("GetPIMOperationMode has no discovery information (pimdiscoveryinfo_ == null)");
                // A null value and an empty value are both treated as missing discovery data and
                // make the method throw.
                if (pimdiscoveryinfo._PIMOperationMode == null)
                    throw new Exception("GetPIMOperationMode has no discovery information (pimdiscoveryinfo_._PIMOperationMode == null)");
                if (pimdiscoveryinfo._PIMOperationMode == "")
                    throw new Exception("GetPIMOperationMode has no discovery information (pimdiscoveryinfo_._PIMOperationMode == '')");                

                PrxLog.WriteInfo("GetPIMOperationMode returning '{0}'", pimdiscoveryinfo._PIMOperationMode);
                return pimdiscoveryinfo._PIMOperationMode;
            }
            catch (Exception ex)
            {
                PrxLog.WriteError("PIMWebInterface::PIMWebInterface::GetPIMOperationMode threw exception:");
                PrxLog.WriteException(ex);
                throw;
            }
        }

        /// <summary>
        /// Follows the same discovery checks as GetPIMOperationMode, for the _PIMPreferUPNname
        /// value.
        /// </summary>
        public async Task<String> GetPIMPreferUPNname()
        {
            try
            {
                PIMDiscoveryInformation pimdiscoveryinfo = await Task.Run(() => GetDiscoveryInformation());

                if (pimdiscoveryinfo == null)
                    throw new Exception("GetPIMPreferUPNname has no discovery information (pimdiscoveryinfo_ == null)");
                if (pimdiscoveryinfo._PIMPreferUPNname == null)
                    throw new Exception("GetPIMPreferUPNname has no discovery information (pimdiscoveryinfo_._PIMPreferUPNname == null)");
                if (pimdiscoveryinfo._PIMPreferUPNname == "")
                    throw new Exception("GetPIMPreferUPNname has no discovery information (pimdiscoveryinfo_._PIMPreferUPNname == '')");                

                PrxLog.WriteInfo("GetPIMPreferUPNname returning '{0}'", pimdiscoveryinfo._PIMPreferUPNname);
                return pimdiscoveryinfo._PIMPreferUPNname;
            }
            catch (Exception ex)
            {
                PrxLog.WriteError("PIMWebInterface::PIMWebInterface::GetPIMPreferUPNname threw exception:");
                PrxLog.WriteException(ex);
                throw;
            }
        }

        /// <summary>
        /// Follows the same discovery checks as GetPIMOperationMode, for the _PIMRequireLDAPS
        /// value.
        /// </summary>
        public async Task<String> GetPIMRequireLDAPS()
        {
            try
            {
                PIMDiscoveryInformation pimdiscoveryinfo = await Task.Run(() => GetDiscoveryInformation());

                if (pimdiscoveryinfo == null)
                    throw new Exception("GetPIMRequireLDAPS has no discovery information (pimdiscoveryinfo_ == null)");
                if (pimdiscoveryinfo._PIMRequireLDAPS == null)
                    throw new Exception("GetPIMRequireLDAPS has no discovery information (pimdiscoveryinfo_._PIMRequireLDAPS == null)");
                if (pimdiscoveryinfo._PIMRequireLDAPS == "")
                    throw new Exception("GetPIMRequireLDAPS has no discovery information (pimdiscoveryinfo_._PIMRequireLDAPS == '')");                

                PrxLog.WriteInfo("GetPIMRequireLDAPS returning '{0}'", pimdiscoveryinfo._PIMRequireLDAPS);
                return pimdiscoveryinfo._PIMRequireLDAPS;
            }
            catch (Exception ex)
            {
                PrxLog.WriteError("PIMWebInterface::PIMWebInterface::GetPIMRequireLDAPS threw exception:");
                PrxLog.WriteException(ex);
                throw;
            }
        }

        /// <summary>
        /// Copies each top-level property of the discovery JSON into a name/value list.
        /// </summary>
        public async Task<IProxyNamedValues> GetPIMSignonInfo()
        {
            try
            {
                PIMDiscoveryInformation pimdiscoveryinfo = await Task.Run(() => GetDiscoveryInformation());

                if (pimdiscoveryinfo == null)
                    throw new Exception("GetPIMSignonInfo has no discovery information (pimdiscoveryinfo_ == null)");

                IProxyNamedValuesEdit pnvsl = (IProxyNamedValuesEdit)new ProxyNamedValues();
                // Json.Value throws InvalidOperationException if the nullable element has no
                // value, and that is logged and rethrown below.
                foreach (JsonProperty prop in pimdiscoveryinfo.Json.Value.EnumerateObject())
                {
                    // JsonElement.ToString gives a string value without its quotes, and gives the
                    // raw JSON text for numbers, booleans, objects and arrays.
                    pnvsl.Add(prop.Name, prop.Value.ToString());
                }

                PrxLog.WriteInfo("GetPIMSignonInfo returning {0} values", pnvsl.Count);
                return pnvsl;
            }
            catch (Exception ex)
            {
                PrxLog.WriteError("PIMWebInterface::PIMWebInterface::GetPIMSignonInfo threw exception:");
                PrxLog.WriteException(ex);
                throw;
            }
        }

        /// <summary>
        /// Builds the URL and trims the quotes the same way as GetDistinguishedNameForComputer.
        /// </summary>
        public async Task<String> GetMembershipsForComputer(String Authority, String MachineName)
        {
            try
            {
                String urlTail = string.Format("api/MembershipsForComputer?Authority={0}&MachineName={1}", WebUtility.UrlEncode(Authority), WebUtility.UrlEncode(MachineName));
                return (await GetStringResultFromIdMgr(urlTail)).Trim(new[] { '\"' });
            }
            catch (Exception ex)
            {
                PrxLog.WriteError("PIMWebInterface::PIMWebInterface::GetMembershipsForComputer threw exception:");
                PrxLog.WriteException(ex);
                throw;
            }
        }
    }
}
