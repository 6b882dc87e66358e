/*
 * ConfigurationController.cs - ASP.NET MVC controller for Gateway configuration operations
 *
 * The configuration controller manages Gateway settings, including network access configuration,
 * On Demand application URLs, polling schedules, and other administrative settings. It provides
 * HTTP endpoints for both internal and external network access configurations.
 */
using System;
using System.Collections.Specialized;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Helpers;
using System.Web.Mvc;
using Proxy.Common;
using Proxy.Common.Enums;
using static Proxy.Common.Resources.LocalizeManager;
using Proxy.Common.Utils;
using Proxy.Entity.Web;
using Proxy.PrxException;
using Proxy.SDK;
using BrineLio.Core;
using BrineLio.Models;
using BrineLio.Helpers;
using BrineLio.Models.Misc;

namespace BrineLio.Controllers
{
    /// <summary>
    /// Controller for Gateway configuration and network access settings.
    /// 
    /// This controller manages:
    /// - Network access configuration (internal/external)
    /// - On Demand application URL configuration  
    /// - Gateway server protocol settings
    /// - Polling schedule management
    /// 
    /// Network validation rules:
    /// - Blocks dangerous characters in Gateway address: ( ),;<>@[\]"
    /// - Validates protocol formats: TCP, UDP, SSL, WS, WSS with optional port
    /// - Ensures On Demand URLs start with http:// or https://
    /// - Enforces maximum length constraints (255 characters)
    /// </summary>
    public partial class ConfigurationController : RefactorController
    {
        /// <summary>
        /// Updates internal network access configuration settings.
        /// 
        /// This method handles HTTP POST requests for updating Gateway internal network settings:
        /// - Validates Gateway address format (blocks dangerous characters)
        /// - Validates protocol format (TCP, UDP, SSL, WS, WSS with optional port)
        /// - Updates session settings and permits changes to take effect immediately
        /// 
        /// Validation Process:
        /// 1. Check session initialization and authorization
        /// 2. Decode and validate Gateway address input
        /// 3. Check for dangerous characters in Gateway address
        /// 4. Validate protocol format and supported protocols
        /// 5. Update session settings and apply to Gateway
        /// </summary>
        /// <param name="txtGatewaySpecifier">Gateway address for internal network access</param>
        /// <param name="txtGatewayProtocol">Protocol specification with optional port</param>
        /// <returns>JSON result indicating success or validation errors</returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult UpdateAccessInternalSettings(string txtGatewaySpecifier, string txtGatewayProtocol)
        {
            try
            {
                // Step 1: Validate session and proceed with configuration update
                if (this.CheckInitialization(true))                    
                {
                    // If the session holds no settings this is null, and step 8 throws
                    // NullReferenceException, which the general catch returns as a JSON error. The
                    // validation steps run first, so invalid input still gets its own message.
                    var proxySettings = (ProxySetting)PrxContext.Current.HttpContext.Session["GATEWAYSETTINGS"];
                    
                    // Step 2: Decode HTML input to handle any encoded characters
                    var gatewaySpecifier = ProxyUtils.DecodeInput(txtGatewaySpecifier);
                    // Upper-casing lets "tcp|443" match the protocol list; the upper-cased form is
                    // also what gets stored.
                    var gatewayProtocol = ProxyUtils.DecodeInput(txtGatewayProtocol).ToUpper();

                    // Step 3: Validate Gateway address input (required field validation)
                    if (string.IsNullOrEmpty(gatewaySpecifier))
                    {
                        // Each check returns on the first failure, so one message is reported per
                        // request. The order is blank address, blocked characters, length, blank
                        // protocol, protocol form.
                        return this.GenerateJsonResultError(string.Format(
                            Localize.LocalizeString("IDS_FMT_STRING_CANT_BE_BLANK", BrowserLocale()),
                            string.Format(Localize.LocalizeString("LBL_GATEWAY_SPECIFIER", BrowserLocale()), Localize.LocalizeString("LBL_INTERNAL_NETWORK", BrowserLocale()))));
                    }
                    
                    // Step 4: Security validation - block dangerous characters in Gateway address
                    if (!string.IsNullOrEmpty(gatewaySpecifier) && gatewaySpecifier.IndexOfAny(invalidGatewaySpecifierChars) != -1)
                    {
                        // The character check runs before the length check, so an overlong address
                        // that also contains a blocked character reports the character error.
                        return this.GenerateJsonResultError(gwySpfrValidationErrorMessage);
                    }
                    
                    // Step 5: Length validation - enforce maximum 255 character limit
                    if (gatewaySpecifier.Length > 255)
                    {
                        // The 255 limit applies to the value returned by DecodeInput, not to the
                        // raw posted text.
                        return this.GenerateJsonResultError(string.Format(
                           Localize.LocalizeString("IDS_FMT_STRING_TOO_LONG", BrowserLocale()),
                           string.Format(Localize.LocalizeString("LBL_GATEWAY_SPECIFIER", BrowserLocale()), Localize.LocalizeString("LBL_INTERNAL_NETWORK", BrowserLocale())),
                           255));
                    }

                    // Step 6: Protocol validation - check if protocol is specified
                    if (string.IsNullOrEmpty(gatewayProtocol))
                    {
                        return this.GenerateJsonResultError(string.Format(Localize.LocalizeString("IDS_FMT_STRING_CANT_BE_BLANK", BrowserLocale()), Localize.LocalizeString("LBL_GATEWAY_PROTOCOL", BrowserLocale())));
                    }
                    
                    // Step 7: Protocol specification validation
                    if (gatewayProtocol.IndexOf("|") == -1 && !protocols.Contains(gatewayProtocol))
                    {
                        // Without a "|" the whole value must equal an entry of protocols, with no
                        // port part.
                        return this.GenerateJsonResultError(gwyProtErrorMessage);
                    }
                    
                    // A protocol with a port has the form NAME|PORT. Only the text before the
                    // first "|" is matched against protocols, and the text after it must parse as
                    // an int. With NAME in protocols, "NAME|443" passes and "NAME|" fails, because
                    // an empty string doesn't parse.
                    if (gatewayProtocol.IndexOf("|") != -1)
                    {
                        // Check if protocol is supported (TCP, UDP, SSL, WS, WSS)
                        if (!protocols.Contains(gatewayProtocol.Split('|')[0]))
                        {
                            return this.GenerateJsonResultError(gwyProtErrorMessage);
                        }

                        // Validate port number is numeric
                        int nPort;
                        if (!int.TryParse(gatewayProtocol.Split('|')[1], out nPort))
                        {
                            return this.GenerateJsonResultError(gwyProtErrorMessage);
                        }
                    }

                    // Step 8: Update session settings with validated values
                    proxySettings.GatewaySpecifierInternal.Value = gatewaySpecifier;
                    // These must be in the session before ApplyGatewaySettings, which reads the
                    // settings back from the same session key.
                    proxySettings.GatewayProtocolInternal.Value = gatewayProtocol;
                    PrxContext.Current.HttpContext.Session["GATEWAYSETTINGS"] = proxySettings;
                    
                    // Step 9: Apply settings to Gateway immediately
                    ApplyGatewaySettings(SettingGroup.AccessInternal);
                    
                    // Step 10: Update site configuration to persist changes
                    SiteManager.CheckAndUpdateConfig(this.HttpContext);
                }
                else
                {
                    LogManager.PrxLog.WriteWarning("ConfigurationController::UpdateAccessInternalSettings::GatewayDisconnect");
                    LogOffRedirectError = CheckInitializationFailedError();
                    return GenerateJsonResultLogoff(CheckInitializationFailedError());
                }
                return this.JsonEmptyResult();
            }
            catch (InvalidSessionStartException)
            {
                // This handler has to stay ahead of catch (Exception); C# rejects a specific catch
                // placed after one for its base type.
                LogManager.PrxLog.WriteWarning("ConfigurationController::UpdateAccessInternalSettings::InvalidSessionStart");
                LogOffRedirectError = SERVERSESSIONERROR;
                return GenerateJsonResultLogoff(SERVERSESSIONERROR);
            }
            catch (Exception exc)
            {
                LogManager.PrxLog.WriteWarning("ConfigurationController::UpdateAccessInternalSettings");
                LogManager.PrxLog.WriteException(exc);
                return GenerateJsonResult(exc);
            }                        
        }

        /// <summary>
        /// Renders the external-access popup. It requires the anti-forgery token even though it
        /// only renders. Failures come back as the ErrorDisplay partial rather than JSON, because
        /// the caller receives HTML.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult AccessExternalSettingsPopup()
        {
            try
            {
                if (CheckInitialization(true))
                {
                    var proxySettings = (ProxySetting)PrxContext.Current.HttpContext.Session["GATEWAYSETTINGS"];                    
                    //Gateway settings                    
                    return PartialView("~/Views/Controls/Settings/AccessExternalSettings.ascx", proxySettings);
                }
                else
                {
                    LogManager.PrxLog.WriteWarning("ConfigurationController::AccessExternalSettingsPopup::GatewayDisconnect");
                    LogOffRedirectError = CheckInitializationFailedError();
                    return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = CheckInitializationFailedError() });
                }
            }
            catch (InvalidSessionStartException)
            {
                LogManager.PrxLog.WriteWarning("ConfigurationController::AccessExternalSettingsPopup::InvalidSessionStart");
                LogOffRedirectError = SERVERSESSIONERROR;
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = SERVERSESSIONERROR });
            }
            catch (Exception exc)
            {
                LogManager.PrxLog.WriteWarning("ConfigurationController::AccessExternalSettingsPopup");
                LogManager.PrxLog.WriteException(exc);
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = exc });
            }                        
        }

        /// <summary>
        /// Updates external network access configuration settings.
        /// 
        /// This method handles HTTP POST requests for updating Gateway external network settings:
        /// - Identical validation to internal settings but for external network access
        /// - Validates Gateway address format (blocks dangerous characters)
        /// - Validates protocol format (TCP, UDP, SSL, WS, WSS with optional port)
        /// - Updates external session settings and permits changes to take effect
        /// </summary>
        /// <param name="txtGatewaySpecifier">Gateway address for external network access</param>
        /// <param name="txtGatewayProtocol">Protocol specification with optional port</param>
        /// <returns>JSON result indicating success or validation errors</returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult UpdateAccessExternalSettings(string txtGatewaySpecifier, string txtGatewayProtocol)
        {
            try
            {
                // Step 1: Validate session and proceed with external configuration update
                if (this.CheckInitialization(true))                    
                {
                    // Same checks in the same order as UpdateAccessInternalSettings. The result
                    // goes to the External settings and is applied as the AccessExternal group.
                    var proxySettings = (ProxySetting)PrxContext.Current.HttpContext.Session["GATEWAYSETTINGS"];
                    
                    // Step 2: Decode HTML input to handle any encoded characters
                    var gatewaySpecifier = ProxyUtils.DecodeInput(txtGatewaySpecifier);
                    var gatewayProtocol = ProxyUtils.DecodeInput(txtGatewayProtocol).ToUpper();

                    // Step 3: Validate Gateway address input (required field validation)
                    if (string.IsNullOrEmpty(gatewaySpecifier))
                    {
                        return this.GenerateJsonResultError(string.Format(
                            Localize.LocalizeString("IDS_FMT_STRING_CANT_BE_BLANK", BrowserLocale()),
                            string.Format(Localize.LocalizeString("LBL_GATEWAY_SPECIFIER", BrowserLocale()), Localize.LocalizeString("LBL_INTERNAL_NETWORK", BrowserLocale()))));
                    }
                    
                    // Step 4: Security validation - block dangerous characters in Gateway address
                    if (!string.IsNullOrEmpty(gatewaySpecifier) && gatewaySpecifier.IndexOfAny(invalidGatewaySpecifierChars) != -1)
                    {
                        return this.GenerateJsonResultError(gwySpfrValidationErrorMessage);
                    }
                    
                    // Step 5: Length validation - enforce maximum 255 character limit
                    if (gatewaySpecifier.Length > 255)
                    {
                        return this.GenerateJsonResultError(string.Format(
                           Localize.LocalizeString("IDS_FMT_STRING_TOO_LONG", BrowserLocale()),
                           string.Format(Localize.LocalizeString("LBL_GATEWAY_SPECIFIER", BrowserLocale()), Localize.LocalizeString("LBL_INTERNAL_NETWORK", BrowserLocale())),
                           255));
                    }

                    // Step 6: Protocol validation - check if protocol is specified
                    if (string.IsNullOrEmpty(gatewayProtocol))
                    {
                        return this.GenerateJsonResultError(string.Format(Localize.LocalizeString("IDS_FMT_STRING_CANT_BE_BLANK", BrowserLocale()), Localize.LocalizeString("LBL_GATEWAY_PROTOCOL", BrowserLocale())));
                    }
                    
                    // Step 7: Protocol specification validation
                    if (gatewayProtocol.IndexOf("|") == -1 && !protocols.Contains(gatewayProtocol))
                    {
                        return this.GenerateJsonResultError(gwyProtErrorMessage);
                    }
                    
                    if (gatewayProtocol.IndexOf("|") != -1)
                    {
                        // Check if protocol is supported (TCP, UDP, SSL, WS, WSS)
                        if (!protocols.Contains(gatewayProtocol.Split('|')[0]))
                        {
                            return this.GenerateJsonResultError(gwyProtErrorMessage);
                        }

                        // Validate port number is numeric
                        int nPort;
                        if (!int.TryParse(gatewayProtocol.Split('|')[1], out nPort))
                        {
                            return this.GenerateJsonResultError(gwyProtErrorMessage);
                        }
                    }

                    // Step 8: Update session settings with validated values
                    proxySettings.GatewaySpecifierExternal.Value = gatewaySpecifier;
                    proxySettings.GatewayProtocolExternal.Value = gatewayProtocol;
                    
                    // Must stay before ApplyGatewaySettings, which reads the settings from this
                    // session key.
                    PrxContext.Current.HttpContext.Session["GATEWAYSETTINGS"] = proxySettings;
                    
                    // Step 9: Apply settings to Gateway immediately
                    ApplyGatewaySettings(SettingGroup.AccessExternal);
                    
                    // Step 10: Update site configuration to persist changes
                    SiteManager.CheckAndUpdateConfig(this.HttpContext);
                }
                else
                {
                    LogManager.PrxLog.WriteWarning("ConfigurationController::UpdateAccessExternalSettings::GatewayDisconnect");
                    LogOffRedirectError = CheckInitializationFailedError();
                    return GenerateJsonResultLogoff(CheckInitializationFailedError());
                }

                return this.JsonEmptyResult();
            }
            catch (InvalidSessionStartException)
            {
                LogManager.PrxLog.WriteWarning("ConfigurationController::UpdateAccessExternalSettings::InvalidSessionStart");
                LogOffRedirectError = SERVERSESSIONERROR;
                return GenerateJsonResultLogoff(SERVERSESSIONERROR);
            }
            catch (Exception exc)
            {
                LogManager.PrxLog.WriteWarning("ConfigurationController::UpdateAccessExternalSettings");
                LogManager.PrxLog.WriteException(exc);
                return GenerateJsonResult(exc);
            }                        
        }

        /// <summary>
        /// Renders the On Demand apps URL popup. Besides the session settings it passes three
        /// reference URLs through ViewData, and failures come back as the ErrorDisplay partial.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult OnDemadAppsUrlSettingsPopup()
        {
            try
            {
                if (CheckInitialization(true))
                {
                    // The internal and external URLs are plain concatenations of the web console
                    // root and RemoteDesktopAppName, with no separator added.
                    ViewData["InternalWCAppsUrl"] = WebConsoleRootInternal + RemoteDesktopAppName;
                    ViewData["ExternalWCAppsUrl"] = WebConsoleRootExternal + RemoteDesktopAppName;
                    ViewData["HostedWCAppsUrl"] = SiteManager.ReadHostedWCAPPSUrl();

                    var emrSetting = (ProxySetting)PrxContext.Current.HttpContext.Session["GATEWAYSETTINGS"];                    
                    //Gateway settings                    
                    return PartialView("~/Views/Controls/Settings/OnDemadAppsUrlSettings.ascx", emrSetting);
                }
                else
                {
                    LogManager.PrxLog.WriteWarning("ConfigurationController::OnDemadAppsUrlSettingsPopup::GatewayDisconnect");
                    LogOffRedirectError = CheckInitializationFailedError();
                    return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = CheckInitializationFailedError() });
                }
            }
            catch (InvalidSessionStartException)
            {
                LogManager.PrxLog.WriteWarning("ConfigurationController::OnDemadAppsUrlSettingsPopup::InvalidSessionStart");
                LogOffRedirectError = SERVERSESSIONERROR;
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = SERVERSESSIONERROR });
            }
            catch (Exception exc)
            {
                LogManager.PrxLog.WriteWarning("ConfigurationController::OnDemadAppsUrlSettingsPopup");
                LogManager.PrxLog.WriteException(exc);
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = exc });
            }                        
        }

        /// <summary>
        /// Updates On Demand application URL configuration settings.
        /// 
        /// This method handles HTTP POST requests for updating On Demand application access:
        /// - Validates the On Demand application mode
        /// - For custom URL mode, validates URL format (blocks dangerous characters, requires http:// or https://)
        /// - Updates session settings and permits changes to take effect immediately
        /// 
        /// URL Validation:
        /// - Custom URL cannot be empty when mode is set to Custom
        /// - URL cannot contain dangerous characters: ( ),;<>@[\]"
        /// - URL must start with http:// or https://
        /// </summary>
        /// <param name="rbOnDemandAppsMode">On Demand application mode</param>
        /// <param name="txtOnDemandAppsCustomUrl">Custom URL for On Demand applications</param>
        /// <returns>JSON result indicating success or validation errors</returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult UpdateOnDemadAppsUrlSettings(int rbOnDemandAppsMode, string txtOnDemandAppsCustomUrl)
        {
            try
            {
                // Step 1: Validate session and proceed with On Demand configuration update
                if (this.CheckInitialization(true))                    
                {
                    // Step 2: Validate On Demand apps mode is valid enum value
                    OnDemandAppsMode onDemandAppsMode;
                    if (!Enum.TryParse(rbOnDemandAppsMode.ToString(), out onDemandAppsMode))
                    {
                        LogManager.PrxLog.WriteWarning("ConfigurationController::UpdateOnDemadAppsUrlSettings - Invalid OnDemand app mode:{0} value passed.", rbOnDemandAppsMode);
                        LogOffRedirectError = UNEXPECTEDERROR;
                        return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = UNEXPECTEDERROR });
                    }

                    var proxySettings = (ProxySetting)PrxContext.Current.HttpContext.Session["GATEWAYSETTINGS"];
                    // Only Custom mode checks the URL. In every other mode the decoded value is
                    // stored as posted, including an empty one.
                    var onDemandAppsCustomUrl = ProxyUtils.DecodeInput(txtOnDemandAppsCustomUrl);
                    
                    // Step 3: Validate URL if Custom mode is selected
                    if (onDemandAppsMode == OnDemandAppsMode.Custom)
                    {
                        // Custom URL cannot be empty
                        if (string.IsNullOrEmpty(onDemandAppsCustomUrl))
                        {
                            return this.GenerateJsonResultError(appUrlErrorMessage);
                        }
                        
                        // Security validation - ensure URL starts with http:// or https:// and doesn't contain dangerous characters
                        if (!Regex.IsMatch(onDemandAppsCustomUrl, @"^(http|https)://[^" + Regex.Escape("[") + "\" ,;<>()@\\]\\\\]+$"))
                        {
                            return this.GenerateJsonResultError(appUrlValidationErrorMessage);
                        }
                    }

                    // Step 4: Update session settings with validated values
                    proxySettings.OnDemandAppsUrlMode.Value = onDemandAppsMode;
                    proxySettings.OnDemandAppsCustomURL.Value = onDemandAppsCustomUrl;
                    
                    // As in the access actions, this has to precede ApplyGatewaySettings, which
                    // reads the session copy.
                    PrxContext.Current.HttpContext.Session["GATEWAYSETTINGS"] = proxySettings;
                    
                    // Step 5: Apply settings to Gateway immediately
                    ApplyGatewaySettings(SettingGroup.OnDemandAppsUrl);
                    
                    // Step 6: Update site configuration to persist changes
                    SiteManager.CheckAndUpdateConfig(this.HttpContext);
                }
                else
                {
                    LogManager.PrxLog.WriteWarning("ConfigurationController::UpdateOnDemadAppsUrlSettings::GatewayDisconnect");
                    LogOffRedirectError = CheckInitializationFailedError();
                    return GenerateJsonResultLogoff(CheckInitializationFailedError());
                }
                return this.JsonEmptyResult();
            }
            catch (InvalidSessionStartException)
            {
                LogManager.PrxLog.WriteWarning("ConfigurationController::UpdateOnDemadAppsUrlSettings::InvalidSessionStart");
                LogOffRedirectError = SERVERSESSIONERROR;
                return GenerateJsonResultLogoff(SERVERSESSIONERROR);
            }
            catch (Exception exc)
            {
                LogManager.PrxLog.WriteWarning("ConfigurationController::UpdateOnDemadAppsUrlSettings");
                LogManager.PrxLog.WriteException(exc);
                return GenerateJsonResult(exc);
            }                        
        }

        /// <summary>
        /// Builds a sample delivery JSON from the posted tag and the current gateway values for
        /// TAG_STATION mode, and reports whether it stays within 1400 characters. Every other
        /// delivery mode returns true without building anything.
        /// </summary>
        private bool ValidateJsonStringLength(HODFileDeliveryMode jsonDeliveryMode, string txtTagName, string txtTagValue, string stationName, string currentuserModeProfile, string customProileDef)
        {
            if (jsonDeliveryMode == HODFileDeliveryMode.TAG_STATION)
            {
                var proxyJsonUtils = new ProxyJsonUtils();
                var tagsAndValues = new NameValueCollection();

                tagsAndValues.Add(txtTagName, txtTagValue);
                // The last argument is true only when internal specifier plus protocol is longer
                // than the external pair. For example, "gw1"+"TCP|443" (10) against
                // "gateway.example"+"TCP" (18) gives false, and equal lengths also give false.
                if (proxyJsonUtils.CreateJsonString(HODFileDeliveryMode.TAG_STATION,
                    stationName,
                    1,
                    900,
                    0,
                    tagsAndValues,
                    GatewaySpecifierInternal,
                    GatewayProtocolInternal,
                    GatewaySpecifierExternal,
                    GatewayProtocolExternal,
                    AdditionalGatewayConfigs,
                    6600,
                    GatewayId,
                    SubscriptionNameButNotAdministration,
                    currentuserModeProfile,
                    customProileDef,
                    GatewaySpecifierInternal.Length + GatewayProtocolInternal.Length > GatewaySpecifierExternal.Length + GatewayProtocolExternal.Length).Length > 1400)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Applies Gateway configuration settings to the Gateway server.
        /// 
        /// This method handles the application of Gateway settings based on setting groups:
        /// - Validates Gateway connection and user permissions
        /// - Checks the edit permission required by each setting group
        /// - Updates Gateway server with new configuration values
        /// - Refreshes local settings cache after successful update
        /// 
        /// Permission Checks:
        /// Each setting group requires a specific permission before changes are applied:
        /// - General, Network, Schedule: EditLbl3
        /// - Protocol: EditLbl7
        /// - Database logging/SMTP: EditLbl5
        /// - Encryption: EditLbl8
        /// - Recording: EditLbl9
        /// - Grouping: EditLbl10
        /// - Auto recording: EditLbl29
        /// - Web console application: EditLbl25
        /// - HOD application, internal/external access, On Demand apps URL: EditLbl27
        /// </summary>
        /// <param name="settingGroup">Setting group to apply (AccessInternal, AccessExternal, OnDemandAppsUrl, etc.)</param>
        private void ApplyGatewaySettings(SettingGroup settingGroup)
        {
            try
            {
                // When initialization fails or there is no gateway context, nothing is applied and
                // the caller is not told.
                if (this.CheckInitialization(true) && GatewayContext != null)
                {
                    // Each group maps to exactly one edit permission, so the order of the branches
                    // doesn't change the result. A group not listed here, or a failed permission
                    // check, leaves applyPermission false. Recording and ReserveSettings share
                    // EditLbl9. The four access-related groups share EditLbl27, the same
                    // permission ReadGatewaySettings uses for their edit flags.
                    bool applyPermission = false;
                    var gatewayAccess = this.GatewayAccess;
                    var proxySettings = (ProxySetting)PrxContext.Current.HttpContext.Session["GATEWAYSETTINGS"];
                    
                    // Permission checks for different setting groups
                    if ((settingGroup == SettingGroup.General || settingGroup == SettingGroup.Network || settingGroup == SettingGroup.Schedule) && GatewayContext.SecurityManager.CheckPermission(Permissions.EditLbl3, gatewayAccess.SettingMaxAccess))
                    {
                        applyPermission = true;
                    }
                    else if (settingGroup == SettingGroup.Protocol && GatewayContext.SecurityManager.CheckPermission(Permissions.EditLbl7, gatewayAccess.SettingMaxAccess))
                    {
                        applyPermission = true;
                    }
                    else if ((settingGroup == SettingGroup.Database || settingGroup == SettingGroup.SMTP) && GatewayContext.SecurityManager.CheckPermission(Permissions.EditLbl5, gatewayAccess.SettingMaxAccess))
                    {
                        applyPermission = true;
                    }
                    else if (settingGroup == SettingGroup.Encryption && GatewayContext.SecurityManager.CheckPermission(Permissions.EditLbl8, gatewayAccess.SettingMaxAccess))
                    {
                        applyPermission = true;
                    }
                    else if ((settingGroup == SettingGroup.Recording || settingGroup == SettingGroup.ReserveSettings) && GatewayContext.SecurityManager.CheckPermission(Permissions.EditLbl9, gatewayAccess.SettingMaxAccess))
                    {
                        applyPermission = true;
                    }
                    else if (settingGroup == SettingGroup.Grouping && GatewayContext.SecurityManager.CheckPermission(Permissions.EditLbl10, gatewayAccess.SettingMaxAccess))
                    {
                        applyPermission = true;
                    }
                    else if (settingGroup == SettingGroup.AutoRecording && GatewayContext.SecurityManager.CheckPermission(Permissions.EditLbl29, gatewayAccess.SettingMaxAccess))
                    {
                        applyPermission = true;
                    }
                    else if (settingGroup == SettingGroup.WebConsoleApplication && GatewayContext.SecurityManager.CheckPermission(Permissions.EditLbl25, gatewayAccess.SettingMaxAccess))
                    {
                        applyPermission = true;
                    }
                    else if (settingGroup == SettingGroup.AccessInternal && GatewayContext.SecurityManager.CheckPermission(Permissions.EditLbl27, gatewayAccess.SettingMaxAccess))
                    {
                        applyPermission = true;
                    }
                    else if (settingGroup == SettingGroup.AccessExternal && GatewayContext.SecurityManager.CheckPermission(Permissions.EditLbl27, gatewayAccess.SettingMaxAccess))
                    {
                        applyPermission = true;
                    }
                    else if (settingGroup == SettingGroup.OnDemandAppsUrl && GatewayContext.SecurityManager.CheckPermission(Permissions.EditLbl27, gatewayAccess.SettingMaxAccess))
                    {
                        applyPermission = true;
                    }
                    else if (settingGroup == SettingGroup.HODApplication && GatewayContext.SecurityManager.CheckPermission(Permissions.EditLbl27, gatewayAccess.SettingMaxAccess))
                    {
                        applyPermission = true;
                    }

                    // Without the permission for this group nothing is sent to the gateway and the
                    // session keeps the edited values. The calling action still returns its empty
                    // JSON result.
                    if (applyPermission)
                    {
                        // Apply settings to Gateway server
                        GatewayContext.ProxyGatewayManager.SetGatewaysettings(proxySettings, settingGroup);
                        GatewayContext.GetCheckInitializationSettings(false);
                        
                        // Clear session settings and reload from Gateway to ensure consistency
                        PrxContext.Current.HttpContext.Session["GATEWAYSETTINGS"] = null;
                        // The session entry is nulled before this reload, and ReadGatewaySettings
                        // writes it back only at its end. If the reload throws, the session is
                        // left with no settings.
                        this.ReadGatewaySettings();
                    }
                }
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Cancels pending configuration updates and reverts to original settings.
        /// 
        /// This method handles the Cancel button action in the Configuration page:
        /// - Clears any unsaved setting changes from session state
        /// - Reloads original Gateway settings
        /// - Ensures user interface reflects actual Gateway configuration
        /// 
        /// This method is called when users click "Cancel" without saving their changes,
        /// providing a way to discard modifications and restore the display to match
        /// the current Gateway configuration state.
        /// </summary>
        /// <returns>An empty JSON response indicating successful cancellation</returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult CancelUpdateSettings()
        {
            // Only InvalidSessionStartException is caught here; any other exception from
            // ReadGatewaySettings leaves the action. The session entry is nulled before the
            // reload, so such a failure leaves no settings in the session.
            try
            {
                if (this.CheckInitialization(true))                    
                {
                    // Clear any unsaved changes from session state
                    PrxContext.Current.HttpContext.Session["GATEWAYSETTINGS"] = null;
                    
                    // Reload original settings
                    this.ReadGatewaySettings();
                }
                else
                {
                    LogManager.PrxLog.WriteWarning("ConfigurationController::CancelUpdateSettings::GatewayDisconnect");
                    LogOffRedirectError = CheckInitializationFailedError();
                    return GenerateContentResultLogoff(CheckInitializationFailedError());
                }
            }
            catch (InvalidSessionStartException)
            {
                LogManager.PrxLog.WriteWarning("ConfigurationController::CancelUpdateSettings::InvalidSessionStart");
                LogOffRedirectError = SERVERSESSIONERROR;
                return GenerateJsonResultLogoff(SERVERSESSIONERROR);
            }
            return this.JsonEmptyResult();
        }

        /// <summary>
        /// Reads and converts Gateway configuration settings for UI display.
        /// 
        /// This method processes raw Gateway settings and converts them into formats
        /// suitable for web interface display:
        /// - Converts group IDs to readable group names
        /// - Applies permission-based visibility filtering
        /// - Creates session settings cache for consistent access
        /// 
        /// The method ensures all configuration data is properly formatted and
        /// permission-filtered before being displayed to authorized users.
        /// </summary>
        private void ReadGatewaySettings()
        {
            // Any of the three translation blocks below can replace this list with a forced
            // refresh, and later blocks use whichever list is current. Up to three refreshes can
            // happen in one call.
            var loggedInUserGroups = this.AllUserGroupsForLoggedInUser();
            var proxySettings = SessionConfigurationRepository.GetGatewaySetting(this.BrowserLocale(), SiteManager.BrandName());

            var gatewayAccess = this.GatewayAccess;
            // Lbl3 governs viewing the general and network settings and also gates the default
            // managed group lookup below.
            var hasSecurityManagerAccess = GatewayContext.SecurityManager.CheckPermission(Permissions.Lbl3, gatewayAccess.SettingMaxAccess);
            
            // Configure view and edit permissions for different settings groups
            proxySettings.ViewGeneralPermission = hasSecurityManagerAccess;
            proxySettings.EditGeneralPermission = GatewayContext.SecurityManager.CheckPermission(Permissions.EditLbl3, gatewayAccess.SettingMaxAccess);

            proxySettings.ViewNetworkPermission = hasSecurityManagerAccess;
            proxySettings.EditNetworkPermission = GatewayContext.SecurityManager.CheckPermission(Permissions.EditLbl3, gatewayAccess.SettingMaxAccess);

            // Audit and SMTP share their flags. EditLbl5 is also the permission
            // ApplyGatewaySettings requires for the Database and SMTP groups.
            proxySettings.ViewAuditPermission = proxySettings.ViewSMTPPermission = GatewayContext.SecurityManager.CheckPermission(Permissions.Lbl14, gatewayAccess.SettingMaxAccess);
            proxySettings.EditAuditPermission = proxySettings.EditSMTPPermission = GatewayContext.SecurityManager.CheckPermission(Permissions.EditLbl5, gatewayAccess.SettingMaxAccess);

            proxySettings.ViewProtocolPermission = GatewayContext.SecurityManager.CheckPermission(Permissions.Lbl6, gatewayAccess.SettingMaxAccess);
            proxySettings.EditProtocolPermission = GatewayContext.SecurityManager.CheckPermission(Permissions.EditLbl7, gatewayAccess.SettingMaxAccess);

            proxySettings.ViewEncryptionPermission = GatewayContext.SecurityManager.CheckPermission(Permissions.Lbl11, gatewayAccess.SettingMaxAccess);
            proxySettings.EditEncryptionPermission = GatewayContext.SecurityManager.CheckPermission(Permissions.EditLbl8, gatewayAccess.SettingMaxAccess);

            proxySettings.ViewRecordingPermission = GatewayContext.SecurityManager.CheckPermission(Permissions.Lbl9, gatewayAccess.SettingMaxAccess);
            proxySettings.EditRecordingPermission = GatewayContext.SecurityManager.CheckPermission(Permissions.EditLbl9, gatewayAccess.SettingMaxAccess);

            // Schedule editing follows the general edit flag, matching ApplyGatewaySettings, where
            // Schedule is applied under EditLbl3.
            proxySettings.EditSchedulePermission = proxySettings.EditGeneralPermission;

            proxySettings.ViewGroupingPermission = GatewayContext.SecurityManager.CheckPermission(Permissions.Lbl10, gatewayAccess.SettingMaxAccess);
            proxySettings.EditGroupingPermission = GatewayContext.SecurityManager.CheckPermission(Permissions.EditLbl10, gatewayAccess.SettingMaxAccess);

            proxySettings.ViewAutoRecordingPermission = GatewayContext.SecurityManager.CheckPermission(Permissions.Lbl29, gatewayAccess.SettingMaxAccess);
            proxySettings.EditAutoRecordingPermission = GatewayContext.SecurityManager.CheckPermission(Permissions.EditLbl29, gatewayAccess.SettingMaxAccess);

            proxySettings.ViewWebConsoleSettingPermission = GatewayContext.SecurityManager.CheckPermission(Permissions.Lbl25, gatewayAccess.SettingMaxAccess);
            proxySettings.EditWebConsoleSettingPermission = GatewayContext.SecurityManager.CheckPermission(Permissions.EditLbl25, gatewayAccess.SettingMaxAccess);

            var viewHODSettingPermission = GatewayContext.SecurityManager.CheckPermission(Permissions.Lbl27, gatewayAccess.SettingMaxAccess);
            // These two flags cover HOD, On Demand apps mode and both access pages. EditLbl27 is
            // also what ApplyGatewaySettings checks for AccessInternal, AccessExternal,
            // OnDemandAppsUrl and HODApplication.
            var editHODSettingPermission = GatewayContext.SecurityManager.CheckPermission(Permissions.EditLbl27, gatewayAccess.SettingMaxAccess);

            // HOD, On Demand apps and access settings share the HOD setting permissions
            proxySettings.ViewOnDemandAppsModePermission = proxySettings.ViewHodSettingPermission = viewHODSettingPermission;
            proxySettings.ViewAccessInternalPermission = proxySettings.ViewAccessExternalPermission = viewHODSettingPermission;

            proxySettings.EditOnDemandAppsModePermission = proxySettings.EditHodSettingPermission = editHODSettingPermission;
            proxySettings.EditAccessInternalPermission = proxySettings.EditAccessExternalPermission = editHODSettingPermission;

            proxySettings.RecordingSupported = IsRecordingSupported;
            proxySettings.AutoRecordingSupported = IsAutoRecordingSupported;

            #region TranslateGroupIdToNames
            // Convert group IDs to readable names with refresh fallback
            if (proxySettings.ViewGroupingPermission && proxySettings.HostGroupingRules != null)
            {
                // A false result triggers one forced refresh of the user's groups and a second
                // attempt, whose result is not checked.
                if (!proxySettings.HostGroupingRules.TranslateGroupIdToNames(loggedInUserGroups))
                {
                    loggedInUserGroups = this.ForceRefreshUserGroupsForLoggedInUser();
                    proxySettings.HostGroupingRules.TranslateGroupIdToNames(loggedInUserGroups);
                }
            }

            // When auto recording is unsupported, AutoRecordingGroups is left as read.
            if (IsAutoRecordingSupported)
            {
                // Names are translated only when auto recording is enabled and has groups. When it
                // is disabled the display list is cleared; when it is enabled with no groups the
                // list is left as read.
                if (proxySettings.ViewAutoRecordingPermission && proxySettings.AutoRecordingEnabled.Value && proxySettings.AutoRecordingGroups.GroupsArray.Length != 0)
                {
                    if (!proxySettings.AutoRecordingGroups.TranslateGroupIdToNames(loggedInUserGroups))
                    {
                        loggedInUserGroups = this.ForceRefreshUserGroupsForLoggedInUser();
                        proxySettings.AutoRecordingGroups.TranslateGroupIdToNames(loggedInUserGroups);
                    }
                }
                else if (proxySettings.ViewAutoRecordingPermission && !proxySettings.AutoRecordingEnabled.Value)
                {
                    proxySettings.AutoRecordingGroups.GroupsDisplayList = string.Empty;
                }
            }

            if (hasSecurityManagerAccess && !proxySettings.DefaultManagedGroupId.Value.Equals(string.Empty))
            {
                Guid gId;
                // A DefaultManagedGroupId that isn't a GUID leaves DefaultManagedGroupName as
                // read.
                if (Guid.TryParse(proxySettings.DefaultManagedGroupId.Value, out gId))
                {
                    var group = loggedInUserGroups.Where(g => g.GroupId == gId).FirstOrDefault();
                    if (group == null)
                    {
                        loggedInUserGroups = this.ForceRefreshUserGroupsForLoggedInUser();
                        group = loggedInUserGroups.Where(g => g.GroupId == gId).FirstOrDefault();
                    }

                    // If the group is still missing after a refresh, the raw id is shown as the
                    // name.
                    proxySettings.DefaultManagedGroupName.Value = (group != null) ? group.GroupNameWithParentPath : proxySettings.DefaultManagedGroupId.Value;
                }
            }
            #endregion

            //Put the updated settings into this session
            PrxContext.Current.HttpContext.Session["GATEWAYSETTINGS"] = proxySettings;
        }

        /// <summary>
        /// Handles Gateway polling schedule configuration page display.
        /// 
        /// This method manages the GatewayPolling view, which allows administrators
        /// to configure when Gateway polling should be active.
        /// 
        /// The method includes authentication, authorization, and permission validation
        /// before displaying the polling schedule configuration interface.
        /// </summary>
        /// <returns>GatewayPolling view with polling schedule interface</returns>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Head)]
        public ActionResult GatewayPollingSchedule()
        {
            // Serves GET and HEAD only, so there is no anti-forgery check. A missing gateway
            // context returns the LogOn view in place, while the later failures redirect to
            // LogOffUrl.
            try
            {
                // Validate gateway context and authentication
                if (!CheckGatewayContext())
                {
                    return View("~/Views/Account/LogOn.aspx");
                }

                // Validate user permissions
                if (!this.SetTopLevelAccess())
                {
                    LogManager.PrxLog.WriteWarning("ConfigurationController::GatewayPollingSchedule::GatewayDisconnect");
                    LogOffRedirectError = CheckInitializationFailedError();
                    return Redirect(LogOffUrl);
                }
                // Runs only after SetTopLevelAccess has succeeded.
                this.ProcessDisabledLinks();
                
                // Check specific route permissions
                if (!CheckUserAccessByRole("Section.Gateway.PollingRanges") || !DisplayPollingSubMenu)
                {
                    // Both the role check and DisplayPollingSubMenu must pass; failing either one
                    // logs off with ACCESSDENIED.
                    this.LogOffRedirectError = ACCESSDENIED;
                    return Redirect(LogOffUrl);
                }                    
                
                // Set navigation context for breadcrumb
                PrxContext.Current.HttpContext.Session["SECONDARYNAVIGATIONSECTIONID"] = "Section.Gateway.PollingRanges";
                
                // Configure add button permissions based on user rights
                ViewData["AddPollingSchedule"] = GatewayContext.SecurityManager.CheckPermission(Permissions.Add, GatewayAccess.SettingMaxAccess) ? "" : "disabled";
                
                // The view gets an empty collection, since this action loads no schedules.
                // ViewData "AddPollingSchedule" holds either "" or "disabled" for the add button.
                return View("GatewayPolling", new GatewayPollScheduleCollection());
            }
            catch (Exception exc)
            {
                LogManager.PrxLog.WriteWarning("ConfigurationController::GatewayPollingSchedule");
                LogManager.PrxLog.WriteException(exc);

                // SQL failures report DBCONNECTIONERROR and everything else reports
                // UNEXPECTEDERROR; both end in the logoff redirect.
                LogOffRedirectError = IsSqlException(exc) ? DBCONNECTIONERROR : UNEXPECTEDERROR;
                return Redirect(LogOffUrl);
            }
        }
    }
}
