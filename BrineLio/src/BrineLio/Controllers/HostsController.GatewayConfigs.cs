/*
 * Serves the host settings dialogs for protocol ports, preferred ciphers and gateway
 * configurations, editing a HostSetting object kept in session under "HOSTSETTINGS" and writing it
 * back after most changes. Every action first checks HostConnectionActive; when that fails it logs
 * a warning and returns a no-connection error, and any exception in the body is logged and turned
 * into an error result or error popup. Gateway entries carry a DataState: adding creates NEW
 * entries, a changed certificate choice marks stored entries MODIFIED, and cancelling a test marks
 * CANCELNEW. Any entry whose state is not ACTIVE sets the apply flag. Gateway tests run through
 * the HostContext kept in session under "HOSTCONTEXT": CancelGatewayTest stops a test, and the
 * client polls CheckGatewayTest until it stops answering "WAIT".
 */
namespace BrineLio.Controllers
{
    using Kendo.Mvc.UI;

    using Proxy.Common;
    using Proxy.Common.Enums;
    using static Proxy.Common.Resources.LocalizeManager;
    using Proxy.Common.Resources;
    using Proxy.Common.Utils;
    using Proxy.Entity.Security;
    using Proxy.Entity.Web;
    using Proxy.PrxException;
    using BrineLio.Core;
    using BrineLio.Models.Misc;

    using System;
    using System.Linq;
    using System.Web;
    using System.Web.Mvc;

    /// <summary>
    /// Hosts Controller Class
    /// </summary>    
    public partial class HostsController : RefactorController
    {
        /// <summary>
        /// Update preferred cipher selection
        /// </summary>
        /// <returns>JsonResult</returns>
        // POST: /Hosts/UpdateCiphers
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult UpdateCiphers(string target)
        {
            // Any exception raised in the body is logged and sent back through GenerateJsonResult
            // instead of propagating to the framework.
            try
            {
                if (this.HostConnectionActive())
                {
                    // Edits go to the settings object read from session, which is stored back
                    // under the same key further down.
                    HostSetting currentHostSettings = (HostSetting)PrxContext.Current.HttpContext.Session["HOSTSETTINGS"];

                    // Ciphers change only when the caller targets "Host" and the host permits
                    // editing them; any other target leaves the settings untouched but still
                    // returns an empty JSON result.
                    if (target.Equals("Host") && currentHostSettings.HostPermission.PreferredCiphersEditable == true)
                    {
                        // The cipher list is read by position, as the third posted form field, not
                        // by name, so the order of fields in the posting form decides what is read
                        // here.
                        string formData = this.Request.Form[2];
                        string cipherData = string.Empty;

                        // The field is a comma separated token list; each token is handled in
                        // order by the loop below.
                        string[] outPut = formData.Split(new Char[] { ',' });
                        foreach (string key in outPut)
                        {
                            // "EN" tokens are skipped wherever they appear and never reach the
                            // stored string.
                            if (key.Equals("EN"))
                            {
                                continue;
                            }
                            else if (key.Equals("DS"))
                            {
                                // The first "DS" token ends the scan, so every token after it is
                                // dropped. Example: "EN,A,B,DS,C" keeps only "A" and "B".
                                break;
                            }

                            // Kept tokens are joined with no separator, so the example above
                            // stores "AB" as PreferredCiphers.
                            cipherData += key;
                        }

                        currentHostSettings.UseEncryption.PreferredCiphers = cipherData;
                        currentHostSettings.ClearDisplay();
                    }

                    // The settings are written back to session even when the target or permission
                    // check skipped the edit.
                    PrxContext.Current.HttpContext.Session["HOSTSETTINGS"] = currentHostSettings;

                    return this.JsonEmptyResult();
                }
                else
                {
                    // Without an active host connection nothing is read or changed; the client
                    // receives the no-connection message as a JSON error.
                    LogManager.PrxLog.WriteWarning("HostsController::UpdateCiphers::HostDisconnect");
                    return this.GenerateJsonResultError(this.NoHostConnectionError());
                }
            }
            catch (Exception exception)
            {
                LogManager.PrxLog.WriteWarning("HostsController::UpdateCiphers");
                LogManager.PrxLog.WriteException(exception);

                return this.GenerateJsonResult(exception);
            }
        }

        /// <summary>
        /// Update protocol settings such as TCP/IPX/UDP ports
        /// </summary>
        /// <param name="cbUDPEnabled">Pass boolean indicating whether UDP is enabled.</param>
        /// <param name="txtUDPPort">Pass UDP port value. 0 indicates that dynamic ports will be used.</param>
        /// <param name="cbTCPEnabled">Pass boolean indicating whether TCP is enabled.</param>
        /// <param name="txtTCPPort">Pass TCP port value. 0 indicates that dynamic ports will be used.</param>
        /// <param name="cbUseEncryption">Pass boolean indicating whether host connection will use encryption.</param>
        /// <param name="hostSettingsMode">Pass either Basic or Advanced value indicating what tabs to update.</param>
        /// <param name="cbIPXEnabled">Pass boolean indicating whether IPX is enabled.</param>
        /// <param name="txtIPXPort">Pass IPX port value. 0 indicates that dynamic ports will be used.</param>
        /// <returns>JsonResult</returns>
        // POST: /Hosts/UpdateProtocolSettings
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult UpdateProtocolSettings(
            bool cbUDPEnabled, string txtUDPPort, bool cbTCPEnabled, string txtTCPPort, bool cbUseEncryption, string hostSettingsMode, bool cbIPXEnabled, string txtIPXPort)
        {
            // Any exception is logged and returned as a JSON result; settings already changed on
            // the session object before the exception are not reverted.
            try
            {
                if (this.HostConnectionActive())
                {
                    HostSetting hostSettings = (HostSetting)PrxContext.Current.HttpContext.Session["HOSTSETTINGS"];

                    // When the host reports SupportNoPeerToPeer, every port and enable field in
                    // the request is ignored; only the encryption flag below can still change.
                    if (!hostSettings.HostPermission.SupportNoPeerToPeer)
                    {
                        // The localized "standard" and "dynamic" port labels are fetched once per
                        // request for the browser locale and handed, together with 0, to each
                        // ExractPortValue call.
                        string valueOfStandard = LocalizeManager.Localize.LocalizeString("IDS_PORT_STANDARD", this.BrowserLocale());
                        string valueOfDynamic = LocalizeManager.Localize.LocalizeString("IDS_PORT_DYNAMIC", this.BrowserLocale());

                        // Port and enable fields change only when the host marks protocols as
                        // editable.
                        if (hostSettings.HostPermission.ProtocolsEditable == true)
                        {
                            // `!SupportNoUDP == true` holds only when SupportNoUDP is false, so
                            // UDP settings are updated just for hosts that support UDP.
                            if (!hostSettings.HostPermission.SupportNoUDP == true)
                            {
                                // The raw port text is passed through DecodeInput first, and the
                                // decoded text replaces the parameter before ExractPortValue reads
                                // it.
                                txtUDPPort = ProxyUtils.DecodeInput(txtUDPPort);
                                hostSettings.UDPProtocol.Value.IsEnabled = cbUDPEnabled;
                                hostSettings.UDPProtocol.Value.Port = this.ExractPortValue(txtUDPPort, cbUDPEnabled, valueOfStandard, 0, valueOfDynamic);
                            }

                            // TCP has no support flag of its own, so it is updated whenever
                            // protocols are editable.
                            txtTCPPort = ProxyUtils.DecodeInput(txtTCPPort);
                            hostSettings.TCPProtocol.Value.IsEnabled = cbTCPEnabled;
                            hostSettings.TCPProtocol.Value.Port = this.ExractPortValue(txtTCPPort, cbTCPEnabled, valueOfStandard, 0, valueOfDynamic);

                            // IPX follows the UDP pattern and is skipped for hosts that report
                            // SupportDropProtocolIPX.
                            if (!hostSettings.HostPermission.SupportDropProtocolIPX == true)
                            {
                                txtIPXPort = ProxyUtils.DecodeInput(txtIPXPort);
                                hostSettings.IPXProtocol.Value.IsEnabled = cbIPXEnabled;
                                hostSettings.IPXProtocol.Value.Port = this.ExractPortValue(txtIPXPort, cbIPXEnabled, valueOfStandard, 0, valueOfDynamic);
                            }
                        }
                    }

                    // Encryption is checked separately from the peer-to-peer block, so it can
                    // change even when all protocol fields were ignored; it needs both encryption
                    // support and edit permission.
                    if ((!hostSettings.HostPermission.SupportNoConfigureEncryption) &&
                        hostSettings.HostPermission.UseEncryptionEditable == true)
                    {
                        hostSettings.UseEncryption.Value = cbUseEncryption;
                    }

                    // The settings are stored back in session before ApplyHostSettings runs for
                    // the AdvancedProtocols group with the caller's mode, which the doc comment
                    // gives as "Basic" or "Advanced".
                    PrxContext.Current.HttpContext.Session["HOSTSETTINGS"] = hostSettings;
                    this.ApplyHostSettings(HostSettingGroup.AdvancedProtocols, hostSettingsMode);
                    return this.JsonEmptyResult();
                }
                else
                {
                    LogManager.PrxLog.WriteWarning("HostsController::UpdateProtocolSettings::HostDisconnect");
                    return this.GenerateJsonResultError(this.NoHostConnectionError());
                }
            }
            catch (Exception exception)
            {
                LogManager.PrxLog.WriteWarning("HostsController::UpdateProtocolSettings");
                LogManager.PrxLog.WriteException(exception);

                return this.GenerateJsonResult(exception);
            }
        }

        /// <summary>
        /// Show the Gateway Settings Popup
        /// </summary>
        /// <returns>ActionResult</returns>
        // POST: /Hosts/GatewaySettingsPopup
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult GatewaySettingsPopup()
        {
            // Success renders a partial view, but the disconnect and exception paths return JSON,
            // so the client must handle both response kinds.
            try
            {
                if (this.HostConnectionActive())
                {
                    HostSetting hostSettings = (HostSetting)PrxContext.Current.HttpContext.Session["HOSTSETTINGS"];
                    // The workstation ID value is handed to the popup through ViewData.
                    ViewData["WorkstationID"] = hostSettings.WorkstationID.Value;
                    // The ViewData values are CSS class names for the view: "nodisplay" when
                    // IsTSTemplateMode is set, otherwise an empty string that adds no class.
                    ViewData["IsTSTemplateMode"] = hostSettings.IsTSTemplateMode ? "nodisplay" : string.Empty;
                    // "k-state-disabled" is the Kendo UI class for a disabled look; it is applied
                    // only when the host does not allow gateway configs to be edited.
                    ViewData["GatewayConfigsEditable"] = hostSettings.HostPermission.GatewayConfigsEditable ? string.Empty : "k-state-disabled";

                    return this.PartialView("~/Views/Controls/HostSettings/GatewaySettings.ascx", hostSettings);
                }
                else
                {
                    LogManager.PrxLog.WriteWarning("HostsController::GatewaySettingsPopup::HostDisconnect");
                    return this.GenerateJsonResultError(this.NoHostConnectionError());
                }
            }
            catch (Exception exception)
            {
                LogManager.PrxLog.WriteWarning("HostsController::GatewaySettingsPopup");
                LogManager.PrxLog.WriteException(exception);

                return this.GenerateJsonResult(exception);
            }
        }

        /// <summary>
        /// Gets the gateway configuration selection ActionResult
        /// </summary>
        /// <returns>ActionResult</returns>
        // POST: /Hosts/SelectGatewayConfigs
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult SelectGatewayConfigs()
        {
            // This action reports errors through GenerateContentResult rather than a JSON error,
            // unlike the other actions here.
            try
            {
                if (this.HostConnectionActive())
                {
                    HostSetting hostSettings = (HostSetting)PrxContext.Current.HttpContext.Session["HOSTSETTINGS"];
                    // A fresh copy of the gateway configs is loaded on every call, formatted for
                    // the browser locale and the user's date and time formats.
                    GatewayConfigCollection gatewayConfigsFromSqlDB = HostContext.HostManager.GetGatewayConfigs(this.BrowserLocale(), this.UserDateTimeFormat, this.CalendarTimeFormat);

                    // The loaded copy is merged into the session collection, so the entries listed
                    // below are the session entries after that merge.
                    hostSettings.GatewayConfigs.MergedConfigs(gatewayConfigsFromSqlDB);

                    // Deleted entries are hidden and the rest ordered by GatewayOrdinal. The LINQ
                    // query is deferred, so it runs again each time it is enumerated, including by
                    // Count() in the loop and when the result is serialized.
                    var orderedGatewayConfigs = hostSettings.GatewayConfigs.Value.Where(p => p.DataState != DataState.DELETED).OrderBy(p => p.GatewayOrdinal);

                    // The apply flag is computed over the full collection, DELETED entries
                    // included. Example: three ACTIVE entries plus one DELETED entry list three
                    // rows, yet the flag is true because one entry is not ACTIVE.
                    bool enableApply = (from gateway in hostSettings.GatewayConfigs.Value where gateway.DataState != DataState.ACTIVE select gateway).Count() > 0;

                    foreach (var cfg in orderedGatewayConfigs)
                    {
                        // Only ACTIVE entries are refreshed from the store; entries with a pending
                        // state keep their session values, so unsaved edits stay visible in the
                        // list.
                        if (cfg.DataState == DataState.ACTIVE)
                        {
                            // The stored copy is matched by GatewayKey; when none matches, the
                            // session entry is left as it is.
                            GatewayConfig origGWConfigData = (from p in gatewayConfigsFromSqlDB where p.GatewayKey == cfg.GatewayKey select p).FirstOrDefault();

                            if (origGWConfigData != null)
                            {
                                GatewayConfig origGWCfg = origGWConfigData;
                                // Status, status text, display name, network address and station
                                // specifier are copied from the stored entry; other fields keep
                                // their session values.
                                cfg.GatewayLastStatus = origGWCfg.GatewayLastStatus;
                                cfg.GatewayLastStatusStr = origGWCfg.GatewayLastStatusStr;
                                cfg.GatewayDisplayName = origGWCfg.GatewayDisplayName;
                                cfg.GatewayNetworkAddress = origGWCfg.GatewayNetworkAddress;
                                cfg.GatewayStationSpecifier = origGWCfg.GatewayStationSpecifier;
                            }
                        }

                        // Count() reruns the query on each pass; every row gets the same value,
                        // the number of entries that are not DELETED.
                        cfg.TotalConfigItems = orderedGatewayConfigs.Count();
                        cfg.EnableApply = enableApply;
                        cfg.IsAdvancedMode = hostSettings.IsHostSettingsModeAdvanced;
                        // The dialog-wide apply flag, mode and Transience values are copied onto
                        // every row so each row carries them in the serialized result.
                        cfg.Transience = hostSettings.Transience;
                    }

                    // The rows are wrapped in a Kendo DataSourceResult and serialized as JSON;
                    // AllowGet permits a JSON response even though the route is POST.
                    var result = new DataSourceResult { Data = orderedGatewayConfigs };

                    return this.Json(result, JsonRequestBehavior.AllowGet);
                }
                else
                {
                    LogManager.PrxLog.WriteWarning("HostsController::SelectGatewayConfigs::HostDisconnect");
                    return this.GenerateContentResult(this.NoHostConnectionError());
                }
            }
            catch (Exception exception)
            {
                LogManager.PrxLog.WriteWarning("HostsController::SelectGatewayConfigs::HostDisconnect");
                LogManager.PrxLog.WriteException(exception);

                return this.GenerateContentResult(exception);
            }
        }

        /// <summary>
        /// Apply changes to gateway configurations.
        /// </summary>
        /// <returns>ActionResult</returns>
        // POST: /Hosts/GatewayConfigsApply
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult GatewayConfigsApply()
        {
            // Stays false unless the connected path sets it, though every other path returns
            // early.
            bool enable = false;

            try
            {
                if (this.HostConnectionActive())
                {
                    HostSetting hostSettings = (HostSetting)PrxContext.Current.HttpContext.Session["HOSTSETTINGS"];
                    // Uses the same test as the apply flag in SelectGatewayConfigs: true when any
                    // entry, deleted ones included, is not ACTIVE.
                    enable = (from gateway in hostSettings.GatewayConfigs.Value where gateway.DataState != DataState.ACTIVE select gateway).Count() > 0;
                }
                else
                {
                    LogManager.PrxLog.WriteWarning("HostsController::GatewaySettingsPopup::HostDisconnect");
                    return this.GenerateJsonResultError(this.NoHostConnectionError());
                }
            }
            catch (Exception exception)
            {
                LogManager.PrxLog.WriteWarning("HostsController::GatewayConfigsApply");
                LogManager.PrxLog.WriteException(exception);

                return this.GenerateJsonResult(exception);
            }

            // The client receives "1" when there are pending gateway changes and "0" when every
            // entry is ACTIVE.
            return this.GenerateJsonResult(enable ? "1" : "0");
        }

        /// <summary>
        /// Gets the gateway configuration field settings for selected gateway key
        /// </summary>
        /// <param name="key">Pass gateway key value. Pass 0 for creating new gateway config.</param>
        /// <returns>ActionResult</returns>
        // POST: /Hosts/GatewayConnectionPropertiesPopUp
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult GatewayConnectionPropertiesPopUp(string key)
        {
            try
            {
                // A non-empty key that fails ValidateKeyPattern is logged, sets
                // LogOffRedirectError and renders the error popup in "logoff" view mode; null and
                // empty keys pass this check.
                if (!string.IsNullOrEmpty(key) && !ProxyUtils.ValidateKeyPattern(key))
                {
                    LogManager.PrxLog.WriteWarning("HostsController::GatewayConnectionPropertiesPopUp - Invalid key:{0} value passed.", key);

                    this.LogOffRedirectError = UNEXPECTEDERROR;

                    return this.PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = UNEXPECTEDERROR });
                }

                // Every response from this action, error paths included, is a partial view rather
                // than JSON.
                if (this.HostConnectionActive())
                {
                    GatewayConfig gateway = null;
                    HostSetting hostSettings = (HostSetting)PrxContext.Current.HttpContext.Session["HOSTSETTINGS"];

                    // The host's protocol items go to the view through ViewData for the properties
                    // form.
                    ViewData["GatewayConnectionProtocolItems"] = hostSettings.ProtocolItems;

                    // The key "0" requests a new gateway config instead of looking one up.
                    if (key.Equals("0"))
                    {
                        // The new key is the current tick count converted by ConvertIdToHex; the
                        // ordinal equals ConfigCount so the entry sorts after existing ones;
                        // protocol and security model default to IP.
                        gateway = new GatewayConfig()
                        {
                            GatewayKey = ProxyUtils.ConvertIdToHex(DateTime.Now.Ticks),
                            DataState = DataState.NEW,
                            GatewayProtocol = "IP",
                            GatewaySecurityModel = GatewayConfigSecurityModel.IP,
                            GatewayStationSpecifier = "",
                            GatewayControlMode = GatewayConfigControlMode.NONE,
                            GatewayOrdinal = hostSettings.GatewayConfigs.ConfigCount,
                            IsAdvancedMode = hostSettings.IsHostSettingsModeAdvanced,
                            IsTSTemplateMode = hostSettings.IsTSTemplateMode
                        };

                        // The new entry joins the session collection at once with DataState NEW,
                        // which also sets the apply flag; CancelGatewayAdd removes it again by
                        // key.
                        hostSettings.GatewayConfigs.Value.Add(gateway);
                        PrxContext.Current.HttpContext.Session["HOSTSETTINGS"] = hostSettings;
                    }
                    else
                    {
                        // Any other key must already exist in the session collection; no match
                        // throws, and the catch renders the error popup with that exception.
                        GatewayConfig gatewayConfig = (from p in hostSettings.GatewayConfigs.Value where p.GatewayKey == key select p).FirstOrDefault();

                        if (gatewayConfig != null)
                        {
                            gateway = gatewayConfig;
                        }
                        else
                        {
                            throw new BrineLioException();
                        }
                    }

                    return this.PartialView("~/Views/Controls/HostSettings/GatewayConnProperties.ascx", gateway);
                }
                else
                {
                    LogManager.PrxLog.WriteWarning("HostsController::GatewayConnectionPropertiesPopUp::HostDisconnect");
                    // Without a connection the error popup is rendered with the no-connection
                    // message instead of a JSON error.
                    return this.PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, Message = this.NoHostConnectionError() });
                }
            }
            catch (Exception exception)
            {
                LogManager.PrxLog.WriteWarning("HostsController::GatewayConnectionPropertiesPopUp");
                LogManager.PrxLog.WriteException(exception);

                return this.PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = exception });
            }
        }

        /// <summary>
        /// Gets the gateway configuration detail for selected gateway key
        /// </summary>
        /// <param name="key">Pass gateway key value. Pass 0 for creating new gateway config.</param>
        /// <returns>ActionResult</returns>
        // POST: /Hosts/GatewayConnectionDetailsPopUp
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult GatewayConnectionDetailsPopUp(string key)
        {
            try
            {
                // Same key pattern gate as the properties popup: a malformed key sets
                // LogOffRedirectError and shows the error popup in "logoff" view mode.
                if (!string.IsNullOrEmpty(key) && !ProxyUtils.ValidateKeyPattern(key))
                {
                    LogManager.PrxLog.WriteWarning("HostsController::GatewayConnectionDetailsPopUp - Invalid key:{0} value passed.", key);

                    this.LogOffRedirectError = UNEXPECTEDERROR;

                    return this.PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = UNEXPECTEDERROR });
                }

                if (this.HostConnectionActive())
                {
                    HostSetting hostSettings = (HostSetting)PrxContext.Current.HttpContext.Session["HOSTSETTINGS"];

                    // Unlike the properties popup there is no create path; an empty key and an
                    // unknown key both end in the same exception and the error popup.
                    if (!string.IsNullOrEmpty(key))
                    {
                        GatewayConfig gatewayConfig = (from p in hostSettings.GatewayConfigs.Value where p.GatewayKey == key select p).FirstOrDefault();

                        if (gatewayConfig != null)
                        {
                            // The current mode flags from the settings are copied onto the entry
                            // before it is rendered, so the details view sees the dialog's present
                            // modes.
                            gatewayConfig.IsAdvancedMode = hostSettings.IsHostSettingsModeAdvanced;
                            gatewayConfig.IsTSTemplateMode = hostSettings.IsTSTemplateMode;
                            return this.PartialView("~/Views/Controls/HostSettings/GatewayConnDetails.ascx", gatewayConfig);
                        }
                        else
                        {
                            throw new BrineLioException("Error reading gateway configuration.");
                        }
                    }
                    else
                    {
                        throw new BrineLioException("Error reading gateway configuration.");
                    }
                }
                else
                {
                    LogManager.PrxLog.WriteWarning("HostsController::GatewayConnectionDetailsPopUp::HostDisconnect");
                    return this.PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, Message = this.NoHostConnectionError() });
                }
            }
            catch (Exception exception)
            {
                LogManager.PrxLog.WriteWarning("HostsController::GatewayConnectionDetailsPopUp");
                LogManager.PrxLog.WriteException(exception);

                return this.PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = exception });
            }
        }

        /// <summary>
        /// Update the user's choice for certificate action (encrypt or Cancel).
        /// </summary>
        /// <param name="key">Pass gateway key value.</param>
        /// <param name="rbCertErrorAction">Pass user choice</param>
        /// <returns>ActionResult</returns>
        // POST: /Hosts/UpdateCertificateAction
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult UpdateCertificateAction(string key, int rbCertErrorAction)
        {
            try
            {
                if (this.HostConnectionActive())
                {
                    HostSetting hostSettings = (HostSetting)PrxContext.Current.HttpContext.Session["HOSTSETTINGS"];
                    // The entry is looked up by key in the session collection, not in the stored
                    // configs.
                    GatewayConfig gatewayConfig = (from p in hostSettings.GatewayConfigs.Value where p.GatewayKey == key select p).FirstOrDefault();

                    if (gatewayConfig != null)
                    {
                        // Nothing changes when the posted choice equals the current one, so
                        // repeating a choice does not mark the entry as changed.
                        if (gatewayConfig.ProxyCertError.CertAction != rbCertErrorAction)
                        {
                            gatewayConfig.ProxyCertError.CertAction = rbCertErrorAction;

                            // A NEW entry keeps its state so it is still handled as an addition;
                            // any other state becomes MODIFIED, which sets the apply flag.
                            if (gatewayConfig.DataState != DataState.NEW)
                            {
                                gatewayConfig.DataState = DataState.MODIFIED;
                            }
                        }

                        PrxContext.Current.HttpContext.Session["HOSTSETTINGS"] = hostSettings;
                        return this.JsonEmptyResult();
                    }
                    else
                    {
                        // An unknown key returns a localized message through GenerateJsonResult
                        // rather than a JSON error.
                        return this.GenerateJsonResult(LocalizeManager.Localize.LocalizeString("IDS_ERROR_NO_CERT_ERROR_DATA", this.BrowserLocale()));
                    }
                }
                else
                {
                    LogManager.PrxLog.WriteWarning("HostsController::UpdateCertificateAction::HostDisconnect");
                    return this.GenerateJsonResultError(this.NoHostConnectionError());
                }
            }
            catch (Exception exception)
            {
                LogManager.PrxLog.WriteWarning("HostsController::UpdateCertificateAction");
                LogManager.PrxLog.WriteException(exception);

                return this.GenerateJsonResult(exception);
            }
        }

        /// <summary>
        /// Cancel the gateway config add process.
        /// </summary>
        /// <param name="key">Pass gateway key value.</param>
        /// <returns>ActionResult</returns>
        // POST: /Hosts/CancelGatewayAdd
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult CancelGatewayAdd(string key)
        {
            try
            {
                if (this.HostConnectionActive())
                {
                    HostSetting hostSettings = (HostSetting)PrxContext.Current.HttpContext.Session["HOSTSETTINGS"];
                    GatewayConfig gatewayConfig = (from p in hostSettings.GatewayConfigs.Value where p.GatewayKey == key select p).FirstOrDefault();

                    // Only entries still in the NEW state are removed; stored entries and unknown
                    // keys are left alone, and the empty result is returned either way.
                    if ((gatewayConfig != null) && (gatewayConfig.DataState == DataState.NEW))
                    {
                        hostSettings.GatewayConfigs.Value.Remove(gatewayConfig);
                    }

                    return this.JsonEmptyResult();
                }
                else
                {
                    LogManager.PrxLog.WriteWarning("HostsController::CancelGatewayAdd::HostDisconnect");
                    return this.GenerateJsonResultError(this.NoHostConnectionError());
                }
            }
            catch (Exception exception)
            {
                LogManager.PrxLog.WriteWarning("HostsController::CancelGatewayAdd");
                LogManager.PrxLog.WriteException(exception);

                return this.GenerateJsonResult(exception);
            }
        }

        /// <summary>
        /// Cancel the gateway test in progress.
        /// </summary>
        /// <param name="key">Pass gateway key value.</param>
        /// <returns>ActionResult</returns>
        // POST: /Hosts/CancelGatewayTest
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult CancelGatewayTest(string key)
        {
            try
            {
                if (this.HostConnectionActive())
                {
                    HostContext hostContext = (HostContext)PrxContext.Current.HttpContext.Session["HOSTCONTEXT"];
                    // The running test on the session HostContext is cancelled before the matching
                    // entry is marked.
                    hostContext.CancelGatewayTest();

                    HostSetting hostSettings = (HostSetting)PrxContext.Current.HttpContext.Session["HOSTSETTINGS"];
                    GatewayConfig gatewayConfig = (from p in hostSettings.GatewayConfigs.Value where p.GatewayKey == key select p).FirstOrDefault();

                    if (gatewayConfig != null)
                    {
                        // The entry's previous state is kept in PreCancelDataState before it
                        // becomes CANCELNEW; CheckGatewayTest then returns an empty result for it
                        // instead of reading a test outcome.
                        gatewayConfig.PreCancelDataState = gatewayConfig.DataState;
                        gatewayConfig.DataState = DataState.CANCELNEW;
                        PrxContext.Current.HttpContext.Session["HOSTSETTINGS"] = hostSettings;
                    }

                    return this.JsonEmptyResult();
                }
                else
                {
                    LogManager.PrxLog.WriteWarning("HostsController::CancelGatewayTest::HostDisconnect");
                    return this.GenerateJsonResultError(this.NoHostConnectionError());
                }
            }
            catch (Exception exception)
            {
                LogManager.PrxLog.WriteWarning("HostsController::CancelGatewayTest");
                LogManager.PrxLog.WriteException(exception);

                return this.GenerateJsonResult(exception);
            }
        }

        /// <summary>
        /// Check whether incoming gateway test has completed.
        /// </summary>
        /// <param name="key">Pass gateway key value.</param>
        /// <returns>ActionResult</returns>
        // POST: /Hosts/CheckGatewayTest
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult CheckGatewayTest(string key)
        {
            try
            {
                if (this.HostConnectionActive())
                {
                    HostContext hostContext = (HostContext)PrxContext.Current.HttpContext.Session["HOSTCONTEXT"];

                    // While the HostContext still reports a test in progress the answer is "WAIT",
                    // and the client is expected to call again.
                    if (hostContext.GatewayConnectionTest == true)
                    {
                        return this.GenerateJsonResult("WAIT");
                    }

                    HostSetting hostSettings = (HostSetting)PrxContext.Current.HttpContext.Session["HOSTSETTINGS"];
                    GatewayConfig gatewayConfig = (from p in hostSettings.GatewayConfigs.Value where p.GatewayKey == key select p).FirstOrDefault();

                    // A missing entry or one marked CANCELNEW gets an empty JSON result, and no
                    // test result is read.
                    if (gatewayConfig != null && gatewayConfig.DataState != DataState.CANCELNEW)
                    {
                        // The test outcome comes from the HostContext, and certificate details, if
                        // any, are on hostContext.ProxyCertError.
                        bool testResult = hostContext.GatewayTestResult(gatewayConfig);

                        if (!testResult)
                        {
                            // A failure without certificate details drops the session entry and
                            // puts back the stored copy from a fresh GetGatewayConfigs read,
                            // discarding session edits; a key with no stored copy is removed
                            // outright.
                            if (hostContext.ProxyCertError == null)
                            {
                                hostSettings.GatewayConfigs.Value.Remove(gatewayConfig);
                                GatewayConfig originalGWConfigData = (from p in HostContext.HostManager.GetGatewayConfigs(this.BrowserLocale(), this.UserDateTimeFormat, this.CalendarTimeFormat) where p.GatewayKey == key select p).FirstOrDefault();
                                if (originalGWConfigData != null)
                                {
                                    hostSettings.GatewayConfigs.Value.Add(originalGWConfigData);
                                }

                                PrxContext.Current.HttpContext.Session["HOSTSETTINGS"] = hostSettings;
                            }
                            else
                            {
                                // A failure with certificate details keeps the entry unchanged and
                                // only logs the certificate error code in hex.
                                Proxy.Log.LogManager.PrxLog.WriteDebug("CheckGatewayTest({0}) has CertError.CertErrorCode=0x{1:x}", key, hostContext.ProxyCertError.CertErrorCode);
                            }

                            // Both failure paths end by throwing with the HostContext's connection
                            // error text, which the catch logs and returns through
                            // GenerateJsonResult.
                            throw new BrineLioException(hostContext.TestGatewayConnectionError);
                        }
                        else
                        {
                            if (hostContext.ProxyCertError != null)
                            {
                                // On success with certificate details, the details are copied onto
                                // the entry, its last status becomes the certificate error code,
                                // and the status text is recomputed before saving.
                                gatewayConfig.ProxyCertError = hostContext.ProxyCertError;
                                gatewayConfig.GatewayLastStatus = gatewayConfig.ProxyCertError.CertErrorCode;
                                hostContext.RecomputeGatewayLastStatusStr(gatewayConfig);
                                PrxContext.Current.HttpContext.Session["HOSTSETTINGS"] = hostSettings;

                                // The reply is a status prefix joined to the gateway key: code 0
                                // gives "CERTOK" plus the key, any other code "CERTERR" plus the
                                // key, so a key "1A2B" with an error code yields "CERTERR1A2B".
                                if (hostContext.ProxyCertError.CertErrorCode == 0)
                                {
                                    return this.GenerateJsonResult("CERTOK" + gatewayConfig.GatewayKey);
                                }
                                else
                                {
                                    return this.GenerateJsonResult("CERTERR" + gatewayConfig.GatewayKey);
                                }
                            }
                            else
                            {
                                // A success with no certificate details returns the localized
                                // success message for the browser locale.
                                return this.GenerateJsonResult(LocalizeManager.Localize.LocalizeString("IDS_TEST_CONNECT_SUCCESS", this.BrowserLocale()));
                            }
                        }
                    }
                    else
                    {
                        return this.JsonEmptyResult();
                    }
                }
                else
                {
                    LogManager.PrxLog.WriteWarning("HostsController::CheckGatewayTest::HostDisconnect");
                    return this.GenerateJsonResultError(this.NoHostConnectionError());
                }
            }
            catch (Exception exception)
            {
                LogManager.PrxLog.WriteWarning("HostsController::CheckGatewayTest");
                LogManager.PrxLog.WriteException(exception);
                return this.GenerateJsonResult(exception);
            }
        }
    }
}
