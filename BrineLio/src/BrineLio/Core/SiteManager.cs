/*
 * Shared static helpers for the web console's controllers and views. One part keeps a single,
 * lazily built PIM interface client for the whole process. Another holds OpenID Connect discovery
 * values, which PIMAvailability loads into a shared JSON object and the endpoint properties read
 * back. Other parts evaluate client IP addresses against the gateway's network configuration, and
 * many small getters read web.config settings, the configuration database, or values cached in
 * ASP.NET Application and Session state. CheckGatewayContext calls CheckAndUpdateConfig to copy
 * database settings into Application state, then seeds a new Session once; GatewayMessage,
 * LastLogin and ProxySection read those entries later. Most methods log and swallow exceptions and
 * return a default, but a few rethrow.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;
using BrandInfoManaged;
using Microsoft.Owin.Security.Cookies;
using Newtonsoft.Json.Linq;
using ProxySDKv10;
using Proxy.Common;
using Enums = Proxy.Common.Enums;
using Proxy.Common.Utils;
using Proxy.Data;
using Proxy.Entity.Common;
using Proxy.Interface.Log;
using Proxy.Log;
using BrineLio.Helpers;
using BrineLio.Models;
using Proxy.Identity.PIMInterfaceLib;
using System.Net.Http;

namespace BrineLio.Core
{
    /// <summary>
    /// Misc methods not specific to any controller will be placed in the static SiteManager class.
    /// SiteManager will serve as a proxy to any controllers.
    /// </summary>
    public static class SiteManager
    {
        #region PIM APIs
        /// <summary>
        /// The single PIM interface shared by every request. It is volatile so that the unlocked
        /// read in GetPIMInterface only sees a reference after another thread has published it
        /// under syncPIM_.
        /// </summary>
        private static volatile PIMInterface_v11 pim_;
        /// <summary>
        /// Lock object that guards creation of pim_, so only one thread at a time can build and
        /// configure the interface.
        /// </summary>
        private static object syncPIM_ = new object();

        /// <summary>
        /// Returns the shared interface and creates it on first use with double-checked locking.
        /// GlobalState.StartupConfiguration and GlobalState.WebConsoleKey must already be set,
        /// because they are copied into the configuration here. If creation fails, the method logs,
        /// returns null and leaves pim_ null, so the next call tries again. Callers such as
        /// RefreshToken use the result without a null check.
        /// </summary>
        public static PIMInterface_v11 GetPIMInterface()
        {
            // Fast path once the interface exists, with no lock taken on every later call.
            if (pim_ != null) { return pim_; }
            lock (syncPIM_)
            {
                // A second check under the lock, because another thread may have built the
                // interface while this one waited. Without it, two instances would be created and
                // one would silently replace the other.
                if (pim_ != null) { return pim_; }
                try
                {
                    // The interface is built and configured in a local variable. It is assigned to
                    // pim_ only after every setting and the mode read have succeeded, so other
                    // threads never see a half-configured object.
                    PIMInterface_v11 pim = new PIMInterface_v11();
                    pim.configuration.serverURL = GlobalState.StartupConfiguration.IdentityManagerRoot;
                    pim.configuration.PIMAPIClient = "proxy.gatewaysystem";
                    pim.configuration.PIMAPIKey = GlobalState.WebConsoleKey;
                    pim.configuration.Logger = LogManager.GetIParentDiagnosticLogSink("PIMInterfaceLib", "PIX");
                    // Reading GetPIMOperationMode is inside the try block. If it throws, the new
                    // instance is dropped and never stored.
                    PrxLog.WriteInfo("GetPIMInterface instantiated PIMInterface and found mode={0}", pim.GetPIMOperationMode);
                    pim_ = pim;
                }
                catch (Exception e)
                {
                    PrxLog.WriteError("GetPIMInterface failed to instantiate and initialize PIMInterface");
                    PrxLog.WriteException(e);
                    // Clearing pim_ explicitly keeps the retry-on-next-call rule: a failed attempt
                    // leaves nothing behind.
                    pim_ = null;
                }
            }
            return pim_;
        }
        #endregion

        #region Discovery Document or OpenID Connect Configuration
        /// <summary>
        /// The issuer value from the discovery document. Unlike the endpoint properties below, it
        /// never throws on a failed lookup. If discovery has not succeeded yet, or the document has
        /// no issuer, it logs two errors and returns the configured IdentityManagerRoot instead.
        /// Before the first successful PIMAvailability call, it therefore always gives the
        /// configured root.
        /// </summary>
        public static string IdentityManagerAuthority
        {
            get
            {
                string retVal;
                try
                {
                    // Throws when the document is missing or the issuer is missing or empty; the
                    // catch below turns that into the fallback.
                    retVal = LookupDiscoveryDocumentValue("issuer");
                }
                catch(Exception e)
                {
                    PrxLog.WriteError("IdentityManagerAuthority property can't be gotten from discovery document");
                    PrxLog.WriteException(e);
                    string asuumedValue = GlobalState.StartupConfiguration.IdentityManagerRoot;
                    PrxLog.WriteError("Using IdentityManagerAuthority = '{0}' as the assumed value", asuumedValue);
                    retVal = asuumedValue;
                }
                return retVal;
            }
        }
        /// <summary>
        /// This property and the three below it pass LookupDiscoveryDocumentValue's exceptions
        /// straight to the caller. They only work after PIMAvailability has loaded a document that
        /// holds the key.
        /// </summary>
        public static string AuthorizeEndpoint
        {
            get { return LookupDiscoveryDocumentValue("authorization_endpoint"); }
        }
        public static string LogoutEndpoint
        {
            get { return LookupDiscoveryDocumentValue("end_session_endpoint"); }
        }
        public static string TokenEndpoint
        {
            get { return LookupDiscoveryDocumentValue("token_endpoint"); }
        }
        public static string UserInfoEndpoint
        {
            get { return LookupDiscoveryDocumentValue("userinfo_endpoint"); }
        }

        /// <summary>
        /// The last discovery document that loaded. It is shared by all requests and stays null
        /// until the first successful PIMAvailability call. Failed calls do not clear it, so after
        /// a later outage the endpoints still resolve from the previous document.
        /// </summary>
        private static JObject _DiscoveryDocument { get; set; }
        /// <summary>
        /// Looks up a top-level key in the cached discovery document. It throws when no document is
        /// loaded, or when the key is absent (the string cast of a missing token gives null) or its
        /// value is empty. So callers get either a non-empty string or an exception, never an empty
        /// result.
        /// </summary>
        private static string LookupDiscoveryDocumentValue(string key)
        {
            if (_DiscoveryDocument == null) { throw new Exception(string.Format("LookupDiscoveryDocumentValue({0}) Error: Discovery was either not complete or not successful - no Json", key)); }
            string retVal = (string)_DiscoveryDocument.GetValue(key);
            if ((retVal == null)||(retVal == "")) { throw new Exception(string.Format("LookupDiscoveryDocumentValue({0}) Error: Discovery did not return value for key {0}", key)); }
            return retVal;
        }

        /// <summary>
        /// Number of successful discovery reads. PIMAvailability uses it only to log the
        /// service-available event on the first success after start-up.
        /// </summary>
        private static ulong gCountOfPimDiscoverySuccess = 0;
        #endregion

        #region Version
        /// <summary>
        /// Read once at type initialization from the assembly that holds this class, and never
        /// updated.
        /// </summary>
        private static Version brineLioVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
        public static string BrineLioVersion
        {
            get { return string.Format("{0}.{1}.{2}", brineLioVersion.Major, brineLioVersion.Minor, brineLioVersion.Revision); }
        }
        #endregion

        /// <summary>
        /// Forwards to LogManager.PrxLog on every access instead of keeping its own copy.
        /// </summary>
        internal static IPrxLog PrxLog { get { return LogManager.PrxLog; } }
        /// <summary>
        /// One event logger for the process, created at type initialization with the source name
        /// shown. PIMAvailability writes service availability events through it.
        /// </summary>
        private static EventLogger _EventLogger = new EventLogger("BrineLioConsole");
        public static EventLogger EventLogger { get { return _EventLogger; } }

        #region subscription title

        /// <summary>
        /// True only when the repository returns a subscription for the name. Any exception,
        /// including a database outage, is logged as a warning and also gives false, so callers
        /// cannot tell an unknown name from a failed lookup.
        /// </summary>
        internal static bool ValidateSubscriptionName(string subscriptionName)
        {
            bool retVal = false;
            try
            {
                Proxy.Entity.Web.HostedSubscription hostedSubscription = SessionConfigurationRepository.GetHostedSubscriptionByName(subscriptionName);
                if (hostedSubscription != null) { retVal = true; }
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteWarning("SiteController::ValidateSubscriptionName");
                LogManager.PrxLog.WriteException(ex);
            }

            return retVal;
        }

        /// <summary>
        /// Returns the logo's ImageSource for a subscription name and reports the name as stored
        /// with the logo through the out parameter. It returns null when no logo record exists or
        /// when the repository throws, and the out value is then an empty string.
        /// </summary>
        internal static string GetSubscriptionLogo(string subscriptionName, out string dbSubscriptionName)
        {
            // Assigned before the try block so the out parameter has a value on every path,
            // including the exception path.
            dbSubscriptionName = string.Empty;
            try
            {
                Proxy.Entity.Web.HostedSubscriptionLogo hostedSubscriptionLogo = SessionConfigurationRepository.getHostedSubscriptionLogoByName(subscriptionName);
                if (hostedSubscriptionLogo != null)
                {
                    dbSubscriptionName = hostedSubscriptionLogo.SubscriptionName;
                    return hostedSubscriptionLogo.ImageSource;
                }
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteWarning("SiteController::GetSubscriptionLogo");
                LogManager.PrxLog.WriteException(ex);
            }
            return null;
        }

        #endregion

        /// <summary>
        /// Allows changing definition of what the client address is.  This is to support
        /// Gateway pools, and maybe other configurations.
        /// </summary>
        /// <param name="httpContext">HttpContextBase with valid server variables for HTTP_X_FORWARDED_FOR and REMOTE_ADDR</param>
        /// <returns>The client IP address to use</returns>
        internal static string ComputeClientAddress(HttpContextBase httpContext)
        {
            // An empty string is the result when reading the network configuration or evaluating
            // the address throws.
            string retVal = string.Empty;
            try
            {
                // A new data manager is opened and disposed on each call, so the adapter IPs,
                // subnet masks and exception list are re-read from configuration every time.
                // EvaluateClientIpAddress receives them together with the raw X-Forwarded-For and
                // REMOTE_ADDR server variables and picks the address to use.
                using (PrxConfigDataManager config = new PrxConfigDataManager())
                {
                    string internalAdapterIPs;
                    string internalAdapterSubnetMasks;
                    string internalExceptions;
                    config.GetNetworkConfiguration(out internalAdapterIPs, out internalAdapterSubnetMasks, out internalExceptions);
                    retVal = ProxyUtils.EvaluateClientIpAddress(
                                    httpContext.Request.ServerVariables["HTTP_X_FORWARDED_FOR"], httpContext.Request.ServerVariables["REMOTE_ADDR"],
                                    internalAdapterIPs, internalAdapterSubnetMasks, internalExceptions);
                }
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteWarning("SiteManager::ComputeClientAddress");
                LogManager.PrxLog.WriteException(ex);
            }
            return retVal;
        }

        /// <summary>
        /// Variant for display, returns internal / external as well as client IP
        /// </summary>
        /// <param name="httpContext">HttpContextBase with valid server variables for HTTP_X_FORWARDED_FOR and REMOTE_ADDR</param>
        /// <returns>The client IP address for display</returns>
        internal static string GetClientAddressForDisplay(HttpContextBase httpContext)
        {
            // If the locality test throws after the address has been found, the result keeps the
            // bare address with no suffix; if the address lookup throws, the result is empty.
            string retVal = string.Empty;
            try
            {
                // Same configuration read and address evaluation as ComputeClientAddress, followed
                // by a locality test on the chosen address.
                using (PrxConfigDataManager config = new PrxConfigDataManager())
                {
                    string internalAdapterIPs;
                    string internalAdapterSubnetMasks;
                    string internalExceptions;
                    config.GetNetworkConfiguration(out internalAdapterIPs, out internalAdapterSubnetMasks, out internalExceptions);
                    string clientIPAddress = ProxyUtils.EvaluateClientIpAddress(
                        httpContext.Request.ServerVariables["HTTP_X_FORWARDED_FOR"], httpContext.Request.ServerVariables["REMOTE_ADDR"],
                        internalAdapterIPs, internalAdapterSubnetMasks, internalExceptions);
                    retVal = clientIPAddress;
                    IProxyNetworkUtilities NetUtility = new ProxyNetworkUtilitiesClass();
                    retVal += (NetUtility.EvaluateLocalNetworkAddressWithExceptions(clientIPAddress, internalAdapterIPs, internalAdapterSubnetMasks) == 0) ? " (external)" : " (internal)";
                }

            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteWarning("SiteManager::GetClientAddressForDisplay");
                LogManager.PrxLog.WriteException(ex);
            }
            return retVal;
        }

        /// <summary>
        /// Reads the HostedWCAPPSUrl app setting and always returns it with a trailing slash. An
        /// unreplaced placeholder token is swapped for a built-in default address. Unlike most
        /// helpers here, a missing or empty setting raises ApplicationException, which is logged
        /// and rethrown to the caller.
        /// </summary>
        internal static string ReadHostedWCAPPSUrl()
        {
            string retVal = string.Empty;
            try
            {
                var hostedWebAppsUrl = ConfigurationManager.AppSettings["HostedWCAPPSUrl"];
                if (!string.IsNullOrEmpty(hostedWebAppsUrl))
                {
                    if (hostedWebAppsUrl.Equals("~HOSTEDWCAPPSURL~"))
                    {
                        hostedWebAppsUrl = "https://products.vendor.example/wcapps/proxy/v110/";
                    }
                    // Last() is safe only because the IsNullOrEmpty check above ensures at least
                    // one character. A value ending in "v110" becomes "v110/", and one already
                    // ending in '/' is left unchanged.
                    retVal = hostedWebAppsUrl.Last() == '/' ? hostedWebAppsUrl : hostedWebAppsUrl + "/";
                }
                else
                {
                    throw new ApplicationException("HostedWebApsUrl not found.");
                }
            }
            catch (Exception ex)
            {
                PrxLog.WriteException(ex);
                throw ex;
            }

            return retVal;
        }

        /// <summary>
        /// Check if License or web config has been updated in the BrineLioAdminNoSSL database.
        /// </summary>
        /// <returns></returns>
        internal static bool CheckAndUpdateConfig(HttpContextBase httpContext)
        {
            // Returns true once either configuration collection has loaded. An exception after
            // that point leaves it true unless IsSqlException recognizes the exception, in which
            // case it is forced to false. Most values go into Application state, shared by every
            // session, while ISMODLICENSED goes into the caller's Session.
            bool retVal = false;
            try
            {
                ProxyConfigCollection ProxyConfigWebCollection = null;
                ProxyConfigCollection ProxyConfigGatewayCollection = null;
                // One data manager serves all three reads and is disposed before any Application
                // entries are written.
                using (PrxConfigDataManager config = new PrxConfigDataManager())
                {
                    ProxyConfigWebCollection = config.GetAccessConfiguration();
                    ProxyConfigGatewayCollection = config.GetWebConsoleConfiguration();
                    httpContext.Session["ISMODLICENSED"] = config.IsModEnabled();
                }
                if (ProxyConfigWebCollection != null)
                {
                    // Each entry is matched with an exact, case-sensitive Equals, and keys not
                    // listed here are ignored. If a key appears twice, the later entry wins. If a
                    // key is absent, the Application entry keeps whatever an earlier call stored,
                    // or stays unset.
                    foreach (ProxyConfig key in ProxyConfigWebCollection)
                    {
                        if (key.ConfigKey.Equals("GatewayProtocolInternal"))
                        {
                            httpContext.Application["GATEWAYPROTOCOLINTERNAL"] = key.ConfigValue;
                        }

                        if (key.ConfigKey.Equals("GatewaySpecifierInternal"))
                        {
                            httpContext.Application["GATEWAYSPECIFIERINTERNAL"] = key.ConfigValue;
                        }

                        if (key.ConfigKey.Equals("GatewayProtocolExternal"))
                        {
                            httpContext.Application["GATEWAYPROTOCOLEXTERNAL"] = key.ConfigValue;
                        }

                        if (key.ConfigKey.Equals("GatewaySpecifierExternal"))
                        {
                            httpContext.Application["GATEWAYSPECIFIEREXTERNAL"] = key.ConfigValue;
                        }

                        if (key.ConfigKey.Equals("OnDemandAppsMode"))
                        {
                            Enums.OnDemandAppsMode pres = Enums.OnDemandAppsMode.NA;
                            // A value that does not parse as an OnDemandAppsMode name or number is
                            // logged as a warning, and the result of TryParse is still stored.
                            if (!Enum.TryParse(key.ConfigValue, out pres))
                            {
                                LogManager.PrxLog.WriteWarning("WARNING Invalid value for OnDemandAppsMode found. Setting value to UNKNOWN in application scope.");
                            }
                            httpContext.Application["ONDEMANDAPPSMODE"] = pres;
                        }
                        if (key.ConfigKey.Equals("OnDemandAppsCustomURL"))
                        {
                            httpContext.Application["ONDEMANDAPPSCUSTOMURL"] = key.ConfigValue;
                        }

                        if (key.ConfigKey.Equals("HodAdditionalGateways"))
                        {
                            httpContext.Application["ADDITIONALGATEWAYCONFIGS"] = key.ConfigValue;
                        }
                    }
                    // Set after the loop; an exception inside the loop skips it.
                    retVal = true;
                }
                if (ProxyConfigGatewayCollection != null)
                {
                    // Three flags treat only the exact string "1" as true. ExternalLoginAllowed
                    // goes through Convert.ToBoolean instead, which accepts "True" or "False" in
                    // any case and throws FormatException on other text such as "1". That
                    // exception goes to the catch block and stops processing of any later keys.
                    foreach (ProxyConfig key in ProxyConfigGatewayCollection)
                    {
                        if (key.ConfigKey.Equals("WebConsoleDisplayCustomStyle"))
                        {
                            httpContext.Application["DISPLAYCUSTOMSTYLE"] = key.ConfigValue.Equals("1");
                        }

                        if (key.ConfigKey.Equals("WebConsoleHideInactiveTab"))
                        {
                            httpContext.Application["HIDEINACTIVETAB"] = key.ConfigValue.Equals("1");
                        }

                        if (key.ConfigKey.Equals("WebConsoleDefaultTableSize"))
                        {
                            httpContext.Application["DEFAULTTABLESIZE"] = key.ConfigValue;
                        }

                        if (key.ConfigKey.Equals("WebConsoleGatewayMessage"))
                        {
                            httpContext.Application["PWGATEWAYMESSAGE"] = key.ConfigValue;
                        }

                        if (key.ConfigKey.Equals("ExternalLoginAllowed"))
                        {
                            httpContext.Application["EXTERNALLOGINALLOWED"] = Convert.ToBoolean(key.ConfigValue);
                        }

                        if (key.ConfigKey.Equals("WebConsoleShowQuickConnect"))
                        {
                            httpContext.Application["SHOWQUICKCONNECT"] = key.ConfigValue.Equals("1");
                        }

                    }
                    retVal = true;
                }
                else
                {
                    // Defaults used only when the web console collection is null. The
                    // access-configuration block above has no such fallback, so its Application
                    // entries are simply left as they were.
                    httpContext.Application["DISPLAYCUSTOMSTYLE"] = false;
                    httpContext.Application["HIDEINACTIVETAB"] = true;
                    httpContext.Application["DEFAULTTABLESIZE"] = "0";
                    httpContext.Application["PWGATEWAYMESSAGE"] = string.Empty;
                    httpContext.Application["EXTERNALLOGINALLOWED"] = true;
                    httpContext.Application["SHOWQUICKCONNECT"] = true;
                }

                // An unboxing cast. If the gateway collection loaded but held no
                // WebConsoleDisplayCustomStyle entry, and no earlier call stored one, the
                // Application value is null and this throws into the catch below.
                if ((bool)httpContext.Application["DISPLAYCUSTOMSTYLE"])
                {
                    // refresh: true makes the check look at the menu image files again, instead of
                    // using the value cached in this session.
                    CustomMenuImagesExists(refresh: true);
                }

            }
            catch (Exception ex)
            {
                // Only the database-related exception types that IsSqlException recognizes force a
                // false result; other exceptions keep the current value.
                if (IsSqlException(ex))
                {
                    retVal = false;
                }
                LogManager.PrxLog.WriteWarning("Error in function HomeController::CheckAndUpdateConfig");
                LogManager.PrxLog.WriteException(ex);
            }
            return retVal;
        }

        internal static bool CheckGatewayContext(HttpContextBase httpContext)
        {
            // Refreshes Application configuration from the database on every call and ignores its
            // result, then seeds the Session the first time only. It returns true when a gateway
            // context already existed in the Session, and false when this call has just created
            // one.
            LogManager.PrxLog.WriteInfo("SiteManager::CheckGatewayContext - calling CheckAndUpdateConfig.");
            CheckAndUpdateConfig(httpContext);
            LogManager.PrxLog.WriteInfo("SiteManager::CheckGatewayContext - CheckAndUpdateConfig Completed.");

            bool gatewayContextNotInitialized = true;
            if (httpContext.Session["GATEWAYCONTEXT"] == null)
            {
                // The client address is worked out once, when the session is created, and kept in
                // the GatewayContext. It is empty if the evaluation failed.
                var gwc = new GatewayContext(ComputeClientAddress(httpContext));
                httpContext.Session["GATEWAYCONTEXT"] = gwc;
                httpContext.Session["GATEWAYNAME"] = string.Empty;
                HostContext hostContext = new HostContext();
                httpContext.Session["HOSTCONTEXT"] = hostContext;
                httpContext.Session["LASTLOGINTIME"] = string.Empty;
                httpContext.Session["DISABLEDNAVIGATIONLINKS"] = new List<string>();
                httpContext.Session["SECONDARYNAVIGATIONSECTIONID"] = null;
                // The server's local-time offset from UTC at session start, stored as a TimeSpan.
                // LastLogin and GetCurrentLocalTime add it to UTC times. A server at UTC-5 stores
                // -05:00, and a daylight-saving change later in the session is not picked up.
                httpContext.Session["LOCALTIMEOFFSET"] = DateTime.Now - DateTime.UtcNow;
                gatewayContextNotInitialized = false;
            }
            return gatewayContextNotInitialized;
        }

        #region previously found in BrineLioAdmin BasePage class - view BrineLioAdmin historical SVN branch for basepage.cs

        public static async Task<bool> PIMAvailability()
        {
            // Appends the well-known path directly to IdentityManagerRoot, so the root must
            // already end with '/'. Without it, the last path segment and ".well-known" are joined
            // together. The result is true only for an HTTP 200 response with a JSON media type
            // whose body parses. Every failure path writes a connection-error event, while success
            // writes its event only once.
            bool pimAvailable = false;
            try
            {
                string pimDiscoveryDocumentURI = GlobalState.StartupConfiguration.IdentityManagerRoot + ".well-known/openid-configuration";
                using (HttpClient client = CreateConfiguredClient())
                {
                    // Result blocks the calling thread until the response arrives. A transport
                    // failure arrives wrapped in an AggregateException and ends in the catch block
                    // below.
                    using (HttpResponseMessage response = client.GetAsync(pimDiscoveryDocumentURI).Result)
                    {
                        int httpStatus = (int)response.StatusCode;
                        LogManager.PrxLog.WriteInfo("SiteManager::PIMAvailability read PIM discovery document, result httpStatus = {0}, Reponse ContentType: {1}, request AbsolutePath: {2}", httpStatus.ToString(), response.Content?.Headers?.ContentType?.MediaType, response.RequestMessage?.RequestUri?.AbsolutePath);
                        if (httpStatus == (int)HttpStatusCode.OK)
                        {
                            // MediaType leaves out content-type parameters, so "application/json;
                            // charset=utf-8" still matches. A response with no Content-Type header
                            // makes this line throw, which is logged as a failure.
                            if (response.Content.Headers.ContentType.MediaType.Equals("application/json"))
                            {
                                // JObject.Parse throws for a body that is not a JSON object. The
                                // shared document is then left as it was, and pimAvailable stays
                                // false.
                                _DiscoveryDocument = JObject.Parse(await response.Content.ReadAsStringAsync());
                                pimAvailable = true;
                                LogManager.PrxLog.WriteInfo("SiteManager::PIMAvailability response IS json. PIM IS available");

                                // The post-increment compares the previous count with zero, so
                                // only the first success since start-up sees 0 and logs the
                                // available event.
                                if (gCountOfPimDiscoverySuccess++ == 0) { EventLogger.LogEvent(EventId.AuthenticationProviderServiceAvailable); } // the connection to the authentication provider service was successfully established.
                            }
                            else
                            {
                                // Json not found.
                                LogManager.PrxLog.WriteInfo("SiteManager::PIMAvailability response is NOT json. PIM is NOT available");
                                EventLogger.LogEvent(EventId.AuthenticationProviderServiceConnectionError); // the connection to the authentication provider service was not successfull. A connection to the brinelio server was established, but no valid response was received.
                            }
                        }
                        else
                        {
                            LogManager.PrxLog.WriteInfo("SiteManager::PIMAvailability response status code is NOT HttpStatusCode.OK. PIM is NOT available");
                            // The HTTP status code is passed as the last event argument, after
                            // three empty strings.
                            EventLogger.LogEvent(EventId.AuthenticationProviderServiceConnectionError, "", "", "", httpStatus.ToString()); // the connection to the authentication provider service was not successfull. A connection to the brinelio server was established, but no valid response was received.
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteError("SiteManager::PIMAvailability error: cannot read PIM discovery document");
                LogManager.PrxLog.WriteException(ex);
                // The HResult of the caught exception, written in decimal, is recorded with the
                // event. With the blocking Result call above, that is usually the HResult of the
                // wrapping AggregateException.
                EventLogger.LogEvent(EventId.AuthenticationProviderServiceConnectionError, "", "", "", ex.HResult.ToString()); // the connection to the authentication provider service was not successfull.
            }
            return pimAvailable;
        }

        /// <summary>
        /// Builds a new HttpClient with a fixed User-Agent header on every call. The caller owns it
        /// and must dispose it, as PIMAvailability does with a using block.
        /// </summary>
        public static HttpClient CreateConfiguredClient()
        {
            HttpClient httpClient = new HttpClient();
            httpClient.DefaultRequestHeaders.Add("User-Agent", "Chrome/142 (Windows NT) HttpClient/WebConsole");
            return httpClient;
        }


        public static async Task<string> RefreshToken(string refreshToken)
        {
            // The caller gets the first item of the token tuple prefixed with "a=", so a token
            // "xyz" comes back as "a=xyz". If GetPIMInterface returned null or the refresh call
            // fails, the exception is logged and rethrown with its original stack.
            string retVal = "";
            try
            {
                var token = await GetPIMInterface().RefreshTokenAsync(refreshToken);
                retVal = token.Item1;
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteError("SiteManager::RefreshToken error: Cannot refresh token");
                LogManager.PrxLog.WriteException(ex);
                throw;
            }
            return "a=" + retVal;
        }

        #endregion

        #region for convenience in the controller

        /// <summary>
        /// Gets the gateway name
        /// </summary>
        /// <returns></returns>
        public static string GatewayName()
        {
            // The display name is cached in Session. A missing or empty cached value triggers a
            // database lookup. A failed lookup gives an empty string that is not cached, so the
            // next call queries again. The raw name is cached, and EncodeString runs on every
            // return.
            object gatewayName = PrxContext.Current.HttpContext.Session["GATEWAYDISPLAYNAME"];
            if (string.IsNullOrEmpty((String)gatewayName))
            {
                using (PrxGatewayDataManager dataMngr = new PrxGatewayDataManager())
                {
                    try
                    {
                        gatewayName = dataMngr.GetGateway().DisplayName;
                        PrxContext.Current.HttpContext.Session["GATEWAYDISPLAYNAME"] = gatewayName;
                    }
                    catch (Exception) { gatewayName = string.Empty; }
                }
            }
            return ProxyUtils.EncodeString((String)gatewayName);
        }

        /// <summary>
        /// Determines the name of the product from the Application variable or the configurations
        /// </summary>
        /// <returns></returns>
        public static string ProductName()
        {
            // The default carries a leading space. Only a non-empty PRODUCTNAME setting is cached
            // in Application state, so while the setting is missing, web.config is read on every
            // call.
            string retVal = " Web Console";

            // See if we have the value in cache
            Object productName = PrxContext.Current.HttpContext.Application["PRODUCTNAME"];
            if (productName == null)
            {
                // Look for it in the web.config
                try
                {
                    string value = ConfigurationManager.AppSettings["PRODUCTNAME"];
                    if (!string.IsNullOrEmpty(value))
                    {
                        retVal = value;
                        PrxContext.Current.HttpContext.Application["PRODUCTNAME"] = retVal;
                    }
                }
                catch (Exception) { /* Webconfig Unavailable or Missing */ }
            }
            else
            {
                retVal = (String)productName;
            }
            return retVal;
        }

        /// <summary>
        /// Gets the brand name
        /// </summary>
        /// <returns></returns>
        public static string BrandName()
        {
            // The brand is the PRODUCTNAME setting cut before its first " Web", so "Acme Web
            // Console" gives "Acme". When " Web" does not occur, IndexOf returns -1 and Substring
            // throws. The catch then returns an empty string and nothing is cached.
            string retVal = "";

            // See if we have the value in cache
            Object brandName = PrxContext.Current.HttpContext.Application["BRANDNAME"];
            if (brandName == null)
            {

                // Look for it in the web.config
                try
                {
                    string value = ConfigurationManager.AppSettings["PRODUCTNAME"];
                    if (!string.IsNullOrEmpty(value))
                    {
                        retVal = value.Substring(0, value.IndexOf(" Web"));
                        PrxContext.Current.HttpContext.Application["BRANDNAME"] = retVal;
                    }
                }
                catch (Exception) { /* Webconfig Unavailable or Missing */ }
            }
            else
            {
                retVal = (String)brandName;
            }

            return retVal;
        }

        /// <summary>
        /// Gets the company name
        /// </summary>
        /// <returns>string of company name</returns>
        public static string CompanyName()
        {
            // Read from the Resource1 strings, not from configuration.
            return Resource1.CompanyName;
        }

        public static string BrandedCopyrightCompany()
        {
            return Resource1.BrandedCopyrightCompany;
        }

        public static string CopyrightEndYear()
        {
            // A fixed literal, not computed from the clock.
            return "2026";
        }
        /// <summary>
        /// Gets the company url
        /// </summary>
        /// <returns></returns>
        public static string CompanyUrl()
        {
            // Uses an Application COMPANYURL entry when one exists, but this method never writes
            // that entry. Without it, web.config is read on every call, and a missing or empty
            // setting gives the built-in default.
            string retVal = "www.vendor.example";

            // See if we have the value in cache
            Object companyUrl = PrxContext.Current.HttpContext.Application["COMPANYURL"];
            if (companyUrl == null)
            {
                try
                {
                    string value = ConfigurationManager.AppSettings["COMPANYURL"];
                    if (!string.IsNullOrEmpty(value))
                    {
                        retVal = value;
                    }
                }
                catch (Exception) { /* Webconfig Unavailable or Missing */ }
            }
            else
            {
                retVal = (String)companyUrl;
            }
            return retVal;
        }

        public static string RemoteDesktopAppName()
        {
            // Defaults to a relative path. A configured value gets a trailing slash added when it
            // lacks one, for example "apps" becomes "apps/". Errors are logged and the default is
            // returned.
            string retVal = "wcapps/";
            try
            {
                string remoteDesktopAppName = ConfigurationManager.AppSettings["RemoteDesktopAppName"];
                if (!string.IsNullOrEmpty(remoteDesktopAppName))
                {
                    retVal = remoteDesktopAppName.Last() == '/' ? remoteDesktopAppName : remoteDesktopAppName + "/";
                }

            }
            catch (Exception ex)
            {
                PrxLog.WriteException(ex);
            }
            return retVal;
        }

        /// <summary>
        /// Determines if HOD is Enabled for the gateway
        /// </summary>
        public static bool IsHODEnabled()
        {
            try
            {
                // Any failure to open the data manager or read the flag is logged and reported as
                // false.
                using (PrxConfigDataManager dataMngr = new PrxConfigDataManager())
                {
                    return dataMngr.IsHodEnabled();
                }
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteWarning("SiteManager::IsHODEnabled");
                PrxLog.WriteException(ex);
            }
            return false;
        }

        /// <summary>
        /// Gets the HOD file delivery mode.
        /// </summary>
        public static Enums.HODFileDeliveryMode HodFileDeliveryMode()
        {
            // The Native default is returned when opening the data manager or reading the
            // HodJsonDeliveryMode setting throws before the parse runs.
            Enums.HODFileDeliveryMode hodFileDeliveryMode = Enums.HODFileDeliveryMode.Native; // Default value.

            try
            {
                using (PrxConfigDataManager dataMngr = new PrxConfigDataManager())
                {
                    Enum.TryParse(dataMngr.GetGatewaySettingValue(configKey: "HodJsonDeliveryMode"), out hodFileDeliveryMode);
                }
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteWarning("SiteManager::HodFileDeliveryMode - Error getting Hod File Delivery Mode.");
                LogManager.PrxLog.WriteException(ex);
            }

            return hodFileDeliveryMode;

        }

        public static string GetOperationMode()
        {
            // Any exception is swallowed without logging, and callers then receive "Normal".
            String retVal = "Normal";

            try
            {
                using (PrxConfigDataManager dataMngr = new PrxConfigDataManager())
                {
                    retVal = dataMngr.GetOperationMode();
                }
            }
            catch (Exception)
            {
            }

            return retVal;
        }

        /// <summary>
        /// Gets the gateway license mode from the Gateway or the session variable
        /// </summary>
        public static string GatewayLicenseMode()
        {
            // Only the presence of MAXMANAGEDHOSTSHD is checked. When it is set,
            // GatewayLicenseModel must also be in Session as an int, or the unboxing throws,
            // because there is no try block here.
            if (PrxContext.Current.HttpContext.Session["MAXMANAGEDHOSTSHD"] != null)
            {
                var mode = (int)PrxContext.Current.HttpContext.Session["GatewayLicenseModel"];
                var maxManagedHostsHd = (int)PrxContext.Current.HttpContext.Session["MAXMANAGEDHOSTSHD"];

                // A non-zero managed-host limit adds the "(with HOD)" suffix, and any model other
                // than the two listed is labelled as managed hosts. For example, ConcurrentUser
                // with a limit of 0 gives "Concurrent Users".
                switch (mode)
                {
                    case (int)Enums.LicensingModel.MultiTenant:
                    {
                        return (maxManagedHostsHd != 0) ? "Multi-Tenant Server (with HOD)" : "Multi-Tenant Server";
                    }
                    case (int)Enums.LicensingModel.ConcurrentUser:
                    {
                        return (maxManagedHostsHd != 0) ? "Concurrent Users (with HOD)" : "Concurrent Users";
                    }
                    default:
                    {
                        return (maxManagedHostsHd != 0) ? "Managed Hosts (with HOD)" : "Managed Hosts";
                    }
                }
            }
            
            return String.Empty;
        }

        public static string GatewayMessage()
        {
            // Application OPERATIONMODE must be set, because calling Equals on a null cast throws
            // here with no catch. In hosted mode, with a subscription in the session's gateway
            // context, the message is built from the user category. Otherwise the configured
            // gateway message is used, or the product name.
            string gatewayMesage = string.Empty;
            if (((string)PrxContext.Current.HttpContext.Application["OPERATIONMODE"]).Equals(Enums.OperationMode.Hosted.ToString()))
            {
                GatewayContext gwc = ((GatewayContext)PrxContext.Current.HttpContext.Session["GATEWAYCONTEXT"]);
                if (gwc != null)
                {
                    if (gwc.Subscription != null)
                    {
                        // Reset to null so that Member and any category not listed fall through to
                        // the configured-message fallback below.
                        gatewayMesage = null;
                        switch (gwc.UserCategory)
                        {
                            case Enums.UserCategoryEnum.Member:
                                break;
                            case Enums.UserCategoryEnum.SubscriptionAdmin:
                                gatewayMesage = "Subscription name: " + gwc.Subscription + " (admin)";
                                break;
                            case Enums.UserCategoryEnum.SubscriptionMember:
                                gatewayMesage = "Subscription name: " + gwc.Subscription;
                                break;
                            case Enums.UserCategoryEnum.SubscriptionMemberLimitedAdmin:
                                gatewayMesage = "Subscription name: " + gwc.Subscription + " (limited admin)";
                                break;


                        }
                    }
                }
            }

            // Reached when the mode is not hosted, when no context or subscription exists, or when
            // the category did not produce a message.
            if (string.IsNullOrEmpty(gatewayMesage))
            {
                string configuredMessage = PrxContext.Current.HttpContext.Application["PWGATEWAYMESSAGE"] as string;
                // Null means CheckAndUpdateConfig has not stored the setting yet, or it was not
                // stored as a string.
                if (configuredMessage == null)
                {
                    gatewayMesage = ProductName();
                }
                else
                {
                    if (string.IsNullOrEmpty(configuredMessage))
                    {
                        gatewayMesage = ProductName();
                    }
                    else
                    {
                        // Messages longer than 90 characters are cut to their first 90, so a
                        // 120-character message shows characters 0 to 89.
                        gatewayMesage = configuredMessage.Length > 90 ? configuredMessage.Substring(0, 90) : configuredMessage;
                    }
                }
            }
            return gatewayMesage;
        }

        /// <summary>
        /// Gets the last login time in the user's local time and format
        /// </summary>
        /// <returns></returns>
        public static string LastLogin()
        {
            // Returns an empty string unless both LASTLOGINTIME and LOCALTIMEOFFSET are set.
            // CheckGatewayContext seeds LASTLOGINTIME as empty, so the result stays empty until
            // other code stores a time.
            if ((PrxContext.Current.HttpContext.Session["LASTLOGINTIME"] != null)
                && (!String.IsNullOrEmpty((string)PrxContext.Current.HttpContext.Session["LASTLOGINTIME"])))
            {
                // DateTime.Parse uses the current culture and throws on text it cannot read; there
                // is no catch here.
                DateTime lastSeen = DateTime.Parse((string)PrxContext.Current.HttpContext.Session["LASTLOGINTIME"]);
                TimeSpan? timeOffset = (TimeSpan?)PrxContext.Current.HttpContext.Session["LOCALTIMEOFFSET"];

                if (timeOffset != null)
                {
                    // The stored time is shifted by the server offset captured at session start.
                    // With an offset of -05:00, a stored 10:00 is shown as 05:00 in the user's
                    // USERDATETIMEFORMAT.
                    return ProxyUtils.ToDateTimeString(lastSeen.Add((TimeSpan)timeOffset), (string)PrxContext.Current.HttpContext.Session["USERDATETIMEFORMAT"]);
                }
                else
                {
                    return string.Empty;
                }
            }
            else
            {
                return string.Empty;
            }
        }

        public static object GetCurrentLocalTime()
        {
            // Uses UTC plus the session's stored offset when present, and otherwise the server's
            // current local time. Both results are formatted with the session's
            // USERDATETIMEFORMAT.
            if (PrxContext.Current.HttpContext.Session["LOCALTIMEOFFSET"] != null)
            {
                return ProxyUtils.ToDateTimeString(DateTime.UtcNow.Add((TimeSpan)PrxContext.Current.HttpContext.Session["LOCALTIMEOFFSET"]), (string)PrxContext.Current.HttpContext.Session["USERDATETIMEFORMAT"]);
            }
            else
            {
                return ProxyUtils.ToDateTimeString(DateTime.Now, (string)PrxContext.Current.HttpContext.Session["USERDATETIMEFORMAT"]);
            }
        }
        public static object LimitedAdminWarning()
        {
            // The null-conditional on Session keeps this working when there is no session; every
            // branch below then falls through to an empty string.
            GatewayContext ctx = PrxContext.Current.HttpContext.Session?["GATEWAYCONTEXT"] as GatewayContext;

            // The Concurrent and SubscriptionMemberLimitedAdmin categories both return the same
            // restricted-mode HTML warning.
            if((ctx != null)&&(ctx.UserCategory == Proxy.Common.Enums.UserCategoryEnum.Concurrent        )) { return "<span class=\"supportWarning\">All concurrent administrative licenses were in use at login time.  The application is in restricted administrative mode.  Use the Activity tab, Account Activity, to investigate license usage, and logout and log in again to try again.</span>"; }
            if((ctx != null)&&(ctx.UserCategory == Proxy.Common.Enums.UserCategoryEnum.SubscriptionMemberLimitedAdmin)) { return "<span class=\"supportWarning\">All concurrent administrative licenses were in use at login time.  The application is in restricted administrative mode.  Use the Activity tab, Account Activity, to investigate license usage, and logout and log in again to try again.</span>"; }

            // Only Admin and Manager users get the certificate health check. All other categories
            // get an empty string.
            if ((ctx != null)&&
                ((ctx.UserCategory == Proxy.Common.Enums.UserCategoryEnum.Admin) ||
                 (ctx.UserCategory == Proxy.Common.Enums.UserCategoryEnum.Manager)))
            {
                // The check runs once per session, and its HTML or an empty string is cached in
                // GATEWAYCERTHEALTH.
                if (PrxContext.Current.HttpContext.Session["GATEWAYCERTHEALTH"] == null)
                {
                    // This is the same Session entry already read into ctx, read again with a
                    // direct cast.
                    GatewayContext gwc = ((GatewayContext)PrxContext.Current.HttpContext.Session["GATEWAYCONTEXT"]);

                    int health = gwc.CheckGatewayCertificateHealth();

                    // Zero means no problem, and an empty string is cached so the check is not
                    // repeated.
                    if (health != 0)
                    {
                        // A health value of 1 is replaced by a fixed error code before it is
                        // formatted and passed to GetProxyErrorInfo.
                        if (health == 1) { health = -1978924579; }
                        // The {0:x} format writes a negative int as its 32-bit two's-complement
                        // value in lowercase hex, so -1 would show as "ffffffff".
                        PrxContext.Current.HttpContext.Session["GATEWAYCERTHEALTH"] =
                            String.Format("<span class=\"supportWarning\">Warning: Gateway Server Certificate problem.<br/>" +
                                          "Please run the PROXY Pro Server Configuration Check tool when applying<br/>" +
                                          "a new SSL certificate. This tool is available in the Start Menu.<br/>" +
                                          "Error code = 0x{0:x} : {1}</span>", health, gwc.GetProxyErrorInfo(health));
                    }
                    else
                    {
                        PrxContext.Current.HttpContext.Session["GATEWAYCERTHEALTH"] = string.Empty;
                    }

                }

                return PrxContext.Current.HttpContext.Session["GATEWAYCERTHEALTH"];
            }
            return string.Empty;
        }

        public static string LicenseExpirationMessage()
        {
            // A missing or empty message gives an empty string. Otherwise the text gets a " - "
            // prefix, so "Expires soon" becomes " - Expires soon".
            if (PrxContext.Current.HttpContext.Session["LICENSEEXPIRATIONMESSAGE"] == null)
            {
                return string.Empty;
            }
            else
            {
                if (((string)PrxContext.Current.HttpContext.Session["LICENSEEXPIRATIONMESSAGE"]).Equals(string.Empty))
                {
                    return string.Empty;
                }
                else
                {
                    return " - " + (string)PrxContext.Current.HttpContext.Session["LICENSEEXPIRATIONMESSAGE"];
                }
            }
        }

        /// <summary>
        /// Determine if the remote address is local based on property values from the application
        /// </summary>
        /// <param name="xForwardedFor">X-Forwarded-For</param>
        /// <param name="remoteAddr">REMOTE_ADDR</param>
        /// <returns>True if the client address is local</returns>
        public static bool IsIPAddressLocal(string xForwardedFor, string remoteAddr)
        {
            // Picks the effective client address from the two header values and the gateway's
            // network configuration, then tests whether it is on a local network. A non-zero
            // result means local, the reverse of the zero-means-external test in
            // GetClientAddressForDisplay. Any failure is logged and treated as not local.
            bool retVal = false;
            string internalAdapterIPs = string.Empty;
            string internalAdapterSubnetMasks = string.Empty;
            string internalExceptions = string.Empty;
            try
            {
                using (PrxConfigDataManager config = new PrxConfigDataManager())
                {
                    config.GetNetworkConfiguration(out internalAdapterIPs, out internalAdapterSubnetMasks, out internalExceptions);
                }
                IProxyNetworkUtilities NetUtility = new ProxyNetworkUtilitiesClass();

                retVal = (NetUtility.EvaluateLocalNetworkAddressWithExceptions(
                    ProxyUtils.EvaluateClientIpAddress(xForwardedFor, remoteAddr, internalAdapterIPs, internalAdapterSubnetMasks, internalExceptions),
                    internalAdapterIPs, internalAdapterSubnetMasks) != 0);
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteWarning("Error evaluating local Network address");
                LogManager.PrxLog.WriteException(ex);
                retVal = false;
            }
            // The log line shows the raw REMOTE_ADDR and X-Forwarded-For values, not the evaluated
            // address.
            LogManager.PrxLog.WriteInfo("SiteManager::IsIPAddressLocal - Computed IP='{0}' X-Forwarded-For='{1}' is {2}",
                remoteAddr, xForwardedFor, (retVal ? "Internal" : "External"));
            return retVal;
        }

        /// <summary>
        /// Retrieves the WebConsole PIM API key
        /// </summary>
        /// <returns></returns>
        public static string GetWebConsoleKey()
        {
            // Takes the first component whose ConfigKey is "1". First() throws
            // InvalidOperationException when there is none, and that exception is logged and
            // rethrown to the caller.
            string retVal = string.Empty;
            try
            {
                using (PrxConfigDataManager dataMngr = new PrxConfigDataManager())
                {
                    retVal = dataMngr.GetAllComponent().Where(t => t.ConfigKey == "1").First().ConfigValue;
                }
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteWarning("SiteManager::GetWebConsoleKey - Error getting WebConsole key");
                LogManager.PrxLog.WriteException(ex);
                throw ex;
            }
            return retVal;
        }

        /// <summary>
        /// Retrieves the Identity Manager version
        /// </summary>
        /// <returns></returns>
        public static string GetIdentityManagerVersion()
        {
            // An empty string is returned when the version cannot be read.
            string retVal = string.Empty;
            try
            {
                using (PrxConfigDataManager dataMngr = new PrxConfigDataManager())
                {
                    retVal = dataMngr.GetPIMVersion();
                }
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteWarning("SiteManager::GetIdentityManagerVersion - Error getting PIM version");
                LogManager.PrxLog.WriteException(ex);
            }
            return retVal;
        }

        /// <summary>
        /// Retrieves the Web Apps version
        /// </summary>
        /// <returns></returns>
        public static string GetWebAppsVersion()
        {
            // An empty string is returned when the version cannot be read.
            string retVal = string.Empty;
            try
            {
                using (PrxConfigDataManager dataMngr = new PrxConfigDataManager())
                {
                    retVal = dataMngr.GetWebAppsVersion();
                }
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteWarning("SiteManager::GetWebAppsVersion - Error getting WebApps version");
                LogManager.PrxLog.WriteException(ex);
            }
            return retVal;
        }

        /// <summary>
        /// Retrieves the Gateway server PIM API key
        /// </summary>
        /// <returns></returns>
        public static string GetGatewayServerPIMAPIKey()
        {
            // Selects the component whose ConfigKey is "0". Unlike GetWebConsoleKey, a missing
            // entry or any other error is logged and swallowed, and the caller gets an empty
            // string.
            string retVal = string.Empty;
            try
            {
                using (PrxConfigDataManager dataMngr = new PrxConfigDataManager())
                {
                    retVal = dataMngr.GetAllComponent().Where(t => t.ConfigKey == "0").First().ConfigValue;
                }
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteWarning("SiteManager::GetWebConsoleKey - Error getting GatewayServer key");
                LogManager.PrxLog.WriteException(ex);
            }
            return retVal;
        }

        /// <summary>
        /// Retrieves the MasterIOSApplicationId from the web.config
        /// </summary>
        /// <returns></returns>
        public static HtmlString MasterIOSApplicationId()
        {
            // An HtmlString is returned so the meta tag renders as markup instead of being
            // HTML-encoded. An unset setting or any error gives an empty HtmlString. An unreplaced
            // placeholder token is swapped for the fixed text shown.
            HtmlString iosAppLinkTag = new HtmlString(string.Empty);
            try
            {
                string iosMasterApplicationId = ConfigurationManager.AppSettings["AppIdiOS"];
                if (!string.IsNullOrEmpty(iosMasterApplicationId))
                {
                    if (iosMasterApplicationId.Equals("~APPID_IOS_MASTER~"))
                    {
                        iosMasterApplicationId = "YOUR_IOS_MASTER_APP_ID";
                    }
                    iosAppLinkTag = new HtmlString(string.Format("<meta name=\"apple-itunes-app\" content=\"app-id={0}\"/>", iosMasterApplicationId));
                }
            }
            catch (Exception) { }
            return iosAppLinkTag;
        }

        /// <summary>
        /// Retrieves the IOSApplicationHostId from the web.config
        /// </summary>
        /// <returns></returns>
        public static HtmlString HostIOSApplicationId()
        {
            // Same pattern as MasterIOSApplicationId, but reads the AppIdiOSHost setting and uses
            // its own placeholder token.
            HtmlString iosAppLinkTag = new HtmlString(string.Empty);
            try
            {
                string iosHostApplicationId = ConfigurationManager.AppSettings["AppIdiOSHost"];
                if (!string.IsNullOrEmpty(iosHostApplicationId))
                {
                    if (iosHostApplicationId.Equals("~APPID_IOS_HOST~"))
                    {
                        iosHostApplicationId = "YOUR_IOS_HOST_APP_ID";
                    }
                    iosAppLinkTag = new HtmlString(string.Format("<meta name=\"apple-itunes-app\" content=\"app-id={0}\"/>", iosHostApplicationId));
                }
            }
            catch (Exception) { }

            return iosAppLinkTag;
        }


        /// <summary>
        ///  Retrieves the IOS Master Application download link from the web.config
        /// </summary>
        /// <returns></returns>
        public static string IOSMasterApplicationLink()
        {
            // Returns the AppUrliOS setting, swapping an unreplaced placeholder token for a
            // built-in default link. An unset setting or any error gives an empty string.
            string retVal = string.Empty;
            try
            {
                string iosLink = ConfigurationManager.AppSettings["AppUrliOS"];
                if (!string.IsNullOrEmpty(iosLink))
                {
                    if (iosLink.Equals("~APPURL_IOS_MASTER~"))
                    {
                        iosLink = "https://products.vendor.example/links/ios";
                    }
                    retVal = iosLink;
                }
            }
            catch (Exception) { }

            return retVal;
        }

        /// <summary>
        ///  Retrieves the IOS Host Application download link from the web.config
        /// </summary>
        /// <returns></returns>
        public static string IOSHostApplicationLink()
        {
            // Same pattern as IOSMasterApplicationLink, for the AppUrliOSHost setting.
            string retVal = string.Empty;
            try
            {
                string iosLink = ConfigurationManager.AppSettings["AppUrliOSHost"];
                if (!string.IsNullOrEmpty(iosLink))
                {
                    if (iosLink.Equals("~APPURL_IOS_HOST~"))
                    {
                        iosLink = "https://products.vendor.example/links/ioshost";
                    }
                    retVal = iosLink;
                }
            }
            catch (Exception) { }

            return retVal;
        }

        /// <summary>
        ///  Retrieves the Android Host Application download link from the web.config
        /// </summary>
        /// <returns></returns>
        public static string AndroidHostApplicationLink()
        {
            // Same pattern as IOSMasterApplicationLink, for the AppUrlAndroidHost setting.
            string retVal = string.Empty;
            try
            {
                string androidLink = ConfigurationManager.AppSettings["AppUrlAndroidHost"];
                if (!string.IsNullOrEmpty(androidLink))
                {
                    if (androidLink.Equals("~APPURL_ANDROID_HOST~"))
                    {
                        androidLink = "https://products.vendor.example/links/androidhost";
                    }
                    retVal = androidLink;
                }
            }
            catch (Exception) { }

            return retVal;
        }

        /// <summary>
        /// Determines if the error is SQL, ie Service is unavailable
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        public static bool IsSqlException(Exception ex)
        {
            // Compares full type names as strings, so the data libraries need not be referenced.
            // The exception and at most two levels of inner exceptions are checked. For example, a
            // general exception wrapping a SqlException matches in the second branch, but a
            // SqlException three wrappers deep does not. A null exception gives false.
            bool retVal = false;
            if (ex == null) { return retVal; }

            // System.Data.EntityException, System.Data.SqlClient.SqlException, Microsoft.Data.SqlClient.SqlException
            if (ex.InnerException == null)
            {
                retVal = ((ex.GetType().FullName.Equals("System.Data.EntityException"))
                       || (ex.GetType().FullName.Equals("System.Data.SqlClient.SqlException"))
                       || (ex.GetType().FullName.Equals("Microsoft.Data.SqlClient.SqlException")));
            }
            else if (ex.InnerException.InnerException == null)
            {
                retVal = ((ex.GetType().FullName.Equals("System.Data.EntityException"))
                       || (ex.GetType().FullName.Equals("System.Data.SqlClient.SqlException"))
                       || (ex.GetType().FullName.Equals("Microsoft.Data.SqlClient.SqlException")))
                       || ((ex.InnerException.GetType().FullName.Equals("System.Data.EntityException"))
                       || (ex.InnerException.GetType().FullName.Equals("System.Data.SqlClient.SqlException"))
                       || (ex.InnerException.GetType().FullName.Equals("Microsoft.Data.SqlClient.SqlException")));
            }
            else
            {
                retVal = ((ex.GetType().FullName.Equals("System.Data.EntityException"))
                       || (ex.GetType().FullName.Equals("System.Data.SqlClient.SqlException"))
                       || (ex.GetType().FullName.Equals("Microsoft.Data.SqlClient.SqlException")))
                       || ((ex.InnerException.GetType().FullName.Equals("System.Data.EntityException"))
                       || (ex.InnerException.GetType().FullName.Equals("System.Data.SqlClient.SqlException"))
                       || (ex.InnerException.GetType().FullName.Equals("Microsoft.Data.SqlClient.SqlException")))
                       || ((ex.InnerException.InnerException.GetType().FullName.Equals("System.Data.EntityException"))
                       || (ex.InnerException.InnerException.GetType().FullName.Equals("System.Data.SqlClient.SqlException"))
                       || (ex.InnerException.InnerException.GetType().FullName.Equals("Microsoft.Data.SqlClient.SqlException")));
            }
            return retVal;
        }

        /// <summary>
        /// Determines if the custom css exists
        /// </summary>
        /// <returns></returns>
        public static bool CustomCSSExists()
        {
            // Whether the custom CSS exists is cached in Application state for every session. Once
            // cached, adding or removing the file later is not noticed. A failed check returns
            // false without caching, so the next call checks again.
            Object customCSSExists = HttpContext.Current.Application["CUSTOMCSSEXISTS"];
            if (customCSSExists == null)
            {
                string filename = Path.Combine(HttpContext.Current.Server.MapPath("/content/custom"), "proxy.custom.css");
                try
                {
                    PrxLog.WriteInfo("SiteManager::CustomCSSExists, custom css path " + filename);
                    HttpContext.Current.Application["CUSTOMCSSEXISTS"] = File.Exists(filename);
                    customCSSExists = HttpContext.Current.Application["CUSTOMCSSEXISTS"];

                }
                catch (Exception ex)
                {
                    PrxLog.WriteWarning("SiteManager::CustomCSSExists, Error checking file exists in custom css path " + filename);
                    PrxLog.WriteException(ex);
                    customCSSExists = false;
                }
            }

            // Convert.ToBoolean is applied to the boxed cached value, or to the false set by the
            // catch block.
            return Convert.ToBoolean(customCSSExists);
        }

        /// <summary>
        /// Gets the last modified time of the custom css
        /// </summary>
        /// <returns></returns>
        public static string CustomCSSModifiedTime()
        {
            // The file's last write time is cached in Application state as a Windows FILETIME
            // value in text form: 100-nanosecond ticks since 1601 UTC. When the file does not
            // exist, nothing is cached and null is returned. On an exception, an empty string is
            // returned and not cached.
            Object customCSSModifiedTime = HttpContext.Current.Application["CUSTOMCSSMODIFIEDTIME"];
            if (customCSSModifiedTime == null)
            {
                string filename = Path.Combine(HttpContext.Current.Server.MapPath("/content/custom"), "proxy.custom.css");
                PrxLog.WriteInfo("SiteManager::CustomCSSModifiedTime, custom css path " + filename);

                try
                {
                    if (File.Exists(filename))
                    {
                        System.IO.FileInfo fi = new System.IO.FileInfo(filename);
                        HttpContext.Current.Application["CUSTOMCSSMODIFIEDTIME"] = fi.LastWriteTimeUtc.ToFileTimeUtc().ToString();
                        customCSSModifiedTime = HttpContext.Current.Application["CUSTOMCSSMODIFIEDTIME"];
                    }
                }
                catch (Exception ex)
                {
                    PrxLog.WriteWarning("SiteManager::CustomCSSExists, Error checking file exists in custom css path " + filename);
                    PrxLog.WriteException(ex);
                    customCSSModifiedTime = string.Empty;
                }
            }

            return (string)customCSSModifiedTime;
        }

        /// <summary>
        /// Determines if the custom cshtml exists
        /// </summary>
        /// <returns></returns>
        public static bool CustomCSHTMLExists()
        {
            // Same Application-wide caching as CustomCSSExists, but for the custom Razor view
            // under Views/Home/Custom. A failed check returns false and is not cached.
            Object customCSHTMLExists = HttpContext.Current.Application["CUSTOMCSHTMLEXISTS"];
            if (customCSHTMLExists == null)
            {
                string filename = Path.Combine(HttpContext.Current.Server.MapPath("/Views/Home/Custom"), "_custom.cshtml");
                try
                {
                    PrxLog.WriteInfo("SiteManager::CustomCSHTMLExists, custom cshtml path " + filename);
                    HttpContext.Current.Application["CUSTOMCSHTMLEXISTS"] = File.Exists(filename);
                    customCSHTMLExists = HttpContext.Current.Application["CUSTOMCSHTMLEXISTS"];
                    PrxLog.WriteInfo("SiteManager::CustomCSHTMLExists, custom cshtml file found: " + ((bool)customCSHTMLExists).ToString());
                }
                catch (Exception ex)
                {
                    PrxLog.WriteWarning("SiteManager::CustomCSHTMLExists, Error checking file exists in custom css path " + filename);
                    PrxLog.WriteException(ex);
                    customCSHTMLExists = false;
                }
            }

            return (bool)(customCSHTMLExists);
        }

        /// <summary>
        /// Retrieves the ClickOnceForChromePath from the web.config
        /// </summary>
        /// <returns></returns>
        public static string ClickOnceForChromePath()
        {
            string retVal = string.Empty;
            try
            {
                string path = ConfigurationManager.AppSettings["ClickOnceForChromePath"];
                if (!string.IsNullOrEmpty(path))
                {
                    if (path.Equals("~CLICKONCE4CHROME_URL~"))
                    {
                        path = "https://products.vendor.example/links/clickonce4chrome/";
                    }
                    retVal = path;
                }
            }
            catch (Exception) { }
            return retVal;
        }

        /// <summary>
        /// Retrieves the ClickOnceForFirefoxPath from the web.config
        /// </summary>
        /// <returns></returns>
        public static string ClickOnceForFirefoxPath()
        {
            string retVal = string.Empty;
            try
            {
                string path = ConfigurationManager.AppSettings["ClickOnceForFirefoxPath"];
                if (!string.IsNullOrEmpty(path))
                {
                    if (path.Equals("~CLICKONCE4FIREFOX_URL~"))
                    {
                        path = "https://products.vendor.example/links/clickonce4firefox/";
                    }
                    retVal = path;
                }
            }
            catch (Exception) { }
            return retVal;
        }

        /// <summary>
        /// Determines if the custom logo exists
        /// </summary>
        /// <returns></returns>
        public static bool CustomLogoExists()
        {
            // Cached per session, not per application, so each new session checks the logo file
            // again. A failed check returns false and leaves the cache empty.
            bool retVal = false;

            // See if we have the value in session
            Object customLogo = HttpContext.Current.Session["CUSTOMLOGO"];
            if (customLogo == null)
            {
                string filename = Path.Combine(HttpContext.Current.Request.MapPath("/content/custom"), "logo-v2.png");
                try
                {
                    PrxLog.WriteInfo("SiteManager::CustomLogoExists, custom logo path " + filename);
                    HttpContext.Current.Session["CUSTOMLOGO"] = File.Exists(filename);
                    customLogo = HttpContext.Current.Session["CUSTOMLOGO"];
                    retVal = (bool)(customLogo);
                }
                catch (Exception ex)
                {
                    PrxLog.WriteWarning("SiteManager::CustomLogoExists, Error checking file exists in custom css path " + filename);
                    PrxLog.WriteException(ex);
                    retVal = false;
                }
            }
            else
            {
                retVal = (bool)(customLogo);
            }

            return retVal;
        }

        /// <summary>
        /// Determines if the custom menu images exist
        /// </summary>
        /// <returns></returns>
        public static bool CustomMenuImagesExists()
        {
            // Uses the session cache whenever it holds a value.
            return CustomMenuImagesExists(false);
        }

        /// <summary>
        /// Determines if the custom menu images exist
        /// </summary>
        /// <returns></returns>
        public static bool CustomMenuImagesExists(bool refresh)
        {
            // True only when all three menu images exist: with two of the three present, the
            // result is false. The result is cached per session. refresh forces a new check of the
            // files, which CheckAndUpdateConfig uses when custom styling is on. A failed check
            // returns false and does not update the cache.
            bool retVal = false;

            // See if we have the value in session
            Object customMenuImages = PrxContext.Current.HttpContext.Session["CUSTOMMENUIMAGES"];
            if ((customMenuImages == null) || refresh)
            {
                var customImagesDir = System.Web.HttpContext.Current.Request.MapPath("/content/custom");
                string filename1 = Path.Combine(customImagesDir, "menu-bg.png");
                string filename2 = Path.Combine(customImagesDir, "menu-bg2.png");
                string filename3 = Path.Combine(customImagesDir, "menu-border.png");
                try
                {
                    PrxLog.WriteInfo("SiteManager::CustomMenuImagesExists, custom menu image one path " + filename1);
                    PrxLog.WriteInfo("SiteManager::CustomMenuImagesExists, custom menu image two path " + filename2);
                    PrxLog.WriteInfo("SiteManager::CustomMenuImagesExists, custom menu image three path " + filename3);

                    bool menuImage1Exists = File.Exists(filename1);
                    bool menuImage2Exists = File.Exists(filename2);
                    bool menuImage3Exists = File.Exists(filename3);

                    // The non-short-circuit & still evaluates the three flags already read above,
                    // and their combined value is stored in the session.
                    PrxContext.Current.HttpContext.Session["CUSTOMMENUIMAGES"] = menuImage1Exists & menuImage2Exists & menuImage3Exists;
                    customMenuImages = PrxContext.Current.HttpContext.Session["CUSTOMMENUIMAGES"];
                    retVal = (bool)(customMenuImages);
                }
                catch (Exception ex)
                {
                    PrxLog.WriteWarning("SiteManager::CustomMenuImagesExists, Error checking file exists in custom menu images path.");
                    PrxLog.WriteException(ex);
                    retVal = false;
                }
            }
            else
            {
                retVal = (bool)(customMenuImages);
            }

            return retVal;
        }

        /// <summary>
        /// Determines if <add key="DeveloperMode" value="1" /> has been defined in web.config
        /// If so, keep error/warning/session near the footer
        /// </summary>
        public static bool IsDeveloperMode()
        {
            // Only the exact value "1" turns developer mode on. Values such as "true" or " 1"
            // leave it off, and any error reading the setting also gives false.
            bool retVal = false;
            try
            {
                string developerMode = ConfigurationManager.AppSettings["DeveloperMode"];
                if (developerMode != null)
                {
                    string appValue = developerMode;
                    if (!string.IsNullOrEmpty(appValue) && appValue.Equals("1"))
                    {
                        retVal = true;
                    }
                }
            }
            catch (Exception) { }
            return retVal;
        }


        #region new method of handling sections for navigation - left and right menu

        /// <summary>
        /// The Session key under which each session's navigation section collection is stored.
        /// </summary>
        private const string PROXYSECTION = "PROXYSECTION";

        /// <summary>
        /// Instead of using a collection defined in xml, we now code into the application
        /// and this will allow us to easily use arrays and/or
        /// dictionaries (hashtables) if necessary. We could also build based upon the current
        /// context. For example, if the data manager profile is null, we could
        /// add a configuration section thus having the configuration view
        /// rather than just having a simple Access configuration that everyone has.
        /// 
        /// </summary>
        public static ProxySectionCollection ProxySection
        {
            // The collection is built on first access in each session from Application
            // OPERATIONMODE, so later changes to the mode do not affect an existing session. If
            // OPERATIONMODE is unset, GetProxySection throws when calling Equals on null.
            get
            {
                if (PrxContext.Current.HttpContext.Session[PROXYSECTION] == null)
                {
                    GetProxySection((string)PrxContext.Current.HttpContext.Application["OPERATIONMODE"]);
                }
                return ((ProxySectionCollection)PrxContext.Current.HttpContext.Session[PROXYSECTION]);
            }
        }

        public static string SectionDisplayName(string sectionId)
        {
            // The ProxySection lookup runs outside the try block, so a failure to build or read
            // the collection reaches the caller.
            string retVal = ProxySection.GetSectionName(sectionId);
            
            try
            {
                // Each step of the null-conditional chain returns null instead of throwing when
                // there is no context, session or gateway context, and the base name is then used.
                GatewayContext gwc = PrxContext.Current?.HttpContext?.Session?["GATEWAYCONTEXT"] as GatewayContext;
                if (gwc != null)
                {
                    // Subscription admins and limited admins see singular names for two
                    // subscription sections, in place of the collection's names.
                    if ((gwc.UserCategory == Proxy.Common.Enums.UserCategoryEnum.SubscriptionAdmin) ||
                        (gwc.UserCategory == Proxy.Common.Enums.UserCategoryEnum.SubscriptionMemberLimitedAdmin))
                    {
                        if (sectionId == "Section.Subscriptions") { return "Subscription"; }
                        if (sectionId == "Section.Subscriptions.HostedSubscriptions") { return "Subscription Overview"; }
                    }
                }
            }
            catch { }

            // not the secondary gateway override - so just return what was found
            return retVal;
        }
        /// <summary>
        /// Gets the sections
        /// </summary>
        /// <param name="operationMode">Operation mode of the gateway</param>
        private static void GetProxySection(string operationMode)
        {
            // Builds a new collection on every call and stores it in Session, replacing any
            // previous one. Top-level entries have a null parent, and child entries give their
            // parent's id as the second argument. Both entry kinds take a section id, display
            // name, controller, action, a flag and a number.
            ProxySectionCollection thePSC = new ProxySectionCollection();
            thePSC.Add(new ProxySection("Section.Home.Toggle", null, "[<icon>]", "Home", "Toggle", true, 0));

            // The comparison ignores case here, while GatewayMessage compares the same Application
            // value with an exact Equals.
            if (operationMode.Equals(Enums.OperationMode.Hosted.ToString(), StringComparison.CurrentCultureIgnoreCase))
            {
                // Hosted mode alone adds the Subscriptions top-level entry, and there Accounts and
                // Hosts get the numbers 2 and 3 instead of 5 and 1.
                thePSC.Add(new ProxySection("Section.Subscriptions", null, "Subscriptions", "Subscription", "Index", true, 1));
                thePSC.Add(new ProxySection("Section.Accounts", null, "Accounts", "Accounts", "Index", true, 2));
                thePSC.Add(new ProxySection("Section.Hosts", null, "Hosts", "Hosts", "Index", true, 3));
            }
            else
            {
                thePSC.Add(new ProxySection("Section.Hosts", null, "Hosts", "Hosts", "Index", true, 1));
                thePSC.Add(new ProxySection("Section.Accounts", null, "Accounts", "Accounts", "Index", true, 5));
            }
            // These top-level entries are added in every operation mode.
            thePSC.Add(new ProxySection("Section.AtAGlance", null, "At-A-Glance", "Home", "Index", true, 3));
            thePSC.Add(new ProxySection("Section.Recordings", null, "Recordings", "Recordings", "Index", true, 4));
            thePSC.Add(new ProxySection("Section.Activity", null, "Activity", "Activity", "Index", true, 6));
            thePSC.Add(new ProxySection("Section.Analytics", null, "Analytics", "Reports", "Index", true, 7));
            thePSC.Add(new ProxySection("Section.Gateway", null, "Gateway", "Configuration", "Index", true, 8));

            #region Accounts
            thePSC.Add(new ProxySection("Section.Accounts.GatewayAccounts", "Section.Accounts", "Gateway Accounts", "Accounts", "GatewayAccounts", true, 1));
            thePSC.Add(new ProxySection("Section.Accounts.GatewaySecurity", "Section.Accounts", "Gateway Security", "Accounts", "GatewaySecurity", true, 2));
            thePSC.Add(new ProxySection("Section.Accounts.GatewayIdentities", "Section.Accounts", "Gateway Identites", "Accounts", "GatewayIdentities", true, 3));
            thePSC.Add(new ProxySection("Section.Accounts.IdentityPermissions", "Section.Accounts", "Identity Permissions", "Accounts", "IdentityPermissions", true, 4));

            #endregion

            #region Subscription
            // The subscription child entries are added in every mode, including modes where their
            // parent entry was not added.
            thePSC.Add(new ProxySection("Section.Subscriptions.HostedSubscriptions", "Section.Subscriptions", "Hosted Subscriptions", "Subscription", "HostedSubscription", true, 1));
            thePSC.Add(new ProxySection("Section.Subscriptions.SubscriptionAccounts", "Section.Subscriptions", "Subscription Accounts", "Subscription", "SubscriptionAccounts", true, 2));
            #endregion

            #region Activity
            thePSC.Add(new ProxySection("Section.Activity.AccountActivity", "Section.Activity", "Account Activity", "Activity", "ConcurrentUsers", true, 1));
            thePSC.Add(new ProxySection("Section.Activity.Connections", "Section.Activity", "Connections", "Activity", "ActiveClients", true, 2));
            thePSC.Add(new ProxySection("Section.Activity.HostActivity", "Section.Activity", "Host Activity", "Activity", "ActiveHosts", true, 3));
            thePSC.Add(new ProxySection("Section.Activity.RecordingActivity", "Section.Activity", "Recording Activity", "Activity", "ActiveRecordings", true, 4));
            thePSC.Add(new ProxySection("Section.Activity.ReverseConnections", "Section.Activity", "Reverse Connections", "Activity", "ReverseConnections", true, 5));
            thePSC.Add(new ProxySection("Section.Activity.HostStatusUpdates", "Section.Activity", "Host Status Updates", "Activity", "HostStatusUpdates", true, 6));
            #endregion

            #region Analytics
            thePSC.Add(new ProxySection("Section.Analytics.ConnectionsAudit", "Section.Analytics", "Connections Audit", "Reports", "ConnectionAudit", true, 1));
            thePSC.Add(new ProxySection("Section.Analytics.ServicesAudit", "Section.Analytics", "Services Audit", "Reports", "EventAudit", true, 2));
            thePSC.Add(new ProxySection("Section.Analytics.RecordingsAudit", "Section.Analytics", "Recordings Audit", "Reports", "RecordingAudit", true, 3));
            thePSC.Add(new ProxySection("Section.Analytics.LicensesAudit", "Section.Analytics", "Licenses Audit", "Reports", "LicenseAudit", true, 4));
            #endregion            

            #region Gateway
            thePSC.Add(new ProxySection("Section.Gateway.GatewaySettings", "Section.Gateway", "Gateway Settings", "Configuration", "GatewaySettings", true, 1));
            thePSC.Add(new ProxySection("Section.Gateway.Network", "Section.Gateway", "Network", "Configuration", "NetworkSettings", true, 2));
            thePSC.Add(new ProxySection("Section.Gateway.Licenses", "Section.Gateway", "Licenses", "Configuration", "GatewayLicense", true, 3));
            thePSC.Add(new ProxySection("Section.Gateway.PollingRanges", "Section.Gateway", "Polling Ranges", "Configuration", "GatewayPollingSchedule", true, 5));
            thePSC.Add(new ProxySection("Section.Gateway.SystemInformation", "Section.Gateway", "System Information", "Configuration", "GatewaySysInfo", true, 6));
            #endregion

            // The ProxySection getter reads the collection back from this Session entry right
            // after this call.
            PrxContext.Current.HttpContext.Session[PROXYSECTION] = (thePSC);
        }
        #endregion


        #endregion
    }
}
