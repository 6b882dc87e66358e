/*
 * Serves the popups and grid calls that edit the Host on Demand settings and the list of
 * additional gateways for the current session's ProxySetting. The gateway actions share a working
 * copy of the gateway list: a compact JSON array string kept in session under
 * "SessionConstants.TMPADDLGATEWAYS". Any read or edit first seeds that copy from
 * HodAdditionalGateways if it is absent, then parses it, changes it and writes it back.
 * UpdateAdditionalGateways copies the working list into the settings object and clears it, and
 * RevertAdditionalGateways only clears it, so the next read starts again from the committed value.
 * UpdateHostonDemandSettings checks the form fields, writes them into the session settings and
 * applies the HostOnDemand group when the user may edit it.
 */
using Kendo.Mvc;
using Kendo.Mvc.Extensions;
using Kendo.Mvc.UI;
using Proxy.Common.Enums;
using static Proxy.Common.Resources.LocalizeManager;
using Proxy.Common.Utils;
using Proxy.Entity.Web;
using Proxy.PrxException;
using Proxy.SDK;
using Proxy.Security;
using BrineLio.Core;
using BrineLio.Models.Misc;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using static BrineLio.Core.LogManager;

namespace BrineLio.Controllers
{
    public partial class ConfigurationController : RefactorController
    {
        #region Hostondemand Settings

        /// <summary>
        /// Returns the working gateway list as a DataSourceResult for the grid, one GatewayConfig
        /// per JSON entry, with the entry's array index as both its ordinal and its key.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult SelectAdditionalGateways()
        {
            try
            {
                // CheckInitialization(true) gates the whole read; when it returns false, a content
                // result built from CheckInitializationFailedError is returned instead of grid
                // data.
                if (CheckInitialization(true))
                {
                    ProxySetting sess_proxysettings = (ProxySetting)PrxContext.Current.HttpContext.Session["GATEWAYSETTINGS"];
                    // A null working copy means no edit is in progress, so the committed
                    // HodAdditionalGateways value is stored as the starting copy. Later edit, move
                    // and remove calls then all act on this same string.
                    string tmpAdditionalGateways = (string)PrxContext.Current.HttpContext.Session["SessionConstants.TMPADDLGATEWAYS"];
                    if (tmpAdditionalGateways == null)
                    {
                        tmpAdditionalGateways = sess_proxysettings.HodAdditionalGateways.Value;
                        PrxContext.Current.HttpContext.Session["SessionConstants.TMPADDLGATEWAYS"] = tmpAdditionalGateways;
                    }

                    List<GatewayConfig> model = new List<GatewayConfig>();

                    Newtonsoft.Json.Linq.JArray jGateways = new Newtonsoft.Json.Linq.JArray();
                    int gatewayCount = 0;

                    // The parser fills jGateways and sets gatewayCount. That count is kept as
                    // totalItems so every row carries the full count in TotalConfigItems.
                    new ProxyJsonUtils().ParseAdditionalGateways(tmpAdditionalGateways, ref jGateways, ref gatewayCount);
                    int totalItems = gatewayCount;
                    // gatewayCount is reset and reused as a running index. The initializer reads
                    // it for GatewayOrdinal before the post-increment in GatewayKey, so both
                    // fields hold the same number. For example, three entries give keys "0", "1"
                    // and "2", each with TotalConfigItems 3.
                    gatewayCount = 0;

                    foreach (Newtonsoft.Json.Linq.JToken gateway in jGateways)
                    {
                        model.Add(new GatewayConfig
                        {
                            GatewayOrdinal = gatewayCount,
                            GatewayKey = gatewayCount++.ToString(),
                            GatewayStationSpecifier = gateway["stationspecifier"].ToString(),
                            GatewayProtocol = gateway["protocol"].ToString(),
                            GatewayConfigsEditable = sess_proxysettings.EditHodSettingPermission,
                            TotalConfigItems = totalItems
                        });
                    }

                    IEnumerable<GatewayConfig> results = (IEnumerable<GatewayConfig>)model;
                    DataSourceResult dsResults = new DataSourceResult();
                    dsResults.Data = results;
                    return Json(dsResults, JsonRequestBehavior.AllowGet);
                }
                else
                {
                    PrxLog.WriteWarning("ConfigurationController::SelectAdditionalGateways::GatewayDisconnect");
                    return GenerateContentResult(CheckInitializationFailedError());
                }
            }
            catch (Exception ex)
            {
                PrxLog.WriteWarning("ConfigurationController::SelectAdditionalGateways::GatewayDisconnect");
                PrxLog.WriteException(ex);
                return GenerateContentResult(ex);
            }
        }

        /// <summary>
        /// Commits the working gateway list into HodAdditionalGateways and clears the working copy.
        /// The AdditionalGateways parameter is not read; only the session copy is committed.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult UpdateAdditionalGateways(string AdditionalGateways)
        {
            try
            {
                if (CheckInitialization(true))
                {
                    ProxySetting sess_proxysettings = (ProxySetting)PrxContext.Current.HttpContext.Session["GATEWAYSETTINGS"];
                    // Without EditHodSettingPermission, nothing is committed and the working copy
                    // stays in session, but the caller still gets an empty success result.
                    if (sess_proxysettings.EditHodSettingPermission)
                    {
                        string tmpAdditionalGateways = (string)PrxContext.Current.HttpContext.Session["SessionConstants.TMPADDLGATEWAYS"];
                        // A null working copy means nothing was edited since the last commit or
                        // revert, so the committed value is left as it is.
                        if (tmpAdditionalGateways != null)
                        {
                            sess_proxysettings.HodAdditionalGateways.Value = tmpAdditionalGateways;
                            // Clearing the key makes the next read reseed from the value just
                            // committed.
                            PrxContext.Current.HttpContext.Session["SessionConstants.TMPADDLGATEWAYS"] = null;
                        }
                    }

                    return JsonEmptyResult();
                }
                else
                {
                    PrxLog.WriteWarning("ConfigurationController::UpdateAdditionalGateways::GatewayDisconnect");
                    return (GenerateJsonResultError(NoHostConnectionError()));
                }
            }
            catch (Exception ex)
            {
                PrxLog.WriteWarning("ConfigurationController::UpdateAdditionalGateways");
                PrxLog.WriteException(ex);
                return (GenerateJsonResult(ex));
            }
        }

        /// <summary>
        /// Builds the edit popup for one gateway. A non-negative key loads that entry from the
        /// working list, and a negative key opens a blank entry for a new gateway.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult EditAdditionalGateway(string key)
        {
            try
            {
                if (CheckInitialization(true))
                {
                    // Create hostsettings object for drop-down list generation
                    ProxyHostPermission permission = new ProxyHostPermission();
                    // A throwaway HostSetting with these two protocol permissions set is built
                    // only to obtain ProtocolItems, the choices for the popup's protocol
                    // drop-down.
                    permission.SupportDropProtocolIPX = true;
                    permission.SupportWebSocketProtocols = true;
                    HostSetting defaultHostSetting = new HostSetting(null, permission, null, null);
                    ViewData["GatewayConnectionProtocolItems"] = defaultHostSetting.ProtocolItems;

                    ProxySetting sess_proxysettings = (ProxySetting)PrxContext.Current.HttpContext.Session["GATEWAYSETTINGS"];
                    string tmpAdditionalGateways = (string)PrxContext.Current.HttpContext.Session["SessionConstants.TMPADDLGATEWAYS"];
                    if (tmpAdditionalGateways == null)
                    {
                        tmpAdditionalGateways = sess_proxysettings.HodAdditionalGateways.Value;
                        PrxContext.Current.HttpContext.Session["SessionConstants.TMPADDLGATEWAYS"] = tmpAdditionalGateways;
                    }

                    Newtonsoft.Json.Linq.JArray jGateways = new Newtonsoft.Json.Linq.JArray();
                    int gatewayCount = 0;
                    new ProxyJsonUtils().ParseAdditionalGateways(tmpAdditionalGateways, ref jGateways, ref gatewayCount);

                    int ordinal = 0;
                    // A key that does not parse as an integer leaves ordinal at 0, so the popup
                    // opens on the first entry.
                    int.TryParse(key, out ordinal);
                    // For an existing entry the model ordinal is the key's index. For a negative
                    // key it falls back to the count set by the parser, which is the index a new
                    // entry will take when UpdateAdditionalGateway appends it.
                    gatewayCount = ordinal >= 0 ? ordinal : gatewayCount;

                    GatewayConfig model = new GatewayConfig();
                    model.GatewayOrdinal = gatewayCount;
                    model.GatewayKey = key;
                    // A new gateway starts with an empty station specifier and "WSS" as its
                    // protocol. An existing one shows its stored values, and a non-negative key
                    // must index an existing entry.
                    model.GatewayStationSpecifier = ordinal >= 0 ? jGateways[ordinal]["stationspecifier"].ToString() :"";
                    model.GatewayProtocol = ordinal >= 0 ? jGateways[ordinal]["protocol"].ToString() : "WSS";
                    // IsHODTemplate is set on every model built here, whether the entry is new or
                    // existing.
                    model.IsHODTemplate = true;
                    return PartialView("~/Views/Controls/Popups/EditAdditionalGateway.ascx", model);
                }
                else
                {
                    PrxLog.WriteWarning("ConfigurationController::EditAdditionalGateway::GatewayDisconnect");
                    LogOffRedirectError = CheckInitializationFailedError();
                    // Both the failed-initialization path and the InvalidSessionStartException
                    // path set LogOffRedirectError and render ErrorDisplay in "logoff" mode. Other
                    // exceptions render the same view with only the exception attached.
                    return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = CheckInitializationFailedError() });
                }
            }
            catch (InvalidSessionStartException)
            {
                PrxLog.WriteWarning("ConfigurationController::EditAdditionalGateway::InvalidSessionStart");
                LogOffRedirectError = SERVERSESSIONERROR;
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = SERVERSESSIONERROR });
            }
            catch (Exception ex)
            {
                PrxLog.WriteWarning("ConfigurationController::EditAdditionalGateway");
                PrxLog.WriteException(ex);
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = ex });
            }
        }

        /// <summary>
        /// Saves one gateway from the edit popup into the working list only. Nothing reaches
        /// HodAdditionalGateways until UpdateAdditionalGateways commits it.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult UpdateAdditionalGateway(string gatewayKey, string ddlProtocol, string txtPort, string txtStationSpecifier)
        {
            try
            {
                if (CheckInitialization(true))
                {
                    ProxySetting sess_proxysettings = (ProxySetting)PrxContext.Current.HttpContext.Session["GATEWAYSETTINGS"];

                    // Users without EditHodSettingPermission get an empty success result and the
                    // working list is not touched.
                    if (sess_proxysettings.EditHodSettingPermission)
                    {
                        string tmpAdditionalGateways = (string)PrxContext.Current.HttpContext.Session["SessionConstants.TMPADDLGATEWAYS"];
                        if (tmpAdditionalGateways == null)
                        {
                            tmpAdditionalGateways = sess_proxysettings.HodAdditionalGateways.Value;
                            PrxContext.Current.HttpContext.Session["SessionConstants.TMPADDLGATEWAYS"] = tmpAdditionalGateways;
                        }

                        Newtonsoft.Json.Linq.JArray jGateways = new Newtonsoft.Json.Linq.JArray();
                        int gatewayCount = 0;

                        new ProxyJsonUtils().ParseAdditionalGateways(tmpAdditionalGateways, ref jGateways, ref gatewayCount);

                        int ordinal = 0;
                        // gatewayKey is the key that EditAdditionalGateway put into the model.
                        // Negative means add, and any other value is taken as an index into the
                        // array.
                        int.TryParse(gatewayKey, out ordinal);

                        // A new entry is appended to the end of the array, so its index equals the
                        // count before the add.
                        if (ordinal < 0) // new gateway
                        {
                            Newtonsoft.Json.Linq.JObject g = Newtonsoft.Json.Linq.JObject.FromObject(new
                            {
                                stationspecifier = txtStationSpecifier,
                                protocol = ddlProtocol + (txtPort != null && txtPort != "" && txtPort != "Standard" ? "|" + txtPort : "")
                            });

                            jGateways.Add(g);
                        }
                        else
                        {
                            // An existing entry is changed in place, which keeps its position in
                            // the list.
                            jGateways[ordinal]["stationspecifier"] = txtStationSpecifier;
                            jGateways[ordinal]["protocol"] = ddlProtocol + (txtPort != null && txtPort != "" && txtPort != "Standard" ? "|" + txtPort : "");
                        }


                        // The array is written back as unindented JSON, the same form the other
                        // actions parse on their next call.
                        PrxContext.Current.HttpContext.Session["SessionConstants.TMPADDLGATEWAYS"] = jGateways.ToString(Newtonsoft.Json.Formatting.None);
                    }

                    return JsonEmptyResult();

                }
                else
                {
                    PrxLog.WriteWarning("ConfigurationController::UpdateAdditionalGateways::GatewayDisconnect");
                    return (GenerateJsonResultError(NoHostConnectionError()));
                }
            }
            catch (Exception ex)
            {
                PrxLog.WriteWarning("ConfigurationController::UpdateAdditionalGateways");
                PrxLog.WriteException(ex);
                return (GenerateJsonResult(ex));
            }
        }

        /// <summary>
        /// Deletes one entry from the working list by index. Unlike the other edit actions, this
        /// one runs without CheckInitialization or a permission check.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult RemoveAdditionalGateway(string key)
        {
            try
            {
                ProxySetting sess_proxysettings = (ProxySetting)PrxContext.Current.HttpContext.Session["GATEWAYSETTINGS"];
                string tmpAdditionalGateways = (string)PrxContext.Current.HttpContext.Session["SessionConstants.TMPADDLGATEWAYS"];
                if (tmpAdditionalGateways == null)
                {
                    tmpAdditionalGateways = sess_proxysettings.HodAdditionalGateways.Value;
                    PrxContext.Current.HttpContext.Session["SessionConstants.TMPADDLGATEWAYS"] = tmpAdditionalGateways;
                }

                Newtonsoft.Json.Linq.JArray jGateways = new Newtonsoft.Json.Linq.JArray();
                int gatewayCount = 0;

                new ProxyJsonUtils().ParseAdditionalGateways(tmpAdditionalGateways, ref jGateways, ref gatewayCount);

                int ordinal = 0;
                int.TryParse(key, out ordinal);

                // A key that does not parse is treated as index 0. An index outside the array
                // throws, and the catch block turns that into a JSON error result.
                var gw = jGateways[ordinal];

                if (gw != null)
                {
                    // Remove detaches the token from its parent array, so every later entry moves
                    // down one index. Grid keys from before the removal no longer line up until
                    // the list is read again.
                    gw.Remove();
                    PrxContext.Current.HttpContext.Session["SessionConstants.TMPADDLGATEWAYS"] = jGateways.ToString(Newtonsoft.Json.Formatting.None);
                }

                return JsonEmptyResult();
            }
            catch (Exception ex)
            {
                PrxLog.WriteWarning("HostsController::RemoveAdditionalGateway");
                PrxLog.WriteException(ex);
                return (GenerateJsonResult(ex));
            }
        }

        /// <summary>
        /// Swaps one entry with its neighbour in the working list. An empty or null direction
        /// returns success without loading anything.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult MoveAdditionalGateway(string key, string direction)
        {
            try
            {
                if (!string.IsNullOrEmpty(direction))
                {
                    ProxySetting sess_proxysettings = (ProxySetting)PrxContext.Current.HttpContext.Session["GATEWAYSETTINGS"];
                    string tmpAdditionalGateways = (string)PrxContext.Current.HttpContext.Session["SessionConstants.TMPADDLGATEWAYS"];
                    if (tmpAdditionalGateways == null)
                    {
                        tmpAdditionalGateways = sess_proxysettings.HodAdditionalGateways.Value;
                        PrxContext.Current.HttpContext.Session["SessionConstants.TMPADDLGATEWAYS"] = tmpAdditionalGateways;
                    }

                    Newtonsoft.Json.Linq.JArray jGateways = new Newtonsoft.Json.Linq.JArray();
                    int gatewayCount = 0;

                    new ProxyJsonUtils().ParseAdditionalGateways(tmpAdditionalGateways, ref jGateways, ref gatewayCount);

                    int ordinal = 0;
                    int.TryParse(key, out ordinal);

                    var gw = jGateways[ordinal];

                    if (gw != null)
                    {
                        // "up" swaps the entry with the one before it, and "down" with the one
                        // after. Any other non-empty direction changes nothing, but the list is
                        // still written back. Both branches also write an "ordinal" property into
                        // the two entries to match their new indexes.
                        if (direction.Equals("up"))
                        {
                            var tgt = jGateways[ordinal - 1];
                            if (tgt != null)
                            {
                                // For example, key "2" with "up" gives the entry at 2 "ordinal" 1
                                // and the entry at 1 "ordinal" 2, and then swaps their places in
                                // the array.
                                gw["ordinal"] = ordinal - 1;
                                tgt["ordinal"] = ordinal;

                                // The tokens are assigned back into the array crosswise, which
                                // swaps their positions. The index read by
                                // SelectAdditionalGateways changes together with the stored
                                // "ordinal" value.
                                jGateways[ordinal - 1] = gw;
                                jGateways[ordinal] = tgt;
                            }
                        }
                        else if (direction.Equals("down"))
                        {
                            var tgt = jGateways[ordinal + 1];
                            if (tgt != null)
                            {
                                tgt["ordinal"] = ordinal;
                                gw["ordinal"] = ordinal + 1;

                                jGateways[ordinal] = tgt;
                                jGateways[ordinal + 1] = gw;
                            }
                        }

                        // The write-back runs whenever the selected entry exists, even if no swap
                        // took place.
                        PrxContext.Current.HttpContext.Session["SessionConstants.TMPADDLGATEWAYS"] = jGateways.ToString(Newtonsoft.Json.Formatting.None);
                    }
                }

                return JsonEmptyResult();
            }
            catch (Exception ex)
            {
                PrxLog.WriteWarning("HostsController::MoveAdditionalGateway");
                PrxLog.WriteException(ex);
                return (GenerateJsonResult(ex));
            }
        }


        /// <summary>
        /// Discards all uncommitted gateway edits by clearing the working copy. The next read,
        /// edit, move or remove reseeds it from HodAdditionalGateways.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult RevertAdditionalGateways()
        {
            try
            {
                if (CheckInitialization(true))
                {
                    PrxContext.Current.HttpContext.Session["SessionConstants.TMPADDLGATEWAYS"] = null;

                    return JsonEmptyResult();
                }
                else
                {
                    PrxLog.WriteWarning("ConfigurationController::RevertAdditionalGateways::GatewayDisconnect");
                    return (GenerateJsonResultError(NoHostConnectionError()));
                }
            }
            catch (Exception ex)
            {
                PrxLog.WriteWarning("ConfigurationController::RevertAdditionalGateways");
                PrxLog.WriteException(ex);
                return (GenerateJsonResult(ex));
            }
        }

        /// <summary>
        /// Renders the Host on Demand settings partial with the session's ProxySetting as its
        /// model. Errors follow the same logoff and ErrorDisplay pattern as EditAdditionalGateway.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult HostonDemandSettingsPopup()
        {
            try
            {
                if (CheckInitialization(true))
                {
                    ProxySetting sess_proxysettings = (ProxySetting)PrxContext.Current.HttpContext.Session["GATEWAYSETTINGS"];
                    return PartialView("~/Views/Controls/Settings/HostonDemandSettings.ascx", sess_proxysettings);
                }
                else
                {
                    PrxLog.WriteWarning("ConfigurationController::HostonDemandSettingsPopup::GatewayDisconnect");
                    LogOffRedirectError = CheckInitializationFailedError();
                    return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = CheckInitializationFailedError() });
                }
            }
            catch (InvalidSessionStartException)
            {
                PrxLog.WriteWarning("ConfigurationController::HostonDemandSettingsPopup::InvalidSessionStart");
                LogOffRedirectError = SERVERSESSIONERROR;
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = SERVERSESSIONERROR });
            }
            catch (Exception ex)
            {
                PrxLog.WriteWarning("ConfigurationController::HostonDemandSettingsPopup");
                PrxLog.WriteException(ex);
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = ex });
            }
        }
        /// <summary>
        /// Checks the posted Host on Demand form, copies the values into the session ProxySetting
        /// and, if allowed, applies them. Each failed check returns a localized JSON error before
        /// any setting is changed.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult UpdateHostonDemandSettings(HODFileDeliveryMode rbHodJsonDeliveryMode, HodContextMode rbHodContextMode,
            string txtHodStationName, HostPermission rbHodPermToConnect, string ddlHodPermToConnectTimeout,
            bool rbHodLockWorkstation, string txtHodTagName, string txtHodTagValue, bool cbIC, bool cbFT,
            bool cbCT, bool cbRM, bool cbRP, bool cbC, bool cbSP, bool cbTM, bool cbSD)
        {
            try
            {
                if (CheckInitialization(true))
                {
                    ProxySetting sess_proxysettings = (ProxySetting)PrxContext.Current.HttpContext.Session["GATEWAYSETTINGS"];

                    // The three free-text fields are decoded before any check, so lengths and
                    // patterns are measured on the decoded text.
                    string txtHodStationName_ = ProxyUtils.DecodeInput(txtHodStationName);
                    string txtHodTagName_ = ProxyUtils.DecodeInput(txtHodTagName);
                    string txtHodTagValue_ = ProxyUtils.DecodeInput(txtHodTagValue);

                    int timeout;
                    // The permission-to-connect timeout must parse as an integer and lie between 0
                    // and 900 inclusive. Both ends of that range are valid values.
                    if (!Int32.TryParse(ddlHodPermToConnectTimeout, out timeout))
                    {
                        return (GenerateJsonResultError(String.Format(Proxy.Common.Resources.LocalizeManager.Localize.LocalizeString("IDS_FMT_NEED_NUMBER", BrowserLocale()),
                            Proxy.Common.Resources.LocalizeManager.Localize.LocalizeString("LBL_CONN_PERM_TIMEOUT", BrowserLocale()))));
                    }
                    if ((timeout < 0) || (timeout > 900))
                    {
                        return (GenerateJsonResultError(String.Format(Proxy.Common.Resources.LocalizeManager.Localize.LocalizeString("IDS_FMT_OUT_OF_RANGE", BrowserLocale()),
                            Proxy.Common.Resources.LocalizeManager.Localize.LocalizeString("LBL_CONN_PERM_TIMEOUT", BrowserLocale()), 0, 900)));
                    }

                    // The tag name is required, so the later checks always run on a non-empty
                    // name.
                    if (string.IsNullOrEmpty(txtHodTagName_))
                        return (GenerateJsonResultError(Proxy.Common.Resources.LocalizeManager.Localize.LocalizeString("IDS_TAG_EMPTY_NAME", BrowserLocale())));

                    if (!string.IsNullOrEmpty(txtHodTagName_))
                        if (txtHodTagName_.Equals("*") || txtHodTagName_.StartsWith("Prx", StringComparison.CurrentCultureIgnoreCase))
                            return (GenerateJsonResultError(String.Format(Proxy.Common.Resources.LocalizeManager.Localize.LocalizeString("IDS_TAG_RESERVED", BrowserLocale()), "*", "Prx")));

                    if (!string.IsNullOrEmpty(txtHodTagName_))
                        if (!System.Text.RegularExpressions.Regex.IsMatch(txtHodTagName_, "^[a-zA-Z0-9_]+$"))
                            return (GenerateJsonResultError(Proxy.Common.Resources.LocalizeManager.Localize.LocalizeString("IDS_TAG_NAME_WRONG_FORMAT", BrowserLocale())));

                    if (!string.IsNullOrEmpty(txtHodTagName_))
                        if (txtHodTagName_.Length > 128)
                            return (GenerateJsonResultError(String.Format(Proxy.Common.Resources.LocalizeManager.Localize.LocalizeString("IDS_FMT_MAX_CHARS", BrowserLocale()),
                                128, "tag name")));

                    if (!string.IsNullOrEmpty(txtHodTagValue_))
                        if (txtHodTagValue_.Length > 1024)
                            return (GenerateJsonResultError(String.Format(Proxy.Common.Resources.LocalizeManager.Localize.LocalizeString("IDS_FMT_MAX_CHARS", BrowserLocale()),
                                1024, "tag value")));

                    // ValidateJsonStringLength gets the delivery mode, the decoded tag and station
                    // texts, the current-user profile id and the custom profile as JSON. When it
                    // returns false, the message names the 1400-character limit for Inline
                    // delivery.
                    if (!ValidateJsonStringLength(rbHodJsonDeliveryMode, txtHodTagName_, txtHodTagValue_, txtHodStationName_,
                                                    sess_proxysettings.HodCurrentUserModeProfile.Value.ProfileId,
                                                    sess_proxysettings.HodCustomProfile.Value.ToJson()))
                    {
                        return (GenerateJsonResultError("Length of HOD settings for Inline delivery exceeds maximum of 1400 characters.  Please select File delivery mode, or make the Host extension tag value shorter."));
                    }

                    // Each checked box ORs one HostServicesEnabled flag into the mask, starting
                    // from no flags. For example, only cbIC and cbFT checked gives
                    // TransferInitiate | FileTransfer.
                    HostServicesEnabled hostServices = 0;
                    if (cbIC) hostServices |= HostServicesEnabled.TransferInitiate;
                    if (cbFT) hostServices |= HostServicesEnabled.FileTransfer;
                    if (cbCT) hostServices |= HostServicesEnabled.ConnectionTracking;
                    if (cbRM) hostServices |= HostServicesEnabled.FormDesignerReadWriteFormat;
                    if (cbRP) hostServices |= HostServicesEnabled.ReadWorkstationProperties;
                    if (cbC) hostServices |= HostServicesEnabled.FormDesignerClearScreen;
                    if (cbSP) hostServices |= HostServicesEnabled.SaveWorkstationProperties;
                    if (cbTM) hostServices |= HostServicesEnabled.SaveEmulationParameter;
                    if (cbSD) hostServices |= HostServicesEnabled.ScriptDispatching;

                    // All values are written into the session settings object only after every
                    // check has passed, so a rejected form never leaves a partial update.
                    sess_proxysettings.HodStationName.Value = txtHodStationName_;
                    sess_proxysettings.HodPermissionToConnect.Value = rbHodPermToConnect;
                    sess_proxysettings.HodPermissionToConnectTimeout.Value = timeout;
                    sess_proxysettings.HodLockWorkstationOnDefault.Value = rbHodLockWorkstation;
                    sess_proxysettings.HodJsonDeliveryMode.Value = rbHodJsonDeliveryMode;
                    // Tag name and value are stored together as one "name=value" string.
                    sess_proxysettings.HodExtensionTag.Value = txtHodTagName_ + "=" + txtHodTagValue_;
                    sess_proxysettings.HodHostServicesEnabled.Value = hostServices;
                    sess_proxysettings.HodContextMode.Value = rbHodContextMode;

                    // The changed object is stored again under "GATEWAYSETTINGS", the same key
                    // that every action in this class reads it from.
                    PrxContext.Current.HttpContext.Session["GATEWAYSETTINGS"] = sess_proxysettings;

                    // Apply Core
                    if (sess_proxysettings.EditHodSettingPermission)
                    {
                        // Only users with EditHodSettingPermission get the HostOnDemand group
                        // applied through ApplyGatewaySettings. For other users, the values
                        // assigned above stay only in the session object.
                        ApplyGatewaySettings(SettingGroup.HostOnDemand);
                    }
                }
                else
                {
                    PrxLog.WriteWarning("ConfigurationController::UpdateHostonDemandSettings::GatewayDisconnect");
                    LogOffRedirectError = CheckInitializationFailedError();
                    return GenerateJsonResultLogoff(CheckInitializationFailedError());
                } return JsonEmptyResult();
            }
            catch (InvalidSessionStartException)
            {
                PrxLog.WriteWarning("ConfigurationController::UpdateHostonDemandSettings::InvalidSessionStart");
                LogOffRedirectError = SERVERSESSIONERROR;
                // An invalid session start ends in a logoff JSON result with SERVERSESSIONERROR.
                // Other exceptions are logged and returned through GenerateJsonResult.
                return GenerateJsonResultLogoff(SERVERSESSIONERROR);
            }
            catch (Exception ex)
            {
                PrxLog.WriteWarning("ConfigurationController::UpdateHostonDemandSettings");
                PrxLog.WriteException(ex);
                return GenerateJsonResult(ex);
            }
        }
        #endregion Hostondemand Settings

        #region AccessInternal Gateways
        /// <summary>
        /// Renders the AccessInternal settings partial with the session ProxySetting. Errors use
        /// the same logoff and ErrorDisplay handling as the Host on Demand popup.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult AccessInternalSettingsPopup()
        {
            try
            {
                if (CheckInitialization(true))
                {
                    ProxySetting sess_proxysettings = (ProxySetting)PrxContext.Current.HttpContext.Session["GATEWAYSETTINGS"];
                    return PartialView("~/Views/Controls/Settings/AccessInternalSettings.ascx", sess_proxysettings);
                }
                else
                {
                    PrxLog.WriteWarning("ConfigurationController::AccessInternalSettingsPopup::GatewayDisconnect");
                    LogOffRedirectError = CheckInitializationFailedError();
                    return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = CheckInitializationFailedError() });
                }
            }
            catch (InvalidSessionStartException)
            {
                PrxLog.WriteWarning("ConfigurationController::AccessInternalSettingsPopup::InvalidSessionStart");
                LogOffRedirectError = SERVERSESSIONERROR;
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = SERVERSESSIONERROR });
            }
            catch (Exception ex)
            {
                PrxLog.WriteWarning("ConfigurationController::AccessInternalSettingsPopup");
                PrxLog.WriteException(ex);
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = ex });
            }
        }

        #endregion
    }
}
