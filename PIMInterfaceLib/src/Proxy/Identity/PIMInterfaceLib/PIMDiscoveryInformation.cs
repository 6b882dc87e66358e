/*
 * Fetches an OpenID Connect style discovery document for one base address and exposes selected
 * entries as string properties. Callers construct it with the base address, then await Init or
 * UpdateDiscoveryInformation. That call downloads the document and routes the outcome into one of
 * the two DiscoveryResponse overloads, which set the shared error flag, the status and the parsed
 * Json. Every endpoint property goes through LookupJsonValue, which throws until a successful
 * response has been parsed and also throws for any missing or empty entry.
 */
using Proxy.Identity.Log;
using System;
using System.Text;
using static System.Net.WebRequestMethods;
using System.Net.Http;
using System.Net;
using System.Text.Json;
using System.Security.Policy;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Proxy.Identity.PIMInterfaceLib
{
    public class PIMDiscoveryInformation
    {
        /// <summary>
        /// Must end with a slash, because the discovery path is appended by plain string
        /// concatenation.
        /// </summary>
        public readonly string _BaseAddress;
        /// <summary>
        /// Starts true, so any property read before a successful response throws instead of
        /// returning empty data.
        /// </summary>
        private bool _isHttpError = true;

        public string Raw { get; protected set; } // we store this as string in a property as Json only lives as long as the parsed infomration set
        public JsonElement? Json { get; protected set; } = null; // this is an optional value, it is Nullable and null until discovery succeeded

        /// <summary>
        /// Each property reads its key from the parsed JSON again on every access; nothing is
        /// cached apart from the document itself.
        /// </summary>
        public string _AuthorizeEndpoint { get { return LookupJsonValue("authorization_endpoint"); } }
        public string _TokenEndpoint { get { return LookupJsonValue("token_endpoint"); } }
        public string _UserInfoEndpoint { get { return LookupJsonValue("userinfo_endpoint"); } }
        public string _EndSessionEndpoint { get { return LookupJsonValue("end_session_endpoint"); } }
        public string _CheckSessionEndpoint { get { return LookupJsonValue("check_session_iframe"); } }
        public string _RevocationEndpoint { get { return LookupJsonValue("revocation_endpoint"); } }
        public string _IntrospectionEndpoint { get { return LookupJsonValue("introspection_endpoint"); } }
        public string _PIMOperationMode { get { return LookupJsonValue("PIMOperationMode"); } }
        public string _PIMSignonURL { get { return LookupJsonValue("PIMSignonURL"); } }
        public string _PIMSignonCompleteURL { get { return LookupJsonValue("PIMSignonCompleteURL"); } }
        public string _PIMSignonCookie { get { return LookupJsonValue("PIMSignonCookie"); } }
        public string _PIMSignonWindowSize { get { return LookupJsonValue("PIMSignonWindowSize"); } }
        public string _PIMPreferUPNname { get { return LookupJsonValue("PIMPreferUPNname"); } }
        public string _PIMRequireLDAPS { get{ return LookupJsonValue("PIMRequireLDAPS"); } }

        private string LookupJsonValue(string key)
        {
            if (_isHttpError)
                throw new Exception(String.Format("LookupJsonValue({0}) Error: Discovery was either not complete or not successful (httpErrorReason={1})", key, _httpErrorReason));

            if (Json == null)
                throw new Exception(String.Format("LookupJsonValue({0}) Error: Discovery was either not complete or not successful - no Json", key));

            // GetProperty throws KeyNotFoundException for an absent key, and GetString throws if
            // the value is not a JSON string, so those cases escape as different exceptions. A
            // JSON null yields null and is rejected below together with the empty string.
            string? str = Json?.GetProperty(key).GetString();
            if (str == null || str == "")
                throw new Exception(String.Format("LookupJsonValue({0}) Error: Discovery did not return value for key {0}", key));

            return str;
        }


        private HttpStatusCode _httpErrorstatusCode;
        private string? _httpErrorReason;

        public PIMDiscoveryInformation(string BaseAddress)
        {
            _BaseAddress = BaseAddress;
        }
        /*
         * When the class is instantiated, the discovery service needs to be queried.
         * Hence Init() is used instead of the constructor, as constructors cannot be asynchronous.
         */
        public Task<long> Init()
        {
            return UpdateDiscoveryInformation();
        }
        /// <summary>
        /// This is the success path. The error flag is cleared before parsing, so after a failed
        /// first parse a lookup reports missing Json rather than an HTTP error. The failure is
        /// logged together with the raw content and rethrown as InvalidOperationException. The
        /// method returns 0 when the document parses.
        /// </summary>
        public long DiscoveryResponse(string raw)
        {
            _isHttpError = false;

            Raw = raw;
            try
            {
                Json = JsonDocument.Parse(raw).RootElement;
            }
            catch (Exception e)
            {
                LogManager.PrxLog.WriteError("DiscoveryResponse failed with exception");
                LogManager.PrxLog.WriteException(e);
                LogManager.PrxLog.WriteError("JSON content = {0}", raw);
                throw new InvalidOperationException("Invalid JSON response", e);
            }
            return 0;
        }
        /// <summary>
        /// This is the failure path. It records the status and reason that LookupJsonValue later
        /// reports, and returns the numeric status, for example 404 for NotFound, which callers can
        /// tell apart from the 0 of success.
        /// </summary>
        public long DiscoveryResponse(HttpStatusCode statusCode,string? reason)
        {
            _isHttpError = true;

            _httpErrorstatusCode = statusCode;
            _httpErrorReason = reason;
            return (int)_httpErrorstatusCode;
        }
         /*
          * this fetches the initial http/json discovery information
          */
        public async Task<long> UpdateDiscoveryInformation()
        {
            try
            {
                TLSEnvironment.ConfigureTLSSecureProtocol();

                // With a base address ending in "/", this yields the standard well-known discovery
                // location beneath it.
                Uri httpUri = new Uri(_BaseAddress + ".well-known/openid-configuration");

                var clientHandler = new HttpClientHandler();
                // A new client with the default timeout is built on each call; the timeout is
                // logged below.
                var httpClient = new HttpClient(clientHandler);
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(
                    new MediaTypeWithQualityHeaderValue("application/json"));

                LogManager.PrxLog.WriteDebug("UpdateDiscoveryInformation: calling GetAsync '{0}' (with Timeout={1})", httpUri.AbsolutePath, httpClient.Timeout);
                var response = await httpClient.GetAsync(httpUri);
                LogManager.PrxLog.WriteDebug("UpdateDiscoveryInformation: got response.StatusCode: {0} ReasonPhrase: {1}", response?.StatusCode.ToString(), response?.ReasonPhrase);
                // status code and content = ... HTTP 200 with data. Any other code is an error.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // Only status 200 counts as success. Any other status, including other 2xx
                    // codes, goes to the error overload without the body being read.
                    var responseBody = await response.Content.ReadAsStringAsync();

                    return DiscoveryResponse(responseBody);
                }
                else
                {
                    return DiscoveryResponse(response.StatusCode, response.ReasonPhrase);
                }
            }
            catch (Exception)
            {
                // Network, TLS and JSON failures reach the awaiting caller unchanged; only non-200
                // responses become a return value.
                throw;
            }
        }
    }
}
