/*
 * Serves the remote-host security screens: a popup view, the grid data of access entries, the
 * add-entry popup, a directory account search, and step-by-step edits of terminal-services user
 * rights. Every action is a POST guarded by an anti-forgery token, and the view and grid actions
 * check HostConnectionActive before using HostContext.HostSecurityManager. Caller rights are read
 * again on each request through GetRemoteHostPermission or TSUsersAccess and turned into READ_DAC
 * or WRITE_DAC flags that decide what is loaded, shown or changed. Editing state lives in the HTTP
 * session: host security is cached under HOSTSETTINGS on the first grid read, and pending
 * terminal-services edits sit under PROXYTSUSERSSECURITY until an apply or cancel request ends
 * them. Each action catches and logs exceptions and answers in the shape its caller expects, while
 * the directory search instead appends a generic message to its popup HTML.
 */
using Kendo.Mvc;
using Kendo.Mvc.UI;
using Proxy.Common.Enums;
using Proxy.Common.Utils;
using Proxy.Entity.Security;
using Proxy.Entity.Web;
using BrineLio.Core;
using static BrineLio.Core.LogManager;
using Log = Proxy.Log;
using BrineLio.Models.Misc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using System.Text;
using System.Web.Mvc;
using System.Web.UI;

namespace BrineLio.Controllers
{
    public partial class HostsController : RefactorController
    {
        /// <summary>
        /// Handles one edit step of the terminal-services user rights held in session, chosen by
        /// target: sg and ss change the cached rights, cancel drops the cache and apply commits it.
        /// Every step other than cancel and apply returns JSON "1" or "0" for the Apply button
        /// state. Cancel and apply return an empty JSON result.
        /// </summary>
        [HttpPost()]
        [ValidateAntiForgeryToken()]
        public ActionResult UpdateTSUsersAce(string hostKey, string uniqueId, string target, bool isChecked, int accessMask)
        {
            try
            {
                // The permission check uses the rights returned by TSUsersAccess, while every edit
                // below is made to the copy held in session.
                ProxyTSUsersSecurity tsUserSecurity = this.TSUsersAccess();
                bool canWriteDac = HostContext.HostSecurityManager.CheckPermission(SecurityAction.WRITE_DAC, tsUserSecurity.TSUsersRights);
                // The session copy carries pending edits across requests. Every target except
                // cancel reads its members without a null check, so the copy must already be in
                // session.
                ProxyTSUsersSecurity oTSUsersSecurityCached = PrxContext.Current.HttpContext.Session["PROXYTSUSERSSECURITY"] as ProxyTSUsersSecurity;

                // Targets are compared case-sensitively. A null or unknown target matches no case,
                // so nothing changes and the code after the switch only reports the current change
                // state.
                switch (target)
                {
                    case "sg":
                        // Without WRITE_DAC the selection is ignored, but the request still
                        // answers with the change state.
                        if (canWriteDac)
                        {
                            unchecked { ProcessGeneralSelection(accessMask, isChecked, oTSUsersSecurityCached.TSUsersRights); }
                            // Marking the rights Dirty makes the check below report changes even
                            // when the computed mask ends up equal to AccessMask, because Dirty is
                            // not Clean.
                            oTSUsersSecurityCached.TSUsersRights.CurrentState = DataState.Dirty;
                        }
                        break;
                    case "ss":
                        if (canWriteDac)
                        {
                            // ss is the same step routed to ProcessSpecificSelection, with the
                            // same permission gate and Dirty mark.
                            unchecked { ProcessSpecificSelection(accessMask, isChecked, oTSUsersSecurityCached.TSUsersRights); }
                            oTSUsersSecurityCached.TSUsersRights.CurrentState = DataState.Dirty;
                        }
                        break;
                    case "cancel":
                        // Clearing the session entry discards all pending edits at once.
                        PrxContext.Current.HttpContext.Session["PROXYTSUSERSSECURITY"] = null;
                        break;
                    case "apply":
                        // With WRITE_DAC the specific selections are re-applied to the cached
                        // rights before the commit. The commit call runs either way and receives
                        // canWriteDac as an argument.
                        if (canWriteDac) ReApplySpecificSelection(oTSUsersSecurityCached.TSUsersRights);
                        ProcessApplyTSUsersUpdateAce(oTSUsersSecurityCached, uniqueId, hostKey, canWriteDac);
                        break;
                }

                // Only steps other than cancel and apply store the cache back and report state.
                // After cancel the entry stays null, and after apply it is not rewritten here.
                if (null == target || (!target.Equals("cancel") && !target.Equals("apply")))
                {
                    PrxContext.Current.HttpContext.Session["PROXYTSUSERSSECURITY"] = oTSUsersSecurityCached;
                    // Apply is enabled only with WRITE_DAC and when AccessMask differs from
                    // ComputedAccessMask or the state is not Clean. For example, masks 3 and 7
                    // give "1" even for Clean rights, while equal masks with Clean state give "0".
                    bool writeChanges = canWriteDac && ((oTSUsersSecurityCached.TSUsersRights.AccessMask != oTSUsersSecurityCached.TSUsersRights.ComputedAccessMask)
                                        || oTSUsersSecurityCached.TSUsersRights.CurrentState != DataState.Clean);
                    return GenerateJsonResult(writeChanges ? "1" : "0"); //Has changes for "Apply" button state
                }
                else
                    return JsonEmptyResult();
            }
            catch (Exception ex)
            {
                // Failures are logged and returned as a JSON error, so the client gets JSON on
                // every path.
                PrxLog.WriteWarning("HostsController::UpdateTSUsersAce");
                PrxLog.WriteException(ex);
                return GenerateJsonResult(ex);
            }
        }

        /// <summary>
        /// Searches a domain for accounts matching text. Exactly one match comes back as a JSON
        /// object of account fields. Zero matches, several matches or an error come back as a popup
        /// HTML string inside JSON, so the client must handle both shapes.
        /// </summary>
        [HttpPost()]
        [ValidateAntiForgeryToken()]
        public ActionResult SearchRemoteADByName(string domainName, string text, ProxyAccountType accountType)
        {
            // Decode the text using ProxyUtils
            text = ProxyUtils.DecodeInput(text);
            // Create a StringBuilder to construct the HTML markup
            StringBuilder html = new StringBuilder();

            // The popup's opening markup is written before the try block so that every HTML path,
            // including the error path, shares the same container.
            html.Append("<div id=\"divSelectPopup\" class=\"popup\">");
            html.Append("    <div class=\"p-popup-container\">");
            html.Append("        <div class=\"content\">");

            try
            {
                // Filled by the search's out parameter. It is kept apart from the number of items
                // returned and only drives the more-items hint below.
                int matchingItems = 0;
                // Get the remote host permissions
                var hostPermissions = HostContext.HostSecurityManager.GetRemoteHostPermission();

                // Check if the user has the WRITE_DAC permission for different security settings      
                bool hasAdminPermission = HostContext.HostSecurityManager.CheckPermission(SecurityAction.WRITE_DAC, hostPermissions.HostAdminRights);
                // The routing flag is derived from HostSettingsRights; there is no separate
                // routing list.
                bool hasRoutingPermission = HostContext.HostSecurityManager.CheckPermission(SecurityAction.WRITE_DAC, hostPermissions.HostSettingsRights);
                bool hasServicePermission = HostContext.HostSecurityManager.CheckPermission(SecurityAction.WRITE_DAC, hostPermissions.HostServiceRights);

                // Search for items within the remote host AD based on the provided criteria
                ADSearchResultCollection adItems = HostContext.HostSecurityManager.SearchRemoteHostADByName(domainName, text, accountType, out matchingItems, hasServicePermission, hasRoutingPermission, hasAdminPermission);
                // The count selects between the three response shapes below: a single object, a
                // list, or a no-match message.
                int adItemsCount = adItems.Count();

                if (adItemsCount > 0)
                {
                    // Handle the case where only one item is found
                    if (adItemsCount == 1)
                    {
                        // Return a JSON object with the details of the single found item
                        var item = adItems.First();
                        // A single match skips the popup markup entirely. Display name and email
                        // are encoded, while account name and id are passed as returned.
                        return new JsonResult()
                        {
                            Data = new { accountname = item.AccountName, accountid = item.AccountId, displayname = ProxyUtils.EncodeString(item.DisplayName), email = ProxyUtils.EncodeString(item.EmailAddress) }
                        };
                    }
                    else
                    {
                        // Handle the case where multiple items are found
                        bool selectFirst = true;
                        // A fixed-height scrolling block keeps long result lists inside the popup.
                        html.Append("<div class=\"detailDisplay\" style=\"height:170px;overflow:auto;\"><ul>");
                        // Generate HTML radio buttons for each found item
                        foreach (ADSearchResult item in adItems)
                        {
                            // The radio id comes from the encoded account name, and the label's
                            // for attribute reuses it, so clicking the name selects that radio.
                            string idAccount = "rb" + ProxyUtils.EncodeString(item.AccountName);
                            html.Append("<li class=\"detailText detailWidthL\"><input class=\"k-radio\" id=\"" + idAccount + "\" ");
                            // Only the first radio is pre-checked, so one entry is always selected
                            // when several accounts are listed.
                            if (selectFirst)
                            {
                                html.Append("checked=\"checked\" ");
                                selectFirst = false;
                            }
                            // Account details are stored as attributes of each radio, with the
                            // account id in value. Name, display name and email are encoded, while
                            // the id is written as returned.
                            html.Append("name=\"selectADObject\" value=\"" + item.AccountId + "\" text=\"" + ProxyUtils.EncodeString(item.AccountName) + "\" DisplayName=\"" + ProxyUtils.EncodeString(item.DisplayName) + "\" Email=\"" + ProxyUtils.EncodeString(item.EmailAddress) + "\" type=\"radio\" />&nbsp;<label class=\"k-radio-label\" for=\"" + idAccount + "\">" + ProxyUtils.EncodeString(item.AccountName) + "</label></li>");
                        }
                        html.Append("</ul></div>");
                        // A match total above 20 adds the refine hint. For example, 35 matches
                        // show the list plus the message, while exactly 20 shows only the list.
                        if (matchingItems > 20)
                        {
                            html.Append("<span>More items available. Refine your search.</span><br/><br/>");
                        }
                    }
                }
                else
                {
                    // Handle the case where no items are found
                    html.Append("<span>No items found. Refine your search.</span><br/><br/>");
                }
            }
            catch (Exception ex)
            {
                // Log any exceptions that occur using the PrxLog class
                PrxLog.WriteWarning("HostsController::SearchRemoteADByName");
                // The search text and account type are written through the Proxy.Log log manager,
                // in addition to the generic warning above.
                Log.LogManager.PrxLog.WriteWarning(string.Format("Exception performing a AD lookup for object {0}, account type {1} ", text, accountType));
                Log.LogManager.PrxLog.WriteException(ex);

                // Append an error message to the HTML markup
                html.Append("<span>An unexpected error has occurred. If this problem persists, please contact your system administrator.</span><br/><br/>");
            }

            // Closing markup and the Cancel and OK buttons are appended after the try block, so
            // the zero-match, many-match and error cases all return a complete popup.
            html.Append("        </div>");
            html.Append("        <div class=\"p-popup-buttons k-state-default\">");
            html.Append("             <a id=\"btnSelectPopupClose\" class=\"k-button k-button-icontext\" role=\"button\"><span class=\"k-icon k-i-cancel\"></span>Cancel</a>");
            html.Append("             <a id=\"btnSelectADObject\" class=\"k-button k-button-icontext k-primary\" role=\"button\"><span class=\"k-icon k-i-check\"></span>OK</a>");
            html.Append("        </div>");
            html.Append("    </div>");
            html.Append("</div>");

            // Return a JSON object with the constructed HTML markup
            return new JsonResult() { Data = html.ToString() };
        }

        /// <summary>
        /// Returns the remote host security partial view, or an error popup when no host is
        /// connected.
        /// </summary>
        [HttpPost()]
        [ValidateAntiForgeryToken()]
        public ActionResult RemoteHostSecurity()
        {
            try
            {
                // The view's add-entry state is a string: empty when
                // ExtractRemoteHostEditPermissions is true, otherwise "disabled".
                if (HostConnectionActive())
                {
                    // Log the beginning of the method
                    PrxLog.WriteInfo("HostsController.RemoteHostSecurity()");

                    // Set a value in the ViewData based on whether the user has edit permissions on the remote host
                    ViewData["AddRemoteHostAcePermission"] = ExtractRemoteHostEditPermissions() ? string.Empty : "disabled";
                    // Set the "HostInheritPermissions" property in the ViewData to false
                    ViewData["HostInheritPermissions"] = false;
                    // Return a partial view called "RemoteHostSecurity.ascx"
                    return PartialView("~/Views/Controls/Security/RemoteHostSecurity.ascx");
                }
                else
                {
                    // A disconnection is reported with no exception attached, only the
                    // no-connection message.
                    PrxLog.WriteWarning("HostsController::RemoteHostSecurity::HostDisconnect");

                    // Return a partial view called "ErrorDisplay.ascx" with an error message indicating that there is no host connection
                    return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData() { ExceptionToReport = null, Message = NoHostConnectionError() });
                }
            }
            catch (Exception ex)
            {
                // Log the exception
                PrxLog.WriteWarning("HostsController::RemoteHostSecurity");
                PrxLog.WriteException(ex);
                // Return a partial view called "ErrorDisplay.ascx" reporting the exception
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData() { ExceptionToReport = ex });
            }
        }

        /// <summary>
        /// Grid read action that merges the host's admin, settings and service access entries into
        /// one set of rows and returns them as a DataSourceResult. Only request.Sorts is read from
        /// the request; paging and filtering are not applied here.
        /// </summary>
        [HttpPost()]
        [ValidateAntiForgeryToken()]
        public ActionResult GetRemoteHostSecurity([DataSourceRequest] DataSourceRequest request, string hostKey)
        {
            try
            {
                if (HostConnectionActive())
                {
                    PrxLog.WriteInfo("GetHostSecurity BEGIN ");

                    // Rights are fetched per request. The six flags below decide which entry lists
                    // are loaded and shown and which row actions are enabled.
                    var hrp = HostContext.HostSecurityManager.GetRemoteHostPermission();
                    bool canReadAdminDac = HostContext.HostSecurityManager.CheckPermission(SecurityAction.READ_DAC, hrp.HostAdminRights);
                    bool canReadSettingsDac = HostContext.HostSecurityManager.CheckPermission(SecurityAction.READ_DAC, hrp.HostSettingsRights);
                    bool canReadServicesDac = HostContext.HostSecurityManager.CheckPermission(SecurityAction.READ_DAC, hrp.HostServiceRights);
                    bool canWriteAdminDac = HostContext.HostSecurityManager.CheckPermission(SecurityAction.WRITE_DAC, hrp.HostAdminRights);
                    bool canWriteSettingsDac = HostContext.HostSecurityManager.CheckPermission(SecurityAction.WRITE_DAC, hrp.HostSettingsRights);
                    bool canWriteServicesDac = HostContext.HostSecurityManager.CheckPermission(SecurityAction.WRITE_DAC, hrp.HostServiceRights);

                    //Setup
                    HostSetting oHostSecurityCached = PrxContext.Current.HttpContext.Session["HOSTSETTINGS"] as HostSetting;
                    // Host security is loaded once and kept on the session's HostSetting, so later
                    // grid reads show the cached lists, including any edits made to them. The
                    // HOSTSETTINGS entry itself must already exist.
                    if (null == oHostSecurityCached.RemoteHostSecurity)
                    {
                        // Only the lists the caller may read are requested, passed in services,
                        // settings, admin order along with the browser locale.
                        oHostSecurityCached.RemoteHostSecurity = HostContext.HostSecurityManager.GetRemoteHostSecurity(BrowserLocale(), canReadServicesDac, canReadSettingsDac, canReadAdminDac);
                        PrxContext.Current.HttpContext.Session["HOSTSETTINGS"] = oHostSecurityCached;
                    }
                    var oRemoteHostSecurity = oHostSecurityCached.RemoteHostSecurity;

                    // Set the value of the remote host modification flag
                    oHostSecurityCached.RemoteHostSecurityModified = (oRemoteHostSecurity.HostSettingsRights.Where(p => p.CurrentState != DataState.Clean).Count() > 0
                                                                    || oRemoteHostSecurity.HostServiceRights.Where(p => p.CurrentState != DataState.Clean).Count() > 0
                                                                    || oRemoteHostSecurity.HostAdminRights.Where(p => p.CurrentState != DataState.Clean).Count() > 0);

                    // obtain aggregated security
                    Dictionary<string, ProxyRemoteHostSecurity> remoteHostSecurityAces = new Dictionary<string, ProxyRemoteHostSecurity>();

                    // Lists are merged in admin, settings, services order. Each Parse call
                    // receives the shared dictionary by ref, the entry's UniqueIdWithACE and all
                    // three read flags.
                    if (canReadAdminDac)
                    {
                        foreach (HostAdminRights accountAce in oRemoteHostSecurity.HostAdminRights)
                        {
                            ParseRemoteHostAdminACE(ref remoteHostSecurityAces, accountAce.UniqueIdWithACE, accountAce, canReadServicesDac, canReadSettingsDac, canReadAdminDac, hostKey);
                        }
                    }
                    else
                    {
                        // zero out those aces
                        foreach (ProxyRemoteHostSecurity security in remoteHostSecurityAces.Values)
                        {
                            // At this first step the dictionary is still empty, so the loop
                            // changes nothing. Unreadable admin cells get IDS_PERM_DENIED from the
                            // fallback in the projection below.
                            security.AdminRightsDisplay = IDS_PERM_DENIED;
                            security.HostAdminRights = null;
                        }
                    }

                    if (canReadSettingsDac)
                    {
                        foreach (HostSettingsRights accountAce in oRemoteHostSecurity.HostSettingsRights)
                        {
                            ParseRemoteHostSettingsACE(ref remoteHostSecurityAces, accountAce.UniqueIdWithACE, accountAce, canReadServicesDac, canReadSettingsDac, canReadAdminDac, hostKey);
                        }
                    }
                    else
                    {
                        // zero out those aces
                        foreach (ProxyRemoteHostSecurity security in remoteHostSecurityAces.Values)
                        {
                            // Rows already added from admin entries get the denied text and lose
                            // their settings rights. Rows added later by services parsing are
                            // covered by the projection fallback.
                            security.SettingsRightsDisplay = IDS_PERM_DENIED;
                            security.HostSettingsRights = null;
                        }
                    }

                    if (canReadServicesDac)
                    {
                        foreach (HostServiceRights accountAce in oRemoteHostSecurity.HostServiceRights)
                        {
                            ParseRemoteHostServiceACE(ref remoteHostSecurityAces, accountAce.UniqueIdWithACE, accountAce, canReadServicesDac, canReadSettingsDac, canReadAdminDac, hostKey);
                        }
                    }
                    else
                    {
                        // zero out those aces
                        foreach (ProxyRemoteHostSecurity security in remoteHostSecurityAces.Values)
                        {
                            // Here the loop reaches rows added by both earlier lists.
                            security.ServiceRightsDisplay = IDS_PERM_DENIED;
                            security.HostServiceRights = null;
                        }
                    }

                    PrxLog.WriteInfo("GetHostSecurity END");

                    // The default order is account name ascending. Each recognised sort descriptor
                    // replaces the query rather than adding to it, so only the last recognised one
                    // takes effect, and an unknown member keeps the previous order.
                    var query2 = remoteHostSecurityAces.Values.OrderBy(o => o.AccountName);
                    foreach (SortDescriptor oSortDescriptor in request.Sorts)
                    {
                        if (oSortDescriptor.SortDirection == System.ComponentModel.ListSortDirection.Ascending)
                        {
                            switch (oSortDescriptor.Member)
                            {
                                case "AccountName":
                                    query2 = remoteHostSecurityAces.Values.OrderBy(o => o.AccountName); break;
                                case "ServiceRightsDisplay":
                                    // Rights columns sort by their numeric mask fields, not by the
                                    // displayed text, so a mask of 1 sorts before 4 whatever their
                                    // labels read.
                                    query2 = remoteHostSecurityAces.Values.OrderBy(o => o.ServicesAccesMask); break;
                                case "AdminRightsDisplay":
                                    query2 = remoteHostSecurityAces.Values.OrderBy(o => o.AdminAccesMask); break;
                                case "SettingsRightsDisplay":
                                    query2 = remoteHostSecurityAces.Values.OrderBy(o => o.SettingsAccesMask); break;
                                default:
                                    break;
                            }
                        }
                        else
                        {
                            switch (oSortDescriptor.Member)
                            {
                                case "AccountName":
                                    query2 = remoteHostSecurityAces.Values.OrderByDescending(o => o.AccountName); break;
                                case "ServiceRightsDisplay":
                                    query2 = remoteHostSecurityAces.Values.OrderByDescending(o => o.ServicesAccesMask); break;
                                case "AdminRightsDisplay":
                                    query2 = remoteHostSecurityAces.Values.OrderByDescending(o => o.AdminAccesMask); break;
                                case "SettingsRightsDisplay":
                                    query2 = remoteHostSecurityAces.Values.OrderByDescending(o => o.SettingsAccesMask); break;
                                default:
                                    break;
                            }
                        }
                    }
                    // An empty display text becomes IDS_NONE when that list was readable and
                    // IDS_PERM_DENIED otherwise.
                    var securityAces = new List<RemoteHostSecurityView>();
                    foreach (ProxyRemoteHostSecurity ace in query2)
                    {
                        // Delete needs WRITE_DAC on all three lists, while edit needs it on any
                        // one; write access to admin alone therefore enables edit but not delete.
                        // RemoveAttribute copies the session-wide modified flag to every row, and
                        // only the Account type gets the user icon.
                        securityAces.Add(new RemoteHostSecurityView()
                        {
                            HostKey = ace.HostKey,
                            StationName = ace.StationName,
                            UniqueId = ace.UniqueId,
                            AccountId = ace.AccountId,
                            AccountName = ace.AccountName,
                            AceTypeText = ace.AceTypeText,
                            IsInherited = ace.IsInherited,
                            ParentId = ace.ParentId,
                            ParentName = ace.ParentName,
                            ServiceRightsDisplay = string.IsNullOrEmpty(ace.ServiceRightsDisplay) ? (canReadServicesDac ? IDS_NONE : IDS_PERM_DENIED) : ace.ServiceRightsDisplay,
                            SettingsRightsDisplay = string.IsNullOrEmpty(ace.SettingsRightsDisplay) ? (canReadSettingsDac ? IDS_NONE : IDS_PERM_DENIED) : ace.SettingsRightsDisplay,
                            AdminRightsDisplay = string.IsNullOrEmpty(ace.AdminRightsDisplay) ? (canReadAdminDac ? IDS_NONE : IDS_PERM_DENIED) : ace.AdminRightsDisplay,
                            RemoveAttribute = oHostSecurityCached.RemoteHostSecurityModified,
                            ReadPermission = canReadAdminDac || canReadSettingsDac || canReadServicesDac,
                            EditPermission = canWriteAdminDac || canWriteSettingsDac || canWriteServicesDac,
                            DeletePermission = (canWriteAdminDac && canWriteSettingsDac && canWriteServicesDac),
                            AddPermission = ExtractRemoteHostEditPermissions() ? string.Empty : "disabled",
                            AccountType = ace.AccountType,
                            AccountImage = ace.AccountType == ProxyAccountType.Account ? "windows-user" : "windows-group"
                        });
                    }
                    
                    // Only Data is set on the result. AllowGet permits a GET response, although
                    // the HttpPost attribute admits only POST requests to this action.
                    var securityAceData = new DataSourceResult() { Data = securityAces };
                    return Json(securityAceData, JsonRequestBehavior.AllowGet);
                }
                else
                {
                    PrxLog.WriteWarning("HostsController::GetRemoteHostSecurity::HostDisconnect");
                    // Disconnection and failures return content rather than grid JSON.
                    return GenerateContentResult(NoHostConnectionError());
                }
            }
            catch (Exception ex)
            {
                PrxLog.WriteWarning("HostsController::GetRemoteHostSecurity");
                PrxLog.WriteException(ex);
                return GenerateContentResult(ex);
            }
        }

        /// <summary>
        /// Builds the add-entry popup for a host: it validates the key, gathers the searchable
        /// domains for the caller's write rights and passes a prefilled NewAce to the view.
        /// </summary>
        [HttpPost()]
        [ValidateAntiForgeryToken()]
        public ActionResult AddNewRemoteHostACEPopup(string hostKey)
        {
            try
            {
                // An empty key skips validation. A non-empty key that fails ValidateKeyPattern
                // sets LogOffRedirectError and shows the error popup in logoff mode.
                if(!string.IsNullOrEmpty(hostKey) && !ProxyUtils.ValidateKeyPattern(hostKey))
                {
                    PrxLog.WriteWarning("HostsController::AddNewRemoteHostAcePopup - Invalid hostKey:{0} value passed.", hostKey);
                    LogOffRedirectError = UNEXPECTEDERROR;
                    return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData() { ExceptionToReport = null, ViewMode = "logoff", Message = UNEXPECTEDERROR });
                }
                
                if (HostConnectionActive())
                {
                    // Settings rights are named routing here, as in the search action.
                    var rolesCols = HostContext.HostSecurityManager.GetRemoteHostPermission();
                    bool canModifyAdminDac = HostContext.HostSecurityManager.CheckPermission(SecurityAction.WRITE_DAC, rolesCols.HostAdminRights);
                    bool canModifyRoutingDac = HostContext.HostSecurityManager.CheckPermission(SecurityAction.WRITE_DAC, rolesCols.HostSettingsRights);
                    bool canModifyServicesDac = HostContext.HostSecurityManager.CheckPermission(SecurityAction.WRITE_DAC, rolesCols.HostServiceRights);

                    string gatewayDomain = string.Empty;
                    // Domains are limited by the service, routing and admin write flags in that
                    // order, with the last argument fixed at false. gatewayDomain comes back
                    // through the out parameter.
                    DomainInfoCollection availableDomains = HostContext.HostSecurityManager.SearchableDomains(out gatewayDomain, canModifyServicesDac, canModifyRoutingDac, canModifyAdminDac, false);

                    // Defaults for a new entry: AccessAllowed, Account object type, DisplayAce on,
                    // the fixed "False|" prefix for its unique id and hostKey as target.
                    NewAce newAce = new NewAce();
                    newAce.AceType = AceType.AccessAllowed;
                    newAce.SearchDomains = availableDomains;
                    newAce.GatewayDomain = gatewayDomain;
                    newAce.ObjectType = ProxyAccountType.Account;
                    newAce.DisplayAce = true;
                    newAce.PrefixForUniqueId = "False|";
                    newAce.TargetId = hostKey;

                    return PartialView("~/Views/Controls/Security/AddNewRemoteHostAce.ascx", newAce);
                }
                else
                {
                    PrxLog.WriteWarning("HostsController::AddNewRemoteHostAcePopup::HostDisconnect");

                    return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData() { ExceptionToReport = null, Message = NoHostConnectionError() });
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and shown in the error popup with the exception attached.
                PrxLog.WriteWarning("HostsController::AddNewRemoteHostAcePopup");
                PrxLog.WriteException(ex);
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData() { ExceptionToReport = ex });
            }
        }

    }
}
