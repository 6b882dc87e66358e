/*
 * Serves the markup and small JSON payloads behind the site's popup dialogs: starting, modifying
 * and adjusting recordings, station details, a host's groups, confirmations, group editing,
 * active-service views and export options. Each action takes posted values, checks key-like
 * strings with ProxyUtils, reads data from the session repositories or data managers, puts display
 * values into ViewData and returns a partial .ascx view. Rejected input is handled the same way
 * everywhere: a warning is logged, LogOffRedirectError is set and the ErrorDisplay partial is
 * returned in "logoff" mode. ModifyRecordingPopup stores the active recordings in the session
 * under "ACTIVERECORDINGSPOPUP" and IncrementRecordingSpan reads that list back, so the modify
 * popup has to be opened first. ConfirmPopup hands its per-mode input checks to
 * ValidateConfirmPopupVals, which reports a failure by returning a PartialViewResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.SessionState;
using System.Collections;
using System.IO;

using Kendo.Mvc.UI;
using Kendo.Mvc.Extensions;

using Proxy.Entity;
using Proxy.Entity.Web;
using BrineLio.Core;
using static BrineLio.Core.LogManager;
using BrineLio.Models;
using BrineLio.Models.Users;
using BrineLio.Models.Hosts;
using BrineLio.Models.Home;
using Proxy.Common.Utils;
using Proxy.Data;
using Proxy.Common;
using static Proxy.Common.Resources.LocalizeManager;
using Proxy.PrxException;
using BrineLio.Models.Misc;
using Proxy.Common.Enums;

namespace BrineLio.Controllers
{
    /// <summary>
    /// Every public action here is a POST that needs an anti-forgery token and answers with a
    /// partial view or JSON for a popup; the token, identity, user category, time offset and date
    /// format it passes on come from the RefactorController base.
    /// </summary>
    public class PopupsController : RefactorController
    {
        #region GroupSecurity Popup Actions

        /// <summary>
        /// Returns the group security popup's markup with no model and no ViewData, so anything the
        /// view shows has to come from its own later requests.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult GroupSecurityPopup()
        {
            return PartialView("~/Views/Controls/Popups/GroupSecurity.ascx");
        }
        #endregion
        
        #region StartRecording Popup Action

        /// <summary>
        /// Builds the start-recording form for one host. A null or empty hostKey skips the pattern
        /// check and is passed on as it is; a non-empty key that fails ValidateKeyPattern logs a
        /// warning and returns the logoff error view instead of the form.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult StartRecordingPopup(string hostKey)
        {
            // validate input strings passed
            if (!string.IsNullOrEmpty(hostKey))
            {
                if (!ProxyUtils.ValidateKeyPattern(hostKey))
                {
                    PrxLog.WriteWarning("PopupsController::StartRecordingPopup - Invalid hostKey:{0} value passed.", hostKey);
                    // Setting LogOffRedirectError before returning the "logoff" error view is the
                    // rejection pattern used throughout this controller; here both the redirect
                    // and the view carry UNEXPECTEDERROR.
                    LogOffRedirectError = UNEXPECTEDERROR;
                    return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = UNEXPECTEDERROR });
                }
            }

            // The form model starts with no extension tag and a duration of 1, and the host key
            // reaches it only after ProxyUtils.EncodeString.
            var rParam = new RecordingParam();

            rParam.ExtensionTag = string.Empty;
            rParam.HostKey = ProxyUtils.EncodeString(hostKey);
            rParam.RecordingDuration = 1;

            return PartialView("~/Views/Controls/Popups/StartRecording.ascx", rParam);
        }

        #endregion

        #region ModifyRecording Popup Action

        /// <summary>
        /// Builds the list of a host's active recordings so they can be modified or stopped. mode
        /// has to be exactly "MOD" or "STOP", because the check uses ordinal string Equals; "mod"
        /// is rejected. A null mode throws inside the try and comes back as the "textonly" error
        /// view, not the logoff one.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ModifyRecordingPopup(string hostKey, string mode)
        {
            try
            {
                // validate input strings passed
                if (!string.IsNullOrEmpty(hostKey))
                {
                    if (!ProxyUtils.ValidateKeyPattern(hostKey))
                    {
                        PrxLog.WriteWarning("PopupsController::ModifyRecordingPopup - Invalid hostKey:{0} value passed.", hostKey);
                        LogOffRedirectError = UNEXPECTEDERROR;
                        return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = UNEXPECTEDERROR });
                    }
                }

                // Both comparisons must fail for rejection, so only the two exact uppercase values
                // pass; everything after this line can assume one of them.
                if (!mode.Equals("MOD") && !mode.Equals("STOP"))
                {
                    PrxLog.WriteWarning("PopupsController::ModifyRecordingPopup - Invalid mode:{0} value passed.", mode);
                    LogOffRedirectError = UNEXPECTEDERROR;
                    return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = UNEXPECTEDERROR });
                }

                // The host is read only for the popup header: station name, IP address and the
                // signed-in account name; a lookup that throws or returns null ends in the catch
                // below.
                var hostDisplay = Models.SessionUserHostRepository.GetHostByHostKey(hostKey, ProxyUserCategory, GatewayUserTimeOffset,
                                                                       UserDateTimeFormat, ProxyTokenId, IsOperationModeHosted);
                ViewData["StationName"] = hostDisplay.StationName;
                ViewData["HostIpAddress"] = hostDisplay.IpAddress;
                ViewData["AccountName"] = AccountName;

                // Fetches the host's active recordings under the signed-in user's token and
                // identity; this one list is marked, counted, stored in the session and rendered.
                var r = Models.SessionActivityRepository.ActiveRecordings(hostKey, DisplayAllActiveRecording, GatewayUserTimeOffset, ProxyTokenId, ProxyIdentityId, UserDateTimeFormat);
                // The permission check is evaluated once, before the loop, and turned into the
                // "1"/"0" flag given to recordings that belong to other identities.
                var adjustToEnabled = GatewayContext.SecurityManager.CheckPermission(16, GatewayAccess.DataMaxAccess) ? "1" : "0";
                
                // A recording whose IdentityId equals the signed-in identity always gets
                // AdjustRecording "1"; any other recording gets the permission flag. Example: with
                // the check false and three recordings of which one is the user's own, only that
                // one is marked "1".
                Array.ForEach(r.ToArray<ActiveRecording>(),
                p => p.AdjustRecording = p.IdentityId == ProxyIdentityId ? "1" : adjustToEnabled);

                // The Apply button gets an empty class when at least one recording is marked "1",
                // otherwise "k-state-disabled"; an empty recording list therefore leaves it
                // disabled.
                ViewData["ApplyButton"] = r.Where(p => p.AdjustRecording == "1").Count() > 0 ? string.Empty : "k-state-disabled";

                // store all the active recordings in the session for later adjustment
                PrxContext.Current.HttpContext.Session["ACTIVERECORDINGSPOPUP"] = r;

                // Key and mode are echoed to the view through EncodeString, next to the station
                // and account values set above.
                ViewData["ModifyRecordingHostKey"] = ProxyUtils.EncodeString(hostKey);
                ViewData["ModifyRecordingMode"] = ProxyUtils.EncodeString(mode);
                // Since only "MOD" and "STOP" get this far, the case-insensitive test gives "OK"
                // for MOD and the stop-all label for STOP.
                if (mode.Equals("MOD", StringComparison.CurrentCultureIgnoreCase))
                    ViewData["BtnText"] = "OK";
                else
                    ViewData["BtnText"] = "Stop All Recording(s)";

                // The list is cast so the view receives it typed as IEnumerable<ActiveRecording>.
                return PartialView("~/Views/Controls/Popups/ModifyRecording.ascx", (IEnumerable<ActiveRecording>)r);
            }
            catch (Exception ex)
            {
                // Any exception from the lookups, the session write or a null mode lands here; it
                // is logged and handed to the error view in "textonly" mode, without a logoff
                // redirect.
                PrxLog.WriteWarning("PopupsController::ModifyRecordingPopup");
                PrxLog.WriteException(ex);
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = ex, ViewMode = "textonly" });
            }
        }

        #endregion

        #region IncrementRecordingSpan Popup Action

        /// <summary>
        /// Applies a span typed by the user to one recording in the list ModifyRecordingPopup
        /// stored in the session and returns that recording's stop-time display as JSON. Without
        /// that earlier call in the same session the stored list is null and the query below
        /// throws; this action has no catch of its own.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult IncrementRecordingSpan(string recordingId, string recordingSpan)
        {
            int recSpan;
            // Empty text, non-numeric text and values beyond the int range all fail TryParse and
            // get the fixed plain-text message before any range check.
            if (!int.TryParse(recordingSpan, out recSpan))
            {
                return GenerateJsonResultError("Please enter a positive integer.");
            }

            // Accepted spans run from 1 to 44640 inclusive. Example: "0" or "44641" return the
            // localized IDS_ERROR_INT_RANGE text with 1 and 44640 filled in, while "30" goes on.
            if ((recSpan < 1) || (recSpan > 44640))
            {
                return GenerateJsonResultError(string.Format(Proxy.Common.Resources.LocalizeManager.Localize.LocalizeString("IDS_ERROR_INT_RANGE", BrowserLocale()), 1, 44640));
            }

            // The recording is matched by SessionKey; Guid.Parse throws on a malformed recordingId
            // and First throws when no stored recording has that key.
            var r = ((IEnumerable<ActiveRecording>)BrineLio.Core.PrxContext.Current.HttpContext.Session["ACTIVERECORDINGSPOPUP"])
                .Where(p => p.SessionKey == Guid.Parse(recordingId)).First();
            // The new span is written onto the recording taken from the stored list, and
            // RelativeStopTimeDisplay is then read from that same object for the response.
            r.NewRelativeStopTime = recSpan;

            return GenerateJsonResult(r.RelativeStopTimeDisplay);
        }
        #endregion

        #region AdjustRecording Popup Action
        /// <summary>
        /// Builds the adjust-recording-span form for one session key. Only the key's pattern is
        /// checked here; recSpan goes to the view as given, while the 1 to 44640 range is enforced
        /// when IncrementRecordingSpan receives a span.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult AdjustRecordingPopup(string sessionKey, int recSpan)
        {
            // validate input strings passed
            if (!string.IsNullOrEmpty(sessionKey))
            {
                if (!ProxyUtils.ValidateKeyPattern(sessionKey))
                {
                    PrxLog.WriteWarning("PopupsController::AdjustRecordingPopup - Invalid sessionKey:{0} value passed.", sessionKey);
                    LogOffRedirectError = UNEXPECTEDERROR;
                    return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = UNEXPECTEDERROR });
                }
            }

            // The key is encoded for the view; the span is an int and is stored as is, with the
            // button label fixed.
            ViewData["ActiveSessionKey"] = ProxyUtils.EncodeString(sessionKey);
            ViewData["ActiveRecordingSpan"] = recSpan;
            ViewData["BtnText"] = "Adjust Recording Time";


            return PartialView("~/Views/Controls/Popups/AdjustRecordingSpan.ascx");
        }
        #endregion

        #region StationDetail Popup Action

        /// <summary>
        /// Builds the station detail popup for one host seen in one group: it resolves the host
        /// through the group search, decides how the Recordings and Groups buttons appear, and
        /// lists the host's settings as numbered label and value rows for StationDetail.ascx.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult StationDetailsPopup(string hostKey, string groupId)
        {
            try
            {
                // The encoded key and the raw groupId are both put into ViewData before
                // initialization is checked, so they are set on every path.
                ViewData["StationDetailHostKey"] = ProxyUtils.EncodeString(hostKey);
                ViewData["SelectedGroupId"] = groupId;

                var detailDisplay = new DetailDisplay();
                // When CheckInitialization(true) fails, the else branch below logs off with the
                // initialization error text.
                if (CheckInitialization(true))
                {
                    detailDisplay.DisplayHeader = false;
                    Guid workstationId;
                    // The first two characters of the key are skipped before it is read as the
                    // workstation GUID; if the rest does not parse, workstationId keeps
                    // Guid.Empty, and a key shorter than two characters makes Substring throw into
                    // the general catch.
                    Guid.TryParse(hostKey.Substring(2), out workstationId);

                    var searchCriteria = new UserHostSearchCriteria();
                    // An empty groupId searches the SessionRepository.MyHostId group; a malformed
                    // one makes Guid.Parse throw, which the general catch turns into the error
                    // view.
                    searchCriteria.GroupId = string.IsNullOrEmpty(groupId) ? SessionRepository.MyHostId : Guid.Parse(groupId);
                    // The search asks for the first page of 10 rows sorted by StartTime with
                    // status filter "All", limited to this workstation; only the first host
                    // returned is used.
                    searchCriteria.RowsPerPage = 10;
                    searchCriteria.PageNumber = 0;
                    searchCriteria.SortExpression = "StartTime ASC";

                    searchCriteria.LocalTimeOffset = GatewayUserTimeOffset;
                    searchCriteria.DateTimeFormat = UserDateTimeFormat;
                    searchCriteria.TokenId = ProxyTokenId;
                    searchCriteria.UserCategory = ProxyUserCategory;
                    searchCriteria.DisplayAllActiveRecording = DisplayAllActiveRecording;
                    searchCriteria.IdentityId = ProxyIdentityId;
                    searchCriteria.WorkstationId = workstationId.ToString();
                    searchCriteria.EncodeStationName = true;

                    searchCriteria.FilterStatus = "All";

                    // totalRecords is filled by the repository call below and decides between
                    // building the popup and throwing.
                    int totalRecords = 0;
                    var hostD = Models.SessionUserHostRepository.GetHostForGroup(searchCriteria, out totalRecords, IsOperationModeHosted);
                    // With no matching host, the ApplicationException in the else branch carries
                    // the groupId and workstation id to the general catch, which logs it and shows
                    // it in the error view.
                    if (totalRecords > 0)
                    {
                        var host = hostD.First();
                        // Button state precedence: hosted mode hides both buttons with
                        // "nodisplay"; otherwise Application keys, the unmanaged group and the
                        // deleted-hosts recordings entry disable both; otherwise auditors see both
                        // hidden; else Groups is enabled and Recordings follows host.Rec.
                        ViewData["StationDetailRecordings"] = host.Rec ? string.Empty : "k-state-disabled";
                        ViewData["StationDetailGroups"] = string.Empty;

                        if (IsOperationModeHosted)
                        {
                            ViewData["StationDetailRecordings"] = "nodisplay";
                            ViewData["StationDetailGroups"] = "nodisplay";
                        }
                        else
                        {
                            // The Application test looks at the key without its two-character
                            // prefix; any one of the three conditions is enough to disable both
                            // buttons.
                            if (hostKey.Substring(2).StartsWith("Application") ||
                                searchCriteria.GroupId.Equals(SessionRepository.UnmanagedGroupId) ||
                                host.HostId == SessionRepository.RecordingsofDeletedHostsId)
                            {
                                ViewData["StationDetailRecordings"] = "k-state-disabled";
                                ViewData["StationDetailGroups"] = "k-state-disabled";
                            }
                            else
                            {
                                if (ProxyUserCategory == UserCategoryEnum.Auditor) // display user is an auditor.
                                {
                                    ViewData["StationDetailRecordings"] = "nodisplay";
                                    ViewData["StationDetailGroups"] = "nodisplay";
                                }
                            }
                        }

                        // Comma and space are trimmed together from the end, which removes the
                        // trailing ", " left by the last label appended in both lists below.
                        char[] remove = { ',', ' ' };
                        string hostCapOut = "";
                        // Each set bit in HostCaps appends its label and ", ". Example: HostCaps
                        // 0x0C sets 0x04 and 0x08 and gives "Remote View, Input Control". Labels
                        // follow the order of these checks, not bit order, so 0x0100 Clipboard
                        // comes before 0x40 File Transfer; with no matching bit the result is an
                        // empty string.
                        if ((host.HostCaps & 0x04) != 0)
                            hostCapOut += "Remote View, ";
                        if ((host.HostCaps & 0x08) != 0)
                            hostCapOut += "Input Control, ";
                        if ((host.HostCaps & 0x0100) != 0)
                            hostCapOut += "Clipboard, ";
                        if ((host.HostCaps & 0x40) != 0)
                            hostCapOut += "File Transfer, ";
                        if ((host.HostCaps & 0x80) != 0)
                            hostCapOut += "Remote Printing, ";
                        if ((host.HostCaps & 0x1000) != 0)
                            hostCapOut += "Remote Management, ";
                        if ((host.HostCaps & 0x0800) != 0)
                            hostCapOut += "Chat, ";
                        if ((host.HostCaps & 0x40000) != 0)
                            hostCapOut += "Remote Speaker, ";
                        if ((host.HostCaps & 0x80000) != 0)
                            hostCapOut += "Remote Terminal, ";
                        // Trimming here leaves an empty string empty, so the available-services
                        // row can show a blank value.
                        hostCapOut = hostCapOut.TrimEnd(remove);

                        // The connected-services list is built from the host's individual boolean
                        // flags rather than from HostCaps; for example RC and CH set gives "Remote
                        // Control, Chat".
                        string hostServicesOut = "";
                        if (host.RC)
                            hostServicesOut += "Remote Control, ";
                        if (host.CB)
                            hostServicesOut += "Clipboard, ";
                        if (host.FT)
                            hostServicesOut += "File Transfer, ";
                        if (host.RP)
                            hostServicesOut += "Remote Printing, ";
                        if (host.RM)
                            hostServicesOut += "Remote Management, ";
                        if (host.CH)
                            hostServicesOut += "Chat, ";
                        if (host.SP)
                            hostServicesOut += "Remote Speaker, ";
                        if (host.TM)
                            hostServicesOut += "Remote Terminal, ";

                        // When no flag is set the row shows "< none active >" instead of a blank,
                        // unlike the capability list above.
                        if (hostServicesOut.Length == 0)
                            hostServicesOut = "< none active >";
                        else
                            hostServicesOut = hostServicesOut.TrimEnd(remove);

                        // The station name becomes the header text, while DisplayHeader was set to
                        // false before the search.
                        detailDisplay.Header = host.StationName;
                        var detailDisplayItems = new DetailDisplayItemCollection();
                        // The counter is incremented once per row, so hosted mode's extra
                        // Subscription row takes 1 and pushes every other row down by one: Display
                        // name is 1 without hosting and 2 with it, and the last row ends at 27 or
                        // 28.
                        int detailSortOrder = 1;
                        if (IsOperationModeHosted)
                        {
                            detailDisplayItems.Add(new DetailDisplayItem { SettingDescription = "Subscription", SettingValue = host.Subscription, SettingSortOrder = detailSortOrder++ });
                        }
                        detailDisplayItems.Add(new DetailDisplayItem { SettingDescription = "Display name", SettingValue = host.DisplayName, SettingSortOrder = detailSortOrder++ });
                        detailDisplayItems.Add(new DetailDisplayItem { SettingDescription = "Host key", SettingValue = host.HostKey, SettingSortOrder = detailSortOrder++ });
                        detailDisplayItems.Add(new DetailDisplayItem { SettingDescription = "Host PIN", SettingValue = host.HostPIN, SettingSortOrder = detailSortOrder++ });
                        // A protocol of "IP" is shown as "UDP/IP"; any other value is shown
                        // unchanged.
                        detailDisplayItems.Add(new DetailDisplayItem { SettingDescription = "Protocol", SettingValue = host.Protocol.Equals("IP") ? "UDP/IP" : host.Protocol, SettingSortOrder = detailSortOrder++ });
                        detailDisplayItems.Add(new DetailDisplayItem { SettingDescription = "Port", SettingValue = host.PortDisplay, SettingSortOrder = detailSortOrder++ });
                        detailDisplayItems.Add(new DetailDisplayItem { SettingDescription = "Machine name", SettingValue = host.MachineName, SettingSortOrder = detailSortOrder++ });
                        detailDisplayItems.Add(new DetailDisplayItem { SettingDescription = "Station name", SettingValue = host.StationName, SettingSortOrder = detailSortOrder++ });
                        detailDisplayItems.Add(new DetailDisplayItem { SettingDescription = "DNS name", SettingValue = host.DNSName, SettingSortOrder = detailSortOrder++ });
                        detailDisplayItems.Add(new DetailDisplayItem { SettingDescription = "Network address", SettingValue = host.IpAddress, SettingSortOrder = detailSortOrder++ });
                        detailDisplayItems.Add(new DetailDisplayItem { SettingDescription = "Local IP addresses", SettingValue = host.LocalIPAddresses, SettingSortOrder = detailSortOrder++ });
                        detailDisplayItems.Add(new DetailDisplayItem { SettingDescription = "Console User", SettingValue = host.LoggedInUser, SettingSortOrder = detailSortOrder++ });
                        // The "B" format shows the workstation GUID wrapped in braces.
                        detailDisplayItems.Add(new DetailDisplayItem { SettingDescription = "Workstation ID", SettingValue = host.HostId.ToString("B"), SettingSortOrder = detailSortOrder++ });
                        detailDisplayItems.Add(new DetailDisplayItem { SettingDescription = "Host Type", SettingValue = ProxyUtils.GetTransienceDescriptionString(host.Transience), SettingSortOrder = detailSortOrder++ });
                        detailDisplayItems.Add(new DetailDisplayItem { SettingDescription = "Host Version", SettingValue = host.HostVersion, SettingSortOrder = detailSortOrder++ });
                        detailDisplayItems.Add(new DetailDisplayItem { SettingDescription = "Platform", SettingValue = host.OS, SettingSortOrder = detailSortOrder++ });
                        detailDisplayItems.Add(new DetailDisplayItem { SettingDescription = "Extension Tags", SettingValue = host.ExtensionTags, SettingSortOrder = detailSortOrder++ });
                        detailDisplayItems.Add(new DetailDisplayItem { SettingDescription = "MAC address(es)", SettingValue = host.MacAddress, SettingSortOrder = detailSortOrder++ });
                        detailDisplayItems.Add(new DetailDisplayItem { SettingDescription = "Last status attempt", SettingValue = host.LastUpdate, SettingSortOrder = detailSortOrder++ });
                        detailDisplayItems.Add(new DetailDisplayItem { SettingDescription = "Last status connect", SettingValue = host.LastConnect, SettingSortOrder = detailSortOrder++ });
                        // The last status code is shown as lowercase hex with a "0x" prefix, e.g.
                        // 255 becomes "0xff"; the same code is turned into a message by
                        // GatewayContext two rows below.
                        detailDisplayItems.Add(new DetailDisplayItem { SettingDescription = "Last result", SettingValue = "0x" + host.LastStatus.ToString("x"), SettingSortOrder = detailSortOrder++ });
                        detailDisplayItems.Add(new DetailDisplayItem { SettingDescription = "Last status", SettingValue = host.LastStatusDisplay, SettingSortOrder = detailSortOrder++ });
                        detailDisplayItems.Add(new DetailDisplayItem { SettingDescription = "Last status message", SettingValue = GatewayContext.GetProxyErrorInfo(host.LastStatus), SettingSortOrder = detailSortOrder++ });
                        detailDisplayItems.Add(new DetailDisplayItem { SettingDescription = "Host reports to Gateway", SettingValue = host.IsKnownGateway ? "Yes" : "No", SettingSortOrder = detailSortOrder++ });
                        detailDisplayItems.Add(new DetailDisplayItem { SettingDescription = "Host Shared Secret relationship", SettingValue = host.IsSharedSecret ? "Yes" : "No", SettingSortOrder = detailSortOrder++ });
                        detailDisplayItems.Add(new DetailDisplayItem { SettingDescription = "Host needs Reverse Connection", SettingValue = host.LastStatusIsControlConnection ? "Yes" : "No", SettingSortOrder = detailSortOrder++ });
                        // The capability list and the connected-services list built above fill the
                        // two final rows.
                        detailDisplayItems.Add(new DetailDisplayItem { SettingDescription = "Host Services Available", SettingValue = hostCapOut, SettingSortOrder = detailSortOrder++ });
                        detailDisplayItems.Add(new DetailDisplayItem { SettingDescription = "Host Services Currently Connected", SettingValue = hostServicesOut, SettingSortOrder = detailSortOrder++ });
                        detailDisplay.Items = detailDisplayItems;
                        // Only this path returns the detail view; every other path below ends in
                        // ErrorDisplay.
                        return PartialView("~/Views/Controls/Popups/StationDetail.ascx", detailDisplay);

                    }
                    else
                    {
                        throw new ApplicationException(string.Format("Error reading host for group with GroupId {0} and WorkstationId {1}", groupId, workstationId));
                    }

                }
                else
                {
                    // Initialization failed: both the logoff redirect and the shown message use
                    // CheckInitializationFailedError().
                    PrxLog.WriteWarning("PoupsController::StationDetailPopup::GatewayDisconnect");
                    LogOffRedirectError = CheckInitializationFailedError();
                    return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = CheckInitializationFailedError() });
                }

            }
            catch (InvalidSessionStartException ex)
            {
                // A session-start failure logs the exception but shows only SERVERSESSIONERROR and
                // logs off.
                PrxLog.WriteWarning("PoupsController::StationDetailPopup::InvalidSessionStart");
                PrxLog.WriteException(ex);
                LogOffRedirectError = SERVERSESSIONERROR;
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = SERVERSESSIONERROR });
            }
            catch (Exception ex)
            {
                // Every other exception, including the ApplicationException for an unfound host,
                // is shown in the error view's default mode without logging off.
                PrxLog.WriteWarning("PoupsController::StationDetailPopup");
                PrxLog.WriteException(ex);
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = ex });
            }
        }

        #endregion

        #region GroupForHost Popup Action & GetGroupForHost


        /// <summary>
        /// Opens the station group popup for one host, passing the raw hostKey to the view. Only
        /// InvalidSessionStartException is caught here; other exceptions leave the action.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult GroupForHostPopup(string hostKey)
        {
            try
            {
                // validate input strings passed
                if (!string.IsNullOrEmpty(hostKey))
                {
                    if (!ProxyUtils.ValidateKeyPattern(hostKey))
                    {
                        PrxLog.WriteWarning("PopupsController::GroupForHostPopup - Invalid hostKey:{0} value passed.", hostKey);
                        LogOffRedirectError = UNEXPECTEDERROR;
                        return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = UNEXPECTEDERROR });
                    }
                }


                if (CheckInitialization(true))
                {
                    ViewData["HostKey"] = hostKey;
                    return PartialView("~/Views/Controls/Popups/StationGroup.ascx");
                }
                else
                {
                    // On initialization failure the redirect gets CheckInitializationFailedError()
                    // while the shown message is UNEXPECTEDERROR.
                    PrxLog.WriteWarning("PopupsController::GroupForHostPopup::GatewayDisconnect");
                    LogOffRedirectError = CheckInitializationFailedError();
                    return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = UNEXPECTEDERROR });
                }

            }
            catch (InvalidSessionStartException ex)
            {
                PrxLog.WriteWarning("PoupsController::GroupForHostPopup::InvalidSessionStart");
                PrxLog.WriteException(ex);
                LogOffRedirectError = SERVERSESSIONERROR;
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = SERVERSESSIONERROR });
            }

        }

        /// <summary>
        /// Returns grid rows for the groups a host belongs to, or for one chosen group, each row
        /// flagged with the add, remove and move actions the popup offers. Of the four host counts
        /// only whether each is above zero matters.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult GetGroupForHost(string hostKey, Guid groupId, int normalHosts, int transientHosts, int hodHosts, int recTransientHosts)
        {
            // The collection starts empty, so when neither a usable key nor a usable groupId is
            // given the response carries no rows.
            var groups = new UserGroupCollection();

            if (!string.IsNullOrEmpty(hostKey))
            {
                if (!ProxyUtils.ValidateKeyPattern(hostKey))
                {
                    PrxLog.WriteWarning("PopupsController::GetGroupForHost - Invalid hostKey:{0} value passed.", hostKey);
                    LogOffRedirectError = UNEXPECTEDERROR;
                    return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = UNEXPECTEDERROR });
                }
            }

            // The literal text "null" is treated like a null or empty key and falls through to the
            // groupId branch.
            if (!string.IsNullOrEmpty(hostKey) && !hostKey.Equals("null"))
            {
                // The two-character prefix is dropped before the key is read as the host's id
                // (a virtual host's is derived from the MD5 hash of the rest).
                groups = Models.SessionUserGroupRepository.GetGroupForHost(ProxyUtils.HostIdOfKey(hostKey), ProxyTokenId, IsGWAAccessAllowed);
            }
            else if (groupId != Guid.Empty && groupId != SessionRepository.MyHostId)
            {
                // A non-empty groupId other than MyHostId gives a single row taken from the
                // session's group list; MyHostId itself gives no rows.
                groups.Add(GetGroupFromSessionList(groupId));
            }

            var groupsListItems = new GroupsListItemCollection();
            GroupsListItem groupsListItem = null;
            // The permitted groups of the signed-in user supply each row's parent path.
            var permittedGroups = AllUserGroupsForLoggedInUser();
            foreach (var group in groups)
            {
                // A group not found in the permitted list triggers one forced refresh; the
                // refreshed list stays in use for the remaining groups, and if the group is still
                // absent its parent path is empty.
                var pg = permittedGroups.Where(g => g.GroupId == group.GroupId).FirstOrDefault();
                if (pg == null)
                {
                    permittedGroups = ForceRefreshUserGroupsForLoggedInUser();
                    pg = permittedGroups.Where(g => g.GroupId == group.GroupId).FirstOrDefault();
                }
                groupsListItem = new GroupsListItem(group.GroupId, group.GroupName, pg != null ? pg.GroupParentPath : string.Empty, (int)(group.GroupType));

                //these are the defaults.
                groupsListItem.AllowMove = false;
                // Defaults are no move, no remove, add allowed; the rules below are applied in
                // order and a later one overrides an earlier one.
                groupsListItem.AllowRemove = false;
                groupsListItem.AllowAdd = true;

                // System-info groups cannot be added to.
                if (group.IsGroupTypeSystemInfo)
                {
                    groupsListItem.AllowAdd = false;
                }

                // Normal and AD groups get the remove action with its menu and title texts.
                if (group.IsGroupTypeNormal || group.IsGroupTypeAD)
                {
                    groupsListItem.AllowRemove = true;
                    groupsListItem.RemoveString = "Remove from this Group";
                    groupsListItem.RemoveTitle = "Remove from Group";
                }

                // Moving out of a Normal or All Hosts group is offered only when at least one
                // normal host is selected.
                if (normalHosts > 0)
                {
                    if (group.IsGroupTypeNormal || group.IsGroupTypeAllHosts)
                    {
                        groupsListItem.AllowMove = true;
                        groupsListItem.MoveString = "Move to different Group...";
                        groupsListItem.MoveTitle = "Move To Group";
                    }
                }

                // Unmanaged groups always offer a move, to the Default Group, and no add; as the
                // last rule its texts win over any earlier move text.
                if (group.IsGroupTypeUnmanaged)
                {
                    groupsListItem.AllowMove = true;
                    groupsListItem.MoveString = "Move to the Default Group";
                    groupsListItem.MoveTitle = "Manage";
                    groupsListItem.AllowAdd = false;
                }

                if (groupsListItem != null)
                {
                    // HostTypesSelected counts how many of the four counts are positive. Example:
                    // normalHosts 3, transientHosts 0, hodHosts 1, recTransientHosts 0 gives 2.
                    groupsListItem.HostTypesSelected = (normalHosts > 0 ? 1 : 0) + (transientHosts > 0 ? 1 : 0) + (hodHosts > 0 ? 1 : 0) + (recTransientHosts > 0 ? 1 : 0);
                    // Misc1 carries hostKey exactly as received, including null or "null", and UC
                    // the user category as an int.
                    groupsListItem.Misc1 = hostKey;
                    groupsListItem.UC = (int)ProxyUserCategory;
                    groupsListItems.Add(groupsListItem);
                }

            }

            // The rows are wrapped in a Kendo DataSourceResult with only Data set.
            var result = new DataSourceResult
            {
                Data = groupsListItems
            };

            return Json(result, JsonRequestBehavior.AllowGet);
        }

        #endregion

        #region Confirmation Popup Action

        /// <summary>
        /// Builds the confirmation popup for one ConfirmActionType. mode is range-checked, val is
        /// checked per mode by ValidateConfirmPopupVals, then one branch sets the message texts and
        /// button labels for that mode. Some modes pack several parts into val, joined by '~' or
        /// '|'.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ConfirmPopup(string val, int mode)
        {
            try
            {
                // The gateway connection is checked before mode and val are looked at, so a failed
                // initialization logs off regardless of the input.
                if (CheckInitialization(true))
                {
                    // validate input
                    if (mode >= (int)ConfirmActionType.RemoveHostFromServer && mode <= (int)ConfirmActionType.ChangeLocalAuthSubscriptionMemberPrivileges)
                    {
                        // The validator returns a PartialViewResult only when a check fails and
                        // JsonEmptyResult otherwise, so the type test is how success is told
                        // apart.
                        var validationResult = ValidateConfirmPopupVals(val, mode);
                        if (validationResult is PartialViewResult)
                        {
                            return validationResult;
                        }

                        var locale = BrowserLocale();
                        var localizer = Proxy.Common.Resources.LocalizeManager.Localize;

                        // Defaults every branch may override: Yes and No buttons, second Cancel
                        // hidden, empty extension texts and class; a null or empty val becomes an
                        // empty PopUpVal.
                        ViewData["PopupMode"] = mode.ToString();
                        ViewData["PopUpVal"] = string.IsNullOrEmpty(val) ? string.Empty : val;
                        ViewData["PopupMessageExt"] = string.Empty;
                        ViewData["PopupMessageExt2"] = string.Empty;
                        ViewData["PopupMessageClass"] = string.Empty;
                        ViewData["PopupConfirmButtonOK"] = localizer.LocalizeString("IDS_YES", locale);
                        ViewData["PopupConfirmButtonCancel"] = localizer.LocalizeString("IDS_NO", locale);
                        ViewData["ButtonCancel2Display"] = "nodisplay";
                        ViewData["PopupConfirmButtonCancel2"] = localizer.LocalizeString("IDC_CANCEL", locale);

                        // The branches compare mode against each enum value in turn; a mode inside
                        // the range that no branch names reaches the view with no PopupMessage
                        // set.
                        if (mode == (int)ConfirmActionType.RemoveHostFromServer)
                        {
                            ViewData["PopupMessage"] = localizer.LocalizeString("IDC_REMOVE_HOST_CONF", locale);
                        }
                        else if (mode == (int)ConfirmActionType.RemoveHostsFromServer)
                        {
                            ViewData["PopupMessage"] = localizer.LocalizeString("IDC_REMOVE_HOSTS_CONF", locale);
                        }
                        else if (mode == (int)ConfirmActionType.RemoveSelectedSession)
                        {
                            ViewData["PopupMessage"] = localizer.LocalizeString("IDC_REMOVE_SEL_SESSION", locale);
                        }
                        else if (mode == (int)ConfirmActionType.RemoveSelectedSessionMulti)
                        {
                            ViewData["PopupMessage"] = localizer.LocalizeString("IDC_REMOVE_SEL_SESSION", locale);
                        }
                        else if (mode == (int)ConfirmActionType.RemoveGatewaySecurity)
                        {
                            ViewData["PopupMessage"] = localizer.LocalizeString("IDC_REMOVE_GWY_SEC", locale);
                            ViewData["PopupMessageExt"] = localizer.LocalizeString("IDC_CONTINUE", locale);
                        }
                        else if (mode == (int)ConfirmActionType.RemoveGroupSecurity)
                        {
                            ViewData["PopupMessage"] = localizer.LocalizeString("IDC_REMOVE_GROUP_SEC", locale);
                            ViewData["PopupMessageExt"] = localizer.LocalizeString("IDC_CONTINUE", locale);

                        }
                        else if (mode == (int)ConfirmActionType.RemoveHostSecurity)
                        {
                            ViewData["PopupMessage"] = localizer.LocalizeString("IDC_REMOVE_HOST_SEC", locale);
                            ViewData["PopupMessageExt"] = localizer.LocalizeString("IDC_CONTINUE", locale);

                        }
                        else if (mode == (int)ConfirmActionType.RemoveAllSecurity)
                        {
                            ViewData["PopupMessage"] = localizer.LocalizeString("IDC_REMOVE_ALL_SEC", locale);
                            ViewData["PopupMessageExt"] = localizer.LocalizeString("IDC_CONTINUE", locale);
                        }
                        else if (mode == (int)ConfirmActionType.RemoveTerminalServicesUser)
                        {
                            ViewData["PopupMessage"] = localizer.LocalizeString("IDS_DELETE_WC_USER", locale);
                            ViewData["PopupMessageExt"] = localizer.LocalizeString("IDS_DELETE_WC_USER_EXT", locale);
                            // This mode alone sets PopupMessageClass, passing attribute text that
                            // the view places as is.
                            ViewData["PopupMessageClass"] = "class=noteText quickSearch style=\"padding-left:0;\"";
                        }
                        else if (mode == (int)ConfirmActionType.RemoveGatewayAutoRecord)
                        {
                            ViewData["PopupMessage"] = localizer.LocalizeString("IDC_REM_AUTO_REC_PERM", locale);
                            ViewData["PopupMessageExt"] = localizer.LocalizeString("IDC_CONTINUE", locale);
                        }
                        else if (mode == (int)ConfirmActionType.RemoveGroupMember)
                        {
                            ViewData["PopupMessage"] = localizer.LocalizeString("IDC_REMOVE_GRP_MEMBER", locale);
                        }
                        else if (mode == (int)ConfirmActionType.MoveHostToDefaultGroup)
                        {
                            ViewData["PopupMessage"] = localizer.LocalizeString("IDC_MOVE_DEFAULT_GROUP", locale);
                        }
                        else if (mode == (int)ConfirmActionType.MoveHostToUnmanagedGroup)
                        {
                            ViewData["PopupMessage"] = localizer.LocalizeString("IDC_MOVE_UNMANAGED_GROUP", locale);
                        }
                        else if (mode == (int)ConfirmActionType.DisconnectConnection)
                        {
                            ViewData["PopupMessage"] = localizer.LocalizeString("IDC_DISCONNECT_REV_CONN", locale);
                        }
                        else if (mode == (int)ConfirmActionType.RemoveGroupFromServer)
                        {
                            ViewData["PopupMessage"] = localizer.LocalizeString("IDC_DELETE_GROUP", locale);
                        }
                        else if (mode == (int)ConfirmActionType.RemoveHostedLicense)
                        {
                            ViewData["PopupMessage"] = localizer.LocalizeString("IDC_REMOVE_LIC_KEY", locale);
                        }
                        else if (mode == (int)ConfirmActionType.DisconnectAllServices)
                        {
                            // val is used as a host key; when no host is found the station name in
                            // the formatted message is empty, and the buttons become Disconnect
                            // and Cancel.
                            var hostDisplay = Models.SessionUserHostRepository.GetHostByHostKey(val, ProxyUserCategory, GatewayUserTimeOffset, UserDateTimeFormat, ProxyTokenId, IsOperationModeHosted);
                            ViewData["PopupConfirmButtonOK"] = "Disconnect";
                            ViewData["PopupConfirmButtonCancel"] = localizer.LocalizeString("IDC_CANCEL", locale);
                            ViewData["PopupMessage"] = string.Format(localizer.LocalizeString("IDC_DISCONNECT_ALL_SVCS", locale), hostDisplay != null ? ProxyUtils.DecodeString(hostDisplay.StationName) : string.Empty);
                            ViewData["PopupMessageExt"] = localizer.LocalizeString("IDC_DISCONNECT_ALL_SVCS_EXT", locale);

                        }
                        else if (mode == (int)ConfirmActionType.DeletePollingSchedule)
                        {
                            ViewData["PopupMessage"] = localizer.LocalizeString("IDC_DELETE_POLLING_SCH", locale);
                        }
                        else if (mode == (int)ConfirmActionType.DisconnectMasterService || mode == (int)ConfirmActionType.DisconnectMasterServiceMulti)
                        {
                            ViewData["PopupMessage"] = localizer.LocalizeString("IDS_DISCONNECT_CONN", locale);
                        }
                        else if (mode == (int)ConfirmActionType.RemoveHostFromMoreThanOneGroup)
                        {
                            // Only this mode shows the second Cancel button, giving Yes, No and
                            // Cancel.
                            ViewData["ButtonCancel2Display"] = string.Empty;
                            ViewData["PopupMessage"] = "Error: cannot remove Host from Group, the Host does not belong to any other Groups.";
                            ViewData["PopupMessageExt"] = "Do you want to unmanage the Host?";
                            ViewData["PopupMessageExt2"] = "Select \"Yes\" to unmanage the Host. Select \"No\" or \"Cancel\" to cancel this operation.";
                        }
                        else if (mode == (int)ConfirmActionType.RemoveGateway)
                        {
                            ViewData["PopupMessage"] = "Do you want to remove the gateway?";

                        }
                        else if (mode == (int)ConfirmActionType.RemoveHostFromGroup)
                        {
                            ViewData["PopupMessage"] = localizer.LocalizeString("IDC_REMOVE_HOST_SEC", locale);
                            ViewData["PopupMessageExt"] = localizer.LocalizeString("IDC_CONTINUE", locale);
                        }
                        else if (mode == (int)ConfirmActionType.RemoveHostsFromGroup)
                        {

                            ViewData["PopupMessage"] = "Warning: Host(s) that belong to this group only, will not be removed.";
                            ViewData["PopupMessageExt"] = "Do you want to continue to remove the selected Host(s) from this group?";
                        }
                        else if (mode == (int)ConfirmActionType.RemoveTSUserFromGroup)
                        {
                            ViewData["PopupMessage"] = localizer.LocalizeString("IDC_REMOVE_TSUSER_SEC", locale);
                            ViewData["PopupMessageExt"] = localizer.LocalizeString("IDC_CONTINUE", locale);
                        }
                        else if (mode == (int)ConfirmActionType.RequestExitForHostMulti)
                        {
                            ViewData["PopupMessage"] = "Do you really want to request the selected Host instance(s) to exit?";
                        }
                        else if (mode == (int)ConfirmActionType.DeleteSystemInfoReport || mode == (int)ConfirmActionType.DeleteSystemInfoReportMulti)
                        {
                            ViewData["PopupMessage"] = "Do you really want to delete the selected system information report?";
                        }
                        else if (mode == (int)ConfirmActionType.RequestUpdateForHostMulti || mode == (int)ConfirmActionType.RequestUpdateCertificateForHostMulti)
                        {
                            ViewData["PopupMessage"] = "Warning: This action does not apply to all the selected Hosts.";
                            ViewData["PopupMessageExt"] = "Do you want to continue to apply the action to qualifying Host(s)?";
                        }
                        else if (mode == (int)ConfirmActionType.RemoveHostedSubscription)
                        {
                            ViewData["PopupMessage"] = "Do you want want to remove the Hosted Subscription record?";
                        }
                        else if (mode == (int)ConfirmActionType.DeleteMultipleRecording)
                        {
                            // val is read as "value|pId" and PopUpVal gets the part before the
                            // first '|'; val needs a '|' or valParams[1] does not exist.
                            var valParams = val.Split('|');
                            ViewData["PopUpVal"] = valParams[0];
                            var message = localizer.LocalizeString("IDC_REMOVE_HOSTS_CONF", locale);

                            Guid pId;
                            // When the second part parses as a GUID the message states how many
                            // session ids it has, e.g. 4 ids fill IDS_CONFIRM_DELETE_RECID with 4;
                            // otherwise the generic IDC_REMOVE_HOSTS_CONF text stays.
                            if (Guid.TryParse(valParams[1], out pId))
                            {
                                // The data manager is disposed as soon as the count has been
                                // taken.
                                using (var dataManager = new PrxSessionDataManager())
                                {
                                    var recCount = dataManager.GetAllSessionId(pId).Count;
                                    message = string.Format(localizer.LocalizeString("IDS_CONFIRM_DELETE_RECID", locale), recCount);
                                }
                            }
                            ViewData["PopupMessage"] = message;
                        }
                        else if (mode == (int)ConfirmActionType.DeleteGatewayAlerts)
                        {
                            ViewData["PopupMessage"] = "Do you want want to remove the Gateway Alert?";
                        }
                        else if (mode == (int)ConfirmActionType.DeleteScope)
                        {
                            ViewData["PopupMessage"] = "Do you want want to remove the selected parameter?";
                        }
                        else if (mode == (int)ConfirmActionType.ReSaveAuthSettingsRestartServices)
                        {
                            ViewData["PopupMessage"] = "Changing these settings will cause the Authentication Manager and Web Console to automatically restart." +
                                "This will log current users out of these systems, but will not disrupt any active Remote Control or other connections to Hosts.";
                            ViewData["PopupMessageExt"] = "It may take up to two minutes before all services have restarted and are operating with the new settings.";
                            ViewData["PopupMessageExt2"] = "Please confirm by clicking OK to continue, or Cancel to return to editing the settings.";
                            ViewData["PopupConfirmButtonOK"] = "OK";
                            ViewData["PopupConfirmButtonCancel"] = "Cancel";
                        }
                        else if (mode == (int)ConfirmActionType.AlertPopup)
                        {
                            // val is shown as the message text itself, with an OK button.
                            ViewData["PopupMessage"] = val;
                            ViewData["PopupConfirmButtonOK"] = "OK";
                            ViewData["ButtonCancelDisplay"] = "nodisplay";
                        }
                        else if (mode == (int) ConfirmActionType.RemoveLocalAuthSubscription)
                        {
                            ViewData["PopupMessage"] = "Do you want want to remove the Subscription license?";
                            // The validator has no rule for this mode, so val must already hold
                            // "context|value": the first part goes to PopUpContext, the second to
                            // PopUpVal, and any further parts are dropped.
                            var args = val.Split('|');
                            ViewData["PopUpContext"] = args[0];
                            ViewData["PopUpVal"] = args[1];
                        }
                        else if (mode == (int) ConfirmActionType.RemoveLocalAuthSubscriptionMember)
                        {
                            ViewData["PopupMessage"] = "Do you want to remove this user from the subscription?";
                            ViewData["PopupMessageExt"] = "This will remove the user's access to all resources in this subscription.";
                            // The validator has made sure val holds a '~', so args[1] exists.
                            // Example: "acct~grp" gives PopUpContext "acct" and PopUpVal "grp";
                            // parts after the second are dropped.
                            var args = val.Split('~');
                            ViewData["PopUpContext"] = args[0];
                            ViewData["PopUpVal"] = args[1];
                        }
                        else if (mode == (int) ConfirmActionType.ChangeLocalAuthSubscriptionMemberPrivileges)
                        {
                            var args = val.Split('~');
                            // The validator guarantees at least three parts. Only a third part of
                            // exactly "1" is a promotion: "acct~grp~1" asks about the Admin role
                            // and posts "grp~1", while "acct~grp~0" or any other value asks about
                            // the User role.
                            var isPromotion = ((args.Length > 2) && (args[2] == "1"));
                            var newRole = isPromotion ? "Admin" : "User";

                            ViewData["PopupMessage"] = $"Do you want to change this user's role to Subscription {newRole}?";

                            ViewData["PopupMessageExt"] = isPromotion
                                ? "This will grant the user administrative privileges for this subscription."
                                : "This will remove administrative privileges from this user.";

                            ViewData["PopUpContext"] = args[0];
                            ViewData["PopUpVal"] = args[1] + "~" + args[2];
                        }

                        return PartialView("~/Views/Controls/Popups/Confirm.ascx");
                    }
                    else
                    {
                        // A mode outside the enum range is rejected with the generic logoff error
                        // before val is looked at.
                        PrxLog.WriteWarning("PopusController::ConfirmPopup::Invalid mode number:{0} specified.", mode);
                        LogOffRedirectError = UNEXPECTEDERROR;
                        return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = UNEXPECTEDERROR });
                    }

                }
                else
                {
                    // Initialization failure: both the redirect and the message use
                    // CheckInitializationFailedError().
                    PrxLog.WriteWarning("PopusController::ConfirmPopup::GatewayDisconnect");
                    LogOffRedirectError = CheckInitializationFailedError();
                    return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = CheckInitializationFailedError() });
                }
            }
            catch (InvalidSessionStartException)
            {
                // Only session-start failures are caught here; any other exception leaves the
                // action.
                PrxLog.WriteWarning("PopusController::ConfirmPopup::InvalidSessionStart");
                LogOffRedirectError = SERVERSESSIONERROR;
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = SERVERSESSIONERROR });
            }

        }
        /// <summary>
        /// Per-mode checks on ConfirmPopup's val. The first failed check returns the logoff error
        /// view; otherwise JsonEmptyResult is returned. Modes without a rule always pass, and in
        /// most rules an empty part is accepted and only non-empty parts are checked.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        private ActionResult ValidateConfirmPopupVals(string val, int mode)
        {
            //val = the value used for the confirmation request e.g. is the key to the data being deleted.
            //mode = type of confirmation
            if (mode == (int)ConfirmActionType.RemoveGatewaySecurity || mode == (int)ConfirmActionType.RemoveGatewayAutoRecord)
            {
                // For gateway security and gateway auto-record modes, a non-empty val must be a
                // unique id of the "gwy" kind.
                if (!string.IsNullOrEmpty(val))
                {
                    if (!ProxyUtils.ValidateUniqueId(val, "gwy"))
                    {
                        PrxLog.WriteWarning("PopupsController::ConfirmPopup - Invalid val(uniqueId):{0} value passed for mode:{1}.", val, mode);
                        LogOffRedirectError = UNEXPECTEDERROR;
                        return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = UNEXPECTEDERROR });
                    }
                }
            }
            else if (mode == (int)ConfirmActionType.RemoveGroupSecurity)
            {
                // val must contain a '~' before it is split.
                if (val.IndexOf('~') == -1)
                {
                    PrxLog.WriteWarning("PopupsController::ConfirmPopup - Invalid val(groupId~uniqueId):{0} value passed for mode:{1}.", val, mode);
                    LogOffRedirectError = UNEXPECTEDERROR;
                    return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = UNEXPECTEDERROR });
                }

                // Part 0 is the group id and part 1 the unique id; parts past the second are not
                // checked.
                var confirmArgs = val.Split('~');

                if (!string.IsNullOrEmpty(confirmArgs[1]))
                {
                    // The unique id part is validated as a "gwy" id.
                    if (!ProxyUtils.ValidateUniqueId(confirmArgs[1], "gwy"))
                    {
                        PrxLog.WriteWarning("PopupsController::ConfirmPopup - Invalid val(uniqueId):{0} value passed for mode:{1}.", confirmArgs[1], mode);
                        LogOffRedirectError = UNEXPECTEDERROR;
                        return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = UNEXPECTEDERROR });
                    }
                }

                Guid groupId;
                // A non-empty group part must parse as a GUID, so "~uid" passes with an empty
                // group part.
                if (!string.IsNullOrEmpty(confirmArgs[0]) && !Guid.TryParse(confirmArgs[0], out groupId))
                {
                    PrxLog.WriteWarning("PopupsController::ConfirmPopup - Invalid val(groupId):{0} value passed for mode:{1}.", confirmArgs[0], mode);
                    LogOffRedirectError = UNEXPECTEDERROR;
                    return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = UNEXPECTEDERROR });
                }
            }
            else if (mode == (int)ConfirmActionType.RemoveHostSecurity)
            {
                // Host security takes "hostKey~uniqueId": the '~' is required, the unique id is
                // checked as "gwy" and the host key against the key pattern.
                if (val.IndexOf('~') == -1)
                {
                    PrxLog.WriteWarning("PopupsController::ConfirmPopup - Invalid val(hostKey~uniqueId):{0} value passed for mode:{1}.", val, mode);
                    LogOffRedirectError = UNEXPECTEDERROR;
                    return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = UNEXPECTEDERROR });
                }

                var confirmArgs = val.Split('~');

                if (!string.IsNullOrEmpty(confirmArgs[1]))
                {
                    if (!ProxyUtils.ValidateUniqueId(confirmArgs[1], "gwy"))
                    {
                        PrxLog.WriteWarning("PopupsController::ConfirmPopup - Invalid val(uniqueId):{0} value passed for mode:{1}.", confirmArgs[1], mode);
                        LogOffRedirectError = UNEXPECTEDERROR;
                        return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = UNEXPECTEDERROR });
                    }
                }

                if (!string.IsNullOrEmpty(confirmArgs[0]))
                {
                    if (!ProxyUtils.ValidateKeyPattern(confirmArgs[0]))
                    {
                        PrxLog.WriteWarning("PopupsController::ConfirmPopup - Invalid val(hostKey):{0} value passed for mode:{1}.", confirmArgs[0], mode);
                        LogOffRedirectError = UNEXPECTEDERROR;
                        return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = UNEXPECTEDERROR });
                    }
                }
            }
            else if (mode == (int)ConfirmActionType.RemoveTerminalServicesUser)
            {
                int groupId;
                // A non-empty val must parse as an int, so "12" passes and "abc" fails.
                if (!string.IsNullOrEmpty(val) && !int.TryParse(val, out groupId))
                {
                    PrxLog.WriteWarning("PopupsController::ConfirmPopup - Invalid val(groupId):{0} value passed for mode: {1}.", val, mode);
                    LogOffRedirectError = UNEXPECTEDERROR;
                    return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = UNEXPECTEDERROR });
                }
            }
            else if (mode == (int)ConfirmActionType.RemoveGroupMember
                || mode == (int)ConfirmActionType.RemoveHostsFromGroup
                || mode == (int)ConfirmActionType.RemoveGroupFromServer)
            {
                Guid groupId;
                // For these three modes a non-empty val must parse as a GUID.
                if (!string.IsNullOrEmpty(val) && !Guid.TryParse(val, out groupId))
                {
                    PrxLog.WriteWarning("PopupsController::ConfirmPopup - Invalid val(groupId):{0} value passed for mode: {1}.", val, mode);
                    LogOffRedirectError = UNEXPECTEDERROR;
                    return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = UNEXPECTEDERROR });
                }
            }
            else if (mode == (int)ConfirmActionType.DeletePollingSchedule || mode == (int)ConfirmActionType.RemoveGateway
                || mode == (int)ConfirmActionType.DisconnectMasterService || mode == (int)ConfirmActionType.DisconnectMasterServiceMulti
                || mode == (int)ConfirmActionType.DisconnectConnection || mode == (int)ConfirmActionType.RemoveHostedLicense
                || mode == (int)ConfirmActionType.RemoveSelectedSessionMulti || mode == (int)ConfirmActionType.DisconnectAllServices
                || mode == (int)ConfirmActionType.RemoveHostFromMoreThanOneGroup)
            {
                // For these modes a non-empty val must match the key pattern; an empty val passes.
                if (!string.IsNullOrEmpty(val) && !ProxyUtils.ValidateKeyPattern(val))
                {
                    PrxLog.WriteWarning("PopupsController::ConfirmPopup - Invalid val(pId):{0} value passed for mode: {1}.", val, mode);
                    LogOffRedirectError = UNEXPECTEDERROR;
                    return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = UNEXPECTEDERROR });
                }
            }
            else if (mode == (int)ConfirmActionType.RemoveHostFromGroup || mode == (int)ConfirmActionType.RemoveTSUserFromGroup)
            {
                // Host-from-group and TS-user-from-group take "hostKey~uniqueId" like host
                // security, but the unique id is checked as an "hst" id instead of "gwy".
                if (val.IndexOf('~') == -1)
                {
                    PrxLog.WriteWarning("PopupsController::ConfirmPopup - Invalid val(hostKey~uniqueid):{0} value passed for mode:{1}.", val, mode);
                    LogOffRedirectError = UNEXPECTEDERROR;
                    return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = UNEXPECTEDERROR });
                }

                var confirmArgs = val.Split('~');

                if (!string.IsNullOrEmpty(confirmArgs[1]))
                {
                    if (!ProxyUtils.ValidateUniqueId(confirmArgs[1], "hst"))
                    {
                        PrxLog.WriteWarning("PopupsController::ConfirmPopup - Invalid val(uniqueid):{0} value passed for mode:{1}.", confirmArgs[1], mode);
                        LogOffRedirectError = UNEXPECTEDERROR;
                        return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = UNEXPECTEDERROR });
                    }
                }

                if (!string.IsNullOrEmpty(confirmArgs[0]))
                {
                    if (!ProxyUtils.ValidateKeyPattern(confirmArgs[0]))
                    {
                        PrxLog.WriteWarning("PopupsController::ConfirmPopup - Invalid val(hostKey):{0} value passed for mode:{1}.", confirmArgs[0], mode);
                        LogOffRedirectError = UNEXPECTEDERROR;
                        return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = UNEXPECTEDERROR });
                    }
                }
            }
            else if (mode == (int)ConfirmActionType.DeleteSystemInfoReport || mode == (int)ConfirmActionType.DeleteSystemInfoReportMulti)
            {
                // A non-empty report path only has to contain a backslash somewhere; no other part
                // of the path is checked.
                if (!string.IsNullOrEmpty(val) && val.IndexOf("\\") == -1)
                {
                    PrxLog.WriteWarning("PopupsController::ConfirmPopup - Invalid sys info filepath :{0} value passed for mode: {1}.", val, mode);
                    LogOffRedirectError = UNEXPECTEDERROR;
                    return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = UNEXPECTEDERROR });
                }
            }
            else if (mode == (int) ConfirmActionType.RemoveLocalAuthSubscriptionMember)
            {
                // Removing a subscription member needs a non-empty val containing '~'; the parts
                // themselves are not checked.
                if (string.IsNullOrEmpty(val) || val.IndexOf('~') == -1)
                {
                    PrxLog.WriteWarning("PopupsController::ConfirmPopup - Invalid val(accountName~groupName):{0} value passed for mode:{1}.", val, mode);
                    LogOffRedirectError = UNEXPECTEDERROR;
                    return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = UNEXPECTEDERROR });
                }
            }
            else if (mode == (int) ConfirmActionType.ChangeLocalAuthSubscriptionMemberPrivileges)
            {
                // Changing privileges needs at least three '~'-separated parts: "a~b" is rejected,
                // while "a~b~1" and even "a~~" (three parts, two empty) are accepted.
                if (string.IsNullOrEmpty(val) || val.Split('~').Length < 3)
                {
                    PrxLog.WriteWarning("PopupsController::ConfirmPopup - Invalid val(accountName~groupName~promote):{0} value passed for mode:{1}.", val, mode);
                    LogOffRedirectError = UNEXPECTEDERROR;
                    return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = UNEXPECTEDERROR });
                }
            }

            // An empty JSON result here means every check for the mode passed.
            return JsonEmptyResult();
        }
        #endregion

        #region SelectGroup Popup

        /// <summary>
        /// Opens the group selection popup; a non-empty groupId must match the key pattern and
        /// popupAction must be 0, 1 or 2, and both are passed to the view through EncodeString.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult SelectGroupPopup(string groupId, int popupAction)
        {
            // validate input strings passed
            if (!string.IsNullOrEmpty(groupId))
            {
                if (!ProxyUtils.ValidateKeyPattern(groupId))
                {
                    PrxLog.WriteWarning("PopupsController::SelectGroupPopup - Invalid groupId:{0} value passed.", groupId);
                    LogOffRedirectError = UNEXPECTEDERROR;
                    return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = UNEXPECTEDERROR });
                }
            }
            //popupAction
            if (popupAction < 0 || popupAction > 2)
            {
                // Any popupAction below 0 or above 2 is rejected with the generic logoff error.
                PrxLog.WriteWarning("PopusController::SelectGroupPopup::Invalid popupAction number:{0} specified.", popupAction);
                LogOffRedirectError = UNEXPECTEDERROR;
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = UNEXPECTEDERROR });
            }

            ViewData["SelectedGroupId"] = ProxyUtils.EncodeString(groupId);
            ViewData["PopupAction"] = ProxyUtils.EncodeString(popupAction.ToString());

            return PartialView("~/Views/Controls/Popups/SelectGroup.ascx");
        }
        #endregion

        #region AddUserGroup Popup Action

        /// <summary>
        /// Builds the group form for a new group under parentGroupId: GroupId is Guid.Empty and
        /// DisplayGroupId empty, unlike the edit popup which fills both, and the group is Normal
        /// with permission inheritance and modify rights set.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult AddUserGroupPopup(Guid parentGroupId)
        {
            try
            {
                var userGroupNode = new UserGroupNode();
                userGroupNode.GroupId = System.Guid.Empty;
                userGroupNode.DisplayGroupId = string.Empty;
                userGroupNode.ParentGroupId = parentGroupId.ToString();
                userGroupNode.GroupName = string.Empty;
                userGroupNode.GroupDescription = string.Empty;
                userGroupNode.InheritPermissions = true;
                userGroupNode.ModifyPermission = true;
                userGroupNode.GroupType = GroupType.Normal;

                return PartialView("~/Views/Controls/Base/UserGroup.ascx", userGroupNode);
            }
            catch (Exception ex)
            {
                // The parent id is logged with the exception before the error view is returned.
                PrxLog.WriteWarning("PopupsController::AddUserGroupPopup - parentgroupId:{0} passed.", parentGroupId);
                PrxLog.WriteException(ex);
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = ex });
            }
        }
        #endregion

        #region EditUserGroup Popup Action

        /// <summary>
        /// Builds the same group form from an existing group, optionally read-only; lookup and
        /// security errors are logged with the groupId and shown in the error view.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult EditUserGroupPopup(Guid groupId, string readOnly)
        {
            try
            {
                // Only "1" means read-only; null, empty, "0" or "true" all leave the form
                // editable.
                bool readOnlyValue = !string.IsNullOrEmpty(readOnly) ? readOnly.Equals("1") : false;

                var group = Models.SessionUserGroupRepository.GetGroupById(ProxyTokenId, ProxyUserCategory, groupId, IsGWAAccessAllowed);
                // ApplyUserGroupSecurity runs on the group before its fields are copied, so
                // whatever it sets on the group is what the form receives.
                ApplyUserGroupSecurity(group);
                var userGroupNode = new UserGroupNode();
                userGroupNode.GroupId = group.GroupId;
                // The display id is the braced "B" form in uppercase.
                userGroupNode.DisplayGroupId = group.GroupId.ToString("B").ToUpper();
                userGroupNode.ParentGroupId = group.ParentGroupId.ToString();
                userGroupNode.GroupName = group.GroupName;
                userGroupNode.GroupDescription = group.GroupDescription;
                userGroupNode.InheritPermissions = group.InheritPermissions;
                // The read-only flag can only take away the modify right the group grants, never
                // add it.
                userGroupNode.ModifyPermission = group.ModifyPermission && !readOnlyValue;
                userGroupNode.GroupType = group.GroupType;

                return PartialView("~/Views/Controls/Base/UserGroup.ascx", userGroupNode);
            }
            catch (Exception ex)
            {
                PrxLog.WriteWarning("PopupsController::EditUserGroupPopup - groupId:{0} passed.", groupId);
                PrxLog.WriteException(ex);
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = ex });
            }
        }

        #endregion

        #region ActiveRemoteService Popup Action

        /// <summary>
        /// Shows the active master services of one client process. A non-empty clientKey must match
        /// the key pattern, and processId must parse as a GUID or the logoff error is returned.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ActiveMasterServicePopup(string clientKey, string processId, string hostKey, string clientTarget)
        {
            // validate input strings passed
            if (!string.IsNullOrEmpty(clientKey))
            {
                if (!ProxyUtils.ValidateKeyPattern(clientKey))
                {
                    PrxLog.WriteWarning("PopupsController::ActiveMasterServicePopup - Invalid clientKey:{0} value passed.", clientKey);
                    LogOffRedirectError = UNEXPECTEDERROR;
                    return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = UNEXPECTEDERROR });
                }
            }

            Guid gProcessId;
            // An empty or malformed processId both take the else branch below.
            if (!string.IsNullOrEmpty(processId) && Guid.TryParse(processId, out gProcessId))
            {
                var activeMasterServices = SessionActivityRepository.ActiveMasterServicesView(clientKey, gProcessId, hostKey,
                    GatewayUserTimeOffset, ProxyTokenId, UserDateTimeFormat);

                // ClientTarget is the station name of the host of the first listed service; with
                // no services it is not set.
                if (activeMasterServices.Count() > 0)
                {
                    ViewData["ClientTarget"] = Models.SessionUserHostRepository.GetHostByHostKey(activeMasterServices.First().HostKey, ProxyUserCategory, GatewayUserTimeOffset, UserDateTimeFormat, ProxyTokenId, IsOperationModeHosted).StationName;
                }

                return PartialView("~/Views/Controls/Active/ActiveMasterServicesView.ascx", activeMasterServices);
            }
            else
            {
                PrxLog.WriteWarning("PopupsController::ActiveMasterServicePopup - Invalid processId:{0} value passed.", processId);
                LogOffRedirectError = UNEXPECTEDERROR;
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = UNEXPECTEDERROR });
            }
        }
        #endregion

        #region ActiveHostService Popup Action

        /// <summary>
        /// Shows the services currently active on one host; a non-empty hostKey must match the key
        /// pattern.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ActiveHostServicePopup(string hostKey)
        {
            // validate input strings passed
            if (!string.IsNullOrEmpty(hostKey))
            {
                if (!ProxyUtils.ValidateKeyPattern(hostKey))
                {
                    PrxLog.WriteWarning("PopupsController::ActiveHostServicePopup - Invalid hostKey:{0} value passed.", hostKey);
                    LogOffRedirectError = UNEXPECTEDERROR;
                    return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = UNEXPECTEDERROR });
                }
            }


            ActiveHostServiceCollection activeHostServices = null;
            // The data manager is disposed once the collection has been fetched; the collection
            // itself is what goes to the view.
            using (var dataMgr = new PrxActiveDataManager())
            {
                activeHostServices = dataMgr.GetActiveHostServices(hostKey, GatewayUserTimeOffset, UserDateTimeFormat);
            }

            return PartialView("~/Views/Controls/Active/ActiveHostServicesView.ascx", activeHostServices);
        }
        #endregion
        #region Export Action
        /// <summary>
        /// Builds the export options popup for one site section id; an empty sid or one with no
        /// section name returns the logoff error.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ExportPopup(string sid)
        {
            // validate input strings passed
            if (!string.IsNullOrEmpty(sid))
            {
                // sid is accepted only when SiteManager.ProxySection gives a non-empty section
                // name for it.
                if (!string.IsNullOrEmpty(SiteManager.ProxySection.GetSectionName(sid)))
                {
                    // A new export starts as Excel XSSF for the first page, with the section id
                    // and its display name both passed through EncodeString.
                    var exportModel = new Export();
                    exportModel.ExptMode = ExportMode.New;
                    exportModel.ExptTo = ExportTo.ExcelXSSF;
                    exportModel.ExptPage = ExportPage.FirstPage;
                    exportModel.ExptTarget = ProxyUtils.EncodeString(sid);
                    exportModel.ExptTargetDisplay = ProxyUtils.EncodeString(SiteManager.SectionDisplayName(sid));
                    // The Reports' export actions read expPage 0 as the current page, the lists' ones (hosts,
                    // accounts, recordings) 1; the recordings' one reads expType 0 as CSV.
                    exportModel.CurrentPageValue = sid.StartsWith("Section.Analytics") ? (int)ExportDataScope.ExportCurrent : 1;
                    exportModel.CsvValue = sid == "Section.Recordings" ? 0 : (int)ExportTo.CSV;

                    return PartialView("~/Views/Controls/Popups/Export.ascx", exportModel);
                }
                else
                {
                    PrxLog.WriteWarning("PopupsController::ExportPopup - Invalid sid:{0} value passed.", sid);
                    LogOffRedirectError = UNEXPECTEDERROR;
                    return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = UNEXPECTEDERROR });
                }
            }
            else
            {
                // An empty sid gets the same warning and logoff error as an unknown one.
                PrxLog.WriteWarning("PopupsController::ExportPopup - Invalid sid:{0} value passed.", sid);
                LogOffRedirectError = UNEXPECTEDERROR;
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = UNEXPECTEDERROR });
            }


        }
        #endregion
    }
}
