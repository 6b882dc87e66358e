using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using Proxy.Entity.Web;
using BrineLio.Helpers;
using System.Web.Mvc;
using System.Linq;
using System.Net;
using System.Security.AccessControl;
using DocumentFormat.OpenXml;
using Kendo.Mvc.UI;
using Proxy.Common;
using Proxy.Common.Enums;
using Proxy.Common.Utils;
using Proxy.PrxException;
using Proxy.Data;
using Proxy.Entity.Security;
using BrineLio.Core;
using BrineLio.Models;
using BrineLio.Models.Misc;
using BrineLio.Models.Security;
using BrineLio.Models.Home;
using Proxy.Mono.Utility;

namespace BrineLio.Controllers
{
    /// <summary>
    /// The actions lean on members inherited from RefactorController, such as CheckGatewayContext,
    /// CheckInitialization, LogOffUrl, LogOffRedirectError, GatewayContext and the session
    /// repositories. The class declares no fields, so any state that must last from one request to
    /// the next, like the wizard record, the current navigation section and generated export files,
    /// lives in the HTTP session.
    /// </summary>
    public class AccountsController : RefactorController
    {
        /// <summary>
        /// Entry point for the Accounts section, accepting GET and POST. It renders nothing of its
        /// own: it either shows the logon view, logs the user off, or redirects to the first
        /// submenu page the user is allowed to see.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult Index()
        {
            // Without a gateway context the logon view is returned directly rather than through a
            // redirect, so the browser stays on this action's URL while the logon form is shown.
            if (!CheckGatewayContext())
            {
                return this.View("~/Views/Account/LogOn.aspx");
            }

            // The three checks below run in order and each later one overrides the earlier choice,
            // which gives the priority accounts, then security, then identities. Example: account
            // submenu hidden and security submenu shown leaves GatewaySecurity; account and
            // security hidden but identities shown leaves GatewayIdentities; all three hidden
            // falls through to the access-denied logoff.
            string baseUrl = "GatewayAccounts";

            if (!DisplayAccountSubMenu)
            {
                baseUrl = "GatewaySecurity";
            }

            if (!DisplaySecuritySubMenu && !DisplayAccountSubMenu)
            {
                baseUrl = "GatewayIdentities";
            }

            // With no submenu visible there is no page to land on, so LogOffRedirectError is set
            // to ACCESSDENIED before the redirect to LogOffUrl.
            if (!DisplayIdentitySubMenu && !DisplaySecuritySubMenu && !DisplayAccountSubMenu)
            {
                LogOffRedirectError = ACCESSDENIED;
                return Redirect(LogOffUrl);
            }

            LogManager.PrxLog.WriteInfo("AccountsController.Index()");
            // RedirectToAction takes an action name, so each value baseUrl can hold must stay the
            // name of one of this controller's page actions: GatewayAccounts, GatewaySecurity or
            // GatewayIdentities.
            return this.RedirectToAction(baseUrl);
        }

        /// <summary>
        /// Autocomplete source for account names; the QuickSearch model built by
        /// IdentityPermissions names this action as its AutoCompleteControllerAction. Matches come
        /// back as a SelectList whose value is IdentityId and whose text is AccountName, which is
        /// the identity id the permission grids take.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult SearchAccountByName(string text)
        {
            try
            {
                // The input is decoded first and escaped for the query afterwards, so the escaping
                // is applied to the decoded characters rather than to their encoded form.
                text = ProxyUtils.DecodeInput(text);
                using (PrxAccountDataManager dm = new PrxAccountDataManager())
                {

                    ProxyAccountCollection uaCol = dm.GetAccountByName(ProxyUtils.EscapeInputStringQuery(text));
                    return new JsonResult
                    {
                        Data = new SelectList(uaCol, "IdentityId", "AccountName"),
                        JsonRequestBehavior = JsonRequestBehavior.AllowGet
                    };
                }
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteWarning("AccountController::SearchAccountByName");
                LogManager.PrxLog.WriteException(ex);
                // Any failure, including a database error, logs the user off; IsSqlException only
                // decides whether LogOffRedirectError carries DBCONNECTIONERROR or
                // UNEXPECTEDERROR.
                LogOffRedirectError = IsSqlException(ex) ? DBCONNECTIONERROR : UNEXPECTEDERROR;
                return Redirect(LogOffUrl);
            }
        }

        /***************************************************/
        // GatewayAccounts Methods For Main Page
        /***************************************************/

        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult GatewayAccounts()
        {
            try
            {
                // The checks below run in a fixed order: gateway context, top-level access,
                // disabled links, role and submenu access, then query string. Only after all pass
                // is the session and view data written.
                if (!CheckGatewayContext())
                {
                    return this.View("~/Views/Account/LogOn.aspx");
                }

                // SetTopLevelAccess must succeed before any role check is made; when it fails, the
                // reason shown at logoff comes from CheckInitializationFailedError.
                if (!SetTopLevelAccess())
                {
                    LogManager.PrxLog.WriteWarning("AccountsController::GatewayAccounts::GatewayDisconnect");
                    LogOffRedirectError = CheckInitializationFailedError();
                    return Redirect(LogOffUrl);
                }

                // Marks the nav links of hidden submenus as disabled before the access check and
                // before the view is rendered.
                ProcessDisabledLinks();

                // Both the role check for this section and the DisplayAccountSubMenu flag must
                // allow the page; either one failing ends the session with ACCESSDENIED.
                if (!CheckUserAccessByRole("Section.Accounts.GatewayAccounts") 
                    || !DisplayAccountSubMenu)
                {
                    LogOffRedirectError = ACCESSDENIED;
                    return Redirect(LogOffUrl);
                }

                // Any query string at all is refused with 403 instead of being ignored, because
                // this page takes no parameters.
                if (Request.QueryString.Count > 0)
                {
                    // External parameters not valid for AccountController::GatewayAccounts.
                    return new HttpStatusCodeResult(HttpStatusCode.Forbidden,
                        "Forbidden: improper query string");
                }

                // The session key records which secondary navigation entry is current; each of the
                // four page actions in this controller writes its own section name here.
                PrxContext.Current.HttpContext.Session["SECONDARYNAVIGATIONSECTIONID"] = "Section.Accounts.GatewayAccounts";
                ViewData["total"] = 0;
                // QuickSearch configures the search box: ClickAction names the client-side
                // function that starts the search, Label and Hint set its caption, and
                // DisplayAdvancedLink shows the advanced search link.
                ViewData["QuickSearchModel"] = new QuickSearch
                {
                    LabelClass = "detailWidth",
                    Width = 300,
                    ClickAction = "SearchUsers()",
                    Hint = "Contains",
                    Label = "Account Name",
                    DefaultValue = string.Empty,
                    DisplayAdvancedLink = true,
                    DisplayRequired = false,
                    ReSize = false
                };

                // The Add button is enabled only when the gateway security manager grants this
                // permission value against the setting mask; GetGatewayAccounts tests the same
                // value and mask to decide per-row edit and delete.
                ViewData["AddGatewayAccount"] = (GatewayContext.SecurityManager.CheckPermission(0x00200000,
                    GatewayAccess.SettingMaxAccess)) ? string.Empty : "disabled";

                LogManager.PrxLog.WriteInfo("AccountsController.GatewayAccounts()");

                // The page itself starts with an empty grid; its rows are loaded afterwards by
                // GetGatewayAccounts.
                return View("~/Views/Accounts/Index.aspx");
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteWarning("AccountsController::GatewayAccounts");
                LogManager.PrxLog.WriteException(ex);
                // Any exception logs the user off; IsSqlException picks between the
                // database-connection message and the generic one.
                LogOffRedirectError = IsSqlException(ex) ? DBCONNECTIONERROR : UNEXPECTEDERROR;
                return Redirect(LogOffUrl);
            }
        }

        #region GatewayAccountsGrid
        /// <summary>
        /// Kendo grid read for the accounts page. It fetches every matching row from the database,
        /// fills in group names, applies hosted-mode and subscription filters in memory, then sorts
        /// and pages the surviving rows itself, so the Total sent to the grid is the filtered count
        /// rather than the database count.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult GetGatewayAccounts([DataSourceRequest] DataSourceRequest request,
            string accountName, string accountAuthority, string userCategory, string accountType,
            string subscription)
        {
            try
            {
                // CheckInitialization(true) guards the whole read; when it fails, the grid
                // receives the text "logoff" instead of JSON and LogOffRedirectError holds the
                // reason.
                if (CheckInitialization(true))
                {
                    accountName = ProxyUtils.DecodeInput(accountName);
                    accountAuthority = ProxyUtils.DecodeInput(accountAuthority);
                    subscription = ProxyUtils.DecodeInput(subscription);
                    
                    //Form order by clause
                    var orderByClause = new StringBuilder();
                    // first suppresses the separator before the first accepted member only, so a
                    // skipped member leaves no stray comma. Example: sorts LastLoginDisplay
                    // ascending and AccountName descending give "LastLogin ASC, AccountName DESC".
                    var first = true;
                    foreach (var item in request.Sorts)
                    {
                        // Sort members are spliced directly into the ORDER BY text, so any member
                        // containing characters other than letters, digits and underscores is
                        // dropped rather than passed on.
                        if (!IsSafeSortMember(item.Member))
                        {
                            continue;
                        }
                        if (!first)
                        {
                            orderByClause.Append(", ");
                        }
                        var member = item.Member;
                        // These two grid columns are display forms; they are renamed to the stored
                        // columns they come from before being sent to the query.
                        if (member.Equals("LastLoginDisplay")) member = "LastLogin";
                        if (member.Equals("UserCategoryDisplay")) member = "UserCategory";
                        orderByClause.AppendFormat("{0} {1}", member, item.SortDirection == ListSortDirection.Ascending ? "ASC" : "DESC");
                        first = false;
                    }

                    var totalRows = 0;

                    using (PrxAccountDataManager dm = new PrxAccountDataManager())
                    {
                        // -1 stands for no category filter; the value is compared again in the
                        // in-memory filter further down, so it has to stay -1 whenever
                        // userCategory is absent.
                        int udUserCategory = -1;
                        byte? ucMOrigin = null;
                        byte? ucAccountType = null;

                        // Update the search values with escape characters
                        string escapeAccountName = ProxyUtils.EscapeInputStringQuery(accountName);
                        string escapeAccountAuthority =
                            ProxyUtils.EscapeInputStringQuery(accountAuthority);
                        // Empty search terms are sent to the data manager as null rather than as
                        // empty strings.
                        if (string.IsNullOrEmpty(escapeAccountName))
                        {
                            escapeAccountName = null;
                        }

                        if (string.IsNullOrEmpty(escapeAccountAuthority))
                        {
                            escapeAccountAuthority = null;
                        }


                        // Only a value from 0 up to USER_CATEGORY_SRV_ADMIN is passed to the
                        // query, as a byte in ucMOrigin; a value outside that range leaves
                        // ucMOrigin null.
                        if (!string.IsNullOrEmpty(userCategory) && int.TryParse(userCategory, out udUserCategory)
                            && udUserCategory >= 0
                            && udUserCategory <= (int)UserCategoryEnum.USER_CATEGORY_SRV_ADMIN)
                        {
                            ucMOrigin = (byte)udUserCategory;
                        }
                        // "2" means no account type filter; any other non-empty value must parse
                        // as a byte, and a non-numeric one makes byte.Parse throw into the general
                        // catch, which logs the user off.
                        if (!string.IsNullOrEmpty(accountType) && !accountType.Equals("2"))
                        {
                            ucAccountType = byte.Parse(accountType);
                        }

                        // Offset 0 and int.MaxValue rows fetch everything, because filtering
                        // happens afterwards in memory and paging must follow the filtering; the
                        // totalRows the query reports is therefore not what the grid receives.
                        var UserCategories = (List<UserCategoryData>)dm.GetUserCategoryData(escapeAccountName, null, null,
                            ucMOrigin, 0, int.MaxValue, orderByClause.ToString(), null,
                            out totalRows, GatewayUserTimeOffset, escapeAccountAuthority, ucAccountType, UserDateTimeFormat);
                        var UserCategoryList = new UserCategoryDataCollection();

                        // adminCount counts Admin rows across the whole fetched set, before any
                        // filter, and is what decides whether an Admin row may be edited or
                        // deleted.
                        var adminCount =
                            UserCategories.Where(p => p.UserCategory == UserCategoryEnum.USER_CATEGORY_ADMIN).Count();
                        // bShowEditDel is the same permission test that enables the Add button on
                        // the accounts page.
                        var bShowEditDel = GatewayContext.SecurityManager.CheckPermission(0x00200000, GatewayAccess.SettingMaxAccess);
                        // The logged-in user's groups are read once and serve as the lookup table
                        // for turning a single stored group id into a group name.
                        IEnumerable<UserGroup> grps = SessionUserGroupRepository.GetGroupsForUser(GenerateGroupSearchParams(), IsOperationModeHosted);
                        
                        foreach (UserCategoryData UserCategory in UserCategories)
                        {
                            UserCategory.IsOperationModeHosted = IsOperationModeHosted;
                            // For Imported, Tenant Admin and Server Admin rows, a single group id
                            // is resolved to its name, or an empty string when it is not among the
                            // user's groups, and several ids show as "Group(s)". GroupIdString
                            // must parse as a GUID, otherwise FormatException reaches the general
                            // catch.
                            if (UserCategory.UserCategory == UserCategoryEnum.USER_CATEGORY_IMPORTED ||
                                UserCategory.UserCategory == UserCategoryEnum.USER_CATEGORY_TENANT_ADMIN ||
                                UserCategory.UserCategory == UserCategoryEnum.USER_CATEGORY_SRV_ADMIN)
                            {
                                if (UserCategory.GroupIdsHash?.Count == 1)
                                {
                                    var found = grps.Where(p => p.GroupId == Guid.Parse(UserCategory.GroupIdString)).FirstOrDefault();
                                    UserCategory.GroupName = found?.GroupName ?? "";
                                }
                                else
                                {
                                    UserCategory.GroupName = "Group(s)";
                                }
                            }
                            else if (UserCategory.UserCategory == UserCategoryEnum.USER_CATEGORY_ALL_GROUPS)
                            {
                                // All Groups rows show "<all>", which the subscription filter
                                // below lets through when the filter text is Administration.
                                UserCategory.GroupName = "<all>";
                            }

                            // Only add TenantAdmin & SrvAdmin account for the user's subscription
                            if (!IsOperationModeHosted 
                                || (ProxyUserCategory != UserCategoryEnum.USER_CATEGORY_TENANT_ADMIN 
                                    && ProxyUserCategory != UserCategoryEnum.USER_CATEGORY_SRV_ADMIN) 
                                || string.Compare( UserCategory.GroupName, AccountSubscription, ignoreCase: true) == 0)
                            {
                                // Edit and delete follow one rule: the permission must be granted,
                                // and an Admin row is locked while it is the only Admin. Example:
                                // with adminCount 1 that Admin row gets false for both; with
                                // adminCount 2 both Admin rows follow bShowEditDel, and non-Admin
                                // rows always follow bShowEditDel.
                                UserCategory.EditPermission = bShowEditDel && 
                                    ((UserCategory.UserCategory == UserCategoryEnum.USER_CATEGORY_ADMIN && adminCount > 1) ||
                                     UserCategory.UserCategory != UserCategoryEnum.USER_CATEGORY_ADMIN);
                                UserCategory.DeletePermission = bShowEditDel &&
                                    ((UserCategory.UserCategory == UserCategoryEnum.USER_CATEGORY_ADMIN && adminCount > 1) ||
                                     UserCategory.UserCategory != UserCategoryEnum.USER_CATEGORY_ADMIN);

                                // C# binds && tighter than ||, so a row passes when no
                                // subscription filter is set, when its GroupName contains the
                                // filter ignoring case, or when it is an "<all>" row and the
                                // filter equals Administration. Example: filter "ten" keeps
                                // GroupName "Tenant1".
                                if (string.IsNullOrEmpty(subscription) 
                                    || UserCategory.GroupName.IndexOf(subscription, StringComparison.OrdinalIgnoreCase) >= 0
                                    || UserCategory.GroupName.EqualsNoCase("<all>") && subscription.EqualsNoCase("Administration"))
                                {
                                    // The category is checked again here against udUserCategory,
                                    // so rows of other categories are dropped even when the query
                                    // returned them.
                                    if (udUserCategory == -1 || udUserCategory == (int)UserCategory.UserCategory)
                                    {
                                        UserCategoryList.Add(UserCategory);
                                    }
                                }
                            }
                        }

                        // VisibleData starts as the filtered list in the order the query returned,
                        // and is replaced only when the grid sorts by exactly one of the two
                        // members below.
                        var VisibleData = (IEnumerable<UserCategoryData>)UserCategoryList;

                        // A single sort on AssignedTo or on UserCategoryDisplay is applied here
                        // over the filtered list instead of relying on the query order.
                        if ( request.Sorts.Count == 1 && request.Sorts[0].Member == "AssignedTo")
                        {
                            if (request.Sorts[0].SortDirection == System.ComponentModel.ListSortDirection.Descending)
                            {
                                VisibleData = UserCategoryList.OrderByDescending(acd => acd.AssignedTo).ToList();
                            }
                            else
                            {
                                VisibleData = UserCategoryList.OrderBy(acd => acd.AssignedTo).ToList();
                            }
                        }
                        else if (request.Sorts.Count == 1 && request.Sorts[0].Member == "UserCategoryDisplay")
                        {
                            if (request.Sorts[0].SortDirection == System.ComponentModel.ListSortDirection.Descending)
                            {
                                // Sorting on the concatenation makes AssignedTo break ties between
                                // rows with the same category text, for example "StandardAlpha"
                                // sorts before "StandardBeta".
                                VisibleData = UserCategoryList.OrderByDescending(acd => acd.UserCategoryDisplay + acd.AssignedTo).ToList();
                            }
                            else
                            {
                                VisibleData = UserCategoryList.OrderBy(acd => acd.UserCategoryDisplay + acd.AssignedTo).ToList();
                            }
                        }

                        // Total is the count after filtering and before paging. Example: Page 3
                        // with PageSize 20 skips 40 rows and takes up to 20; with 45 filtered rows
                        // that page holds 5 and Total is 45.
                        var totalRecords = UserCategoryList.Count;
                        VisibleData = VisibleData
                            .Skip((request.Page - 1) * request.PageSize)
                            .Take(request.PageSize)
                            .ToList();

                        ViewData["total"] = totalRecords;
                        
                        //pass the db objects to the grid for display
                        DataSourceResult result = new DataSourceResult
                        {
                            Data = VisibleData,
                            Total = totalRecords
                        };

                        // The JSON carries only the requested page of rows together with the
                        // filtered total the grid uses for its pager.
                        return Json(result, JsonRequestBehavior.AllowGet);
                    }
                }

                // Reached only when CheckInitialization returns false: the grid receives "logoff"
                // text and LogOffRedirectError carries the reason.
                LogManager.PrxLog.WriteWarning("AccountController::GetGatewayAccounts::GatewayDIsconnect");
                LogOffRedirectError = CheckInitializationFailedError();
                return GenerateContentResult("logoff");
            }
            catch (Proxy.PrxException.InvalidSessionStartException)
            {
                // InvalidSessionStartException is caught before the general handler, so it maps to
                // SERVERSESSIONERROR instead of the database or unexpected error.
                LogManager.PrxLog.WriteWarning("AccountController::GetGatewayAccounts::InvalidSessionStart");
                LogOffRedirectError = SERVERSESSIONERROR;
                return GenerateContentResult("logoff");
            }
            catch (Exception ex)
            {
                Proxy.Log.LogManager.PrxLog.WriteWarning("AccountController::GetGatewayAccounts");
                LogManager.PrxLog.WriteException(ex);
                // As in the other handlers, IsSqlException chooses between the database-connection
                // message and the generic one.
                LogOffRedirectError = IsSqlException(ex) ? DBCONNECTIONERROR : UNEXPECTEDERROR;
                return GenerateContentResult("logoff");
            }
        }

        #endregion

        #region GatewayAccountsGridExport
        /// <summary>
        /// Exports the accounts grid with the same filters as GetGatewayAccounts. All rows are
        /// fetched unsorted, CreateAccountExportRows applies the in-memory filters, and expPage 1
        /// trims the result to one page; the finished file is stored in session and a JSON link to
        /// it is returned.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult ExportGatewayAccounts(string accountName, string accountAuthority, string userCategory, string accountType,
            string subscription, int pageNum, int pageSize, string expType, string expMode, string expPage)
        {
            try
            {
                accountName = ProxyUtils.DecodeInput(accountName);
                accountAuthority = ProxyUtils.DecodeInput(accountAuthority);
                // All rows are requested because filtering happens in CreateAccountExportRows;
                // trimming to a page is done only after that.
                int iRowsToRetrieve = Int32.MaxValue;
                int iOffset = 0;
                bool onlyCurrentPage = false;
                int nExpPage = 0;
                // Only an expPage that parses to exactly 1 selects the current page; any other
                // value, including one that does not parse, exports every filtered row.
                if (Int32.TryParse(expPage, out nExpPage) && nExpPage == 1)
                {
                    onlyCurrentPage = true;
                }

                int totalRows = 0;

                using (PrxAccountDataManager dm = new PrxAccountDataManager())
                {
                    int udUserCategory = -1;
                    byte? ucMOrigin = null;
                    byte? ucAccountType = null;

                    // Search terms are escaped and, when empty, replaced by null, exactly as in
                    // the grid read so both see the same rows.
                    string escapeAccountName = ProxyUtils.EscapeInputStringQuery(accountName);
                    string escapeAccountAuthority =
                        ProxyUtils.EscapeInputStringQuery(accountAuthority);
                    if (string.IsNullOrEmpty(escapeAccountName))
                    {
                        escapeAccountName = null;
                    }

                    if (string.IsNullOrEmpty(escapeAccountAuthority))
                    {
                        escapeAccountAuthority = null;
                    }

                    // subscription is decoded here, before it is handed to the row builder, where
                    // it is matched against group names.
                    subscription = ProxyUtils.DecodeInput(subscription);


                    // Unlike the grid read, an All Groups filter is sent to the query as the
                    // Imported category; the exact All Groups match is then made in
                    // CreateAccountExportRows through udUserCategory.
                    if (!string.IsNullOrEmpty(userCategory) && int.TryParse(userCategory, out udUserCategory) && udUserCategory >= 0
                        && udUserCategory <= (int)UserCategoryEnum.USER_CATEGORY_SRV_ADMIN)
                    {
                        UserCategoryEnum eUserCategory = udUserCategory == (int)UserCategoryEnum.USER_CATEGORY_ALL_GROUPS ? UserCategoryEnum.USER_CATEGORY_IMPORTED : (UserCategoryEnum)udUserCategory;
                        ucMOrigin = (byte)eUserCategory;
                    }

                    // As in the grid read, "2" means no account type filter and a non-numeric
                    // value makes byte.Parse throw, which here returns a JSON error.
                    if (!string.IsNullOrEmpty(accountType) && !accountType.Equals("2"))
                    {
                        ucAccountType = byte.Parse(accountType);
                    }

                    UserCategoryDataCollection uaCol = dm.GetUserCategoryData(escapeAccountName, null, null,
                        ucMOrigin, iOffset, iRowsToRetrieve, null, null, out totalRows, GatewayUserTimeOffset,
                        escapeAccountAuthority, ucAccountType, UserDateTimeFormat);

                    // An empty query result throws SEARCHRETURNEDNOROWS, which the catch returns
                    // as a JSON error. The count is taken before the in-memory filters, so an
                    // export can still pass this check and contain only a header row.
                    if (uaCol.Count == 0)
                    {
                        throw new BrineLioException(SEARCHRETURNEDNOROWS);
                    }

                    // expMode and expType must both parse as integers; they are cast to ExportMode
                    // and ExportTo without range checks, and a failure in either is reported by
                    // the throws further down.
                    bool resultMode = Int32.TryParse(expMode, out var emvalue);
                    bool resultType = Int32.TryParse(expType, out var evalue);
                    if (resultMode && resultType)
                    {
                        List<ExpRow> expRowList =
                            CreateAccountExportRows(uaCol, udUserCategory, subscription, (ExportMode)emvalue,
                                (ExportTo)evalue);
                        // Row 0 is the header, so paging skips it first and then slices the data
                        // rows. Example: pageNum 2 and pageSize 50 keep the header plus data rows
                        // 51 to 100.
                        if (onlyCurrentPage && expRowList.Count > 1)
                        {
                            ExpRow headerRow = expRowList[0];
                            List<ExpRow> pageRows =
                                expRowList.Skip(1).Skip((pageNum - 1) * pageSize).Take(pageSize).ToList();
                            expRowList = new List<ExpRow> { headerRow };
                            expRowList.AddRange(pageRows);
                        }
                        string link = string.Empty;
                        // ExportTo.CSV selects CSV; every other parsed type value produces an
                        // Excel workbook.
                        if (evalue == (int)ExportTo.CSV)
                        { 
                            // Each export gets a fresh GUID key, so several exports in one session
                            // do not overwrite each other; the link carries that key as fileKey
                            // along with the content type and download name.
                            string guidKey = Guid.NewGuid().ToString();
                            link = Url.Action("GetExportedFile", new { fileKey = guidKey, fileType = "text/csv", fileName = "Accounts.csv" });
                            PrxContext.Current.HttpContext.Session[guidKey] = GenerateCSV(expRowList);
                        }
                        else
                        {
                            string guidKey = Guid.NewGuid().ToString();
                            link = Url.Action("GetExportedFile", new { fileKey = guidKey, fileType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", fileName = "Accounts.xlsx" });
                            PrxContext.Current.HttpContext.Session[guidKey] = GenerateExcel("accounts", expRowList);
                        }
                        // The client receives only the link, not the file content, which stays in
                        // session under the key.
                        return GenerateJsonFilePathResult(link);
                    }

                    if (!resultMode)
                    {
                        throw new Exception("Invalid export mode.");
                    }

                    if (!resultType)
                    {
                        throw new Exception("Invalid export type.");
                    }

                    throw new Exception("Unknown Error.");
                }
            }
            catch (Exception ex)
            {
                // Every failure, including invalid parameters and the no-rows case, comes back as
                // a JSON error rather than a logoff.
                LogManager.PrxLog.WriteWarning("AccountController::ExportGatewayAccounts");
                LogManager.PrxLog.WriteException(ex);
                return GenerateJsonResult(ex);
            }
        }

        /// <summary>
        /// Builds the header row and one row per account that passes the same group naming,
        /// hosted-mode and subscription rules as the grid read, limited to userCat unless it is -1.
        /// Full mode adds Account Id at the front and three code columns at the end.
        /// </summary>
        private List<ExpRow> CreateAccountExportRows(UserCategoryDataCollection uaCol, int userCat, string subscription,
            ExportMode expMode, ExportTo expTo)
        {
            List<ExpRow> expRowList = new List<ExpRow>();
            List<ExpCell> expCellList = null;

            expCellList = new List<ExpCell>();
            // Header cells and data cells are added under the same mode checks and in the same
            // order, so every data row lines up with the header.
            if (expMode == ExportMode.Full)
            {
                expCellList.Add(new ExpCell("Account Id"));
            }

            expCellList.Add(new ExpCell("Account Name"));
            expCellList.Add(new ExpCell("Account Authority"));
            expCellList.Add(new ExpCell("Account Type"));
            expCellList.Add(new ExpCell("Windows Type"));
            // The group column is titled Subscription in hosted mode and Assigned Group/Host
            // otherwise; the value written is AssignedToExp either way.
            expCellList.Add(new ExpCell(IsOperationModeHosted ? "Subscription" : "Assigned Group/Host"));

            if (expMode == ExportMode.Full)
            {
                expCellList.Add(new ExpCell("Account Type Code"));
                expCellList.Add(new ExpCell("Group Ids"));
                expCellList.Add(new ExpCell("Workstation Id"));
            }

            // The header row is always the first element of the list; the page trimming in
            // ExportGatewayAccounts relies on that.
            expRowList.Add(new ExpRow(expCellList));

            // The user's groups are read once here and used to name each row's single group.
            IEnumerable<UserGroup> grps = SessionUserGroupRepository.GetGroupsForUser(GenerateGroupSearchParams(), 
                IsOperationModeHosted);

            foreach (var UserCategory in (List<UserCategoryData>)uaCol)
            {
                UserCategory.IsOperationModeHosted = IsOperationModeHosted;
                // Group names are resolved exactly as in GetGatewayAccounts so the exported text
                // matches what the grid shows.
                if (UserCategory.UserCategory == UserCategoryEnum.USER_CATEGORY_IMPORTED ||
                    UserCategory.UserCategory == UserCategoryEnum.USER_CATEGORY_TENANT_ADMIN ||
                    UserCategory.UserCategory == UserCategoryEnum.USER_CATEGORY_SRV_ADMIN)
                {
                    if (UserCategory.GroupIdsHash?.Count == 1)
                    {
                        var found = grps.Where(p => p.GroupId == Guid.Parse(UserCategory.GroupIdString)).FirstOrDefault();
                        UserCategory.GroupName = found?.GroupName ?? "";
                    }
                    else
                    {
                        UserCategory.GroupName = "Group(s)";
                    }
                }
                else if (UserCategory.UserCategory == UserCategoryEnum.USER_CATEGORY_ALL_GROUPS)
                {
                    UserCategory.GroupName = "<all>";
                }

                // The hosted-mode rule matches the grid: outside hosted mode, or for a viewer who
                // is neither Tenant Admin nor Server Admin, every row passes; otherwise only rows
                // whose GroupName equals AccountSubscription ignoring case.
                if (!IsOperationModeHosted
                    || (ProxyUserCategory != UserCategoryEnum.USER_CATEGORY_TENANT_ADMIN
                       && ProxyUserCategory != UserCategoryEnum.USER_CATEGORY_SRV_ADMIN)
                    || string.Compare( UserCategory.GroupName, AccountSubscription, ignoreCase: true) == 0)
                {
                    // A row passes on an empty filter or when its GroupName contains the filter,
                    // compared ordinally and ignoring case.
                    if (string.IsNullOrEmpty(subscription)
                        || UserCategory.GroupName.IndexOf(subscription, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        // userCat -1 exports every category; any other value exports only rows
                        // whose category equals it.
                        if (userCat == -1 || userCat == (int)UserCategory.UserCategory)
                        {
                            expCellList = new List<ExpCell>();
                            if (expMode == ExportMode.Full)
                            {
                                // Full-mode cells are added at the same positions as the Full-mode
                                // header cells, so the columns stay aligned.
                                expCellList.Add(new ExpCell(UserCategory.IdentityId.ToString(), typeof(string), expTo));
                            }

                            expCellList.Add(new ExpCell(UserCategory.AccountName, typeof(string), expTo));
                            expCellList.Add(new ExpCell(UserCategory.AccountAuthority, typeof(string), expTo));
                            expCellList.Add(new ExpCell(UserCategory.UserCategoryDisplay, typeof(string), expTo));
                            expCellList.Add(new ExpCell(UserCategory.AccountTypeDislay, typeof(string), expTo));
                            expCellList.Add(new ExpCell(UserCategory.AssignedToExp, typeof(string), expTo));

                            if (expMode == ExportMode.Full)
                            {
                                // The category code is written as its integer value with an int
                                // cell type, next to the display text written earlier.
                                expCellList.Add(new ExpCell(((int)UserCategory.UserCategory).ToString(), typeof(int),
                                expTo));
                                // Group ids are joined with commas, and a null list gives an empty
                                // cell.
                                expCellList.Add(new ExpCell((UserCategory.GroupIds == null)
                                    ? string.Empty
                                    : string.Join(",", UserCategory.GroupIds), typeof(string), expTo));
                                // A null WorkstationId gives an empty cell instead of failing.
                                expCellList.Add(new ExpCell(UserCategory.WorkstationId?.ToString() ?? string.Empty, typeof(string), expTo));

                            }

                            expRowList.Add(new ExpRow(expCellList));
                        }
                    }
                }
            }

            return expRowList;
        }
        #endregion

        #region Create Edit Dialog
        /// <summary>
        /// Opens the import wizard. A positive identityId loads that account's record and starts it
        /// at step 2 with Previous disabled; zero or below builds a new record at step 1. Either
        /// record is stored in session under USERCATEGORYEDIT, which ProcessImportWizardStep and
        /// LoadImportWizardStep read back.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult GetUserAccountPopup(int identityId)
        {
            try
            {
                if (CheckInitialization(true))
                {
                    int totalRows = 0;

                    using (PrxAccountDataManager pDM = new PrxAccountDataManager())
                    {
                        UserCategoryData uaDetail = null;

                        if (identityId > 0)
                        {
                            // At most 10 rows are requested for the single identity and the first
                            // is taken; an empty result throws an index error, which the general
                            // catch shows in the error popup.
                            var uaCol = pDM.GetUserCategoryData(null, null, null, null, 0, 10, null,
                                identityId, out totalRows, GatewayUserTimeOffset, null, null, UserDateTimeFormat);
                            uaDetail = ((List<UserCategoryData>)uaCol)[0];
                            // An existing record starts at the category step with Previous
                            // disabled, so it cannot return to the account step where identity
                            // fields are entered.
                            uaDetail.StepNumber = 2;
                            uaDetail.IsNewRecord = false;
                            // "k-state-disabled" is the Kendo UI class for a disabled element; an
                            // empty string leaves the button enabled. The wizard states below use
                            // the same pair of values.
                            uaDetail.Previous = "k-state-disabled";
                            uaDetail.Next = string.Empty;
                            uaDetail.NextButtonText = "Next";
                            uaDetail.IsOperationModeHosted = IsOperationModeHosted;
                            // Group names for the loaded record are set with the same rules as the
                            // grid read, so the wizard shows the same text.
                            if (uaDetail.UserCategory == UserCategoryEnum.USER_CATEGORY_IMPORTED ||
                                uaDetail.UserCategory == UserCategoryEnum.USER_CATEGORY_TENANT_ADMIN ||
                                uaDetail.UserCategory == UserCategoryEnum.USER_CATEGORY_SRV_ADMIN)
                            {

                                if (uaDetail.GroupIdsHash?.Count == 1)
                                {
                                    // The user's groups are read here only when the record has
                                    // exactly one group id to name.
                                    var found = 
                                        SessionUserGroupRepository.GetGroupsForUser(GenerateGroupSearchParams(), IsOperationModeHosted)
                                        .Where(p => p.GroupId == Guid.Parse(uaDetail.GroupIdString)).FirstOrDefault();
                                    uaDetail.GroupName = found?.GroupName ?? "";
                                }
                                else
                                {
                                    uaDetail.GroupName = "Group(s)";
                                }
                            }
                            else if (uaDetail.UserCategory == UserCategoryEnum.USER_CATEGORY_ALL_GROUPS)
                            {
                                uaDetail.GroupName = "<all>";
                            }
                        }
                        else
                        {
                            // New records carry a NewAce preset to an allowed Windows user, taking
                            // the search domains and current domain from the session's directory
                            // searcher.
                            SessionDirectorySearcher searcher = GetSessionDirectorySearcher();

                            NewAce newAce = new NewAce();
                            newAce.AceType = AceType.AccessAllowed;
                            newAce.SearchDomains = searcher.SearchAccountDomains;
                            newAce.GatewayDomain = searcher.CurrentDomainName;
                            newAce.ObjectType = ProxyAccountType.PROXY_ACCOUNT_TYPE_WINDOWS_USER;
                            newAce.DisplayAce = false;
                            newAce.PrefixForUniqueId = string.Empty;

                            // IdentityId -1 marks a new record; ProcessImportWizardStep compares
                            // identityId with -1 to decide whether Previous stays enabled at the
                            // category step.
                            uaDetail = new UserCategoryData
                            {
                                IdentityId = -1,
                                IsNewRecord = true,
                                StepNumber = 1,
                                NewAceObject = newAce,
                                UserCategory = UserCategoryEnum.USER_CATEGORY_UNKNOWN,
                                AccountType = ProxyAccountType.PROXY_ACCOUNT_TYPE_WINDOWS_USER,
                                Previous = "k-state-disabled",
                                Next = "k-state-disabled",
                                NextButtonText = "Next"
                            };
                        }

                        // The record is stored before the view is returned, so the later wizard
                        // actions find it in session.
                        PrxContext.Current.HttpContext.Session["USERCATEGORYEDIT"] = uaDetail;

                        return PartialView("~/Views/Controls/Security/ImportUserWizard.ascx", uaDetail);
                    }
                }

                // When initialization fails the error popup is returned in logoff mode instead of
                // the wizard.
                LogManager.PrxLog.WriteWarning("AccountsController::GetUserAccountPopup::GatewayDisconnect");
                LogOffRedirectError = CheckInitializationFailedError();
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData
                                                                {
                                                                    ExceptionToReport = null,
                                                                    ViewMode = "logoff",
                                                                    Message = CheckInitializationFailedError()
                                                                });
            }
            catch (Proxy.PrxException.InvalidSessionStartException)
            {
                // A session that did not start properly gives the same logoff popup with
                // SERVERSESSIONERROR.
                LogManager.PrxLog.WriteWarning("AccountsController::GetUserAccountPopup::InvalidSessionStart");
                LogOffRedirectError = SERVERSESSIONERROR;
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData
                {
                    ExceptionToReport = null,
                    ViewMode = "logoff",
                    Message = SERVERSESSIONERROR
                });
            }
            catch (Exception ex)
            {
                // Other errors show the error popup with the exception and no logoff mode.
                LogManager.PrxLog.WriteWarning("AccountsController::GetUserAccountPopup");
                LogManager.PrxLog.WriteException(ex);
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx",
                    new ErrorData { ExceptionToReport = ex });
            }
        }
        #endregion

        #region New Dialog Actions
        /// <summary>
        /// Moves the import wizard one click forward or back. src is "next" or "previous" and step
        /// is the step being left; the session record receives the new step, button states and any
        /// entered values, then is written back. "next" on step 5 runs the privilege checks and
        /// saves through UpdateUserCategory. Every error is returned as JSON.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult ProcessImportWizardStep(string src, int identityId, string accountId, int step,
            string accountName, UserCategoryEnum accountCategory, string selectedGroups, string groupList, string hostId,
            string accountAuthority, ProxyAccountType accountType, string emailAddress, string displayName)
        {
            try
            {
                accountName = ProxyUtils.DecodeInput(accountName);
                accountAuthority = ProxyUtils.DecodeInput(accountAuthority);
                displayName = ProxyUtils.DecodeInput(displayName);
                hostId = ProxyUtils.DecodeInput(hostId);

                // accountId must pass ValidateUniqueId with the "gwy" prefix on every call, before
                // the session record is read.
                if ( !ProxyUtils.ValidateUniqueId(accountId, "gwy"))
                {
                    throw new BrineLioException($"Invalid accountId:{accountId} value passed.");
                }

                // The record must have been stored by GetUserAccountPopup; if the session holds
                // none, the next statement throws and the catch returns a JSON error.
                UserCategoryData uaEdit =
                    (UserCategoryData)PrxContext.Current.HttpContext.Session["USERCATEGORYEDIT"];

                uaEdit.IsOperationModeHosted = IsOperationModeHosted;

                int iCurrentStep = step;

                // A src other than "next" or "previous" changes nothing but still writes the
                // record back and returns success.
                if (src.Equals("next"))
                {
                    // Step 1 copies the account fields entered on the first page into the record
                    // and moves to the category step with both buttons enabled.
                    if (iCurrentStep == 1)
                    {
                        uaEdit.AccountName = accountName;
                        uaEdit.EmailAddress = emailAddress;
                        uaEdit.AccountAuthority = accountAuthority;
                        // displayName was already decoded above; when not empty it also goes
                        // through DecodeString before being stored. The save at step 5 uses the
                        // displayName argument, not this stored value.
                        uaEdit.DisplayName = string.IsNullOrEmpty(displayName) ? displayName : ProxyUtils.DecodeString(displayName);
                        uaEdit.AccountId = accountId;
                        uaEdit.AccountType = accountType;

                        uaEdit.StepNumber = 2;
                        uaEdit.Previous = string.Empty;
                        uaEdit.Next = string.Empty;
                        uaEdit.NextButtonText = "Next";
                    }
                    else if (iCurrentStep == 2)
                    {
                        // Step 2 branches on the chosen category: Admin and Server Admin go
                        // straight to the save step with group and host data cleared, Tenant Admin
                        // and Imported go to the groups step, Standard goes to the host step, and
                        // All Groups goes to step 5 with GroupName "<all>".
                        if (accountCategory == UserCategoryEnum.USER_CATEGORY_ADMIN)
                        {
                            uaEdit.UserCategory = UserCategoryEnum.USER_CATEGORY_ADMIN;
                            uaEdit.StepNumber = 5;
                            // Previous stays enabled at the save step only for a new record, which
                            // GetUserAccountPopup marks with identityId -1.
                            uaEdit.Previous = (identityId == -1) ? string.Empty : "k-state-disabled";
                            uaEdit.Next = string.Empty;
                            uaEdit.GroupIds = null;
                            uaEdit.StationName = string.Empty;
                            uaEdit.WorkstationId = null;
                            // The button text becomes Save because the next "next" click from step
                            // 5 performs the save.
                            uaEdit.NextButtonText = "Save";
                        }
                        else if (accountCategory == UserCategoryEnum.USER_CATEGORY_SVR_ADMIN)
                        {
                            uaEdit.UserCategory = UserCategoryEnum.USER_CATEGORY_SVR_ADMIN;
                            uaEdit.StepNumber = 5;
                            uaEdit.Previous = (identityId == -1) ? string.Empty : "k-state-disabled";
                            uaEdit.Next = string.Empty;
                            uaEdit.GroupIds = null;
                            uaEdit.StationName = string.Empty;
                            uaEdit.WorkstationId = null;
                            uaEdit.NextButtonText = "Save";
                        }
                        else if (accountCategory == UserCategoryEnum.USER_CATEGORY_TENANT_ADMIN)
                        {
                            uaEdit.UserCategory = UserCategoryEnum.USER_CATEGORY_TENANT_ADMIN;
                            uaEdit.StepNumber = 3;
                            // The group list is seeded from the record's current GroupIds, with
                            // the display mode given as a cast numeric value.
                            var gl = new GroupsList((GroupListDisplayMode)3, uaEdit.GroupIds, true);
                            uaEdit.GroupsList = gl;
                            uaEdit.WorkstationId = null;
                            uaEdit.StationName = string.Empty;
                            uaEdit.NextButtonText = "Next";
                            uaEdit.Previous = string.Empty;
                            uaEdit.Next = string.Empty;
                        }
                        else if (accountCategory == UserCategoryEnum.USER_CATEGORY_IMPORTED)
                        {
                            uaEdit.UserCategory = UserCategoryEnum.USER_CATEGORY_IMPORTED;
                            uaEdit.StepNumber = 3;
                            var gl = new GroupsList((GroupListDisplayMode)3, uaEdit.GroupIds, true);
                            uaEdit.GroupsList = gl;
                            uaEdit.WorkstationId = null;
                            uaEdit.StationName = string.Empty;
                            uaEdit.NextButtonText = "Next";
                            uaEdit.Previous = string.Empty;
                            uaEdit.Next = string.Empty;
                        }
                        else if (accountCategory == UserCategoryEnum.USER_CATEGORY_STANDARD)
                        {
                            // Standard is refused in hosted mode before anything on the record is
                            // changed.
                            if ( IsOperationModeHosted)
                            {
                                throw new BrineLioException("Please select either Adminstrative or Standard category.");
                            }
                            string stationName = string.Empty;
                            // A host already chosen at this step is looked up only to prefill
                            // StationName; an unknown GUID leaves it empty, while text that is not
                            // a GUID throws.
                            if ( !string.IsNullOrEmpty(hostId) )
                            {
                                if (Guid.TryParse(hostId, out Guid actualHostId))
                                {
                                    var hst = SessionUserHostRepository.GetHostById(actualHostId, ProxyUserCategory, GatewayUserTimeOffset,
                                        UserDateTimeFormat, ProxyTokenId);
                                    stationName = hst != null ? hst.StationName : string.Empty;
                                }
                                else
                                {
                                    throw new BrineLioException("Please select a valid Host name.");
                                }
                            }
                            uaEdit.UserCategory = UserCategoryEnum.USER_CATEGORY_STANDARD;
                            uaEdit.StepNumber = 4;
                            uaEdit.GroupIds = null;
                            uaEdit.StationName = stationName;
                            uaEdit.NextButtonText = "Next";
                            uaEdit.Previous = string.Empty;
                            uaEdit.Next = string.Empty;
                        }
                        else if (accountCategory == UserCategoryEnum.USER_CATEGORY_ALL_GROUPS)
                        {
                            uaEdit.UserCategory = UserCategoryEnum.USER_CATEGORY_ALL_GROUPS;
                            uaEdit.StepNumber = 5;
                            // All Groups also gets a group list, but its GroupName is fixed to
                            // "<all>" and the wizard goes to step 5 directly.
                            var gl = new GroupsList((GroupListDisplayMode)3, uaEdit.GroupIds, true);
                            uaEdit.GroupsList = gl;
                            uaEdit.GroupName = "<all>";
                            uaEdit.WorkstationId = null;
                            uaEdit.StationName = string.Empty;
                            uaEdit.NextButtonText = "Next";
                            uaEdit.Previous = string.Empty;
                            uaEdit.Next = string.Empty;
                        }
                    }
                    else if (iCurrentStep == 3)
                    {
                        // Step 3 stores the comma-separated selection. In hosted mode more than
                        // one group is refused, and with nothing selected the message depends on
                        // the mode.
                        if (!string.IsNullOrEmpty(selectedGroups))
                        {
                            uaEdit.GroupIds = selectedGroups.Split(',');
                            // The hosted-mode limit of one subscription group is checked after
                            // GroupIds has been assigned from the selection.
                            if (IsOperationModeHosted)
                            {
                                if (uaEdit.GroupIdsHash?.Count > 1)
                                {
                                    throw new BrineLioException("Please select exactly one subscription group.");
                                }
                            }
                            if (uaEdit.GroupIdsHash?.Count == 1)
                            {
                                // A single group is named from the user's groups, falling back to
                                // the raw selection text when it is not found; several groups show
                                // as "Group(s)".
                                var found = AllUserGroupsForLoggedInUser().Where(p => p.GroupId == Guid.Parse(uaEdit.GroupIdString)).FirstOrDefault();
                                uaEdit.GroupName = found?.GroupName ?? selectedGroups;
                            }
                            else
                            {
                                uaEdit.GroupName = "Group(s)";
                            }
                        }
                        else
                        {
                            if (IsOperationModeHosted)
                            {
                                throw new BrineLioException("Please select one subscription group.");
                            }
                            throw new BrineLioException("Please select at least one primary group.");
                        }

                        uaEdit.StepNumber = 5;
                        uaEdit.NextButtonText = "Save";
                        uaEdit.Previous = string.Empty;
                        uaEdit.Next = string.Empty;
                    }
                    else if (iCurrentStep == 4)
                    {
                        // Step 4 requires a host GUID that resolves to a persistent host; a
                        // transient host, an unknown GUID and text that is not a GUID each throw
                        // with a message for the user.
                        if (string.IsNullOrEmpty(hostId))
                        {
                            throw new BrineLioException("Please select a Host name.");
                        }

                        if (Guid.TryParse(hostId, out Guid actualHostId))
                        {
                            var hst = SessionUserHostRepository.GetHostById(actualHostId, ProxyUserCategory, GatewayUserTimeOffset,
                                UserDateTimeFormat, ProxyTokenId);

                            if (hst != null )
                            {
                                // Only a PERSISTENT host is stored as WorkstationId; StationName
                                // is assigned after this check, so a refused host leaves
                                // StationName as it was.
                                if (hst.Transience == TransienceValues.PERSISTENT)
                                {
                                    uaEdit.WorkstationId = hst.HostId;
                                }
                                else
                                {
                                    throw new BrineLioException("The selected Host cannot be assigned to a Personal account because it is transient. Transient Hosts include: Host on Demand, Host for RDS, and Host for Transient VDI.");
                                }
                                uaEdit.StationName = hst.StationName;
                            }
                            else
                            {
                                throw new BrineLioException("Please select a valid Host name.");
                            }
                        }
                        else
                        {
                            throw new BrineLioException("Please select a valid Host name.");

                        }

                        uaEdit.StepNumber = 5;
                        uaEdit.NextButtonText = "Save";
                        uaEdit.Previous = string.Empty;
                        uaEdit.Next = string.Empty;
                    }
                    else if (iCurrentStep == 5)
                    {
                        // Step 5 with "next" is the save. groupIds comes from the request, not the
                        // session record: All Groups uses the user's All Hosts group, Imported and
                        // Tenant Admin split groupList on commas, and other categories send none.
                        string[] groupIds = null;
                        if (accountCategory == UserCategoryEnum.USER_CATEGORY_ALL_GROUPS)
                        {
                            // FirstOrDefault gives null when the user has no group with
                            // IsGroupTypeAllHosts, and reading GroupId then throws into the catch.
                            var allGroup = AllUserGroupsForLoggedInUser().Where(p => p.IsGroupTypeAllHosts).FirstOrDefault();
                            groupIds = new string[] { allGroup.GroupId.ToString() };
                        }
                        else
                        {
                            switch (accountCategory)
                            {
                                case UserCategoryEnum.USER_CATEGORY_IMPORTED:
                                case UserCategoryEnum.USER_CATEGORY_TENANT_ADMIN:
                                    // groupList must be present for these two categories; a null
                                    // value makes Split throw, and the catch returns the error as
                                    // JSON.
                                    groupIds = groupList.Split(',');
                                    break;
                                default:
                                    groupIds = new string[0];
                                    break;
                            }   
                        }

                        // All privilege checks run before the data manager is created and any
                        // nonzero code throws, so a refused save writes nothing.
                        if (accountCategory == UserCategoryEnum.USER_CATEGORY_ADMIN ||
                            accountCategory == UserCategoryEnum.USER_CATEGORY_SVR_ADMIN)
                        {
                            ProcessPrivilegeCheckResult(
                                    CheckUserPrivileges(accountCategory, null, null), accountCategory, true);
                        }

                        // Security Check for primary selected group IDs
                        foreach (var groupId in groupIds)
                        {
                            // Each selected group is checked together with the host id; empty
                            // entries, such as those left by a trailing comma, are skipped.
                            if (!string.IsNullOrEmpty(groupId))
                            {
                                ProcessPrivilegeCheckResult(
                                    CheckUserPrivileges(accountCategory, groupId, hostId), accountCategory, true);
                            }
                        }

                        // Security Check for extra unselected group IDs
                        var extraGroupIds = new List<string>();
                        // Groups that were saved on the record but are not in its current
                        // GroupIdsHash are collected so their removal is checked as well. Example:
                        // saved A,B and selected B,C gives extra A, so A, B and C are all checked.
                        foreach (var groupId in uaEdit.SavedGroupIdsHash)
                        {
                            if (!uaEdit.GroupIdsHash.Contains(groupId))
                            {
                                extraGroupIds.Add(groupId);
                            }
                        }

                        foreach (var groupId in extraGroupIds)
                        {
                            if (!string.IsNullOrEmpty(groupId))
                            {
                                ProcessPrivilegeCheckResult(
                                    CheckUserPrivileges(accountCategory, groupId, hostId), accountCategory, true);
                            }
                        }

                        // Standard accounts are checked against the chosen host with no group.
                        if (accountCategory == UserCategoryEnum.USER_CATEGORY_STANDARD)
                        {
                            ProcessPrivilegeCheckResult(
                                CheckUserPrivileges(accountCategory, null, hostId), accountCategory, true);
                        }

                        using (PrxAccountDataManager pDM = new PrxAccountDataManager())
                        {
                            // Each category passes its own fixed set of six trailing numeric
                            // arguments to UpdateUserCategory, and Imported and All Groups share
                            // one set. The same call is made whether identityId names an existing
                            // account or -1.
                            if (accountCategory == UserCategoryEnum.USER_CATEGORY_ADMIN)
                            {
                                pDM.UpdateUserCategory(identityId, accountId, accountName, accountCategory, true,
                                    accountAuthority, accountType, groupIds, hostId, null, emailAddress, displayName,
                                    407551, 393244, 2146893823, 458759, 1540095, 458755);
                            }
                            else if (
                                accountCategory == UserCategoryEnum.USER_CATEGORY_SVR_ADMIN)
                            {
                                pDM.UpdateUserCategory(identityId, accountId, accountName, accountCategory, true,
                                    accountAuthority, accountType, groupIds, hostId, null, emailAddress, displayName,
                                    407551, 393244, 2146893823, 458759, 1, 65537);
                            }
                            else
                                   if (accountCategory == UserCategoryEnum.USER_CATEGORY_TENANT_ADMIN)
                            {
                                pDM.UpdateUserCategory(identityId, accountId, accountName, accountCategory, true,
                                    accountAuthority, accountType, groupIds, hostId, null, emailAddress, displayName,
                                    13311, 0, 15859724, 458759, 1081343, 3);
                            }
                            else if (accountCategory == UserCategoryEnum.USER_CATEGORY_IMPORTED ||
                                accountCategory == UserCategoryEnum.USER_CATEGORY_ALL_GROUPS)
                            {
                                pDM.UpdateUserCategory(identityId, accountId, accountName, accountCategory, true,
                                    accountAuthority, accountType, groupIds, hostId, null, emailAddress, displayName,
                                    1, 0, 0, 1, 1081343, 3);
                            }
                            else if (accountCategory == UserCategoryEnum.USER_CATEGORY_STANDARD)
                            {
                                pDM.UpdateUserCategory(identityId, accountId, accountName, accountCategory, true,
                                    accountAuthority, accountType, groupIds, hostId, null, emailAddress, displayName,
                                    1, 0, 0, 0, 1081343, 0);
                            }
                        }
                    }
                }
                else if (src.Equals("previous"))
                {
                    // Previous from step 5 returns to the step the category came from: 2 for
                    // Admin, Server Admin and All Groups, 3 for Tenant Admin and Imported, 4 for
                    // Standard.
                    if (iCurrentStep == 5)
                    {
                        if (accountCategory == UserCategoryEnum.USER_CATEGORY_ADMIN ||
                            accountCategory == UserCategoryEnum.USER_CATEGORY_SVR_ADMIN)
                        {
                            uaEdit.StepNumber = 2;
                            uaEdit.NextButtonText = "Next";
                            uaEdit.Previous = string.Empty;
                            uaEdit.Next = string.Empty;
                        }
                            else if (accountCategory == UserCategoryEnum.USER_CATEGORY_TENANT_ADMIN)
                        {
                            uaEdit.StepNumber = 3;
                            uaEdit.NextButtonText = "Next";
                            uaEdit.Previous = string.Empty;
                            uaEdit.Next = string.Empty;
                        }
                        else if (accountCategory == UserCategoryEnum.USER_CATEGORY_IMPORTED)
                        {
                            uaEdit.StepNumber = 3;
                            uaEdit.NextButtonText = "Next";
                            uaEdit.Previous = string.Empty;
                            uaEdit.Next = string.Empty;
                        }
                        else if (accountCategory == UserCategoryEnum.USER_CATEGORY_STANDARD)
                        {
                            uaEdit.StepNumber = 4;
                            uaEdit.NextButtonText = "Next";
                            uaEdit.Previous = string.Empty;
                            uaEdit.Next = string.Empty;
                        }
                        else if (accountCategory == UserCategoryEnum.USER_CATEGORY_ALL_GROUPS)
                        {
                            uaEdit.StepNumber = 2;
                            uaEdit.NextButtonText = "Next";
                            uaEdit.Previous = string.Empty;
                            uaEdit.Next = string.Empty;
                        }
                    }
                    else if (iCurrentStep == 4 || iCurrentStep == 3)
                    {
                        // From the groups step or the host step the wizard goes back to the
                        // category step.
                        uaEdit.StepNumber = 2;
                        uaEdit.NextButtonText = "Next";
                        uaEdit.Previous = (identityId == 0) ? string.Empty : "k-state-disabled";
                        uaEdit.Next = string.Empty;
                    }
                    else if (iCurrentStep == 2)
                    {
                        // From the category step it returns to the account step, where Previous is
                        // disabled because there is no earlier step.
                        uaEdit.StepNumber = 1;
                        uaEdit.NextButtonText = "Next";
                        uaEdit.Previous = "k-state-disabled";
                        uaEdit.Next = string.Empty;
                    }
                }

                // The updated record is written back so the next LoadImportWizardStep renders the
                // new step.
                PrxContext.Current.HttpContext.Session["USERCATEGORYEDIT"] = uaEdit;

                return JsonEmptyResult();
            }
            catch (Exception ex)
            {
                // The warning includes the step, account name and category, followed by the
                // exception, before the error is returned as JSON.
                LogManager.PrxLog.WriteWarning(
                    "AccountsController::ProcessImportWizardStep::Step: {0}, AccountName: {1}, AccountCategory: {2}",
                    step, accountName, accountCategory);
                LogManager.PrxLog.WriteException(ex);
                return GenerateJsonResult(ex);
            }
        }

        /// <summary>
        /// Turns a CheckUserPrivileges code into a BrineLioException that names the missing right.
        /// 0, negative codes and codes above 5 return without effect. isImport picks the verb in
        /// the message. AccountName here is the inherited controller property, not the account
        /// being imported or removed.
        /// </summary>
        private void ProcessPrivilegeCheckResult(int privilegeCheck, UserCategoryEnum accountCategory,
            bool isImport)
        {
            if (privilegeCheck > 0)
            {
                // Tenant Admin has no entry in this list, so a message about it carries an empty
                // category text.
                string accountCategoryString = string.Empty;

                if (accountCategory == UserCategoryEnum.USER_CATEGORY_ADMIN)
                {
                    accountCategoryString = "an Administrative User";
                }
                else if (accountCategory == UserCategoryEnum.USER_CATEGORY_SVR_ADMIN)
                {
                    accountCategoryString = "a Server Admin User";
                }
                else if (accountCategory == UserCategoryEnum.USER_CATEGORY_IMPORTED)
                {
                    accountCategoryString = "a Standard User";
                }
                else if (accountCategory == UserCategoryEnum.USER_CATEGORY_STANDARD)
                {
                    accountCategoryString = "a Personal User";
                }
                else if (accountCategory == UserCategoryEnum.USER_CATEGORY_ALL_GROUPS)
                {
                    accountCategoryString = "a Global User";
                }

                string importOrRemove = (isImport) ? " import " : " remove ";

                // Codes 1 to 5 each name one set of rights: gateway security, the Managed Hosts
                // group, the selected group, the selected workstation and gateway auto recording.
                // CheckUserPrivileges in this class returns 0 to 4 or -1.
                if (privilegeCheck == 1)
                {
                    throw new BrineLioException(AccountName +
                        " does not have the necessary permissions to " + importOrRemove +
                        accountCategoryString + ". The administrator doing the " + importOrRemove +
                        " must have security access rights to change the gateway security settings.");
                }

                if (privilegeCheck == 2)
                {
                    throw new BrineLioException(AccountName +
                        " does not have the necessary permissions to " + importOrRemove +
                        accountCategoryString + ". The administrator doing the " + importOrRemove +
                        " must have security access rights to change the 'Managed Hosts' group's security settings.");
                }

                if (privilegeCheck == 3)
                {
                    throw new BrineLioException(AccountName +
                        " does not have the necessary permissions to " + importOrRemove +
                        accountCategoryString + ". The administrator doing the " + importOrRemove +
                        " must have security access rights to change the selected group's security settings.");
                }

                if (privilegeCheck == 4)
                {
                    throw new BrineLioException(AccountName +
                        " does not have the necessary permissions to " + importOrRemove +
                        accountCategoryString + ". The administrator doing the " + importOrRemove +
                        " must have security access rights to change the selected workstation’s security settings.");
                }

                if (privilegeCheck == 5)
                {
                    throw new BrineLioException(AccountName +
                        " does not have the necessary permissions to " + importOrRemove +
                        accountCategoryString + ". The administrator doing the " + importOrRemove +
                        " must have security access rights to change the gateway auto recording settings.");
                }
            }
        }

        /// <summary>
        /// Renders the wizard partial from the session record maintained by GetUserAccountPopup and
        /// ProcessImportWizardStep. First, each item in the record's group list gets its name from
        /// the logged-in user's groups, or null when the user has no such group. A missing record
        /// or list leaves the loop with nothing to do.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult LoadImportWizardStep()
        {
            try
            {
                UserCategoryData uaEdit =
                    (UserCategoryData)PrxContext.Current.HttpContext.Session["USERCATEGORYEDIT"];
                // The groups step names the record's groups.
                var userGroups = AllUserGroupsForLoggedInUser();
                // The null-conditional chain with an empty collection fallback lets a missing
                // record or group list skip naming instead of throwing.
                foreach (GroupsListItem item in uaEdit?.GroupsList?.DisplayList ?? new GroupsListItemCollection())
                    item.GroupName = userGroups.FirstOrDefault(g => g.GroupId == item.GroupId)?.GroupName;

                return PartialView("~/Views/Controls/Security/ImportUserWizard.ascx", uaEdit);
            }
            catch (Exception ex)
            {
                // Failures come back as JSON without the logging the other wizard actions do.
                return GenerateJsonResult(ex);
            }
        }

        /// <summary>
        /// Clears the wizard record from session, so nothing of a cancelled edit is left for later
        /// actions.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult CancelImportWizardStep()
        {
            try
            {
                PrxContext.Current.HttpContext.Session["UserCategoryEdit"] = null;

                return JsonEmptyResult();
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteWarning("AccountController::CancelImportWizardStep");
                LogManager.PrxLog.WriteException(ex);
                return GenerateJsonResult(ex);
            }
        }

        /// <summary>
        /// Deletes an account's user category after the same kind of privilege checks as a save,
        /// with isImport false so the messages say remove. The record is reloaded from the database
        /// rather than taken from the wizard session, and when the lookup does not return exactly
        /// one row nothing is removed but an empty JSON success is still returned.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult RemoveUserAccount(int IdentityId)
        {
            try
            {
                using (PrxAccountDataManager pDM = new PrxAccountDataManager())
                {
                    LogManager.PrxLog.WriteDebug("Remove User Account {0}", IdentityId);

                    UserCategoryData uaCol = null;
                    int totalRows = 0;

                    // At most 10 rows are requested for the one identity; only a result of exactly
                    // one row goes on to the checks.
                    UserCategoryDataCollection uaColFull = pDM.GetUserCategoryData(null, null, null, null, 0, 10, null,
                        IdentityId, out totalRows, GatewayUserTimeOffset, null, null, UserDateTimeFormat);

                    if (uaColFull.Count == 1)
                    {
                        uaCol = ((List<UserCategoryData>)uaColFull)[0];

                        UserCategoryEnum userCategory = uaCol.UserCategory;

                        // Admin and Server Admin are checked at the gateway level first. Each
                        // saved group and the workstation are then checked under the record's
                        // category.
                        if (userCategory == UserCategoryEnum.USER_CATEGORY_ADMIN ||
                            userCategory == UserCategoryEnum.USER_CATEGORY_SVR_ADMIN)
                        {
                            ProcessPrivilegeCheckResult(
                                CheckUserPrivileges(userCategory, null, null), userCategory, false);
                        }

                        // Each stored group is checked under the record's category with no host;
                        // empty ids are skipped.
                        if (uaCol.SavedGroupIds != null)
                        {
                            foreach (var groupId in uaCol.SavedGroupIds)
                            {
                                if (!string.IsNullOrEmpty(groupId))
                                {
                                    ProcessPrivilegeCheckResult(
                                        CheckUserPrivileges(userCategory, groupId, null), userCategory, false);
                                }
                            }
                        }

                        // A stored workstation is checked by its id text; in CheckUserPrivileges
                        // only the Standard branch reads the host id.
                        if (uaCol.WorkstationId != null)
                        {
                            ProcessPrivilegeCheckResult(
                                CheckUserPrivileges(userCategory, null, uaCol.WorkstationId.ToString()), userCategory, false);
                        }

                        // Removal happens only after every check passed, since any refused check
                        // throws first.
                        pDM.RemoveUserCategory(IdentityId);
                    }

                    return JsonEmptyResult();
                }
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteWarning("AccountController::RemoveUserAccount");
                LogManager.PrxLog.WriteException(ex);
                // Privilege refusals and data errors both return the exception text as JSON.
                return GenerateJsonResult(ex);
            }
        }

        /// <summary>
        /// Returns the group picker popup, built from a GroupsList with display mode value 2 and no
        /// preselected ids.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult CategoryGroups()
        {
            try
            {
                if (CheckInitialization(true))
                {
                    GroupsList gl = new GroupsList((GroupListDisplayMode)2, string.Empty, true);

                    return PartialView("~/Views/Controls/Popups/UserCategoryGroup.ascx", gl);
                }

                // Failed initialization returns the error popup in logoff mode, with
                // LogOffRedirectError set to the same reason.
                LogManager.PrxLog.WriteWarning("AccountsController::CategoryGroups::GatewayDisconnect");
                LogOffRedirectError = CheckInitializationFailedError();
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData
                                                                {
                                                                    ExceptionToReport = null,
                                                                    ViewMode = "logoff",
                                                                    Message = CheckInitializationFailedError()
                                                                });
            }
            catch (Proxy.PrxException.InvalidSessionStartException)
            {
                LogManager.PrxLog.WriteWarning("AccountsController::CategoryGroups::InvalidSessionStart");
                LogOffRedirectError = SERVERSESSIONERROR;
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData
                {
                    ExceptionToReport = null,
                    ViewMode = "logoff",
                    Message = SERVERSESSIONERROR
                });
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteWarning("AccountsController::CategoryGroups");
                LogManager.PrxLog.WriteException(ex);
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx",
                    new ErrorData { ExceptionToReport = ex });
            }
        }
        #endregion

        /***************************************************/
        // NTUser methods
        /***************************************************/
        #region GatewayIdentities

        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult GatewayIdentities()
        {
            // Page action for the identities list, guarded the same way as GatewayAccounts:
            // gateway context, top-level access, role plus DisplayIdentitySubMenu, and no query
            // string.
            try
            {
                if (!CheckGatewayContext())
                {
                    return this.View("~/Views/Account/LogOn.aspx");
                }

                if (!SetTopLevelAccess())
                {
                    LogManager.PrxLog.WriteWarning("AccountsController::GatewayIdentities::GatewayDisconnect");
                    LogOffRedirectError = CheckInitializationFailedError();
                    return Redirect(LogOffUrl);
                }

                ProcessDisabledLinks();

                // Access needs both the role for this section and the identity submenu flag;
                // either failing logs off with ACCESSDENIED.
                if (!CheckUserAccessByRole("Section.Accounts.GatewayIdentities") 
                    || !DisplayIdentitySubMenu)
                {
                    LogOffRedirectError = ACCESSDENIED;
                    return Redirect(LogOffUrl);
                }

                if (Request.QueryString.Count > 0)
                {
                    // External parameters not valid for AccountController::GatewayIdentities.
                    return new HttpStatusCodeResult(HttpStatusCode.Forbidden,
                        "Forbidden: improper query string");
                }

                PrxContext.Current.HttpContext.Session
                    ["SECONDARYNAVIGATIONSECTIONID"] = "Section.Accounts.GatewayIdentities";
                ViewData["total"] = 0;
                // The search box calls the client-side function SearchAccounts and is labelled for
                // account or group names.
                ViewData["QuickSearchModel"] = new QuickSearch
                {
                    LabelClass = "detailWidth",
                    Width = 300,
                    ClickAction = "SearchAccounts()",
                    Hint = "Contains",
                    Label = "Account/Group Name",
                    DefaultValue = string.Empty,
                    DisplayAdvancedLink = true,
                    DisplayRequired = false,
                    ReSize = false
                };

                LogManager.PrxLog.WriteInfo("AccountsController.GatewayIdentities()");

                // The page starts with an empty grid, filled later by GetGatewayIdentities.
                return View("~/Views/Accounts/GatewayIdentities.aspx");
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteWarning("AccountsController::GatewayIdentities");
                LogManager.PrxLog.WriteException(ex);
                LogOffRedirectError = IsSqlException(ex) ? DBCONNECTIONERROR : UNEXPECTEDERROR;
                return Redirect(LogOffUrl);
            }
        }

        #region GatewayIdentitiesGrid
        /// <summary>
        /// Grid read for gateway identities. All matching accounts are fetched; in hosted mode each
        /// gets a Subscription text from its Imported-category record and, when a subscription
        /// filter is given, only matches are kept. A single Subscription sort and the paging are
        /// then applied in memory, with Total as the kept count.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult GetGatewayIdentities([DataSourceRequest] DataSourceRequest request,
            string accountName, string accountAuthority, string subscription)
        {
            try
            {
                if (CheckInitialization(true))
                {
                    //Form order by clause
                    var orderByClause = new StringBuilder();
                    var first = true;

                    // All three inputs are decoded before use; account name and authority are
                    // escaped afterwards.
                    accountName = ProxyUtils.DecodeInput(accountName);
                    accountAuthority = ProxyUtils.DecodeInput(accountAuthority);
                    subscription = ProxyUtils.DecodeInput(subscription);

                    foreach (var item in request.Sorts)
                    {
                        if (!IsSafeSortMember(item.Member))
                        {
                            continue;
                        }
                        if (!first)
                        {
                            orderByClause.Append(", ");
                        }
                        var member = item.Member;
                        // No column renaming happens here; members go through as written once they
                        // pass IsSafeSortMember.
                        orderByClause.AppendFormat("{0} {1}", member, item.SortDirection == ListSortDirection.Ascending ? "ASC" : "DESC");
                        first = false;
                    }

                    var totalRows = 0;

                    using (PrxAccountDataManager dm = new PrxAccountDataManager())
                    {
                        // Null lastLogin and lastLoginId leave those two query arguments unset.
                        DateTime? lastLogin = null;
                        int? lastLoginId = null;
                    
                        // Update the search values with escape characters
                        string escapeAccountName = ProxyUtils.EscapeInputStringQuery(accountName);
                        string escapeAccountAuthority =
                            ProxyUtils.EscapeInputStringQuery(accountAuthority);
                        if (string.IsNullOrEmpty(escapeAccountName))
                        {
                            escapeAccountName = null;
                        }

                        if (string.IsNullOrEmpty(escapeAccountAuthority))
                        {
                            escapeAccountAuthority = null;
                        }

                        // Offset 0 and int.MaxValue fetch every matching account, since the
                        // hosted-mode filter and paging are done in memory afterwards.
                        GatewayAccountCollection uaCol = dm.GetGatewayAccounts(escapeAccountName, escapeAccountAuthority,
                            null, 0, int.MaxValue, orderByClause.ToString(), lastLogin, lastLoginId,
                            out totalRows, GatewayUserTimeOffset, UserDateTimeFormat);

                        // grrid starts as the fetched collection; outside hosted mode it is
                        // returned unchanged.
                        var grrid = (GatewayAccountCollection)uaCol;

                        if ( IsOperationModeHosted)
                        {
                            // A non-empty filter replaces grrid with a new empty collection that
                            // the loop fills with matching accounts; with no filter grrid stays
                            // the fetched collection itself.
                            if (subscription?.Length > 0)
                            {
                                grrid = new GatewayAccountCollection();
                            }
                            // The user's groups are read once to turn a record's single group id
                            // into a subscription name.
                            IEnumerable<UserGroup> grps = SessionUserGroupRepository.GetGroupsForUser(GenerateGroupSearchParams(), IsOperationModeHosted);
                            // Imported-category user category records, up to 99999, are fetched
                            // once and matched to accounts by AccountId.
                            var ucmgrps = dm.GetUserCategoryData(null, null, null,
                                (byte)UserCategoryEnum.USER_CATEGORY_IMPORTED, 0, 99999, null, null, out var rows,
                                GatewayUserTimeOffset, null, null, UserDateTimeFormat);

                            foreach (var acc in (List<GatewayAccount>)uaCol)
                            {
                                var uaObj = ((List<UserCategoryData>)ucmgrps).Find(ua => ua.AccountId == acc.AccountId);
                                // Subscription text: empty when no record matches, the group's
                                // name for a single-group Imported or Tenant Admin record,
                                // "<deleted>" when that group is not among the user's groups,
                                // "<config error>" when the record has other than one group,
                                // "<all>" for All Groups, and empty otherwise.
                                if (uaObj == null)
                                {
                                    acc.Subscription = "";
                                }
                                else if (uaObj.UserCategory == UserCategoryEnum.USER_CATEGORY_IMPORTED ||
                                    uaObj.UserCategory == UserCategoryEnum.USER_CATEGORY_TENANT_ADMIN)
                                {
                                    if (uaObj?.GroupIdsHash?.Count == 1)
                                    {
                                        var found = grps.Where(p => p.GroupId == Guid.Parse(uaObj.GroupIdString)).FirstOrDefault();
                                        acc.Subscription = found?.GroupName ?? "<deleted>";
                                    }
                                    else
                                    {
                                        acc.Subscription = "<config error>";
                                    }
                                }
                                else if (uaObj.UserCategory == UserCategoryEnum.USER_CATEGORY_ALL_GROUPS)
                                {
                                    acc.Subscription = "<all>";
                                }
                                else
                                {
                                    acc.Subscription = "";
                                }

                                // An account is added when its Subscription contains the filter
                                // ignoring case, or when it is "<all>" and the filter equals
                                // Administration.
                                if ((subscription?.Length > 0 && acc.Subscription.IndexOf(subscription, StringComparison.OrdinalIgnoreCase) >= 0)
                                 || (acc.Subscription.Equals("<all>") && subscription.EqualsNoCase("Administration"))) 
                                {
                                    ((List<GatewayAccount>)grrid).Add(acc);
                                }
                            }
                        }

                        var VisibleData = (IEnumerable<GatewayAccount>)grrid;

                        // Subscription is filled in by this method, so a single sort on it is
                        // applied here in memory, and only in hosted mode.
                        if ( IsOperationModeHosted &&
                            request.Sorts.Count == 1 && request.Sorts[0].Member == "Subscription")
                        {
                            if (request.Sorts[0].SortDirection == System.ComponentModel.ListSortDirection.Descending)
                            {
                                VisibleData = grrid.OrderByDescending(acd => acd.Subscription).ToList();
                            }
                            else
                            {
                                VisibleData = grrid.OrderBy(acd => acd.Subscription).ToList();
                            }
                        }

                        // Total counts the kept accounts before paging; the page slice uses the
                        // same (Page - 1) * PageSize offset as the accounts grid.
                        var totalRecords = ((List<GatewayAccount>)grrid).Count;
                        VisibleData = VisibleData
                            .Skip((request.Page - 1) * request.PageSize)
                            .Take(request.PageSize)
                            .ToList();

                        ViewData["total"] = totalRecords;

                        //pass the db objects to the grid for display
                        DataSourceResult result = new DataSourceResult
                        {
                            Data = VisibleData,
                            Total = totalRecords
                        };

                        return Json(result, JsonRequestBehavior.AllowGet);
                    }
                }

                // When initialization fails the grid receives "logoff" text, with the reason left
                // in LogOffRedirectError.
                LogManager.PrxLog.WriteWarning("AccountController::GetGatewayIdentities::GatewayDisconnect");
                LogOffRedirectError = CheckInitializationFailedError();
                return GenerateContentResult("logoff");
            }
            catch (Proxy.PrxException.InvalidSessionStartException)
            {
                LogManager.PrxLog.WriteWarning("AccountController::GetGatewayIdentities::InvalidSessionStart");
                LogOffRedirectError = SERVERSESSIONERROR;
                return GenerateContentResult("logoff");
            }
            catch (Exception ex)
            {
                Proxy.Log.LogManager.PrxLog.WriteWarning("AccountController::GetGatewayIdentities");
                LogManager.PrxLog.WriteException(ex);
                LogOffRedirectError = IsSqlException(ex) ? DBCONNECTIONERROR : UNEXPECTEDERROR;
                return GenerateContentResult("logoff");
            }
        }

        #endregion

        #region GatewayAccountsGridExport
        /// <summary>
        /// Exports the identities list: it fetches every matching account, lets
        /// CreateIdentityExportRows compute Subscription and filter, optionally trims to one page,
        /// and stores a CSV or Excel result in session behind a GUID link.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult ExportGatewayIdentities(string accountName, string accountAuthority, string subscription,
            int pageNum, int pageSize, string expType, string expMode, string expPage)
        {
            try
            {
                accountName = ProxyUtils.DecodeInput(accountName);
                accountAuthority = ProxyUtils.DecodeInput(accountAuthority);
                subscription = ProxyUtils.DecodeInput(subscription);
                int iRowsToRetrieve = Int32.MaxValue;
                int iOffset = 0;
                bool onlyCurrentPage = false;
                int nExpPage = 0;
                // Only an expPage that parses to exactly 1 limits the export to the current page.
                if (Int32.TryParse(expPage, out nExpPage) && nExpPage == 1)
                {
                    onlyCurrentPage = true;
                }

                int totalRows = 0;

                using (PrxAccountDataManager dm = new PrxAccountDataManager())
                {
                    DateTime? lastLogin = null;
                    int? lastLoginId = null;

                    // Update the search values with escape characters
                    string escapeAccountName = ProxyUtils.EscapeInputStringQuery(accountName);
                    string escapeAccountAuthority = ProxyUtils.EscapeInputStringQuery(accountAuthority);
                    if (string.IsNullOrEmpty(escapeAccountName))
                    {
                        escapeAccountName = null;
                    }

                    if (string.IsNullOrEmpty(escapeAccountAuthority))
                    {
                        escapeAccountAuthority = null;
                    }

                    GatewayAccountCollection gaCol = dm.GetGatewayAccounts(escapeAccountName, 
                        escapeAccountAuthority, null, iOffset, iRowsToRetrieve, string.Empty, lastLogin, 
                        lastLoginId, out totalRows, GatewayUserTimeOffset, UserDateTimeFormat);

                    // An empty query result throws SEARCHRETURNEDNOROWS, which is returned as a
                    // JSON error.
                    if (gaCol.Count == 0)
                    {
                        throw new BrineLioException(SEARCHRETURNEDNOROWS);
                    }


                    bool resultMode = Int32.TryParse(expMode, out int emvalue);
                    bool resultType = Int32.TryParse(expType, out int evalue);
                    if (resultMode && resultType)
                    {
                        List<ExpRow> expRowList = CreateIdentityExportRows(dm, gaCol, subscription,
                            (ExportMode)emvalue, (ExportTo)evalue);
                        // The header is kept and the data rows are sliced. Example: pageNum 1 and
                        // pageSize 25 keep the header plus data rows 1 to 25.
                        if (onlyCurrentPage && expRowList.Count > 1)
                        {
                            ExpRow headerRow = expRowList[0];
                            List<ExpRow> pageRows = 
                                expRowList.Skip(1).Skip((pageNum - 1) * pageSize).Take(pageSize).ToList();
                            expRowList = new List<ExpRow> { headerRow };
                            expRowList.AddRange(pageRows);
                        }
                        string link = string.Empty;
                        // ExportTo.CSV gives a CSV file; any other parsed type gives an Excel
                        // workbook.
                        if (evalue == (int)ExportTo.CSV)
                        {
                            string guidKey = Guid.NewGuid().ToString();
                            link = Url.Action("GetExportedFile", new { fileKey = guidKey, fileType = "text/csv", fileName = "GatewayAccounts.csv" });
                            PrxContext.Current.HttpContext.Session[guidKey] = GenerateCSV(expRowList);
                        }
                        else
                        {
                            string guidKey = Guid.NewGuid().ToString();
                            link = Url.Action("GetExportedFile", new { fileKey = guidKey, fileType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", fileName = "GatewayAccounts.xlsx" });
                            PrxContext.Current.HttpContext.Session[guidKey] = GenerateExcel("gatewayaccounts", expRowList);
                        }
                        return GenerateJsonFilePathResult(link);
                    }

                    if (!resultMode)
                    {
                        throw new Exception("Invalid export mode.");
                    }

                    if (!resultType)
                    {
                        throw new Exception("Invalid export type.");
                    }

                    throw new Exception("Unknown Error.");
                }
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteWarning("AccountController::ExportGatewayIdentities");
                LogManager.PrxLog.WriteException(ex);
                // All failures come back as a JSON error instead of a logoff.
                return GenerateJsonResult(ex);
            }
        }
        
        /// <summary>
        /// Builds the identity export rows. The Subscription column appears only in hosted mode,
        /// and Full mode adds Identity Id first plus five detail columns last. In hosted mode each
        /// account's Subscription is derived with the same rules as GetGatewayIdentities before the
        /// filter is applied.
        /// </summary>
        private List<ExpRow> CreateIdentityExportRows(PrxAccountDataManager pDM, 
            GatewayAccountCollection uaCol, string subscription, ExportMode expMode, ExportTo expTo)
        {
            List<ExpRow> expRowList = new List<ExpRow>();
            List<ExpCell> expCellList = null;

            expCellList = new List<ExpCell>();
            if (expMode == ExportMode.Full)
            {
                expCellList.Add(new ExpCell("Identity Id"));
            }

            expCellList.Add(new ExpCell("Account Name"));
            expCellList.Add(new ExpCell("Account Authority"));
            expCellList.Add(new ExpCell("Account Id"));
            if ( IsOperationModeHosted )
            {
                expCellList.Add(new ExpCell("Subscription"));
            }

            if (expMode == ExportMode.Full)
            {
                expCellList.Add(new ExpCell("Account Type Code"));
                expCellList.Add(new ExpCell("Account Type"));
                expCellList.Add(new ExpCell("Display Name"));
                expCellList.Add(new ExpCell("Email Address"));
                expCellList.Add(new ExpCell("Last Login"));
            }

            expRowList.Add(new ExpRow(expCellList));

            IEnumerable<UserGroup> grps = null;
            UserCategoryDataCollection ucmgrps = null;
            // The group list and the category records are loaded only in hosted mode, the only
            // mode in which the loop reads them.
            if (IsOperationModeHosted)
            {
                grps = SessionUserGroupRepository.GetGroupsForUser(GenerateGroupSearchParams(), IsOperationModeHosted);
                ucmgrps = pDM.GetUserCategoryData(null, null, null,
                    (byte)UserCategoryEnum.USER_CATEGORY_IMPORTED, 0, 99999, null, null, out var rows,
                    GatewayUserTimeOffset, null, null, UserDateTimeFormat);
            }
            foreach (var userAccount in (List<GatewayAccount>)uaCol) 
            {
                if (IsOperationModeHosted)
                {
                    // The account is matched to its category record by AccountId, as in the grid
                    // read.
                    var uaObj = ((List<UserCategoryData>)ucmgrps).Find(ua => ua.AccountId == userAccount.AccountId);
                    if (uaObj == null)
                    {
                        userAccount.Subscription = "";
                    }
                    else if (uaObj.UserCategory == UserCategoryEnum.USER_CATEGORY_IMPORTED ||
                        uaObj.UserCategory == UserCategoryEnum.USER_CATEGORY_TENANT_ADMIN)
                    {
                        if (uaObj?.GroupIdsHash?.Count == 1)
                        {
                            var found = grps.Where(p => p.GroupId == Guid.Parse(uaObj.GroupIdString)).FirstOrDefault();
                            userAccount.Subscription = found?.GroupName ?? "<deleted>";
                        }
                        else
                        {
                            userAccount.Subscription = "<config error>";
                        }
                    }
                    else if (uaObj.UserCategory == UserCategoryEnum.USER_CATEGORY_ALL_GROUPS)
                    {
                        userAccount.Subscription = "<all>";
                    }
                    else
                    {
                        userAccount.Subscription = "";
                    }
                }

                // An empty subscription keeps every account; otherwise Subscription must contain
                // the filter, compared ordinally and ignoring case.
                if (string.IsNullOrEmpty(subscription)
                    || userAccount.Subscription.IndexOf(subscription, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    expCellList = new List<ExpCell>();
                    if (expMode == ExportMode.Full)
                    {
                        // IdentityId and the account type code are written as int cells, and every
                        // other value as a string cell.
                        expCellList.Add(new ExpCell(userAccount.IdentityId.ToString(), typeof(int), expTo));
                    }

                    expCellList.Add(new ExpCell(userAccount.AccountName, typeof(string), expTo));
                    expCellList.Add(new ExpCell(userAccount.AccountAuthority, typeof(string), expTo));
                    expCellList.Add(new ExpCell(userAccount.AccountId, typeof(string), expTo));
                    if (IsOperationModeHosted)
                    {
                        expCellList.Add(new ExpCell(userAccount.Subscription, typeof(string), expTo));
                    }

                    if (expMode == ExportMode.Full)
                    {
                        expCellList.Add(new ExpCell(((int)userAccount.AccountType).ToString(), typeof(int), expTo));
                        expCellList.Add(new ExpCell(userAccount.AccountTypeString, typeof(string), expTo));
                        expCellList.Add(new ExpCell(userAccount.DisplayName, typeof(string), expTo));
                        expCellList.Add(new ExpCell(userAccount.EmailAddress, typeof(string), expTo));
                        expCellList.Add(new ExpCell(userAccount.LastLoginDisplay, typeof(string), expTo));
                    }

                    expRowList.Add(new ExpRow(expCellList));
                }
            }

            return expRowList;
        }
        #endregion
        #region GatewayAccountsDetails
        /// <summary>
        /// Shows one account's details popup. identityId is passed to GetGatewayAccounts with at
        /// most 10 rows; only an exact single match builds the eight name and value items, ordered
        /// by SettingSortOrder 1 to 8, and any other count returns empty JSON.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult AccountDetails(int identityId)
        {
            try
            {
                if (CheckInitialization(true))
                {
                    int totalRows = 0;

                    using (PrxAccountDataManager pDM = new PrxAccountDataManager())
                    {
                        DateTime? lastLogin = null;

                        GatewayAccountCollection uaCol = pDM.GetGatewayAccounts(null, null, null,
                            0, 10, string.Empty, lastLogin, identityId, out totalRows, GatewayUserTimeOffset,
                            UserDateTimeFormat);

                        if (uaCol.Count == 1)
                        {
                            // An empty BtnDisplay is set on the detail model before the items are
                            // added.
                            DetailDisplay detailDisplay = new DetailDisplay();
                            detailDisplay.BtnDisplay = string.Empty;
                            var detailItemCol = new DetailDisplayItemCollection();

                            detailItemCol.Add(new DetailDisplayItem
                            {
                                SettingDescription = "Identity Id",
                                SettingValue = ((List<GatewayAccount>)uaCol)[0].IdentityId.ToString(),
                                SettingSortOrder = 1
                            });

                            detailItemCol.Add(new DetailDisplayItem
                            {
                                SettingDescription = "Account Name",
                                SettingValue = ((List<GatewayAccount>)uaCol)[0].AccountName,
                                SettingSortOrder = 2
                            });

                            detailItemCol.Add(new DetailDisplayItem
                            {
                                SettingDescription = "Account Authority",
                                SettingValue = ((List<GatewayAccount>)uaCol)[0].AccountAuthority,
                                SettingSortOrder = 3
                            });

                            detailItemCol.Add(new DetailDisplayItem
                            {
                                SettingDescription = "Display Name",
                                SettingValue = ((List<GatewayAccount>)uaCol)[0].DisplayName,
                                SettingSortOrder = 4
                            });

                            detailItemCol.Add(new DetailDisplayItem
                            {
                                SettingDescription = "Email Address",
                                SettingValue = ((List<GatewayAccount>)uaCol)[0].EmailAddress,
                                SettingSortOrder = 5
                            });

                            detailItemCol.Add(new DetailDisplayItem
                            {
                                SettingDescription = "Account Id",
                                SettingValue = ((List<GatewayAccount>)uaCol)[0].AccountId,
                                SettingSortOrder = 6
                            });

                            detailItemCol.Add(new DetailDisplayItem
                            {
                                SettingDescription = "Account Type",
                                SettingValue = ((List<GatewayAccount>)uaCol)[0].AccountTypeString,
                                SettingSortOrder = 7
                            });

                            detailItemCol.Add(new DetailDisplayItem
                            {
                                SettingDescription = "Last Login",
                                SettingValue = ((List<GatewayAccount>)uaCol)[0].LastLoginDisplay,
                                SettingSortOrder = 8
                            });

                            detailDisplay.Items = detailItemCol;

                            return PartialView("~/Views/Controls/Popups/DetailDisplay.ascx", detailDisplay);
                        }

                        return JsonEmptyResult();
                    }
                }
                // Failed initialization returns the error popup in logoff mode.
                LogManager.PrxLog.WriteWarning("AccountsController::AccountDetails::GatewayDisconnect");
                LogOffRedirectError = CheckInitializationFailedError();
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData
                                                                {
                                                                    ExceptionToReport = null,
                                                                    ViewMode = "logoff",
                                                                    Message = CheckInitializationFailedError()
                                                                });
            }
            catch (Proxy.PrxException.InvalidSessionStartException)
            {
                // A session that did not start properly gives the logoff popup with
                // SERVERSESSIONERROR.
                LogManager.PrxLog.WriteWarning("AccountsController::AccountDetails::InvalidSessionStart");
                LogOffRedirectError = SERVERSESSIONERROR;
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData
                {
                    ExceptionToReport = null,
                    ViewMode = "logoff",
                    Message = SERVERSESSIONERROR
                });
            }
        }
        #endregion

        /// <summary>
        /// Autocomplete for gateway accounts, returning AccountId as value and AccountName as text.
        /// The text is escaped for the query, and on failure the caller receives "logoff" text with
        /// the reason in LogOffRedirectError.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult SearchGatewayAccountByName(string text)
        {
            try
            {
                using (PrxAccountDataManager dm = new PrxAccountDataManager())
                {

                    GatewayAccountCollection uaCol =
                        dm.GetGatewayAccountByName(ProxyUtils.EscapeInputStringQuery(text));
                    return new JsonResult
                    {
                        Data = new SelectList(uaCol, "AccountId", "AccountName"),
                        JsonRequestBehavior = JsonRequestBehavior.AllowGet
                    };
                }
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteWarning("AccountsController::SearchGatewayAccountByName");
                LogManager.PrxLog.WriteException(ex);
                LogOffRedirectError = IsSqlException(ex) ? DBCONNECTIONERROR : UNEXPECTEDERROR;
                return GenerateContentResult("logoff");
            }
        }
        #endregion

        /***************************************************/
        // GatewaySecurity methods
        /***************************************************/
        #region GatewaySecurity Methods
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult GatewaySecurity()
        {
            // Page action for gateway security, guarded like the other pages by gateway context,
            // top-level access, role plus DisplaySecuritySubMenu and the empty query string rule.
            try
            {
                if (!CheckGatewayContext())
                {
                    return this.View("~/Views/Account/LogOn.aspx");
                }

                if (!SetTopLevelAccess())
                {
                    LogManager.PrxLog.WriteWarning("ConfigurationController::GatewaySecurity::GatewayDisconnect");
                    LogOffRedirectError = CheckInitializationFailedError();
                    return Redirect(LogOffUrl);
                }

                ProcessDisabledLinks();

                if (!CheckUserAccessByRole("Section.Accounts.GatewaySecurity") 
                    || !DisplaySecuritySubMenu)
                {
                    LogOffRedirectError = ACCESSDENIED;
                    return Redirect(LogOffUrl);
                }

                if (Request.QueryString.Count > 0)
                {
                    // External parameters not valid for SecurityController::GatewaySecurity.
                    return new HttpStatusCodeResult(HttpStatusCode.Forbidden,
                        "Forbidden: improper query string");
                }

                PrxContext.Current.HttpContext.Session["SECONDARYNAVIGATIONSECTIONID"] = "Section.Accounts.GatewaySecurity";
                LogManager.PrxLog.WriteInfo("SecurityController.GatewaySecurity()");
                // The view receives an empty dictionary as its model; the grid rows come later
                // from GetGatewaySecurity.
                Dictionary<string, ProxyGatewaySecurity> dict = new Dictionary<string, ProxyGatewaySecurity>();
                // The Add button is enabled only when ExtractEditPermissions returns true.
                ViewData["AddGatewayAcePermission"] = (ExtractEditPermissions()) ? string.Empty : "disabled";
                return View("GatewaySecurity", dict);
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteWarning("AccountsController::GatewaySecurity");
                LogManager.PrxLog.WriteException(ex);
                // Every failure here logs off with UNEXPECTEDERROR; no database-error distinction
                // is made.
                LogOffRedirectError = UNEXPECTEDERROR;
                return Redirect(LogOffUrl);
            }
        }
        #endregion

        #region GatewaySecurityGrid
        /// <summary>
        /// Grid read for gateway-level access entries. Sorting and paging are done by the
        /// repository. Each row's rights columns are masked by what the current user may read, and
        /// its edit and delete flags come from what the user may write.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult GetGatewaySecurity([DataSourceRequest] DataSourceRequest request)
        {
            try
            {
                if (CheckInitialization(true))
                {
                    //Form order by clause
                    var orderByClause = new StringBuilder();
                    var first = true;
                    foreach (var item in request.Sorts)
                    {
                        if (!IsSafeSortMember(item.Member))
                        {
                            continue;
                        }
                        if (!first)
                        {
                            orderByClause.Append(", ");
                        }

                        var member = item.Member;
                        // Rights display columns are renamed to mask column names before being
                        // placed in the ORDER BY text.
                        if (member.Equals("DataRightsDisplay"))
                        {
                            member = "DataServicesAccessMask";
                        }

                        if (member.Equals("SettingRightsDisplay"))
                        {
                            member = "OperationsAccessMask";
                        }
                        
                        if (member.Equals("OperationRightsDisplay"))
                        {
                            member = "SettingsAccessMask";
                        }

                        orderByClause.AppendFormat("{0} {1}", member, item.SortDirection == ListSortDirection.Ascending ? "ASC" : "DESC");
                        first = false;
                    }

                    LogManager.PrxLog.WriteInfo("GetGatewaySecurity BEGIN ");

                    // vd, vs and vo are the user's READ_DAC checks on the data, settings and
                    // operations masks; ed, es and eo are the WRITE_DAC checks. They are computed
                    // once per request and applied to every row.
                    var gwMax = GatewayAccess;
                    var vd = GatewayContext.SecurityManager.CheckPermission(READ_DAC, gwMax.DataMaxAccess);
                    var vs = GatewayContext.SecurityManager.CheckPermission(READ_DAC, gwMax.SettingMaxAccess);
                    var vo = GatewayContext.SecurityManager.CheckPermission(READ_DAC, gwMax.OperationMaxAccess);

                    var ed = GatewayContext.SecurityManager.CheckPermission(WRITE_DAC, gwMax.DataMaxAccess);
                    var es = GatewayContext.SecurityManager.CheckPermission(WRITE_DAC, gwMax.SettingMaxAccess);
                    var eo = GatewayContext.SecurityManager.CheckPermission(WRITE_DAC, gwMax.OperationMaxAccess);

                    var totalRows = 0;
                    // The repository receives Page - 1, the page size, the sort text and the
                    // browser locale, and the totalRows it reports becomes the grid's Total.
                    var gsCol = SessionConfigurationRepository.GetGatewaySecurity(request.Page - 1, request.PageSize,
                        orderByClause.ToString(), BrowserLocale(), out totalRows);

                    var gsViewCol = new List<GatewaySecurityView>();
                    foreach (var gsItem in (List<ProxyGatewaySecurity>)gsCol)
                    {
                        gsItem.ViewDataPermissions = vd;
                        gsItem.ViewSettingsPermissions = vs;
                        gsItem.ViewOperationPermissions = vo;

                        // An unreadable category has its display text replaced by IDS_PERM_DENIED
                        // and its rights cleared, so neither reaches the client.
                        if ( !vd )
                        {
                            gsItem.DataRightsDisplay = IDS_PERM_DENIED;
                            gsItem.DataRights = null;
                        }

                        if (!vs)
                        {
                            gsItem.SettingRightsDisplay = IDS_PERM_DENIED;
                            gsItem.SettingsRights = null;
                        }

                        if (!vo)
                        {
                            gsItem.OperationRightsDisplay = IDS_PERM_DENIED;
                            gsItem.OperationRights = null;
                        }

                        // An empty display becomes IDS_NONE when readable and IDS_PERM_DENIED
                        // otherwise. Read is granted if any category is readable, Edit if any is
                        // writable, and Delete only when all three are writable; for example write
                        // on data and settings but not operations allows edit but not delete.
                        gsViewCol.Add(new GatewaySecurityView
                        {
                            UniqueId = gsItem.UniqueId,
                            IdentityId = gsItem.IdentityId,
                            AccountId = gsItem.AccountId,
                            AccountName = gsItem.AccountName,
                            AceTypeText = gsItem.AceTypeText,
                            IsInherited = false,
                            ParentId = null,
                            ParentName = null,
                            DataRightsDisplay = (string.IsNullOrEmpty(gsItem.DataRightsDisplay)) ? 
                                ((vd) ? IDS_NONE : IDS_PERM_DENIED) : gsItem.DataRightsDisplay,
                            SettingRightsDisplay = (string.IsNullOrEmpty(gsItem.SettingRightsDisplay)) ? 
                                ((vs) ? IDS_NONE : IDS_PERM_DENIED) : gsItem.SettingRightsDisplay,
                            OperationRightsDisplay = (string.IsNullOrEmpty(gsItem.OperationRightsDisplay)) ? 
                                ((vo) ? IDS_NONE : IDS_PERM_DENIED) : gsItem.OperationRightsDisplay,
                            ReadPermission = vd || vs || vo,
                            EditPermission = ed || es || eo,
                            DeletePermission = ed && es && eo,
                            AccountType = gsItem.AccountType,
                            AccountImage = (gsItem.AccountType == ProxyAccountType.PROXY_ACCOUNT_TYPE_WINDOWS_USER) ? 
                                "windows-user" : "windows-group"
                        });
                    }

                    LogManager.PrxLog.WriteInfo("GetGatewaySecurity END");

                    DataSourceResult result = new DataSourceResult
                    {
                        Data = gsViewCol,
                        Total = totalRows
                    };

                    return Json(result, JsonRequestBehavior.AllowGet);
                }

                LogManager.PrxLog.WriteWarning("AccountsController::GetGatewaySecurity::GatewayDisconnect");
                LogOffRedirectError = CheckInitializationFailedError();
                // On initialization failure the grid gets a logoff content result carrying the
                // same error text as LogOffRedirectError.
                return GenerateContentResultLogoff(CheckInitializationFailedError());
            }
            catch (Proxy.PrxException.InvalidSessionStartException)
            {
                LogManager.PrxLog.WriteWarning("AccountsController::GetGatewaySecurity::InvalidSessionStart");
                LogOffRedirectError = SERVERSESSIONERROR;
                return GenerateContentResultLogoff(SERVERSESSIONERROR);
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteWarning("AccountsController::GetGatewaySecurity");
                LogManager.PrxLog.WriteException(ex);
                // Other errors are returned as content built from the exception, without a logoff.
                return GenerateContentResult(ex);
            }
        }
        #endregion

        #region GatewaySecurityGridExport
        /// <summary>
        /// Exports gateway security entries. Unlike the account exports, paging is left to the
        /// repository: expPage 1 asks for pageSize rows at pageNum - 1, otherwise up to 999999 rows
        /// from 0. No sort is sent, and an empty result is exported as a header-only file.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult ExportGatewaySecurity(int pageNum, int pageSize, string expType, string expMode, string expPage)
        {
            try
            {
                int iRowsToRetrieve = 999999;
                int iOffset = 0;
                int nExpPage = 0;
                // Example: pageNum 3 with pageSize 20 requests 20 rows with offset 2, the same
                // Page - 1 form the grid read sends.
                if (Int32.TryParse(expPage, out nExpPage) && nExpPage == 1)
                {
                    iRowsToRetrieve = pageSize;
                    iOffset = pageNum - 1;
                }

                int totalRows = 0;
                var gsCol = SessionConfigurationRepository.GetGatewaySecurity(iOffset, iRowsToRetrieve,
                    null, BrowserLocale(), out totalRows);


                bool resultMode = Int32.TryParse(expMode, out int emvalue);
                bool resultType = Int32.TryParse(expType, out int evalue);
                if (resultMode && resultType)
                {
                    string link = string.Empty;
                    // The export rows are built inside the chosen branch, so only one format is
                    // generated per request.
                    if ( evalue == (int)ExportTo.CSV)
                    {
                        string guidKey = Guid.NewGuid().ToString();
                        link = Url.Action("GetExportedFile", new { fileKey = guidKey, fileType = "text/csv", fileName = "GatewaySecurity.csv" });
                        PrxContext.Current.HttpContext.Session[guidKey] = GenerateCSV(CreateGatewaySecurityExportRows(gsCol, (ExportMode)emvalue, (ExportTo)evalue));
                    }
                    else
                    {
                        string guidKey = Guid.NewGuid().ToString();
                        link = Url.Action("GetExportedFile", new { fileKey = guidKey, fileType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", fileName = "GatewaySecurity.xlsx" });
                        PrxContext.Current.HttpContext.Session[guidKey] = GenerateExcel("gatewaysecurity", CreateGatewaySecurityExportRows(gsCol, (ExportMode)emvalue, (ExportTo)evalue));
                    }

                    return GenerateJsonFilePathResult(link);
                }

                if (!resultMode)
                {
                    throw new Exception("Invalid export mode.");
                }

                if (!resultType)
                {
                    throw new Exception("Invalid export type.");
                }

                throw new Exception("Unknown Error.");
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteWarning("AccountController::ExportGatewaySecurity");
                LogManager.PrxLog.WriteException(ex);
                return GenerateJsonResult(ex);
            }
        }

        /// <summary>
        /// Builds the gateway security export with the same header order as the grid. Read
        /// permission is checked again here, so an empty rights text becomes IDS_NONE when readable
        /// and IDS_PERM_DENIED otherwise, while non-empty text is written as the repository
        /// returned it.
        /// </summary>
        private List<ExpRow> CreateGatewaySecurityExportRows(ProxyGatewaySecurityCollection pGSColl, ExportMode expMode, ExportTo expTo)
        {
            List<ExpRow> expRowList = new List<ExpRow>();
            List<ExpCell> expCellList = null;

            expCellList = new List<ExpCell>();
            // Full mode adds Account Id at the front and Identity Id at the end, in both the
            // header and each data row.
            if (expMode == ExportMode.Full)
            {
                expCellList.Add(new ExpCell("Account Id"));
            }

            expCellList.Add(new ExpCell("Account Name"));
            expCellList.Add(new ExpCell("Account Type"));
            expCellList.Add(new ExpCell("Data Services Permission"));
            expCellList.Add(new ExpCell("Settings Permission"));
            expCellList.Add(new ExpCell("Operation Permission"));

            if (expMode == ExportMode.Full)
            {
                expCellList.Add(new ExpCell("Identity Id"));
            }

            expRowList.Add(new ExpRow(expCellList));

            var gwMax = GatewayAccess;
            var vd = GatewayContext.SecurityManager.CheckPermission(READ_DAC, gwMax.DataMaxAccess);
            var vs = GatewayContext.SecurityManager.CheckPermission(READ_DAC, gwMax.SettingMaxAccess);
            var vo = GatewayContext.SecurityManager.CheckPermission(READ_DAC, gwMax.OperationMaxAccess);

            foreach (ProxyGatewaySecurity proxyGatewaySecurity in (List<ProxyGatewaySecurity>)pGSColl)
            {
                expCellList = new List<ExpCell>();
                if (expMode == ExportMode.Full)
                {
                    expCellList.Add(new ExpCell(proxyGatewaySecurity.AccountId, typeof(string), expTo));
                }

                expCellList.Add(new ExpCell(proxyGatewaySecurity.AccountName, typeof(string), expTo));
                expCellList.Add(new ExpCell(proxyGatewaySecurity.AccountTypeDisplay, typeof(string), expTo));
                expCellList.Add(new ExpCell((string.IsNullOrEmpty(proxyGatewaySecurity.DataRightsDisplay)) ? 
                    ((vd) ? IDS_NONE : IDS_PERM_DENIED) : proxyGatewaySecurity.DataRightsDisplay, 
                    typeof(string), expTo));
                expCellList.Add(new ExpCell((string.IsNullOrEmpty(proxyGatewaySecurity.SettingRightsDisplay)) ? 
                    ((vs) ? IDS_NONE : IDS_PERM_DENIED) : proxyGatewaySecurity.SettingRightsDisplay, 
                    typeof(string), expTo));
                expCellList.Add(new ExpCell((string.IsNullOrEmpty(proxyGatewaySecurity.OperationRightsDisplay)) ? 
                    ((vo) ? IDS_NONE : IDS_PERM_DENIED) : proxyGatewaySecurity.OperationRightsDisplay, 
                    typeof(string), expTo));
                if (expMode == ExportMode.Full)
                {
                    expCellList.Add(new ExpCell(proxyGatewaySecurity.IdentityId.ToString(), typeof(int), expTo));
                }

                expRowList.Add(new ExpRow(expCellList));
            }

            return expRowList;
        }
        #endregion

        /***************************************************/
        // RolesAndPermissions methods
        /***************************************************/
        #region RolesAndPermissions Methods
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult IdentityPermissions(int? identityId)
        {
            // Page for one identity's gateway, group and host permissions. An optional identityId
            // that resolves to an account preloads its id and name into the view and the search
            // box and sets AutoSearch to 1; otherwise the fields stay empty and AutoSearch stays
            // 0.
            try
            {
                if (!CheckGatewayContext())
                {
                    return this.View("~/Views/Account/LogOn.aspx");
                }

                if (!SetTopLevelAccess())
                {
                    LogManager.PrxLog.WriteWarning("AccountsController::GatewayAccounts::GatewayDisconnect");
                    LogOffRedirectError = CheckInitializationFailedError();
                    return Redirect(LogOffUrl);
                }

                ProcessDisabledLinks();

                if (!CheckUserAccessByRole("Section.Accounts.IdentityPermissions") 
                    || !DisplayIdentitySubMenu)
                {
                    LogOffRedirectError = ACCESSDENIED;
                    return Redirect(LogOffUrl);
                }

                PrxContext.Current.HttpContext.Session
                    ["SECONDARYNAVIGATIONSECTIONID"] = "Section.Accounts.IdentityPermissions";
                ViewData["total"] = 0;
                ViewData["IdentityId"] = "";
                ViewData["AccountName"] = "";
                ViewData["AutoSearch"] = 0;
                string accountName = string.Empty;
                if (identityId.HasValue)
                {
                    using (PrxAccountDataManager dm = new PrxAccountDataManager())
                    {

                        // FirstOrDefault gives null for an id with no account, which leaves the
                        // empty defaults set above.
                        var ga = dm.GetAccountById(identityId.Value).FirstOrDefault();
                        if ( ga != null)
                        {
                            ViewData["IdentityId"] = ga.IdentityId;
                            ViewData["AccountName"] = ga.AccountName;
                            accountName = ga.AccountName;
                            ViewData["AutoSearch"] = 1;
                        }
                    }
                }

                // The search box autocompletes through Accounts/SearchAccountByName, whose
                // SelectList value is IdentityId, matching the identityId the permission grids
                // take.
                ViewData["QuickSearchModel"] = new QuickSearch
                {
                    LabelClass = "detailWidth",
                    Width = 300,
                    ClickAction = "ReadPermissions()",
                    Hint = "Contains",
                    Label = "Account Name",
                    DefaultValue = accountName,
                    DisplayAdvancedLink = true,
                    DisplayRequired = false,
                    ReSize = false,
                    IsAutoComplete = true,
                    AutoCompletePlaceHolder = "Select Account",
                    AutoCompleteController = "Accounts",
                    AutoCompleteControllerAction = "SearchAccountByName"
                };
                LogManager.PrxLog.WriteInfo("AccountsController.IdentityPermissions()");

                return View("~/Views/Accounts/IdentityPermission.aspx");
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteWarning("AccountsController::IdentityPermissions");
                LogManager.PrxLog.WriteException(ex);
                LogOffRedirectError = IsSqlException(ex) ? DBCONNECTIONERROR : UNEXPECTEDERROR;
                return Redirect(LogOffUrl);
            }

        }
        #region RolesAndPermissionsGrid
        /// <summary>
        /// Grid read of gateway permissions for one identity. identityId -1 returns an empty set
        /// with Total 0 without querying; otherwise the repository is asked for that identity's
        /// page. Only the three rights texts are sent to the client.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult GetGatewayPermissions([DataSourceRequest] DataSourceRequest request, int identityId, int? permType)
        {
            try
            {
                var totalRows = 0;
                ProxyGatewaySecurityCollection gsCol = null;
                //Form order by clause
                if (identityId == -1)
                {
                    gsCol = new ProxyGatewaySecurityCollection();
                }
                else
                {
                    var orderByClause = new StringBuilder();
                    var first = true;
                    foreach (var item in request.Sorts)
                    {
                        if (!IsSafeSortMember(item.Member))
                        {
                            continue;
                        }
                        if (!first)
                        {
                            orderByClause.Append(", ");
                        }

                        var member = item.Member;
                        // Rights display columns are renamed to mask column names before the ORDER
                        // BY text is built.
                        if (member.Equals("DataRightsDisplay"))
                        {
                            member = "DataServicesAccessMask";
                        }
                        
                        if (member.Equals("SettingRightsDisplay"))
                        {
                            member = "OperationsAccessMask";
                        }
                        
                        if (member.Equals("OperationRightsDisplay"))
                        {
                            member = "SettingsAccessMask";
                        }
                        
                        orderByClause.AppendFormat("{0} {1}", member, item.SortDirection == ListSortDirection.Ascending ? "ASC" : "DESC");
                        first = false;
                    }

                    LogManager.PrxLog.WriteInfo("SecurityController.GetGatewayPermissions()");

                    // The repository receives Page - 1, the page size, the sort text, the identity
                    // and the browser locale, and reports the full count in totalRows.
                    gsCol = SessionConfigurationRepository.GetGatewaySecurity(request.Page - 1, request.PageSize,
                        orderByClause.ToString(), identityId, null, false, BrowserLocale(), out totalRows);
                }

                // Select is deferred, so the projection runs when the JSON result is serialized;
                // an empty rights text becomes IDS_NONE or IDS_PERM_DENIED from the row's own view
                // flags.
                var gpCol = gsCol.Select(o => new GatewayPermissionModel

                {
                    DataRightsDisplay = (string.IsNullOrEmpty(o.DataRightsDisplay)) ? 
                        ((o.ViewDataPermissions) ? IDS_NONE : IDS_PERM_DENIED) : o.DataRightsDisplay,
                    SettingRightsDisplay = (string.IsNullOrEmpty(o.SettingRightsDisplay)) ? 
                        ((o.ViewSettingsPermissions) ? IDS_NONE : IDS_PERM_DENIED) : o.SettingRightsDisplay,
                    OperationRightsDisplay = (string.IsNullOrEmpty(o.OperationRightsDisplay)) ? 
                        ((o.ViewOperationPermissions) ? IDS_NONE : IDS_PERM_DENIED) : o.OperationRightsDisplay
                });

                DataSourceResult result = new DataSourceResult
                {
                    Data = gpCol,
                    Total = totalRows
                };

                return Json(result, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteWarning("SecurityController::GetGatewayPermissions");
                LogManager.PrxLog.WriteException(ex);
                return GenerateContentResult(ex);
            }
        }


        /// <summary>
        /// Grid read of group permissions for one identity. permType picks assigned (false),
        /// inherited (true) or, for any other value, null as bGroupIdsWithAllHosts; identityId -1
        /// returns an empty set with Total 0.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult GetGroupPermissions([DataSourceRequest] DataSourceRequest request, int identityId, int? permType)
        {
            try
            {
                var totalRows = 0;
                ProxyGroupSecurityCollection gsCol = null;
                //Form order by clause
                if (identityId == -1)
                {
                    gsCol = new ProxyGroupSecurityCollection();
                }
                else
                {
                    PermissionType pemType = 0;
                    // A null permType turns into an empty string, which fails to parse and leaves
                    // pemType as 0.
                    Enum.TryParse(permType.ToString(), out pemType);
                    var orderByClause = new StringBuilder();
                    var first = true;
                    foreach (var item in request.Sorts)
                    {
                        if (!IsSafeSortMember(item.Member))
                        {
                            continue;
                        }
                        if (!first)
                        {
                            orderByClause.Append(", ");
                        }

                        var member = item.Member;
                        // Rights display columns are renamed to their mask columns:
                        // GroupRightsDisplay to GroupAccessMask, HostRightsDisplay to
                        // HostAccessMask and SessionRightsDisplay to SessionAccessMask.
                        if (member.Equals("GroupRightsDisplay"))
                        {
                            member = "GroupAccessMask";
                        }
                        
                        if (member.Equals("HostRightsDisplay"))
                        {
                            member = "HostAccessMask";
                        }
                        
                        if (member.Equals("SessionRightsDisplay"))
                        {
                            member = "SessionAccessMask";
                        }

                        orderByClause.AppendFormat("{0} {1}", member, item.SortDirection == ListSortDirection.Ascending ? "ASC" : "DESC");
                        first = false;
                    }

                    LogManager.PrxLog.WriteInfo("SecurityController.GetGroupPermissions()");
                    bool? bGroupIdsWithAllHosts = null;
                    // Any pemType other than the two named cases leaves bGroupIdsWithAllHosts
                    // null.
                    switch (pemType)
                    {
                        case PermissionType.PERMISSION_TYPE_ASSIGNED:
                            bGroupIdsWithAllHosts = false;
                            break;
                        case PermissionType.PERMISSION_TYPE_INHERITED:
                            bGroupIdsWithAllHosts = true;
                            break;
                    }

                    gsCol = SessionUserGroupRepository.GetGroupSecurityForUser(request.Page - 1, request.PageSize,
                        orderByClause.ToString(), identityId, bGroupIdsWithAllHosts, BrowserLocale(), out totalRows);
                }

                // A null or empty ParentName becomes an empty string, and each rights text follows
                // the same IDS_NONE or IDS_PERM_DENIED rule from the row's view flags.
                var gpCol = gsCol.Select(o => new GroupPermissionModel
                {
                    GroupName = o.GroupName,
                    ParentName = (string.IsNullOrEmpty(o.ParentName)) ? string.Empty : o.ParentName,
                    GroupRightsDisplay = (string.IsNullOrEmpty(o.GroupRightsDisplay)) ? (o.ViewGroupPermissions ? IDS_NONE : IDS_PERM_DENIED) : o.GroupRightsDisplay,
                    SessionRightsDisplay = (string.IsNullOrEmpty(o.SessionRightsDisplay)) ? (o.ViewSessionPermissions ? IDS_NONE : IDS_PERM_DENIED) : o.SessionRightsDisplay,
                    HostRightsDisplay = (string.IsNullOrEmpty(o.HostRightsDisplay)) ? (o.ViewHostPermissions ? IDS_NONE : IDS_PERM_DENIED) : o.HostRightsDisplay
                });

                DataSourceResult result = new DataSourceResult
                {
                    Data = gpCol,
                    Total = totalRows
                };

                return Json(result, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteWarning("SecurityController::GetGroupPermissions");
                LogManager.PrxLog.WriteException(ex);
                return GenerateContentResult(ex);
            }
        }


        /// <summary>
        /// Grid read of host permissions for one identity, with the same -1 shortcut and permType
        /// mapping as GetGroupPermissions; host rows show StationName as HostName.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult GetHostPermissions([DataSourceRequest] DataSourceRequest request, int identityId, int? permType)
        {
            try
            {
                var totalRows = 0;
                ProxyHostSecurityCollection gsCol = null;
                //Form order by clause
                if (identityId == -1)
                {
                    gsCol = new ProxyHostSecurityCollection();
                }
                else
                {
                    PermissionType pemType = 0;
                    Enum.TryParse(permType.ToString(), out pemType);
                    var orderByClause = new StringBuilder();
                    var first = true;
                    foreach (var item in request.Sorts)
                    {
                        if (!IsSafeSortMember(item.Member))
                        {
                            continue;
                        }
                        if (!first)
                        {
                            orderByClause.Append(", ");
                        }

                        var member = item.Member;
                        // Host and session rights display columns are renamed to their mask
                        // columns before the ORDER BY text is built.
                        if (member.Equals("HostRightsDisplay"))
                        {
                            member = "HostAccessMask";
                        }
                        
                        if (member.Equals("SessionRightsDisplay"))
                        {
                            member = "SessionAccessMask";
                        }

                        orderByClause.AppendFormat("{0} {1}", member, item.SortDirection == ListSortDirection.Ascending ? "ASC" : "DESC");
                        first = false;
                    }

                    LogManager.PrxLog.WriteInfo("SecurityController.GetHostPermissions()");
                    bool? bGroupIdsWithAllHosts = null;
                    switch (pemType)
                    {
                        case PermissionType.PERMISSION_TYPE_ASSIGNED:
                            bGroupIdsWithAllHosts = false;
                            break;
                        case PermissionType.PERMISSION_TYPE_INHERITED:
                            bGroupIdsWithAllHosts = true;
                            break;
                    }

                    gsCol = SessionUserHostRepository.GetHostSecurityForUser(request.Page - 1, request.PageSize,
                        orderByClause.ToString(), identityId, bGroupIdsWithAllHosts, BrowserLocale(), out totalRows);
                }

                // A null or empty ParentName becomes an empty string; the rights texts use the
                // row's view flags as in the other permission grids.
                var hpCol = gsCol.Select(o => new HostPermissionModel
                {
                    HostName = o.StationName,
                    ParentName = (string.IsNullOrEmpty(o.ParentName)) ? string.Empty : o.ParentName,
                    SessionRightsDisplay = (string.IsNullOrEmpty(o.SessionRightsDisplay)) ? (o.ViewSessionPermissions ? IDS_NONE : IDS_PERM_DENIED) : o.SessionRightsDisplay,
                    HostRightsDisplay = (string.IsNullOrEmpty(o.HostRightsDisplay)) ? (o.ViewHostPermissions ? IDS_NONE : IDS_PERM_DENIED) : o.HostRightsDisplay
                });

                DataSourceResult result = new DataSourceResult
                {
                    Data = hpCol,
                    Total = totalRows
                };

                return Json(result, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteWarning("SecurityController::GetHostPermissions");
                LogManager.PrxLog.WriteException(ex);
                return GenerateContentResult(ex);
            }
        }


        #endregion
        #region RolesAndPermissionsExport
        /// <summary>
        /// Exports one identity's gateway permissions with the same projection as the grid. expPage
        /// 1 requests pageSize rows at pageNum - 1, otherwise up to 999999 from 0; an empty result
        /// throws SEARCHRETURNEDNOROWS, returned as a JSON error.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult ExportGatewayPermissions(int identityId, int? permType,
            int pageNum, int pageSize, string expType, string expMode, string expPage)
        {
            try
            {
                int iRowsToRetrieve = 999999;
                int iOffset = 0;

                int nExpPage = 0;
                
                // Example: expPage 1, pageNum 2 and pageSize 30 request 30 rows with offset 1.
                if (Int32.TryParse(expPage, out nExpPage) && nExpPage == 1)
                {
                    iRowsToRetrieve = pageSize;
                    iOffset = pageNum - 1;
                }

                int totalRows = 0;

                var gpColList = SessionConfigurationRepository.GetGatewaySecurity(iOffset, iRowsToRetrieve, null, identityId, 
                    null, false, BrowserLocale(), out totalRows)?
                .Select(o => new GatewayPermissionModel
                {
                    DataRightsDisplay = (string.IsNullOrEmpty(o.DataRightsDisplay)) ? (o.ViewDataPermissions ? IDS_NONE : IDS_PERM_DENIED) : o.DataRightsDisplay,
                    SettingRightsDisplay = (string.IsNullOrEmpty(o.SettingRightsDisplay)) ? (o.ViewSettingsPermissions ? IDS_NONE : IDS_PERM_DENIED) : o.SettingRightsDisplay,
                    OperationRightsDisplay = (string.IsNullOrEmpty(o.OperationRightsDisplay)) ? (o.ViewOperationPermissions ? IDS_NONE : IDS_PERM_DENIED) : o.OperationRightsDisplay
                });

                if (gpColList.Count() == 0)
                {
                    throw new BrineLioException(SEARCHRETURNEDNOROWS);
                }

                bool resultMode = Int32.TryParse(expMode, out int emvalue);
                bool resultType = Int32.TryParse(expType, out int evalue);
                if (resultMode && resultType)
                {
                    string link = string.Empty;
                    // ExportTo.CSV gives a CSV file; any other parsed type gives an Excel
                    // workbook.
                    if (evalue == (int)ExportTo.CSV)
                    {
                        string guidKey = Guid.NewGuid().ToString();
                        link = Url.Action("GetExportedFile", new { fileKey = guidKey, fileType = "text/csv", fileName = "GatewayPermissions.csv" });
                        PrxContext.Current.HttpContext.Session[guidKey] = GenerateCSV(CreateGatewayPermissionExportRows(gpColList, (ExportMode)emvalue, (ExportTo)evalue));
                    }
                    else
                    {
                        string guidKey = Guid.NewGuid().ToString();
                        link = Url.Action("GetExportedFile", new { fileKey = guidKey, fileType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", fileName = "GatewayPermissions.xlsx" });
                        PrxContext.Current.HttpContext.Session[guidKey] = GenerateExcel("gatewaypermissions", CreateGatewayPermissionExportRows(gpColList, (ExportMode)emvalue, (ExportTo)evalue));
                    }

                    return GenerateJsonFilePathResult(link);
                }

                if (!resultMode)
                {
                    throw new Exception("Invalid export mode.");
                }

                if (!resultType)
                {
                    throw new Exception("Invalid export type.");
                }

                throw new Exception("Unknown Error.");
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteWarning("AccountController::ExportGatewayPermissions");
                LogManager.PrxLog.WriteException(ex);
                return GenerateJsonResult(ex);
            }
        }


        /// <summary>
        /// Builds a three-column export of rights texts, header row first and then one row per
        /// permission model in the order given.
        /// </summary>
        private List<ExpRow> CreateGatewayPermissionExportRows(IEnumerable<GatewayPermissionModel> listToBind, ExportMode expMode, ExportTo expTo)
        {
            List<ExpRow> expRowList = new List<ExpRow>();
            List<ExpCell> expCellList = null;

            expCellList = new List<ExpCell>();
            expCellList.Add(new ExpCell("Data Services Permission"));
            expCellList.Add(new ExpCell("Settings Permissions"));
            expCellList.Add(new ExpCell("Operation Permissions"));

            expRowList.Add(new ExpRow(expCellList));

            foreach (var row in listToBind)
            {
                expCellList = new List<ExpCell>();
                expCellList.Add(new ExpCell(row.DataRightsDisplay, typeof(string), expTo));
                expCellList.Add(new ExpCell(row.SettingRightsDisplay, typeof(string), expTo));
                expCellList.Add(new ExpCell(row.OperationRightsDisplay, typeof(string), expTo));

                expRowList.Add(new ExpRow(expCellList));
            }

            return expRowList;
        }

        #endregion

        #region GroupPermissionsExport
        /// <summary>
        /// Exports one identity's group permissions with the same permType mapping and projection
        /// as GetGroupPermissions, and the same expPage paging rule as the gateway permissions
        /// export.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult ExportGroupPermissions(int identityId, int? permType,
            int pageNum, int pageSize, string expType, string expMode, string expPage)
        {
            try
            {
                // pemType is parsed from the text of permType; a null permType gives an empty
                // string and leaves 0.
                PermissionType pemType = 0;Enum.TryParse(permType.ToString(), out pemType);
                int iRowsToRetrieve = 999999;
                int iOffset = 0;

                int nExpPage = 0;

                if (int.TryParse(expPage, out nExpPage) && nExpPage == 1)
                {
                    iRowsToRetrieve = pageSize;
                    iOffset = pageNum - 1;
                }

                var totalRows = 0;
  
                bool? bGroupIdsWithAllHosts = null;
                switch (pemType)
                {
                    case PermissionType.PERMISSION_TYPE_ASSIGNED:
                        bGroupIdsWithAllHosts = false;
                        break;
                    case PermissionType.PERMISSION_TYPE_INHERITED:
                        bGroupIdsWithAllHosts = true;
                        break;
                }

                var gpColList = SessionUserGroupRepository.GetGroupSecurityForUser(iOffset, iRowsToRetrieve,
                    null, identityId, bGroupIdsWithAllHosts, BrowserLocale(), out totalRows)?
                    .Select(o => new GroupPermissionModel
                    {
                        GroupName = o.GroupName,
                        ParentName = (string.IsNullOrEmpty(o.ParentName)) ? string.Empty : o.ParentName,
                        GroupRightsDisplay = (string.IsNullOrEmpty(o.GroupRightsDisplay)) ? (o.ViewGroupPermissions ? IDS_NONE : IDS_PERM_DENIED) : o.GroupRightsDisplay,
                        SessionRightsDisplay = (string.IsNullOrEmpty(o.SessionRightsDisplay)) ? (o.ViewSessionPermissions ? IDS_NONE : IDS_PERM_DENIED) : o.SessionRightsDisplay,
                        HostRightsDisplay = (string.IsNullOrEmpty(o.HostRightsDisplay)) ? (o.ViewHostPermissions ? IDS_NONE : IDS_PERM_DENIED) : o.HostRightsDisplay
                    });

                // An empty result throws SEARCHRETURNEDNOROWS, which the catch returns as a JSON
                // error.
                if (gpColList.Count() == 0)
                {
                    throw new BrineLioException(SEARCHRETURNEDNOROWS);
                }

                bool resultMode = Int32.TryParse(expMode, out int emvalue);
                bool resultType = Int32.TryParse(expType, out int evalue);
                if (resultMode && resultType)
                {
                    string link = string.Empty;
                    if (evalue == (int)ExportTo.CSV)
                    {
                        string guidKey = Guid.NewGuid().ToString();
                        link = Url.Action("GetExportedFile", new { fileKey = guidKey, fileType = "text/csv", fileName = "GroupPermissions.csv" });
                        PrxContext.Current.HttpContext.Session[guidKey] = GenerateCSV(CreateGroupPermissionExportRows(gpColList, (ExportMode)emvalue, (ExportTo)evalue));
                    }
                    else
                    {
                        string guidKey = Guid.NewGuid().ToString();
                        link = Url.Action("GetExportedFile", new { fileKey = guidKey, fileType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", fileName = "GroupPermissions.xlsx" });
                        PrxContext.Current.HttpContext.Session[guidKey] = GenerateExcel("grouppermissions", CreateGroupPermissionExportRows(gpColList, (ExportMode)emvalue, (ExportTo)evalue));
                    }

                    return GenerateJsonFilePathResult(link);
                }

                if (!resultMode)
                {
                    throw new Exception("Invalid export mode.");
                }

                if (!resultType)
                {
                    throw new Exception("Invalid export type.");
                }

                throw new Exception("Unknown Error.");
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteWarning("AccountController::ExportGatewayPermissions");
                LogManager.PrxLog.WriteException(ex);
                return GenerateJsonResult(ex);
            }
        }

        /// <summary>
        /// Five columns: group name, group rights, host rights, session rights, and the
        /// inherited-from parent, whose missing value was already turned into an empty string.
        /// </summary>
        private List<ExpRow> CreateGroupPermissionExportRows(IEnumerable<GroupPermissionModel> listToBind, ExportMode expMode, ExportTo expTo)
        {
            List<ExpRow> expRowList = new List<ExpRow>();
            List<ExpCell> expCellList = null;

            expCellList = new List<ExpCell>();
            expCellList.Add(new ExpCell("Group Name"));
            expCellList.Add(new ExpCell("Group Permission"));
            expCellList.Add(new ExpCell("Host Permissions"));
            expCellList.Add(new ExpCell("Session Permissions"));
            expCellList.Add(new ExpCell("Inherited From"));

            expRowList.Add(new ExpRow(expCellList));

            foreach (var row in listToBind)
            {
                expCellList = new List<ExpCell>();
                expCellList.Add(new ExpCell(row.GroupName, typeof(string), expTo));
                expCellList.Add(new ExpCell(row.GroupRightsDisplay, typeof(string), expTo));
                expCellList.Add(new ExpCell(row.HostRightsDisplay, typeof(string), expTo));
                expCellList.Add(new ExpCell(row.SessionRightsDisplay, typeof(string), expTo));
                expCellList.Add(new ExpCell(row.ParentName, typeof(string), expTo));

                expRowList.Add(new ExpRow(expCellList));
            }

            return expRowList;
        }

        #endregion

        #region HostPermissionsExport
        /// <summary>
        /// Exports one identity's host permissions with the same permType mapping and projection as
        /// GetHostPermissions and the same expPage paging rule.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult ExportHostPermissions(int identityId, int? permType,
            int pageNum, int pageSize, string expType, string expMode, string expPage)
        {
            try
            {
                PermissionType pemType = 0;Enum.TryParse(permType.ToString(), out pemType);
                int iRowsToRetrieve = 999999;
                int iOffset = 0;

                int nExpPage = 0;

                if (int.TryParse(expPage, out nExpPage) && nExpPage == 1)
                {
                    iRowsToRetrieve = pageSize;
                    iOffset = pageNum - 1;
                }

                var totalRows = 0;

                bool? bGroupIdsWithAllHosts = null;
                switch (pemType)
                {
                    case PermissionType.PERMISSION_TYPE_ASSIGNED:
                        bGroupIdsWithAllHosts = false;
                        break;
                    case PermissionType.PERMISSION_TYPE_INHERITED:
                        bGroupIdsWithAllHosts = true;
                        break;
                }

                var gpColList = SessionUserHostRepository.GetHostSecurityForUser(iOffset, iRowsToRetrieve,
                    null, identityId, bGroupIdsWithAllHosts, BrowserLocale(), out totalRows)?
                    .Select(o => new HostPermissionModel
                    {
                        HostName = o.StationName,
                        ParentName = (string.IsNullOrEmpty(o.ParentName)) ? string.Empty : o.ParentName,
                        SessionRightsDisplay = (string.IsNullOrEmpty(o.SessionRightsDisplay)) ? (o.ViewSessionPermissions ? IDS_NONE : IDS_PERM_DENIED) : o.SessionRightsDisplay,
                        HostRightsDisplay = (string.IsNullOrEmpty(o.HostRightsDisplay)) ? (o.ViewHostPermissions ? IDS_NONE : IDS_PERM_DENIED) : o.HostRightsDisplay
                    });

                // An empty result throws SEARCHRETURNEDNOROWS, which the catch returns as a JSON
                // error.
                if (gpColList.Count() == 0)
                {
                    throw new BrineLioException(SEARCHRETURNEDNOROWS);
                }

                bool resultMode = Int32.TryParse(expMode, out int emvalue);
                bool resultType = Int32.TryParse(expType, out int evalue);
                if (resultMode && resultType)
                {
                    string link = string.Empty;
                    if (evalue == (int)ExportTo.CSV)
                    {
                        string guidKey = Guid.NewGuid().ToString();
                        link = Url.Action("GetExportedFile", new { fileKey = guidKey, fileType = "text/csv", fileName = "HostPermissions.csv" });
                        PrxContext.Current.HttpContext.Session[guidKey] = GenerateCSV(CreateHostPermissionExportRows(gpColList, (ExportMode)emvalue, (ExportTo)evalue));
                    }
                    else
                    {
                        string guidKey = Guid.NewGuid().ToString();
                        link = Url.Action("GetExportedFile", new { fileKey = guidKey, fileType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", fileName = "HostPermissions.xlsx" });
                        PrxContext.Current.HttpContext.Session[guidKey] = GenerateExcel("hostpermissions", CreateHostPermissionExportRows(gpColList, (ExportMode)emvalue, (ExportTo)evalue));
                    }

                    return GenerateJsonFilePathResult(link);
                }

                if (!resultMode)
                {
                    throw new Exception("Invalid export mode.");
                }

                if (!resultType)
                {
                    throw new Exception("Invalid export type.");
                }

                throw new Exception("Unknown Error.");
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteWarning("AccountController::ExportGatewayPermissions");
                LogManager.PrxLog.WriteException(ex);
                return GenerateJsonResult(ex);
            }
        }

        /// <summary>
        /// Four columns: host name, host rights, session rights and the inherited-from parent,
        /// header row first.
        /// </summary>
        private List<ExpRow> CreateHostPermissionExportRows(IEnumerable<HostPermissionModel> listToBind, ExportMode expMode, ExportTo expTo)
        {
            List<ExpRow> expRowList = new List<ExpRow>();
            List<ExpCell> expCellList = null;

            expCellList = new List<ExpCell>();
            expCellList.Add(new ExpCell("Host Name"));
            expCellList.Add(new ExpCell("Host Permissions"));
            expCellList.Add(new ExpCell("Session Permissions"));
            expCellList.Add(new ExpCell("Inherited From"));

            expRowList.Add(new ExpRow(expCellList));

            foreach (var row in listToBind)
            {
                expCellList = new List<ExpCell>();
                expCellList.Add(new ExpCell(row.HostName, typeof(string), expTo));
                expCellList.Add(new ExpCell(row.HostRightsDisplay, typeof(string), expTo));
                expCellList.Add(new ExpCell(row.SessionRightsDisplay, typeof(string), expTo));
                expCellList.Add(new ExpCell(row.ParentName, typeof(string), expTo));

                expRowList.Add(new ExpRow(expCellList));
            }

            return expRowList;
        }

        #endregion
        #region Import Security Methods

        /// <summary>
        /// Decides whether the current user may change security for an account of the given
        /// category and returns a code for ProcessPrivilegeCheckResult: 0 when allowed, 1 to 4
        /// naming the first missing right, and -1 when no branch applies, including any category
        /// without a branch below. groupId and hostId are read only by the branches that use them.
        /// </summary>
        private int CheckUserPrivileges(
            UserCategoryEnum accountCategory,
            string groupId,
            string hostId)
        {
            var gwMax = GatewayAccess;
            // grpSec is GroupAccess for the group at SessionRepository.AllHostId. The Admin,
            // Imported/All Groups and Standard branches compare against its masks; Imported/All
            // Groups then sets it to the selected group's.
            var grpSec = GroupAccess(Models.SessionRepository.AllHostId);
            if (accountCategory == UserCategoryEnum.USER_CATEGORY_ADMIN)
            {
                // Admin needs WRITE_DAC on all three gateway masks and on the All Hosts group's
                // group, session and host masks. Gateway gaps report 1 before group gaps report 2;
                // for example full gateway rights but no session right on All Hosts returns 2.
                var bEdtDatSec = GatewayContext.SecurityManager.CheckPermission(WRITE_DAC, gwMax.DataMaxAccess);
                var bEdtSetSec = GatewayContext.SecurityManager.CheckPermission(WRITE_DAC, gwMax.SettingMaxAccess);
                var bEdtOpsSec = GatewayContext.SecurityManager.CheckPermission(WRITE_DAC, gwMax.OperationMaxAccess);

                var bEdtGrpSec = GatewayContext.SecurityManager.CheckPermission(WRITE_DAC, grpSec.GroupRights.AccessMask);
                var bEdtSesSec = GatewayContext.SecurityManager.CheckPermission(WRITE_DAC, grpSec.SessionRights.AccessMask);
                var bEdtHstSec = GatewayContext.SecurityManager.CheckPermission(WRITE_DAC, grpSec.HostRights.AccessMask);

                LogManager.PrxLog.WriteDebug("AccountsController::CheckUserPrivileges - bEdtDatSec: {0}, bEdtSetSec: {1}, bEdtOpsSec: {2}, bEdtGrpSec: {3}, bEdtSesSec: {4}, bEdtHstSec: {5}, All Hosts group for user category {6}",
                    bEdtDatSec, bEdtSetSec, bEdtOpsSec, bEdtGrpSec, bEdtSesSec, bEdtHstSec, (int)accountCategory);

                if (bEdtDatSec && bEdtSetSec && bEdtOpsSec && bEdtGrpSec && bEdtSesSec && bEdtHstSec)
                {
                    return 0;
                }

                if (!(bEdtDatSec && bEdtSetSec && bEdtOpsSec))
                {
                    return 1;
                }

                if (!(bEdtGrpSec && bEdtSesSec && bEdtHstSec))
                {
                    return 2;
                }
            }
            else if (accountCategory == UserCategoryEnum.USER_CATEGORY_SVR_ADMIN)
            {
                // Server Admin needs only the three gateway masks; the group flags are fixed false
                // and appear only in the debug line.
                var bEdtDatSec = GatewayContext.SecurityManager.CheckPermission(WRITE_DAC, gwMax.DataMaxAccess);
                var bEdtSetSec = GatewayContext.SecurityManager.CheckPermission(WRITE_DAC, gwMax.SettingMaxAccess);
                var bEdtOpsSec = GatewayContext.SecurityManager.CheckPermission(WRITE_DAC, gwMax.OperationMaxAccess);

                bool bEdtGrpSec = false;
                bool bEdtSesSec = false;
                bool bEdtHstSec = false;

                LogManager.PrxLog.WriteDebug("AccountsController::CheckUserPrivileges - bEdtDatSec: {0}, bEdtSetSec: {1}, bEdtOpsSec: {2}, bEdtGrpSec: {3}, bEdtSesSec: {4}, bEdtHstSec: {5}, All Hosts group for user category {6}",
                    bEdtDatSec, bEdtSetSec, bEdtOpsSec, bEdtGrpSec, bEdtSesSec, bEdtHstSec, (int)accountCategory);

                if (bEdtDatSec && bEdtSetSec && bEdtOpsSec)
                {
                    return 0;
                }

                if (!(bEdtDatSec && bEdtSetSec && bEdtOpsSec))
                {
                    return 1;
                }
            }
            else if (accountCategory == UserCategoryEnum.USER_CATEGORY_IMPORTED ||
                    accountCategory == UserCategoryEnum.USER_CATEGORY_ALL_GROUPS)
            {
                // Imported and All Groups need the gateway data mask, the All Hosts group's group
                // rights and the selected group's group, session and host rights. The codes are 1
                // for the data mask, 2 for the All Hosts check and 3 for the selected group. A
                // console folder has the rights of its nearest parent the gateway holds, else All
                // Hosts', as on the hosts page. groupId must not be null on this branch.
                var bEdtDatSec = GatewayContext.SecurityManager.CheckPermission(WRITE_DAC, gwMax.DataMaxAccess);

                // bEdtGrpSec1 is taken from the All Hosts group before grpSec is replaced, so this
                // order must be kept.
                var bEdtGrpSec1 = GatewayContext.SecurityManager.CheckPermission(WRITE_DAC, grpSec.GroupRights.AccessMask);

                using (var groupDM = new PrxGroupDataManager())
                    grpSec = GroupAccess(SessionUserGroupRepository.GatewayGroup(GatewayContext, groupDM.GetParentGroups(), Guid.Parse(groupId)) ?? Models.SessionRepository.AllHostId);
                var bEdtGrpSec = GatewayContext.SecurityManager.CheckPermission(WRITE_DAC, grpSec.GroupRights.AccessMask);
                var bEdtSesSec = GatewayContext.SecurityManager.CheckPermission(WRITE_DAC, grpSec.SessionRights.AccessMask);
                var bEdtHstSec = GatewayContext.SecurityManager.CheckPermission(WRITE_DAC, grpSec.HostRights.AccessMask);

                LogManager.PrxLog.WriteDebug("AccountsController::CheckUserPrivileges - bEdtDatSec: {0}, bEdtGrpSec1: {1}, bEdtGrpSec: {2}, bEdtSesSec: {3}, bEdtHstSec: {4}, groupId: {5} for user category {6}",
                    bEdtDatSec, bEdtGrpSec1, bEdtGrpSec, bEdtSesSec, bEdtHstSec, groupId.ToString(), (int)accountCategory);

                // Example: data and All Hosts rights present but no host right on the selected
                // group returns 3.
                if (bEdtDatSec && bEdtGrpSec1 && bEdtGrpSec && bEdtSesSec && bEdtHstSec)
                {
                    return 0;
                }

                if (!bEdtDatSec)
                {
                    return 1;
                }

                if (!bEdtGrpSec1)
                {
                    return 2;
                }

                if (!(bEdtGrpSec && bEdtSesSec && bEdtHstSec))
                {
                    return 3;
                }
            }
            else if (accountCategory == UserCategoryEnum.USER_CATEGORY_STANDARD)
            {
                // Standard needs the gateway data mask, the All Hosts group right and the chosen
                // host's rights, where the host key is built as w={hostId}; for example hostId abc
                // gives the key w={abc}.
                var bEdtDatSec = GatewayContext.SecurityManager.CheckPermission(WRITE_DAC, gwMax.DataMaxAccess);
                var bEdtGrpSec = GatewayContext.SecurityManager.CheckPermission(WRITE_DAC, grpSec.GroupRights.AccessMask);
                var hostSec = HostAccess($"w={{{hostId}}}");
                var bEdtHstSec = GatewayContext.SecurityManager.CheckPermission(WRITE_DAC, hostSec.HostRights.AccessMask);
                var bEdtSesSec = GatewayContext.SecurityManager.CheckPermission(WRITE_DAC, hostSec.SessionRights.AccessMask);

                LogManager.PrxLog.WriteDebug("AccountsController::CheckUserPrivileges - bEdtDatSec: {0}, bEdtGrpSec: {1}, bEdtSesSec: {2}, bEdtHstSec: {3}, hostkey: {4} for user category {5}",
                    bEdtDatSec, bEdtGrpSec, bEdtSesSec, bEdtHstSec, $"w={{{hostId}}}", (int)accountCategory);

                // Failures are reported in order: 1 without the data mask, 2 without the All Hosts
                // group right, then 4 when the host and session rights are both missing.
                if (bEdtDatSec && bEdtGrpSec && bEdtHstSec)
                {
                    return 0;
                }

                if (!bEdtDatSec)
                {
                    return 1;
                }

                if (!bEdtGrpSec)
                {
                    return 2;
                }

                if (!bEdtHstSec && !bEdtSesSec)
                {
                    return 4;
                }
            }

            return -1;
        }

        #endregion
        #endregion

        /// <summary>
        /// Gate for grid sort members that are spliced into ORDER BY text: non-empty and made only
        /// of letters, digits and underscores, where char.IsLetterOrDigit also accepts non-Latin
        /// letters. Example: "Last_Login2" passes, while "Name DESC" or "a,b" is refused and that
        /// sort entry is skipped.
        /// </summary>
        private static bool IsSafeSortMember(string member)
        {
            return !string.IsNullOrEmpty(member) && member.All(c => char.IsLetterOrDigit(c) || c == '_');
        }

        /// <summary>
        /// Adds the nav links of every hidden submenu to the disabled list; the identity submenu
        /// flag covers both the identities page and the identity permissions page, the same flag
        /// IdentityPermissions checks.
        /// </summary>
        private void ProcessDisabledLinks()
        {
            if (!DisplayAccountSubMenu)
            {
                AddDisabledNavLinks("Section.Accounts.GatewayAccounts");
            }

            if (!DisplayIdentitySubMenu)
            {
                AddDisabledNavLinks("Section.Accounts.GatewayIdentities");
                AddDisabledNavLinks("Section.Accounts.IdentityPermissions");
            }

            if (!DisplaySecuritySubMenu)
            {
                AddDisabledNavLinks("Section.Accounts.GatewaySecurity");
            }
        }
    }
}
