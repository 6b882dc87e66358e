/*
 * Backs the popups and form posts that edit a host's visual-effect and protocol settings, working
 * on one HostSetting object kept in the session under "HOSTSETTINGS". Each action casts that
 * object out of the session, reads or changes it, and the changing actions store it back under the
 * same key. Popup actions return partial views; editing actions return an empty JSON result on
 * success. The address restriction actions keep three strings for TCP and for UDP in step:
 * HostRestrictionsList is what is being edited, and HostRestrictionsListGranted and
 * HostRestrictionsListDenied hold the list for each access mode, so switching mode swaps lists
 * instead of losing one. The #define makes the TRACE symbol defined in this file, so methods
 * marked Conditional("TRACE") are compiled into calls made here.
 */
#define TRACE

using Microsoft.Owin.Security;
using Proxy.Common.Enums;
using Proxy.Common.Resources;
using Proxy.Common.Utils;
using Proxy.Entity.Web;
using BrineLio.Core;
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Web.Mvc;

namespace BrineLio.Controllers
{
    /// <summary>
    /// HostsControler
    /// This Controller contains all the actions corresponding to Hosts Tab.
    /// </summary>
    public partial class HostsController : RefactorController
    {         
        #region HostSettings

        /// <summary>
        /// Update host Visual effect settings
        /// </summary>
        /// <param name="rbManageVEffects">0: Velocity managed; 1: Custom; 2: client managed</param>
        /// <param name="cbAeroGlass"></param>
        /// <param name="cbWallPaper"></param>
        /// <param name="cbMouseEffects"></param>
        /// <param name="cbFontSmoothing"></param>
        /// <param name="cbWindowEffects"></param>
        /// <param name="cbFullDrag"></param>
        /// <param name="cbScreenSaver"></param>
        /// <returns></returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult UpdateHostEffectSettings(int rbManageVEffects,
            bool cbAeroGlass,
            bool cbWallPaper,
            bool cbMouseEffects,
            bool cbFontSmoothing,
            bool cbWindowEffects,
            bool cbFullDrag,
            bool cbScreenSaver,
            string hostSettingsMode)
        {
            // Any exception is logged as a warning plus the exception, and is then returned to the
            // caller as a JSON result built from the exception.
            try
            {
                // Settings are only changed while the host connection is active; otherwise the
                // session is left untouched and a JSON error is returned.
                if (HostConnectionActive())
                {
                    //Update the Host User Settings
                    var localize = LocalizeManager.Localize;
                    // The session object is changed in place, so the other actions in this file
                    // see these edits as soon as it is stored back.
                    HostSetting hs = (HostSetting)PrxContext.Current.HttpContext.Session["HOSTSETTINGS"];
                    // When the host does not support managing visual effects, no field is changed,
                    // but the object is still stored back and ApplyHostSettings still runs for the
                    // VisualEffects group.
                    if (hs.HostPermission.SupportManageVisualEffects)
                    {//Visual Effects settings

                        //Managed Visual Effects radio buttons 
                        if (hs.HostPermission.ManageVisualEffectsEditable)
                            hs.ManageVisualEffects.Value = (ManageVisualEffectsMode)
                                (int.Parse(rbManageVEffects.ToString()));
                        //VisualEffects only mode
                        if (hs.HostPermission.VisualEffectsEditable && rbManageVEffects != 2)
                        {
                            // Skipped when rbManageVEffects is 2, so the stored flags stay as they
                            // were. Otherwise the mask starts at zero and each checked box ORs in
                            // one bit, so the result replaces the old mask. Example: only
                            // cbAeroGlass and cbFontSmoothing true gives AERO_GLASS |
                            // FONT_SMOOTHING, and every other bit is clear.
                            VisualEffectsFlags flags = 0;
                            if (cbAeroGlass)
                                flags |= VisualEffectsFlags.AERO_GLASS;
                            if (cbWallPaper)
                                flags |= VisualEffectsFlags.WALLPAPER;
                            if (cbMouseEffects)
                                flags |= VisualEffectsFlags.MOUSE_EFFECT;
                            if (cbFontSmoothing)
                                flags |= VisualEffectsFlags.FONT_SMOOTHING;
                            if (cbWindowEffects)
                                flags |= VisualEffectsFlags.WINDOW_EFFECTS;
                            if (cbFullDrag)
                                flags |= VisualEffectsFlags.FULL_WINDOW_DRAG;
                            if (cbScreenSaver)
                                flags |= VisualEffectsFlags.SCREENSAVER;
                            // Assigns the whole mask, so a box left unchecked clears a bit that
                            // was set before.
                            hs.VisualEffects.Value = flags;
                        }
                    }
                    // Stores the object back before ApplyHostSettings runs, so the session holds
                    // the new values when the VisualEffects group is applied.
                    PrxContext.Current.HttpContext.Session["HOSTSETTINGS"] = hs;
                    //Apply the Host Settings changes
                    ApplyHostSettings(HostSettingGroup.VisualEffects, hostSettingsMode);
                    // An empty JSON result is the success reply; the client gets no settings data
                    // back.
                    return JsonEmptyResult();
                }
                else
                {
                    // With no host connection, a warning is logged and a JSON error carrying the
                    // no-connection message is returned.
                    LogManager.PrxLog.WriteWarning("HostsController::UpdateHostEffectSettings::HostDisconnect");
                    return GenerateJsonResultError(NoHostConnectionError());
                }
            }
            catch (Exception e)
            {
                // Exceptions from the permission checks, the enum cast or ApplyHostSettings all
                // end here.
                LogManager.PrxLog.WriteWarning("HostsController::UpdateHostEffectSettings");
                LogManager.PrxLog.WriteException(e);
                // The exception becomes the JSON response, so the client gets an error result
                // instead of a server error page.
                return GenerateJsonResult(e);
            }
        }

        /// <summary>
        /// Show the protocol settings for Host Settings.
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ProtocolSettingsPopup()
        {
            // Exceptions here, including during the view lookup, are logged and returned as JSON,
            // while success returns HTML.
            try
            {
                // The popup is only rendered while the host connection is active.
                if (HostConnectionActive())
                {
                    // The view gets the session HostSetting as its model, so it shows whatever
                    // edits earlier actions in this session have stored.
                    return PartialView("~/Views/Controls/HostSettings/ProtocolSettings.ascx", (HostSetting)PrxContext.Current.HttpContext.Session["HOSTSETTINGS"]);
                }
                else
                {
                    // Disconnected callers get a JSON error, not the error popup used by the
                    // network actions below.
                    LogManager.PrxLog.WriteWarning("HostsController::ProtocolSettingsPopup::HostDisconnect");
                    return GenerateJsonResultError(NoHostConnectionError());
                }
            }
            catch (Exception e)
            {
                // Same logging pattern as the other actions: a warning naming the action, then the
                // exception.
                LogManager.PrxLog.WriteWarning("HostsController::ProtocolSettingsPopup");
                LogManager.PrxLog.WriteException(e);
                return GenerateJsonResult(e);
            }
        }

        /// <summary>
        /// Actions on select network popup
        /// </summary>
        /// <param name="index">Index in the Network Restriction List</param>
        /// <param name="op">Insert or Modify</param>
        /// <param name="networkValue">section of the list that needs to be modified</param>
        /// <param name="target">The NetworkTarget</param>
        /// <returns></returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult SelectNetworkPopUp(int index, string op, string networkValue, int target)
        {
            try
            {
                // Decoded before any check, so validation and the ViewData values below work on
                // the decoded text.
                networkValue = ProxyUtils.DecodeInput(networkValue);

                NetworkTarget networkTarget;
                // The numeric target goes through its string form to become a NetworkTarget; if
                // that fails, the request is answered with the log-off error view.
                if (!Enum.TryParse(target.ToString(), out networkTarget))
                {
                    LogManager.PrxLog.WriteWarning("HostsController::SelectNetworkPopUp::SelectNetworkPopUp - Invalid Network target:{0} value passed.", target);
                    // Sets LogOffRedirectError and marks the error view with ViewMode "logoff",
                    // which is how every input-validation failure in this file reports itself.
                    LogOffRedirectError = UNEXPECTEDERROR;
                    var errorData = new Models.Misc.ErrorData() { ExceptionToReport = null, ViewMode = "logoff", Message = UNEXPECTEDERROR };
                    return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", errorData);
                }

                // Only the exact, case-sensitive strings "insert" and "update" pass. A null op
                // throws here and is caught below, which renders the error popup with the
                // exception.
                if (!op.Equals("insert") && !op.Equals("update"))
                {
                    LogManager.PrxLog.WriteWarning("HostsController::SelectNetworkPopUp::SelectNetworkPopUp - Invalid op:{0} value passed.", op);
                    LogOffRedirectError = UNEXPECTEDERROR;
                    var errorData = new Models.Misc.ErrorData() { ExceptionToReport = null, ViewMode = "logoff", Message = UNEXPECTEDERROR };
                    return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", errorData);
                }

                // An empty or null networkValue is allowed, so a new entry can start from nothing.
                // A non-empty one must pass ValidateNetworksValue.
                if (!string.IsNullOrEmpty(networkValue) && !ProxyUtils.ValidateNetworksValue(networkValue))
                {
                    LogManager.PrxLog.WriteWarning("HostsController::SelectNetworkPopUp::SelectNetworkPopUp - Invalid NetworkValue:{0} value passed.", networkValue);
                    LogOffRedirectError = UNEXPECTEDERROR;
                    var errorData = new Models.Misc.ErrorData() { ExceptionToReport = null, ViewMode = "logoff", Message = UNEXPECTEDERROR };
                    return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", errorData);
                }


                // Inputs are validated before the connection is checked, so bad input gets the
                // log-off error even when the host is disconnected.
                if (HostConnectionActive())
                {

                    // The decoded value is encoded again before it goes to ViewData, where the
                    // view can post it back to OnNetworkTypeChange or UpdateNetworkItem.
                    ViewData["NetworkValue"] = ProxyUtils.EncodeString(networkValue);
                    // Uses the integer value of the parsed enum, so the view posts back the same
                    // number it was given.
                    ViewData["NetworkTarget"] = ProxyUtils.EncodeString(((int)networkTarget).ToString());

                    if (op.Equals("insert"))
                    {
                        // Inserting starts from a blank single-address IPv4 entry at index 0 with
                        // empty address and mask and no count or IPv6 mask. The user then picks
                        // the real type through OnNetworkTypeChange.
                        NetworkItem networkItem = new NetworkItem
                        {
                            Index = 0,
                            Count = null,
                            IPV6Mask = null,
                            IPVMask = "",
                            IpAddress = "",
                            NetworkItemType = NetworkItemType.IPV4_RESTR_UI_TYPE_SINGLE,
                            NetworkTarget = networkTarget
                        };

                        // The full ManageRange view is returned, while type changes later return
                        // only the ManageRangeForm part.
                        return PartialView("~/Views/Controls/HostSettings/ManageRange.ascx", networkItem);
                    }
                    else if (op.Equals("update"))
                    {

                        // For update, the entry is rebuilt from the posted index and value by
                        // ParseNetworkItem, so the form opens with the existing entry's fields.
                        return PartialView("~/Views/Controls/HostSettings/ManageRange.ascx",
                            NetworkItem.ParseNetworkItem(index, networkValue, networkTarget));
                    }
                    else
                    {
                        return JsonEmptyResult();
                    }
                }
                else
                {
                    LogManager.PrxLog.WriteWarning("HostsController::SelectNetworkPopUp::HostDisconnect");
                    // A lost connection is shown in the error popup without ViewMode "logoff", so
                    // this case is not treated as a log-off like the bad-input cases.
                    return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx",
                        new Models.Misc.ErrorData() { ExceptionToReport = null, Message = NoHostConnectionError() });
                }
            }
            catch (Exception e)
            {
                // Any exception, including a null op or a parsing failure, is logged and then
                // shown in the error popup.
                LogManager.PrxLog.WriteWarning("HostsController::SelectNetworkPopUp");
                LogManager.PrxLog.WriteException(e);
                // The error is returned as a partial view, like the success path, and carries the
                // exception for display.
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new Models.Misc.ErrorData() { ExceptionToReport = e });
            }
        }

        /// <summary>
        /// OnNetworkType change
        /// </summary>
        /// <param name="selectedType"></param>
        /// <param name="index"></param>
        /// <param name="networkValue"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult OnNetworkTypeChange(int selectedType, int index, string networkValue, int target)
        {
            // The value is decoded first, as in SelectNetworkPopUp, so the checks below see the
            // same text.
            networkValue = ProxyUtils.DecodeInput(networkValue);

            NetworkItemType networkItemType;
            // selectedType is the network item type picked in the form; it becomes a
            // NetworkItemType through its string form.
            if (!Enum.TryParse(selectedType.ToString(), out networkItemType))
            {
                LogManager.PrxLog.WriteWarning("HostsController::OnNetworkTypeChange::OnNetworkTypeChange - Invalid Network item type:{0} value passed.", selectedType);
                LogOffRedirectError = UNEXPECTEDERROR;
                var errorData = new Models.Misc.ErrorData() { ExceptionToReport = null, ViewMode = "logoff", Message = UNEXPECTEDERROR };
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", errorData);
            }

            // The target is converted the same way as in SelectNetworkPopUp, and a failure gives
            // the same log-off error view.
            NetworkTarget networkTarget;
            if (!Enum.TryParse(target.ToString(), out networkTarget))
            {
                LogManager.PrxLog.WriteWarning("HostsController::OnNetworkTypeChange::OnNetworkTypeChange - Invalid Network target:{0} value passed.", target);
                LogOffRedirectError = UNEXPECTEDERROR;
                var errorData = new Models.Misc.ErrorData() { ExceptionToReport = null, ViewMode = "logoff", Message = UNEXPECTEDERROR };
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", errorData);
            }

            // As in SelectNetworkPopUp, an empty value passes and a non-empty one must pass
            // ValidateNetworksValue.
            if (!string.IsNullOrEmpty(networkValue) && !ProxyUtils.ValidateNetworksValue(networkValue))
            {
                LogManager.PrxLog.WriteWarning("HostsController::OnNetworkTypeChange::OnNetworkTypeChange - Invalid NetworkValue:{0} value passed.", networkValue);
                LogOffRedirectError = UNEXPECTEDERROR;
                var errorData = new Models.Misc.ErrorData() { ExceptionToReport = null, ViewMode = "logoff", Message = UNEXPECTEDERROR };
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", errorData);
            }

            // The same two ViewData entries are set again, so the re-rendered form can keep
            // posting the original value and target.
            ViewData["NetworkValue"] = ProxyUtils.EncodeString(networkValue);
            // Encodes the raw posted integer, which gives the same text as the parsed enum's
            // integer value used in SelectNetworkPopUp.
            ViewData["NetworkTarget"] = ProxyUtils.EncodeString(target.ToString());
            // The entry is rebuilt from the posted value and then only its type is replaced. The
            // form therefore re-renders the same entry with the newly chosen type, and fields left
            // blank for the previous type stay blank.
            NetworkItem networkItem = NetworkItem.ParseNetworkItem(index, networkValue, networkTarget);
            networkItem.NetworkItemType = networkItemType;

            // Only the inner form part is returned, so the client can replace the form area
            // without reloading the whole popup.
            return PartialView("~/Views/Controls/HostSettings/ManageRangeForm.ascx", networkItem);
        }

        /// <summary>
        /// ModifyNetworkRange
        /// </summary>
        /// <param name="op"></param>
        /// <param name="index"></param>
        /// <param name="networkValue"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ModifyNetworkRange(string op, int index, string networkValue, int target)
        {
            try
            {
                // The value is decoded before it is compared with the stored entries below, so it
                // must match them in decoded form.
                networkValue = ProxyUtils.DecodeInput(networkValue);

                NetworkTarget networkTarget;
                // A target that cannot be parsed falls back to OTHER, which matches neither branch
                // below, so the request changes nothing and still returns an empty JSON result.
                if (!Enum.TryParse(target.ToString(), out networkTarget))
                {
                    networkTarget = NetworkTarget.OTHER;
                }

                // No host connection check is made here; the session object is read directly.
                HostSetting hs = (HostSetting)PrxContext.Current.HttpContext.Session["HOSTSETTINGS"];

                StringBuilder networkValues = new StringBuilder();

                // Only op "delete" does anything for TCP or UDP; any other op leaves the session
                // unchanged and still reports success.
                if (networkTarget == NetworkTarget.TCP)
                {
                    if (op.Equals("delete"))
                    {
                        // The dictionary maps each entry's index to its text; the index is the one
                        // the client posts.
                        Dictionary<int, string> _hostRestrictionsEnumerator = hs.TCPProtocol.Value.HostRestrictionsEnumerator;

                        if (_hostRestrictionsEnumerator.ContainsKey(index) && _hostRestrictionsEnumerator[index].Equals(networkValue))
                        {
                            _hostRestrictionsEnumerator.Remove(index);
                        }

                        // The remaining entries are joined with a trailing comma each, in the
                        // dictionary's enumeration order.
                        foreach (string value in _hostRestrictionsEnumerator.Values)
                        {
                            networkValues.Append(value + ",");
                        }

                        AccessMode _hostAccessMode = hs.TCPProtocol.Value.HostRestriction.AccessMode;
                        string _hostRestrictions = networkValues.ToString().TrimEnd(new char[] { ',' });
                        // The rebuilt list becomes the current list and is also copied into the
                        // backup for the current access mode. That keeps
                        // OnAddressRestrictionTypeChange from swapping an older list back in.
                        hs.TCPProtocol.Value.HostRestrictionsList = _hostRestrictions;
                        if (_hostAccessMode == AccessMode.GRANT)
                        {
                            hs.TCPProtocol.Value.HostRestrictionsListGranted = _hostRestrictions;
                        }
                        else
                        {
                            hs.TCPProtocol.Value.HostRestrictionsListDenied = _hostRestrictions;
                        }
                        // The session object is stored back so later actions see the deletion.
                        PrxContext.Current.HttpContext.Session["HOSTSETTINGS"] = hs;
                    }
                }
                else if (networkTarget == NetworkTarget.UDP)
                {
                    if (op.Equals("delete"))
                    {
                        // Same steps as the TCP branch, applied to the UDP protocol's entries and
                        // lists.
                        Dictionary<int, string> _hostRestrictionsEnumerator = hs.UDPProtocol.Value.HostRestrictionsEnumerator;

                        // The same rule applies: both the index and the stored text must match
                        // before anything is removed.
                        if (_hostRestrictionsEnumerator.ContainsKey(index) && _hostRestrictionsEnumerator[index].Equals(networkValue))
                        {
                            _hostRestrictionsEnumerator.Remove(index);
                        }

                        foreach (string value in _hostRestrictionsEnumerator.Values)
                        {
                            networkValues.Append(value + ",");
                        }

                        // The access mode decides which UDP backup list receives the rebuilt
                        // string.
                        AccessMode _hostAccessMode = hs.UDPProtocol.Value.HostRestriction.AccessMode;
                        string _hostRestrictions = networkValues.ToString().TrimEnd(new char[] { ',' });
                        hs.UDPProtocol.Value.HostRestrictionsList = _hostRestrictions;
                        if (_hostAccessMode == AccessMode.GRANT)
                        {
                            hs.UDPProtocol.Value.HostRestrictionsListGranted = _hostRestrictions;
                        }
                        else
                        {
                            hs.UDPProtocol.Value.HostRestrictionsListDenied = _hostRestrictions;
                        }
                        // The UDP edit is stored back into the session.
                        PrxContext.Current.HttpContext.Session["HOSTSETTINGS"] = hs;
                    }

                }
                // Reached for every target and op that did not throw, so success is reported even
                // when nothing changed.
                return JsonEmptyResult();
            }
            catch (Exception e)
            {
                LogManager.PrxLog.WriteWarning("HostsController::ModifyNetworkRange");
                LogManager.PrxLog.WriteException(e);
                return GenerateJsonResult(e);
            }
        }

        /// <summary>
        /// UpdateNetworkItem
        /// </summary>
        /// <param name="index"></param>
        /// <param name="networkValue"></param>
        /// <param name="target"></param>
        /// <param name="netType"></param>
        /// <param name="txtIpv4Mask"></param>
        /// <param name="txtIpAddress"></param>
        /// <param name="ipv6MaskVal"></param>
        /// <param name="ipv4CountVal"></param>
        /// <returns></returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult UpdateNetworkItem(int index, string networkValue, int target, string netType, string txtIpv4Mask, string txtIpAddress, string ipv6MaskVal, string ipv4CountVal)
        {
            try
            {
                NetworkTarget networkTarget;
                // As in ModifyNetworkRange, an unparsable target becomes OTHER, and the item is
                // then validated but stored in neither protocol.
                if (!Enum.TryParse(target.ToString(), out networkTarget))
                {
                    networkTarget = NetworkTarget.OTHER;
                }

                // Starts at 0 so that a null netType still gives ValidateNetworkAddressInput a
                // type value.
                NetworkItemType networkItemType = 0;
                // Address and mask are decoded before validation; the other posted strings are
                // passed on as received.
                txtIpAddress = ProxyUtils.DecodeInput(txtIpAddress);
                txtIpv4Mask = ProxyUtils.DecodeInput(txtIpv4Mask);

                // A non-empty address must be a valid IPv4 or IPv6 address, or the localized
                // IDS_FMT_IP_ADDRESS message is returned as a JSON error. An empty address passes
                // through to ValidateNetworkAddressInput.
                if (!string.IsNullOrEmpty(txtIpAddress) && !ProxyUtils.IsValidIPV4Address(txtIpAddress) && !ProxyUtils.IsValidIPV6Address(txtIpAddress))
                {
                    return GenerateJsonResultError(LocalizeManager.Localize.LocalizeString("IDS_FMT_IP_ADDRESS", BrowserLocale()));
                }

                string networkItem = string.Empty;

                if (netType != null)
                {
                    // A non-numeric netType makes int.Parse throw; the outer catch logs it and
                    // returns it as JSON.
                    networkItemType = (NetworkItemType)(int.Parse(netType));
                }

                // Validation failures are caught here and returned as JSON without being logged,
                // unlike failures in the rest of the method.
                try
                {
                    // The returned string is the new entry's text, and GenerateRestrictionList
                    // places it into the list.
                    networkItem = ValidateNetworkAddressInput(networkItemType, txtIpv4Mask, txtIpAddress, ipv6MaskVal, ipv4CountVal);
                }
                catch (Exception ex)
                {
                    return GenerateJsonResult(ex);
                }

                // Nothing in the session has been touched up to this point, so an invalid entry
                // leaves the stored settings as they were.
                HostSetting hs = (HostSetting)PrxContext.Current.HttpContext.Session["HOSTSETTINGS"];

                if (networkTarget == NetworkTarget.TCP)
                {
                    AccessMode _hostAccessMode = hs.TCPProtocol.Value.HostRestriction.AccessMode;
                    // GenerateRestrictionList gets the index, the protocol's current entries, the
                    // old value and the new entry text, and returns the full comma-joined list
                    // string.
                    string _hostRestrictions = GenerateRestrictionList(index, hs.TCPProtocol.Value.HostRestrictionsEnumerator, networkValue, networkItem);
                    // As in ModifyNetworkRange, the new list becomes the current list and is
                    // copied into the backup for the current access mode.
                    hs.TCPProtocol.Value.HostRestrictionsList = _hostRestrictions;
                    if (_hostAccessMode == AccessMode.GRANT)
                    {
                        hs.TCPProtocol.Value.HostRestrictionsListGranted = _hostRestrictions;
                    }
                    else
                    {
                        hs.TCPProtocol.Value.HostRestrictionsListDenied = _hostRestrictions;
                    }
                }
                else if (networkTarget == NetworkTarget.UDP)
                {
                    AccessMode _hostAccessMode = hs.UDPProtocol.Value.HostRestriction.AccessMode;
                    // The UDP path repeats the TCP steps using the UDP protocol's entries and
                    // access mode.
                    string _hostRestrictions = GenerateRestrictionList(index, hs.UDPProtocol.Value.HostRestrictionsEnumerator, networkValue, networkItem);
                    hs.UDPProtocol.Value.HostRestrictionsList = _hostRestrictions;
                    if (_hostAccessMode == AccessMode.GRANT)
                    {
                        hs.UDPProtocol.Value.HostRestrictionsListGranted = _hostRestrictions;
                    }
                    else
                    {
                        hs.UDPProtocol.Value.HostRestrictionsListDenied = _hostRestrictions;
                    }
                }
                // ClearDisplay is called on the whole object before it is stored back, so this
                // runs after either protocol branch.
                hs.ClearDisplay();
                // The session object is stored back so the next restriction popup shows the
                // updated list.
                PrxContext.Current.HttpContext.Session["HOSTSETTINGS"] = hs;
                return JsonEmptyResult();
            }
            catch (Exception e)
            {
                LogManager.PrxLog.WriteWarning("HostsController::UpdateNetworkItem");
                LogManager.PrxLog.WriteException(e);
                return GenerateJsonResult(e);
            }
        }

        /// <summary>
        /// Address Restriction Popup
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult AddressRestrictionPopup(int target)
        {
            try
            {
                NetworkTarget networkTarget;
                // The target is parsed the same way as in the other actions, and a failure returns
                // the log-off error view.
                if (!Enum.TryParse(target.ToString(), out networkTarget))
                {
                    LogManager.PrxLog.WriteWarning("HostsController::AddressRestrictionPopup - Invalid Network target:{0} value passed.", target);
                    LogOffRedirectError = UNEXPECTEDERROR;
                    var errorData = new Models.Misc.ErrorData() { ExceptionToReport = null, ViewMode = "logoff", Message = UNEXPECTEDERROR };
                    return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", errorData);
                }
                // The popup is only built while the host connection is active; otherwise the error
                // popup shows the no-connection message.
                if (HostConnectionActive())
                {
                    // Stays null when the target is neither TCP nor UDP, so the view then gets a
                    // null model.
                    AddressRestriction addressRestriction = null;
                    HostSetting hs = (HostSetting)PrxContext.Current.HttpContext.Session["HOSTSETTINGS"];
                    if (networkTarget == NetworkTarget.TCP)
                    {
                        // The restriction object taken from the session is given its target and a
                        // localized protocol label before rendering. The view can then post the
                        // target back and show a caption in the browser's language.
                        addressRestriction = hs.TCPProtocol.Value.HostRestriction;
                        addressRestriction.NetworkTarget = networkTarget;
                        addressRestriction.Protocol = LocalizeManager.Localize.LocalizeString("IDS_TCP_ADDRESS", BrowserLocale());
                    }
                    else if (networkTarget == NetworkTarget.UDP)
                    {
                        // The UDP branch fills the same two fields, using the UDP label.
                        addressRestriction = hs.UDPProtocol.Value.HostRestriction;
                        addressRestriction.NetworkTarget = networkTarget;
                        addressRestriction.Protocol = LocalizeManager.Localize.LocalizeString("IDS_UDP_ADDRESS", BrowserLocale());
                    }
                    // The full Restrictions popup is returned here; type changes later return only
                    // RestrictionsForm.
                    return PartialView("~/Views/Controls/HostSettings/Restrictions.ascx", addressRestriction);
                }
                else
                {
                    LogManager.PrxLog.WriteWarning("HostsController::AddressRestrictionPopup::HostDisconnect");
                    return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx",
                        new Models.Misc.ErrorData() { ExceptionToReport = null, Message = NoHostConnectionError() });
                }
            }
            catch (Exception e)
            {
                // Exceptions are shown in the error popup with the exception attached.
                LogManager.PrxLog.WriteWarning("HostsController::AddressRestrictionPopup");
                LogManager.PrxLog.WriteException(e);
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new Models.Misc.ErrorData() { ExceptionToReport = e });
            }
        }

        /// <summary>
        /// On AddressRestrictionType Change
        /// </summary>
        /// <param name="selectedType"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult OnAddressRestrictionTypeChange(int? selectedType, int target)
        {
            try
            {
                NetworkTarget networkTarget;
                // The target is checked before any session access, and a failure returns the
                // log-off error view.
                if (!Enum.TryParse(target.ToString(), out networkTarget))
                {
                    LogManager.PrxLog.WriteWarning("HostsController::OnAddressRestrictionTypeChange - Invalid Network target:{0} value passed.", target);
                    LogOffRedirectError = UNEXPECTEDERROR;
                    var errorData = new Models.Misc.ErrorData() { ExceptionToReport = null, ViewMode = "logoff", Message = UNEXPECTEDERROR };
                    return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", errorData);
                }

                // No host connection check is made here; the session object is read directly.
                HostSetting hs = (HostSetting)PrxContext.Current.HttpContext.Session["HOSTSETTINGS"];

                // A null selectedType skips the mode switch, so the form is only re-rendered from
                // the stored settings.
                if (selectedType.HasValue)
                {
                    AccessMode accessMode;
                    // The nullable value's string form is parsed as an AccessMode; a failure gets
                    // the log-off error view.
                    if (!Enum.TryParse(selectedType.ToString(), out accessMode))
                    {
                        LogManager.PrxLog.WriteWarning("HostsController::OnAddressRestrictionTypeChange - Invalid Network item type:{0} value passed.", selectedType);
                        LogOffRedirectError = UNEXPECTEDERROR;
                        var errorData = new Models.Misc.ErrorData() { ExceptionToReport = null, ViewMode = "logoff", Message = UNEXPECTEDERROR };
                        return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", errorData);
                    }

                    if (networkTarget == NetworkTarget.TCP)
                    {
                        if (accessMode == AccessMode.DENY)
                        {
                            hs.TCPProtocol.Value.HostRestrictionsListGranted = hs.TCPProtocol.Value.HostRestrictionsList;
                            hs.TCPProtocol.Value.HostRestrictionsList = hs.TCPProtocol.Value.HostRestrictionsListDenied;
                        }
                        else if (accessMode == AccessMode.GRANT)
                        {
                            hs.TCPProtocol.Value.HostRestrictionsListDenied = hs.TCPProtocol.Value.HostRestrictionsList;
                            hs.TCPProtocol.Value.HostRestrictionsList = hs.TCPProtocol.Value.HostRestrictionsListGranted;
                        }


                        // The mode is stored after the swap, so later edits by ModifyNetworkRange
                        // and UpdateNetworkItem copy into the backup matching the new mode.
                        hs.TCPProtocol.Value.HostAccessMode = accessMode;
                    }
                    else if (networkTarget == NetworkTarget.UDP)
                    {
                        // UDP repeats the same swap on its own three lists.
                        if (accessMode == AccessMode.DENY)
                        {
                            hs.UDPProtocol.Value.HostRestrictionsListGranted = hs.UDPProtocol.Value.HostRestrictionsList;
                            hs.UDPProtocol.Value.HostRestrictionsList = hs.UDPProtocol.Value.HostRestrictionsListDenied;
                        }
                        else if (accessMode == AccessMode.GRANT)
                        {
                            hs.UDPProtocol.Value.HostRestrictionsListDenied = hs.UDPProtocol.Value.HostRestrictionsList;
                            hs.UDPProtocol.Value.HostRestrictionsList = hs.UDPProtocol.Value.HostRestrictionsListGranted;
                        }
                        // The UDP mode is stored after the swap, as for TCP.
                        hs.UDPProtocol.Value.HostAccessMode = accessMode;
                    }
                }

                // The view model is built the same way as in AddressRestrictionPopup, so the
                // re-rendered form shows the swapped list.
                AddressRestriction addressRestriction = null;
                if (networkTarget == NetworkTarget.TCP)
                {
                    addressRestriction = hs.TCPProtocol.Value.HostRestriction;
                    addressRestriction.NetworkTarget = networkTarget;
                    addressRestriction.Protocol = LocalizeManager.Localize.LocalizeString("IDS_TCP_ADDRESS", BrowserLocale());

                }
                else if (networkTarget == NetworkTarget.UDP)
                {
                    addressRestriction = hs.UDPProtocol.Value.HostRestriction;
                    addressRestriction.NetworkTarget = networkTarget;
                    addressRestriction.Protocol = LocalizeManager.Localize.LocalizeString("IDS_UDP_ADDRESS", BrowserLocale());
                }

                // Stored back so the swapped lists and the new mode persist until the popup is
                // saved or cancelled.
                PrxContext.Current.HttpContext.Session["HOSTSETTINGS"] = hs;

                // Only the inner form is returned, for replacement within the open popup.
                return PartialView("~/Views/Controls/HostSettings/RestrictionsForm.ascx", addressRestriction);
            }
            catch (Exception e)
            {
                LogManager.PrxLog.WriteWarning("HostsController::AddressRestrictionPopup");
                LogManager.PrxLog.WriteException(e);
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new Models.Misc.ErrorData() { ExceptionToReport = e });
            }
        }

        /// <summary>
        /// UpdateAddressRestriction
        /// </summary>
        /// <param name="target"></param>
        /// <param name="netRstType"></param>
        /// <returns></returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult UpdateAddressRestriction(string target, string netRstType)
        {
            try
            {
                if (HostConnectionActive())
                {
                    // The posted values are plain strings here, unlike the int parameters of the
                    // other actions.
                    HostSetting hs = (HostSetting)PrxContext.Current.HttpContext.Session["HOSTSETTINGS"];

                    // Left at 0 when target is empty, and 0 is then compared with TCP and UDP like
                    // any other value.
                    NetworkTarget networkTarget = 0;

                    if (!string.IsNullOrEmpty(target))
                    {
                        // A non-numeric target makes int.Parse throw, and the exception is
                        // returned as JSON. The cast itself accepts any integer.
                        networkTarget = (NetworkTarget)(int.Parse(target));
                    }

                    if (networkTarget == NetworkTarget.TCP)
                    {
                        // Only the access mode is stored here; the list itself was already updated
                        // in the session by the earlier actions. A null or non-numeric netRstType
                        // throws and is returned as JSON.
                        hs.TCPProtocol.Value.HostAccessMode = (AccessMode)(int.Parse(netRstType));
                    }
                    else if (networkTarget == NetworkTarget.UDP)
                    {
                        hs.UDPProtocol.Value.HostAccessMode = (AccessMode)(int.Parse(netRstType));
                    }

                    // Storing the object back keeps the chosen mode for the protocol.
                    PrxContext.Current.HttpContext.Session["HOSTSETTINGS"] = hs;
                    return JsonEmptyResult();
                }
                else
                {
                    LogManager.PrxLog.WriteWarning("HostsController::UpdateAddressRestriction::HostDisconnect");
                    return GenerateJsonResultError(NoHostConnectionError());
                }
            }
            catch (Exception e)
            {
                LogManager.PrxLog.WriteWarning("HostsController::UpdateAddressRestriction");
                LogManager.PrxLog.WriteException(e);
                return GenerateJsonResult(e);
            }
        }

        /// <summary>
        /// CancelAddressRestriction
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult CancelAddressRestriction(int target)
        {
            try
            {
                // Cancelling also requires an active host connection; otherwise a JSON error is
                // returned.
                if (HostConnectionActive())
                {
                    HostSetting hs = (HostSetting)PrxContext.Current.HttpContext.Session["HOSTSETTINGS"];
                    NetworkTarget networkTarget;
                    // An unparsable target falls back to OTHER, which matches neither branch, so
                    // nothing is restored.
                    if (!Enum.TryParse(target.ToString(), out networkTarget))
                    {
                        networkTarget = NetworkTarget.OTHER;
                    }

                    if (networkTarget == NetworkTarget.TCP)
                    {
                        // Restores the current list and access mode from their Orig copies,
                        // undoing swaps and edits made while the popup was open. The granted and
                        // denied backup lists are not changed here.
                        hs.TCPProtocol.Value.HostRestrictionsList = hs.TCPProtocol.Value.HostRestrictionsListOrig;
                        hs.TCPProtocol.Value.HostAccessMode = hs.TCPProtocol.Value.HostAccessModeOrig;
                    }
                    if (networkTarget == NetworkTarget.UDP)
                    {
                        // The UDP list and mode are restored the same way from their Orig values.
                        hs.UDPProtocol.Value.HostRestrictionsList = hs.UDPProtocol.Value.HostRestrictionsListOrig;
                        hs.UDPProtocol.Value.HostAccessMode = hs.UDPProtocol.Value.HostAccessModeOrig;
                    }

                    // The restored values are stored back into the session.
                    PrxContext.Current.HttpContext.Session["HOSTSETTINGS"] = hs;

                    return JsonEmptyResult();
                }
                else
                {
                    LogManager.PrxLog.WriteWarning("HostsController::CancelAddressRestriction::HostDisconnect");
                    return GenerateJsonResultError(NoHostConnectionError());
                }
            }
            catch (Exception e)
            {
                LogManager.PrxLog.WriteWarning("HostsController::CancelAddressRestriction");
                LogManager.PrxLog.WriteException(e);
                return GenerateJsonResult(e);
            }
        }

        /// <summary>
        /// SelectCipherPopUp
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult SelectCipherPopUp(string target)
        {
            try
            {
                // Only the exact string "Host" is accepted. Any other value gets the log-off error
                // view, and a null target throws and ends in the catch below.
                if (!target.Equals("Host"))
                {
                    //reportError
                    LogManager.PrxLog.WriteWarning("HostsController::SelectCipherPopUp -  - Invalid Network target:{0} value passed.", target);
                    LogOffRedirectError = UNEXPECTEDERROR;
                    var errorData = new Models.Misc.ErrorData() { ExceptionToReport = null, ViewMode = "logoff", Message = UNEXPECTEDERROR };
                    return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", errorData);
                }

                // The cipher popup is only rendered while the host connection is active.
                if (HostConnectionActive())
                {
                    // The checked target is encoded into ViewData so the cipher view can post it
                    // back.
                    ViewData["CipherTarget"] = ProxyUtils.EncodeString(target);
                    // The view gets the whole session HostSetting as its model, as in
                    // ProtocolSettingsPopup.
                    return PartialView("~/Views/Controls/HostSettings/SelectCipher.ascx", (HostSetting)PrxContext.Current.HttpContext.Session["HOSTSETTINGS"]);
                }
                else
                {
                    LogManager.PrxLog.WriteWarning("HostsController::SelectCipherPopUp::HostDisconnect");
                    return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx",
                        new Models.Misc.ErrorData() { ExceptionToReport = null, Message = NoHostConnectionError() });
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged and shown in the error popup with the exception attached.
                LogManager.PrxLog.WriteWarning("HostsController::SelectCipherPopUp");
                LogManager.PrxLog.WriteException(e);
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new Models.Misc.ErrorData() { ExceptionToReport = e });
            }
        }
        #endregion
    }
}
