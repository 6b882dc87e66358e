/*
 * Serves the console's landing page and its session-error and error pages. Index first reloads the
 * database configuration into the controller's inherited settings, then builds the view state from
 * those settings, the query arguments, session values and the browser description kept in session.
 * An error or logout time passed in the query is moved into session and the action redirects to
 * itself, so the following request reads it back from session. CheckAndUpdateConfig is the only
 * database step, and its result also drives the database-access flag shown in the view.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using Proxy.Log;
using Proxy.Entity;
using Proxy.Entity.Common;
using Proxy.Common;
using Proxy.Data;
using System.Security.Cryptography;
using Proxy.Common.Utils;
using BrineLioRoot.Core;


namespace BrineLioRoot.Controllers
{
    public class HomeController : ApplicationController
    {
        /// <summary>
        /// errMsg and logoutTime come from the query string; either one, when present, is copied
        /// into session before the redirect back to this action without arguments.
        /// </summary>
        public ActionResult Index(string errMsg, string logoutTime)
        {
            LogManager.PrxLog.WriteInfo("HomeController::Index Enter");
            bool bRedirect = false;

            ViewBag.Title = "Home Page";

            // The configuration is loaded before the rest of the view state is built, because
            // DisplayCustomStyle and the HOD settings read afterwards are the values this call has
            // just set.
            bool bSuccess = CheckAndUpdateConfig();
            LogManager.PrxLog.WriteInfo("HomeController::Index::CheckAndUpdateConfig returned " + bSuccess);

            ViewBag.DisplayCustomStyle = DisplayCustomStyle;

            // "Y" when the configuration query returned rows without throwing, otherwise "N".
            ViewBag.SqlDbAccess = bSuccess ? "Y" : "N";

            if (!string.IsNullOrEmpty(errMsg))
            {
                // The incoming message is decoded and then both shown and kept in session, so the
                // redirected request can still display it.
                string s = ProxyUtils.DecodeInput(errMsg);
                ViewBag.ErrorDisplay = string.Empty;
                ViewBag.ErrorMessage = s;
                System.Web.HttpContext.Current.Session["ErrorMessage"] = s;
                bRedirect = true;
            }
            else if (!bSuccess)
            {
                ViewBag.ErrorDisplay = string.Empty;
                ViewBag.ErrorMessage = "Unable to access the Web Console Database, please contact your administrator.";
                System.Web.HttpContext.Current.Session["ErrorMessage"] = "Unable to access the Web Console Database, please contact your administrator.";
                bRedirect = true;
            }
            else
            {
                bRedirect = false;
                // Reached on the redirected request without errMsg; a stored message is shown once
                // and the session entry is then overwritten with an empty string rather than
                // removed.
                if (System.Web.HttpContext.Current.Session["ErrorMessage"] != null)
                {
                    ViewBag.ErrorDisplay = string.Empty;
                    ViewBag.ErrorMessage = (string)System.Web.HttpContext.Current.Session["ErrorMessage"];
                    System.Web.HttpContext.Current.Session["ErrorMessage"] = string.Empty;
                }
                else
                {
                    // No message from the query, the database or the session: the error area is
                    // given the "nodisplay" value instead of an empty one.
                    ViewBag.ErrorDisplay = "nodisplay";
                    ViewBag.ErrorMessage = string.Empty;
                }
            }

            if (!string.IsNullOrEmpty(logoutTime))
            {
                ViewBag.LogoutTime = "Logout on: " + logoutTime;
                ViewBag.LogOutProcess = "1";
                System.Web.HttpContext.Current.Session["LogoutTime"] = "Logout on: " + logoutTime;
                bRedirect = true;
            }
            else
            {
                bRedirect = false;
                // The stored logout text is shown once and then removed from session, so a later
                // visit shows no logout notice.
                if (System.Web.HttpContext.Current.Session["LogoutTime"] != null)
                {
                    ViewBag.LogoutTime = (string)System.Web.HttpContext.Current.Session["LogoutTime"];
                    ViewBag.LogOutProcess = "1";
                    System.Web.HttpContext.Current.Session.Remove("LogoutTime");
                }
                else
                {
                    ViewBag.LogoutTime = string.Empty;
                    ViewBag.LogOutProcess = "0";
                }
            }

            // The browser description is created only once per session and reused on later
            // requests.
            if (System.Web.HttpContext.Current.Session["BROWSERINFO"] == null)
            {
                InitBrowserInfo();
            }

            BrowserInfo xBrws = (BrowserInfo)System.Web.HttpContext.Current.Session["BROWSERINFO"];
            // Only Safari or Chrome on Mac trigger generation of the Mac HOD JSON, and only while
            // the application-wide MACJSONHOD flag is not 1.
            if (xBrws.BrowserOSType.Equals("mac"))
            {
                if (xBrws.BrowserType.Equals("safari") || xBrws.BrowserType.Equals("chrome"))
                {
                    if ((int)System.Web.HttpContext.Current.Application["MACJSONHOD"] != 1)
                    {
                        GenerateAndPersistMacHODJson();
                    }
                }
            }

            if (xBrws.BrowserOSType.Equals("win"))
            {
                ViewBag.IsHODEnabled = IsHODEnabled() ? "1" : "0";
            }
            else if (xBrws.BrowserOSType.Equals("mac"))
            {
                // On Mac the HOD setting also needs OS version 10.7 or later: 10.7 and 11.0 give
                // "1", 10.6 gives "0" even if HOD is enabled.
                ViewBag.IsHODEnabled = ((IsHODEnabled() && ((xBrws.MacMajorVersion > 10) || (xBrws.MacMajorVersion == 10 && xBrws.MacMinorVersion >= 7))) ? "1" : "0");
            }
            else
            {
                ViewBag.IsHODEnabled = (IsHODEnabled() ? "1" : "0");
            }

            if (bRedirect)
            {
                return RedirectToAction("Index");
            }
            else
            {
                return View();
            }
        }

        public ActionResult SessionError()
        {
            ViewBag.Target = "/";

            // Only the values "1" and "2" produce the generic error text; any other value, or no
            // parameter, leaves the message empty.
            string s = Request.QueryString["s"];

            if (s != null) 
            { 
                if(s.ToString().Equals("1") || s.ToString().Equals("2"))
                {
                    ViewBag.ErrMsg = "An unexpected error has occurred. If this problem persists, please contact your system administrator.";
                }
                else
                {
                    ViewBag.ErrMsg = string.Empty;
                }
            }
            else
            {
                ViewBag.ErrMsg = string.Empty;
            }
            return View("~/Views/Home/SessionError.cshtml");
        }

        public ActionResult Error()
        {
            return View("~/Views/Shared/Error.cshtml");
        }

        #region Private Methods

        /// <summary>
        /// Reads every configuration row through PrxConfigDataManager, using the connection string
        /// held in application state, and copies the recognised keys into the inherited settings.
        /// </summary>
        private bool CheckAndUpdateConfig()
        {
            bool bSuccess = false;
            try
            {
                ProxyConfigCollection xProxyConfigCollection = null;
                // The data manager is disposed as soon as the rows are read; the loop below works
                // only on the returned collection.
                using (PrxConfigDataManager PrxConfigDM = new PrxConfigDataManager((string)System.Web.HttpContext.Current.Application["CONNECTIONSTRING"]))
                {
                    xProxyConfigCollection = PrxConfigDM.GetAllConfiguration();
                }

                if (xProxyConfigCollection != null)
                {
                    // Keys are matched with exact, case-sensitive string comparison, and rows with
                    // unknown keys are skipped. If two rows share a key, the later row's value is
                    // the one kept.
                    foreach (ProxyConfig xProxyConfig in (List<ProxyConfig>)xProxyConfigCollection)
                    {
                        if (xProxyConfig.ConfigKey.Equals("ApplicationUrl"))
                        {
                            ClickOnceApplicationUrl = xProxyConfig.ConfigValue;
                        }
                        if (xProxyConfig.ConfigKey.Equals("ApplicationUrlMode"))
                        {
                            ClickOnceApplicationUrlMode = xProxyConfig.ConfigValue;
                        }
                        if (xProxyConfig.ConfigKey.Equals("GatewaySpecifierInternal"))
                        {
                            ClickOnceGatewaySpecifier = xProxyConfig.ConfigValue;
                        }
                        if (xProxyConfig.ConfigKey.Equals("GatewayProtocolInternal"))
                        {
                            ClickOnceGatewayProtocol = xProxyConfig.ConfigValue;
                        }
                        if (xProxyConfig.ConfigKey.Equals("AuthenticationMode"))
                        {
                            ClickOnceAuthenticationMode = xProxyConfig.ConfigValue;
                        }
                        if (xProxyConfig.ConfigKey.Equals("ApplicationUrlExt"))
                        {
                            ClickOnceApplicationUrlExt = xProxyConfig.ConfigValue;
                        }
                        if (xProxyConfig.ConfigKey.Equals("ApplicationUrlModeExt"))
                        {
                            ClickOnceApplicationUrlModeExt = xProxyConfig.ConfigValue;
                        }
                        if (xProxyConfig.ConfigKey.Equals("GatewaySpecifierExternal"))
                        {
                            ClickOnceGatewaySpecifierExt = xProxyConfig.ConfigValue;
                        }
                        if (xProxyConfig.ConfigKey.Equals("GatewayProtocolExternal"))
                        {
                            ClickOnceGatewayProtocolExt = xProxyConfig.ConfigValue;
                        }
                        if (xProxyConfig.ConfigKey.Equals("AuthenticationModeExt"))
                        {
                            ClickOnceAuthenticationModeExt = xProxyConfig.ConfigValue;
                        }
                        if (xProxyConfig.ConfigKey.Equals("HodIsEnabled"))
                        {
                            IsHodEnabled = xProxyConfig.ConfigValue;
                        }
                        if (xProxyConfig.ConfigKey.Equals("HodIsLicensed"))
                        {
                            IsHodLicensed = xProxyConfig.ConfigValue;
                        }
                        if (xProxyConfig.ConfigKey.Equals("LocalNetworkAddresses"))
                        {
                            LocalNetworkAddresses = xProxyConfig.ConfigValue;
                        }
                        if (xProxyConfig.ConfigKey.Equals("LocalNetworkAddressExceptions"))
                        {
                            LocalNetworkAddressExceptions = xProxyConfig.ConfigValue;
                        }
                        if (xProxyConfig.ConfigKey.Equals("TrustedDeviceList"))
                        {
                            TrustedDeviceList = xProxyConfig.ConfigValue;
                        }
                        if (xProxyConfig.ConfigKey.Equals("HodJsonDeliveryMode"))
                        {
                            HODJsonDeliveryMode = xProxyConfig.ConfigValue;
                        }
                        if (xProxyConfig.ConfigKey.Equals("HODJsonInternal"))
                        {
                            HODJsonInternal = xProxyConfig.ConfigValue;
                        }
                        if (xProxyConfig.ConfigKey.Equals("HODJsonExternal"))
                        {
                            HODJsonExternal = xProxyConfig.ConfigValue;
                        }
                        if (xProxyConfig.ConfigKey.Equals("MacHODJsonInternal"))
                        {
                            MacHODJsonInternal = xProxyConfig.ConfigValue;
                        }
                        if (xProxyConfig.ConfigKey.Equals("MacHODJsonExternal"))
                        {
                            MacHODJsonExternal = xProxyConfig.ConfigValue;
                        }
                        if (xProxyConfig.ConfigKey.Equals("DisplayCustomStyle"))
                        {
                            // Only the exact value "Y" turns the custom style on; "y", "Yes" or an
                            // empty value turn it off.
                            DisplayCustomStyle = xProxyConfig.ConfigValue.Equals("Y");
                        }
                    }
                    // Success means the query returned a collection, even an empty one; a null
                    // collection leaves the result false and the settings unchanged.
                    bSuccess = true;
                }

            }
            catch (Exception ex)
            {
                // bSuccess is already false here, so every exception, SQL or not, makes the method
                // return false; the check only sets the same value again.
                if (SiteManager.IsSqlException(ex))
                {
                    bSuccess = false;
                }
                // The failure is logged as a warning followed by the exception details, and is not
                // passed on to the caller.
                LogManager.PrxLog.WriteWarning("Error in function " + "HomeController::CheckAndUpdateConfig");
                LogManager.PrxLog.WriteException(ex);
            }

            return bSuccess;
        }
        #endregion

    }
}
