/*
 * Supplies a connection window, through IConnectionWindowSite, with identity, gateway, naming and
 * launch-URL values drawn from the ASP.NET session, application state, SiteManager helpers and the
 * host and session repositories. The constructor resolves a workstation id through the COM ProxyGW
 * object and caches it with an application name. PostAuthorize copies the user name and refresh
 * token from claims into the session, and GetDisplayName and GetPassword later read them back from
 * there. Host and session lookups read the time offset, date format and gateway context from the
 * same session. The URL builders return null for an unsupported browser OS and an empty string
 * when the lookup finds nothing.
 */
using Lib.Web.Mvc;
using ProxySDKv10;
using System;
using System.Runtime.InteropServices;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using BrineLio.Models;
using ConnectionWindow.RCConnectionSessions;
using static System.String;
using System.Text.Json;
using Proxy.Entity.Common;

namespace BrineLio.Core
{
    public class WebRCContext : IConnectionWindowSite
    {
        /// <summary>
        /// Left as Guid.Empty when the gateway call throws or its id does not parse.
        /// </summary>
        private Guid _workstationId;
        private string _applicationName;

        public WebRCContext()
        {
            LogManager.PrxLog.WriteInfo("WebRCContext::ctor...");

            ProxySDKv10.ProxyGW gwObj = null;

            try
            {
                gwObj = new ProxySDKv10.ProxyGW();
                // The first two characters are dropped before parsing. A failed TryParse leaves
                // Guid.Empty, and an id shorter than two characters makes Substring throw, which
                // the catch below logs.
                Guid.TryParse(gwObj.workstationID.Substring(2), out _workstationId);

                LogManager.PrxLog.WriteInfo("WebRCContext ctor - workstationId: " + _workstationId.ToString());
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteInfo("WebRCContext::ctor - Exception occured getting workstationId");
                LogManager.PrxLog.WriteException(ex);
            }
            finally
            {
                // Runs in finally so the COM reference is released even when reading the id
                // failed.
                if (gwObj != null && Marshal.IsComObject(gwObj))
                {
                    Marshal.ReleaseComObject(gwObj);
                }
            }

            // Built once per instance; a brand of "X" gives "X Web Master Connection".
            _applicationName = SiteManager.BrandName() + " Web Master Connection";

            LogManager.PrxLog.WriteInfo("WebRCContext ctor - applicationName: " + _applicationName);
        }

        public string GetUsername(HttpContextBase httpContext, HttpSessionStateBase currentSession)
        {
            // The same fixed literal is returned for every user; the per-user credential comes
            // from GetPassword.
            return "[<Token>]";
        }

        public string GetPassword(HttpContextBase httpContext, HttpSessionStateBase currentSession)
        {
            LogManager.PrxLog.WriteInfo("WebRCContext::GetPassword: httpContext = {0}, token = {1}",
                httpContext != null ? "OK" : "null",
                httpContext?.Session["LOGGEDINREFRESHTOKEN"] != null ? "present" : "null");

            // Yields null when PostAuthorize stored no refresh_token claim, and that null is
            // passed on to RefreshToken.
            string refreshToken = (string)httpContext.Session["LOGGEDINREFRESHTOKEN"];

            // The interface is synchronous, so the async refresh runs on the thread pool, outside
            // the request's synchronization context, and is blocked on with Result. A failure
            // there surfaces as an AggregateException.
            return Task.Run(async () => await SiteManager.RefreshToken(refreshToken)).Result;
        }

        RCDiskPlaybackDescription IConnectionWindowSite.GetDiskPlaybackDescription(string descriptionId)
        {
            // Explicit implementation, reachable only through the interface; disk playback
            // descriptions are never provided.
            return null;
        }

        public GatewayDefs GetGatewayDefs(HttpContextBase httpContext, HttpSessionStateBase currentSession)
        {
            // Because Internal is fixed at true, only the INTERNAL application keys are read.
            bool Internal = true;
            
            string connectionProtocol = Internal ? (string)httpContext.Application["GATEWAYPROTOCOLINTERNAL"] : (string)httpContext.Application["GATEWAYPROTOCOLEXTERNAL"];

            string connectionProtocol1 = connectionProtocol;
            Int32 connectionPort = 0;
            // A value may carry a port after a pipe: "UDP|4000" gives protocol "UDP" and port
            // 4000. Without a pipe the port stays 0, and a non-numeric port also leaves 0.
            if (connectionProtocol.IndexOf("|") != -1)
            {
                connectionProtocol1 = connectionProtocol.Split('|')[0];
                Int32.TryParse(connectionProtocol.Split('|')[1], out connectionPort);
            }
            string gateway = Internal ? (string)httpContext.Application["GATEWAYSPECIFIERINTERNAL"] : (string)httpContext.Application["GATEWAYSPECIFIEREXTERNAL"];

            // The match ignores case through ToUpper. For IP and UDP variants, the gateway and
            // protocol may both be rewritten by reference, so the split is redone on the new
            // protocol.
            if (connectionProtocol1.ToUpper() == "IP" || connectionProtocol1.ToUpper() == "UDP" || connectionProtocol1.ToUpper() == "UDP/IP")
            {
                GatewayContext.ComputeGatewayConnectionParams(ref gateway, ref connectionProtocol);

                connectionProtocol1 = connectionProtocol;
                // Reset so a port from the first split does not survive when the rewritten
                // protocol has no pipe.
                connectionPort = 0;
                if (connectionProtocol.IndexOf("|") != -1)
                {
                    connectionProtocol1 = connectionProtocol.Split('|')[0];
                    Int32.TryParse(connectionProtocol.Split('|')[1], out connectionPort);
                }
            }

            LogManager.PrxLog.WriteInfo("WebRCContext::GetGatewayDefs using {0}|{1} at '{2}", connectionProtocol1, connectionPort, gateway);

            // Port is sent as text, so "0" means no port was given.
            return new GatewayDefs
            {
                GatewaySpecifier = gateway,
                Protocol = connectionProtocol1,
                Port = connectionPort.ToString()
            };
        }

        public string GetHostName(HttpContextBase httpContext, HttpSessionStateBase currentSession, string hostkey)
        {
            var hostname = Empty;

            if (currentSession != null)
            {
                // A missing offset falls back to a zero TimeSpan.
                var localtimeoffset = currentSession["LOCALTIMEOFFSET"] != null ? (TimeSpan)currentSession["LOCALTIMEOFFSET"] : new TimeSpan();
                var userdatetimeformat = (string)currentSession["USERDATETIMEFORMAT"];
                // Without a gateway context, the category is Unknown and the token id below is -1.
                var usercategory = currentSession["GATEWAYCONTEXT"] == null ? Proxy.Common.Enums.UserCategoryEnum.Unknown : ((GatewayContext)currentSession["GATEWAYCONTEXT"]).UserCategory;
                // The null test uses currentSession, but the token id is read from the session of
                // PrxContext.Current.HttpContext.
                var userlogontokenid = currentSession["GATEWAYCONTEXT"] == null ? -1 : ((GatewayContext)PrxContext.Current.HttpContext.Session["GATEWAYCONTEXT"]).TokenId;

                var host = SessionUserHostRepository.GetHostByHostKey(hostkey, usercategory, localtimeoffset, userdatetimeformat, userlogontokenid, false);
                if (host != null)
                    hostname = HttpUtility.HtmlDecode(host.StationName);

                LogManager.PrxLog.WriteInfo("WebRCContext::GetHostName... {0}", hostname);
            }
            else
                LogManager.PrxLog.WriteWarning("WebRCContext::GetHostName... Session passed in is NULL.");

            return hostname;
        }

        public string GetSessionName(HttpContextBase httpContext, HttpSessionStateBase currentSession, string sessionkey)
        {
            var sessionname = Empty;

            // Unlike GetHostName, the session is used here without a null check.
            var localtimeoffset = currentSession["LOCALTIMEOFFSET"] != null ? (TimeSpan)currentSession["LOCALTIMEOFFSET"] : new TimeSpan();
            var userdatetimeformat = (string)currentSession["USERDATETIMEFORMAT"];

            // Guid.Parse throws a FormatException when sessionkey is not a GUID.
            var thissession = SessionUserSessionRepository.GetUserSessionById(Guid.Parse(sessionkey), localtimeoffset, userdatetimeformat);
            if (thissession != null)
            {
                // A found session returns here without logging, so the log line below only records
                // the not-found case with an empty name.
                return thissession.DisplayName;
            }

            LogManager.PrxLog.WriteInfo("WebRCContext::GetSessionName... {0}", sessionname);
            return sessionname;
        }

        public string GetDisplayName(HttpContextBase httpContext, HttpSessionStateBase currentSession)
        {
            // Holds the accountName claim, or the identity name, as written by PostAuthorize.
            return (string)httpContext.Session["LOGGEDINUSERNAME"];
        }

        public string GetApplicationName()
        {
            LogManager.PrxLog.WriteInfo("WebRCContext::GetApplicationName... {0}", _applicationName);
            return _applicationName;
        }

        public Guid GetWorkstationId()
        {
            LogManager.PrxLog.WriteInfo("WebRCContext::GetWorkstationId... {0}", _workstationId);
            return _workstationId;
        }

        public bool RequiresAuthorization(HttpContextBase httpContext)
        {
            // Authorization is always demanded, so PostAuthorize can rely on running after it.
            return true;
        }

        public void PostAuthorize(HttpContextBase httpContext)
        {
            if (httpContext.Request.IsAuthenticated)
            {
                // Claims are copied into the session only when CheckGatewayContext returns false.
                if (!SiteManager.CheckGatewayContext(httpContext))
                {
                    // Identity.Name is the default and is overwritten by an accountName claim.
                    // With duplicate claims, the last one in the list wins.
                    httpContext.Session["LOGGEDINUSERNAME"] = ClaimsPrincipal.Current.Identity.Name;
                    foreach (var claim in ClaimsPrincipal.Current.Claims)
                    {
                        if (claim.Type.Equals("accountName", StringComparison.CurrentCultureIgnoreCase))
                            httpContext.Session["LOGGEDINUSERNAME"] = claim.Value;
                        if (claim.Type.Equals("refresh_token", StringComparison.CurrentCultureIgnoreCase))
                            httpContext.Session["LOGGEDINREFRESHTOKEN"] = claim.Value;
                    }

                    LogManager.PrxLog.WriteInfo("WebRCContext::PostAuthorize: user = {0}, token = {1}", 
                        httpContext.Session["LOGGEDINUSERNAME"], 
                        httpContext.Session["LOGGEDINREFRESHTOKEN"] != null ? "present" : "null");
                }
            }
        }

        public string GetEnduserClientAddr(HttpContextBase httpContext, HttpSessionStateBase currentSession)
        {
            // The address is paired with a keyed hash so a receiver holding the same key can
            // recompute the tag.
            string addr = SiteManager.ComputeClientAddress(httpContext);

            string gkey = "GWPIMAPIKey=" + SiteManager.GetGatewayServerPIMAPIKey();

            // SHA-256 is taken of "GWPIMAPIKey=<key>", then of the address bytes followed by that
            // 32-byte digest. The second digest in Base64 is 44 characters, so the result is
            // "addr|" plus 44 characters.
            using (var hashAlgorithm = SHA256.Create())
            {
                var gBytes = hashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(gkey));
                var addrBytes = Concat(Encoding.UTF8.GetBytes(addr), gBytes);
                var addrHashBytes = hashAlgorithm.ComputeHash(addrBytes); 
                
                gkey = Convert.ToBase64String(addrHashBytes); 
            } 

            return addr + "|" + gkey;
        }

        /// <summary>
        /// Concatenate two Byte arrays
        /// </summary>
        /// <param name="a">The Left hand operand</param>
        /// <param name="b">The right hand operand</param>
        /// <returns></returns>
        private static byte[] Concat(Byte[] a, Byte[] b)
        {
            // The result length is the sum of both inputs; a 3-byte address plus a 32-byte digest
            // gives 35 bytes, with b starting at offset 3.
            byte[] c = new byte[a.Length + b.Length];
            a.CopyTo(c, 0);
            b.CopyTo(c, a.Length);
            return c;
        }

        public string GetBrandName()
        {
            return SiteManager.BrandName();
        }

        public string GetFullClientUrlForControlSession(HttpContextBase httpContext, HttpSessionStateBase currentSession, string hostkey, bool viewonly)
        {
            var url = Empty;

            if (currentSession != null)
            {
                var localtimeoffset = currentSession["LOCALTIMEOFFSET"] != null ? (TimeSpan)currentSession["LOCALTIMEOFFSET"] : new TimeSpan();
                var userdatetimeformat = (string)currentSession["USERDATETIMEFORMAT"];
                // Category and token id follow the same fallbacks as in GetHostName.
                var usercategory = currentSession["GATEWAYCONTEXT"] == null ? Proxy.Common.Enums.UserCategoryEnum.Unknown : ((GatewayContext)currentSession["GATEWAYCONTEXT"]).UserCategory;
                var userlogontokenid = currentSession["GATEWAYCONTEXT"] == null ? -1 : ((GatewayContext)PrxContext.Current.HttpContext.Session["GATEWAYCONTEXT"]).TokenId;

                var host = SessionUserHostRepository.GetHostByHostKey(hostkey, usercategory, localtimeoffset, userdatetimeformat, userlogontokenid, false);
                if (host != null)
                {
                    var browserinfo = (BrowserInfo)currentSession["BROWSERINFO"];
                    // A missing BrowserInfo passes. Otherwise BrowserOSType must equal "win",
                    // "mac" or "ios" exactly, since Equals is case-sensitive.
                    if (browserinfo != null && !browserinfo.BrowserOSType.Equals("win") && !browserinfo.BrowserOSType.Equals("mac") && !browserinfo.BrowserOSType.Equals("ios"))
                    {
                        LogManager.PrxLog.WriteInfo("WebRCContext::GetFullClientUrlForControlSession - unsupported browser OS={0}", browserinfo.BrowserOSType);
                        // Null, unlike the empty string returned when the host is not found, marks
                        // an unsupported client OS.
                        return null;
                    }

                    // The URL is relative; hostkey "a b" with viewonly true gives
                    // "/Home/mod/?hostkey=a+b&viewonly=True".
                    url = string.Format("{0}?hostkey={1}&viewonly={2}", "/Home/mod/", HttpUtility.UrlEncode(hostkey), viewonly);
                }

                LogManager.PrxLog.WriteInfo("WebRCContext::GetFullClientUrlForControlSession... {0}", url);
            }
            else
                LogManager.PrxLog.WriteWarning("WebRCContext::GetFullClientUrlForControlSession... Session passed in is NULL.");

            return url;
        }

        public string GetFullClientUrlForRecordingSession(HttpContextBase httpContext, HttpSessionStateBase currentSession, string sessionkey)
        {
            var url = Empty;

            if (currentSession != null)
            {
                var localtimeoffset = currentSession["LOCALTIMEOFFSET"] != null ? (TimeSpan)currentSession["LOCALTIMEOFFSET"] : new TimeSpan();
                var userdatetimeformat = (string)currentSession["USERDATETIMEFORMAT"];

                // As in GetSessionName, a sessionkey that is not a GUID throws here.
                var thissession = SessionUserSessionRepository.GetUserSessionById(Guid.Parse(sessionkey), localtimeoffset, userdatetimeformat);
                if (thissession != null)
                {
                    var browserinfo = (BrowserInfo)currentSession["BROWSERINFO"];
                    if (browserinfo != null && !browserinfo.BrowserOSType.Equals("win") && !browserinfo.BrowserOSType.Equals("mac") && !browserinfo.BrowserOSType.Equals("ios"))
                    {
                        LogManager.PrxLog.WriteInfo("WebRCContext::GetFullClientUrlForRecordingSession - unsupported browser OS={0}", browserinfo.BrowserOSType);
                        return null;
                    }

                    // A GUID key needs no escaping, so it is passed as is, e.g.
                    // "/Home/rec/?skey=<guid>".
                    url = string.Format("{0}?skey={1}", "/Home/rec/", HttpUtility.UrlEncode(sessionkey));
                }

                LogManager.PrxLog.WriteInfo("WebRCContext::GetFullClientUrlForRecordingSession... {0}", url);
            }
            else
                LogManager.PrxLog.WriteWarning("WebRCContext::GetFullClientUrlForRecordingSession... Session passed in is NULL.");

            // Empty when the session was null or no recording session matched.
            return url;
        }
    }
}
