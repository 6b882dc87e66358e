/*
 * Serves a host's system-information reports and its settings dialog over the session's host
 * connection. Most actions first check HostConnectionActive, then read the HostContext stored in
 * session under "HOSTCONTEXT" and pass the work to SessionUserHostRepository or the context's
 * HostManager. Any exception is logged and turned into an error view or result rather than
 * rethrown. Report generation runs in the background: GenerateSysInfoReport starts it and answers
 * "WAIT", SysInfoReportStatus answers "WAIT" until it ends and then "DONE", and the other actions
 * list, show, download or delete report files. HostSettings moves the host connection forward and
 * returns short codes to the client; once connected, ReadHostSettings builds a titled HostSetting
 * and caches it under "HOSTSETTINGS", where GetHostSettings and GeneralSettingsPopup read it.
 */
using Kendo.Mvc.Extensions;
using Kendo.Mvc.UI;
using Proxy.Common.Enums;
using Proxy.Common.Resources;
using Proxy.Common.Utils;
using Proxy.Entity.Common;
using Proxy.Entity.Gateway;
using Proxy.Entity.Web;
using Proxy.PrxException;
using Proxy.SDK;
using BrineLio.Core;
using BrineLio.Helpers;
using BrineLio.Models;
using BrineLio.Models.Misc;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;
using System.Text;
using System.Web;
using System.Web.Mvc;

namespace BrineLio.Controllers
{
    public partial class HostsController : RefactorController
    {
        /// <summary>
        /// SysInfo popup (Partial View)
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult HostSysInfoPopup()
        {
            // Unlike the other report actions, this one does not check the connection first. A
            // session without a host context makes the call below throw, and the catch then
            // renders the error popup.
            try
            {
                // clear if state is from previous generation.
                HostContext hostContext = (HostContext)PrxContext.Current.HttpContext.Session["HOSTCONTEXT"];
                // Generation state is reset before the popup renders, so a later status poll
                // reports only a run started from this popup.
                hostContext.ClearSysInfoGenerationState();
                return PartialView("~/Views/Controls/HostSettings/HostSysInfo.ascx");
            }
            catch (Exception ex)
            {
                // This action returns HTML, so a failure is shown as the error popup partial with
                // the exception attached, not as JSON.
                Core.LogManager.PrxLog.WriteWarning("HostsController::HostSysInfoPopup");
                Core.LogManager.PrxLog.WriteException(ex);
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = ex });
            }
        }

        /// <summary>
        /// Get Host sysinfo list
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult GetHostSysInfo()
        {
            try
            {
                // Each report action follows the same pattern: work only while the host connection
                // is up, otherwise log a disconnect warning and return the no-connection error.
                if (HostConnectionActive())
                {
                    // The repository returns the report list with dates formatted in the user's
                    // date format and the browser's locale.
                    ProxySysInfoCollection sysInfoList = SessionUserHostRepository.GetHostSysInfoCollection(UserDateTimeFormat,
                        BrowserLocale());
                    // Newest reports come first, sorted by Generated. The whole list goes into a
                    // Kendo DataSourceResult with no paging, so the grid gets every row.
                    DataSourceResult gridData = new DataSourceResult()
                    {
                        Data = sysInfoList.OrderByDescending(c => c.Generated)
                    };

                    // AllowGet lets the grid read the JSON even though the action itself only
                    // accepts POST.
                    return Json(gridData, JsonRequestBehavior.AllowGet);
                }
                else
                {
                    Core.LogManager.PrxLog.WriteWarning("HostsController::GetHostSysInfo::HostDisconnect");
                    // This grid endpoint returns a disconnect or an exception as plain content,
                    // while the later actions return JSON errors.
                    return GenerateContentResult(NoHostConnectionError());
                }
            }
            catch (Exception ex)
            {
                Core.LogManager.PrxLog.WriteWarning("HostsController::GetHostSysInfo");
                Core.LogManager.PrxLog.WriteException(ex);
                return GenerateContentResult(ex);
            }
        }

        /// <summary>
        /// Generate SysInfo File
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult GenerateSysInfoReport()
        {
            try
            {
                if (HostConnectionActive())
                {
                    HostContext hostContext = (HostContext)PrxContext.Current.HttpContext.Session["HOSTCONTEXT"];
                    // A new run starts only when none is in progress, so repeated requests while
                    // one is running do not start a second run.
                    if (!hostContext.SysInfoInProgress())
                    {
                        hostContext.BeginSysInfoGeneration();
                    }
                    // The reply is "WAIT" whether a run was just started or was already running.
                    // SysInfoReportStatus reports when it has ended.
                    return GenerateJsonResult("WAIT");
                }
                else
                {
                    Core.LogManager.PrxLog.WriteWarning("HostsController::GenerateSysInfoReport::HostDisconnect");
                    // A disconnect goes through GenerateJsonResultError, while exceptions in the
                    // catch go through GenerateJsonResult(ex).
                    return GenerateJsonResultError(NoHostConnectionError());
                }
            }
            catch (Exception ex)
            {
                Core.LogManager.PrxLog.WriteWarning("HostsController::GenerateSysInfoReport");
                Core.LogManager.PrxLog.WriteException(ex);
                return GenerateJsonResult(ex);
            }
        }

        /// <summary>
        /// Download sysInfo report
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DownloadSysInfoReport(string fileName)
        {
            // A null fileName ends in the catch: the repository call or the Split below throws,
            // and the result is a JSON error.
            try
            {
                if (HostConnectionActive())
                {
                    // get file content
                    string fileContent = SessionUserHostRepository.GetSysInfoFileContent(fileName);
                    // strip off file path to give a good file name
                    string[] tokens = fileName.Split('\\');
                    // Only the text after the last backslash is kept as the download name.
                    // "C:\Reports\sys1.txt" splits into three tokens and gives "sys1.txt"; a name
                    // without a backslash is used unchanged.
                    string exportedFileName = tokens[tokens.Length - 1];
                    // convert the file content to bytes, and put in session for download.
                    // generate GUID key to store in session.
                    string guidKey = Guid.NewGuid().ToString();
                    // The URL points at the GetExportedFile action of this controller and carries
                    // the session key, the MIME type "text/plain" and the short file name.
                    string fileActionPath = Url.Action("GetExportedFile", new
                    {
                        fileKey = guidKey,
                        fileType = "text/plain",
                        fileName = exportedFileName
                    });
                    // put byte format of TXT file in session, against guidKey.
                    PrxContext.Current.HttpContext.Session[guidKey] = GenerateTXT(fileContent);
                    // Only the URL goes back to the client. The bytes wait in session under a
                    // fresh GUID for a second request, so two downloads started together use
                    // different keys.
                    return GenerateJsonFilePathResult(fileActionPath);
                }
                else
                {
                    Core.LogManager.PrxLog.WriteWarning("HostsController::DownloadSysInfoReport::HostDisconnect");
                    return GenerateJsonResultError(NoHostConnectionError());
                }
            }
            catch (Exception ex)
            {
                Core.LogManager.PrxLog.WriteWarning("HostsController::DownloadSysInfoReport");
                Core.LogManager.PrxLog.WriteException(ex);
                return GenerateJsonResult(ex);
            }
        }

        /// <summary>
        /// Host SysInfo Report status.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult SysInfoReportStatus()
        {
            try
            {
                // A report counts as done whenever no generation is in progress. That includes the
                // case where no run was ever started, or where the popup has just reset the state.
                if (HostConnectionActive())
                {
                    HostContext hostContext = (HostContext)PrxContext.Current.HttpContext.Session["HOSTCONTEXT"];
                    if (!hostContext.SysInfoInProgress())
                    {
                        return GenerateJsonResult("DONE");
                    }
                    else
                    {
                        return GenerateJsonResult("WAIT");
                    }
                }
                else
                {
                    Core.LogManager.PrxLog.WriteWarning("HostsController::SysInfoReportStatus::HostDisconnect");
                    return GenerateJsonResultError(NoHostConnectionError());
                }
            }
            catch (Exception ex)
            {
                Core.LogManager.PrxLog.WriteWarning("HostsController::SysInfoReportStatus");
                Core.LogManager.PrxLog.WriteException(ex);
                return GenerateJsonResult(ex);
            }
        }

        /// <summary>
        /// Get Host SysInfo Report
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult GetSysInfoReport(string fileName)
        {
            try
            {
                if (HostConnectionActive())
                {

                    // The report content is passed through ProxyUtils.EncodeString before it is
                    // returned, so the client receives the encoded text, not the raw file.
                    StringBuilder sbSysInfo = new StringBuilder();
                    // The StringBuilder holds just this one append; its string is the whole JSON
                    // payload.
                    sbSysInfo.Append(ProxyUtils.EncodeString(SessionUserHostRepository.GetSysInfoFileContent(fileName)));

                    //Do not use GenerateJsonResult as it compresses JSON data
                    return new JsonResult()
                    {
                        Data = sbSysInfo.ToString()
                    };
                }
                else
                {
                    Core.LogManager.PrxLog.WriteWarning("HostsController::GetSysInfoReport::HostDisconnect");
                    return GenerateJsonResultError(NoHostConnectionError());
                }
            }
            catch (Exception ex)
            {
                Core.LogManager.PrxLog.WriteWarning("HostsController::GetSysInfoReport");
                Core.LogManager.PrxLog.WriteException(ex);
                return GenerateJsonResult(ex);
            }
        }

        /// <summary>
        /// Delete Host SysInto Report
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteSysInfoReport(string fileName)
        {
            try
            {
                if (HostConnectionActive())
                {
                    // The report is removed through the repository by the full file name the
                    // client sent. On success the reply is an empty JSON result.
                    SessionUserHostRepository.DeleteSysInfoReport(fileName);
                    return JsonEmptyResult();
                }
                else
                {
                    Core.LogManager.PrxLog.WriteWarning("HostsController::DeleteSysInfoReport::HostDisconnect");
                    return GenerateJsonResultError(NoHostConnectionError());
                }
            }
            catch (Exception ex)
            {
                Core.LogManager.PrxLog.WriteWarning("HostsController::DeleteSysInfoReport");
                Core.LogManager.PrxLog.WriteException(ex);
                return GenerateJsonResult(ex);
            }
        }

        /// <summary>
        /// Builds the bytes for a text download. U+FEFF is prepended by hand because
        /// Encoding.UTF8.GetBytes writes no preamble, so the output starts with the UTF-8 byte
        /// order mark EF BB BF. For example, "ab" becomes the five bytes EF BB BF 61 62.
        /// </summary>
        protected byte[] GenerateTXT(string fileContent)
        {
            StringBuilder sbTXT = new StringBuilder();
            sbTXT.Append('\uFEFF');
            sbTXT.Append(fileContent);
            return Encoding.UTF8.GetBytes(sbTXT.ToString());
        }

        /// <summary>
        /// HostKey Settings (partial View)
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult HostSettingsPopup(string hostKey)
        {
            try
            {
                // A null or empty hostKey passes this check. Only a non-empty key that fails
                // ValidateKeyPattern is rejected: LogOffRedirectError is set and the error popup
                // is rendered in "logoff" mode.
                if (!string.IsNullOrEmpty(hostKey) && ProxyUtils.ValidateKeyPattern(hostKey) == false)
                {
                    Core.LogManager.PrxLog.WriteWarning("HostsController::HostSettingsPopup - Invalid hostKey:{0} value passed.", hostKey);
                    LogOffRedirectError = UNEXPECTEDERROR;
                    return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = UNEXPECTEDERROR });
                }

                // The popup can render even when the session has no host context. When one exists,
                // its cached data is cleared before the dialog opens.
                HostContext hostContext = (HostContext)PrxContext.Current.HttpContext.Session["HOSTCONTEXT"];
                if (hostContext != null)
                {
                    hostContext.ClearCache();
                }
                // The key is given to the view as it was received; the view uses it for the
                // settings requests that follow.
                ViewData["HostKey"] = hostKey;
                return PartialView("~/Views/Controls/HostSettings/HostSettings.ascx");
            }
            catch (Exception ex)
            {
                Core.LogManager.PrxLog.WriteWarning("HostsController::HostSettingsPopup");
                Core.LogManager.PrxLog.WriteException(ex);
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = ex });
            }
        }

        /// <summary>
        /// Host Settings display (Partial View)
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult HostSettings(string hostKey, string userName, string userPwd, bool? persistCreds, int templateMode)
        {
            try
            {
                // Uses the same key-pattern rule as HostSettingsPopup. Here the rejection is a
                // logoff content result that carries the initialization-failed message.
                if (!string.IsNullOrEmpty(hostKey) && ProxyUtils.ValidateKeyPattern(hostKey) == false)
                {
                    Core.LogManager.PrxLog.WriteWarning("HostsController::HostSettings - Invalid hostKey:{0} value passed.", hostKey);
                    LogOffRedirectError = UNEXPECTEDERROR;
                    return GenerateContentResultLogoff(CheckInitializationFailedError());
                }

                // Everything below needs CheckInitialization(true) to pass; otherwise the caller
                // is sent to log off.
                if (CheckInitialization(true))
                {
                    HostContext hostContext = (HostContext)PrxContext.Current.HttpContext.Session["HOSTCONTEXT"];
                    // The client receives "2" while the host is not connected or is still
                    // connecting. "2" is also returned after a new connection attempt starts
                    // further down.
                    if (hostContext.ConnectedState == HostConnectedState.NotConnected || hostContext.ConnectedState == HostConnectedState.Connecting)
                    {
                        // return immediately, js will poll to check connection status.
                        return GenerateContentResult("2");
                    }
                    else if (hostContext.ConnectedState == HostConnectedState.AuthenticationFailed ||
                         (hostContext.ConnectedState != HostConnectedState.NotConnected && hostContext.ConnectedState != HostConnectedState.Connected))
                    {
                        // This block is reached for every state other than NotConnected,
                        // Connecting and Connected. It acts only on AuthenticationFailed with no
                        // user name supplied; every other case falls through to the checks below.
                        if (string.IsNullOrEmpty(userName) && hostContext.ConnectedState == HostConnectedState.AuthenticationFailed)
                        {
                            // int.Parse with HexNumber accepts all 32 bits, so this eight-digit
                            // literal becomes a negative int with the same bit pattern as the
                            // stored error code. A matching code returns "4"; any other error is
                            // shown as text.
                            if (hostContext.HostManager.HostConnectErrorCode == int.Parse("c004c054", System.Globalization.NumberStyles.HexNumber))
                            {
                                // authentication failed.
                                // return code 4
                                return GenerateContentResult("4");
                            }
                            else
                            {
                                // display error.
                                string connectError = hostContext.HostManager.HostConnectError;
                                // The connect error from the host manager is shown as HTML error
                                // text, and no exception is attached.
                                return PartialView("~/Views/Controls/Popups/HtmlErrorText.ascx", new ErrorData { Message = connectError, ExceptionToReport = null });
                            }
                        }
                    }

                    // A new connection attempt is started after a ConnectFailed, or after an
                    // AuthenticationFailed when the client now supplies a user name.
                    if (hostContext.ConnectedState == HostConnectedState.ConnectFailed || (hostContext.ConnectedState == HostConnectedState.AuthenticationFailed
                        && !string.IsNullOrEmpty(userName)))
                    {
                        // user has pressed connect from Host Settings popup as gateway is already
                        // connected. So, connect to host with the userName and password.
                        // connect to host on a new network thread.
                        if (GatewayContext.ConnectedState == GateWayConnectedState.Connected)
                        {
                            // clear cached host remote security and login credentials.
                            PrxContext.Current.HttpContext.Session["PROXYREMOTEHOSTSECURITY"] = null;
                            // user may be changing a Hosts setting field that effects server side, so clear it.
                            if (PrxContext.Current.HttpContext.Session["HOSTSETTINGS"] != null)
                            {
                                // Clearing the cached settings makes the next ReadHostSettings
                                // fetch fresh values from the newly connected host instead of
                                // returning stale ones.
                                Core.LogManager.PrxLog.WriteDebug("HostController::HostSettings, old Host Setings object found in memory, clearing Hosts Settings from session.");
                                PrxContext.Current.HttpContext.Session["HOSTSETTINGS"] = null;
                            }


                            //User has entered valid gateway setting so it is guranteed that user has some authenticated identity assigned to IPrincipal
                            if (ClaimsPrincipal.Current.Identity.IsAuthenticated)
                            {
                                // Default credentials are the logged-in user's name with no
                                // password and no clean-user flag. The branches below may replace
                                // them.
                                string hostUser = LoggedinUserName;
                                string hostPwd = null;
                                bool cleanHostUser = false;

                                // Credentials typed by the user win. They need a non-empty
                                // userName and a non-null password, and an empty password is
                                // accepted. They are stored for later only when persistCreds is
                                // true.
                                if (!string.IsNullOrEmpty(userName) && userPwd != null)
                                {
                                    hostUser = userName;
                                    hostPwd = userPwd;
                                    cleanHostUser = false;
                                    if (persistCreds != null && persistCreds.Value)
                                    {
                                        this.SetLastHostSettingCredentials(userName, userPwd);
                                    }
                                }
                                else if (!string.IsNullOrEmpty(this.LastHostSettingsUser))
                                {
                                    // Without typed credentials, the stored last user is tried. If
                                    // reading its password throws, the error is only logged, plain
                                    // stays null, and the defaults are kept.
                                    string plain = null;
                                    try
                                    {
                                        plain = this.GetLastHostSettingPassword();
                                    }
                                    catch (Exception ex)
                                    {
                                        Core.LogManager.PrxLog.WriteWarning("HostController::GetHostSetting, error reading last Host Setting password.");
                                        Core.LogManager.PrxLog.WriteException(ex);
                                    }

                                    // The stored user is used only if its password could be read;
                                    // a user name without a password is never paired here.
                                    if (plain != null)
                                    {
                                        hostUser = this.LastHostSettingsUser;
                                        hostPwd = plain;
                                        cleanHostUser = false;
                                    }
                                }

                                // cleanHostUser becomes true only when no user name was resolved
                                // at all. For example, an empty LoggedinUserName with no typed and
                                // no stored credentials leads here.
                                if (string.IsNullOrEmpty(hostUser))
                                {
                                    cleanHostUser = true;
                                }

                                // The connection uses the gateway's protocol and specifier, the
                                // requested hostKey, the web user's access credentials and the
                                // host credentials resolved above.
                                hostContext.ConnectToHost(GatewayContext.Protocol, GatewayContext.GatewaySpecifier, hostKey, LoggedinUserName, 
                                    this.GetWCUserAccessCredentials(), hostUser, hostPwd, cleanHostUser);
                            }                          
                        }
                        // "2" is returned even when no attempt was started because the gateway was
                        // not connected or the identity was not authenticated. The client then
                        // keeps polling the connection state.
                        return GenerateContentResult("2");
                    }
                    else if (hostContext.ConnectedState == HostConnectedState.Connected)
                    {
                        // return host settings when connected.
                        this.ReadHostSettings("0", templateMode == 1);
                        // ReadHostSettings has just stored the object in session, so it is read
                        // back from there.
                        HostSetting hostSettingObj = (HostSetting)PrxContext.Current.HttpContext.Session["HOSTSETTINGS"];
                        // templateMode 1 reads the settings as a TS template. With -1, a host that
                        // supports TS settings and grants TS read permission answers "5" instead
                        // of returning the settings view.
                        if (templateMode == -1 && hostSettingObj.IsTSSettingSupported && hostSettingObj.HostPermission.HostsettingsTSRead)
                        {
                            //If connected host is a TS template it should be displayed as TS template
                            return GenerateContentResult("5");
                        }
                        // In every other case the settings form is rendered with the cached
                        // HostSetting as its model.
                        return PartialView("~/Views/Controls/HostSettings/HostSettingsData.ascx", hostSettingObj);
                    }
                    else if (hostContext.ConnectedState == HostConnectedState.AuthenticationFailed)
                    {
                        if (hostContext.HostManager.HostConnectErrorCode == int.Parse("c004c054", System.Globalization.NumberStyles.HexNumber))
                        {
                            // authentication failed.
                            // return code 4
                            return GenerateContentResult("4");
                        }
                        else
                        {
                            string connectError = hostContext.HostManager.HostConnectError;
                            return PartialView("~/Views/Controls/Popups/HtmlErrorText.ascx", new ErrorData { Message = connectError, ExceptionToReport = null });
                        }
                    }
                    else
                    {
                        // "9" is the answer for any connection state not handled above.
                        return GenerateContentResult("9");
                    }
                }
                else
                {
                    // When initialization fails, the same error is stored in LogOffRedirectError
                    // and returned as logoff content.
                    Core.LogManager.PrxLog.WriteWarning("HostsController::HostSettings::GatewayDisconnect");
                    LogOffRedirectError = CheckInitializationFailedError();
                    return GenerateContentResultLogoff(CheckInitializationFailedError());
                }
            }
            catch (Exception ex)
            {
                Core.LogManager.PrxLog.WriteWarning("HostsController::HostSettings");
                Core.LogManager.PrxLog.WriteException(ex);
                // Exceptions are returned as content errors, which matches the content codes this
                // action returns on success.
                return GenerateContentResultError(ex);
            }
        }

        /// <summary>
        /// Get host settings
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult GetHostSettings([DataSourceRequest] DataSourceRequest request, string hostSettingsMode, int templateMode)
        {
            try
            {
                if (HostConnectionActive())
                {
                    HostContext hostContext = (HostContext)PrxContext.Current.HttpContext.Session["HOSTCONTEXT"];
                    // Settings are fetched again on every grid read, and the session copy is
                    // replaced, so a change of mode or template takes effect right away.
                    this.ReadHostSettings(hostSettingsMode, templateMode == 1);
                    HostSetting hostSettingObj = (HostSetting)PrxContext.Current.HttpContext.Session["HOSTSETTINGS"];

                    SettingItemCollection collateHostSettingItems = new SettingItemCollection();
                    // All groups are merged into one flat collection in the dictionary's key
                    // order. The grid's own grouping request rebuilds the groups afterwards.
                    foreach (HostSettingGroup group in hostSettingObj.DisplaySettings.Keys)
                    {
                        collateHostSettingItems.AddRange(hostSettingObj.DisplaySettings[group]);
                    }
                    // Only the grouping from the Kendo request is applied. No paging, sorting or
                    // filtering is done here, so every setting row is sent.
                    IEnumerable groupedHostSettingList = collateHostSettingItems.AsQueryable().ApplyHostSettingsGrouping(request.Groups);
                    DataSourceResult gridData = new DataSourceResult() { Data = groupedHostSettingList };
                    return Json(gridData, JsonRequestBehavior.AllowGet);
                }
                else
                {
                    Core.LogManager.PrxLog.WriteWarning("HostsController::GetHostSettings::HostDisconnect");
                    return GenerateContentResult(NoHostConnectionError());
                }
            }
            catch (Exception ex)
            {
                Core.LogManager.PrxLog.WriteWarning("HostsController::GetHostSettings");
                Core.LogManager.PrxLog.WriteException(ex);
                return GenerateContentResult(ex);
            }
        }

        /// <summary>
        /// Close Host Setting
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult CloseHostSetting()
        {
            try
            {
                if (HostConnectionActive())
                {
                    // The host is disconnected only if the connection is still active; the
                    // remote-security entry below is cleared in either case.
                    HostContext.Disconnect();
                }
                // clear remote host secuirity and authentication.
                PrxContext.Current.HttpContext.Session["PROXYREMOTEHOSTSECURITY"] = null;
            }
            catch (Exception)
            {
            }
            // Any exception above is swallowed, so this action answers with an empty JSON result
            // whatever happens.
            return JsonEmptyResult();
        }

        /// <summary>
        /// Check if hostSettings have refreshed (by menu?). This flag is cleard by get host settings.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult CheckHostSettingsRefresh()
        {
            bool changed = false;
            try
            {
                if (HostConnectionActive())
                {
                    HostContext hostContext = (HostContext)PrxContext.Current.HttpContext.Session["HOSTCONTEXT"];
                    // The host manager reports whether the settings need a reload. The answer goes
                    // to the client as "1" or "0".
                    changed = hostContext.HostManager.CheckReloadHostSettings();
                }
                else
                {
                    Core.LogManager.PrxLog.WriteWarning("HostsController::CheckHostSettingsRefresh::HostDisconnect");
                    return GenerateJsonResultError(NoHostConnectionError());
                }
            }
            catch (Exception ex)
            {
                Core.LogManager.PrxLog.WriteWarning("HostsController::GatewayConfigsApply");
                Core.LogManager.PrxLog.WriteException(ex);
                return GenerateJsonResult(ex);
            }
            // This line is reached only on the connected path; the disconnected path and the
            // exception path return earlier.
            return GenerateJsonResult(changed ? "1" : "0");
        }

        /// <summary>
        /// Add/Edit TS Template popup (Partial View)
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult TSRootPopup()
        {
            try
            {
                // The view is rendered without any connection or session check.
                return PartialView("~/Views/Controls/HostSettings/TSRoot.ascx");
            }
            catch (Exception ex)
            {
                Core.LogManager.PrxLog.WriteWarning("HostsController::TSRootPopup");
                Core.LogManager.PrxLog.WriteException(ex);
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = ex });
            }
        }

        /// <summary>
        /// End to End Authentication Popup (Partial View)
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult EndToEndAuthenticationPopup(string hostKey)
        {
            try
            {
                // Only the copy of hostKey given to the view is encoded. The raw key is still used
                // for the host lookup below.
                ViewData["HostKey"] = ProxyUtils.EncodeString(hostKey);
                ViewData["UserName"] = this.AccountName;
                // The host is looked up with the user's category, time offset, date format, token
                // and operation mode.
                ProxyHost hostAttributes = SessionUserHostRepository.GetHostByHostKey(hostKey,
                    ProxyUserCategory, GatewayUserTimeOffset, UserDateTimeFormat, ProxyTokenId, IsOperationModeHosted);
                // If no host matches the key, the view gets an empty station name instead of
                // failing.
                ViewData["StationName"] = (hostAttributes != null ? hostAttributes.StationName : string.Empty);

                return PartialView("~/Views/Controls/HostSettings/EndToEndAuthentication.ascx");

            }
            catch (Exception ex)
            {
                Core.LogManager.PrxLog.WriteWarning("HostsController::EndToEndAuthenticationPopup");
                Core.LogManager.PrxLog.WriteException(ex);
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = ex });
            }
        }

        /// <summary>
        /// Read Host Settings
        /// </summary>
        private void ReadHostSettings(string hostSettingsMode, bool isTSTemplateMode)
        {

            // This helper throws instead of returning an error result. Each caller relies on its
            // own catch to turn the failure into a response.
            if (HostConnectionActive())
            {
                // Get context, requests from here should be base on context manager.
                HostContext hostContext = (HostContext)PrxContext.Current.HttpContext.Session["HOSTCONTEXT"];
                // get host settings from SDK manager
                HostSetting hostSettings = hostContext.HostManager.GetHostSettings(BrowserLocale(), SiteManager.BrandName(),
                    hostContext.CurrentHostKey, isTSTemplateMode, UserDateTimeFormat,CalendarTimeFormat);

                // host settings require control connection support.
                if (!hostContext.HostManager.HostPermission.SupportControlConnections)
                {
                    // The permission is checked only after the settings were fetched. A host
                    // without control-connection support makes the caller's catch return this
                    // message.
                    throw new BrineLioException("View or Edit of host settings is not supported for this host version.");
                }

                // Only "1" selects advanced mode. "0", which HostSettings passes, and any other
                // value select basic mode; a null mode throws.
                hostSettings.IsHostSettingsModeAdvanced = hostSettingsMode.Equals("1") ? true : false;
                
                Localize localize = LocalizeManager.Localize;
                // Template mode wins over the host type. After that, the title is chosen by
                // Transience, and any unmatched value gets the plain instance caption.
                if (hostSettings.IsTSTemplateMode)
                {
                    hostSettings.Title = localize.LocalizeString("IDS_PROPSHT_CAPTION_TS", BrowserLocale());
                }
                else if (hostSettings.Transience == (int)ProxyHostType.TSInstance)
                {
                    // The TS instance caption and the load-simulation caption both insert
                    // TSSessionId into the localized format string; the other captions are used as
                    // they are.
                    hostSettings.Title = string.Format(localize.LocalizeString("IDS_PROPSHT_CAPTION_TSINSTANCE", BrowserLocale()), hostSettings.TSSessionId);
                }
                else if (hostSettings.Transience == (int)ProxyHostType.HostOnDemand)
                {
                    hostSettings.Title = localize.LocalizeString("IDS_PROPSHT_CAPTION_HOSTONDEMAND", BrowserLocale());
                }
                else if (hostSettings.Transience == (int)ProxyHostType.HostOnDemandPinned)
                {
                    hostSettings.Title = localize.LocalizeString("IDS_PROPSHT_CAPTION_HOSTONDEMANDPINNED", BrowserLocale());
                }
                else if (hostSettings.Transience == (int)ProxyHostType.MobileHost)
                {
                    hostSettings.Title = localize.LocalizeString("IDS_PROPSHT_CAPTION_MOBILEHOST", BrowserLocale());
                }
                else if (hostSettings.Transience == (int)ProxyHostType.HostLoadSimulation)
                {
                    hostSettings.Title = string.Format(localize.LocalizeString("IDS_PROPSHT_CAPTION_HOSTLOADSIM", BrowserLocale()), hostSettings.TSSessionId);
                }
                else
                {
                    hostSettings.Title = localize.LocalizeString("IDS_PROPSHT_CAPTION_INSTANCE", BrowserLocale());
                }

                // store in session after modifications
                PrxContext.Current.HttpContext.Session["HOSTSETTINGS"] = hostSettings;
            }
            else
            {
                // The no-connection message is thrown, so callers report it like any other
                // failure.
                throw new BrineLioException(NoHostConnectionError());
            }
        }

        /// <summary>
        /// Check if the controller connection is still up and running
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult IsHostConnectionActive()
        {
            try
            {
                if (HostConnectionActive())
                {
                    // An empty JSON result means the connection is up. A disconnect is returned as
                    // a JSON error.
                    return JsonEmptyResult();
                }
                else
                {
                    // there is not connection on the web server to remote worker.
                    Core.LogManager.PrxLog.WriteWarning("HostsController::IsHostConnectionActive::HostDisconnect");
                    return GenerateJsonResultError(NoHostConnectionError());
                }
            }
            catch (Exception ex)
            {
                Core.LogManager.PrxLog.WriteWarning("HostsController::IsHostConnectionActive");
                Core.LogManager.PrxLog.WriteException(ex);
                return GenerateJsonResult(ex);
            }
        }

        /// <summary>
        ///  Disconnects all master connections.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DisconnectAllMasterConnections()
        {
            try
            {
                if (HostConnectionActive())
                {
                    // This goes through the controller's HostContext property instead of the
                    // session lookup the other actions use.
                    HostContext.HostManager.DisconnectAllMasterConnections();
                    return JsonEmptyResult();
                }
                else
                {
                    Core.LogManager.PrxLog.WriteWarning("HostsController::DisconnectAllMasterConnections::HostDisconnect");
                    return GenerateJsonResultError(NoHostConnectionError());
                }
            }
            catch (Exception ex)
            {
                Core.LogManager.PrxLog.WriteWarning("HostsController::DisconnectAllMasterConnections");
                Core.LogManager.PrxLog.WriteException(ex);
                return GenerateJsonResult(ex);
            }
        }

        /// <summary>
        /// Get General Settings Popup Partial View
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult GeneralSettingsPopup()
        {
            try
            {
                if (HostConnectionActive())
                {
                    // This relies on a HostSetting cached by an earlier ReadHostSettings. If there
                    // is none, the property access below throws and the catch returns a JSON
                    // error.
                    HostSetting hostSettings = (HostSetting)PrxContext.Current.HttpContext.Session["HOSTSETTINGS"];

                    // The appearance drop-downs are built only when SupportNoAppearance is false;
                    // otherwise the view gets no appearance lists.
                    if (!hostSettings.HostPermission.SupportNoAppearance)
                    {

                        // There are two options, Icon and Hidden. Each value is the enum's integer
                        // as a string, so the strings match the selected values set below.
                        ProxyNamedValueCollection appearences = new ProxyNamedValueCollection();
                        appearences.Add(new ProxyNamedValue() { ItemName = "Icon", ItemValue = ((int)HostAppearanceSetting.ICON).ToString(), DataState = DataState.UNKNOWN });
                        appearences.Add(new ProxyNamedValue() { ItemName = "Hidden", ItemValue = ((int)HostAppearanceSetting.HIDDEN).ToString(), DataState = DataState.UNKNOWN });

                        // The idle and connected lists share the same options. Each list
                        // preselects the host's current value, converted the same way to its
                        // integer string.
                        ViewData["IdleAppearence"] = new SelectList(appearences, "ItemValue", "ItemName", ((int)hostSettings.IdleAppearance).ToString());
                        ViewData["ConnectedAppearence"] = new SelectList(appearences, "ItemValue", "ItemName", ((int)hostSettings.ConnectedAppearance).ToString());
                    }

                   
                    return PartialView("~/Views/Controls/HostSettings/GeneralSettings.ascx", hostSettings);
                }
                else
                {
                    Core.LogManager.PrxLog.WriteWarning("HostsController::GeneralSettingsPopup::HostDisconnect");
                    // A disconnect comes back as a JSON error, even though success returns a
                    // partial view.
                    return GenerateJsonResultError(NoHostConnectionError());
                }
            }
            catch (Exception ex)
            {
                Core.LogManager.PrxLog.WriteWarning("HostsController::GeneralSettingsPopup");
                Core.LogManager.PrxLog.WriteException(ex);
                return GenerateJsonResult(ex);
            }
        }
    }
}
