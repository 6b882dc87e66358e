/*
 * Serves the hosts section of the site: the Index page, a grid data feed that pages, filters and
 * sorts hosts within a group, CSV or Excel export, a name lookup that fills select lists, a
 * redirect helper for host searches, and host deletion. State that must last between requests is
 * kept in the ASP.NET session: the last selected group, the expanded group-tree nodes, the last
 * host-settings credentials, one-time quick-connect messages and generated export files. Index
 * reads the station name that SearchHostsRedirect encodes as a URL token, and it reads the group
 * id that SelectHostForGroup stores. Most actions first check the gateway and session state; when
 * a check fails they set LogOffRedirectError and then redirect the client to log off or return a
 * log-off result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web.Routing;
using Proxy.Common.Utils;
using Proxy.Common;
using Proxy.Common.Enums;
using Proxy.Entity.Web;
using BrineLio.Core;
using Proxy.PrxException;
using BrineLio.Models;
using BrineLio.Models.Misc;
using Proxy.Entity.Security;
using System.Text;
using System.Web;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Linq.Expressions;
using System.ComponentModel;
using System.Web.Configuration;
using System.IO.Compression;
using System.Xml.Serialization;
using System.Data.SqlTypes;
using BrineLio;
using BrineLio.Models.Home;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Security.Cryptography.X509Certificates;
using System.Diagnostics.CodeAnalysis;

using System.Collections.Specialized;
using System.Security;
using Kendo.Mvc.UI;
using Kendo.Mvc.Extensions;


using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Hosting;
using System.Web.Mvc;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Collections.Concurrent;
using System.Web.Security;

namespace BrineLio.Controllers
{
    public partial class HostsController : RefactorController
    {
		/// <summary>
		/// The timezone settings byte size
		/// </summary>
		protected const int TIMEZONE_SETTINGS_BYTESIZE = 48;

        /// <summary>
        /// Gets or sets the last host settings user name.
        /// </summary>
        /// <value>
        /// The last host settings user name.
        /// </value>
        private string LastHostSettingsUser
        {
            get
            {
                // The value comes from the session without a check, so this returns null until the
                // setter or SetLastHostSettingCredentials has run for the current session.
                return (string)this.HttpContext.Session["LastHostSettingsUser"];
            }
            set
            {
                this.HttpContext.Session["LastHostSettingsUser"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the last host settings password.
        /// </summary>
        /// <value>
        /// The last host settings password.
        /// </value>
        private SecureString LastHostSettingsPassword
        {
            get
            {
                // The value is null until SetLastHostSettingCredentials stores one, and
                // GetLastHostSettingPassword passes it to Marshal without checking.
                return (SecureString)this.HttpContext.Session["LastHostSettingsPassword"];
            }
            set
            {
                this.HttpContext.Session["LastHostSettingsPassword"] = value;
            }
        }

        /// <summary>
        /// Gets the last selected group id.
        /// </summary>
        /// <value>
        /// The last selected group id
        /// </value>
        private Guid LastSelectedGroupId
        {
            get
            {
                // Unboxing a missing session value to Guid throws, so callers test
                // Session["LastSelectedGroupId"] for null before they read this property.
                // SearchHostsRedirect sets that key to null to clear the selection.
                return (Guid)this.HttpContext.Session["LastSelectedGroupId"];
            }
            set
            {
                this.HttpContext.Session["LastSelectedGroupId"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the expanded group nodes.
        /// </summary>
        /// <value>
        /// The ids of the expanded group nodes
        /// </value>
        private System.Collections.Generic.HashSet<Guid> ExpandedGroupNodes
        {
            get
            {
                // Returns null until InitExpandedGrupNodes has created the set, so readers must
                // call that method first, as AddParentToExpandedNodes does.
                return (System.Collections.Generic.HashSet<Guid>)this.HttpContext.Session["ExpandedGroupNodes"];
            }
            set
            {
                this.HttpContext.Session["ExpandedGroupNodes"] = value;
            }
        }

        /// <summary>
        /// Sets the last host setting credentials.
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        /// <param name="password">The password.</param>
        private void SetLastHostSettingCredentials(string userName, string password)
        {
            // Stores the user name as plain text, but copies the password one character at a time
            // into a SecureString. A null password throws at ToCharArray before any session value
            // changes.
            LastHostSettingsUser = userName;
            SecureString secureString = new SecureString();
            foreach (char c in password.ToCharArray()) {
                secureString.AppendChar(c);
            }

            LastHostSettingsPassword = secureString;
        }

        /// <summary>
        /// Gets the last host setting password.
        /// </summary>
        /// <returns>Last host settings password as a string.</returns>
        private string GetLastHostSettingPassword()
        {
            // Copies the secure password into an unmanaged BSTR and builds a managed string from
            // it. ZeroFreeBSTR then overwrites and frees the unmanaged copy, so only the returned
            // string keeps the text. Marshal throws ArgumentNullException if no password has been
            // stored.
            IntPtr lenBstrPtr = Marshal.SecureStringToBSTR(LastHostSettingsPassword);
            string lenBst = Marshal.PtrToStringBSTR(lenBstrPtr);
            Marshal.ZeroFreeBSTR(lenBstrPtr);
            return lenBst;
        }

        #region Host Views

        /// <summary>
        /// Main Method.
        /// </summary>
        /// <param name="groupId">groupId</param>
        /// <param name="stationName">hostname</param>
        /// <returns>Result for View Host</returns>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Head)]
        public ActionResult Index(Guid? groupId, string stationName)
        {
            // The checks below run in order, and each one can end the request: admin and provider
            // users are sent to Home; with no gateway context the logon view is shown; a failed
            // top-level access setup logs the user off with the initialization error; a missing
            // Section.Hosts role logs the user off with ACCESSDENIED.
            LogManager.PrxLog.WriteInfo("HostsController.Index()");
            Guid groupIdNullable;

            try
            {
                if (ProxyUserCategory == UserCategoryEnum.Admin || ProxyUserCategory == UserCategoryEnum.Provider)
                {
                    return RedirectPermanent(Url.Action("Index", "Home"));
                }

				if (!CheckGatewayContext())
				{
					return View("~/Views/Account/LogOn.aspx");
				}

                if (!SetTopLevelAccess())
                {
                    LogManager.PrxLog.WriteWarning("HostsController::Index::GatewayDisconnect");
                    this.LogOffRedirectError = CheckInitializationFailedError();
                    return Redirect(this.LogOffUrl);
                }

                if(!CheckUserAccessByRole("Section.Hosts")) {
                    this.LogOffRedirectError = ACCESSDENIED;
                    return Redirect(this.LogOffUrl);
                }

                // Tells the shared layout which secondary navigation section to mark as active.
                PrxContext.Current.HttpContext.Session["SECONDARYNAVIGATIONSECTIONID"] = "Section.Hosts";

                if (!string.IsNullOrEmpty(stationName))
                {
					try
					{
						// SearchHostsRedirect sends the station name as a URL token over UTF-8
						// bytes, so this reverses that encoding. If the decode returns null, the
						// raw value is kept.
						var bytes = HttpServerUtility.UrlTokenDecode(stationName); // the static form: Mono's HttpServerUtilityWrapper does not implement it

						if (bytes != null) {
							stationName = Encoding.UTF8.GetString(bytes);
						}

					} catch (System.Exception ex) {
						LogManager.PrxLog.WriteWarning("HostsController::Index::Failed to Base64 decode stationName, trying legacy decode: " + ex.Message);
						
						// Input that is not a valid token lands here, and the value goes through
						// the older ProxyUtils decoding instead.
						stationName = ProxyUtils.DecodeInput(stationName);
					}
                }

                // An explicit groupId always wins. Without one, the group stored by the last grid
                // read is used, and if no group is stored, MyHostId is used.
                groupIdNullable = groupId ?? SessionRepository.MyHostId;

                if (!groupId.HasValue && HttpContext.Session["LastSelectedGroupId"] != null)
                {
                    groupIdNullable = LastSelectedGroupId;
                }

                UserGroup group = this.GetGroupFromSessionList(groupIdNullable);

                // The quick-connect error is a one-time message: it is moved into ViewData and
                // cleared from session so that it shows once. The PIN is copied only when an error
                // is present.
                if (HttpContext.Session["QuickConnectErrMsg"] != null)
                {
                    ViewData["QuickConnectErrMsg"] = HttpContext.Session["QuickConnectErrMsg"];
                    HttpContext.Session["QuickConnectErrMsg"] = null;

                    if (HttpContext.Session["QuickConnectPIN"] != null)
                    {
                        ViewData["QuickConnectPIN"] = HttpContext.Session["QuickConnectPIN"].ToString();
                        HttpContext.Session["QuickConnectPIN"] = null;
                    }
                }

                if (group != null)
                {
                    // The parent chain is expanded only when the caller named a group. This keeps
                    // the tree open down to a group chosen from a link, and a fallback selection
                    // leaves the expanded nodes as they are.
                    if (groupId.HasValue)
                    {
                        this.AddParentToExpandedNodes(groupIdNullable);
                    }

                    ViewData["SelectedGroupId"] = group.GroupId.ToString().ToLower();
                }
                else
                {
                    // The group could not be resolved, so the selection falls back to the stored
                    // last group or to MyHostId. The catch also falls back to MyHostId if reading
                    // the stored value throws, for example when the cast to Guid fails.
                    try
                    {
                        if (HttpContext.Session["LastSelectedGroupId"] != null)
                        {
                            ViewData["SelectedGroupId"] = LastSelectedGroupId.ToString().ToLower();
                        }
                        else
                        {
                            ViewData["SelectedGroupId"] = SessionRepository.MyHostId.ToString().ToLower();
                        }
                    }
                    catch(Exception){
                        ViewData["SelectedGroupId"] = SessionRepository.MyHostId.ToString().ToLower();
                    }
                }

                // The decoded station name is encoded again with EncodeString before it becomes
                // the default value of the search box.
                ViewData["QuickSearchModel"] = new BrineLio.Models.Home.QuickSearch()
                    {
                        LabelClass = "detailWidthSM",
                        Width = 300,
                        ClickAction = "SearchHost()",
                        Hint = "Contains",
                        Label = "Host Name",
                        DefaultValue = string.IsNullOrEmpty(stationName) ? null : ProxyUtils.EncodeString(stationName),
                        DisplayAdvancedLink = true,
                        DisplayRequired = false,
                        ReSize = true
                    };

                // Starts the count at zero. The grid loads its rows and real total later through
                // SelectHostForGroup.
                ViewData["total"] = 0;

                return View();
            }
            catch (Exception e)
            {
                // Any failure logs the user off. SQL errors are reported as a database connection
                // error, and every other exception as an unexpected error.
                LogManager.PrxLog.WriteWarning("HostsController::Groups");
                LogManager.PrxLog.WriteException(e);
                this.LogOffRedirectError = IsSqlException(e) ? DBCONNECTIONERROR : UNEXPECTEDERROR;
                return Redirect(this.LogOffUrl);
            }
        }
        /// <summary>
        /// Initializes the state of the expanded Group Nodes.
        /// </summary>
        private void InitExpandedGrupNodes()
        {
            // Creates the set only once per session and records an ExpandedGroupNodesInit flag
            // when it does. Later calls leave the existing set as it is.
            if (this.HttpContext.Session["ExpandedGroupNodes"] == null)
            {
                this.HttpContext.Session["ExpandedGroupNodes"]  = new System.Collections.Generic.HashSet<Guid>();
                this.HttpContext.Session["ExpandedGroupNodesInit"] = true;
            }
        }

        /// <summary>
        /// Adds the parent to expanded nodes.
        /// </summary>
        /// <param name="groupId">The group identifier.</param>
        private void AddParentToExpandedNodes(Guid groupId)
        {
            // Walks up the ancestors of the group and adds each one to the expanded set, but not
            // the group itself. Example: for C under B under A, calling with C adds B and recurses
            // with B, which adds A; the call with A stops because A has no parent. The walk also
            // stops when a parent id is not in the session group list.
            var group = this.GetGroupFromSessionList(groupId);

            if (group != null && group.ParentGroupId != null)
            {
                var groupParent = this.GetGroupFromSessionList(group.ParentGroupId.Value);

            if (groupParent != null)
                {
                    this.InitExpandedGrupNodes();

                    var nodes = this.ExpandedGroupNodes;

                    // The HashSet already skips duplicates; the check just avoids writing the set
                    // back to session when nothing changed.
                    if (!nodes.Contains(groupParent.GroupId))
                    {
                        nodes.Add(groupParent.GroupId);
                        this.ExpandedGroupNodes = nodes;
                    }

                    this.AddParentToExpandedNodes(groupParent.GroupId);
                }
            }
        }

        #endregion

        #region Actions
        #region Host Actions
        /// <summary>
        /// Selects the host for group.
        /// </summary>
        /// <param name="groupId">The group identifier.</param>
        /// <param name="request">The data source request.</param>
        /// <param name="stationName">Name of the station.</param>
        /// <param name="hostPIN">The host pin.</param>
        /// <param name="machineName">Name of the machine.</param>
        /// <param name="ipAddress">The ip address.</param>
        /// <param name="hostVersion">The host version.</param>
        /// <param name="startTime">The start time.</param>
        /// <param name="endTime">The end time.</param>
        /// <param name="loggedInUser">The logged in user.</param>
        /// <param name="filterStatus">The filter status.</param>
        /// <param name="subscription">The subscription.</param>
        /// <returns>Result to view host</returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult SelectHostForGroup(Guid groupId, [DataSourceRequest] DataSourceRequest request, string stationName, string hostPIN, string machineName, string ipAddress, string hostVersion, string startTime, string endTime, string loggedInUser, string filterStatus, string subscription)
        {
            try
            {
                // This is a grid read request, so failures return the text "logoff" instead of a
                // redirect. The error code is still stored in LogOffRedirectError.
                if (!CheckInitialization(true))
                {
                    LogManager.PrxLog.WriteWarning("HostsController::SelectHostForGroup::GatewayDisconnect");
                    this.LogOffRedirectError = CheckInitializationFailedError();
                    return GenerateContentResult("logoff");
                }

                // Every filter arrives encoded by the client and is decoded the same way before
                // the search.
                stationName = ProxyUtils.DecodeInput(stationName);
                hostPIN = ProxyUtils.DecodeInput(hostPIN);
                machineName = ProxyUtils.DecodeInput(machineName);
                ipAddress = ProxyUtils.DecodeInput(ipAddress);
                hostVersion = ProxyUtils.DecodeInput(hostVersion);
                loggedInUser = ProxyUtils.DecodeInput(loggedInUser);
                startTime = ProxyUtils.DecodeInput(startTime);
                endTime = ProxyUtils.DecodeInput(endTime);
                filterStatus = ProxyUtils.DecodeInput(filterStatus);
                subscription = ProxyUtils.DecodeInput(subscription);

                // Builds a comma-separated order-by string from the grid sorts. Sort members that
                // are empty or are not properties of UserHost are logged and skipped. isFirst is
                // cleared only after a sort is appended, so skipped entries never leave a leading
                // or doubled comma.
                StringBuilder orderByStr = new StringBuilder();
                bool isFirst = true;
                PropertyDescriptorCollection hostProperties = TypeDescriptor.GetProperties(typeof(UserHost));
                foreach (var s in request.Sorts) {
                    if (string.IsNullOrEmpty(s.Member) || hostProperties.Find(s.Member, false) == null) {
                        LogManager.PrxLog.WriteWarning("HostsController::SelectHostForGroup - Unknown sort member ignored.");
                        continue;
                    }

                    if (!isFirst) {
                        orderByStr.Append(", ");
                    }

                    // Some grid columns sort on a different property: HostId sorts on StationName,
                    // IpAddress on IpAddressSortable, LastStatusDisplay on LastStatus, and
                    // Subscription on Tenant. Example: sorts HostId ascending, Bogus descending,
                    // IpAddress descending give "StationName ASC, IpAddressSortable DESC".
                    var memberName = s.Member;
                    if (memberName.Equals("HostId")) {
                        memberName = "StationName";
                    } else if (memberName.Equals("IpAddress")) {
                        memberName = "IpAddressSortable";
                    } else if (memberName.Equals("LastStatusDisplay")) {
                        memberName = "LastStatus";
                    }

                    if(memberName.Equals("Subscription")) {
                        memberName = "Tenant";
                    }

                    orderByStr.AppendFormat("{0} {1}", memberName, s.SortDirection == ListSortDirection.Ascending ? "ASC" : "DESC");

                    isFirst = false;
                }

                // With no usable sort, the newest hosts by StartTime come first.
                if (orderByStr.Length == 0) {
                    orderByStr.Append("StartTime DESC");
                }
                // The group is remembered so that a later Index call without a groupId reselects
                // it.
                HttpContext.Session["LastSelectedGroupId"] = groupId;
                ViewData["SelectedGroupId"] = groupId;
                int total = 0;
                // The grid pages are 1-based, but the search takes a zero-based page index, hence
                // Page - 1. The search also returns the full match count through total for the
                // grid pager.
                IEnumerable<UserHost> hosts_returned = this.SearchHostsForCriteria(groupId,
                                                                            orderByStr.ToString(),
                                                                            request.PageSize,
                                                                            request.Page - 1,
                                                                            stationName,
                                                                            hostPIN,
                                                                            machineName,
                                                                            ipAddress,
                                                                            hostVersion,
                                                                            startTime,
                                                                            endTime,
                                                                            loggedInUser,
                                                                            filterStatus,
                                                                            subscription,
                                                                            out total);

                IEnumerable<UserHost> hosts = hosts_returned;

                // In hosted mode, a sort on Subscription alone is applied again in memory on
                // Subscription. This reorders only the rows of the current page, while the query
                // itself sorted by Tenant.
                if (IsOperationModeHosted && request.Sorts.Count == 1 && request.Sorts[0].Member == "Subscription") {
                    if (request.Sorts[0].SortDirection == ListSortDirection.Descending) {
                        hosts = hosts_returned.OrderByDescending(acc => acc.Subscription).ToList<UserHost>();
                    }
                    else {
                        hosts = hosts_returned.OrderBy( acc => acc.Subscription ).ToList<UserHost>();
                    }
                }

                ViewData["hostsTotal"] = total;

                // Kendo DataSourceResult shape: Data holds this page of rows, and Total holds the
                // count across all pages.
                var result = new DataSourceResult()
                {
                    Data = hosts,
                    Total = total
                };

                return Json(result, JsonRequestBehavior.AllowGet);
            }
            catch (InvalidSessionStartException)
            {
                LogManager.PrxLog.WriteWarning("HostsController::SelectHostForGroup::InvalidSessionStart");
                this.LogOffRedirectError = SERVERSESSIONERROR;
                return GenerateContentResult("logoff");
            }
            catch (Exception e)
            {
                Proxy.Log.LogManager.PrxLog.WriteWarning("HostsController::SelectHostForGroup");
                LogManager.PrxLog.WriteException(e);
                this.LogOffRedirectError = IsSqlException(e) ? DBCONNECTIONERROR : UNEXPECTEDERROR;
                return GenerateContentResult("logoff");
            }
        }

        /// <summary>
        /// Exports the data in csv or excel.
        /// </summary>
        /// <param name="groupId">The group identifier.</param>
        /// <param name="stationName">Name of the station.</param>
        /// <param name="hostPIN">The host pin.</param>
        /// <param name="machineName">Name of the machine.</param>
        /// <param name="ipAddress">The ip address.</param>
        /// <param name="hostVersion">The host version.</param>
        /// <param name="startTime">The start time.</param>
        /// <param name="endTime">The end time.</param>
        /// <param name="loggedInUser">The logged in user.</param>
        /// <param name="filterStatus">The filter status.</param>
        /// <param name="pageNum">The page number.</param>
        /// <param name="pageSize">The page size.</param>
        /// <param name="expType">Type of the exp.</param>
        /// <param name="expMode">The exp mode.</param>
        /// <param name="expPage">The exp page.</param>
        /// <param name="subscription">The subscription.</param>
        /// <returns>Result for Export</returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ExportHostsData(Guid groupId, string stationName, string hostPIN, string machineName, string ipAddress, string hostVersion, string startTime, string endTime, string loggedInUser, string filterStatus, int pageNum, int pageSize, string expType, string expMode, string expPage, string subscription)
        {
            try
            {
                // The filters are decoded in the same way as in SelectHostForGroup, so that the
                // export matches what the grid shows.
                stationName = ProxyUtils.DecodeInput(stationName);
                hostPIN = ProxyUtils.DecodeInput(hostPIN);
                machineName = ProxyUtils.DecodeInput(machineName);
                ipAddress = ProxyUtils.DecodeInput(ipAddress);
                hostVersion = ProxyUtils.DecodeInput(hostVersion);
                loggedInUser = ProxyUtils.DecodeInput(loggedInUser);
                startTime = ProxyUtils.DecodeInput(startTime);
                endTime = ProxyUtils.DecodeInput(endTime);
                filterStatus = ProxyUtils.DecodeInput(filterStatus);
                subscription = ProxyUtils.DecodeInput(subscription);

                ViewData["SelectedGroupId"] = groupId;
                // By default currPage fills the page-size argument and currPageSize fills the
                // zero-based page index, so the export takes page 0 with a page size of 999999.
                // When expPage parses to 1, only the grid's current page is exported: pageSize and
                // pageNum - 1 fill those same two slots.
                int total = 0, currPage = 999999, currPageSize = 0;
                int mode = 0;
                if (int.TryParse(expPage, out mode) && mode == 1)
                {
                    currPage = pageSize;
                    currPageSize = pageNum - 1;
                }

                IEnumerable<UserHost> records = this.SearchHostsForCriteria(groupId,
                                                                            "StartTime DESC",
                                                                            currPage,
                                                                            currPageSize,
                                                                            stationName,
                                                                            hostPIN,
                                                                            machineName,
                                                                            ipAddress,
                                                                            hostVersion,
                                                                            startTime,
                                                                            endTime,
                                                                            loggedInUser,
                                                                            filterStatus,
                                                                            subscription,
                                                                            out total);

                // An empty result throws SEARCHRETURNEDNOROWS. The catch below turns it into a
                // JSON error and no file is created.
                if (records.Count() == 0)
                {
                    throw new BrineLioException(SEARCHRETURNEDNOROWS);
                }

                int m = 0, t = 0;
                bool parseModeSuccess = int.TryParse(expMode, out m), parseTypeSuccess = int.TryParse(expType, out t);

                if (parseModeSuccess && parseTypeSuccess)
                {
                    string url = string.Empty;

                    // A type equal to ExportTo.CSV produces a CSV file; any other parsed type
                    // produces an Excel workbook. Either way the generated content is stored in
                    // session under a new Guid key, and the client gets a URL that carries this
                    // key as fileKey along with the MIME type and file name.
                    if (t == (int)ExportTo.CSV)
                    {
                        string timestampKey = Guid.NewGuid().ToString();
                        url = Url.Action("GetExportedFile", new { fileKey = timestampKey, fileType = "text/csv", fileName = "Hosts.csv" });
                        PrxContext.Current.HttpContext.Session[timestampKey] = this.GenerateCSV(this.CreateHostExportRows(records, (ExportMode)m, (ExportTo)t));
                    }
                    else
                    {
                        string timestampKey = Guid.NewGuid().ToString();
                        url = Url.Action("GetExportedFile", new { fileKey = timestampKey, fileType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", fileName = "Hosts.xlsx" });
                        PrxContext.Current.HttpContext.Session[timestampKey] = this.GenerateExcel("hosts", this.CreateHostExportRows(records, (ExportMode)m, (ExportTo)t));
                    }

                    return GenerateJsonFilePathResult(url);
                }
                // The mode is checked before the type, so when both fail to parse only the mode
                // error is reported.
                if (!parseModeSuccess)
                {
                    throw new Exception("Invalid export mode.");
                }
                else if (!parseTypeSuccess)
                {
                    throw new Exception("Invalid export type.");
                }

                throw new Exception("Unknown Error.");
            }
            catch (Exception e)
            {
                LogManager.PrxLog.WriteWarning("HostsController::ExportHostsData");
                LogManager.PrxLog.WriteException(e);
                // Every failure here, including the empty-result case, is returned as a JSON error
                // without logging the user off.
                return GenerateJsonResult(e);
            }
        }

        /// <summary>
        /// Creates the export rows from the host list.
        /// </summary>
        /// <param name="hosts">The hosts.</param>
        /// <param name="expMode">The export mode.</param>
        /// <param name="expTo">The export target.</param>
        /// <returns>Export Into Rows</returns>
        private List<ExpRow> CreateHostExportRows(IEnumerable<UserHost> hosts, ExportMode expMode, ExportTo expTo)
        {
            var rows = new List<ExpRow>();
            var cells = new List<ExpCell>();

            // Add header
            cells = new List<ExpCell>();
            // The header row and every data row must add the same optional columns in the same
            // order. ExportMode.All adds two leading columns and fifteen trailing ones, and hosted
            // mode adds Subscription after Host Name. A full hosted export therefore has 25
            // columns, and a basic export outside hosted mode has 7.
            if (expMode == ExportMode.All)
            {
                cells.Add(new ExpCell("Host Id"));
                cells.Add(new ExpCell("Workstation"));
            }
            cells.Add(new ExpCell("Host Name"));
            if (IsOperationModeHosted) {
                cells.Add( new ExpCell("Subscription") );
            }
            cells.Add(new ExpCell("Address"));
            cells.Add(new ExpCell("Version"));
            cells.Add(new ExpCell("Last Status"));
            // The date headers carry DateTimeOffsetLabel as a suffix, so the column title shows
            // which time offset the values use.
            cells.Add(new ExpCell("Last Connect" + DateTimeOffsetLabel));
            cells.Add(new ExpCell("Host PIN"));
            cells.Add(new ExpCell("Logged In User"));
            if (expMode == ExportMode.All)
            {
                cells.Add(new ExpCell("Protocol"));
                cells.Add(new ExpCell("Type"));
                cells.Add(new ExpCell("Last Status Attempt" + DateTimeOffsetLabel));
                cells.Add(new ExpCell("Last Status Connect" + DateTimeOffsetLabel));
                cells.Add(new ExpCell("Platform"));
                cells.Add(new ExpCell("Last Result"));
                cells.Add(new ExpCell("Station"));
                cells.Add(new ExpCell("Machine"));
                cells.Add(new ExpCell("MAC address(es)"));
                cells.Add(new ExpCell("Last Status Is Control Connection"));
                cells.Add(new ExpCell("Last address"));
                cells.Add(new ExpCell("Is Shared Secret"));
                cells.Add(new ExpCell("Is Running"));
                cells.Add(new ExpCell("Is Known Gateway"));
                cells.Add(new ExpCell("Capabilities"));
            }
            rows.Add(new ExpRow(cells));

            // The data columns pair with the headers by position: the Workstation column holds
            // HostKey, Last Connect holds StartTime, Last Status Attempt holds LastUpdate, Last
            // Status Connect holds LastConnect, and Platform holds OS.
            foreach (var host in hosts)
            {
                cells = new List<ExpCell>();
                if (expMode == ExportMode.All)
                {
                    cells.Add(new ExpCell(host.HostId.ToString(), typeof(string), expTo));
                    cells.Add(new ExpCell(host.HostKey, typeof(string), expTo));
                }
                cells.Add(new ExpCell(host.DisplayName, typeof(string), expTo));
                if (IsOperationModeHosted) {
                    cells.Add( new ExpCell(host.Subscription, typeof(string), expTo) );
                }
                cells.Add(new ExpCell(host.IpAddress, typeof(string), expTo));
                cells.Add(new ExpCell(host.HostVersion, typeof(string), expTo));
                cells.Add(new ExpCell(host.LastStatusDisplay, typeof(string), expTo));
                cells.Add(new ExpCell(host.StartTime, typeof(string), expTo));
                cells.Add(new ExpCell(host.HostPIN, typeof(string), expTo));
                cells.Add(new ExpCell(host.LoggedInUser, typeof(string), expTo));
                if (expMode == ExportMode.All)
                {
                    // Protocol and port are combined into one cell as "protocol on port". Any host
                    // type other than Workstation is written as User.
                    cells.Add(new ExpCell(string.Format("{0} on {1}", host.Protocol, host.PortDisplay), typeof(string), expTo));
                    cells.Add(new ExpCell(host.HostType == HostType.Workstation ? "Workstation" : "User", typeof(string), expTo));
                    cells.Add(new ExpCell(host.LastUpdate, typeof(string), expTo));
                    cells.Add(new ExpCell(host.LastConnect, typeof(string), expTo));
                    cells.Add(new ExpCell(host.OS, typeof(string), expTo));
                    // The last status is written as lowercase hex with a 0x prefix; for example, a
                    // status of 255 becomes "0xff".
                    cells.Add(new ExpCell("0x" + host.LastStatus.ToString("x"), typeof(string), expTo));
                    cells.Add(new ExpCell(host.StationName, typeof(string), expTo));
                    cells.Add(new ExpCell(host.MachineName, typeof(string), expTo));
                    cells.Add(new ExpCell(host.MacAddress, typeof(string), expTo));
                    cells.Add(new ExpCell(host.LastStatusIsControlConnection ? "Yes" : "No", typeof(string), expTo));
                    cells.Add(new ExpCell(host.LastKnownIpAddress, typeof(string), expTo));
                    cells.Add(new ExpCell(host.IsSharedSecret ? "Yes" : "No", typeof(string), expTo));
                    cells.Add(new ExpCell(host.IsRunning ? "Yes" : "No", typeof(string), expTo));
                    cells.Add(new ExpCell(host.IsKnownGateway ? "Yes" : "No", typeof(string), expTo));
                    // Capabilities is the only data cell created with typeof(int); every other
                    // cell uses typeof(string).
                    cells.Add(new ExpCell(host.HostCaps.ToString(), typeof(int), expTo));
                }
                rows.Add(new ExpRow(cells));
            }

            return rows;
        }

        /// <summary>
        /// Searches the hosts redirect.
        /// </summary>
        /// <returns>json result</returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult SearchHostsRedirect(string hostList)
        {
            try
            {
                // The posted list is URL-decoded as UTF-8 and then encoded as a URL token, which
                // Index decodes with UrlTokenDecode.
                var decodedStationNames = System.Web.HttpUtility.UrlDecode(hostList, System.Text.Encoding.UTF8);
                var encodedStationName = HttpServerUtility.UrlTokenEncode(System.Text.Encoding.UTF8.GetBytes(decodedStationNames));

                // Clears the stored group, so that later Index visits without a groupId fall back
                // to MyHostId.
                HttpContext.Session["LastSelectedGroupId"] = null;

                // Returns JSON with an OK status and an Index URL for the client. Because the URL
                // names MyHostId as groupId explicitly, Index also expands that group's ancestors.
                return new JsonResult { Data = new { status = JsonStatus(JSONStatus.OK), redirect = Url.Action("Index", new { groupId = SessionRepository.MyHostId, stationName = encodedStationName }) } };
            }
            catch (Exception e)
            {
                Proxy.Log.LogManager.PrxLog.WriteWarning("HostsController::SelectHostRedirect");
                LogManager.PrxLog.WriteException(e);

                this.LogOffRedirectError = IsSqlException(e) ? DBCONNECTIONERROR : UNEXPECTEDERROR;
                return GenerateJsonResultLogoff(IsSqlException(e) ? DBCONNECTIONERROR : UNEXPECTEDERROR);
            }
        }
        #endregion
        #endregion

        #region Services

        /// <summary>
        /// Searches the host by name.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="hostId">The host id.</param>
        /// <param name="managedOnly">if set to <c>true</c> [managed only].</param>
        /// <returns>
        /// If the search returned > 50 results no results, Otherwise a JSON select list of host ids and station names.
        /// </returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult SearchHostByName(string text, string hostId, bool managedOnly)
        {
            try
            {
                if (!CheckInitialization(true))
                {
                    LogManager.PrxLog.WriteWarning("HostsController::SearchHostByName::GatewayDisconnect");
                    this.LogOffRedirectError = CheckInitializationFailedError();
                    return GenerateContentResultLogoff(CheckInitializationFailedError());
                }

                text = ProxyUtils.DecodeInput(text);

                IEnumerable<ProxyHost> lstProxyHosts = null;

                // Exactly one input is used. A hostId with empty text looks up that single host,
                // and text with no hostId runs an escaped name search. When both or neither are
                // given, an empty list is returned. A hostId that is not a valid Guid makes
                // Guid.Parse throw, and that ends in the general error result.
                if (hostId != null && string.IsNullOrEmpty(text))
                {
                    ProxyHostCollection proxyHostCollection = new ProxyHostCollection();
                    ProxyHost proxyHost = SessionUserHostRepository.GetHostById(Guid.Parse(hostId), ProxyUserCategory, GatewayUserTimeOffset, UserDateTimeFormat, ProxyTokenId, false, IsOperationModeHosted);
                    if (proxyHost != null)
                    {
                        proxyHostCollection.Add(proxyHost);
                    }
                    lstProxyHosts = proxyHostCollection.ToList();
                }
                else if (hostId == null && !string.IsNullOrEmpty(text))
                {
                    lstProxyHosts = SessionUserHostRepository.SearchHostByName(ProxyUtils.EscapeInputString(text), ProxyUserCategory, GatewayUserTimeOffset, UserDateTimeFormat, ProxyTokenId, managedOnly, IsOperationModeHosted);
                }
                else {
                    return new JsonResult { Data = new SelectList(new UserHostCollection(), "HostId", "StationName") };
                }

                // More than 50 matches returns an empty list instead of a shortened one, so the
                // caller has to narrow the text.
                if (lstProxyHosts != null && lstProxyHosts.Count() > 50)
                {
                    return new JsonResult { Data = new SelectList(new UserHostCollection(), "HostId", "StationName") };
                }

                // Each select-list option takes its value from HostId and its label from
                // StationName.
                return new JsonResult { Data = new SelectList(lstProxyHosts, "HostId", "StationName"), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (InvalidSessionStartException)
            {
                LogManager.PrxLog.WriteWarning("HostsController::SearchHostByName::InvalidSessionStart");
                this.LogOffRedirectError = SERVERSESSIONERROR;
                return GenerateContentResultLogoff(SERVERSESSIONERROR);
            }
            catch (Exception e)
            {
                LogManager.PrxLog.WriteWarning("HostsController::SearchHostByName");
                LogManager.PrxLog.WriteException(e);
                this.LogOffRedirectError = IsSqlException(e) ? DBCONNECTIONERROR : UNEXPECTEDERROR;
                return GenerateContentResultError(e);
            }
        }

        /// <summary>
        /// Deletes the host.
        /// </summary>
        /// <param name="hostKey">The host key.</param>
        /// <returns>Json Result</returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteHost(string hostKey)
        {
            try
            {
                // The key pattern is checked only when a key is given. An empty or null key skips
                // this check and goes on to the permission check.
                if (!string.IsNullOrEmpty(hostKey))
                {
                    if (!ProxyUtils.ValidateKeyPattern(hostKey))
                    {
                        LogManager.PrxLog.WriteWarning("HostsController::DeleteHost - Invalid hostKey:{0} value passed.", hostKey);
                        throw new BrineLioException("Host key is invalid.");
                    }
                }

                if (!CheckInitialization(true))
                {
                    LogManager.PrxLog.WriteWarning("HostsController::DeleteHost::GatewayDisconnect");
                    this.LogOffRedirectError = CheckInitializationFailedError();
                    return GenerateJsonResultLogoff(CheckInitializationFailedError());
                }

                var gatewayContext = GatewayContext;

                // The delete runs only when the access mask of the host grants DELETE. Without
                // that permission the delete is skipped, and the same empty JSON result is still
                // returned.
                if (gatewayContext.SecurityManager.CheckPermission(DELETE, HostAccess(hostKey).HostRights.AccessMask))
                {
                    gatewayContext.ProxyGatewayManager.DeleteHost(hostKey);
                }

                return JsonEmptyResult();
            }
            catch (InvalidSessionStartException)
            {
                LogManager.PrxLog.WriteWarning("HostsController::DeleteHost::InvalidSessionStart");
                this.LogOffRedirectError = SERVERSESSIONERROR;
                return GenerateJsonResultLogoff(SERVERSESSIONERROR);
            }
            catch (Exception e)
            {
                LogManager.PrxLog.WriteWarning("HostsController::DeleteHost");
                LogManager.PrxLog.WriteException(e);
                // A key that fails validation throws BrineLioException, which is returned here as
                // a JSON error and does not log the user off.
                return GenerateJsonResult(e);
            }
        }
        #endregion
    }
}
