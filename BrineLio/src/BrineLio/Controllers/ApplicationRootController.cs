/*
 * Gives MVC controllers a shared base of configuration lookups, per-session flags and URL builders
 * for the web console and its downloadable client packages. Most properties read application state
 * or the startup configuration on every access. GatewayId and RemoteDesktopAppName compute their
 * value once and cache it in application state. A request first meets
 * ShouldWeForceInitializeSessionState, which keeps serving an initialization view until
 * InitBrowserInfo has stored BROWSERINFO in the session. The download and version helpers all
 * build on WCAppsUrlPath, which in built-in mode relies on WCRootUrlPath to pick the internal or
 * external console root.
 */
using Proxy.Common;
using Proxy.Common.Enums;
using Proxy.Common.Utils;
using Proxy.Data;
using Proxy.Entity.Common;
using Proxy.PrxException;
using BrineLio.Core;
using BrineLio.Models;
using ProxySDKv10;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using System.Xml;
using System.Xml.XPath;

namespace BrineLio.Controllers
{
    /// <summary>
    /// Abstract base whose internal constructor limits derivation to this assembly; derived
    /// controllers inherit the application- and session-state accessors below.
    /// </summary>
    public abstract class ApplicationRootController : Controller
    {
        protected const string CLICKONCEFOLDER = "v4.0";
        protected const string MACHOSTPREFIX = "proxyremotehost";
        protected const string MACHOSTDOWNLOADPACKAGE_X64 = "PROXYProHost.pkg";
        protected const string MACHOSTDOWNLOADPACKAGE_ARM64 = "PROXYProHost.pkg";

        protected const string MOBILEMASTERPREFIX = "proxyremotecontrol";
        protected const string MACMASTERDOWNLOADPACKAGE = "PROXYProMaster.pkg";
        protected const string REMOTEPRINTINGMSI = "RemotePrinting.msi";

        /// <summary>
        /// Both web console roots come from the startup configuration rather than application
        /// state; WCRootUrlPath picks one by network location and rejects it when empty.
        /// </summary>
        protected string WebConsoleRootInternal
        {
            get
            {
                return GlobalState.StartupConfiguration.WebConsoleRootInternal;
            }
        }

        protected string WebConsoleRootExternal
        {
            get
            {
                return GlobalState.StartupConfiguration.WebConsoleRootExternal;
            }
        }
        protected string IdentityManagerRoot
        {
            get
            {
                return GlobalState.StartupConfiguration.IdentityManagerRoot;
            }
        }
        /// <summary>
        /// The gateway and display settings below are read from application state on each access,
        /// so their keys must be populated before use. String casts yield null for a missing key,
        /// while the bool and enum casts unbox and throw if the entry is absent.
        /// </summary>
        protected string GatewaySpecifierInternal
        {
            get
            {
                return (string)System.Web.HttpContext.Current.Application["GATEWAYSPECIFIERINTERNAL"];
            }
        }

        protected string GatewaySpecifierExternal
        {
            get
            {
                return (string)System.Web.HttpContext.Current.Application["GATEWAYSPECIFIEREXTERNAL"];
            }
        }

        protected string GatewayProtocolInternal
        {
            get
            {
                return (string)System.Web.HttpContext.Current.Application["GATEWAYPROTOCOLINTERNAL"];
            }
        }

        protected string GatewayProtocolExternal
        {
            get
            {
                return (string)System.Web.HttpContext.Current.Application["GATEWAYPROTOCOLEXTERNAL"];
            }
        }

        protected string AdditionalGatewayConfigs
        {
            get
            {
                return (string)System.Web.HttpContext.Current.Application["ADDITIONALGATEWAYCONFIGS"];
            }
        }

        /// <summary>
        /// Unboxed to the enum on every read; WCAppsUrlPath and GetDmgVersion branch on this value.
        /// </summary>
        protected OnDemandAppsMode OnDemandAppsMode
        {
            get
            {
                return (OnDemandAppsMode)System.Web.HttpContext.Current.Application["ONDEMANDAPPSMODE"];
            }
        }

        /// <summary>
        /// Returned as-is by WCAppsUrlPath in CUSTOM mode, so file names are appended directly to
        /// this string.
        /// </summary>
        protected string OnDemandAppsCustomUrl
        {
            get
            {
                return (string) System.Web.HttpContext.Current.Application["ONDEMANDAPPSCUSTOMURL"];
            }
        }

        protected bool DisplayCustomStyle
        {
            get
            {
                return (bool)System.Web.HttpContext.Current.Application["DISPLAYCUSTOMSTYLE"];
            }
        }

        protected bool HideInactiveTab
        {
            get
            {
                return (bool)PrxContext.Current.HttpContext.Application["HIDEINACTIVETAB"];
            }
        }

        protected string DefaultTableSize
        {
            get
            {
                return (string)PrxContext.Current.HttpContext.Application["DEFAULTTABLESIZE"];
            }
        }

        protected string OperationMode
        {
            get
            {
                return (string)PrxContext.Current.HttpContext.Application["OPERATIONMODE"];
            }
        }

        protected bool ExternalLoginAllowed
        {
            get
            {
                return (bool)System.Web.HttpContext.Current.Application["EXTERNALLOGINALLOWED"];
            }
        }

        /// <summary>
        /// Unlike the other flags, a missing SHOWQUICKCONNECT entry defaults to true; only an
        /// explicitly stored false hides quick connect.
        /// </summary>
        protected bool ShowQuickConnect
        {
            get
            {
                object valObject = System.Web.HttpContext.Current.Application["SHOWQUICKCONNECT"];
                return (valObject == null || (bool)valObject);
            }
        }

        /// <summary>
        /// Exact, case-sensitive comparison against "Hosted", so OperationMode must be set for this
        /// to be evaluated.
        /// </summary>
        protected bool IsOperationModeHosted
        {
            get
            {
                return OperationMode.Equals("Hosted");
            }
        }

        /// <summary>
        /// When the operation mode is hosted this is the subscription that the session is being restricted to
        /// </summary>
        protected string SubscriptionName
        {
            get
            {
                object loAsset = Session["SUBSCRIPTIONNAME"];
                if (loAsset == null)
                    return null;
                else
                    return (string)loAsset;
            }
            // Values rejected by ProxyUtils.ValidateHostedSubscriptionName are dropped silently,
            // so any previously stored name stays in the session.
            set
            {
                if (ProxyUtils.ValidateHostedSubscriptionName(value))
                    Session["SUBSCRIPTIONNAME"] = value;
            }
        }

        /// <summary>
        /// Returns null outside hosted mode, the subscription name when it is set and is not
        /// "Administration" (compared case-insensitively), and string.Empty otherwise. For example,
        /// in hosted mode "administration" yields "" and "Sales" yields "Sales".
        /// </summary>
        protected string SubscriptionNameButNotAdministration
        {
            get
            {
                if (!IsOperationModeHosted)
                    return null;

                string subname = SubscriptionName;
                if (!string.IsNullOrEmpty(subname))
                {
                    if (!SubscriptionName.Equals("Administration", StringComparison.CurrentCultureIgnoreCase))
                    {
                        return subname;
                    }
                }

                return string.Empty;
            }
        }



        protected string GatewayMessage
        {
            get
            {
                return (string)PrxContext.Current.HttpContext.Application["PWGATEWAYMESSAGE"];
            }
        }

        /// <summary>
        /// Looked up through SiteManager only while the application-state entry is null; later
        /// requests reuse the cached name.
        /// </summary>
        protected string RemoteDesktopAppName
        {
            get
            {
                if (System.Web.HttpContext.Current.Application["RemoteDesktopAppName"] == null)
                    System.Web.HttpContext.Current.Application["RemoteDesktopAppName"] = SiteManager.RemoteDesktopAppName();
                return (string)System.Web.HttpContext.Current.Application["RemoteDesktopAppName"];
            }
        }

        /// <summary>
        /// Computed on first access from the gateway COM object and cached in application state as
        /// a string, so the COM object is created only while the cache is empty.
        /// </summary>
        protected string GatewayId
        {
            get
            {
                if (System.Web.HttpContext.Current.Application["GATEWAYID"] == null)
                {
                    ProxyGW objPrxGw=null;
                    try
                    {
                        objPrxGw = new ProxyGWClass();
                        string workstationid = objPrxGw.workstationID;
                        // The first two characters of workstationID are dropped and the rest must
                        // parse as a GUID, otherwise Guid.Parse throws and nothing is cached.
                        // ToString stores the lowercase hyphenated form.
                        System.Guid gatewayid = System.Guid.Parse(workstationid.Substring(2));
                        System.Web.HttpContext.Current.Application["GATEWAYID"] = gatewayid.ToString();
                    }
                    finally
                    {
                        // Releases the COM reference whether or not parsing succeeded, so a failed
                        // lookup does not keep the gateway object referenced.
                        if (objPrxGw != null && Marshal.IsComObject(objPrxGw)) Marshal.ReleaseComObject(objPrxGw);
                    }
                }
                return (string)System.Web.HttpContext.Current.Application["GATEWAYID"];
            }
        }

        protected string customerName = "BrisaRix";

        /// <summary>
        /// Raw header value; it is null when the request carries no such header and may hold
        /// several comma-separated addresses.
        /// </summary>
        protected string XForwardedFor
        {
            get
            {
                return System.Web.HttpContext.Current.Request.ServerVariables["HTTP_X_FORWARDED_FOR"];
            }
        }

        protected string RemoteAddress
        {
            get
            {
                return System.Web.HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"];
            }
        }
                
        /// <summary>
        /// Every derived controller starts with the banner hidden; an action must overwrite
        /// ViewBag.DisplayBanner to show it.
        /// </summary>
        internal ApplicationRootController()
        {
            //Initialize dynamic properties
            this.ViewBag.DisplayBanner = "nodisplay";
        }

        //Used for X-LocalTimestamp Web API method.
        protected void SetUserOffset(string ct)
        {
            // Stores the client's offset in minutes as a TimeSpan in the session; for example, ct
            // "420" becomes 7 hours. A non-numeric value or any exception falls back to the
            // server's own local-minus-UTC offset. A null or empty ct leaves any existing
            // LOCALTIMEOFFSET untouched.
            try
            {
                if (!string.IsNullOrEmpty(ct))
                {
                    int javaScriptOffset = 0;
                    // Client timestamp read correctly
                    if (Int32.TryParse(ct, out javaScriptOffset))
                    {
                        PrxContext.Current.HttpContext.Session["LOCALTIMEOFFSET"] = TimeSpan.FromMinutes(javaScriptOffset);
                    } // Javascript offset is comming as partialstring ex: 420minutes
                    else
                    {
                        PrxContext.Current.HttpContext.Session["LOCALTIMEOFFSET"] = DateTime.Now - DateTime.UtcNow;
                    }
                }
            }
            catch (Exception)
            {
                PrxContext.Current.HttpContext.Session["LOCALTIMEOFFSET"] = DateTime.Now - DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Session flag that reads false until its setter stores a value; WebRCReady below follows
        /// the same pattern.
        /// </summary>
        protected bool ClickOnceReadyDetected
        {
            get
            {
                if (PrxContext.Current.HttpContext.Session["CLICKONCEREADY"] == null)
                    return false;
                else
                    return (bool)PrxContext.Current.HttpContext.Session["CLICKONCEREADY"];
            }
            set
            {
                PrxContext.Current.HttpContext.Session["CLICKONCEREADY"] = value;
            }
        }

        protected bool WebRCReady
        {
            get
            {
                if (PrxContext.Current.HttpContext.Session["WEBRCREADY"] == null)
                    return false;
                else
                    return (bool)PrxContext.Current.HttpContext.Session["WEBRCREADY"];
            }
            set
            {
                PrxContext.Current.HttpContext.Session["WEBRCREADY"] = value;
            }
        }

        /// <summary>
        /// Returns the initialization view, remembering returnurl in the session, while BROWSERINFO
        /// is absent. Once InitBrowserInfo has run it returns null, which tells the caller to
        /// continue with its own result.
        /// </summary>
        protected ActionResult ShouldWeForceInitializeSessionState(string returnurl)
        {
            if (HttpContext.Session["BROWSERINFO"] == null)
            {
                HttpContext.Session["ReturnURLAfterInit"] = returnurl;
                //PROD-6847: Browsers are not sending Sec-CH-UA-* headers until we ask them to. Split implementation of Sec-CH- requests into initializeсessionstate.js
                Response.Headers.Set("Accept-CH", "Sec-CH-UA-Platform,Sec-CH-UA-Platform-Version,Sec-CH-UA-Arch,Sec-CH-UA-Bitness,Sec-CH-UA-Model,Sec-CH-UA-Full-Version-List");
                // The Accept-CH header set above asks the browser to include the listed client
                // hints on its following requests, which this view's page load then makes.
                return View("~/Views/Home/InitializeSessionState.cshtml");
            }
            return null;
        }

        /// <summary>
        /// Storing BROWSERINFO here is what stops ShouldWeForceInitializeSessionState from serving
        /// the initialization view again. A null browserHasClickOnceExtension counts as false.
        /// </summary>
        protected void InitBrowserInfo(bool? browserHasClickOnceExtension)
        {
            // Without a User-Agent, a default BrowserInfo is stored and the method returns early,
            // so client hint headers are not logged for such requests.
            if (System.Web.HttpContext.Current.Request.Headers["User-Agent"] == null)
            {
                LogManager.PrxLog.WriteInfo("InitBrowserInfo: User-Agent is NULL, using default configuration");
                BrowserInfo defaultBI = new BrowserInfo();
                System.Web.HttpContext.Current.Session["BROWSERINFO"] = defaultBI;
                return;
            }
            else
            {
                LogManager.PrxLog.WriteInfo("InitBrowserInfo: User-Agent: {0}", System.Web.HttpContext.Current.Request.Headers["User-Agent"]);
                if (System.Web.HttpContext.Current.Request.Headers["X-ClickOnceSupport"] != null)
                {
                    LogManager.PrxLog.WriteInfo("X-ClickOnceSupport: {0}", System.Web.HttpContext.Current.Request.Headers["X-ClickOnceSupport"]);
                }
                BrowserInfo bi = new BrowserInfo(System.Web.HttpContext.Current.Request.Browser.IsMobileDevice, browserHasClickOnceExtension ?? false);
                System.Web.HttpContext.Current.Session["BROWSERINFO"] = bi;
                // Mac browsers get the longer format that also logs the macOS major and minor
                // versions; the other format references only the first four of the six arguments.
                LogManager.PrxLog.WriteInfo(bi.BrowserOSType.Equals("mac") ? "Browser Name:{0}, Version:{1}, OS:{2}, Platform:{3}, Mac Major Version:{4}, Mac Minor Version: {5}"
                    : "Browser Name:{0}, Version:{1}, OS:{2}, Platform:{3}",
                    new object[] { bi.BrowserName,
                        bi.BrowserVersionStr,
                        bi.BrowserOS,
                        bi.BrowserPlatform,
                        bi.MacMajorVersion,
                        bi.MacMinorVersion});
            }
            //PROD-6847: Upcoming client hints seem to already be sent by Chrome v91, that makes the 302 redirect to /Account/InitializeSessionState route is redundant
            //Browser mutes unsupported request features and no mistakes arising due to double intializing so i add this output to log, just in case.
            string secChUa = System.Web.HttpContext.Current.Request.Headers["sec-ch-ua"];
            // Client hint headers are only logged; they do not change the BrowserInfo already
            // stored.
            if (secChUa != null)
            {
                string secChMobile = System.Web.HttpContext.Current.Request.Headers["sec-ch-ua-mobile"];
                string secChPlatform = System.Web.HttpContext.Current.Request.Headers["sec-ch-ua-platform"];
                string secChPlatformVer = System.Web.HttpContext.Current.Request.Headers["sec-ch-ua-platform-version"];
                string secChArch = System.Web.HttpContext.Current.Request.Headers["sec-ch-ua-arch"];
                string secChBitnes = System.Web.HttpContext.Current.Request.Headers["sec-ch-ua-bitness"];
                string secChModel = System.Web.HttpContext.Current.Request.Headers["sec-ch-ua-model"];
                string secChFullVerList = System.Web.HttpContext.Current.Request.Headers["sec-ch-ua-full-version-list"];
                LogManager.PrxLog.WriteInfo("SEC-CH-UA = {0}", secChUa);
                LogManager.PrxLog.WriteInfo("            Mobile={0}, Platform={1}, Platform-Version={2}, Arch={3}, Bitness={4}, Model={5}", secChMobile, secChPlatform, secChPlatformVer, secChArch, secChBitnes, secChModel);
                LogManager.PrxLog.WriteInfo("            FullVersionList={0}", secChFullVerList);
            }
        }


        /// <summary>
        /// Any failure creating PrxConfigDataManager or reading the key is logged and returned as
        /// string.Empty, so callers receive a string instead of an exception.
        /// </summary>
        protected string GetConfigByKey(string key)
        {
            try
            {
                using (PrxConfigDataManager pm = new PrxConfigDataManager())
                {
                    return pm.GetConfiguration(key);
                }
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteWarning("ApplicationController::GetConfigByKey, exception thrown for key " + key);
                LogManager.PrxLog.WriteException(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// AllowGet lets the result be returned to GET requests, which ASP.NET MVC otherwise
        /// refuses for JSON results.
        /// </summary>
        protected JsonResult GenerateJsonResultData(string message)
        {
            return new JsonResult
            {
                JsonRequestBehavior = JsonRequestBehavior.AllowGet,
                Data = message
            };
        }

        /// <summary>
        /// Validates only the root that will be returned. A local request with an empty internal
        /// root throws ProxyConnectionUrlException even when the external root is set, and the
        /// reverse holds for external requests.
        /// </summary>
        protected string WCRootUrlPath(bool isAddressLocal)
        {
            if (isAddressLocal)
            {
                if (String.IsNullOrEmpty(WebConsoleRootInternal))
                {
                    throw new ProxyConnectionUrlException("\"Web Console root URL (internal network)\" value is invalid.");
                }
            }
            else
            {
                if (String.IsNullOrEmpty(WebConsoleRootExternal))
                {
                    throw new ProxyConnectionUrlException("\"Web Console root URL (external network)\" value is invalid.");
                }
            }

            if (!isAddressLocal)
            {
                return WebConsoleRootExternal;
            }

            return WebConsoleRootInternal;
        }

        /// <summary>
        /// Callers append file names directly to the result, so it must already end with any
        /// separator those names need. BUILTIN concatenates the chosen console root and
        /// RemoteDesktopAppName without adding a separator, while HOSTED and CUSTOM ignore
        /// isAddressLocal. Any other mode is logged and throws ApplicationException.
        /// </summary>
        protected string WCAppsUrlPath(bool isAddressLocal)
        {
            // Default is built in
            if (OnDemandAppsMode == Proxy.Common.Enums.OnDemandAppsMode.BUILTIN)
            {
                return WCRootUrlPath(isAddressLocal) + RemoteDesktopAppName;
            }

            else if (OnDemandAppsMode == Proxy.Common.Enums.OnDemandAppsMode.HOSTED)
            {
                return SiteManager.ReadHostedWCAPPSUrl();
            }

            else if (OnDemandAppsMode == Proxy.Common.Enums.OnDemandAppsMode.CUSTOM)
            {
                return (string)OnDemandAppsCustomUrl;
            }
            else
            {
                LogManager.PrxLog.WriteWarning("ApplicationController::WCAppsUrlPath, NO WCAPPS PATH COMPUTED");
                LogManager.PrxLog.WriteDebug("ApplicationController::WCAppsUrlPath, OnDemandAppsMode {0}, OnDemandAppsCustomUrl {1}", OnDemandAppsMode.ToString(), OnDemandAppsCustomUrl);
                throw new ApplicationException("Error computing wcapps path.");
            }
        }


        /// <summary>
        /// Returns the text of /packageinfo/version from the named XML file, or string.Empty when
        /// it cannot be obtained. BUILTIN mode reads the file from the application's mapped
        /// directory; every other mode downloads it from the apps URL.
        /// </summary>
        protected async Task<string> GetDmgVersion(bool isAddressLocal, string fileName)
        {
            string dmgVersion = string.Empty;
            if (OnDemandAppsMode == Proxy.Common.Enums.OnDemandAppsMode.BUILTIN)
            {
                string appPath = Request.MapPath(@"/" + RemoteDesktopAppName);
                try
                {
                    string filePath = Path.Combine(appPath, fileName);
                    // A missing local file is not treated as an error; the method simply returns
                    // the empty default.
                    if (System.IO.File.Exists(filePath))
                    {
                        XPathDocument mydoc = new XPathDocument(filePath);
                        XPathNavigator xpnav = mydoc.CreateNavigator();
                        XPathNavigator objNode = xpnav.SelectSingleNode("/packageinfo/version");
                        // If the version element is absent, SelectSingleNode returns null and the
                        // resulting exception is caught below, leaving dmgVersion empty.
                        dmgVersion = objNode.InnerXml;
                        objNode = null;
                    }
                }
                catch (Exception ex)
                {
                    //We want to fail, but log
                    LogManager.PrxLog.WriteWarning("GetDmgVersion - ERROR reading contents of xml file {0}. The resolved path to wcapps is: {1}", fileName, appPath);
                    LogManager.PrxLog.WriteException(ex);
                }
            }
            else
            {
                // Built outside the try, so an exception from WCAppsUrlPath reaches the caller
                // instead of being logged here.
                string appURL = WCAppsUrlPath(isAddressLocal) + fileName;

                try
                {
                    using (var client = SiteManager.CreateConfiguredClient())
                    using (HttpResponseMessage response = client.GetAsync(appURL).Result)
                    {
                        int httpStatus = (int)response.StatusCode;
                        LogManager.PrxLog.WriteInfo("GetDMGVersion read MAC host version, result httpStatus = {0}, Reponse ContentType: {1}, request AbsolutePath: {2}", httpStatus.ToString(), response.Content.Headers.ContentType.MediaType, response.RequestMessage.RequestUri.AbsolutePath);
                        if (httpStatus == (int)HttpStatusCode.OK)
                        {
                            // DTDs are ignored and no XmlResolver is set, so parsing the
                            // downloaded document does not load external entities or files.
                            XmlReaderSettings readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                            XPathDocument mydoc = new XPathDocument(XmlReader.Create(await response.Content.ReadAsStreamAsync(), readerSettings));
                            XPathNavigator xpnav = mydoc.CreateNavigator();
                            XPathNavigator objNode = xpnav.SelectSingleNode("/packageinfo/version");
                            dmgVersion = objNode.InnerXml;
                            objNode = null;
                        }
                        else
                        {
                            // Non-200 responses are only logged, and the version stays empty.
                            LogManager.PrxLog.WriteWarning("GetDmgVersion - ERROR ({2} = {3})reading contents of xml file {0}. The resolved path to wcapps is: {1}", fileName, appURL, httpStatus.ToString(), response.StatusCode);
                        }
                    }
                }
                catch (Exception ex)
                {
                    //We want to fail, but log
                    LogManager.PrxLog.WriteWarning("GetDmgVersion - ERROR reading contents of xml file {0}. The resolved path to wcapps is: {1}", fileName, appURL);
                    LogManager.PrxLog.WriteException(ex);
                }
            }
            return dmgVersion;
        }

        
        /// <summary>
        /// Selects which Mac host package name MacHostDownloadUrl appends to the apps URL.
        /// </summary>
        public enum PlatformArchitecture
        {
            platformX64,
            platformARM64
        }


        /// <summary>
        /// Unlike the RemotePrinting and ClearClickOnceCache helpers, this method and
        /// MacMasterDownloadUrl let exceptions from WCAppsUrlPath propagate.
        /// </summary>
        protected string MacHostDownloadUrl(bool isAddressLocal, PlatformArchitecture arch)
        {
            string url = WCAppsUrlPath(isAddressLocal) + (arch == PlatformArchitecture.platformX64 ? MACHOSTDOWNLOADPACKAGE_X64 : MACHOSTDOWNLOADPACKAGE_ARM64);

            LogManager.PrxLog.WriteInfo("Download Url For MAC HOD binary: {0}", url);

            return url;
        }

        protected string MacMasterDownloadUrl(bool isAddressLocal)
        {
            string url = WCAppsUrlPath(isAddressLocal) + MACMASTERDOWNLOADPACKAGE;

            LogManager.PrxLog.WriteInfo("Download Url For MAC Master binary: {0}", url);

            return url;
        }

        /// <summary>
        /// Logs any exception from computing the apps URL and returns string.Empty instead of
        /// throwing.
        /// </summary>
        protected string RemotePrintingUrl(bool isAddressLocal)
        {
            try
            {
                string url = WCAppsUrlPath(isAddressLocal) + REMOTEPRINTINGMSI;

                LogManager.PrxLog.WriteInfo("RemotePrintingUrl: {0}", url);

                return url;
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteWarning("ApplicationRootController::RemotePrintingUrl - Exception occured. ");
                LogManager.PrxLog.WriteException(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Same pattern as RemotePrintingUrl: the apps URL plus the cache-clearing executable name,
        /// or string.Empty after a logged failure.
        /// </summary>
        protected string ClearClickOnceCacheUrl(bool isAddressLocal)
        {
            try
            {
                string url = WCAppsUrlPath(isAddressLocal) + @"ClearClickOnceCache.exe";

                LogManager.PrxLog.WriteInfo("ClearClickOnceCacheUrl: {0}", url);

                return url;
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteWarning("ApplicationRootController::ClearClickOnceCacheUrl - Exception occured. ");
                LogManager.PrxLog.WriteException(ex);
                return string.Empty;
            }
        }
    }
}
