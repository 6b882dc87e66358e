/*
 * Serves the permission-editing screens for the gateway, for host groups and for single hosts, as
 * POST actions guarded by anti-forgery tokens. Each screen follows the same cycle. An opening
 * action loads the security list into session state, and an ACE popup builds one account's
 * editable entry into a second session slot. Checkbox and update actions read and flip rights bits
 * on that staged entry. An apply action pushes the staged data through the gateway's
 * SecurityManager, invalidates its cached maximum access and clears the slots, while cancel only
 * clears them. The gateway uses one slot, GATEWAYSECURITY; groups use GROUPSECURITY plus
 * PROXYGROUPSECURITY; hosts use HOSTSECURITY plus PROXYHOSTSECURITY.
 */
using System.Text;
using System.Xml;
using System.Web;
using System.Web.Mvc;
using System.Web.UI;
using System.Linq;
using System.Drawing;
using System.Collections.Generic;
using System.Configuration;
using System;
using Kendo.Mvc.UI;
using Proxy.Common.Enums;
using static Proxy.Common.Resources.LocalizeManager;
using Proxy.Common.Utils;
using Proxy.Entity.Security;
using Proxy.Entity.Web;
using static Proxy.Log.LogManager;
using Proxy.PrxException;
using BrineLio.Core;
using BrineLio.Helpers;
using BrineLio.Models;
using BrineLio.Models.Misc;

namespace BrineLio.Controllers
{
    /// <summary>
    /// ProxyPort Security Controller
    /// </summary>
    public class SecurityController : RefactorController
    {
        /// <summary>
        /// Upper bound on directory results that SearchADByName requests. SearchDirectory sets its
        /// out flag when further matches exist, and that flag adds the refine-your-search notice.
        /// Because the field is static, every controller instance shares the same value.
        /// </summary>
        static int searchLimit_ = 20;

        /// <summary>
        /// Carries a message meant for display. SearchADByName catches it separately and writes its
        /// text into the popup without logging it, whereas any other exception is logged as a
        /// warning together with the search inputs.
        /// </summary>
        internal class PrxMessageException : System.Exception
        {
            public PrxMessageException(string message) : base(message)
            {
            }
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult RemoveAllPermissions(string val)
        {
            try
            {
                return JsonEmptyResult();
            }
            catch (System.Exception ex)
            {
                return GenerateJsonResult(ex);
            }
        }

        /// <summary>
        /// Looks up directory accounts matching the typed text and answers in one of two shapes. A
        /// single match returns a JSON object with the account fields, so the client gets the
        /// account without a chooser. Zero or several matches, or any error, return the HTML of a
        /// selection popup serialized as a JSON string.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult SearchADByName(string domainName, string text, ProxyAccountType accountType)
        {
            // Input is decoded before it is trimmed, so encoded whitespace around the text is
            // removed too. A value made only of spaces becomes empty and is rejected below.
            text = ProxyUtils.DecodeInput(text).Trim();

            // The popup wrapper is opened before the try, so the closing markup appended after the
            // catch blocks balances it on every path except the single-match return, which leaves
            // the builder unused.
            StringBuilder sb = new StringBuilder();

            //Search Results
            sb.Append("<div id=\"divSelectPopup\" class=\"popup\">");
            sb.Append("    <div class=\"p-popup-container\">");
            sb.Append("        <div class=\"content\">");

            try
            {
                // Thrown rather than appended so that the message lands in the same span markup
                // used for other inline notices. The dedicated PrxMessageException catch keeps it
                // out of the warning log.
                if (string.IsNullOrEmpty(text))
                {
                    throw new PrxMessageException("Please enter a non-blank string to search for.");
                }

                var searcher = GetSessionDirectorySearcher();

                bool more = false;
                // Asks for at most searchLimit_ results (20), filtered by account type and domain.
                // more comes back true when matches exist beyond that cap.
                var data = searcher.SearchDirectory(text, 
                                                    accountType, 
                                                    domainName,                                                    
                                                    SecurityController.searchLimit_, out more);

                // count picks the response shape: 0 gives the no-items notice, 1 returns the
                // account directly as JSON, and 2 or more build the radio list.
                int count = data.Count();

                //we may have found something
                if (count > 0)
                {
                    //Only found one, so don't display the form
                    if (count == 1)
                    {
                        // In the single-match JSON, display name and email pass through
                        // EncodeString, while account name, id and authority are sent as they are.
                        var ty = data.First();
                        return new JsonResult { Data = new
                                                        {
                                                            AccountName = ty.AccountName,
                                                            AccountId = ty.AccountId,
                                                            AccountAuthority = ty.AccountAuthority,
                                                            DisplayName = ProxyUtils.EncodeString(ty.DisplayName),
                                                            EmailAddress = ProxyUtils.EncodeString(ty.EmailAddress)
                                                       } 
                                              };
                    }
                    //lets allow the user to select the right account
                    else
                    {
                        // Radio ids run rb1, rb2 and so on, so each label's for attribute points
                        // at its own input. selected makes only the first input start checked,
                        // giving the OK button a default choice. For three results the ids are
                        // rb1, rb2 and rb3, with rb1 checked.
                        int i = 1;
                        bool selected = true;

                        sb.Append("<div class=\"detailDisplay\" style=\"height:200px;overflow:auto;\"><ul>");
                        foreach (var ty in data)
                        {
                            var n = string.Format("rb{0}", i++);
                            sb.Append(@"<li class=""detailText detailWidthL""><input class=""k-radio"" id=""" + n + @""" ");
                            if (selected)
                            {
                                sb.Append(@"checked=""checked"" ");
                                selected = false;
                            }
                            // Each radio input carries the account id as its value and the encoded
                            // name, authority, display name and email as extra attributes, so the
                            // chosen account's details travel with the selection.
                            sb.Append(@"name=""selectADObject"" " +
                                      @"value=""" + ty.AccountId + @""" " +
                                      @"text=""" + ProxyUtils.EncodeString(ty.AccountName) + @""" " +
                                      @"Authority=""" + ProxyUtils.EncodeString(ty.AccountAuthority) + @""" " +
                                      @"DisplayName=""" + ProxyUtils.EncodeString(ty.DisplayName) + @""" " +
                                      @"Email=""" + ProxyUtils.EncodeString(ty.EmailAddress) + @""" " +
                                      @"type=""radio"" />" +
                                      @"&nbsp;<label class=""k-radio-label"" for=""" + n + @""">" + ProxyUtils.EncodeString(ty.AccountName) + @"</label>" +
                                      "</li>");
                        }
                        sb.Append("</ul></div>");
                        // more is only examined in the multi-result branch; a single result has
                        // already returned before this point.
                        if (more)
                        {
                            sb.Append("<span>More items available. Refine your search.</span><br/><br/>");
                        }
                    }
                }
                else
                {
                    // Zero results fall through to the same closing markup, with a notice asking
                    // for a narrower search.
                    sb.Append("<span>No items found. Refine your search.</span><br/><br/>");
                }
            }
            catch (SecurityController.PrxMessageException pex)
            {
                // Validation messages end the content area early. The button row below is still
                // appended, so the user can close the popup.
                sb.Append("<span>" + pex.Message + "</span><br/><br/>");
            }
            catch (System.Exception ex)
            {
                //search returned an error
                Proxy.Log.LogManager.PrxLog.WriteWarning("SecurityController::SearchADByName");
                // Logs the search text, domain and account type alongside the exception so that a
                // failing directory query can be reproduced. The popup still renders, with the
                // error text followed by its buttons.
                Proxy.Log.LogManager.PrxLog.WriteWarning("SecurityController::SearchADByName::Text:{0},DomainName:{1},ObjectType:{2}", text, domainName, accountType);
                Proxy.Log.LogManager.PrxLog.WriteException(ex);
                sb.Append("<span>An unexpected error has occurred. If this problem persists, please contact your system administrator. Exception: " + ex.Message + "</span><br/><br/>");
            }

            // Closing markup and the Cancel and OK buttons are appended on every HTML outcome,
            // including errors. btnSelectPopupClose and btnSelectADObject are the element ids the
            // popup exposes for those buttons.
            sb.Append("        </div>");
            sb.Append("        <div class=\"p-popup-buttons k-state-default\">");
            sb.Append("             <a id=\"btnSelectPopupClose\" class=\"k-button k-button-icontext\" role=\"button\"><span class=\"k-icon k-i-cancel\"></span>Cancel</a>");
            sb.Append("             <a id=\"btnSelectADObject\" class=\"k-button k-button-icontext k-primary\" role=\"button\"><span class=\"k-icon k-i-check\"></span>OK</a>");
            sb.Append("        </div>");
            sb.Append("    </div>");
            sb.Append("</div>");

            // The whole popup travels as one JSON string value rather than as HTML content.
            return Json(sb.ToString(), JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Builds the add-permission dialog model for the gateway. It is a new allow-type entry for
        /// a user account, seeded with the searcher's account domains and the gateway's current
        /// domain. Any failure, including getting the searcher, renders the error popup instead.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult AddNewGatewayACEPopup()
        {
            try
            {
                var searcher = GetSessionDirectorySearcher();

                NewAce data = new NewAce();

                data.AceType = System.Security.AccessControl.AceType.AccessAllowed;
                data.SearchDomains = searcher.SearchAccountDomains;
                data.GatewayDomain = searcher.CurrentDomainName;
                data.ObjectType = ProxyAccountType.User;
                data.DisplayAce = true;
                // The same PrefixForUniqueId value is set by AddNewGroupACEPopup and
                // AddNewHostACEPopup, so all three add dialogs share it.
                data.PrefixForUniqueId = "False|";

                return PartialView("~/Views/Controls/Security/AddNewGatewayAce.ascx", data);
            }
            catch (System.Exception ex)
            {
                // Unlike the initialization failures elsewhere, this error view omits ViewMode
                // "logoff" and does not set LogOffRedirectError.
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = ex, Message = "Error initializing add new permission dialogue. " });
            }
        }

        /// <summary>
        /// Opens the edit popup for one gateway ACE. Staged data in GATEWAYSECURITY is reused only
        /// when it belongs to the same uniqueId and carries IdentityId -1, the marker AddGatewayACE
        /// gives an entry that exists only in session. Otherwise the entry is loaded from the
        /// repository, so reopening a saved account replaces any staged edits to it.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult GatewaySecurityACEPopup(string uniqueId, string readOnly)
        {
            try
            {
                // When CheckInitialization(true) fails, LogOffRedirectError is set and the error
                // view is shown in logoff mode.
                if (CheckInitialization(true))
                {
                    if (!string.IsNullOrEmpty(uniqueId))
                    {
                        // Only a non-empty uniqueId is checked against the "gwy" pattern; an empty
                        // one goes on to the lookup. A malformed value is logged and treated as an
                        // unexpected error that forces log-off.
                        if (!ProxyUtils.ValidateUniqueId(uniqueId, "gwy"))
                        {
                            LogManager.PrxLog.WriteWarning("SecurityController::GatewaySecurityACEPopup - Invalid uniqueId:{0} value passed.", uniqueId);
                            this.LogOffRedirectError = UNEXPECTEDERROR;
                            return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = UNEXPECTEDERROR });
                        }
                    }

                    LogManager.PrxLog.WriteInfo("GetGatewaySecurity BEGIN uniqueId: " + uniqueId);

                    ProxyGatewaySecurity data = null;
                    bool getSecurity = true; //This boolean will determine if we use the data from session or go back to NX for values 
                    // Session holds a single gateway entry at a time. Opening a popup for a
                    // different account, or for a saved one, replaces it.
                    var fromSession = PrxContext.Current.HttpContext.Session["GATEWAYSECURITY"];

                    if (fromSession != null)
                    {
                        data = (ProxyGatewaySecurity)fromSession;

                        // The stored UniqueId must equal the requested one exactly. A stored entry
                        // for another id falls through to the repository load.
                        if (data.UniqueId.Equals(uniqueId))
                        {
                            //Check if we have existing session data and the identity is new
                            if (data.IdentityId == -1) { getSecurity = false; }
                        }
                    }

                    if (getSecurity)
                    {
                        // The three View*Permissions flags record READ_DAC on the data, settings
                        // and operation types. They are computed from the caller's maximum access,
                        // not from the account being edited.
                        GatewayAccessPermission modulesAccess = this.GatewayAccess;

                        data = SessionConfigurationRepository.GetGatewaySecurity(ParseUniqueId(uniqueId), BrowserLocale());
                        data.ViewDataPermissions = GatewayContext.SecurityManager.CheckPermission(READ_DAC, modulesAccess.DataMaxAccess);
                        data.ViewSettingsPermissions = GatewayContext.SecurityManager.CheckPermission(READ_DAC, modulesAccess.SettingMaxAccess);
                        data.ViewOperationPermissions = GatewayContext.SecurityManager.CheckPermission(READ_DAC, modulesAccess.OperationMaxAccess);
                    }

                    // Only the string "1" makes the popup read-only; null, empty or any other
                    // value leaves it editable. GatewayACECheckboxes later combines this flag with
                    // the caller's WRITE_DAC to lock the checkboxes.
                    data.IsReadOnly = (!string.IsNullOrEmpty(readOnly) ? readOnly.Equals("1") : false);

                    // The entry is written back even when it was reused, so the IsReadOnly value
                    // just set is what the checkbox and update actions that follow read.
                    PrxContext.Current.HttpContext.Session["GATEWAYSECURITY"] = data;                    
                    return PartialView("~/Views/Controls/Security/GatewaySecurityACE.ascx", data);
                }
                else
                {
                    // Reached when CheckInitialization(true) returns false. The text from
                    // CheckInitializationFailedError is both stored for the log-off redirect and
                    // shown in the view.
                    LogManager.PrxLog.WriteWarning("SecurityController::GatewaySecurityACEPopup::GatewayDisconnect");
                    this.LogOffRedirectError = CheckInitializationFailedError();
                    return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = CheckInitializationFailedError() });
                }
            }
            catch (InvalidSessionStartException)
            {
                // InvalidSessionStartException is caught before the general catch so that it
                // reports the server-session message and logs off. The general catch shows the
                // exception in the error view without logoff mode.
                LogManager.PrxLog.WriteWarning("SecurityController::GatewaySecurityACEPopup::InvalidSessionStart");
                this.LogOffRedirectError = SERVERSESSIONERROR;
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = SERVERSESSIONERROR });
            }
            catch (System.Exception ex)
            {
                LogManager.PrxLog.WriteWarning("SecurityController::GatewaySecurityACEPopup");
                this.LogOffRedirectError = CheckInitializationFailedError();
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = ex });
            }
        }

        /// <summary>
        /// Supplies the rights checkboxes for one security type of the staged gateway entry. A
        /// target of "general" with an empty id returns the top-level general rights. "general"
        /// with an id returns the dependent rights of the right whose BitMask equals that id, and
        /// "specific" returns the specific rights. Checkboxes are locked when the caller lacks
        /// WRITE_DAC on that type or the popup is read-only.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult GatewayACECheckboxes(string target, int securableObject, string id)
        {
            // Without an entry staged in GATEWAYSECURITY there is nothing to show, and an empty
            // JSON result is returned.
            if (PrxContext.Current.HttpContext.Session["GATEWAYSECURITY"] != null)
            {
                var modulesAccess = this.GatewayAccess;
                // securableObject arrives as the integer value of ProxySecurityType. Only Data,
                // Settings and Operation are handled; any other value leaves both collections null
                // and yields the permission-denied entry.
                var objectType = (ProxySecurityType)securableObject;
                bool editPerm = false;
                AccessRightCollecton specificRights = null;
                AccessRightCollecton generalRights = null;

                ProxyGatewaySecurity psec = (ProxyGatewaySecurity)PrxContext.Current.HttpContext.Session["GATEWAYSECURITY"];

                switch (objectType)
                {
                    case ProxySecurityType.Data:

                        // READ_DAC gates whether the rights are shown and WRITE_DAC gates whether
                        // they can be edited. Both are checked against the caller's maximum access
                        // for this type.
                        if (GatewayContext.SecurityManager.CheckPermission(READ_DAC, modulesAccess.DataMaxAccess))
                        {
                            editPerm = GatewayContext.SecurityManager.CheckPermission(WRITE_DAC, modulesAccess.DataMaxAccess);
                            specificRights = psec.DataRights.SpecificRights;
                            generalRights = psec.DataRights.GeneralRights;
                        }
                        break;

                    case ProxySecurityType.Settings:

                        if (GatewayContext.SecurityManager.CheckPermission(READ_DAC, modulesAccess.SettingMaxAccess))
                        {
                            editPerm = GatewayContext.SecurityManager.CheckPermission(WRITE_DAC, modulesAccess.SettingMaxAccess);
                            specificRights = psec.SettingsRights.SpecificRights;
                            generalRights = psec.SettingsRights.GeneralRights;
                        }
                        break;

                    case ProxySecurityType.Operation:

                        if (GatewayContext.SecurityManager.CheckPermission(READ_DAC, modulesAccess.OperationMaxAccess))
                        {
                            editPerm = GatewayContext.SecurityManager.CheckPermission(WRITE_DAC, modulesAccess.OperationMaxAccess);
                            specificRights = psec.OperationRights.SpecificRights;
                            generalRights = psec.OperationRights.GeneralRights;
                        }
                        break;
                }

                AceItemModelCollection acl = null;

                // Both collections are assigned together, and only after READ_DAC passed, so null
                // here means no read access. In that case a single non-checkable node showing
                // IDS_PERM_DENIED is returned.
                if (specificRights != null && generalRights != null)
                {
                    if (target == "general")
                    {
                        if (string.IsNullOrEmpty(id))
                        {
                            //This method builds the Full general right options: main take + dependent takes
                            acl = PopulateGeneralRights2(generalRights, !editPerm || psec.IsReadOnly);
                        }
                        else
                        {
                            //Loop through access right collection to fetch the dependent rights of the passed in take
                            int bMask = 0;
                            if (int.TryParse(id, out bMask))
                            {
                                // First needs a general right with exactly this BitMask and throws
                                // InvalidOperationException when none exists. For example, an id
                                // of "4" selects the right with BitMask 4 and returns its
                                // DependentRights.
                                acl = PopulateDependentRights2(generalRights.Where(p => p.BitMask == bMask).First().DependentRights);
                            }
                        }
                    }
                    else if (target == "specific")
                    {
                        //This method builds the Full specific take options
                        acl = PopulateSpecificRights2(specificRights, !editPerm || psec.IsReadOnly);
                    }
                }
                else
                {
                    //create only 1 entry to display if we have no access to this type.
                    acl = new AceItemModelCollection() { new AceItemModel { text = IDS_PERM_DENIED, id = "0", enabled = true, isSelected = false, expanded = false, hasChildren = false, checkable = false } };
                }

                // AsEnumerable sends the item collection as a JSON array.
                return Json(acl.AsEnumerable(), JsonRequestBehavior.AllowGet);
            }
            return JsonEmptyResult();
        }

        /// <summary>
        /// Commits the staged gateway entry. When a modified type no longer has WRITE_DAC in its
        /// computed mask, the repository is queried first with WRITE_DAC and this identity id, and
        /// an empty answer aborts with a warning. Otherwise SetGatewaySecurity receives the entry
        /// with per-type edit flags taken from the caller's WRITE_DAC. The gateway's cached maximum
        /// access is then invalidated and the session slot cleared.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ApplyGatewaySecurity()
        {
            try
            {
                if (CheckInitialization(true) && this.GatewayContext != null)
                {
                    var psec = (ProxyGatewaySecurity)PrxContext.Current.HttpContext.Session["GATEWAYSECURITY"];
                    if (psec != null)
                    {
                        //verify if user has write_dac permission only when permission is set to deny
                        bool verifyWrite_dac = psec.DataRights?.CurrentState == DataState.Modified && ((psec.DataRights.ComputedAccessMask & WRITE_DAC) != WRITE_DAC) ||
                                               psec.SettingsRights?.CurrentState == DataState.Modified && ((psec.SettingsRights.ComputedAccessMask & WRITE_DAC) != WRITE_DAC) ||
                                               psec.OperationRights?.CurrentState == DataState.Modified && ((psec.OperationRights.ComputedAccessMask & WRITE_DAC) != WRITE_DAC);

                        // verifyWrite_dac groups as three && pairs joined by ||, since && binds
                        // tighter. A null rights set makes ?. yield null, which never equals
                        // Modified, so that type is skipped. Example: Settings marked Modified
                        // with a computed mask lacking the WRITE_DAC bit makes it true, even when
                        // Data and Operation are unchanged.
                        if (verifyWrite_dac)
                        {
                            //verify if user has access to gateway
                            if (SessionConfigurationRepository.GetGatewaySecurityWithEditPermOnly(WRITE_DAC, BrowserLocale(), psec.IdentityId).Count < 1)
                            {
                                // Thrown before the save and before the session slot is cleared,
                                // so the staged edits stay in place for correction. The catch
                                // returns the message through GenerateJsonResult.
                                throw new Proxy.PrxException.BrineLioException("Warning: Removing these permissions will deny all users access to Gateway. At least one account with Edit Security permissions on all security types is required.");
                            }
                        }

                        GatewayAccessPermission modulesAccess = this.GatewayAccess;
                        var context = this.GatewayContext;
                        bool editData = context.SecurityManager.CheckPermission(WRITE_DAC, modulesAccess.DataMaxAccess);
                        bool editSettings = context.SecurityManager.CheckPermission(WRITE_DAC, modulesAccess.SettingMaxAccess);
                        bool editOperations = context.SecurityManager.CheckPermission(WRITE_DAC, modulesAccess.OperationMaxAccess);
                        // The edit flags come from the caller's WRITE_DAC on each type's maximum
                        // access, regardless of which types were modified.
                        context.SecurityManager.SetGatewaySecurity(psec, editData, editSettings, editOperations);

                        //Invalidate cache so user doesn't have to re-login after applying the permission:
                        context.ProxyGatewayManager.InvalidateGatewayMaxAccess();
                    }

                    // Cleared even when nothing was staged, so the next GatewaySecurityACEPopup
                    // loads from the repository.
                    PrxContext.Current.HttpContext.Session["GATEWAYSECURITY"] = null;
                   
                    return JsonEmptyResult();
                }
                else
                {
                    LogManager.PrxLog.WriteWarning("SecurityController::ApplyGatewaySecurity::GatewayDisconnect");
                    this.LogOffRedirectError = CheckInitializationFailedError();
                    return GenerateJsonResultLogoff(CheckInitializationFailedError());
                }
            }
            catch (System.Exception ex)
            {
                LogManager.PrxLog.WriteWarning("SecurityController::ApplyGatewaySecurity");
                LogManager.PrxLog.WriteException(ex);
                return GenerateJsonResult(ex);
            }
        }

        /// <summary>
        /// Discards staged gateway edits by clearing GATEWAYSECURITY; nothing is sent to the
        /// gateway.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult CancelGatewaySecurity()
        {
            try
            {
                PrxContext.Current.HttpContext.Session["GATEWAYSECURITY"] = null;
                return JsonEmptyResult();
            }
            catch (System.Exception ex)
            {
                LogManager.PrxLog.WriteWarning("SecurityController::CancelGatewaySecurity");
                LogManager.PrxLog.WriteException(ex);
                return GenerateJsonResult(ex);
            }
        }

        /// <summary>
        /// Stages a new gateway ACE for an account chosen in the add dialog. If the repository
        /// already holds gateway security for the account, each rights set's UniqueId is compared
        /// with uniqueId, and the first match returns the localized "already exists" error. If none
        /// matches, it returns success without staging anything. Otherwise a new entry with
        /// IdentityId -1 is built in session.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult AddGatewayACE(string uniqueId, ProxyAccountType accountType, string accountName, string accountAuthority)
        {
            try
            {
                // accountName is decoded first, so both the error messages and the staged entry
                // use the plain name.
                accountName = ProxyUtils.DecodeInput(accountName);

                if (CheckInitialization(true))
                {
                    var modulesAccess = this.GatewayAccess;
                    var psec = SessionConfigurationRepository.GetGatewaySecurity(ParseUniqueId(uniqueId), BrowserLocale());

                    if (psec != null)
                    {
                        //Check data
                        if (psec.DataRights != null)
                        {
                            if (psec.DataRights.UniqueId.Equals(uniqueId))
                            {
                                // Checks run in the order data, settings, operations, so only the
                                // first matching type's message is returned.
                                return GenerateJsonResultError(string.Format(Localize.LocalizeString("GWY_PERMISSION_EXISTS", BrowserLocale()), accountName));
                            }
                        }

                        //Check settings
                        if (psec.SettingsRights != null)
                        {
                            if (psec.SettingsRights.UniqueId.Equals(uniqueId))
                            {
                                return GenerateJsonResultError(string.Format(Localize.LocalizeString("SET_PERMISSION_EXISTS", BrowserLocale()), accountName));
                            }
                        }

                        //Check operations
                        if (psec.OperationRights != null)
                        {
                            if (psec.OperationRights.UniqueId.Equals(uniqueId))
                            {
                                return GenerateJsonResultError(string.Format(Localize.LocalizeString("OPS_PERMISSION_EXISTS", BrowserLocale()), accountName));
                            }
                        }
                    }
                    else
                    {
                        psec = new ProxyGatewaySecurity();
                        // -1 marks an identity that exists only in session. RemoveGatewayAce skips
                        // removal for ids of 0 or below, and GatewaySecurityACEPopup reuses
                        // session data only when this value is present.
                        psec.IdentityId = -1;
                        psec.UniqueId = uniqueId;
                        psec.AccountId = ParseUniqueId(uniqueId);
                        psec.AccountAuthority = accountAuthority;
                        psec.AccountName = accountName;
                        psec.AccountType = accountType;
                        psec.AceType = System.Security.AccessControl.AceType.AccessAllowed;

                        psec.ViewDataPermissions = GatewayContext.SecurityManager.CheckPermission(READ_DAC, modulesAccess.DataMaxAccess);
                        psec.ViewSettingsPermissions = GatewayContext.SecurityManager.CheckPermission(READ_DAC, modulesAccess.SettingMaxAccess);
                        psec.ViewOperationPermissions = GatewayContext.SecurityManager.CheckPermission(READ_DAC, modulesAccess.OperationMaxAccess);

                        // Rights sets are created only for types the caller can read. A type left
                        // null shows as permission-denied in GatewayACECheckboxes and is skipped
                        // by the ?. checks in ApplyGatewaySecurity and UpdateGatewayAce.
                        if (GatewayContext.SecurityManager.CheckPermission(READ_DAC, modulesAccess.DataMaxAccess))
                        {
                            // Gateway entries use PropagationType.ThisOnly, whereas group entries
                            // staged by AddGroupACE use InheritToSubItems.
                            psec.DataRights = (GatewayDataRights)AddNewAce(ProxySecurityType.Data, accountName, ParseUniqueId(uniqueId), accountAuthority, accountType, PropagationType.ThisOnly);
                        }

                        if (GatewayContext.SecurityManager.CheckPermission(READ_DAC, modulesAccess.SettingMaxAccess))
                        {
                            psec.SettingsRights = (GatewaySettingsRights)AddNewAce(ProxySecurityType.Settings, accountName, ParseUniqueId(uniqueId), accountAuthority, accountType, PropagationType.ThisOnly);
                        }

                        if (GatewayContext.SecurityManager.CheckPermission(READ_DAC, modulesAccess.OperationMaxAccess))
                        {
                            psec.OperationRights = (GatewayOperationRights)AddNewAce(ProxySecurityType.Operation, accountName, ParseUniqueId(uniqueId), accountAuthority, accountType, PropagationType.ThisOnly);
                        }

                        // Stored so that the next GatewaySecurityACEPopup for this uniqueId edits
                        // this staged entry instead of querying the repository.
                        PrxContext.Current.HttpContext.Session["GATEWAYSECURITY"] = psec;
                    }

                    return JsonEmptyResult();
                }
                else
                {
                    LogManager.PrxLog.WriteWarning("SecurityController::AddGatewayAce::GatewayDisconnect");
                    this.LogOffRedirectError = CheckInitializationFailedError();
                    return GenerateJsonResultLogoff(CheckInitializationFailedError());
                }
            }
            catch (InvalidSessionStartException)
            {
                LogManager.PrxLog.WriteWarning("SecurityController::AddGatewayAce::InvalidSessionStart");
                this.LogOffRedirectError = SERVERSESSIONERROR;
                return GenerateJsonResultLogoff(SERVERSESSIONERROR);
            }
            catch (System.Exception ex)
            {
                LogManager.PrxLog.WriteWarning("SecurityController::AddGatewayAce");
                LogManager.PrxLog.WriteException(ex);
                return GenerateJsonResult(ex);
            }
        }

        /// <summary>
        /// Deletes a saved gateway ACE directly, without staging. The repository check with
        /// WRITE_DAC and this identity runs first, even for ids of 0 or below. An empty result
        /// raises the warning, and nothing is removed.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult RemoveGatewayAce(int identityId)
        {
            try
            {
                //verify if user has access to gateway
                if (SessionConfigurationRepository.GetGatewaySecurityWithEditPermOnly(WRITE_DAC, BrowserLocale(), identityId).Count < 1)
                {
                    throw new Proxy.PrxException.BrineLioException("Warning: Removing these permissions will deny all users access to Gateway. At least one account with Edit Security permissions on all security types is required.");
                }

                // Only positive identity ids reach SecurityManager. An id of -1, used for entries
                // still in session, returns success without a call.
                if (identityId > 0)
                {
                    GatewayAccessPermission modulesAccess = this.GatewayAccess;

                    var context = GatewayContext;
                    bool editData = context.SecurityManager.CheckPermission(WRITE_DAC, modulesAccess.DataMaxAccess);
                    bool editSettings = context.SecurityManager.CheckPermission(WRITE_DAC, modulesAccess.SettingMaxAccess);
                    bool editOperations = context.SecurityManager.CheckPermission(WRITE_DAC, modulesAccess.OperationMaxAccess);
                    context.SecurityManager.RemoveGatewaySecurity(identityId, editData, editSettings, editOperations);
                    
                }

                return JsonEmptyResult();
            }
            catch (System.Exception ex)
            {
                LogManager.PrxLog.WriteWarning("SecurityController::RemoveGatewayAce");
                LogManager.PrxLog.WriteException(ex);
                return GenerateJsonResult(ex);
            }
        }

        /// <summary>
        /// Toggles one right on the staged gateway entry. target picks the security type and
        /// whether its general or specific list changes. The change applies only when the caller
        /// has both READ_DAC and WRITE_DAC on that type; otherwise it is ignored. The response is
        /// "1" when any rights set's AccessMask differs from its ComputedAccessMask afterwards,
        /// else "0".
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult UpdateGatewayAce(string uniqueId, string target, bool isChecked, int accessMask)
        {
            try
            {
                GatewayAccessPermission modulesAccess = this.GatewayAccess;

                bool dataAllowed = GatewayContext.SecurityManager.CheckPermission(READ_DAC, modulesAccess.DataMaxAccess) &&
                                   GatewayContext.SecurityManager.CheckPermission(WRITE_DAC, modulesAccess.DataMaxAccess);
                bool settingsAllowed = GatewayContext.SecurityManager.CheckPermission(READ_DAC, modulesAccess.SettingMaxAccess) &&
                                       GatewayContext.SecurityManager.CheckPermission(WRITE_DAC, modulesAccess.SettingMaxAccess);
                bool operationAllowed = GatewayContext.SecurityManager.CheckPermission(READ_DAC, modulesAccess.OperationMaxAccess) &&
                                        GatewayContext.SecurityManager.CheckPermission(WRITE_DAC, modulesAccess.OperationMaxAccess);

                // If GATEWAYSECURITY is empty, psec is null and the later member accesses throw;
                // the catch turns that into an error JSON result.
                var psec = (ProxyGatewaySecurity)PrxContext.Current.HttpContext.Session["GATEWAYSECURITY"];

                switch (target)
                {
                    case "dg":      //Data General Rights
                        if (dataAllowed)
                        {
                            // Marking the set Modified is what makes ApplyGatewaySecurity include
                            // this type in its verifyWrite_dac test.
                            ProcessGeneralSelection(accessMask, isChecked, psec.DataRights);
                            psec.DataRights.CurrentState = DataState.Modified;
                        }
                        break;

                    case "ds":      //Data Specific Rights
                        if (dataAllowed)
                        {
                            ProcessSpecificSelection(accessMask, isChecked, psec.DataRights);
                            psec.DataRights.CurrentState = DataState.Modified;
                        }
                        break;

                    case "sg":      //Settings General Rights
                        if (settingsAllowed)
                        {
                            ProcessGeneralSelection(accessMask, isChecked, psec.SettingsRights);
                            psec.SettingsRights.CurrentState = DataState.Modified;
                        }
                        break;

                    case "ss":      //Settings Specific Rights
                        if (settingsAllowed)
                        {
                            ProcessSpecificSelection(accessMask, isChecked, psec.SettingsRights);
                            psec.SettingsRights.CurrentState = DataState.Modified;
                        }
                        break;

                    case "og":      //Operation General Rights
                        if (operationAllowed)
                        {
                            ProcessGeneralSelection(accessMask, isChecked, psec.OperationRights);
                            psec.OperationRights.CurrentState = DataState.Modified;
                        }
                        break;

                    case "os":      //Operation Specific Rights
                        if (operationAllowed)
                        {
                            ProcessSpecificSelection(accessMask, isChecked, psec.OperationRights);
                            psec.OperationRights.CurrentState = DataState.Modified;
                        }
                        break;
                }

                //Update session variable:
                PrxContext.Current.HttpContext.Session["GATEWAYSECURITY"] = psec;

                // Null rights sets compare equal, because null != null is false, so they never set
                // the flag. Example: a Data AccessMask of 5 with a ComputedAccessMask of 7 yields
                // "1".
                bool updateMainMenu = psec.DataRights?.AccessMask != psec.DataRights?.ComputedAccessMask ||
                                      psec.SettingsRights?.AccessMask != psec.SettingsRights?.ComputedAccessMask ||
                                      psec.OperationRights?.AccessMask != psec.OperationRights?.ComputedAccessMask;

                return GenerateJsonResult(updateMainMenu ? "1" : "0");
            }
            catch (System.Exception ex)
            {
                LogManager.PrxLog.WriteWarning("SecurityController::UpdateGatewayAce");
                LogManager.PrxLog.WriteException(ex);
                return GenerateJsonResult(ex);
            }
        }

        /// <summary>
        /// Opens the group security panel for groupId, or for SessionRepository.AllHostId when none
        /// is given. View flags are strings: "" enables, "disabled" disables and "nodisplay" hides.
        /// GROUPSECURITY is reloaded from the repository here, so opening the panel replaces any
        /// staged group edits.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult GroupSecurity(Guid? groupId)
        {
            try
            {
                if (CheckInitialization(true))
                {
                    LogManager.PrxLog.WriteInfo("GroupsController.GroupSecurity()");

                    Guid grpId = (groupId != null) ? groupId.GetValueOrDefault() : SessionRepository.AllHostId;

                    this.ViewData["CurrentGroupId"] = ProxyUtils.EncodeString(grpId.ToString());
                    this.ViewData["AddGroupAcePermission"] = (ExtractEditPermissions(grpId) == true) ? string.Empty : "disabled";

                    // For groups that IsTopLevelGroup reports as top level, the inheritance option
                    // is hidden; other groups show it.
                    if (SessionRepository.IsTopLevelGroup(grpId))
                    {
                        this.ViewData["InheritPermissionsDisplay"] = "nodisplay";
                    }
                    else
                    {
                        this.ViewData["InheritPermissionsDisplay"] = string.Empty;
                    }

                    // Toggling inheritance needs WRITE_DAC on this group's group-rights type,
                    // which is separate from the add permission computed above.
                    this.ViewData["InheritPermissionsDisable"] = GatewayContext.SecurityManager.CheckPermission(WRITE_DAC, this.GroupAccess(grpId).GroupRights.AccessMask) ? string.Empty : "disabled";

                    var grpSecurity = new Dictionary<string, ProxyGroupSecurity>();

                    PrxContext.Current.HttpContext.Session["GROUPSECURITY"] = SessionUserGroupRepository.GetGroupSecurity(grpId, BrowserLocale());

                    // Read back from session to hand the loaded InheritPermissions value to the
                    // view.
                    this.ViewData["GroupInheritPermissions"] = ((GroupSecurity)PrxContext.Current.HttpContext.Session["GROUPSECURITY"]).InheritPermissions;

                    return PartialView("~/Views/Controls/Security/GroupSecurity.ascx");
                }
                else
                {
                    LogManager.PrxLog.WriteWarning("SecurityController::GroupSecurity::GatewayDisconnect");
                    this.LogOffRedirectError = CheckInitializationFailedError();
                    return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = CheckInitializationFailedError() });
                }
            }
            catch (InvalidSessionStartException)
            {
                LogManager.PrxLog.WriteWarning("SecurityController::GroupSecurity::InvalidSessionStart");
                this.LogOffRedirectError = SERVERSESSIONERROR;
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = SERVERSESSIONERROR });
            }
            catch (System.Exception ex)
            {
                LogManager.PrxLog.WriteWarning("SecurityController::GroupSecurity");
                this.LogOffRedirectError = CheckInitializationFailedError();
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = ex });
            }
        }

        /// <summary>
        /// Feeds the group security grid with one row per account, merging that account's group,
        /// session and host rights. Data comes from GROUPSECURITY when staged, else from the
        /// repository; newGroup "1" clears the slot first to force the reload. Each row carries
        /// display text per type, read, edit and delete flags for its icons, and an identifier
        /// joining the account's UniqueId with the empty GUID or the parent group's id.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult GetGroupSecurity([DataSourceRequest]DataSourceRequest request, Guid? groupId, string newGroup)
        {
            try
            {
                if (CheckInitialization(true))
                {
                    LogManager.PrxLog.WriteInfo("GetGroupSecurity BEGIN ");             

                    Guid grpId = (groupId != null) ? groupId.GetValueOrDefault() : SessionRepository.AllHostId;
                    var grp = this.GroupAccess(grpId);
                    bool grpSecPermission = GatewayContext.SecurityManager.CheckPermission(READ_DAC, grp.GroupRights.AccessMask);
                    bool sesSecPermission = GatewayContext.SecurityManager.CheckPermission(READ_DAC, grp.SessionRights.AccessMask);
                    bool hstSecPermission = GatewayContext.SecurityManager.CheckPermission(READ_DAC, grp.HostRights.AccessMask);
                    //We're getting the Edit based on ReadDAC and WriteDAC separately because we need to set this
                    //into each item (not a single value like the Read flags) so the 'Remove' Icon will know
                    //if it should display or not even when the user has read and not write
                    bool grpEdit = GatewayContext.SecurityManager.CheckPermission(WRITE_DAC, grp.GroupRights.AccessMask);
                    bool sesEdit = GatewayContext.SecurityManager.CheckPermission(WRITE_DAC, grp.SessionRights.AccessMask);
                    bool hstEdit = GatewayContext.SecurityManager.CheckPermission(WRITE_DAC, grp.HostRights.AccessMask);
                    this.ViewData["CurrentGroupId"] = grpId;

                    // Clearing here makes the staged-or-repository choice below load fresh data
                    // for a newly selected group.
                    if (!string.IsNullOrEmpty(newGroup) && newGroup.Equals("1"))
                    {
                        PrxContext.Current.HttpContext.Session["GROUPSECURITY"] = null;
                    }
                    LogManager.PrxLog.WriteDebug("SecurityController::GetGroupSecurity - groupId: {0} BEGIN", grpId.ToString());

                    // The repository result is not written to session here; only the staging
                    // actions store GROUPSECURITY.
                    GroupSecurity gs = PrxContext.Current.HttpContext.Session["GROUPSECURITY"] == null ? SessionUserGroupRepository.GetGroupSecurity(grpId, BrowserLocale()) :
                                       (GroupSecurity)PrxContext.Current.HttpContext.Session["GROUPSECURITY"];

                    // RemoveGroupAce, UpdateGroupInheritence and ProcessApplyGroupUpdateAce set
                    // DataState to Modified. This flag is passed to each row as RemoveAttribute.
                    bool dataStateRemoved = gs.DataState == DataState.Modified;   //Have entries been removed?
                    var wGrpSec = new Dictionary<string, ProxyGroupSecurity>();

                    //Check group security 
                    if (grpSecPermission)
                    {
                        // Entries are merged into wGrpSec under their UniqueIdExt by
                        // ParseGroupGroupACE, ParseGroupSessionACE and ParseGroupHostACE. Each of
                        // them receives all three read flags and the group id.
                        foreach (GroupRights entry in gs.GroupRights)
                        {
                            ParseGroupGroupACE(ref wGrpSec, entry.UniqueIdExt, entry, grpSecPermission, sesSecPermission, hstSecPermission, grpId);
                        }
                    }
                    else
                    {
                        // This marking only reaches rows already in the dictionary when the branch
                        // runs; for group rights the dictionary is still empty here. Rows added
                        // later keep empty display text, which the projection below turns into
                        // IDS_PERM_DENIED.
                        foreach (var data in wGrpSec.Values)
                        {
                            data.GroupRightsDisplay = IDS_PERM_DENIED;
                            data.GroupRights = null;
                        }
                    }

                    //Check session security 
                    if (sesSecPermission)
                    {
                        foreach (SessionRights entry in gs.SessionRights)
                        {
                            ParseGroupSessionACE(ref wGrpSec, entry.UniqueIdExt, entry, grpSecPermission, sesSecPermission, hstSecPermission, grpId);
                        }
                    }
                    else
                    {
                        foreach (var data in wGrpSec.Values)
                        {
                            data.SessionRightsDisplay = IDS_PERM_DENIED;
                            data.SessionRights = null;
                        }
                    }

                    //Check host security 
                    if (hstSecPermission)
                    {
                        foreach (HostRights entry in gs.HostRights)
                        {
                            ParseGroupHostACE(ref wGrpSec, entry.UniqueIdExt, entry, grpSecPermission, sesSecPermission, hstSecPermission, grpId);
                        }
                    }
                    else
                    {
                        foreach (var data in wGrpSec.Values)
                        {
                            data.HostRightsDisplay = IDS_PERM_DENIED;
                            data.HostRights = null;
                        }
                    }

                    LogManager.PrxLog.WriteDebug("SecurityController::GetGroupSecurity - groupId: {0} END", grpId.ToString());

                    var data2 = new List<GroupSecurityView>();

                    // The default order puts direct entries (IsInherited false) before inherited
                    // ones.
                    var sorted = wGrpSec.Values.OrderBy(o => o.IsInherited);

                    #region Sorting

                    // Each recognized sort replaces the ordering built so far, so only the last
                    // recognized descriptor in request.Sorts takes effect, and unknown members
                    // keep the previous order. Rights columns sort by the underlying access mask
                    // values, not by their display text.
                    foreach (var s in request.Sorts)
                    {
                        if (s.SortDirection == System.ComponentModel.ListSortDirection.Ascending)
                        {
                            switch (s.Member)
                            {
                                case "AccountName":
                                    sorted = wGrpSec.Values.OrderBy(o => o.AccountName);
                                    break;

                                case "GroupRightsDisplay":
                                    sorted = wGrpSec.Values.OrderBy(o => o.GroupAccesMask);
                                    break;

                                case "SessionRightsDisplay":
                                    sorted = wGrpSec.Values.OrderBy(o => o.SessionAccesMask);
                                    break;

                                case "HostRightsDisplay":
                                    sorted = wGrpSec.Values.OrderBy(o => o.HostAccesMask);
                                    break;

                                case "ParentName":
                                    sorted = wGrpSec.Values.OrderBy(o => o.ParentName);
                                    break;

                                default:
                                    break;
                            }
                        }
                        else
                        {                            
                            switch (s.Member)
                            {
                                case "AccountName":
                                    sorted = wGrpSec.Values.OrderByDescending(o => o.AccountName);
                                    break;

                                case "GroupRightsDisplay":
                                    sorted = wGrpSec.Values.OrderByDescending(o => o.GroupAccesMask);
                                    break;

                                case "SessionRightsDisplay":
                                    sorted = wGrpSec.Values.OrderByDescending(o => o.SessionAccesMask);
                                    break;

                                case "HostRightsDisplay":
                                    sorted = wGrpSec.Values.OrderByDescending(o => o.HostAccesMask);
                                    break;

                                case "ParentName":
                                    sorted = wGrpSec.Values.OrderByDescending(o => o.ParentName);
                                    break;

                                default:
                                    break;
                            }
                        }
                    }

                    #endregion Sorting

                    foreach (var data in sorted)
                    {
                        // The UniqueId joins the account id and a braces-formatted GUID with "|".
                        // Direct rows use Guid.Empty and inherited rows use ParentId, which must
                        // then have a value or .Value throws. Missing display text becomes
                        // IDS_NONE when the caller can read the type, and IDS_PERM_DENIED
                        // otherwise. Delete is offered only for direct entries outside hosted
                        // mode, and only when the caller can edit all three types.
                        data2.Add(new GroupSecurityView
                        {
                            //ID is needed here to do the remove operation
                            GroupId = data.GroupId,
                            //Name: for debugging purposes
                            GroupName = data.GroupName,

                            //This can appear as 'unusable' but when serialized, it'll generate a valid ID (with P: prefix) used for identifying this record:
                            UniqueId = data.UniqueId + "|" + ((!data.IsInherited) ? Guid.Empty.ToString("B") : data.ParentId.Value.ToString("B")),

                            //--
                            IdentityId = data.IdentityId,
                            AccountId = data.AccountId,
                            AccountName = data.AccountName,
                            AceTypeText = data.AceTypeText,
                            IsInherited = data.IsInherited,
                            ParentId = data.ParentId,
                            ParentName = string.IsNullOrEmpty(data.ParentName) ? string.Empty : data.ParentName,

                            //--
                            GroupRightsDisplay = string.IsNullOrEmpty(data.GroupRightsDisplay) ? (grpSecPermission ? IDS_NONE : IDS_PERM_DENIED) : data.GroupRightsDisplay,
                            SessionRightsDisplay = string.IsNullOrEmpty(data.SessionRightsDisplay) ? (sesSecPermission ? IDS_NONE : IDS_PERM_DENIED) : data.SessionRightsDisplay,
                            HostRightsDisplay = string.IsNullOrEmpty(data.HostRightsDisplay) ? (hstSecPermission ? IDS_NONE : IDS_PERM_DENIED) : data.HostRightsDisplay,

                            RemoveAttribute = dataStateRemoved,
                            ReadPermission = grpSecPermission || sesSecPermission || hstSecPermission,
                            EditPermission = grpEdit || sesEdit || hstEdit,
                            DeletePermission = ((grpEdit && sesEdit && hstEdit) && !data.IsInherited && !IsOperationModeHosted),
                            AccountType = data.AccountType,
                            AccountImage = (data.AccountType == ProxyAccountType.User) ? "windows-user" : "windows-group"
                        });
                    }


                    LogManager.PrxLog.WriteInfo("GetGroupSecurity END");

                    // Return the result set as JSON
                    return Json(
                        new DataSourceResult
                        {
                            Data = data2
                        }, JsonRequestBehavior.AllowGet);
                }
                else
                {
                    LogManager.PrxLog.WriteWarning("SecurityController::GetGroupSecurity::GatewayDisconnect");
                    this.LogOffRedirectError = CheckInitializationFailedError();
                    // Failures in this grid action return content results, whereas the popup and
                    // update actions return JSON or partial views.
                    return GenerateContentResultLogoff(CheckInitializationFailedError());
                }
            }
            catch (InvalidSessionStartException)
            {
                LogManager.PrxLog.WriteWarning("SecurityController::GetGroupSecurity::InvalidSessionStart");
                this.LogOffRedirectError = SERVERSESSIONERROR;
                return GenerateContentResultLogoff(SERVERSESSIONERROR);
            }
            catch (System.Exception ex)
            {
                LogManager.PrxLog.WriteWarning("SecurityController::GetGroupSecurity");
                LogManager.PrxLog.WriteException(ex);
                return GenerateContentResult(ex);
            }
        }

        /// <summary>
        /// Builds the add-permission dialog for a group and carries groupId as TargetId, which
        /// AddGroupACE parses with Guid.Parse. A non-empty groupId must parse as a GUID, otherwise
        /// the user is logged off with the unexpected-error message. An empty groupId is allowed
        /// through.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult AddNewGroupACEPopup(string groupId)
        {
            try
            {
                if (!string.IsNullOrEmpty(groupId))
                {
                    Guid grpId;

                    if (!Guid.TryParse(groupId, out grpId))
                    {
                        LogManager.PrxLog.WriteWarning("SecurityController::AddNewGroupAcePopup - Invalid hostKey:{0} value passed.", groupId);
                        this.LogOffRedirectError = UNEXPECTEDERROR;
                        return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = UNEXPECTEDERROR });
                    }
                }

                var searcher = GetSessionDirectorySearcher();

                NewAce data = new NewAce();

                data.AceType = System.Security.AccessControl.AceType.AccessAllowed;
                data.SearchDomains = searcher.SearchAccountDomains;
                data.GatewayDomain = searcher.CurrentDomainName;
                data.ObjectType = ProxyAccountType.User;
                data.DisplayAce = true;
                data.PrefixForUniqueId = "False|";
                data.TargetId = groupId;

                return PartialView("~/Views/Controls/Security/AddNewGroupAce.ascx", data);
            }
            catch (System.Exception ex)
            {
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = ex, Message = "Error initializing add new permission dialogue. " });
            }
        }

        /// <summary>
        /// Opens the edit popup for one account on a group. GROUPSECURITY is loaded only when
        /// absent, so accounts added or removed earlier in the same editing session stay visible.
        /// GrpSecurityByUniqueId builds the account's merged entry, which is stored in
        /// PROXYGROUPSECURITY for the checkbox and update actions. Propagation editing needs the
        /// combined check on all three types and a gateway not in hosted mode.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult GroupSecurityACEPopup(string uniqueId, Guid groupId, string readOnly)
        {
            try
            {
                if (!string.IsNullOrEmpty(uniqueId))
                {
                    if (!ProxyUtils.ValidateUniqueId(uniqueId, "gwy"))
                    {
                        LogManager.PrxLog.WriteWarning("SecurityController::GroupSecurityACEPopup - Invalid uniqueId:{0} value passed.", uniqueId);
                        this.LogOffRedirectError = UNEXPECTEDERROR;
                        return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = UNEXPECTEDERROR });
                    }
                }

                this.ViewData["CurrentGroupId"] = groupId;

                if (CheckInitialization(true))
                {
                    LogManager.PrxLog.WriteDebug("SecurityController::GroupSecurityPopup - BEGIN uniqueId: " + uniqueId);

                    if (PrxContext.Current.HttpContext.Session["GROUPSECURITY"] == null)
                    {
                        PrxContext.Current.HttpContext.Session["GROUPSECURITY"] = SessionUserGroupRepository.GetGroupSecurity(groupId, BrowserLocale());
                    }

                    GroupSecurity grpSec = (GroupSecurity)PrxContext.Current.HttpContext.Session["GROUPSECURITY"];

                    ProxyGroupSecurity psec = GrpSecurityByUniqueId(grpSec, groupId, uniqueId);

                    var grp = this.GroupAccess(groupId);
                    // Each flag uses a single CheckPermission call with the combined mask, unlike
                    // the separate READ_DAC checks inside GrpSecurityByUniqueId.
                    bool grpSecPermission = GatewayContext.SecurityManager.CheckPermission(393216 /* READ_DAC|WRITE_DAC */, grp.GroupRights.AccessMask);
                    bool sesSecPermission = GatewayContext.SecurityManager.CheckPermission(393216 /* READ_DAC|WRITE_DAC */, grp.SessionRights.AccessMask);
                    bool hstSecPermission = GatewayContext.SecurityManager.CheckPermission(393216 /* READ_DAC|WRITE_DAC */, grp.HostRights.AccessMask);

                    //Set the prop for readonly or edit (updatable)
                    psec.IsReadOnly = (!string.IsNullOrEmpty(readOnly) ? readOnly.Equals("1") : false);
                    // IsReadOnly, taken just above from readOnly == "1", and IsRecordingSupported
                    // are set on the staged entry so that GroupACECheckboxes and the view can read
                    // them.
                    psec.IsRecordingSupported = IsRecordingSupported;

                    // Only this one account's entry is staged here. Its changes reach
                    // GROUPSECURITY through the "apply" target of UpdateGroupAce.
                    PrxContext.Current.HttpContext.Session["PROXYGROUPSECURITY"] = psec;

                    LogManager.PrxLog.WriteDebug("SecurityController::GroupSecurityPopup - END uniqueId: " + uniqueId);

                    this.ViewData["InheritPermissions"] = grpSec.InheritPermissions;
                    this.ViewData["EnablePropagation"] = ((grpSecPermission && hstSecPermission && sesSecPermission) && !IsOperationModeHosted) ? 1 : 0;

                    return PartialView("~/Views/Controls/Security/GroupSecurityACE.ascx", psec);
                }
                else
                {
                    LogManager.PrxLog.WriteWarning("SecurityController::GroupSGroupSecurityACEPopupecurityPopup::GatewayDisconnect");
                    this.LogOffRedirectError = CheckInitializationFailedError();
                    return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = CheckInitializationFailedError() });
                }
            }
            catch (InvalidSessionStartException)
            {
                LogManager.PrxLog.WriteWarning("SecurityController::GroupSGroupSecurityACEPopupecurityPopup::InvalidSessionStart");
                this.LogOffRedirectError = SERVERSESSIONERROR;
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = SERVERSESSIONERROR });
            }
            catch (System.Exception ex)
            {
                LogManager.PrxLog.WriteWarning("SecurityController::GroupSecurityACEPopup");
                this.LogOffRedirectError = CheckInitializationFailedError();
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = ex });
            }
        }

        /// <summary>
        /// Group counterpart of GatewayACECheckboxes, reading the entry staged in
        /// PROXYGROUPSECURITY. It answers IDS_PERM_DENIED as content when the caller lacks READ_DAC
        /// on the chosen type. Checkboxes are locked when the caller lacks WRITE_DAC, the popup is
        /// read-only, the entry is inherited, or the type is WinNTGroup in hosted mode.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult GroupACECheckboxes(string target, string groupId, int securableObject, string id, bool isInherited)
        {
            if (PrxContext.Current.HttpContext.Session["PROXYGROUPSECURITY"] != null)
            {
                // groupId must be a GUID string; Guid.Parse throws FormatException otherwise, and
                // this action has no catch.
                var grpAccess = this.GroupAccess(Guid.Parse(groupId));
                var objectType = (ProxySecurityType)securableObject;
                bool readPermission = false;
                bool editPermission = false;
                AccessRightCollecton specificRights = null;
                AccessRightCollecton generalRights = null;

                var psec = (ProxyGroupSecurity)PrxContext.Current.HttpContext.Session["PROXYGROUPSECURITY"];

                switch (objectType)
                {
                    case ProxySecurityType.WinNTGroup:

                        // The assignment inside the condition both keeps the read result for the
                        // check after the switch and decides whether the rights lists are taken.
                        if (readPermission = GatewayContext.SecurityManager.CheckPermission(READ_DAC, grpAccess.GroupRights.AccessMask))
                        {
                            editPermission = GatewayContext.SecurityManager.CheckPermission(WRITE_DAC, grpAccess.GroupRights.AccessMask);
                            specificRights = psec.GroupRights.SpecificRights;
                            generalRights = psec.GroupRights.GeneralRights;
                        }
                        break;

                    case ProxySecurityType.Host:

                        if (readPermission = GatewayContext.SecurityManager.CheckPermission(READ_DAC, grpAccess.HostRights.AccessMask))
                        {
                            editPermission = GatewayContext.SecurityManager.CheckPermission(WRITE_DAC, grpAccess.HostRights.AccessMask);
                            specificRights = psec.HostRights.SpecificRights;
                            generalRights = psec.HostRights.GeneralRights;
                        }
                        break;

                    case ProxySecurityType.Session:

                        if (readPermission = GatewayContext.SecurityManager.CheckPermission(READ_DAC, grpAccess.SessionRights.AccessMask))
                        {
                            editPermission = GatewayContext.SecurityManager.CheckPermission(WRITE_DAC, grpAccess.SessionRights.AccessMask);
                            specificRights = psec.SessionRights.SpecificRights;
                            generalRights = psec.SessionRights.GeneralRights;
                        }
                        break;
                }

                if (!readPermission)
                {
                    return GenerateContentResult(IDS_PERM_DENIED);
                }

                // In hosted mode, group-type rights are shown but never editable.
                bool specialOnly = (objectType == ProxySecurityType.WinNTGroup && IsOperationModeHosted);

                if (specificRights != null && generalRights != null)
                {
                    AceItemModelCollection acl = null;

                    if (target == "general")
                    {
                        if (string.IsNullOrEmpty(id))
                        {
                            //This method builds the access rights based on the full general right options: main take + dependent takes
                            acl = PopulateGeneralRights2(generalRights, !editPermission || psec.IsReadOnly || isInherited || specialOnly);
                        }
                        else
                        {
                            //Loop through access right collection to fetch the dependent rights (dependent takes) of the passed in take
                            int bMask = 0;
                            // The parsed id must match the BitMask of some general right, since
                            // First throws when none does.
                            if (int.TryParse(id, out bMask))
                            {
                                acl = PopulateDependentRights2(generalRights.Where(p => p.BitMask == bMask).First().DependentRights);
                            }
                        }
                    }
                    else if (target == "specific")
                    {
                        //This method builds the access rights based on the full specific right options: main take + dependent takes
                        acl = PopulateSpecificRights2(specificRights, !editPermission || psec.IsReadOnly || isInherited || specialOnly);
                    }

                    return Json(acl.AsEnumerable(), JsonRequestBehavior.AllowGet);
                }
                else
                {
                    return GenerateContentResult(IDS_PERM_DENIED);
                }
            }
            // Reached when GroupSecurityACEPopup has not staged an entry in PROXYGROUPSECURITY.
            return JsonEmptyResult();
        }

        /// <summary>
        /// Commits staged group security. The safetyCheckDeny test requires that group, host and
        /// session rights each keep at least one direct, non-removed entry whose computed mask
        /// includes WRITE_DAC. If any type lacks one while inheritance is off, a warning is thrown
        /// and nothing is saved. Otherwise SetGroupSecurity receives the data with the caller's
        /// per-type WRITE_DAC flags, the group's inheritance flag is toggled if it changed, and the
        /// group's cached maximum access is invalidated.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ApplyGroupSecurity(Guid groupId, string inheritPermissions)
        {
            bool newGroup = false;
            try
            {
                if (CheckInitialization(true) && this.GatewayContext != null)
                {
                    var gsec = (GroupSecurity)PrxContext.Current.HttpContext.Session["GROUPSECURITY"];

                    //Only apply if we have some data
                    if (gsec != null && !string.IsNullOrEmpty(inheritPermissions))
                    {
                        bool inherits = false;
                        // A missing or unparseable inheritPermissions skips the save, but both
                        // session slots are still cleared below.
                        if (bool.TryParse(inheritPermissions, out inherits))
                        {
                            //Verify if group has deny permission set
                            bool gDeny = gsec.GroupRights.Where(p => p.CurrentState != DataState.Removed && p.IsInherited == false && (p.ComputedAccessMask & WRITE_DAC) == WRITE_DAC).ToList().Count > 0;
                            bool hDeny = gsec.HostRights.Where(p => p.CurrentState != DataState.Removed && p.IsInherited == false && (p.ComputedAccessMask & WRITE_DAC) == WRITE_DAC).ToList().Count > 0;
                            bool sDeny = gsec.SessionRights.Where(p => p.CurrentState != DataState.Removed && p.IsInherited == false && (p.ComputedAccessMask & WRITE_DAC) == WRITE_DAC).ToList().Count > 0;
                            // Example: group and host rights each keep such an entry, but every
                            // session entry lacks the WRITE_DAC bit. Then sDeny is false,
                            // safetyCheckDeny is false, and with inherits false the warning is
                            // thrown. With inherits true the test is bypassed.
                            bool safetyCheckDeny = (gDeny && hDeny && sDeny) == true ? true : false;

                            //user is attempting to deny access to group and has not changed the inherit permission check to true
                            if (!safetyCheckDeny && inherits == false)
                            {
                                // Thrown before the session slots are cleared, so the staged edits
                                // remain available for correction.
                                throw new Proxy.PrxException.BrineLioException("Warning: Removing these permissions will deny all users access to Group. At least one account with Edit Security permissions on all security types is required.");
                            }

                            var grp = this.GroupAccess(groupId);
                            var context = this.GatewayContext;
                            bool editGrpSec = context.SecurityManager.CheckPermission(WRITE_DAC, grp.GroupRights.AccessMask);
                            bool editHstSec = context.SecurityManager.CheckPermission(WRITE_DAC, grp.HostRights.AccessMask);
                            bool editSesSec = context.SecurityManager.CheckPermission(WRITE_DAC, grp.SessionRights.AccessMask);
                            // bool.Parse repeats the TryParse above, so its value always equals
                            // inherits here.
                            context.SecurityManager.SetGroupSecurity(gsec, groupId, bool.Parse(inheritPermissions), editGrpSec, editHstSec, editSesSec);

                            //Update the isInherit prop of the group if it has changed:                                 
                            var group = SessionUserGroupRepository.GetGroups(ProxyTokenId, ProxyUserCategory, groupId,IsGWAAccessAllowed,false).FirstOrDefault();
                            // If the lookup no longer returns the group, newGroup is set and the
                            // action answers "RELOAD" after the try. The lookup is repeated after
                            // toggling so that newGroup reflects the group's state after the
                            // change.
                            newGroup = group == null;
                            if (group != null && group.InheritPermissions != inherits)
                            {
                                SessionUserGroupRepository.ToggleInheritence(group.GroupId, inherits);
                                group = SessionUserGroupRepository.GetGroups(ProxyTokenId, ProxyUserCategory, groupId,IsGWAAccessAllowed,false).FirstOrDefault();
                                newGroup = group == null;
                            }

                            //Invalidate cache so user doesn't have to re-login after applying the permission:                                               
                            context.ProxyGatewayManager.InvalidateGroupMaxAccess(groupId);
                        }
                    }
                    

                    // Both slots are cleared after a save and also when nothing was saved, so the
                    // next panel or popup starts from repository data.
                    LogManager.PrxLog.WriteDebug("Clearing grpSec in session, setting to NULL");
                    PrxContext.Current.HttpContext.Session["GROUPSECURITY"] = null;
                    PrxContext.Current.HttpContext.Session["PROXYGROUPSECURITY"] = null;
                }
                else
                {
                    LogManager.PrxLog.WriteWarning("SecurityController::ApplyGroupSecurity::GatewayDisconnect");
                    this.LogOffRedirectError = CheckInitializationFailedError();
                    return GenerateJsonResultLogoff(CheckInitializationFailedError());
                }
            }
            catch (System.Exception ex)
            {
                LogManager.PrxLog.WriteWarning("SecurityController::ApplyGroupSecurity");
                LogManager.PrxLog.WriteException(ex);
                return GenerateJsonResult(ex);
            }
            
            // Evaluated after the try so that a successful save can ask the client to reload;
            // every error path returns before this point.
            if (newGroup)
            {
                return GenerateJsonResult("RELOAD");
            }
            return JsonEmptyResult();
        }

        /// <summary>
        /// Discards staged group edits by clearing both group slots; nothing is sent to the
        /// gateway.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult CancelGroupSecurity()
        {
            try
            {
                LogManager.PrxLog.WriteDebug("Clearing grpSec in session, setting to NULL");
                PrxContext.Current.HttpContext.Session["GROUPSECURITY"] = null;
                PrxContext.Current.HttpContext.Session["PROXYGROUPSECURITY"] = null;
                return JsonEmptyResult();
            }
            catch (System.Exception ex)
            {
                LogManager.PrxLog.WriteWarning("SecurityController::CancelGroupSecurity");
                LogManager.PrxLog.WriteException(ex);
                return GenerateJsonResult(ex);
            }
        }

        /// <summary>
        /// Stages a new account on a group for each type the caller can edit. For each type, an
        /// active entry with the same uniqueId returns the localized "exists" error, and an entry
        /// marked Removed is revived through ResetAceToNew. Otherwise a new InheritToSubItems entry
        /// is appended. The updated set is then written to GROUPSECURITY.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult AddGroupACE(string targetId, string uniqueId, ProxyAccountType accountType, string accountName, string accountAuthority)
        {
            try
            {
                // targetId must be a GUID string. A malformed value throws FormatException, which
                // the general catch reports.
                Guid grpId = Guid.Parse(targetId);
                accountName = ProxyUtils.DecodeInput(accountName);

                if (CheckInitialization(true))
                {
                    // Staged data is used when present. Otherwise the repository result is loaded
                    // and, after the changes, stored as the new staged set.
                    GroupSecurity gs = (PrxContext.Current.HttpContext.Session["GROUPSECURITY"] == null) ? SessionUserGroupRepository.GetGroupSecurity(grpId, BrowserLocale()) : (GroupSecurity)PrxContext.Current.HttpContext.Session["GROUPSECURITY"];
                    var grp = this.GroupAccess(grpId);

                    //Check new entry for group
                    if (GatewayContext.SecurityManager.CheckPermission(WRITE_DAC, grp.GroupRights.AccessMask))
                    {
                        // Types are processed in the order group, host, session. An error return
                        // for a later type comes after earlier types were changed on gs, and that
                        // path does not write gs back to session.
                        if (gs.GroupRights.Where(p => p.UniqueId == uniqueId && p.CurrentState != DataState.Removed).FirstOrDefault() != null)
                        {
                            return GenerateJsonResultError(string.Format(Localize.LocalizeString("GROUP_PERMISSION_EXISTS", BrowserLocale()), accountName));
                        }
                        else if (gs.GroupRights.Where(p => p.UniqueId == uniqueId && p.CurrentState == DataState.Removed).FirstOrDefault() != null)
                        {
                            SecurityRights gData = gs.GroupRights.Where(p => p.UniqueId == uniqueId && p.CurrentState == DataState.Removed).FirstOrDefault();
                            // Reviving the removed entry instead of appending keeps a single entry
                            // per uniqueId in this list.
                            ResetAceToNew(ref gData);
                        }
                        else
                        {
                            gs.GroupRights.Add((GroupRights)AddNewAce(ProxySecurityType.WinNTGroup, accountName, ParseUniqueId(uniqueId), accountAuthority, accountType, PropagationType.InheritToSubItems));
                        }
                    }

                    //Check new entry for host
                    if (GatewayContext.SecurityManager.CheckPermission(WRITE_DAC, grp.HostRights.AccessMask))
                    {
                        if (gs.HostRights.Where(p => p.UniqueId == uniqueId && p.CurrentState != DataState.Removed).FirstOrDefault() != null)
                        {
                            return GenerateJsonResultError(string.Format(Localize.LocalizeString("HOST_PERMISSION_EXISTS", BrowserLocale()), accountName));
                        }
                        else if (gs.HostRights.Where(p => p.UniqueId == uniqueId && p.CurrentState == DataState.Removed).FirstOrDefault() != null)
                        {
                            SecurityRights hData = gs.HostRights.Where(p => p.UniqueId == uniqueId && p.CurrentState == DataState.Removed).FirstOrDefault();
                            ResetAceToNew(ref hData);
                        }
                        else
                        {
                            gs.HostRights.Add((HostRights)AddNewAce(ProxySecurityType.Host, accountName, ParseUniqueId(uniqueId), accountAuthority, accountType, PropagationType.InheritToSubItems));
                        }
                    }

                    //Check new entry for session
                    if (GatewayContext.SecurityManager.CheckPermission(WRITE_DAC, grp.SessionRights.AccessMask))
                    {
                        if (gs.SessionRights.Where(p => p.UniqueId == uniqueId && p.CurrentState != DataState.Removed).FirstOrDefault() != null)
                        {
                            return GenerateJsonResultError(string.Format(Localize.LocalizeString("SESSION_PERMISSION_EXISTS", BrowserLocale()), accountName));
                        }
                        else if (gs.SessionRights.Where(p => p.UniqueId == uniqueId && p.CurrentState == DataState.Removed).FirstOrDefault() != null)
                        {
                            SecurityRights sData = gs.SessionRights.Where(p => p.UniqueId == uniqueId && p.CurrentState == DataState.Removed).FirstOrDefault();
                            ResetAceToNew(ref sData);
                        }
                        else
                        {
                            gs.SessionRights.Add((SessionRights)AddNewAce(ProxySecurityType.Session, accountName, ParseUniqueId(uniqueId), accountAuthority, accountType, PropagationType.InheritToSubItems));
                        }
                    }

                    PrxContext.Current.HttpContext.Session["GROUPSECURITY"] = gs;

                    return JsonEmptyResult();
                }
                else
                {
                    LogManager.PrxLog.WriteWarning("SecurityController::AddGroupAce::GatewayDisconnect");
                    this.LogOffRedirectError = CheckInitializationFailedError();
                    return GenerateJsonResultLogoff(CheckInitializationFailedError());
                }
            }
            catch (InvalidSessionStartException)
            {
                LogManager.PrxLog.WriteWarning("SecurityController::AddGroupAce::InvalidSessionStart");
                this.LogOffRedirectError = SERVERSESSIONERROR;
                return GenerateJsonResultLogoff(SERVERSESSIONERROR);
            }
            catch (System.Exception ex)
            {
                LogManager.PrxLog.WriteWarning("SecurityController::AddGroupAce");
                LogManager.PrxLog.WriteException(ex);
                return GenerateJsonResult(ex);
            }
        }

        /// <summary>
        /// Marks an account's entries as Removed on a staged group, for each type the caller can
        /// edit. val has the form "groupId~uniqueIdExt" and is split on "~". A value without "~"
        /// throws IndexOutOfRangeException and a malformed group id throws FormatException, both
        /// reported by the general catch. Removal only changes state in session, so AddGroupACE can
        /// revive the entry before apply.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult RemoveGroupAce(string val)
        {
            try
            {
                string groupId = val.Split('~')[0];
                string uniqueIdExt = val.Split('~')[1];
                var grp = this.GroupAccess(Guid.Parse(groupId));

                //Session security and group could be empty at this point
                GroupSecurity gs = null;
                // When nothing is staged, the group's security is loaded first so that the removal
                // has data to mark; this path also requires a live gateway.
                if (PrxContext.Current.HttpContext.Session["GROUPSECURITY"] == null)
                {
                    if (CheckInitialization(true))
                    {
                        gs = SessionUserGroupRepository.GetGroupSecurity(Guid.Parse(groupId), BrowserLocale());
                    }
                    else
                    {
                        LogManager.PrxLog.WriteWarning("SecurityController::RemoveGroupAce::GatewayDisconnect");
                        this.LogOffRedirectError = CheckInitializationFailedError();
                        return GenerateJsonResultLogoff(CheckInitializationFailedError());
                    }
                }
                else
                {
                    gs = (GroupSecurity)PrxContext.Current.HttpContext.Session["GROUPSECURITY"];
                }

                if (GatewayContext.SecurityManager.CheckPermission(WRITE_DAC, grp.GroupRights.AccessMask))
                {
                    if (gs.GroupRights.Where(p => p.UniqueIdExt == uniqueIdExt).FirstOrDefault() != null)
                    {
                        // Only the first entry with this UniqueIdExt is marked. The lookup runs
                        // twice, once to test and once to update.
                        gs.GroupRights.Where(p => p.UniqueIdExt == uniqueIdExt).FirstOrDefault().CurrentState = DataState.Removed;
                    }
                }

                if (GatewayContext.SecurityManager.CheckPermission(WRITE_DAC, grp.SessionRights.AccessMask))
                {
                    if (gs.SessionRights.Where(p => p.UniqueIdExt == uniqueIdExt).FirstOrDefault() != null)
                    {
                        gs.SessionRights.Where(p => p.UniqueIdExt == uniqueIdExt).FirstOrDefault().CurrentState = DataState.Removed;
                    }
                }

                if (GatewayContext.SecurityManager.CheckPermission(WRITE_DAC, grp.HostRights.AccessMask))
                {
                    if (gs.HostRights.Where(p => p.UniqueIdExt == uniqueIdExt).FirstOrDefault() != null)
                    {
                        gs.HostRights.Where(p => p.UniqueIdExt == uniqueIdExt).FirstOrDefault().CurrentState = DataState.Removed;
                    }
                }

                // Set even when no entry matched or no type was editable, so GetGroupSecurity
                // afterwards reports RemoveAttribute as true.
                gs.DataState = DataState.Modified;
                PrxContext.Current.HttpContext.Session["GROUPSECURITY"] = gs;

                return JsonEmptyResult();
            }
            catch (InvalidSessionStartException)
            {
                LogManager.PrxLog.WriteWarning("SecurityController::RemoveGroupAce::InvalidSessionStart");
                this.LogOffRedirectError = SERVERSESSIONERROR;
                return GenerateJsonResultLogoff(SERVERSESSIONERROR);
            }
            catch (System.Exception ex)
            {
                LogManager.PrxLog.WriteWarning("SecurityController::RemoveGroupAce");
                LogManager.PrxLog.WriteException(ex);
                return GenerateJsonResult(ex);
            }
        }

        /// <summary>
        /// Changes the group entry staged in PROXYGROUPSECURITY. A non-empty propType sets
        /// propagation on all three rights sets and marks them Modified, but only when the caller
        /// passes the combined check on every type. target then toggles one right, discards the
        /// staged entry ("cancel"), or merges it into GROUPSECURITY ("apply"). Toggles answer "1"
        /// or "0" to report pending changes; cancel and apply return an empty result.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult UpdateGroupAce(Guid groupId, string uniqueId, string target, bool isChecked, int accessMask, string propType)
        {
            try
            {
                var grp = this.GroupAccess(groupId);
                bool grpSec = GatewayContext.SecurityManager.CheckPermission(393216 /* READ_DAC|WRITE_DAC */, grp.GroupRights.AccessMask);
                bool sesSec = GatewayContext.SecurityManager.CheckPermission(393216 /* READ_DAC|WRITE_DAC */, grp.SessionRights.AccessMask);
                bool hstSec = GatewayContext.SecurityManager.CheckPermission(393216 /* READ_DAC|WRITE_DAC */, grp.HostRights.AccessMask);

                var psec = (ProxyGroupSecurity)PrxContext.Current.HttpContext.Session["PROXYGROUPSECURITY"];

                // & on booleans evaluates all three operands, and the result is true only when
                // every type passed.
                if (!string.IsNullOrEmpty(propType) && (grpSec & sesSec & hstSec) == true)
                {
                    // propType is parsed as an int and narrowed to byte before the enum cast. A
                    // non-numeric value throws FormatException, which the catch reports.
                    psec.PropagationType = (PropagationType)(byte)int.Parse(propType);
                    psec.GroupRights.PropagationType = (PropagationType)(byte)int.Parse(propType);
                    psec.GroupRights.CurrentState = DataState.Modified;

                    psec.SessionRights.PropagationType = (PropagationType)(byte)int.Parse(propType);
                    psec.SessionRights.CurrentState = DataState.Modified;

                    psec.HostRights.PropagationType = (PropagationType)(byte)int.Parse(propType);
                    psec.HostRights.CurrentState = DataState.Modified;
                }

                switch (target)
                {
                    // These are the same code strings UpdateGatewayAce uses. Here the first letter
                    // maps to group, session and host rights instead of data, settings and
                    // operations.
                    case "dg":      //Group General Rights
                        if (grpSec)
                        {
                            ProcessGeneralSelection(accessMask, isChecked, psec.GroupRights);
                            psec.GroupRights.CurrentState = DataState.Modified;
                        }
                        break;

                    case "ds":      //Group Specific Rights
                        if (grpSec)
                        {
                            ProcessSpecificSelection(accessMask, isChecked, psec.GroupRights);
                            psec.GroupRights.CurrentState = DataState.Modified;
                        }
                        break;

                    case "sg":      //Session General Rights
                        if (sesSec)
                        {
                            ProcessGeneralSelection(accessMask, isChecked, psec.SessionRights);
                            psec.SessionRights.CurrentState = DataState.Modified;
                        }
                        break;

                    case "ss":      //Session Specific Rights
                        if (sesSec)
                        {
                            ProcessSpecificSelection(accessMask, isChecked, psec.SessionRights);
                            psec.SessionRights.CurrentState = DataState.Modified;
                        }
                        break;

                    case "og":      //Host General Rights
                        if (hstSec)
                        {
                            ProcessGeneralSelection(accessMask, isChecked, psec.HostRights);
                            psec.HostRights.CurrentState = DataState.Modified;
                        }
                        break;

                    case "os":      //Host Specific Rights
                        if (hstSec)
                        {
                            ProcessSpecificSelection(accessMask, isChecked, psec.HostRights);
                            psec.HostRights.CurrentState = DataState.Modified;
                        }
                        break;

                    case "cancel":  //Cancel Add/Update
                        PrxContext.Current.HttpContext.Session["PROXYGROUPSECURITY"] = null;
                        break;

                    case "apply":   //Apply 
                        // Writes the staged entry into GROUPSECURITY only; the group still needs
                        // ApplyGroupSecurity to reach the gateway.
                        this.ProcessApplyGroupUpdateAce(psec, uniqueId, groupId, grpSec, sesSec, hstSec);
                        break;
                }

                // For "cancel" and "apply" the slot is not rewritten here, so the null set by
                // cancel stays in place.
                if (target != "cancel" && target != "apply")
                {
                    //Update session variable:
                    PrxContext.Current.HttpContext.Session["PROXYGROUPSECURITY"] = psec;

                    // Unlike the gateway version, any state other than Unchanged also counts, so
                    // once a type has been edited in this popup the answer stays "1". Types the
                    // caller cannot both read and write are ignored.
                    bool updateMainMenu = (grpSec && (psec.GroupRights.AccessMask != psec.GroupRights.ComputedAccessMask || psec.GroupRights.CurrentState != DataState.Unchanged)) ||
                                          (hstSec && (psec.HostRights.AccessMask != psec.HostRights.ComputedAccessMask || psec.HostRights.CurrentState != DataState.Unchanged)) ||
                                          (sesSec && (psec.SessionRights.AccessMask != psec.SessionRights.ComputedAccessMask || psec.SessionRights.CurrentState != DataState.Unchanged));

                    return GenerateJsonResult(updateMainMenu ? "1" : "0");
                }
                else
                {
                    return JsonEmptyResult();
                }
            }
            catch (System.Exception ex)
            {
                LogManager.PrxLog.WriteWarning("SecurityController::UpdateGroupAce");
                LogManager.PrxLog.WriteException(ex);
                return GenerateJsonResult(ex);
            }
        }

        /// <summary>
        /// Renders the confirmation dialog for a group inheritance change, passing the group id as
        /// a string.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ConfirmGroupInheritencePopup(Guid groupId)
        {
            this.ViewData["GroupId"] = groupId.ToString();
            return PartialView("~/Views/Controls/Security/ConfirmGroupInheritence.ascx");
        }

        /// <summary>
        /// Renders the confirmation dialog for a host inheritance change, passing hostKey to the
        /// view.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ConfirmHostInheritencePopup(string hostKey)
        {
            this.ViewData["CurrentHostKey"] = hostKey;
            return PartialView("~/Views/Controls/Security/ConfirmHostInheritence.ascx");
        }

        /// <summary>
        /// Stages an inheritance change on a group's inherited entries. "add" turns each inherited
        /// entry into a direct one with InheritToSubItems propagation and state Modified. "remove"
        /// keeps the entries inherited and marks them Removed. "inherit" changes no entries and
        /// only marks the whole set Modified. Each type is touched only when the caller has
        /// WRITE_DAC on it.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult UpdateGroupInheritence(Guid groupId, string action)
        {
            try
            {
                var grp = this.GroupAccess(groupId);

                // The loaded or staged data is always written back to GROUPSECURITY at the end,
                // even for action strings other than the three handled, so the group gains staged
                // data here if it had none.
                var grpSec = (PrxContext.Current.HttpContext.Session["GROUPSECURITY"] == null) ? SessionUserGroupRepository.GetGroupSecurity(groupId, BrowserLocale()) : (GroupSecurity)PrxContext.Current.HttpContext.Session["GROUPSECURITY"];

                DataState stateAction = DataState.Unchanged;
                DataState dataState = DataState.Unchanged;

                if (action.Equals("add"))
                {
                    stateAction = DataState.Modified;
                }
                else if (action.Equals("remove"))
                {
                    stateAction = DataState.Removed;
                }
                else if (action.Equals("inherit"))
                {
                    dataState = DataState.Modified;
                }

                if (GatewayContext.SecurityManager.CheckPermission(WRITE_DAC, grp.GroupRights.AccessMask) && stateAction != DataState.Unchanged)
                {
                    var gRights = grpSec.GroupRights.Where(p => p.IsInherited == true).AsEnumerable();
                    foreach (var data in gRights)
                    {
                        // Trace: for "add" the condition is false, so IsInherited becomes false.
                        // For "remove" every selected entry is inherited, so it stays true.
                        data.IsInherited = (!action.Equals("add") && data.IsInherited == true) ? true : false;
                        data.PropagationType = (action.Equals("add")) ? PropagationType.InheritToSubItems : data.PropagationType;
                        data.CurrentState = stateAction;
                    }

                    // Set whenever an add or remove ran for this type, even if no inherited
                    // entries existed.
                    dataState = DataState.Modified;
                }

                if (GatewayContext.SecurityManager.CheckPermission(WRITE_DAC, grp.SessionRights.AccessMask) && stateAction != DataState.Unchanged)
                {
                    var sRights = grpSec.SessionRights.Where(p => p.IsInherited == true).AsEnumerable();
                    foreach (var data in sRights)
                    {
                        data.IsInherited = (!action.Equals("add") && data.IsInherited == true) ? true : false;
                        data.PropagationType = (action.Equals("add")) ? PropagationType.InheritToSubItems : data.PropagationType;
                        data.CurrentState = stateAction;
                    }

                    dataState = DataState.Modified;
                }

                if (GatewayContext.SecurityManager.CheckPermission(WRITE_DAC, grp.HostRights.AccessMask) && stateAction != DataState.Unchanged)
                {
                    var hRights = grpSec.HostRights.Where(p => p.IsInherited == true).AsEnumerable();
                    foreach (var data in hRights)
                    {
                        data.IsInherited = (!action.Equals("add") && data.IsInherited == true) ? true : false;
                        data.PropagationType = (action.Equals("add")) ? PropagationType.InheritToSubItems : data.PropagationType;
                        data.CurrentState = stateAction;
                    }

                    dataState = DataState.Modified;
                }

                if (dataState == DataState.Modified)
                {
                    grpSec.DataState = dataState;
                    LogManager.PrxLog.WriteDebug("Setting grpSec.DataState  to {0}", dataState);
                }

                LogManager.PrxLog.WriteDebug("Setting grpSec in session");
                PrxContext.Current.HttpContext.Session["GROUPSECURITY"] = grpSec;

                return JsonEmptyResult();
            }
            catch (System.Exception ex)
            {
                LogManager.PrxLog.WriteWarning("SecurityController::UpdateGroupInheritence");
                LogManager.PrxLog.WriteException(ex);
                return GenerateJsonResult(ex);
            }
        }

        /// <summary>
        /// Opens the host security panel. A non-empty hostKey must match ValidateKeyPattern, and
        /// the station name is fetched and encoded for display. The add and inheritance controls
        /// stay "disabled" unless the key is present and the caller may edit. HOSTSECURITY is
        /// reloaded from the repository, replacing any staged host edits.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult HostSecurity(string hostKey)
        {
            try
            {
                if (!string.IsNullOrEmpty(hostKey))
                {
                    if (!ProxyUtils.ValidateKeyPattern(hostKey))
                    {
                        LogManager.PrxLog.WriteWarning("SecurityController::HostSecurity - Invalid hostKey:{0} value passed.", hostKey);
                        this.LogOffRedirectError = UNEXPECTEDERROR;
                        return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = UNEXPECTEDERROR });
                    }
                }

                if (CheckInitialization(true))
                {
                    this.ViewData["CurrentHostKey"] = hostKey;
                    this.ViewData["CurrentStationName"] = ProxyUtils.EncodeString(SessionUserHostRepository.GetHostByHostKey(hostKey, ProxyUserCategory, GatewayUserTimeOffset, UserDateTimeFormat, ProxyTokenId,IsOperationModeHosted).StationName);

                    LogManager.PrxLog.WriteInfo("HostsController.HostSecurity()");

                    var hstSec = new Dictionary<string, ProxyHostSecurity>();
                    this.ViewData["AddHostAcePermission"] = "disabled";
                    this.ViewData["InheritPermissionsDisable"] = "disabled";

                    if (!string.IsNullOrEmpty(hostKey))
                    {
                        // ExtractEditPermissions decides the add control, while the inheritance
                        // toggle needs WRITE_DAC on the host-rights type.
                        this.ViewData["AddHostAcePermission"] = (ExtractEditPermissions(hostKey) == true) ? string.Empty : "disabled";
                        this.ViewData["InheritPermissionsDisable"] = GatewayContext.SecurityManager.CheckPermission(WRITE_DAC, this.HostAccess(hostKey).HostRights.AccessMask) ? string.Empty : "disabled";
                    }

                    // HostSecurityACEPopup and the add and remove actions then work on this
                    // session value.
                    PrxContext.Current.HttpContext.Session["HOSTSECURITY"] = SessionUserHostRepository.GetHostSecurity(hostKey, BrowserLocale());

                    this.ViewData["HostInheritPermissions"] = ((HostSecurity)PrxContext.Current.HttpContext.Session["HOSTSECURITY"]).InheritPermissions;

                    return PartialView("~/Views/Controls/Security/HostSecurity.ascx");
                }
                else
                {
                    LogManager.PrxLog.WriteWarning("SecurityController::HostSecurity::GatewayDisconnect");
                    this.LogOffRedirectError = CheckInitializationFailedError();
                    return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = CheckInitializationFailedError() });
                }
            }
            catch (InvalidSessionStartException)
            {
                LogManager.PrxLog.WriteWarning("SecurityController::HostSecurity::InvalidSessionStart");
                this.LogOffRedirectError = SERVERSESSIONERROR;
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = SERVERSESSIONERROR });
            }
            catch (System.Exception ex)
            {
                LogManager.PrxLog.WriteWarning("SecurityController::HostSecurity");
                this.LogOffRedirectError = CheckInitializationFailedError();
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = ex });
            }
        }

        /// <summary>
        /// Feeds the host security grid, merging each account's host and session rights into one
        /// row the way GetGroupSecurity does for three types. An invalid hostKey raises
        /// BrineLioException, which the general catch turns into a content result. Delete needs
        /// WRITE_DAC on both types and a direct entry; unlike the group grid, hosted mode plays no
        /// part.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult GetHostSecurity([DataSourceRequest]DataSourceRequest request, string hostKey)
        {
            try
            {
                if (!string.IsNullOrEmpty(hostKey))
                {
                    if (!ProxyUtils.ValidateKeyPattern(hostKey))
                    {
                        throw new BrineLioException(string.Format("Invalid hostKey:{0} value passed.", hostKey));
                    }
                }

                if (CheckInitialization(true))
                {
                    LogManager.PrxLog.WriteInfo("GetHostSecurity BEGIN ");                   

                    this.ViewData["CurrentHostKey"] = hostKey;

                    var host = this.HostAccess(hostKey);
                    bool sesSecPermission = GatewayContext.SecurityManager.CheckPermission(READ_DAC, host.SessionRights.AccessMask);
                    bool hstSecPermission = GatewayContext.SecurityManager.CheckPermission(READ_DAC, host.HostRights.AccessMask);
                    //We're getting the Edit based on ReadDAC and WriteDAC separately because we need to set this
                    //into each item (not a single value like the Read flags) so the 'Remove' Icon will know
                    //if it should display or not even when the user has read and not write
                    bool sesEdit = GatewayContext.SecurityManager.CheckPermission(WRITE_DAC, host.SessionRights.AccessMask);
                    bool hstEdit = GatewayContext.SecurityManager.CheckPermission(WRITE_DAC, host.HostRights.AccessMask);

                    // The repository result is not stored in session here; only the staging
                    // actions write HOSTSECURITY.
                    HostSecurity hs = PrxContext.Current.HttpContext.Session["HOSTSECURITY"] == null ? SessionUserHostRepository.GetHostSecurity(hostKey, BrowserLocale()) :
                                      (HostSecurity)PrxContext.Current.HttpContext.Session["HOSTSECURITY"];

                    bool dataStateRemoved = hs.DataState == DataState.Modified;   //Have entries been removed?
                    var wHstSec = new Dictionary<string, ProxyHostSecurity>();

                    //Check host security 
                    if (hstSecPermission)
                    {
                        // Host rights are merged before session rights, so the session denial loop
                        // can reach rows that host entries added.
                        foreach (WksHostRights entry in hs.HostRights)
                        {
                            ParseHostHostACE(ref wHstSec, entry.UniqueIdExt, entry, sesSecPermission, hstSecPermission, hostKey);
                        }
                    }
                    else
                    {
                        foreach (var data in wHstSec.Values)
                        {
                            data.HostRightsDisplay = IDS_PERM_DENIED;
                            data.HostRights = null;
                        }
                    }
                    //Check session security
                    if (sesSecPermission)
                    {
                        foreach (WksSessionRights entry in hs.SessionRights)
                        {
                            ParseHostSessionACE(ref wHstSec, entry.UniqueIdExt, entry, sesSecPermission, hstSecPermission, hostKey);
                        }
                    }
                    else
                    {

                        foreach (var data in wHstSec.Values)
                        {
                            data.SessionRightsDisplay = IDS_PERM_DENIED;
                            data.SessionRights = null;
                        }
                    }

                    LogManager.PrxLog.WriteInfo("GetHostSecurity END");

                    // Same ordering rules as the group grid: direct entries come first by default,
                    // the last recognized sort descriptor wins, and rights columns sort by mask
                    // value.
                    var sorted = wHstSec.Values.OrderBy(o => o.IsInherited);
                    #region Sorting

                    foreach (var s in request.Sorts)
                    {
                        if (s.SortDirection == System.ComponentModel.ListSortDirection.Ascending)
                        {
                            switch (s.Member)
                            {
                                case "AccountName":
                                    sorted = wHstSec.Values.OrderBy(o => o.AccountName);
                                    break;
                                case "SessionRightsDisplay":
                                    sorted = wHstSec.Values.OrderBy(o => o.SessionAccesMask);
                                    break;

                                case "HostRightsDisplay":
                                    sorted = wHstSec.Values.OrderBy(o => o.HostAccesMask);
                                    break;

                                case "ParentName":
                                    sorted = wHstSec.Values.OrderBy(o => o.ParentName);
                                    break;

                                default:
                                    break;
                            }

                        }
                        else
                        {
                            switch (s.Member)
                            {
                                case "AccountName":
                                    sorted = wHstSec.Values.OrderByDescending(o => o.AccountName);
                                    break;

                                case "SessionRightsDisplay":
                                    sorted = wHstSec.Values.OrderByDescending(o => o.SessionAccesMask);
                                    break;

                                case "HostRightsDisplay":
                                    sorted = wHstSec.Values.OrderByDescending(o => o.HostAccesMask);
                                    break;

                                case "ParentName":
                                    sorted = wHstSec.Values.OrderByDescending(o => o.ParentName);
                                    break;

                                default:
                                    break;
                            }
                        }
                    }

                    #endregion Sorting

                    var data2 = new List<HostSecurityView>();
                    foreach (var data in sorted)
                    {
                        // AddPermission is computed for each row from
                        // ExtractEditPermissions(hostKey), so every row gets the same value;
                        // IsRecordingSupported is likewise set on each row.
                        data2.Add(new HostSecurityView
                        {
                            //ID is needed here to do the remove operation
                            HostKey = data.HostKey,

                            //Name: for debugging purposes
                            HostName = data.StationName,

                            //This can appear as 'unusable' but when serialized, it'll generate a valid ID (with P: prefix) used for identifying this record:
                            UniqueId = data.UniqueId + "|" + ((!data.IsInherited) ? Guid.Empty.ToString("B") : data.ParentId.Value.ToString("B")),

                            //--
                            IdentityId = data.IdentityId,
                            AccountId = data.AccountId,
                            AccountName = data.AccountName,
                            AceTypeText = data.AceTypeText,
                            IsInherited = data.IsInherited,
                            ParentId = data.ParentId,
                            ParentName = string.IsNullOrEmpty(data.ParentName) ? string.Empty : data.ParentName,

                            //--
                            SessionRightsDisplay = string.IsNullOrEmpty(data.SessionRightsDisplay) ? (sesSecPermission ? IDS_NONE : IDS_PERM_DENIED) : data.SessionRightsDisplay,
                            HostRightsDisplay = string.IsNullOrEmpty(data.HostRightsDisplay) ? (hstSecPermission ? IDS_NONE : IDS_PERM_DENIED) : data.HostRightsDisplay,

                            RemoveAttribute = dataStateRemoved,
                            ReadPermission = sesSecPermission || hstSecPermission,
                            EditPermission = sesEdit || hstEdit,
                            DeletePermission = ((sesEdit && hstEdit) && !data.IsInherited),
                            AddPermission = (ExtractEditPermissions(hostKey) == true) ? string.Empty : "disabled",
                            AccountType = data.AccountType,
                            AccountImage = (data.AccountType == ProxyAccountType.User) ? "windows-user" : "windows-group",
                            IsRecordingSupported = IsRecordingSupported
                        });
                    }


                    return Json(
                        new DataSourceResult
                        {
                            Data = data2
                        }, JsonRequestBehavior.AllowGet);
                }
                else
                {
                    LogManager.PrxLog.WriteWarning("SecurityController::GetHostSecurity::GatewayDisconnect");
                    this.LogOffRedirectError = CheckInitializationFailedError();
                    return GenerateContentResultLogoff(CheckInitializationFailedError());
                }
            }
            catch (InvalidSessionStartException)
            {
                LogManager.PrxLog.WriteWarning("SecurityController::GetHostSecurity::InvalidSessionStart");
                this.LogOffRedirectError = SERVERSESSIONERROR;
                return GenerateContentResultLogoff(SERVERSESSIONERROR);
            }
            catch (System.Exception ex)
            {
                LogManager.PrxLog.WriteWarning("SecurityController::GetHostSecurity");
                LogManager.PrxLog.WriteException(ex);
                return GenerateContentResult(ex);
            }
        }

        /// <summary>
        /// Builds the add-permission dialog for a host, seeded like the gateway and group dialogs,
        /// with hostKey as TargetId; AddHostACE treats its targetId as the host key. A non-empty
        /// hostKey that fails ValidateKeyPattern logs the user off with the unexpected-error
        /// message.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult AddNewHostACEPopup(string hostKey)
        {
            try
            {
                if (!string.IsNullOrEmpty(hostKey))
                {
                    if (!ProxyUtils.ValidateKeyPattern(hostKey))
                    {
                        LogManager.PrxLog.WriteWarning("SecurityController::AddNewHostAcePopup - Invalid hostKey:{0} value passed.", hostKey);
                        this.LogOffRedirectError = UNEXPECTEDERROR;
                        return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = UNEXPECTEDERROR });
                    }
                }

                var searcher = GetSessionDirectorySearcher();

                NewAce data = new NewAce();

                data.AceType = System.Security.AccessControl.AceType.AccessAllowed;
                data.SearchDomains = searcher.SearchAccountDomains;
                data.GatewayDomain = searcher.CurrentDomainName;
                data.ObjectType = ProxyAccountType.User;
                data.DisplayAce = true;
                data.PrefixForUniqueId = "False|";
                data.TargetId = hostKey;

                return PartialView("~/Views/Controls/Security/AddNewHostAce.ascx", data);
            }
            catch (System.Exception ex)
            {
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = ex, Message = "Error initializing add new permission dialogue. " });
            }
        }

        /// <summary>
        /// Opens the edit popup for one account on a host, validating uniqueId and hostKey when
        /// each is present. HostSecurityACEPopup loads HOSTSECURITY only if it is absent, so staged
        /// host changes stay visible. HstSecurityByUniqueId builds the merged entry, which is
        /// stored in PROXYHOSTSECURITY for HostACECheckboxes and UpdateHostAce.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult HostSecurityACEPopup(string uniqueId, string hostKey, string readOnly)
        {
            try
            {
                if (!string.IsNullOrEmpty(uniqueId))
                {
                    if (!ProxyUtils.ValidateUniqueId(uniqueId, "gwy"))
                    {
                        LogManager.PrxLog.WriteWarning("SecurityController::HostSecurityACEPopup - Invalid uniqueId:{0} value passed.", uniqueId);
                        this.LogOffRedirectError = UNEXPECTEDERROR;
                        return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = UNEXPECTEDERROR });
                    }
                }

                if (!string.IsNullOrEmpty(hostKey))
                {
                    if (!ProxyUtils.ValidateKeyPattern(hostKey))
                    {
                        LogManager.PrxLog.WriteWarning("SecurityController::HostSecurityACEPopup - Invalid hostKey:{0} value passed.", hostKey);
                        this.LogOffRedirectError = UNEXPECTEDERROR;
                        return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = UNEXPECTEDERROR });
                    }
                }

                if (CheckInitialization(true))
                {
                    LogManager.PrxLog.WriteInfo("GetHostSecurity BEGIN uniqueId: " + uniqueId);

                    // Loaded only when absent, so host ACEs added or removed earlier in this
                    // editing session are part of the lookup.
                    if (PrxContext.Current.HttpContext.Session["HOSTSECURITY"] == null)
                    {
                        PrxContext.Current.HttpContext.Session["HOSTSECURITY"] = SessionUserHostRepository.GetHostSecurity(hostKey, BrowserLocale());
                    }

                    HostSecurity hs = (HostSecurity)PrxContext.Current.HttpContext.Session["HOSTSECURITY"];

                    ProxyHostSecurity psec = HstSecurityByUniqueId(hs, hostKey, uniqueId);

                    //Set the prop for readonly or edit (updatable):
                    psec.IsReadOnly = (!string.IsNullOrEmpty(readOnly) ? readOnly.Equals("1") : false);

                    psec.IsRecordingSupported = IsRecordingSupported;

                    PrxContext.Current.HttpContext.Session["PROXYHOSTSECURITY"] = psec;

                    LogManager.PrxLog.WriteInfo("GetHostSecurity END uniqueId: " + uniqueId);

                    this.ViewData["InheritPermissions"] = hs.InheritPermissions;

                    return PartialView("~/Views/Controls/Security/HostSecurityACE.ascx", psec);
                }
                else
                {
                    LogManager.PrxLog.WriteWarning("SecurityController::HostSecurityACEPopup::GatewayDisconnect");
                    this.LogOffRedirectError = CheckInitializationFailedError();
                    return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = CheckInitializationFailedError() });
                }
            }
            catch (InvalidSessionStartException)
            {
                LogManager.PrxLog.WriteWarning("SecurityController::HostSecurityACEPopup::InvalidSessionStart");
                this.LogOffRedirectError = SERVERSESSIONERROR;
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = SERVERSESSIONERROR });
            }
            catch (System.Exception ex)
            {
                LogManager.PrxLog.WriteWarning("SecurityController::HostSecurityACEPopup");
                this.LogOffRedirectError = CheckInitializationFailedError();
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = ex });
            }
        }

        /// <summary>
        /// Host counterpart of GroupACECheckboxes for the HostWindows and HostSession types. Any
        /// other securableObject leaves readPermission false and returns IDS_PERM_DENIED.
        /// Checkboxes are locked when the caller lacks WRITE_DAC, the popup is read-only, or the
        /// entry is inherited.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult HostACECheckboxes(string target, string hostKey, int securableObject, string id, bool isInherited)
        {
            // Without an entry that HostSecurityACEPopup staged in PROXYHOSTSECURITY, the action
            // returns an empty JSON result.
            if (PrxContext.Current.HttpContext.Session["PROXYHOSTSECURITY"] != null)
            {
                var hostAccess = this.HostAccess(hostKey);
                var objectType = (ProxySecurityType)securableObject;
                bool readPermission = false;
                bool editPermission = false;
                AccessRightCollecton specificRights = null;
                AccessRightCollecton generalRights = null;

                var psec = (ProxyHostSecurity)PrxContext.Current.HttpContext.Session["PROXYHOSTSECURITY"];

                switch (objectType)
                {
                    case ProxySecurityType.HostWindows:

                        if (readPermission = GatewayContext.SecurityManager.CheckPermission(READ_DAC, hostAccess.HostRights.AccessMask))
                        {
                            editPermission = GatewayContext.SecurityManager.CheckPermission(WRITE_DAC, hostAccess.HostRights.AccessMask);
                            specificRights = psec.HostRights.SpecificRights;
                            generalRights = psec.HostRights.GeneralRights;
                        }
                        break;

                    case ProxySecurityType.HostSession:

                        if (readPermission = GatewayContext.SecurityManager.CheckPermission(READ_DAC, hostAccess.SessionRights.AccessMask))
                        {
                            editPermission = GatewayContext.SecurityManager.CheckPermission(WRITE_DAC, hostAccess.SessionRights.AccessMask);
                            specificRights = psec.SessionRights.SpecificRights;
                            generalRights = psec.SessionRights.GeneralRights;
                        }
                        break;
                }

                if (!readPermission)
                {
                    return GenerateContentResult(IDS_PERM_DENIED);
                }

                if (specificRights != null && generalRights != null)
                {
                    AceItemModelCollection acl = null;

                    if (target == "general")
                    {
                        if (string.IsNullOrEmpty(id))
                        {
                            //This method builds the take options for general takes
                            acl = PopulateGeneralRights2(generalRights, !editPermission || psec.IsReadOnly || isInherited);
                        }
                        else
                        {
                            //Loop through access right collection to fetch the dependent rights of the passed in take
                            int bMask = 0;
                            if (int.TryParse(id, out bMask))
                            {
                                // First requires a general right whose BitMask equals the parsed
                                // id.
                                acl = PopulateDependentRights2(generalRights.Where(p => p.BitMask == bMask).First().DependentRights);
                            }
                        }
                    }
                    else if (target == "specific")
                    {
                        //This method builds the take options for specific takes
                        acl = PopulateSpecificRights2(specificRights, !editPermission || psec.IsReadOnly || isInherited);
                    }

                    return Json(acl.AsEnumerable(), JsonRequestBehavior.AllowGet);
                }
                else
                {
                    return GenerateContentResult(IDS_PERM_DENIED);
                }
            }

            return JsonEmptyResult();
        }

        /// <summary>
        /// Commits staged host security. The safetyCheckDeny test requires that host and session
        /// rights each keep a direct, non-removed entry with WRITE_DAC in its computed mask, unless
        /// inheritance is on. The data is then saved with the caller's per-type WRITE_DAC flags and
        /// the recent-hosts list in TOPTENUSERHOSTS is cleared. Inheritance is toggled when it
        /// differs or the host cannot be read back, and the host's cached maximum access is
        /// invalidated.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ApplyHostSecurity(string hostKey, string inheritPermissions)
        {
            try
            {
                if (CheckInitialization(true) && this.GatewayContext != null)
                {
                    HostSecurity hostSecurity = (HostSecurity)PrxContext.Current.HttpContext.Session["HOSTSECURITY"];

                    if (hostSecurity != null && !string.IsNullOrEmpty(inheritPermissions))
                    {
                        bool inherits = false;
                        if (bool.TryParse(inheritPermissions, out inherits))
                        {
                            //Check if host has deny - set default to false and check for condition below 
                            bool hstDeny = hostSecurity.HostRights.Where(p => p.CurrentState != DataState.Removed && p.IsInherited == false && (p.ComputedAccessMask & WRITE_DAC) == WRITE_DAC).ToList().Count > 0;
                            bool sesDeny = hostSecurity.SessionRights.Where(p => p.CurrentState != DataState.Removed && p.IsInherited == false && (p.ComputedAccessMask & WRITE_DAC) == WRITE_DAC).ToList().Count > 0;
                            bool safetyCheckDeny = (hstDeny && sesDeny) == true ? true : false;

                            //user is attempting to deny access to host and has not changed the inherit permission check to true
                            if (!safetyCheckDeny && inherits == false)
                            {
                                throw new Proxy.PrxException.BrineLioException("Warning: Removing these permissions will deny all users access to Host. At least one account with Edit Security permissions on all security types is required.");
                            }

                            var hst = this.HostAccess(hostKey);
                            var context = this.GatewayContext;
                            bool editHstSec = context.SecurityManager.CheckPermission(WRITE_DAC, hst.HostRights.AccessMask);
                            bool editSesSec = context.SecurityManager.CheckPermission(WRITE_DAC, hst.SessionRights.AccessMask);
                            Guid hostId;

                            // The host id is the part of hostKey after its first two characters,
                            // parsed as a GUID. A remainder that is not a GUID throws the
                            // invalid-key error, and a key shorter than two characters throws
                            // ArgumentOutOfRangeException. The catch reports both, and the session
                            // slots are left intact.
                            if (Guid.TryParse(hostKey.Substring(2), out hostId))
                            {
                                context.SecurityManager.SetHostSecurity(hostSecurity, hostId, bool.Parse(inheritPermissions), editHstSec, editSesSec);

                                //Remove hosts from most recent cache so user has to obtain the list of hosts from NX
                                PrxContext.Current.HttpContext.Session["TOPTENUSERHOSTS"] = null;

                                //Update the isInherit prop of the host if it has changed:                 
                                var host = SessionUserHostRepository.GetHostByHostKey(hostKey, ProxyUserCategory, GatewayUserTimeOffset, UserDateTimeFormat, ProxyTokenId, IsOperationModeHosted);
                                // ToggleInheritence is also called when the lookup returns null,
                                // so the flag is still written for a host the lookup cannot find.
                                if (host == null || host.InheritPermissions != inherits)
                                {
                                    SessionUserHostRepository.ToggleInheritence(hostId, inherits);
                                }                


                                //Invalidate cache so user doesn't have to re-login after applying the permission:                                               
                                context.ProxyGatewayManager.InvalidateHostMaxAccess(hostId);
                            }
                            else
                            {
                                throw new Proxy.PrxException.BrineLioException("Invalid host key.");
                            }
                        }
                    }     

                    // As with groups, both slots are cleared even when inheritPermissions was
                    // missing or unparseable and nothing was saved.
                    PrxContext.Current.HttpContext.Session["HOSTSECURITY"] = null;
                    PrxContext.Current.HttpContext.Session["PROXYHOSTSECURITY"] = null;

                    return JsonEmptyResult();
                }
                else
                {
                    LogManager.PrxLog.WriteWarning("SecurityController::ApplyHostSecurity::GatewayDisconnect");
                    this.LogOffRedirectError = CheckInitializationFailedError();
                    return GenerateJsonResultLogoff(CheckInitializationFailedError());
                }
            }
            catch (System.Exception ex)
            {
                LogManager.PrxLog.WriteWarning("SecurityController::ApplyHostSecurity");
                LogManager.PrxLog.WriteException(ex);
                return GenerateJsonResult(ex);
            }
        }

        /// <summary>
        /// Discards staged host edits by clearing both host slots; nothing is sent to the gateway.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult CancelHostSecurity()
        {
            try
            {
                PrxContext.Current.HttpContext.Session["HOSTSECURITY"] = null;
                PrxContext.Current.HttpContext.Session["PROXYHOSTSECURITY"] = null;
                return JsonEmptyResult();
            }
            catch (System.Exception ex)
            {
                LogManager.PrxLog.WriteWarning("SecurityController::CancelHostSecurity");
                LogManager.PrxLog.WriteException(ex);
                return GenerateJsonResult(ex);
            }
        }

        /// <summary>
        /// Stages a new account on a host. The duplicate checks run before the permission checks
        /// and match any entry with this uniqueId, including entries marked Removed. An account
        /// removed in the same editing session is therefore reported as existing until the changes
        /// are applied. New entries use PropagationType.ThisOnly and are added only for types the
        /// caller can edit.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult AddHostACE(string targetId, string uniqueId, ProxyAccountType accountType, string accountName, string accountAuthority)
        {
            try
            {
                string hostKey = targetId;
                accountName = ProxyUtils.DecodeInput(accountName);

                if (CheckInitialization(true))
                {
                    // Staged data is reused when present, otherwise loaded; either way it is
                    // stored back to HOSTSECURITY when the add succeeds.
                    HostSecurity hostSecurity = (PrxContext.Current.HttpContext.Session["HOSTSECURITY"] == null) ? SessionUserHostRepository.GetHostSecurity(hostKey, BrowserLocale()) : (HostSecurity)PrxContext.Current.HttpContext.Session["HOSTSECURITY"];

                    //Check new entry for host
                    if (hostSecurity.HostRights.Where(p => p.UniqueId == uniqueId).FirstOrDefault() != null)
                    {
                        return GenerateJsonResultError(string.Format(Localize.LocalizeString("HOST_PERMISSION_EXISTS", BrowserLocale()), accountName));
                    }

                    //Check new entry for session
                    if (hostSecurity.SessionRights.Where(p => p.UniqueId == uniqueId).FirstOrDefault() != null)
                    {
                        return GenerateJsonResultError(string.Format(Localize.LocalizeString("SESSION_PERMISSION_EXISTS", BrowserLocale()), accountName));
                    }

                    var hst = this.HostAccess(hostKey);

                    //Check new entry for host
                    if (GatewayContext.SecurityManager.CheckPermission(WRITE_DAC, hst.HostRights.AccessMask))
                    {
                        hostSecurity.HostRights.Add((WksHostRights)AddNewAce(ProxySecurityType.HostWindows, accountName, ParseUniqueId(uniqueId), accountAuthority, accountType, PropagationType.ThisOnly));
                    }

                    //Check new entry for session
                    if (GatewayContext.SecurityManager.CheckPermission(WRITE_DAC, hst.SessionRights.AccessMask))
                    {
                        hostSecurity.SessionRights.Add((WksSessionRights)AddNewAce(ProxySecurityType.HostSession, accountName, ParseUniqueId(uniqueId), accountAuthority, accountType, PropagationType.ThisOnly));
                    }


                    PrxContext.Current.HttpContext.Session["HOSTSECURITY"] = hostSecurity;

                    return JsonEmptyResult();
                }
                else
                {
                    LogManager.PrxLog.WriteWarning("SecurityController::AddHostAce::GatewayDisconnect");
                    this.LogOffRedirectError = CheckInitializationFailedError();
                    return GenerateJsonResultLogoff(CheckInitializationFailedError());
                }
            }
            catch (InvalidSessionStartException)
            {
                LogManager.PrxLog.WriteWarning("SecurityController::AddHostAce::InvalidSessionStart");
                this.LogOffRedirectError = SERVERSESSIONERROR;
                return GenerateJsonResultLogoff(SERVERSESSIONERROR);
            }
            catch (System.Exception ex)
            {
                LogManager.PrxLog.WriteWarning("SecurityController::AddHostAce");
                LogManager.PrxLog.WriteException(ex);
                return GenerateJsonResult(ex);
            }
        }

        /// <summary>
        /// Host counterpart of RemoveGroupAce. val is "hostKey~uniqueIdExt", and the first matching
        /// host and session entries are marked Removed for types the caller can edit. The set's
        /// DataState then becomes Modified, so GetHostSecurity reports pending changes.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult RemoveHostAce(string val)
        {
            try
            {
                string hostKey = val.Split('~')[0];
                string uniqueIdExt = val.Split('~')[1];
                var hst = this.HostAccess(hostKey);

                //Session security should not be empty at this point
                HostSecurity hs = null;
                if (PrxContext.Current.HttpContext.Session["HOSTSECURITY"] == null)
                {
                    if (CheckInitialization(true))
                    {
                        hs = SessionUserHostRepository.GetHostSecurity(hostKey, BrowserLocale());
                    }
                    else
                    {
                        LogManager.PrxLog.WriteWarning("SecurityController::RemoveHostAce::GatewayDisconnect");
                        this.LogOffRedirectError = CheckInitializationFailedError();
                        return GenerateJsonResultLogoff(CheckInitializationFailedError());
                    }
                }
                else
                {
                    hs = (HostSecurity)PrxContext.Current.HttpContext.Session["HOSTSECURITY"];
                }

                if (GatewayContext.SecurityManager.CheckPermission(WRITE_DAC, hst.HostRights.AccessMask))
                {
                    if (hs.HostRights.Where(p => p.UniqueIdExt == uniqueIdExt).FirstOrDefault() != null)
                    {
                        hs.HostRights.Where(p => p.UniqueIdExt == uniqueIdExt).FirstOrDefault().CurrentState = DataState.Removed;
                    }
                }

                if (GatewayContext.SecurityManager.CheckPermission(WRITE_DAC, hst.SessionRights.AccessMask))
                {
                    if (hs.SessionRights.Where(p => p.UniqueIdExt == uniqueIdExt).FirstOrDefault() != null)
                    {
                        hs.SessionRights.Where(p => p.UniqueIdExt == uniqueIdExt).FirstOrDefault().CurrentState = DataState.Removed;
                    }
                }

                hs.DataState = DataState.Modified;
                PrxContext.Current.HttpContext.Session["HOSTSECURITY"] = hs;

                return JsonEmptyResult();
            }
            catch (InvalidSessionStartException)
            {
                LogManager.PrxLog.WriteWarning("SecurityController::RemoveHostAce::InvalidSessionStart");
                this.LogOffRedirectError = SERVERSESSIONERROR;
                return GenerateJsonResultLogoff(SERVERSESSIONERROR);
            }
            catch (System.Exception ex)
            {
                LogManager.PrxLog.WriteWarning("SecurityController::RemoveHostAce");
                LogManager.PrxLog.WriteException(ex);
                return GenerateJsonResult(ex);
            }
        }

        /// <summary>
        /// Host counterpart of UpdateGroupAce. It has four toggle targets ("sg" and "ss" for
        /// session, "og" and "os" for host) plus "cancel" and "apply", and no propagation
        /// parameter. Each permission flag needs both READ_DAC and WRITE_DAC on its type, checked
        /// with separate calls.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult UpdateHostAce(string hostKey, string uniqueId, string target, bool isChecked, int accessMask)
        {
            try
            {
                var hst = this.HostAccess(hostKey);
                bool sesSec = GatewayContext.SecurityManager.CheckPermission(READ_DAC, hst.SessionRights.AccessMask) && GatewayContext.SecurityManager.CheckPermission(WRITE_DAC, hst.SessionRights.AccessMask);
                bool hstSec = GatewayContext.SecurityManager.CheckPermission(READ_DAC, hst.HostRights.AccessMask) && GatewayContext.SecurityManager.CheckPermission(WRITE_DAC, hst.HostRights.AccessMask);

                var psec = (ProxyHostSecurity)PrxContext.Current.HttpContext.Session["PROXYHOSTSECURITY"];

                switch (target)
                {
                    case "sg":      //Session General Rights
                        if (sesSec)
                        {
                            ProcessGeneralSelection(accessMask, isChecked, psec.SessionRights);
                            psec.SessionRights.CurrentState = DataState.Modified;
                        }
                        break;

                    case "ss":      //Session Specific Rights
                        if (sesSec)
                        {
                            ProcessSpecificSelection(accessMask, isChecked, psec.SessionRights);
                            psec.SessionRights.CurrentState = DataState.Modified;
                        }
                        break;

                    case "og":      //Host General Rights
                        if (hstSec)
                        {
                            ProcessGeneralSelection(accessMask, isChecked, psec.HostRights);
                            psec.HostRights.CurrentState = DataState.Modified;
                        }
                        break;

                    case "os":      //Host Specific Rights
                        if (hstSec)
                        {
                            ProcessSpecificSelection(accessMask, isChecked, psec.HostRights);
                            psec.HostRights.CurrentState = DataState.Modified;
                        }
                        break;

                    case "cancel":  //Cancel Add/Update
                        PrxContext.Current.HttpContext.Session["PROXYHOSTSECURITY"] = null;
                        break;

                    case "apply":   //Apply 
                        this.ProcessApplyHostUpdateAce(psec, uniqueId, hostKey, sesSec, hstSec);
                        break;
                }

                if (target != "cancel" && target != "apply")
                {
                    //Update session variable:
                    PrxContext.Current.HttpContext.Session["PROXYHOSTSECURITY"] = psec;

                    // Answers "1" whenever an editable type's mask differs from its computed mask
                    // or its state is no longer Unchanged.
                    bool updateMainMenu = (hstSec && (psec.HostRights.AccessMask != psec.HostRights.ComputedAccessMask || psec.HostRights.CurrentState != DataState.Unchanged)) ||
                                          (sesSec && (psec.SessionRights.AccessMask != psec.SessionRights.ComputedAccessMask || psec.SessionRights.CurrentState != DataState.Unchanged));
                    return GenerateJsonResult(updateMainMenu ? "1" : "0");
                }
                else
                {
                    return JsonEmptyResult();
                }
            }
            catch (System.Exception ex)
            {
                LogManager.PrxLog.WriteWarning("SecurityController::UpdateHostAce");
                LogManager.PrxLog.WriteException(ex);
                return GenerateJsonResult(ex);
            }
        }

        /// <summary>
        /// Host counterpart of UpdateGroupInheritence for session and host rights. "add" makes
        /// inherited entries direct and Modified, "remove" marks them Removed, and "inherit" only
        /// marks the set. Unlike the group version, propagation types are left unchanged.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult UpdateHostInheritence(string hostKey, string action)
        {
            try
            {
                var hst = this.HostAccess(hostKey);

                var hostSecurity = (PrxContext.Current.HttpContext.Session["HOSTSECURITY"] == null) ? SessionUserHostRepository.GetHostSecurity(hostKey, BrowserLocale()) :
                                                                                                       (HostSecurity)PrxContext.Current.HttpContext.Session["HOSTSECURITY"];

                DataState stateAction = DataState.Unchanged;
                DataState dataState = DataState.Unchanged;

                if (action.Equals("add"))
                {
                    stateAction = DataState.Modified;
                }
                else if (action.Equals("remove"))
                {
                    stateAction = DataState.Removed;
                }
                else if (action.Equals("inherit"))
                {
                    dataState = DataState.Modified;
                }

                if (GatewayContext.SecurityManager.CheckPermission(WRITE_DAC, hst.SessionRights.AccessMask) && stateAction != DataState.Unchanged)
                {
                    var gRights = hostSecurity.SessionRights.Where(p => p.IsInherited == true).AsEnumerable();
                    foreach (var data in gRights)
                    {
                        data.IsInherited = (!action.Equals("add") && data.IsInherited == true) ? true : false;
                        data.CurrentState = stateAction;
                    }

                    dataState = DataState.Modified;
                }

                if (GatewayContext.SecurityManager.CheckPermission(WRITE_DAC, hst.HostRights.AccessMask) && stateAction != DataState.Unchanged)
                {
                    var hRights = hostSecurity.HostRights.Where(p => p.IsInherited == true).AsEnumerable();
                    foreach (var data in hRights)
                    {
                        data.IsInherited = (!action.Equals("add") && data.IsInherited == true) ? true : false;
                        data.CurrentState = stateAction;
                    }

                    dataState = DataState.Modified;
                }

                if (dataState == DataState.Modified)
                {
                    hostSecurity.DataState = dataState;
                }

                PrxContext.Current.HttpContext.Session["HOSTSECURITY"] = hostSecurity;

                return JsonEmptyResult();
            }
            catch (System.Exception ex)
            {
                LogManager.PrxLog.WriteWarning("SecurityController::UpdateHostInheritence");
                LogManager.PrxLog.WriteException(ex);
                return GenerateJsonResult(ex);
            }
        }

        #region Support Methods

        /// <summary>
        /// Builds the merged entry that one account shows in the group ACE popup. For each type the
        /// caller can read, the account's entry from grpSec goes through CloneSecurityRights; when
        /// the result is null, the account is looked up by id and a new ThisOnly entry is created.
        /// All three Parse calls receive the same uniqueIdExt. If no type is readable the
        /// dictionary stays empty and First throws InvalidOperationException.
        /// </summary>
        private ProxyGroupSecurity GrpSecurityByUniqueId(GroupSecurity grpSec, Guid groupId, string uniqueIdExt)
        {
            var grp = this.GroupAccess(groupId);
            bool grpSecPermission = GatewayContext.SecurityManager.CheckPermission(READ_DAC, grp.GroupRights.AccessMask);
            bool hstSecPermission = GatewayContext.SecurityManager.CheckPermission(READ_DAC, grp.HostRights.AccessMask);
            bool sesSecPermission = GatewayContext.SecurityManager.CheckPermission(READ_DAC, grp.SessionRights.AccessMask);
            var wGrpSec = new Dictionary<string, ProxyGroupSecurity>();

            //Check group security 
            if (grpSecPermission)
            {
                GroupRights gr = (GroupRights)CloneSecurityRights(grpSec.GroupRights.Where(p => p.UniqueIdExt == uniqueIdExt).FirstOrDefault());

                if (gr == null)
                {
                    var account = GetProxyAccountById(ParseUniqueId(uniqueIdExt));
                    gr = (GroupRights)AddNewAce(ProxySecurityType.WinNTGroup, account.AccountName, account.AccountId, account.AccountAuthority, account.AccountType, PropagationType.ThisOnly);
                }

                ParseGroupGroupACE(ref wGrpSec, uniqueIdExt, gr, grpSecPermission, sesSecPermission, hstSecPermission, groupId);
            }

            //Check session security 
            if (sesSecPermission)
            {
                SessionRights ss = (SessionRights)CloneSecurityRights(grpSec.SessionRights.Where(p => p.UniqueIdExt == uniqueIdExt).FirstOrDefault());

                if (ss == null)
                {
                    var account = GetProxyAccountById(ParseUniqueId(uniqueIdExt));
                    ss = (SessionRights)AddNewAce(ProxySecurityType.Session, account.AccountName, account.AccountId, account.AccountAuthority, account.AccountType, PropagationType.ThisOnly);
                }

                ParseGroupSessionACE(ref wGrpSec, uniqueIdExt, ss, grpSecPermission, sesSecPermission, hstSecPermission, groupId);
            }

            //Check host security 
            if (hstSecPermission)
            {
                HostRights hs = (HostRights)CloneSecurityRights(grpSec.HostRights.Where(p => p.UniqueIdExt == uniqueIdExt).FirstOrDefault());

                if (hs == null)
                {
                    var account = GetProxyAccountById(ParseUniqueId(uniqueIdExt));
                    hs = (HostRights)AddNewAce(ProxySecurityType.Host, account.AccountName, account.AccountId, account.AccountAuthority, account.AccountType, PropagationType.ThisOnly);
                }

                ParseGroupHostACE(ref wGrpSec, uniqueIdExt, hs, grpSecPermission, sesSecPermission, hstSecPermission, groupId);
            }

            return wGrpSec.Values.First();
        }

        /// <summary>
        /// Merges the popup's staged entry into GROUPSECURITY for each type the caller may edit.
        /// PermissionString is first recomputed from ComputedAccessMask and the type's
        /// GeneralRightsKey. The entry then replaces the list item with the same UniqueIdExt at its
        /// index, or is appended when none exists. The set is marked Modified and stored, ready for
        /// ApplyGroupSecurity.
        /// </summary>
        private void ProcessApplyGroupUpdateAce(ProxyGroupSecurity gps, string uniqueId, Guid groupId, bool editGrpSec, bool editSesSec, bool editHstSec)
        {
            if (CheckInitialization(true))
            {
                // Loaded from the repository when nothing is staged, so an "apply" still has a
                // list to merge into after the slot was cleared.
                GroupSecurity gs = (PrxContext.Current.HttpContext.Session["GROUPSECURITY"] == null) ? SessionUserGroupRepository.GetGroupSecurity(groupId, BrowserLocale()) : (GroupSecurity)PrxContext.Current.HttpContext.Session["GROUPSECURITY"];

                if (editGrpSec)
                {
                    gps.GroupRights.PermissionString = GatewayContext.SecurityManager.GetPermissionText(gps.GroupRights.ComputedAccessMask, gps.GroupRights.GeneralRightsKey, BrowserLocale());
                    var gData = gs.GroupRights.Where(p => p.UniqueIdExt == uniqueId).FirstOrDefault();

                    if (gData == null)
                        gs.GroupRights.Add(gps.GroupRights);
                    else
                        gs.GroupRights[gs.GroupRights.IndexOf(gData)] = gps.GroupRights;
                }

                if (editSesSec)
                {
                    gps.SessionRights.PermissionString = GatewayContext.SecurityManager.GetPermissionText(gps.SessionRights.ComputedAccessMask, gps.SessionRights.GeneralRightsKey, BrowserLocale());
                    var sData = gs.SessionRights.Where(p => p.UniqueIdExt == uniqueId).FirstOrDefault();

                    if (sData == null)
                        gs.SessionRights.Add(gps.SessionRights);
                    else
                        gs.SessionRights[gs.SessionRights.IndexOf(sData)] = gps.SessionRights;
                }

                if (editHstSec)
                {
                    gps.HostRights.PermissionString = GatewayContext.SecurityManager.GetPermissionText(gps.HostRights.ComputedAccessMask, gps.HostRights.GeneralRightsKey, BrowserLocale());
                    var hData = gs.HostRights.Where(p => p.UniqueIdExt == uniqueId).FirstOrDefault();

                    if (hData == null)
                        gs.HostRights.Add(gps.HostRights);
                    else
                        gs.HostRights[gs.HostRights.IndexOf(hData)] = gps.HostRights;
                }

                gs.DataState = DataState.Modified;
                PrxContext.Current.HttpContext.Session["GROUPSECURITY"] = gs;
            }
        }

        /// <summary>
        /// Like ProcessApplyGroupUpdateAce, it replaces or appends each editable type's entry in
        /// GROUPSECURITY. It matches on UniqueId instead of UniqueIdExt, leaves PermissionString as
        /// it is, and does not change the set's DataState.
        /// </summary>
        private void ProcessGroupInheritence(ProxyGroupSecurity gps, string uniqueId, Guid groupId, bool editGrpSec, bool editSesSec, bool editHstSec)
        {
            if (CheckInitialization(true))
            {
                GroupSecurity gs = (PrxContext.Current.HttpContext.Session["GROUPSECURITY"] == null) ? SessionUserGroupRepository.GetGroupSecurity(groupId, BrowserLocale()) : (GroupSecurity)PrxContext.Current.HttpContext.Session["GROUPSECURITY"];

                if (editGrpSec)
                {
                    var gData = gs.GroupRights.Where(p => p.UniqueId == uniqueId).FirstOrDefault();

                    if (gData == null)
                        gs.GroupRights.Add(gps.GroupRights);
                    else
                        gs.GroupRights[gs.GroupRights.IndexOf(gData)] = gps.GroupRights;
                }

                if (editSesSec)
                {
                    var sData = gs.SessionRights.Where(p => p.UniqueId == uniqueId).FirstOrDefault();

                    if (sData == null)
                        gs.SessionRights.Add(gps.SessionRights);
                    else
                        gs.SessionRights[gs.SessionRights.IndexOf(sData)] = gps.SessionRights;
                }

                if (editHstSec)
                {
                    var hData = gs.HostRights.Where(p => p.UniqueId == uniqueId).FirstOrDefault();

                    if (hData == null)
                        gs.HostRights.Add(gps.HostRights);
                    else
                        gs.HostRights[gs.HostRights.IndexOf(hData)] = gps.HostRights;
                }

                PrxContext.Current.HttpContext.Session["GROUPSECURITY"] = gs;
            }
        }

        /// <summary>
        /// Host counterpart of GrpSecurityByUniqueId for host and session rights, each gated by
        /// READ_DAC. Missing entries become new ThisOnly entries built from the account lookup. If
        /// neither type is readable, First throws InvalidOperationException.
        /// </summary>
        private ProxyHostSecurity HstSecurityByUniqueId(HostSecurity hstSec, string hostKey, string uniqueIdExt)
        {
            var host = this.HostAccess(hostKey);

            bool sesSecPermission = GatewayContext.SecurityManager.CheckPermission(READ_DAC, host.SessionRights.AccessMask);
            bool hstSecPermission = GatewayContext.SecurityManager.CheckPermission(READ_DAC, host.HostRights.AccessMask);
            var wHstSec = new Dictionary<string, ProxyHostSecurity>();

            //Check host security 
            if (hstSecPermission)
            {
                WksHostRights hr = (WksHostRights)CloneSecurityRights(hstSec.HostRights.Where(p => p.UniqueIdExt == uniqueIdExt).FirstOrDefault());

                if (hr == null)
                {
                    var account = GetProxyAccountById(ParseUniqueId(uniqueIdExt));
                    hr = (WksHostRights)AddNewAce(ProxySecurityType.HostWindows, account.AccountName, account.AccountId, account.AccountAuthority, account.AccountType, PropagationType.ThisOnly);
                }

                ParseHostHostACE(ref wHstSec, uniqueIdExt, hr, sesSecPermission, hstSecPermission, hostKey);
            }

            //Check session security 
            if (sesSecPermission)
            {
                WksSessionRights ss = (WksSessionRights)CloneSecurityRights(hstSec.SessionRights.Where(p => p.UniqueIdExt == uniqueIdExt).FirstOrDefault());

                if (ss == null)
                {
                    var account = GetProxyAccountById(ParseUniqueId(uniqueIdExt));
                    ss = (WksSessionRights)AddNewAce(ProxySecurityType.HostSession, account.AccountName, account.AccountId, account.AccountAuthority, account.AccountType, PropagationType.ThisOnly);
                }
                ParseHostSessionACE(ref wHstSec, uniqueIdExt, ss, sesSecPermission, hstSecPermission, hostKey);
            }

            return wHstSec.Values.First();
        }

        /// <summary>
        /// Host counterpart of ProcessApplyGroupUpdateAce. For each editable type it refreshes
        /// PermissionString, then replaces the entry with the matching UniqueIdExt in HOSTSECURITY
        /// or appends it. It marks the set Modified and stores it, and does nothing when
        /// initialization fails or no gateway context exists.
        /// </summary>
        private void ProcessApplyHostUpdateAce(ProxyHostSecurity gps, string uniqueId, string hostKey, bool editSesSec, bool editHstSec)
        {
            if (CheckInitialization(true) && this.GatewayContext != null)
            {
                HostSecurity hs = (PrxContext.Current.HttpContext.Session["HOSTSECURITY"] == null) ? SessionUserHostRepository.GetHostSecurity(hostKey, BrowserLocale()) : (HostSecurity)PrxContext.Current.HttpContext.Session["HOSTSECURITY"];

                if (editSesSec)
                {
                    gps.SessionRights.PermissionString = GatewayContext.SecurityManager.GetPermissionText(gps.SessionRights.ComputedAccessMask, gps.SessionRights.GeneralRightsKey, BrowserLocale());
                    var sData = hs.SessionRights.Where(p => p.UniqueIdExt == uniqueId).FirstOrDefault();
                   
                    if (sData == null)
                        hs.SessionRights.Add(gps.SessionRights);
                    else
                        hs.SessionRights[hs.SessionRights.IndexOf(sData)] = gps.SessionRights;
                }

                if (editHstSec)
                {
                    gps.HostRights.PermissionString = GatewayContext.SecurityManager.GetPermissionText(gps.HostRights.ComputedAccessMask, gps.HostRights.GeneralRightsKey, BrowserLocale());
                    var hData = hs.HostRights.Where(p => p.UniqueIdExt == uniqueId).FirstOrDefault();
                   
                    if (hData == null)
                        hs.HostRights.Add(gps.HostRights);
                    else
                        hs.HostRights[hs.HostRights.IndexOf(hData)] = gps.HostRights;
                }

                hs.DataState = DataState.Modified;
                PrxContext.Current.HttpContext.Session["HOSTSECURITY"] = hs;
            }
        }

        #endregion Support Methods
    }
}
