/*
 * Serves the Recordings section: it renders the page, feeds its grid, shows one session's details
 * in a popup, exports sessions to CSV or Excel, and starts, extends, stops or deletes recordings
 * through the gateway manager. Each action first checks the login and gateway state. On failure it
 * records a reason in LogOffRedirectError and then redirects, returns "logoff" content, or returns
 * a logoff JSON result, depending on how the caller consumes the action. Index only renders an
 * empty shell, and the grid rows come from SelectUserSession. Export writes the file into the
 * ASP.NET session under a fresh GUID and returns a link to GetExportedFile, which reads it back
 * under that key.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Proxy.Entity.Web;
using Proxy.Data;
using Proxy.Common.Enums;
using Proxy.Common.Resources;
using static Proxy.Common.Resources.LocalizeManager;
using Proxy.Common.Utils;
using Proxy.PrxException;
using BrineLio.Helpers;
using BrineLio.Core;
using BrineLio.Models.Home;
using Kendo.Mvc.UI;
using BrineLio.Models.Misc;
using BrineLio.Models;
using Kendo.Mvc;

namespace BrineLio.Controllers
{
    /// <summary>
    /// Every action body sits in try/catch, so no exception leaves the controller. Errors come back
    /// as a redirect, a partial view or a JSON payload, depending on whether the action is a full
    /// page, a popup or an AJAX call.
    /// </summary>
    public class RecordingsController : RefactorController
    {
        /// <summary>
        /// Builds the Recordings page. When hostId is given, it preloads the host filter and sets
        /// AutoExec to "1" so the view can start a search at once. Any failed check leads to a
        /// redirect to the log-off page with a reason set.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult Index(string hostId)
        {
            try
            {
                if (!CheckGatewayContext())                                                         // check if user is loggedon
                {
                    return View("~/Views/Account/LogOn.aspx");
                }

                if (!SetTopLevelAccess())                                                           // get access level to view page
                {
                    LogOffRedirectError = CheckInitializationFailedError();

                    return Redirect(LogOffUrl);
                }

                // Even a logged-in user with top-level access is sent to log off unless their role
                // grants the Section.Recordings entry.
                if (!CheckUserAccessByRole("Section.Recordings"))
                {
                    LogOffRedirectError = ACCESSDENIED;

                    return Redirect(LogOffUrl);
                }

                // An empty hostId is allowed and simply means no preselected host. A non-empty one
                // must match the key pattern before it is used in a lookup, or the request ends
                // with an unexpected-error logoff.
                if (!string.IsNullOrEmpty(hostId) && !ProxyUtils.ValidateKeyPattern(hostId))
                {
                    LogManager.PrxLog.WriteWarning("RecordingsController::Index - Invalid hostId:{0} value passed.", hostId);

                    LogOffRedirectError = UNEXPECTEDERROR;

                    return Redirect(LogOffUrl);
                }

                LogManager.PrxLog.WriteInfo("RecordingsController.Index()");

				// These are defaults for the view. AutoExec stays "0" and the workstation fields
				// stay empty unless the hostId branches below replace them.
				ViewData["AutoExec"] = "0";
				ViewData["total"] = 0;
                ViewData["UserDateTimeFormat"] = CalendarDateTimeFormat;
                ViewData["UserTime"] = GetUserLocalTime();
                ViewData["WorkstationId"] = string.Empty;
                ViewData["WorkstationName"] = string.Empty;
                string hostName = null;
                ProxyHost selectedHost = null;

                if (!string.IsNullOrEmpty(hostId))
                {
                    // A hostId containing "Application" is treated as a host key. It is looked up
                    // with a "w=" prefix, and AutoExec is set whether or not a host is found.
                    if (hostId.Contains("Application"))
                    {
                        selectedHost = SessionUserHostRepository.GetHostByHostKey("w=" + hostId, 
                            ProxyUserCategory, 
                            GatewayUserTimeOffset, 
                            UserDateTimeFormat, 
                            ProxyTokenId, 
                            IsOperationModeHosted);
                        ViewData["AutoExec"] = "1";
                    }
                    else
                    {
                        // Any other hostId must parse as a GUID. A value that fails to parse
                        // leaves AutoExec at "0" and the page opens unfiltered.
                        if (Guid.TryParse(hostId, out Guid hostGuid))
                        {
                            selectedHost = SessionUserHostRepository.GetHostById(hostGuid, ProxyUserCategory, GatewayUserTimeOffset, UserDateTimeFormat, ProxyTokenId, true, IsOperationModeHosted);
                            ViewData["AutoExec"] = "1";

                            if(selectedHost != null)
                            {                                
                                // A negative Transience pins the grid to that workstation by id
                                // and name. Any other value only pre-fills the quick-search box
                                // with the station name.
                                if (selectedHost.Transience < 0)
                                {
                                    ViewData["WorkstationId"] = hostGuid.ToString();
                                    ViewData["WorkstationName"] = selectedHost.StationName;
                                }
                                else
                                {
                                    hostName = selectedHost.StationName;
                                }
                            }
                        }
                    }
                }
                   
                // DefaultValue is null unless the GUID branch found a host with non-negative
                // Transience. In that case the box opens holding that station name.
                ViewData["QuickSearchModel"] = new QuickSearch { LabelClass = "detailWidth", Width = 300, ClickAction = "SearchSession()", Hint = "Contains", Label = "Host Name", DefaultValue = hostName, DisplayAdvancedLink = true, DisplayRequired = false, ReSize = false };

				int recSessionCount = 0;
				UserSessionCollection recordingsSession = new UserSessionCollection();

                
                // The count is always 0 here because the grid asks SelectUserSession for the real
                // rows and total after the page loads.
                ViewData["total"] = recSessionCount;

                return View();
			}
            catch (Exception ex)
            {
                // SQL failures log off with the database-connection message. Any other exception
                // logs off with the generic unexpected-error message.
                Proxy.Log.LogManager.PrxLog.WriteWarning("RecordingsController::Index");

                LogManager.PrxLog.WriteException(ex);

                LogOffRedirectError = (IsSqlException(ex) ? DBCONNECTIONERROR : UNEXPECTEDERROR);

                return Redirect(LogOffUrl);
            }
        }

        /// <summary>
        /// Kendo grid data source. It turns the filter fields and the grid's sort and page state
        /// into a search, runs it, sets per-row permissions and link flags, and returns the rows
        /// grouped by RecordingGroup.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult SelectUserSession([DataSourceRequest]DataSourceRequest request, string stationName, string machineName,
                                                                          string startTime, string endTime, string startedBy,
                                                                          string startedByAuthority, string startRecSpan, string endRecSpan, string hostUser,
                                                                          string groupBy, string hostId, string subscription)
        {
            try
            {

                if (CheckInitialization(true))
                {
                    // The client can send the literal text "null" for a blank field. Each such
                    // field is turned into a real null so that it adds no filter.
                    if (!string.IsNullOrEmpty(stationName) && stationName.Equals("null"))
                        stationName = null;

                    if (!string.IsNullOrEmpty(machineName) && machineName.Equals("null"))
                        machineName = null;

                    if (!string.IsNullOrEmpty(startTime) && startTime.Equals("null"))
                        startTime = null;

                    if (!string.IsNullOrEmpty(endTime) && endTime.Equals("null"))
                        endTime = null;

                    if (!string.IsNullOrEmpty(startedBy) && startedBy.Equals("null"))
                        startedBy = null;

                    if (!string.IsNullOrEmpty(startedByAuthority) && startedByAuthority.Equals("null"))
                        startedByAuthority = null;

                    if (!string.IsNullOrEmpty(startRecSpan) && startRecSpan.Equals("null"))
                        startRecSpan = null;

                    if (!string.IsNullOrEmpty(endRecSpan) && endRecSpan.Equals("null"))
                        endRecSpan = null;

                    if (!string.IsNullOrEmpty(hostId) && hostId.Equals("null"))
                        hostId = null;

                    if(!string.IsNullOrEmpty(subscription) && subscription.Equals("null"))
                    {
                        subscription = null;
                    }

                    // Builds an ORDER BY style list from the grid sorts. For example,
                    // StartTimeDisplay ascending then Size descending gives "StartTime ASC,
                    // SizeBytes DESC".
                    var sortExpr = new StringBuilder();
                    bool firstTime = true;

                    foreach (var sort in request.Sorts)
                    {
                        // A member holding anything but letters or digits is dropped, so only
                        // plain column names can reach the sort expression. firstTime is only
                        // cleared after an append, so a dropped sort never leaves a stray comma.
                        if (string.IsNullOrEmpty(sort.Member) || !sort.Member.All(char.IsLetterOrDigit))
                            continue;

                        if (!firstTime)
                            sortExpr.Append(", ");

                        string sortMember = sort.Member;
                        
                        // The grid sorts on formatted display columns. They are mapped here to the
                        // underlying sortable fields, and both Size and SizeBytesDisplay map to
                        // SizeBytes.
                        if (sortMember.Equals("DurationDisplay"))
                            sortMember = "Duration";
                        else if (sortMember.Equals("StartTimeDisplay"))
                            sortMember = "StartTime";
                        else if (sortMember.Equals("SizeBytesDisplay"))
                            sortMember = "SizeBytes";
                        else if (sortMember.Equals("HostIpAddress"))
                            sortMember = "IpAddress";
                        else if (sortMember.Equals("Size"))
                            sortMember = "SizeBytes";
                        else if (sortMember.Equals("Subscription"))
                        {
                            sortMember = "Tenant";
                        }

                        sortExpr.AppendFormat("{0} {1}", sortMember, sort.SortDirection == System.ComponentModel.ListSortDirection.Ascending ? "ASC" : "DESC");

                        firstTime = false;
                    }

                    int recSessionCount = 0;
                    
                    // Only stationName is decoded before being escaped. machineName and
                    // subscription are escaped as received, while the user fields are decoded and
                    // then escaped with the query variant.
                    stationName = ProxyUtils.DecodeInput(stationName);

                    using (var sessionDataManager = new PrxSessionDataManager())
                    {
                        UserSessionSearchCriteria gsearchcriteria = new UserSessionSearchCriteria();
                        int? nullReset = null;

                        gsearchcriteria.StationName = ProxyUtils.EscapeInputString(stationName);
                        gsearchcriteria.MachineName = ProxyUtils.EscapeInputString(machineName);                        
                        gsearchcriteria.StartedBy = ProxyUtils.EscapeInputStringQuery(ProxyUtils.DecodeInput(startedBy));
                        gsearchcriteria.StartedByAuthority = ProxyUtils.EscapeInputStringQuery(ProxyUtils.DecodeInput(startedByAuthority));
                        gsearchcriteria.UserCategory = (Proxy.Common.Enums.ProxyUserCategory)ProxyUserCategory;
                        gsearchcriteria.WorkstationUser = ProxyUtils.EscapeInputStringQuery(ProxyUtils.DecodeInput(hostUser));
                        gsearchcriteria.Subscription = ProxyUtils.EscapeInputString(subscription);

                        // Escaping can leave an empty string. That is turned back into null so the
                        // search treats the field as unset rather than matching empty values.
                        if (string.IsNullOrEmpty(gsearchcriteria.StartedBy))
                            gsearchcriteria.StartedBy = null;

                        if (string.IsNullOrEmpty(gsearchcriteria.StartedByAuthority))
                            gsearchcriteria.StartedByAuthority = null;

                        // Either date is parsed only when present. If either fails to parse, the
                        // whole request returns an empty result instead of logging the user off.
                        try
                        {
                            if (!string.IsNullOrEmpty(startTime))
                                gsearchcriteria.StartTime = TransformUtils.ParseDateTime(ProxyUtils.DecodeInput(startTime));

                            if (!string.IsNullOrEmpty(endTime))
                                gsearchcriteria.EndTime = TransformUtils.ParseDateTime(ProxyUtils.DecodeInput(endTime));
                        }
                        catch (Exception)
                        {
                            LogManager.PrxLog.WriteWarning("RecordingsController::SelectUserSession - Invalid Start Time: {0} OR End Time: {1}  passed.",
                                ProxyUtils.DecodeInput(startTime), ProxyUtils.DecodeInput(endTime));

                            // Total uses recSessionCount, which is still 0 at this point, so the
                            // grid shows no rows and a zero count.
                            var emptyResult = new DataSourceResult
                            {
                                Data = new UserSessionCollection(),
                                Total = recSessionCount
                            };

                            return Json(emptyResult, JsonRequestBehavior.AllowGet);
                        }

                        // Each span is multiplied by 60, so "5" becomes 300. A non-numeric span
                        // makes Int32.Parse throw, which reaches the outer catch and returns
                        // logoff.
                        gsearchcriteria.StartRecSpan = string.IsNullOrEmpty(startRecSpan) ? nullReset : Int32.Parse(startRecSpan) * 60;
                        gsearchcriteria.EndRecSpan = string.IsNullOrEmpty(endRecSpan) ? nullReset : Int32.Parse(endRecSpan) * 60;

                        // Kendo pages start at 1 and the search pages start at 0, so grid page 3
                        // becomes PageNumber 2.
                        gsearchcriteria.RowsPerPage = request.PageSize;
                        gsearchcriteria.PageNumber = request.Page - 1;
                        gsearchcriteria.SortExpression = sortExpr.ToString();
                        gsearchcriteria.LocalTimeOffset = GatewayUserTimeOffset;
                        gsearchcriteria.DateTimeFormat = UserDateTimeFormat;

                        // A hostId that is not a GUID is ignored, and the search then covers every
                        // host.
                        if (!string.IsNullOrEmpty(hostId) && Guid.TryParse(hostId, out Guid hostGuid))
                        {
                            gsearchcriteria.WorkstationId = hostGuid.ToString();
                        }

                        bool hostLinkableVRender;
                        // These flags depend only on the browser, so they are computed once and
                        // copied onto every row in the loop below. Only a "win" browser OS enables
                        // the master playback link.
                        bool hostLinkable = IsBrowserHostLinkable(out hostLinkableVRender);
                        bool playbackMasterEnabled = BrowserInfo.BrowserOSType.Equals("win");
                        // recSessionCount receives the total number of matches across all pages,
                        // not just the count of this page, and that total is what the grid
                        // receives.
                        var sessions = sessionDataManager.GetSessionForCriteria(gsearchcriteria, ProxyTokenId, out recSessionCount);

                        var recordingsSession = new UserSessionCollection();
                        var maxAccessCollection = new Dictionary<string, int>();
                        string dictionaryKey = string.Empty;
                        // If groupBy does not name a RecordingGroupBy value, TryParse leaves the
                        // enum at its default value, and each row gets that default grouping.
                        System.Enum.TryParse<RecordingGroupBy>(groupBy, out RecordingGroupBy recordingGrouping);

                        foreach (var item in sessions)
                        {
                            // A session with Transience 0 is keyed by its HostKey. Any other
                            // session is keyed as "w=" plus its workstation GUID in lower-case
                            // braced form, which is the same "w=" prefix that Index adds to host
                            // keys.
                            if (item.Transience == 0)
                                dictionaryKey = item.HostKey;
                            else
                                dictionaryKey = $"w={item.WorkstationId.ToString("B").ToLower()}";

                            // Only the first session seen for a key, in result order, stores its
                            // SessionMaxAccess. Later sessions with the same key are checked
                            // against that first value, not their own.
                            if (!maxAccessCollection.ContainsKey(dictionaryKey))
                            {
                                maxAccessCollection.Add(dictionaryKey, item.SessionMaxAccess);
                            }

							// In hosted mode, EveryoneSub, ServiceOperator and PlatformOperator
							// users never get playback rights. Everyone else is checked against
							// the host's stored max access. The ?: applies to the whole ||
							// condition.
							item.PlayRecordingPermission = !IsOperationModeHosted || (ProxyUserCategory != UserCategoryEnum.EveryoneSub && ProxyUserCategory != UserCategoryEnum.ServiceOperator && ProxyUserCategory != UserCategoryEnum.PlatformOperator) ? GatewayContext.SecurityManager.CheckPermission(2, maxAccessCollection[dictionaryKey]): false;
							// Delete rights are checked against the same per-host max access with
							// no user-category exception, so a hosted operator may be able to
							// delete a session they cannot play.
							item.DeleteSessionPermission = GatewayContext.SecurityManager.CheckPermission(DELETE, maxAccessCollection[dictionaryKey]);
                            item.IsModEnabled = IsMODLicensed;
                            item.DisplayClickOnceLink = hostLinkable;
                            item.DisplayWebRPLink = WebRCReady;
                            item.DisplayMasterLink = playbackMasterEnabled;
                            item.RecordingGrouping = recordingGrouping;

                            recordingsSession.Add(item);
                        }

                        // Rows are always grouped on RecordingGroup, whatever grouping the grid
                        // asked for. Each row's RecordingGrouping, set above, decides the group it
                        // falls into.
                        var groupDescriptor = new GroupDescriptor();
                        groupDescriptor.Member = "RecordingGroup";

                        ViewData["total"] = recSessionCount;
                        
                        // Total is the count across all pages, so Kendo can show the right number
                        // of pages even though Data holds a single page.
                        var result = new DataSourceResult
                        {
                            Data = recordingsSession.AsQueryable().ApplySessionGrouping(new List<GroupDescriptor> { groupDescriptor }),
                            Total = recSessionCount
                        };

                        return Json(result);


                    }
                }
                else
                {
                    // If the gateway check fails, the action returns the plain content "logoff"
                    // instead of JSON, and LogOffRedirectError holds the reason shown on the
                    // log-off page.
                    LogManager.PrxLog.WriteWarning("RecordingsController::SelectUserSession::GatewayDisconnect");

                    LogOffRedirectError = CheckInitializationFailedError();

                    return GenerateContentResult("logoff");
                }
            }
            catch (InvalidSessionStartException)
            {
                // An invalid server session logs the user off with the server-session message.
                LogManager.PrxLog.WriteWarning("RecordingsController::SelectUserSession::InvalidSessionStart");

                LogOffRedirectError = SERVERSESSIONERROR;
                
                return GenerateContentResult("logoff");
            }
            catch (Exception ex)
            {
                // Any other failure, including a bad span number, logs off with either the
                // database or the generic message.
                LogManager.PrxLog.WriteWarning("RecordingsController::SelectUserSession");

                LogManager.PrxLog.WriteException(ex);

                LogOffRedirectError = IsSqlException(ex) ? DBCONNECTIONERROR : UNEXPECTEDERROR;

                return GenerateContentResult("logoff");
            }
        }

        /// <summary>
        /// Returns the detail popup for one session as label/value rows. An empty sessionId returns
        /// an empty JSON result instead of a view.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult UserSessionDetail(string sessionId)
        {
            try
            {
                if (CheckInitialization(true))
                {
                    if (!string.IsNullOrEmpty(sessionId))
                    {
                        using (var sessionDataManager = new PrxSessionDataManager())
                        {
                            // Guid.Parse throws on a malformed id. That lands in the generic catch
                            // and renders the error popup with the exception attached.
                            var userSession = sessionDataManager.GetSessionById(Guid.Parse(sessionId), GatewayUserTimeOffset, UserDateTimeFormat);
                            var userDisplay = new DetailDisplay();
                            userDisplay.DisplayHeader = false;
                            userDisplay.Header = string.Empty;
                            userDisplay.BtnDisplay = string.Empty;
                            var userItems = new DetailDisplayItemCollection();

                            // SettingSortOrder sets the display order of the rows. The GUID fields
                            // use the "B" format, which wraps them in braces.
                            userItems.Add(new DetailDisplayItem { SettingDescription = "Session Id", SettingValue = userSession.SessionId.ToString("B"), SettingSortOrder = 1 });
                            userItems.Add(new DetailDisplayItem { SettingDescription = "Host key", SettingValue = userSession.HostKey, SettingSortOrder = 3 });
                            userItems.Add(new DetailDisplayItem { SettingDescription = "Workstation Id", SettingValue = userSession.WorkstationId.ToString("B"), SettingSortOrder = 4 });
                            userItems.Add(new DetailDisplayItem { SettingDescription = "Workstation user", SettingValue = userSession.WorkstationUser, SettingSortOrder = 5 });
                            userItems.Add(new DetailDisplayItem { SettingDescription = "Recording file", SettingValue = userSession.RecordingFile, SettingSortOrder = 6 });
                            userItems.Add(new DetailDisplayItem { SettingDescription = "File size", SettingValue = userSession.SizeBytesDisplay, SettingSortOrder = 7 });
                            userItems.Add(new DetailDisplayItem { SettingDescription = "Start time", SettingValue = userSession.StartTimeDisplay, SettingSortOrder = 8 });
                            userItems.Add(new DetailDisplayItem { SettingDescription = "Duration", SettingValue = userSession.DurationDisplay, SettingSortOrder = 9 });
                            userItems.Add(new DetailDisplayItem { SettingDescription = "Started by", SettingValue = userSession.StartedBy, SettingSortOrder = 10 });
                            userItems.Add(new DetailDisplayItem { SettingDescription = "Started by Authority", SettingValue = userSession.StartedByAuthority, SettingSortOrder = 11 });
                            userItems.Add(new DetailDisplayItem { SettingDescription = "File Type version", SettingValue = userSession.FileTypeVersion.ToString(), SettingSortOrder = 12 });
                            userItems.Add(new DetailDisplayItem { SettingDescription = "Extension Tag", SettingValue = userSession.ExtensionTag, SettingSortOrder = 13 });
							userItems.Add(new DetailDisplayItem { SettingDescription = "Station name", SettingValue = userSession.StationName, SettingSortOrder = 14 });
                            userItems.Add(new DetailDisplayItem { SettingDescription = "Machine name", SettingValue = userSession.MachineName, SettingSortOrder = 15 });
                            userItems.Add(new DetailDisplayItem { SettingDescription = "IP Address", SettingValue = userSession.IpAddress, SettingSortOrder = 16 });
                            userItems.Add(new DetailDisplayItem { SettingDescription = "Max Extents height ", SettingValue = userSession.MaxExtentsHeight.ToString(), SettingSortOrder = 17 });
                            userItems.Add(new DetailDisplayItem { SettingDescription = "Max Extents width", SettingValue = userSession.MaxExtentsWidth.ToString(), SettingSortOrder = 18 });
                            // The display mode is shown as its friendly text followed by the raw
                            // value in hex, so 10 is shown with " (0xA)" appended.
                            userItems.Add(new DetailDisplayItem { SettingDescription = "Display Mode(s)", SettingValue = (userSession.DisplayModeDisplay + string.Format(" (0x{0:X})", userSession.DisplayMode)), SettingSortOrder = 19 });
                            userDisplay.Items = userItems;

                            return PartialView("~/Views/Controls/Popups/DetailDisplay.ascx", userDisplay);
                        }
                    }

                    return JsonEmptyResult();
                }
                else
                {
                    LogManager.PrxLog.WriteWarning("RecordingsController::UserSessionDetail::GatewayDisconnect");

                    LogOffRedirectError = CheckInitializationFailedError();

                    // When the gateway check fails, the popup is replaced by an error partial in
                    // logoff mode with the reason as its message, and LogOffRedirectError is set
                    // to the same reason.
                    ErrorData errorModel = new ErrorData
                    {
                        ExceptionToReport = null,
                        ViewMode = "logoff",
                        Message = CheckInitializationFailedError()
                    };

                    return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", errorModel);
                }
            }
            catch (InvalidSessionStartException)
            {
                LogManager.PrxLog.WriteWarning("RecordingsController::UserSessionDetail::InvalidSessionStart");

                LogOffRedirectError = SERVERSESSIONERROR;
                
                // An invalid session start also renders the logoff error popup, with the
                // server-session message.
                ErrorData errorModel = new ErrorData
                {
                    ExceptionToReport = null,
                    ViewMode = "logoff",
                    Message = SERVERSESSIONERROR
                };

                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", errorModel);
            }
            catch (Exception ex)
            {
                Proxy.Log.LogManager.PrxLog.WriteWarning("RecordingsController::UserSessionDetail");

                LogManager.PrxLog.WriteException(ex);

                LogOffRedirectError = IsSqlException(ex) ? DBCONNECTIONERROR : UNEXPECTEDERROR;

                // Other failures render the error popup with the exception attached and no logoff
                // view mode, although LogOffRedirectError is still set.
                var errorData = new ErrorData() { ExceptionToReport = ex };
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", errorData);
            }
        }

        /// <summary>
        /// Runs the same kind of search as SelectUserSession, builds a CSV or .xlsx file, stores it
        /// in session state and returns a download link. Every failure is returned as a JSON error
        /// instead of a logoff.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ExportUserSession(string stationName, string machineName,
                                              string startTime, string endTime, string startedBy,
                                              string startedByAuthority, string startRecSpan, string endRecSpan, string hostUser,
                                              string groupBy, string hostId, int pageNum, int pageSize, string expType, string expMode, string expPage)
        {
            try
            {
                if (!string.IsNullOrEmpty(stationName) && stationName.Equals("null"))
                    stationName = null;

                if (!string.IsNullOrEmpty(machineName) && machineName.Equals("null"))
                    machineName = null;

                if (!string.IsNullOrEmpty(startTime) && startTime.Equals("null"))
                    startTime = null;

                if (!string.IsNullOrEmpty(endTime) && endTime.Equals("null"))
                    endTime = null;

                if (!string.IsNullOrEmpty(startedBy) && startedBy.Equals("null"))
                    startedBy = null;

                if (!string.IsNullOrEmpty(startedByAuthority) && startedByAuthority.Equals("null"))
                    startedByAuthority = null;

                if (!string.IsNullOrEmpty(startRecSpan) && startRecSpan.Equals("null"))
                    startRecSpan = null;

                if (!string.IsNullOrEmpty(endRecSpan) && endRecSpan.Equals("null"))
                    endRecSpan = null;

                if (!string.IsNullOrEmpty(hostId) && hostId.Equals("null"))
                    hostId = null;

                // recSessionCount is only filled as an out argument and is not used afterwards.
                int recSessionCount = 0;

                stationName = ProxyUtils.DecodeInput(stationName);

                using (var sessionDataManager = new PrxSessionDataManager())
                {
                    UserSessionSearchCriteria gsearchcriteria = new UserSessionSearchCriteria();
                    int? nullReset = null;

                    gsearchcriteria.StationName = ProxyUtils.EscapeInputString(stationName);
                    gsearchcriteria.MachineName = ProxyUtils.EscapeInputString(machineName);
                    gsearchcriteria.UserCategory = (Proxy.Common.Enums.ProxyUserCategory)ProxyUserCategory;
                    gsearchcriteria.StartedBy = ProxyUtils.EscapeInputStringQuery(ProxyUtils.DecodeInput(startedBy));
                    gsearchcriteria.StartedByAuthority = ProxyUtils.EscapeInputStringQuery(ProxyUtils.DecodeInput(startedByAuthority));
                    gsearchcriteria.WorkstationUser = ProxyUtils.EscapeInputStringQuery(ProxyUtils.DecodeInput(hostUser));

                    if (string.IsNullOrEmpty(gsearchcriteria.StartedBy))
                        gsearchcriteria.StartedBy = null;

                    if (string.IsNullOrEmpty(gsearchcriteria.StartedByAuthority))
                        gsearchcriteria.StartedByAuthority = null;

                    // Both dates are parsed unconditionally, not only when present. A parse
                    // failure is rethrown as a BrineLioException with the ERRORPARSING message and
                    // the original exception inside.
                    try
                    {
                        gsearchcriteria.StartTime = TransformUtils.ParseDateTime(ProxyUtils.DecodeInput(startTime));
                    }
                    catch (System.Exception e)
                    {
                        throw new BrineLioException(string.Format(ERRORPARSING, "Start Time(From)"), e);
                    }

                    try
                    {
                        gsearchcriteria.EndTime = TransformUtils.ParseDateTime(ProxyUtils.DecodeInput(endTime));
                    }
                    catch (System.Exception e)
                    {
                        throw new BrineLioException(string.Format(ERRORPARSING, "Start Time(To)"), e);
                    }

                    gsearchcriteria.StartRecSpan = string.IsNullOrEmpty(startRecSpan) ? nullReset : Int32.Parse(startRecSpan) * 60;
                    gsearchcriteria.EndRecSpan = string.IsNullOrEmpty(endRecSpan) ? nullReset : Int32.Parse(endRecSpan) * 60;

                    // By default the export takes up to 999999 rows from page 0, which is in
                    // effect every match.
                    gsearchcriteria.RowsPerPage = 999999;
                    gsearchcriteria.PageNumber = 0;
                    
                    var newExp = 0;
                    // When expPage is "1", only the grid's current page is exported. For example,
                    // pageNum 2 with pageSize 50 gives PageNumber 1 and 50 rows. Any other value
                    // keeps the full export.
                    if (Int32.TryParse(expPage, out newExp))
                    {
                        if (newExp == 1)
                        {
                            gsearchcriteria.RowsPerPage = pageSize;
                            gsearchcriteria.PageNumber = (pageNum-1);
                        }
                    }

                    // The export ignores the grid's sort and always orders by station name, then
                    // start time.
                    gsearchcriteria.SortExpression = "StationName, StartTime";

                    if (!string.IsNullOrEmpty(hostId) && Guid.TryParse(hostId, out Guid hostGuid))
                    {
                        gsearchcriteria.WorkstationId = hostGuid.ToString();
                    }

                    var sessions = sessionDataManager.GetSessionForCriteria(gsearchcriteria, ProxyTokenId, out recSessionCount);

                    // An empty search is thrown as a BrineLioException, so the client gets the
                    // SEARCHRETURNEDNOROWS message as a JSON error instead of an empty file.
                    if (sessions.Count() == 0) { throw new BrineLioException(SEARCHRETURNEDNOROWS); }

                    int intExpMode = 0;
                    int intExpType = 0;

                    // Both numbers must parse before any file is built. Otherwise the else branch
                    // throws an exception naming the value that failed.
                    var convMode = int.TryParse(expMode, out intExpMode);
                    var convType = int.TryParse(expType, out intExpType);

                    // Type 0 gives CSV and every other parsed type gives an .xlsx. The mode number
                    // is cast straight to ExportMode.
                    if (convMode && convType)
                    {
                        string downloadLink = string.Empty;

                        if (intExpType == 0)
                        {
                            // A fresh GUID is used as the session key for each export, so repeated
                            // exports do not overwrite one another before they are downloaded.
                            string tempGuid = Guid.NewGuid().ToString();

                            downloadLink = Url.Action("GetExportedFile", new { fileKey = tempGuid, fileType = "text/csv", fileName = "Recordings.csv" });

                            // The generated CSV is stored under tempGuid in the session, and the
                            // link above passes the same value as fileKey so GetExportedFile can
                            // find it.
                            PrxContext.Current.HttpContext.Session[tempGuid] = GenerateCSV(CreateSessionExportRows(sessions, (ExportMode)intExpMode, ExportTo.CSV));
                        }
                        else
                        {
                            string tempGuid = Guid.NewGuid().ToString();

                            downloadLink = Url.Action("GetExportedFile", new { fileKey = tempGuid, fileType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", fileName = "Recordings.xlsx" });

                            PrxContext.Current.HttpContext.Session[tempGuid] = GenerateExcel("hosts", CreateSessionExportRows(sessions, (ExportMode)intExpMode, ExportTo.ExcelXSSF));
                        }
                         
                        return GenerateJsonFilePathResult(downloadLink);
                    }
                    else
                    {
                        // This throws into the catch below, which returns the message as a JSON
                        // error. The mode is checked first, so if both values are bad, only the
                        // mode error is reported.
                        if (!convMode) 
                        { throw new Exception("Invalid export mode."); }
                        else if (!convType) 
                        { throw new Exception("Invalid export type."); }
                        else 
                        { throw new Exception("Unknown Error."); }                        
                    }                        
                }
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteWarning("RecordingsController::ExportUserSession");

                LogManager.PrxLog.WriteException(ex);

                // Parse errors, empty results and bad mode or type values all end here and are
                // returned as a JSON error. Unlike the other actions, this one never logs the user
                // off.
                return GenerateJsonResult(ex);
            }
        }

        /// <summary>
        /// Builds the table for export as one header row followed by one row per session. The
        /// header and data rows test the same conditions, Detailed mode and hosted operation, in
        /// the same order, so that columns line up. The table has 7 columns in the simple layout
        /// and 16 in detailed, plus one for Subscription when hosted.
        /// </summary>
        private List<ExpRow> CreateSessionExportRows(IEnumerable<UserSession> sessions, ExportMode expMode, ExportTo expTo)
        {
            List<ExpRow> returnList = new List<ExpRow>();
            List<ExpCell> currentRow = null;

            //Headers
            currentRow = new List<ExpCell>();

            // Detailed mode adds Session Id and Host Key before the common columns and seven
            // technical columns after them.
            if (expMode == ExportMode.Detailed)
            {
                currentRow.Add(new ExpCell("Session Id"));
                currentRow.Add(new ExpCell("Host Key"));
            }
            currentRow.Add(new ExpCell("Station Name"));
            currentRow.Add(new ExpCell("Started By"));
            currentRow.Add(new ExpCell("Started By Authority"));

            // The Subscription column appears only in hosted mode. Its data cell below uses the
            // same check, so a column is never shifted.
            if (this.IsOperationModeHosted)
            {
                currentRow.Add(new ExpCell("Subscription"));
            }

            currentRow.Add(new ExpCell("Host User"));
            // The start time header carries DateTimeOffsetLabel, while the cells hold
            // StartTimeDisplay.
            currentRow.Add(new ExpCell("Start Time" + DateTimeOffsetLabel));
            currentRow.Add(new ExpCell("Duration"));
            currentRow.Add(new ExpCell("Size"));

            if (expMode == ExportMode.Detailed)
            {
                currentRow.Add(new ExpCell("Transience"));
                currentRow.Add(new ExpCell("Workstation Address"));
                currentRow.Add(new ExpCell("Recording File"));
                currentRow.Add(new ExpCell("Duration (sec)"));
                currentRow.Add(new ExpCell("Size (bytes)"));
                currentRow.Add(new ExpCell("Extension Tag"));
                currentRow.Add(new ExpCell("Display Mode(s)"));
            }

            returnList.Add(new ExpRow(currentRow));

            //Data
            foreach (UserSession sesh in sessions)
            {
                // Each data row uses a new list, because the header list has already been given to
                // its ExpRow.
                currentRow = new List<ExpCell>();

                if (expMode == ExportMode.Detailed)
                {
                    // Header cells use the text-only constructor. Data cells also pass a CLR type
                    // and the export target, to ExpCell.
                    currentRow.Add(new ExpCell(sesh.SessionId.ToString(), typeof(string), expTo));
                    currentRow.Add(new ExpCell(sesh.HostKey, typeof(string), expTo));
                }
                currentRow.Add(new ExpCell(ProxyUtils.DecodeString(sesh.StationName), typeof(string), expTo));
                currentRow.Add(new ExpCell(sesh.StartedBy, typeof(string), expTo));
                currentRow.Add(new ExpCell(sesh.StartedByAuthority, typeof(string), expTo));

                if (this.IsOperationModeHosted)
                {
                    currentRow.Add(new ExpCell(sesh.Subscription, typeof(string), expTo));
                }

                currentRow.Add(new ExpCell(sesh.WorkstationUser, typeof(string), expTo));
                currentRow.Add(new ExpCell(sesh.StartTimeDisplay, typeof(string), expTo)); 
                currentRow.Add(new ExpCell(sesh.DurationDisplay, typeof(string), expTo));
                currentRow.Add(new ExpCell(sesh.SizeBytesDisplay, typeof(string), expTo));

                if (expMode == ExportMode.Detailed)
                {
                    // The numeric values are passed as strings tagged int, double or long, next to
                    // the formatted Duration and Size columns already added above.
                    currentRow.Add(new ExpCell(sesh.Transience.ToString(), typeof(int), expTo));
                    currentRow.Add(new ExpCell(sesh.HostIpAddress, typeof(string), expTo));
                    currentRow.Add(new ExpCell(sesh.RecordingFile, typeof(string), expTo));
                    currentRow.Add(new ExpCell(sesh.Duration.ToString(), typeof(double), expTo));
                    currentRow.Add(new ExpCell(sesh.SizeBytes.ToString(), typeof(long), expTo));
                    currentRow.Add(new ExpCell(sesh.ExtensionTag, typeof(string), expTo));
                    currentRow.Add(new ExpCell(sesh.DisplayModeDisplay, typeof(string), expTo));
                }

                returnList.Add(new ExpRow(currentRow));
            }

            return returnList;
        }

		/// <summary>
		/// Asks the gateway to start recording the host identified by hostkey. The recording length
		/// is validated before the gateway check, so a bad value returns a JSON error without
		/// touching the session state.
		/// </summary>
		[HttpPost]
		[ValidateAntiForgeryToken]
		public ActionResult BeginRecording(string recording, string hostkey, string extntag)
		{
			try
			{
                // The extension tag is decoded before it is passed to the gateway.
                extntag = ProxyUtils.DecodeInput(extntag);

				int recordingInt = 0;

				// Only a whole number between 1 and 44640 inclusive is accepted. Text, or a value
				// such as 0 or 44641, returns an error message and never reaches the gateway.
				if (!int.TryParse(recording, out recordingInt))
				{
					return GenerateJsonResultError("Please enter a positive integer.");
				}
				else if (recordingInt < 1 || recordingInt > 44640)
				{
					// The range message is localized for the browser locale, with 1 and 44640
					// filled in as its bounds.
					return GenerateJsonResultError(string.Format(Proxy.Common.Resources.LocalizeManager.Localize.LocalizeString("IDS_ERROR_INT_RANGE", BrowserLocale()), 1, 44640));
				}

				if (CheckInitialization(true))
				{
					// On success the client receives an empty JSON result. A failure from the
					// gateway reaches the generic catch.
					GatewayContext.ProxyGatewayManager.StartRecording(recordingInt, hostkey, extntag);

					return JsonEmptyResult();
				}
				else
				{
					LogManager.PrxLog.WriteWarning("RecordingsController::BeginRecording::GatewayDisconnect");

					LogOffRedirectError = CheckInitializationFailedError();

					// Not ready: the client gets a JSON logoff result carrying the reason.
					return GenerateJsonResultLogoff(CheckInitializationFailedError());
				}
			}
			catch (InvalidSessionStartException)
			{
				LogManager.PrxLog.WriteWarning("RecordingsController::BeginRecording::InvalidSessionStart");

				LogOffRedirectError = SERVERSESSIONERROR;
                
				// An invalid server session is answered with a JSON logoff that carries the
				// server-session message.
				return GenerateJsonResultLogoff(SERVERSESSIONERROR);
			}
			catch (Exception ex)
			{
				LogManager.PrxLog.WriteWarning("RecordingsController::BeginRecording");

				LogManager.PrxLog.WriteException(ex);

				// Other exceptions, including gateway errors, are returned as a JSON error, and
				// the user stays logged in.
				return GenerateJsonResult(ex);
			}
		}

		/// <summary>
		/// Stops a running recording identified by its GUID.
		/// </summary>
		[HttpPost]
		[ValidateAntiForgeryToken]
		public ActionResult EndRecording(string recordingId)
		{
			try
			{
				if (CheckInitialization(true))
				{					
					// The id is converted to the braced "B" form before it is sent. A null or
					// malformed id makes the Guid constructor throw, which is returned as a JSON
					// error by the generic catch.
					GatewayContext.ProxyGatewayManager.StopRecording((new Guid(recordingId)).ToString("B"));

					return JsonEmptyResult();
				}
				else
				{
					LogManager.PrxLog.WriteWarning("RecordingsController::EndRecording::GatewayDisconnect");

					LogOffRedirectError = CheckInitializationFailedError();

					return GenerateJsonResultLogoff(CheckInitializationFailedError());
				}
			}
			catch (InvalidSessionStartException)
			{
				LogManager.PrxLog.WriteWarning("RecordingsController::EndRecording::InvalidSessionStart");

				LogOffRedirectError = SERVERSESSIONERROR;
                
				return GenerateJsonResultLogoff(SERVERSESSIONERROR);
			}
			catch (Exception ex)
			{
				// This catch returns a JSON error and does not set LogOffRedirectError.
				LogManager.PrxLog.WriteWarning("RecordingsController::EndRecording");

				LogManager.PrxLog.WriteException(ex);

				return GenerateJsonResult(ex);
			}
		}

		/// <summary>
		/// Changes the length of an existing recording, with the same 1 to 44640 check as
		/// BeginRecording. The recording id is converted to braced GUID form, as in EndRecording.
		/// </summary>
		[HttpPost]
		[ValidateAntiForgeryToken]
		public ActionResult AdjustRecording(string recordingSpan, string recordingId)
		{
			try
			{
				int recordingInt = 0;

				// The span is validated before the gateway check and before the id is parsed, so a
				// bad span is reported even when the id is also bad.
				if (!int.TryParse(recordingSpan, out recordingInt))
				{
					return GenerateJsonResultError("Please enter a positive integer.");
				}
				else if (recordingInt < 1 || recordingInt > 44640)
				{
					return GenerateJsonResultError(string.Format(Proxy.Common.Resources.LocalizeManager.Localize.LocalizeString("IDS_ERROR_INT_RANGE", BrowserLocale()), 1, 44640));
				}


				if (CheckInitialization(true))
				{
                    // A malformed recordingId throws here, before the session entry below is
                    // cleared.
                    GatewayContext.ProxyGatewayManager.AdjustRecording(recordingInt, (new Guid(recordingId)).ToString("B"));

                    // After a successful change, the session entry ACTIVERECORDINGSPOPUP is set to
                    // null, so the next code that reads that key finds nothing cached.
                    PrxContext.Current.HttpContext.Session["ACTIVERECORDINGSPOPUP"] = null;

					return JsonEmptyResult();
				}
				else
				{
					LogManager.PrxLog.WriteWarning("RecordingsController::AdjustRecording::GatewayDisconnect");

					LogOffRedirectError = CheckInitializationFailedError();

					return GenerateJsonResultLogoff(CheckInitializationFailedError());
				}
			}
			catch (InvalidSessionStartException)
			{
				LogManager.PrxLog.WriteWarning("RecordingsController::AdjustRecording::InvalidSessionStart");

				LogOffRedirectError = SERVERSESSIONERROR;
                
				return GenerateJsonResultLogoff(SERVERSESSIONERROR);
			}
			catch (Exception ex)
			{
				LogManager.PrxLog.WriteWarning("RecordingsController::AdjustRecording");

				LogManager.PrxLog.WriteException(ex);

				return GenerateJsonResult(ex);
			}
		}

		/// <summary>
		/// Asks the gateway to delete the recording identified by sessionKey. The key is passed on
		/// as received, with no parsing or decoding.
		/// </summary>
		[HttpPost]
		[ValidateAntiForgeryToken]
		public ActionResult DeleteRecording(string sessionKey)
		{
			try
			{
                HashSet<string> sessionKeys = new HashSet<string>();                

				if (CheckInitialization(true))
				{
					// This inner catch takes every exception thrown by DeleteRecording, including
					// InvalidSessionStartException, and returns it as a JSON error.
					try
					{
                        GatewayContext.ProxyGatewayManager.DeleteRecording(sessionKey);

						return JsonEmptyResult();
					}
					catch (Exception ex)
					{
						// A failed delete is logged and returned as a JSON error, and the user
						// stays logged in.
						LogManager.PrxLog.WriteWarning("RecordingsController::DeleteRecording");

						LogManager.PrxLog.WriteException(ex);

						return GenerateJsonResult(ex);
					}
				}
				else
				{
					LogManager.PrxLog.WriteWarning("RecordingsController::DeleteRecording::GatewayDisconnect");

					LogOffRedirectError = CheckInitializationFailedError();

					return GenerateJsonResultLogoff(CheckInitializationFailedError());
				}
			}
			catch (InvalidSessionStartException)
			{
				// Since the inner catch already handles every exception from the delete call, only
				// an InvalidSessionStartException raised outside that inner try reaches this
				// handler.
				LogManager.PrxLog.WriteWarning("RecordingsController::DeleteRecording::InvalidSessionStart");

				LogOffRedirectError = SERVERSESSIONERROR;

				return GenerateJsonResultLogoff(SERVERSESSIONERROR);
			}
		}
    }
}
