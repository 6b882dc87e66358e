/*
 * Serves four analytics audit reports: connections, service events, recordings and licenses. Each
 * report has three actions. A GET checks gateway context, access and role, then renders an empty
 * page. A POST feeds a Kendo grid with filtered, sorted and paged JSON. A second POST builds a CSV
 * or Excel export. Every POST turns the literal text null into a real null, decodes and escapes
 * the free-text filters, defaults the time window to the last day and reads rows through
 * PrxReportDataManager. In hosted mode, sub-administrators and sub-auditors see only rows of their
 * own subscription, filtered in memory after the fetch. Exports are built as a header row plus
 * data rows, stored in session under a fresh GUID and answered with a JSON download path.
 */
using Kendo.Mvc;
using Kendo.Mvc.UI;
using Proxy.Common;
using Proxy.Common.Enums;
using Proxy.Common.Utils;
using Proxy.Data;
using Proxy.Entity.Web;
using static Proxy.Log.LogManager;
using Proxy.PrxException;
using BrineLio.Core;
using BrineLio.Helpers;
using BrineLio.Models.Home;
using BrineLio.Models.Misc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.ComponentModel;
using System.Web.Mvc;
using log = BrineLio.Core.LogManager;
using RM = ProxyMessages.ResxCommonRes;

namespace BrineLio.Controllers
{
	/// <summary>
	/// The reports controller class.
	/// </summary>
	public class ReportsController : RefactorController
	{
		#region Controller Actions

		/// <summary>
		/// The default view when first accessing Analytics
		/// </summary>
		/// <returns>The action result.</returns>
		[AcceptVerbs(HttpVerbs.Get | HttpVerbs.Head)]
		public ActionResult Index()
		{
			// Index has no page of its own. Any GET or HEAD on it is sent on to the connection
			// audit page, so that page is the entry point of the analytics section.
			return RedirectToAction("ConnectionAudit");
		}

		/// <summary>
		/// The default view when first accessing Connection Audit
		/// </summary>
		/// <returns>The action result.</returns>
		[AcceptVerbs(HttpVerbs.Get | HttpVerbs.Head)]
		public ActionResult ConnectionAudit()
		{
			// The page carries no rows. The grid loads them afterwards through GetConnectionAudit,
			// so this action only gates access and fills ViewData for the view. Every step below
			// can end the request early, and the order matters: context, then access setup, then
			// disabled links, then role, then query string.
			try
			{
				// A missing gateway context shows the logon view directly. The failures below
				// instead go to LogOffUrl with a message in LogOffRedirectError.
				if (!CheckGatewayContext())
				{
					return View("~/Views/Account/LogOn.aspx");
				}

				// When access setup fails, the logoff message comes from
				// CheckInitializationFailedError. The role check below is never reached.
				if (!SetTopLevelAccess())
				{
					LogOffRedirectError = CheckInitializationFailedError();
					return Redirect(LogOffUrl);
				}

				// Runs only after SetTopLevelAccess has succeeded, and before the role check. It
				// may mark the license audit link as disabled in the navigation.
				ProcessDisabledLinks();
				// Both the role for this section and the analytics submenu flag must hold. Failing
				// either one logs the user off with the access-denied message.
				if (!CheckUserAccessByRole("Section.Analytics.ConnectionsAudit") || !DisplayAnalyticsSubMenu)
				{
					LogOffRedirectError = RM.ACCESSDENIED;
					return Redirect(LogOffUrl);
				}

				// The page takes no parameters, so a request that carries any query string is
				// answered with 403 instead of being rendered.
				if (Request.QueryString.Count > 0)
				{
					return new HttpStatusCodeResult(HttpStatusCode.Forbidden, "Forbidden: improper query string");
				}

				// The session key SECONDARYNAVIGATIONSECTIONID is shared by all analytics pages.
				// Each page overwrites it with its own section id, so it always names the last
				// page opened.
				PrxContext.Current.HttpContext.Session["SECONDARYNAVIGATIONSECTIONID"] = "Section.Analytics.ConnectionsAudit";

				// These two values are the only per-user data the view receives: the calendar
				// format string and the user's current local time from GetUserLocalTime.
				ViewData["UserDateTimeFormat"] = CalendarDateTimeFormat;
				ViewData["UserTime"] = GetUserLocalTime();

				var count = 0;
				var connectionData = new ProxyConnectionDataCollection();

				// Sets up the quick-search box. Its button calls the client-side
				// SearchConnectionAudit function, and its label is Connection Mode.
				ViewData["QuickSearchModel"] = new QuickSearch
				{
					LabelClass = "detailWidth",
					Width = 360,
					ClickAction = "SearchConnectionAudit()",
					DefaultValue = string.Empty,
					Hint = "Contains",
					Label = "Connection Mode",
					DisplayAdvancedLink = true,
					DisplayRequired = false,
					ReSize = false
				};

				// Total is zero because no rows are loaded on this request.
				ViewData["Total"] = count;
				return View("ConnectionAudit");
			}
			catch (Exception ex)
			{
				// Any failure above is logged and then mapped to one of two logoff messages: the
				// database-connection message when IsSqlException recognizes the exception,
				// otherwise the unexpected-error message.
				PrxLog.WriteWarning("ReportsController::ConnectionAudit");
				log.PrxLog.WriteException(ex);
				LogOffRedirectError = IsSqlException(ex) ? RM.DBCONNECTIONERROR : RM.UNEXPECTEDERROR;
				return Redirect(LogOffUrl);
			}
		}

		/// <summary>
		/// The Get Connection Audit.
		/// </summary>
		/// <param name="request">The request param.</param>
		/// <param name="applicationName">The application name.</param>
		/// <param name="ipAddress">The ip address.</param>
		/// <param name="clientUser">The  client user name.</param>
		/// <param name="clientUserAuthority">The  client user authority.</param>
		/// <param name="subscription">The subscription.</param>
		/// <param name="startTime">The start time.</param>
		/// <param name="endTime">The end time.</param>
		/// <param name="connectionStatus">The connection status.</param>
		/// <returns>The result.</returns>
		[HttpPost]
		[ValidateAntiForgeryToken]
		public ActionResult GetConnectionAudit(
			[DataSourceRequest] DataSourceRequest request,
			string applicationName,
			string ipAddress,
			string clientUser,
			string clientUserAuthority,
			string subscription,
			string startTime,
			string endTime,
			byte? connectionStatus)
		{
			// Grid data source for the connection audit. The string filters are normalized and
			// decoded, and the whole matching set is fetched in one call. The set is cut to the
			// caller's subscription if needed and then paged in memory. Total reports the size of
			// the set before paging, so the grid's pager counts filtered rows.
			try
			{
				// The time fields are cleared only when they hold the literal text null. An empty
				// string is left as it is, and the IsNullOrEmpty checks below treat it the same as
				// null.
				if (!string.IsNullOrEmpty(startTime) && startTime.Equals("null"))
				{
					startTime = null;
				}

				if (!string.IsNullOrEmpty(endTime) && endTime.Equals("null"))
				{
					endTime = null;
				}

				// For the text filters, both an empty value and the literal text null become a
				// real null. A null passes through the escaping step unchanged and means no filter
				// on that field.
				if (string.IsNullOrEmpty(applicationName) || applicationName.Equals("null"))
				{
					applicationName = null;
				}

				if (string.IsNullOrEmpty(ipAddress) || ipAddress.Equals("null"))
				{
					ipAddress = null;
				}

				if (string.IsNullOrEmpty(clientUser) || clientUser.Equals("null"))
				{
					clientUser = null;
				}

				if (string.IsNullOrEmpty(clientUserAuthority) || clientUserAuthority.Equals("null"))
				{
					clientUserAuthority = null;
				}

				if (string.IsNullOrEmpty(subscription) || subscription.Equals("null"))
				{
					subscription = null;
				}

				// total receives the data manager's own count, but the grid never sees it.
				// filteredTotal, the count after the subscription filter, is the value placed in
				// the result.
				var total = 0;
				var filteredTotal = 0;
				IEnumerable<ProxyConnectionData> connectionData = null;

				// Page 0 with PageSize 0 is answered with an empty set and a total of zero,
				// without touching the database.
				if (request.Page == 0 && request.PageSize == 0)
				{
					connectionData = new ProxyConnectionDataCollection();
					filteredTotal = 0;
				}
				else
				{
					// The default window is the 24 hours that end at the current UTC time. Each
					// end is replaced only if the client sent a value for it.
					var currentTime = DateTime.UtcNow;

					var beginTimeValue = currentTime.AddDays(-1);
					var endTimeValue = currentTime;

					byte? status = null;

					// ParseDateTime returns a nullable value. An unparsable time either throws
					// inside the call or leaves null, and then .Value throws. Both cases land in
					// the catch below, so one bad field rejects the whole request.
					try
					{
						if (!string.IsNullOrEmpty(startTime))
						{
							beginTimeValue = TransformUtils.ParseDateTime(ProxyUtils.DecodeInput(startTime)).Value;
						}

						if (!string.IsNullOrEmpty(endTime))
						{
							endTimeValue = TransformUtils.ParseDateTime(ProxyUtils.DecodeInput(endTime)).Value;
						}
					}
					catch (Exception)
					{
						log.PrxLog.WriteWarning("ReportsController::GetConnectionAudit - Invalid Start Time: {0} OR End Time: {1}  passed.", ProxyUtils.DecodeInput(startTime), ProxyUtils.DecodeInput(endTime));
						// A bad time ends the request with the ConnectionAudit view and an empty
						// collection, not a JSON grid result. Both decoded inputs are logged
						// first.
						return View("ConnectionAudit", new ProxyConnectionDataCollection());
					}

					// Only 0 and 1 are passed on as a status filter. Null, or any byte from 2 up,
					// becomes null, which means both statuses. For example, 1 stays 1, while 2 and
					// 255 become null.
					status = (connectionStatus.HasValue && connectionStatus.Value < 2) ? connectionStatus : null;

					// Builds a comma-separated list of "column ASC" or "column DESC" entries from
					// the grid's sort descriptors. Display-only columns are mapped to the columns
					// the data manager sorts on.
					var sortExp = new StringBuilder();
					var firstTime = true;
					// When a sort is present, page 0 becomes page 1, so the (Page - 1) * PageSize
					// skip below starts at zero.
					if (request.Sorts.Count > 0 && request.Page == 0)
					{
						request.Page = 1;
					}

					foreach (var sortDescription in request.Sorts)
					{
						var sortCol = sortDescription.Member;
						// Only names made of letters, digits and underscores reach the sort text,
						// because the text is handed on as one raw string. A null or non-matching
						// member is dropped without an error.
						if (sortCol == null || !Regex.IsMatch(sortCol, @"^[A-Za-z0-9_]+$"))
						{
							continue;
						}

						// The separator is written only before a kept entry that is not the first,
						// so skipped entries never leave a stray comma.
						if (!firstTime)
						{
							sortExp.Append(", ");
						}

						// Example: BeginTimeDisplay ascending, then ClientAddress descending,
						// produces "BeginTime ASC, ClientAddressSortable DESC". Subscription maps
						// to Tenant, and any other name passes through unchanged.
						if (sortCol.Equals("BeginTimeDisplay"))
						{
							sortCol = "BeginTime";
						}
						else if (sortCol.Equals("EndTimeDisplay"))
						{
							sortCol = "EndTime";
						}
						else if (sortCol.Equals("ClientAddress"))
						{
							sortCol = "ClientAddressSortable";
						}
						else if (sortCol.Equals("Subscription"))
						{
							sortCol = "Tenant";
						}
						sortExp.AppendFormat("{0} {1}", sortCol, (sortDescription.SortDirection == ListSortDirection.Ascending ? "ASC" : "DESC"));
						firstTime = false;
					}

					// Each free-text filter is decoded from its client encoding and then escaped
					// for the query. A null or empty value stays as it is. The application-name
					// filter travels in the slot named userName.
					var userName = string.IsNullOrEmpty(applicationName) ? applicationName : ProxyUtils.EscapeInputStringQuery(ProxyUtils.DecodeInput(applicationName));
					var clientUserEnc = string.IsNullOrEmpty(clientUser) ? clientUser : ProxyUtils.EscapeInputStringQuery(ProxyUtils.DecodeInput(clientUser));
					var clientUserAuthorityEnc = string.IsNullOrEmpty(clientUserAuthority) ? clientUserAuthority : ProxyUtils.EscapeInputStringQuery(ProxyUtils.DecodeInput(clientUserAuthority));
					var ipAddressEnc = string.IsNullOrEmpty(ipAddress) ? ipAddress : ProxyUtils.EscapeInputStringQuery(ProxyUtils.DecodeInput(ipAddress));
					var subscriptionEnc = string.IsNullOrEmpty(subscription) ? subscription : ProxyUtils.EscapeInputStringQuery(ProxyUtils.DecodeInput(subscription));

					ProxyConnectionDataCollection connectionDataCol = null;
					// connectionData ends up as a deferred Skip/Take over the collection. It is
					// enumerated only when the JSON result is written, which happens after this
					// block has disposed the manager.
					using (var reportDataManager = new PrxReportDataManager())
					{
						// Requests rows 0 to int.MaxValue, which is every match, already sorted.
						// Paging happens afterwards in memory so that it follows the subscription
						// filter instead of preceding it.
						var data = reportDataManager.GetConnectionData(0, int.MaxValue, sortExp.ToString(), clientUserEnc, clientUserAuthorityEnc, ipAddressEnc, beginTimeValue, endTimeValue, status, userName, subscriptionEnc, out total, GatewayUserTimeOffset, UserDateTimeFormat);

						// Hosted sub-administrators and sub-auditors keep only rows whose
						// Subscription equals AccountSubscription, compared without regard to
						// case. Every other user receives the fetched collection as it is.
						if ((IsOperationModeHosted && (ProxyUserCategory == UserCategoryEnum.SubAdministrator || ProxyUserCategory == UserCategoryEnum.SubAuditor)))
						{
							//Replace with subscription specific data only
							connectionDataCol = new ProxyConnectionDataCollection();
							foreach (var connData in data)
							{
								if (string.Compare(connData.Subscription, AccountSubscription, true) == 0)
								{
									connectionDataCol.Add(connData);
								}
							}
						}
						else
						{
							connectionDataCol = data;
						}

						// Example: 230 filtered rows, page 3 and size 50 give Total 230 and rows
						// 101 to 150, because 100 rows are skipped and 50 taken.
						filteredTotal = connectionDataCol.Count;
						connectionData = connectionDataCol.Skip((request.Page - 1) * request.PageSize).Take(request.PageSize);
					}
				}

				ViewData["Total"] = filteredTotal;
				var result = new DataSourceResult
				{
					Data = connectionData,
					Total = filteredTotal
				};
				return Json(result, JsonRequestBehavior.AllowGet);
			}
			catch (Exception ex)
			{
				// A failure sets the logoff message the same way the page action does. The grid's
				// caller then receives a content result reading logoff, not a redirect.
				PrxLog.WriteWarning("ReportsController::GetConnectionAudit");
				log.PrxLog.WriteException(ex);
				LogOffRedirectError = IsSqlException(ex) ? RM.DBCONNECTIONERROR : RM.UNEXPECTEDERROR;
				return GenerateContentResult("logoff");
			}
		}

		/// <summary>
		/// The Export Connection Audit.
		/// </summary>
		/// <param name="applicationName">The application name.</param>
		/// <param name="ipAddress">The ip address.</param>
		/// <param name="clientUser">The client user.</param>
		/// <param name="clientUserAuthority">The client user authority.</param>
		/// <param name="subscription">The subscription.</param>
		/// <param name="startTime">The start time.</param>
		/// <param name="endTime">The end time.</param>
		/// <param name="connectionStatus">The connection status.</param>
		/// <param name="pageNum">The page number.</param>
		/// <param name="pageSize">The page size.</param>
		/// <param name="expType">The Export Type.</param>
		/// <param name="expMode">The Export Mode.</param>
		/// <param name="expPage">Export Data Scope</param>
		/// <returns>The result.</returns>
		[HttpPost]
		[ValidateAntiForgeryToken]
		public ActionResult ExportConnectionAudit(
			string applicationName,
			string ipAddress,
			string clientUser,
			string clientUserAuthority,
			string subscription,
			string startTime,
			string endTime,
			byte? connectionStatus,
			int pageNum,
			int pageSize,
			string expType,
			string expMode,
			string expPage)
		{
			// Builds the connection audit file. It applies the grid's filters, but the rows it
			// fetches are neither sorted nor paged. It can keep one page of them, writes CSV or
			// Excel into session and returns the download path. Every error, including an empty
			// result, reaches the client as JSON through GenerateJsonResult.
			try
			{
				if (!string.IsNullOrEmpty(startTime) && startTime.Equals("null"))
				{
					startTime = null;
				}

				if (!string.IsNullOrEmpty(endTime) && endTime.Equals("null"))
				{
					endTime = null;
				}

				if (string.IsNullOrEmpty(applicationName) || applicationName.Equals("null"))
				{
					applicationName = null;
				}

				if (string.IsNullOrEmpty(subscription) || subscription.Equals("null"))
				{
					subscription = null;
				}

				if (string.IsNullOrEmpty(ipAddress) || ipAddress.Equals("null"))
				{
					ipAddress = null;
				}

				if (string.IsNullOrEmpty(clientUser) || clientUser.Equals("null"))
				{
					clientUser = null;
				}

				if (string.IsNullOrEmpty(clientUserAuthority) || clientUserAuthority.Equals("null"))
				{
					clientUserAuthority = null;
				}

				if (string.IsNullOrEmpty(subscription) || subscription.Equals("null"))
				{
					subscription = null;
				}

				// filteredCount receives the data manager's count, but the export works from the
				// rows themselves. Bounds 0 and int.MaxValue ask for every match.
				var filteredCount = 0;
				var pageLowerBound = 0;
				var pageUpperBound = int.MaxValue;

				var expDataScope = 0;
				var scopeStatus = false;
				// expPage selects the export scope. The file is cut to one page only when expPage
				// parses to ExportDataScope.ExportCurrent. A missing or unparsable value exports
				// everything.
				if (int.TryParse(expPage, out expDataScope) && expDataScope == (int)ExportDataScope.ExportCurrent)
				{
					scopeStatus = true;
				}

				// The default window is the last day ending at GetUserLocalTime(), where the grid
				// action uses DateTime.UtcNow.
				var currentTime = GetUserLocalTime();

				var beginTimeValue = currentTime.AddDays(-1);
				var endTimeValue = currentTime;

				byte? status = null;
				// Unlike the grid action, a bad time here throws a BrineLioException with a parse
				// message. The outer catch turns it into a JSON error for the client.
				if (!string.IsNullOrEmpty(startTime))
				{
					try
					{
						beginTimeValue = TransformUtils.ParseDateTime(ProxyUtils.DecodeInput(startTime)).Value;
					}
					catch (Exception ex)
					{
						throw new BrineLioException(string.Format(RM.ERRORPARSING, "Start Time(From)"), ex);
					}
				}

				if (!string.IsNullOrEmpty(endTime))
				{
					try
					{
						endTimeValue = TransformUtils.ParseDateTime(ProxyUtils.DecodeInput(endTime)).Value;
					}
					catch (Exception ex)
					{
						throw new BrineLioException(string.Format(RM.ERRORPARSING, "Start Time(To)"), ex);
					}
				}

				// The status rule is the same as the grid's: 0 and 1 filter, and null or anything
				// higher does not.
				status = (connectionStatus.HasValue && connectionStatus.Value < 2) ? connectionStatus : null;

				var userName = string.IsNullOrEmpty(applicationName) ? applicationName : ProxyUtils.EscapeInputStringQuery(ProxyUtils.DecodeInput(applicationName));
				var clientUserEnc = string.IsNullOrEmpty(clientUser) ? clientUser : ProxyUtils.EscapeInputStringQuery(ProxyUtils.DecodeInput(clientUser));
				var clientUserAuthorityEnc = string.IsNullOrEmpty(clientUserAuthority) ? clientUserAuthority : ProxyUtils.EscapeInputStringQuery(ProxyUtils.DecodeInput(clientUserAuthority));
				var ipAddressEnc = string.IsNullOrEmpty(ipAddress) ? ipAddress : ProxyUtils.EscapeInputStringQuery(ProxyUtils.DecodeInput(ipAddress));
				var subscriptionEnc = string.IsNullOrEmpty(subscription) ? subscription : ProxyUtils.EscapeInputStringQuery(ProxyUtils.DecodeInput(subscription));

				ProxyConnectionDataCollection connectionDataCol = null;
				using (var reportDataManager = new PrxReportDataManager())
				{
					// The sort text is null, so the data manager receives no ordering from this
					// action.
					var data = reportDataManager.GetConnectionData(pageLowerBound, pageUpperBound, null, clientUserEnc, clientUserAuthorityEnc, ipAddressEnc, beginTimeValue, endTimeValue, status, userName, subscriptionEnc, out filteredCount, GatewayUserTimeOffset, UserDateTimeFormat);
					if ((IsOperationModeHosted && (ProxyUserCategory == UserCategoryEnum.SubAdministrator || ProxyUserCategory == UserCategoryEnum.SubAuditor)))
					{
						//Replace with subscription specific data only
						connectionDataCol = new ProxyConnectionDataCollection();
						foreach (var connData in data)
						{
							if (string.Compare(connData.Subscription, AccountSubscription, true) == 0)
							{
								connectionDataCol.Add(connData);
							}
						}
					}
					else
					{
						connectionDataCol = data;
					}

					// An empty result after the subscription filter becomes the no-rows error. The
					// outer catch turns it into JSON, so no file is stored.
					if (connectionDataCol.Count == 0)
					{
						throw new BrineLioException(RM.SEARCHRETURNEDNOROWS);
					}

					var exportMode = 0;
					var exportType = 0;
					// Export mode and type must both parse as integers. They are cast to
					// ExportMode and ExportTo without a range check.
					var modeStatus = int.TryParse(expMode, out exportMode);
					var typeStatus = int.TryParse(expType, out exportType);

					if (modeStatus && typeStatus)
					{
						// The whole set is turned into rows first. The page cut that follows works
						// on those rows and always keeps row 0, the header.
						var exportData = CreateConnectionExportRows(connectionDataCol, (ExportMode)exportMode, (ExportTo)exportType);
						// Example: pageNum 3 and pageSize 50 keep the header plus data rows 101 to
						// 150. pageNum 0 gives a negative skip, which LINQ treats as zero. The
						// Count > 1 check leaves a header-only list untouched.
						if (scopeStatus && exportData.Count > 1)
						{
							var ExportHeader = exportData[0];
							var ExportDataRows = exportData.Skip(1).Skip((pageNum - 1) * pageSize).Take(pageSize).ToList();
							exportData = new List<ExpRow> { ExportHeader };
							exportData.AddRange(ExportDataRows);
						}

						//Export to CSV or Excel
						var fullFilePath = string.Empty;
						// Any type other than ExportTo.CSV, whether or not it is a defined value,
						// produces an Excel file.
						if (exportType == (int)ExportTo.CSV)
						{
							//CSV
							var eKey = Guid.NewGuid().ToString();
							// A fresh GUID keys the generated content in session. The
							// GetExportedFile URL carries that key with the MIME type and file
							// name, and that key is the only link between the URL and the stored
							// content.
							fullFilePath = Url.Action("GetExportedFile", new { fileKey = eKey, fileType = "text/csv", fileName = "ConnectionAudit.csv" });
							PrxContext.Current.HttpContext.Session[eKey] = GenerateCSV(exportData);
						}
						else
						{
							//Excel
							var eKey = Guid.NewGuid().ToString();
							fullFilePath = Url.Action("GetExportedFile", new { fileKey = eKey, fileType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", fileName = "ConnectionAudit.xlsx" });
							PrxContext.Current.HttpContext.Session[eKey] = GenerateExcel("ConnectionAudit", exportData);
						}
						return GenerateJsonFilePathResult(fullFilePath);
					}
					else
					{
						// Reaching this branch means at least one parse failed. The mode is
						// checked first, so a bad mode is reported even when the type is bad too.
						if (!modeStatus)
						{
							throw new Exception("Invalid export mode.");
						}
						if (!typeStatus)
						{
							throw new Exception("Invalid export type.");
						}
						throw new Exception("Unknown Error.");
					}
				}
			}
			catch (Exception ex)
			{
				// Every failure, from a bad time to an empty result, is logged and passed to
				// GenerateJsonResult. Unlike the page and grid actions, this action leaves the
				// logoff message unset.
				log.PrxLog.WriteWarning("ReportsController::ExportConnectionAudit");
				log.PrxLog.WriteException(ex);
				return GenerateJsonResult(ex);
			}
		}

		/// <summary>
		/// The Create Connection Export Rows.
		/// </summary>
		/// <param name="connectionData">The connection data.</param>
		/// <param name="expMode">The Export Mode.</param>
		/// <param name="expTo">The Export To.</param>
		/// <returns>The result.</returns>
		private List<ExpRow> CreateConnectionExportRows(IEnumerable<ProxyConnectionData> connectionData, ExportMode expMode, ExportTo expTo)
		{
			// Returns a list whose first ExpRow is the header and each later ExpRow one
			// connection, with cells in header order. ExportMode.All adds detail columns and
			// hosted mode adds Subscription. Example: All in hosted mode gives 10 columns; any
			// other mode outside hosted mode gives 6.
			var expData = new List<ExpRow>();
			List<ExpCell> expRow = null;

			//Header
			expRow = new List<ExpCell>();
			// Header cells are plain text. The mode and hosted checks here must match those in the
			// row loop below, or values will fall under the wrong headers.
			if (expMode == ExportMode.All)
			{
				expRow.Add(new ExpCell("Host Key"));
				expRow.Add(new ExpCell("Application Id"));
			}
			expRow.Add(new ExpCell("Account Name"));
			expRow.Add(new ExpCell("Account Authority"));
			if (IsOperationModeHosted)
			{
				expRow.Add(new ExpCell("Subscription"));
			}
			expRow.Add(new ExpCell("Connection Mode"));
			expRow.Add(new ExpCell("Account Address"));
			// The time headers append DateTimeOffsetLabel to their names, so the file states the
			// offset used for the displayed times.
			expRow.Add(new ExpCell("Start Time" + DateTimeOffsetLabel));
			expRow.Add(new ExpCell("End Time" + DateTimeOffsetLabel));
			if (expMode == ExportMode.All)
			{
				expRow.Add(new ExpCell("Connection Status"));
			}
			expData.Add(new ExpRow(expRow));

			//Rows
			foreach (var connectionRow in connectionData)
			{
				// Each data cell gets its text, a declared type and the target format. Every cell
				// is declared as string except Connection Status.
				expRow = new List<ExpCell>();
				if (expMode == ExportMode.All)
				{
					expRow.Add(new ExpCell(connectionRow.ClientWksId, typeof(string), expTo));
					expRow.Add(new ExpCell(connectionRow.ClientAppId, typeof(string), expTo));
				}
				expRow.Add(new ExpCell(connectionRow.ClientUser, typeof(string), expTo));
				expRow.Add(new ExpCell(connectionRow.ClientUserAuthority, typeof(string), expTo));
				if (IsOperationModeHosted)
				{
					expRow.Add(new ExpCell(connectionRow.Subscription, typeof(string), expTo));
				}
				// The Connection Mode column is filled from ApplicationName, the same field the
				// application-name filter searches.
				expRow.Add(new ExpCell(connectionRow.ApplicationName, typeof(string), expTo));
				expRow.Add(new ExpCell(connectionRow.ClientAddress, typeof(string), expTo));
				expRow.Add(new ExpCell(connectionRow.BeginTimeDisplay, typeof(string), expTo));
				expRow.Add(new ExpCell(connectionRow.EndTimeDisplay, typeof(string), expTo));
				if (expMode == ExportMode.All)
				{
					// The status is written as its text form but declared as bool, which lets the
					// cell be treated as a boolean in the chosen format.
					expRow.Add(new ExpCell(connectionRow.ConnectionStatus.ToString(), typeof(bool), expTo));
				}
				expData.Add(new ExpRow(expRow));
			}
			return expData;
		}

		/// <summary>
		/// The default view when first accessing Event Audit
		/// </summary>
		/// <returns>The action result.</returns>
		[AcceptVerbs(HttpVerbs.Get | HttpVerbs.Head)]
		public ActionResult EventAudit()
		{
			// The gate is the same as on the connection page, checked here against the
			// Section.Analytics.ServicesAudit role. Rows come later from GetEventAudit.
			try
			{
				if (!CheckGatewayContext())
				{
					return View("~/Views/Account/LogOn.aspx");
				}

				if (!SetTopLevelAccess())
				{
					LogOffRedirectError = CheckInitializationFailedError();
					return Redirect(LogOffUrl);
				}

				ProcessDisabledLinks();
				// The services audit page uses the ServicesAudit role name, so role setup must use
				// that name for this page to open.
				if (!CheckUserAccessByRole("Section.Analytics.ServicesAudit") || !DisplayAnalyticsSubMenu)
				{
					LogOffRedirectError = RM.ACCESSDENIED;
					return Redirect(LogOffUrl);
				}

				if (Request.QueryString.Count > 0)
				{
					return new HttpStatusCodeResult(HttpStatusCode.Forbidden, "Forbidden: improper query string");
				}

				// Replaces the active section in the shared navigation session key with the
				// services audit id.
				PrxContext.Current.HttpContext.Session["SECONDARYNAVIGATIONSECTIONID"] = "Section.Analytics.ServicesAudit";

				ViewData["UserDateTimeFormat"] = CalendarDateTimeFormat;
				ViewData["UserTime"] = GetUserLocalTime();

				var count = 0;

				// The quick-search box here is labelled Host Name and calls the client-side
				// SearchEventAudit function.
				ViewData["QuickSearchModel"] = new QuickSearch
				{
					LabelClass = "detailWidth",
					Width = 360,
					ClickAction = "SearchEventAudit()",
					DefaultValue = string.Empty,
					Hint = "Contains",
					Label = "Host Name",
					DisplayAdvancedLink = true,
					DisplayRequired = false,
					ReSize = false
				};

				ViewData["Total"] = count;
				return View("EventAudit");
			}
			catch (Exception ex)
			{
				// Failures follow the same mapping as the other page actions: the
				// database-connection message for a recognized SQL exception, otherwise the
				// unexpected-error message.
				PrxLog.WriteWarning("ReportsController::EventAudit");
				log.PrxLog.WriteException(ex);
				LogOffRedirectError = IsSqlException(ex) ? RM.DBCONNECTIONERROR : RM.UNEXPECTEDERROR;
				return Redirect(LogOffUrl);
			}
		}

		/// <summary>
		/// The Get Event Audit.
		/// </summary>
		/// <param name="request">The request param.</param>
		/// <param name="stationName">The station name.</param>
		/// <param name="connectionProtocol">The connection protocol.</param>
		/// <param name="port">The port.</param>
		/// <param name="ipAddress">The ip address.</param>
		/// <param name="clientUser">The client user name.</param>
		/// <param name="clientUserAuthority">The  client user authority.</param>
		/// <param name="subscription">The subscription.</param>
		/// <param name="startTime">The start time.</param>
		/// <param name="endTime">The end time.</param>
		/// <param name="connectionStatus">The connection status.</param>
		/// <param name="cbRC">Remote control service flag</param>
		/// <param name="cbCL">Computer List service flag</param>
		/// <param name="cbFT">File Transfer service flag</param>
		/// <param name="cbRP">Single Rebooting Process service flag</param>
		/// <param name="cbAD">Active Directory service flag</param>
		/// <param name="cbCH">Chat service flag</param>
		/// <param name="cbSP">SOCKS Proxy service flag</param>
		/// <param name="cbTM">Telnet-to-multiple-sessions service flag</param>
		/// <returns>The result.</returns>
		[HttpPost]
		[ValidateAntiForgeryToken]
		public ActionResult GetEventAudit(
			[DataSourceRequest] DataSourceRequest request,
			string stationName,
			string connectionProtocol,
			string port,
			string ipAddress,
			string clientUser,
			string clientUserAuthority,
			string subscription,
			string startTime,
			string endTime,
			string connectionStatus,
			string cbRC,
			string cbCL,
			string cbFT,
			string cbRP,
			string cbAD,
			string cbCH,
			string cbSP,
			string cbTM)
		{
			// Grid data source for service events. Compared with the connection grid it adds
			// protocol, port and eight service checkboxes. Its status arrives as text, and the
			// default window ends at user local time. Each event returned to the grid has its
			// hosted-mode flag set.
			try
			{
				if (!string.IsNullOrEmpty(startTime) && startTime.Equals("null"))
				{
					startTime = null;
				}

				if (!string.IsNullOrEmpty(endTime) && endTime.Equals("null"))
				{
					endTime = null;
				}

				if (string.IsNullOrEmpty(stationName) || stationName.Equals("null"))
				{
					stationName = null;
				}

				if (string.IsNullOrEmpty(ipAddress) || ipAddress.Equals("null"))
				{
					ipAddress = null;
				}

				if (string.IsNullOrEmpty(clientUser) || clientUser.Equals("null"))
				{
					clientUser = null;
				}

				if (string.IsNullOrEmpty(clientUserAuthority) || clientUserAuthority.Equals("null"))
				{
					clientUserAuthority = null;
				}

				if (string.IsNullOrEmpty(port) || port.Equals("null"))
				{
					port = null;
				}

				if (string.IsNullOrEmpty(connectionProtocol) || connectionProtocol.Equals("null"))
				{
					connectionProtocol = null;
				}

				// Connection status is text here. Empty or null text becomes null, and the status
				// rule below reads null as a filter for status true.
				if (string.IsNullOrEmpty(connectionStatus) || connectionStatus.Equals("null"))
				{
					connectionStatus = null;
				}

				if (string.IsNullOrEmpty(subscription) || subscription.Equals("null"))
				{
					subscription = null;
				}

				var total = 0;
				var filteredTotal = 0;
				IEnumerable<ProxyEventData> eventData = null;

				if (request.Page == 0 && request.PageSize == 0)
				{
					eventData = new ProxyEventDataCollection();
					filteredTotal = 0;
				}
				else
				{
					// The default window is the last day ending at GetUserLocalTime().
					var currentTime = GetUserLocalTime();

					var beginTimeValue = currentTime.AddDays(-1);
					var endTimeValue = currentTime;

					bool? status = null;

					try
					{
						if (!string.IsNullOrEmpty(startTime))
						{
							beginTimeValue = TransformUtils.ParseDateTime(ProxyUtils.DecodeInput(startTime)).Value;
						}

						if (!string.IsNullOrEmpty(endTime))
						{
							endTimeValue = TransformUtils.ParseDateTime(ProxyUtils.DecodeInput(endTime)).Value;
						}
					}
					catch (Exception)
					{
						log.PrxLog.WriteWarning("ReportsController::GetEventAudit - Invalid Start Time: {0} OR End Time: {1}  passed.", ProxyUtils.DecodeInput(startTime), ProxyUtils.DecodeInput(endTime));
						// A bad time is answered with the EventAudit view and an empty event
						// collection instead of JSON.
						return View("EventAudit", new ProxyEventDataCollection());
					}

					// Status mapping: "2" keeps null, meaning no filter; "0" gives false; any
					// other value, null included, gives true. So a request without a status
					// filters for true events only.
					status = (connectionStatus == "2" ? status : connectionStatus != "0");

					var protocol = connectionProtocol;
					// The value All from the protocol list means no protocol filter.
					if (connectionProtocol == "All")
					{
						protocol = null;
					}

					if (string.IsNullOrEmpty(port))
					{
						port = null;
					}

					// The eight checkbox values become a comma-separated list of service codes, or
					// 0 when none is ticked.
					var serviceFlag = ServicesFlag(cbRC, cbCL, cbFT, cbRP, cbAD, cbCH, cbSP, cbTM);

					var sortExp = new StringBuilder();
					var firstTime = true;
					if (request.Sorts.Count > 0 && request.Page == 0)
					{
						request.Page = 1;
					}

					foreach (var sortDescription in request.Sorts)
					{
						var sortCol = sortDescription.Member;
						if (sortCol == null || !Regex.IsMatch(sortCol, @"^[A-Za-z0-9_]+$"))
						{
							continue;
						}

						if (!firstTime)
						{
							sortExp.Append(", ");
						}

						// Unlike the other grids, these checks are separate ifs rather than
						// else-ifs. Each name is still mapped at most once, because no target name
						// matches a later source name.
						if (sortCol.Equals("UserDisplay"))
						{
							sortCol = "ClientUser";
						}

						if (sortCol.Equals("StationNameDisplay"))
						{
							sortCol = "StationName";
						}

						if (sortCol.Equals("ProtocolDisplay"))
						{
							sortCol = "Protocol";
						}

						if (sortCol.Equals("EventTypeDisplay"))
						{
							sortCol = "EventType";
						}

						if (sortCol.Equals("StartTimeDisplay"))
						{
							sortCol = "StartTime";
						}

						if (sortCol.Equals("UserCategoryDisplay"))
						{
							sortCol = "UserCategory";
						}

						if (sortCol.Equals("EndTimeDisplay"))
						{
							sortCol = "EndTime";
						}

						if (sortCol.Equals("Subscription"))
						{
							sortCol = "Tenant";
						}

						// Example: UserDisplay descending, then StartTimeDisplay ascending, gives
						// "ClientUser DESC, StartTime ASC".
						sortExp.AppendFormat("{0} {1}", sortCol, (sortDescription.SortDirection == ListSortDirection.Ascending ? "ASC" : "DESC"));
						firstTime = false;
					}

					var stationNameEnc = string.IsNullOrEmpty(stationName) ? stationName : ProxyUtils.EscapeInputStringQuery(ProxyUtils.DecodeInput(stationName));
					var clientUserEnc = string.IsNullOrEmpty(clientUser) ? clientUser : ProxyUtils.EscapeInputStringQuery(ProxyUtils.DecodeInput(clientUser));
					var clientUserAuthorityEnc = string.IsNullOrEmpty(clientUserAuthority) ? clientUserAuthority : ProxyUtils.EscapeInputStringQuery(ProxyUtils.DecodeInput(clientUserAuthority));
					var ipAddressEnc = string.IsNullOrEmpty(ipAddress) ? ipAddress : ProxyUtils.EscapeInputStringQuery(ProxyUtils.DecodeInput(ipAddress));
					// The port travels as text through the same decode-and-escape step as the
					// names and addresses.
					var portEnc = string.IsNullOrEmpty(port) ? port : ProxyUtils.EscapeInputStringQuery(ProxyUtils.DecodeInput(port));
					var subscriptionEnc = string.IsNullOrEmpty(subscription) ? subscription : ProxyUtils.EscapeInputStringQuery(ProxyUtils.DecodeInput(subscription));

					ProxyEventDataCollection eventDataCol = null;
					using (var reportDataManager = new PrxReportDataManager())
					{
						// All matches are fetched sorted, with the service list, protocol and port
						// as extra filters, and then paged in memory below.
						var data = reportDataManager.GetEventData(0, int.MaxValue, sortExp.ToString(), clientUserEnc, clientUserAuthorityEnc, ipAddressEnc, beginTimeValue, endTimeValue, status, stationNameEnc, serviceFlag, protocol, portEnc, subscriptionEnc, out total, GatewayUserTimeOffset, UserDateTimeFormat);

						// Both branches set IsOperationModeHosted on each event they keep, so
						// every item in the grid data carries the current hosted mode. Events
						// dropped by the subscription filter are not touched.
						if ((IsOperationModeHosted && (ProxyUserCategory == UserCategoryEnum.SubAdministrator || ProxyUserCategory == UserCategoryEnum.SubAuditor)))
						{
							//Replace with subscription specific data only
							eventDataCol = new ProxyEventDataCollection();
							foreach (var evt in data)
							{
								if (string.Compare(evt.Subscription, AccountSubscription, true) == 0)
								{
									evt.IsOperationModeHosted = IsOperationModeHosted;
									eventDataCol.Add(evt);
								}
							}
						}
						else
						{
							eventDataCol = data;
							foreach (var evt in eventDataCol)
							{
								evt.IsOperationModeHosted = IsOperationModeHosted;
							}
						}

						filteredTotal = eventDataCol.Count;
						// Paging is a deferred Skip/Take as in the connection grid. Total is the
						// count after the subscription filter.
						eventData = eventDataCol.Skip((request.Page - 1) * request.PageSize).Take(request.PageSize);
					}
				}

				ViewData["Total"] = filteredTotal;
				var result = new DataSourceResult
				{
					Data = eventData,
					Total = filteredTotal
				};
				return Json(result, JsonRequestBehavior.AllowGet);
			}
			catch (Exception ex)
			{
				// A failure sets the logoff message and answers the grid with a logoff content
				// result.
				PrxLog.WriteWarning("ReportsController::GetEventAudit");
				log.PrxLog.WriteException(ex);
				LogOffRedirectError = IsSqlException(ex) ? RM.DBCONNECTIONERROR : RM.UNEXPECTEDERROR;
				return GenerateContentResult("logoff");
			}
		}

		/// <summary>
		/// The Export Event Audit.
		/// </summary>
		/// <param name="stationName">The station name.</param>
		/// <param name="connectionProtocol">The connection protocol.</param>
		/// <param name="port">The port.</param>
		/// <param name="ipAddress">The ip address.</param>
		/// <param name="clientUser">The client user.</param>
		/// <param name="clientUserAuthority">The client user authority.</param>
		/// <param name="subscription">The subscription.</param>
		/// <param name="startTime">The start time.</param>
		/// <param name="endTime">The end time.</param>
		/// <param name="connectionStatus">The connection status.</param>
		/// <param name="cbRC">Remote control service flag</param>
		/// <param name="cbCL">Computer List service flag</param>
		/// <param name="cbFT">File Transfer service flag</param>
		/// <param name="cbRP">Single Rebooting Process service flag</param>
		/// <param name="cbAD">Active Directory service flag</param>
		/// <param name="cbCH">Chat service flag</param>
		/// <param name="cbSP">SOCKS Proxy service flag</param>
		/// <param name="cbTM">Telnet-to-multiple-sessions service flag</param>
		/// <param name="pageNum">The page number.</param>
		/// <param name="pageSize">The page size.</param>
		/// <param name="expType">The Export Type.</param>
		/// <param name="expMode">The Export Mode.</param>
		/// <param name="expPage">Export Data Scope</param>
		/// <returns>The result.</returns>
		[HttpPost]
		[ValidateAntiForgeryToken]
		public ActionResult ExportEventAudit(
			string stationName,
			string connectionProtocol,
			string port,
			string ipAddress,
			string clientUser,
			string clientUserAuthority,
			string subscription,
			string startTime,
			string endTime,
			string connectionStatus,
			string cbRC,
			string cbCL,
			string cbFT,
			string cbRP,
			string cbAD,
			string cbCH,
			string cbSP,
			string cbTM,
			int pageNum,
			int pageSize,
			string expType,
			string expMode,
			string expPage)
		{
			// Builds the services audit file. It applies the same filters as GetEventAudit, but
			// without sorting or fetch paging, then trims to one page if the scope asks for it.
			// The CSV or Excel content is stored in session and the download path is returned as
			// JSON.
			try
			{
				if (!string.IsNullOrEmpty(startTime) && startTime.Equals("null"))
				{
					startTime = null;
				}

				if (!string.IsNullOrEmpty(endTime) && endTime.Equals("null"))
				{
					endTime = null;
				}

				if (string.IsNullOrEmpty(stationName) || stationName.Equals("null"))
				{
					stationName = null;
				}

				if (string.IsNullOrEmpty(ipAddress) || ipAddress.Equals("null"))
				{
					ipAddress = null;
				}

				if (string.IsNullOrEmpty(clientUser) || clientUser.Equals("null"))
				{
					clientUser = null;
				}

				if (string.IsNullOrEmpty(clientUserAuthority) || clientUserAuthority.Equals("null"))
				{
					clientUserAuthority = null;
				}

				if (string.IsNullOrEmpty(port) || port.Equals("null"))
				{
					port = null;
				}

				if (string.IsNullOrEmpty(connectionProtocol) || connectionProtocol.Equals("null"))
				{
					connectionProtocol = null;
				}

				if (string.IsNullOrEmpty(connectionStatus) || connectionStatus.Equals("null"))
				{
					connectionStatus = null;
				}

				if (string.IsNullOrEmpty(subscription) || subscription.Equals("null"))
				{
					subscription = null;
				}

				var filteredCount = 0;
				var pageLowerBound = 0;
				var pageUpperBound = int.MaxValue;

				var expDataScope = 0;
				var scopeStatus = false;
				// The scope is current-page only when expPage parses to
				// ExportDataScope.ExportCurrent. Otherwise every matching event is exported.
				if (int.TryParse(expPage, out expDataScope) && expDataScope == (int)ExportDataScope.ExportCurrent)
				{
					scopeStatus = true;
				}

				var currentTime = GetUserLocalTime();

				var beginTimeValue = currentTime.AddDays(-1);
				var endTimeValue = currentTime;

				bool? status = null;
				// Each time is parsed in its own try, so the BrineLioException message names the
				// field that failed. The outer catch returns that message as JSON.
				if (!string.IsNullOrEmpty(startTime))
				{
					try
					{
						beginTimeValue = TransformUtils.ParseDateTime(ProxyUtils.DecodeInput(startTime)).Value;
					}
					catch (Exception ex)
					{
						throw new BrineLioException(string.Format(RM.ERRORPARSING, "Start Time(From)"), ex);
					}
				}

				if (!string.IsNullOrEmpty(endTime))
				{
					try
					{
						endTimeValue = TransformUtils.ParseDateTime(ProxyUtils.DecodeInput(endTime)).Value;
					}
					catch (Exception ex)
					{
						throw new BrineLioException(string.Format(RM.ERRORPARSING, "Start Time(To)"), ex);
					}
				}

				// The status rule is the grid's: "2" means no filter, "0" gives false, and
				// anything else, null included, gives true.
				status = (connectionStatus == "2" ? status : connectionStatus != "0");

				var protocol = connectionProtocol;
				if (connectionProtocol == "All")
				{
					protocol = null;
				}

				// The services list is built exactly as in the grid action, so the grid and the
				// export pass the data manager the same service filter.
				var serviceFlag = ServicesFlag(cbRC, cbCL, cbFT, cbRP, cbAD, cbCH, cbSP, cbTM);

				var stationNameEnc = string.IsNullOrEmpty(stationName) ? stationName : ProxyUtils.EscapeInputStringQuery(ProxyUtils.DecodeInput(stationName));
				var clientUserEnc = string.IsNullOrEmpty(clientUser) ? clientUser : ProxyUtils.EscapeInputStringQuery(ProxyUtils.DecodeInput(clientUser));
				var clientUserAuthorityEnc = string.IsNullOrEmpty(clientUserAuthority) ? clientUserAuthority : ProxyUtils.EscapeInputStringQuery(ProxyUtils.DecodeInput(clientUserAuthority));
				var ipAddressEnc = string.IsNullOrEmpty(ipAddress) ? ipAddress : ProxyUtils.EscapeInputStringQuery(ProxyUtils.DecodeInput(ipAddress));
				var portEnc = string.IsNullOrEmpty(port) ? port : ProxyUtils.EscapeInputStringQuery(ProxyUtils.DecodeInput(port));
				var subscriptionEnc = string.IsNullOrEmpty(subscription) ? subscription : ProxyUtils.EscapeInputStringQuery(ProxyUtils.DecodeInput(subscription));

				ProxyEventDataCollection eventDataCol = null;
				using (var reportDataManager = new PrxReportDataManager())
				{
					var data = reportDataManager.GetEventData(pageLowerBound, pageUpperBound, null, clientUserEnc, clientUserAuthorityEnc, ipAddressEnc, beginTimeValue, endTimeValue, status, stationNameEnc, serviceFlag, protocol, portEnc, subscriptionEnc, out filteredCount, GatewayUserTimeOffset, UserDateTimeFormat);
					// The empty check runs on the fetched rows, before the subscription filter. If
					// a hosted sub-user's subscription matches none of them, the file holds only
					// the header row.
					if (data.Count == 0)
					{
						throw new BrineLioException(RM.SEARCHRETURNEDNOROWS);
					}

					if ((IsOperationModeHosted && (ProxyUserCategory == UserCategoryEnum.SubAdministrator || ProxyUserCategory == UserCategoryEnum.SubAuditor)))
					{
						//Replace with subscription specific data only
						eventDataCol = new ProxyEventDataCollection();
						foreach (var evt in data)
						{
							if (string.Compare(evt.Subscription, AccountSubscription, true) == 0)
							{
								evt.IsOperationModeHosted = IsOperationModeHosted;
								eventDataCol.Add(evt);
							}
						}
					}
					else
					{
						eventDataCol = data;
						foreach (var evt in eventDataCol)
						{
							evt.IsOperationModeHosted = IsOperationModeHosted;
						}
					}

					var exportMode = 0;
					var exportType = 0;
					var modeStatus = int.TryParse(expMode, out exportMode);
					var typeStatus = int.TryParse(expType, out exportType);

					if (modeStatus && typeStatus)
					{
						// Builds rows for the whole filtered set. The current-page cut below then
						// slices rows after the header, not events.
						var exportData = CreateEventExportRows(eventDataCol, (ExportMode)exportMode, (ExportTo)exportType);
						if (scopeStatus && exportData.Count > 1)
						{
							var ExportHeader = exportData[0];
							// Example: pageNum 2 and pageSize 100 keep the header plus data rows
							// 101 to 200.
							var ExportDataRows = exportData.Skip(1).Skip((pageNum - 1) * pageSize).Take(pageSize).ToList();
							exportData = new List<ExpRow> { ExportHeader };
							exportData.AddRange(ExportDataRows);
						}

						//Export to CSV or Excel
						var fullFilePath = string.Empty;
						if (exportType == (int)ExportTo.CSV)
						{
							//CSV
							var eKey = Guid.NewGuid().ToString();
							// Downloads are named ServicesAudit, while GenerateExcel below
							// receives EventAudit as its name.
							fullFilePath = Url.Action("GetExportedFile", new { fileKey = eKey, fileType = "text/csv", fileName = "ServicesAudit.csv" });
							PrxContext.Current.HttpContext.Session[eKey] = GenerateCSV(exportData);
						}
						else
						{
							//Excel
							var eKey = Guid.NewGuid().ToString();
							fullFilePath = Url.Action("GetExportedFile", new { fileKey = eKey, fileType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", fileName = "ServicesAudit.xlsx" });
							PrxContext.Current.HttpContext.Session[eKey] = GenerateExcel("EventAudit", exportData);
						}
						return GenerateJsonFilePathResult(fullFilePath);
					}
					else
					{
						if (!modeStatus)
						{
							throw new Exception("Invalid export mode.");
						}
						if (!typeStatus)
						{
							throw new Exception("Invalid export type.");
						}
						throw new Exception("Unknown Error.");
					}
				}
			}
			catch (Exception ex)
			{
				log.PrxLog.WriteWarning("ReportsController::ExportEventAudit");
				log.PrxLog.WriteException(ex);
				// Every failure is logged and returned through GenerateJsonResult, with no logoff
				// message set.
				return GenerateJsonResult(ex);
			}
		}

		/// <summary>
		/// The Create Event Export Rows.
		/// </summary>
		/// <param name="eventData">The event data.</param>
		/// <param name="expMode">The Export Mode.</param>
		/// <param name="expTo">The Export To.</param>
		/// <returns>The result.</returns>
		private List<ExpRow> CreateEventExportRows(IEnumerable<ProxyEventData> eventData, ExportMode expMode, ExportTo expTo)
		{
			// Header first, then one row per event, with columns switched by ExportMode.All and
			// hosted mode. Any other mode outside hosted mode gives 6 columns. All in hosted mode
			// gives 26: 4 leading detail columns, 2 account columns, Subscription, 4 service and
			// time columns, and 15 trailing detail columns.
			var expData = new List<ExpRow>();
			List<ExpCell> expRow = null;

			//Header
			expRow = new List<ExpCell>();
			if (expMode == ExportMode.All)
			{
				expRow.Add(new ExpCell("Event Id"));
				expRow.Add(new ExpCell("Process Id"));
				expRow.Add(new ExpCell("Host Key"));
				expRow.Add(new ExpCell("Application Id"));
			}
			expRow.Add(new ExpCell("Account Name"));
			expRow.Add(new ExpCell("Account Authority"));
			if (IsOperationModeHosted)
			{
				expRow.Add(new ExpCell("Subscription"));
			}
			expRow.Add(new ExpCell("Host Name"));
			expRow.Add(new ExpCell("Service"));
			expRow.Add(new ExpCell("Start Time" + DateTimeOffsetLabel));
			expRow.Add(new ExpCell("End Time" + DateTimeOffsetLabel));
			if (expMode == ExportMode.All)
			{
				expRow.Add(new ExpCell("Client User"));
				expRow.Add(new ExpCell("Host User"));
				expRow.Add(new ExpCell("Client Address"));
				expRow.Add(new ExpCell("Host Address"));
				expRow.Add(new ExpCell("Connect Time" + DateTimeOffsetLabel));
				expRow.Add(new ExpCell("Service Type"));
				expRow.Add(new ExpCell("Protocol"));
				expRow.Add(new ExpCell("Port"));
				expRow.Add(new ExpCell("Event Protocol"));
				expRow.Add(new ExpCell("Account Type"));
				expRow.Add(new ExpCell("Account Type Code"));
				expRow.Add(new ExpCell("Host Id"));
				expRow.Add(new ExpCell("Workstation Name"));
				expRow.Add(new ExpCell("Machine Name"));
				expRow.Add(new ExpCell("Connection Status"));
			}
			expData.Add(new ExpRow(expRow));

			//Rows
			foreach (var eventRow in eventData)
			{
				// Cells follow the header order exactly. Adding or removing a column needs the
				// same change, under the same condition, in both places.
				expRow = new List<ExpCell>();
				if (expMode == ExportMode.All)
				{
					expRow.Add(new ExpCell(eventRow.EventId.ToString(), typeof(string), expTo));
					expRow.Add(new ExpCell(eventRow.ProcessId.ToString(), typeof(string), expTo));
					expRow.Add(new ExpCell(eventRow.ClientWksId, typeof(string), expTo));
					expRow.Add(new ExpCell(eventRow.ClientAppId, typeof(string), expTo));
				}
				expRow.Add(new ExpCell(eventRow.ClientUser, typeof(string), expTo));
				expRow.Add(new ExpCell(eventRow.ClientUserAuthority, typeof(string), expTo));
				if (IsOperationModeHosted)
				{
					expRow.Add(new ExpCell(eventRow.Subscription, typeof(string), expTo));
				}
				expRow.Add(new ExpCell(eventRow.StationNameDisplay, typeof(string), expTo));
				expRow.Add(new ExpCell(eventRow.EventTypeDisplay, typeof(string), expTo));
				expRow.Add(new ExpCell(eventRow.StartTimeDisplay, typeof(string), expTo));
				expRow.Add(new ExpCell(eventRow.EndTimeDisplay, typeof(string), expTo));
				if (expMode == ExportMode.All)
				{
					// In the detail block, the Client User column takes MasterUser and the Host
					// User column takes ClientUser, following header order.
					expRow.Add(new ExpCell(eventRow.MasterUser, typeof(string), expTo));
					expRow.Add(new ExpCell(eventRow.ClientUser, typeof(string), expTo));
					expRow.Add(new ExpCell(eventRow.ClientAddress, typeof(string), expTo));
					expRow.Add(new ExpCell(eventRow.HostIpAddress, typeof(string), expTo));
					expRow.Add(new ExpCell(eventRow.ConnectTimeDisplay, typeof(string), expTo));
					// EventType and UserCategory are written as their integer codes. Their display
					// texts appear in other columns.
					expRow.Add(new ExpCell(((int)eventRow.EventType).ToString(), typeof(string), expTo));
					expRow.Add(new ExpCell(eventRow.Protocol, typeof(string), expTo));
					expRow.Add(new ExpCell(eventRow.Port, typeof(string), expTo));
					expRow.Add(new ExpCell(eventRow.ProtocolDisplay, typeof(string), expTo));
					expRow.Add(new ExpCell(eventRow.UserCategoryDisplay, typeof(string), expTo));
					expRow.Add(new ExpCell(((int)eventRow.UserCategory).ToString(), typeof(string), expTo));
					expRow.Add(new ExpCell(eventRow.HostId.ToString(), typeof(string), expTo));
					expRow.Add(new ExpCell(eventRow.StationName, typeof(string), expTo));
					expRow.Add(new ExpCell(eventRow.MachineName, typeof(string), expTo));
					// Connection Status is the only cell declared as bool. Numeric ids such as
					// EventId and HostId are declared as strings.
					expRow.Add(new ExpCell(eventRow.ConnectionStatus.ToString(), typeof(bool), expTo));
				}
				expData.Add(new ExpRow(expRow));
			}
			return expData;
		}

		/// <summary>
		/// Services Flag
		/// </summary>
		/// <param name="cbRC">Remote control service flag</param>
		/// <param name="cbCL">Computer List service flag</param>
		/// <param name="cbFT">File Transfer service flag</param>
		/// <param name="cbRP">Single Rebooting Process service flag</param>
		/// <param name="cbAD">Active Directory service flag</param>
		/// <param name="cbCH">Chat service flag</param>
		/// <param name="cbSP">SOCKS Proxy service flag</param>
		/// <param name="cbTM">Telnet-to-multiple-sessions service flag</param>
		/// <returns>A comma-separated list of service codes.</returns>
		private string ServicesFlag(string cbRC, string cbCL, string cbFT, string cbRP, string cbAD, string cbCH, string cbSP, string cbTM)
		{
			// Maps each ticked checkbox to a service code in a fixed order: RC 1, CL 2, FT 3, RP
			// 4, AD 5, CH 6, SP 8, TM 9. Only the exact lowercase text true counts as ticked, so
			// True or on is ignored.
			var flag = new StringBuilder();
			if (!string.IsNullOrEmpty(cbRC) && cbRC.Equals("true"))
			{
				flag.Append("1,");
			}
			if (!string.IsNullOrEmpty(cbCL) && cbCL.Equals("true"))
			{
				flag.Append("2,");
			}
			if (!string.IsNullOrEmpty(cbFT) && cbFT.Equals("true"))
			{
				flag.Append("3,");
			}
			if (!string.IsNullOrEmpty(cbRP) && cbRP.Equals("true"))
			{
				flag.Append("4,");
			}
			if (!string.IsNullOrEmpty(cbAD) && cbAD.Equals("true"))
			{
				flag.Append("5,");
			}
			if (!string.IsNullOrEmpty(cbCH) && cbCH.Equals("true"))
			{
				flag.Append("6,");
			}
			if (!string.IsNullOrEmpty(cbSP) && cbSP.Equals("true"))
			{
				flag.Append("8,");
			}
			if (!string.IsNullOrEmpty(cbTM) && cbTM.Equals("true"))
			{
				flag.Append("9,");
			}

			// Example: RC and FT ticked build "1,3,", and the trailing comma is trimmed to "1,3".
			// With nothing ticked the builder is empty and the result is "0".
			if (!string.IsNullOrEmpty(flag.ToString()))
			{
				return flag.ToString().TrimEnd(',');
			}
			else
			{
				return "0"; //No services
			}
		}

		/// <summary>
		/// The default view when first accessing Recording Audit
		/// </summary>
		/// <returns>The action result.</returns>
		[AcceptVerbs(HttpVerbs.Get | HttpVerbs.Head)]
		public ActionResult RecordingAudit()
		{
			// The gate is the same as on the other pages, checked against the
			// Section.Analytics.RecordingsAudit role. Rows come from GetRecordingAudit.
			try
			{
				if (!CheckGatewayContext())
				{
					return View("~/Views/Account/LogOn.aspx");
				}

				if (!SetTopLevelAccess())
				{
					LogOffRedirectError = CheckInitializationFailedError();
					return Redirect(LogOffUrl);
				}

				ProcessDisabledLinks();
				if (!CheckUserAccessByRole("Section.Analytics.RecordingsAudit") || !DisplayAnalyticsSubMenu)
				{
					LogOffRedirectError = RM.ACCESSDENIED;
					return Redirect(LogOffUrl);
				}

				if (Request.QueryString.Count > 0)
				{
					return new HttpStatusCodeResult(HttpStatusCode.Forbidden, "Forbidden: improper query string");
				}

				// Replaces the active section in the shared navigation session key with the
				// recordings audit id.
				PrxContext.Current.HttpContext.Session["SECONDARYNAVIGATIONSECTIONID"] = "Section.Analytics.RecordingsAudit";

				ViewData["UserDateTimeFormat"] = CalendarDateTimeFormat;
				ViewData["UserTime"] = GetUserLocalTime();

				var count = 0;
				var recordingData = new ProxyRecordingEventCollection();

				// The quick-search box is labelled Host Name and calls the client-side
				// SearchRecordingAudit function.
				ViewData["QuickSearchModel"] = new QuickSearch
				{
					LabelClass = "detailWidth",
					Width = 360,
					ClickAction = "SearchRecordingAudit()",
					DefaultValue = string.Empty,
					Hint = "Contains",
					Label = "Host Name",
					DisplayAdvancedLink = true,
					DisplayRequired = false,
					ReSize = false
				};

				ViewData["Total"] = count;
				return View("RecordingAudit");
			}
			catch (Exception ex)
			{
				// Errors are logged and mapped to the database-connection or unexpected-error
				// logoff message before the redirect.
				PrxLog.WriteWarning("ReportsController::RecordingAudit");
				log.PrxLog.WriteException(ex);
				LogOffRedirectError = IsSqlException(ex) ? RM.DBCONNECTIONERROR : RM.UNEXPECTEDERROR;
				return Redirect(LogOffUrl);
			}
		}

		/// <summary>
		/// The Get Recording Audit.
		/// </summary>
		/// <param name="request">The request param.</param>
		/// <param name="stationName">The station name.</param>
		/// <param name="ipAddress">The ip address.</param>
		/// <param name="clientUser">The client user name.</param>
		/// <param name="clientUserAuthority">The  client user authority.</param>
		/// <param name="subscription">The subscription.</param>
		/// <param name="startTime">The start time.</param>
		/// <param name="endTime">The end time.</param>
		/// <returns>The result.</returns>
		[HttpPost]
		[ValidateAntiForgeryToken]
		public ActionResult GetRecordingAudit(
			[DataSourceRequest] DataSourceRequest request,
			string stationName,
			string ipAddress,
			string clientUser,
			string clientUserAuthority,
			string subscription,
			string startTime,
			string endTime)
		{
			// Grid data for recording events. Unlike the other grids it has no shortcut for page 0
			// with size 0 and no status filter. It passes the decoded gateway name to the data
			// call and groups the paged rows by GroupColumn before returning them.
			try
			{
				if (!string.IsNullOrEmpty(startTime) && startTime.Equals("null"))
				{
					startTime = null;
				}

				if (!string.IsNullOrEmpty(endTime) && endTime.Equals("null"))
				{
					endTime = null;
				}

				if (string.IsNullOrEmpty(stationName) || stationName.Equals("null"))
				{
					stationName = null;
				}

				if (string.IsNullOrEmpty(ipAddress) || ipAddress.Equals("null"))
				{
					ipAddress = null;
				}

				if (string.IsNullOrEmpty(clientUser) || clientUser.Equals("null"))
				{
					clientUser = null;
				}

				if (string.IsNullOrEmpty(clientUserAuthority) || clientUserAuthority.Equals("null"))
				{
					clientUserAuthority = null;
				}

				if (string.IsNullOrEmpty(subscription) || subscription.Equals("null"))
				{
					subscription = null;
				}

				var filteredTotal = 0;

				// The default window is the last day ending at GetUserLocalTime().
				var currentTime = GetUserLocalTime();

				var beginTimeValue = currentTime.AddDays(-1);
				var endTimeValue = currentTime;

				try
				{
					if (!string.IsNullOrEmpty(startTime))
					{
						beginTimeValue = TransformUtils.ParseDateTime(ProxyUtils.DecodeInput(startTime)).Value;
					}

					if (!string.IsNullOrEmpty(endTime))
					{
						endTimeValue = TransformUtils.ParseDateTime(ProxyUtils.DecodeInput(endTime)).Value;
					}
				}
				catch (Exception)
				{
					log.PrxLog.WriteWarning("ReportsController::GetRecordingAudit - Invalid Start Time: {0} OR End Time: {1}  passed.", ProxyUtils.DecodeInput(startTime), ProxyUtils.DecodeInput(endTime));
					// A bad time is answered with the RecordingAudit view and an empty recording
					// collection.
					return View("RecordingAudit", new ProxyRecordingEventCollection());
				}

				var sortExp = new StringBuilder();
				var firstTime = true;
				// Page 0 becomes 1 only when sorts exist. With no sorts, page 0 gives a negative
				// skip, which LINQ treats as zero, so the first page is returned either way.
				if (request.Sorts.Count > 0 && request.Page == 0)
				{
					request.Page = 1;
				}

				foreach (var sortDescription in request.Sorts)
				{
					var sortCol = sortDescription.Member;
					if (sortCol == null || !Regex.IsMatch(sortCol, @"^[A-Za-z0-9_]+$"))
					{
						continue;
					}

					if (!firstTime)
					{
						sortExp.Append(", ");
					}

					// Example: AuditTimeDisplay descending gives "AuditTime DESC", and
					// Subscription maps to Tenant.
					if (sortCol.Equals("AuditTimeDisplay"))
					{
						sortCol = "AuditTime";
					}
					else if (sortCol.Equals("ClientAddress"))
					{
						sortCol = "ClientAddressSortable";
					}
					else if (sortCol.Equals("Subscription"))
					{
						sortCol = "Tenant";
					}

					sortExp.AppendFormat("{0} {1}", sortCol, (sortDescription.SortDirection == ListSortDirection.Ascending ? "ASC" : "DESC"));
					firstTime = false;
				}

				var stationNameEnc = string.IsNullOrEmpty(stationName) ? stationName : ProxyUtils.EscapeInputStringQuery(ProxyUtils.DecodeInput(stationName));
				var clientUserEnc = string.IsNullOrEmpty(clientUser) ? clientUser : ProxyUtils.EscapeInputStringQuery(ProxyUtils.DecodeInput(clientUser));
				var clientUserAuthorityEnc = string.IsNullOrEmpty(clientUserAuthority) ? clientUserAuthority : ProxyUtils.EscapeInputStringQuery(ProxyUtils.DecodeInput(clientUserAuthority));
				var ipAddressEnc = string.IsNullOrEmpty(ipAddress) ? ipAddress : ProxyUtils.EscapeInputStringQuery(ProxyUtils.DecodeInput(ipAddress));
				var subscriptionEnc = string.IsNullOrEmpty(subscription) ? subscription : ProxyUtils.EscapeInputStringQuery(ProxyUtils.DecodeInput(subscription));

				ProxyRecordingEventCollection recordingDataCol = null;
				using (var reportDataManager = new PrxReportDataManager())
				{
					// Groups are formed on the GroupColumn member. The exports write the same
					// value under the Description header.
					var groups = new GroupDescriptor();
					groups.Member = "GroupColumn";

					// The gateway name from SiteManager.GatewayName() is decoded with DecodeString
					// before it is passed. filteredTotal receives the data manager's count here,
					// but the line after the paging below overwrites it.
					var data = reportDataManager.GetRecordingEventData(0, int.MaxValue, sortExp.ToString(), clientUserEnc, clientUserAuthorityEnc, ipAddressEnc, stationNameEnc, beginTimeValue, endTimeValue, subscriptionEnc, out filteredTotal, GatewayUserTimeOffset, ProxyUtils.DecodeString(SiteManager.GatewayName()), UserDateTimeFormat);
					// The subscription filter is the same as in the other grids: a
					// case-insensitive match on AccountSubscription for hosted sub-administrators
					// and sub-auditors.
					if ((IsOperationModeHosted && (ProxyUserCategory == UserCategoryEnum.SubAdministrator || ProxyUserCategory == UserCategoryEnum.SubAuditor)))
					{
						//Replace with subscription specific data only
						recordingDataCol = new ProxyRecordingEventCollection();
						foreach (var recEvent in data)
						{
							if (string.Compare(recEvent.Subscription, AccountSubscription, true) == 0)
							{
								recordingDataCol.Add(recEvent);
							}
						}
					}
					else
					{
						recordingDataCol = data;
					}

					// Paging comes first and ApplyRecordingGrouping then groups only the current
					// page's rows, so one group may appear on two pages.
					var query = recordingDataCol.Skip((request.Page - 1) * request.PageSize).Take(request.PageSize).AsQueryable().ApplyRecordingGrouping(new List<GroupDescriptor> { groups });
					// Total is the count of the whole filtered collection, not of the grouped
					// page. For example, 75 rows with page size 20 show Total 75.
					filteredTotal = recordingDataCol.Count;

					ViewData["Total"] = filteredTotal;
					var result = new DataSourceResult
					{
						Data = query,
						Total = filteredTotal
					};
					// The result is returned inside the using block, so the manager is disposed
					// after the result object is built and before the JSON is written.
					return Json(result, JsonRequestBehavior.AllowGet);
				}
			}
			catch (Exception ex)
			{
				// A failure sets the logoff message and answers the grid with a logoff content
				// result.
				PrxLog.WriteWarning("ReportsController::GetRecordingAudit");
				log.PrxLog.WriteException(ex);
				LogOffRedirectError = IsSqlException(ex) ? RM.DBCONNECTIONERROR : RM.UNEXPECTEDERROR;
				return GenerateContentResult("logoff");
			}
		}

		/// <summary>
		/// The Export Recording Audit.
		/// </summary>
		/// <param name="stationName">The station name.</param>
		/// <param name="ipAddress">The ip address.</param>
		/// <param name="clientUser">The client user.</param>
		/// <param name="clientUserAuthority">The client user authority.</param>
		/// <param name="subscription">The subscription.</param>
		/// <param name="startTime">The start time.</param>
		/// <param name="endTime">The end time.</param>
		/// <param name="pageNum">The page number.</param>
		/// <param name="pageSize">The page size.</param>
		/// <param name="expType">The Export Type.</param>
		/// <param name="expMode">The Export Mode.</param>
		/// <param name="expPage">Export Data Scope</param>
		/// <returns>The result.</returns>
		[HttpPost]
		[ValidateAntiForgeryToken]
		public ActionResult ExportRecordingAudit(
			string stationName,
			string ipAddress,
			string clientUser,
			string clientUserAuthority,
			string subscription,
			string startTime,
			string endTime,
			int pageNum,
			int pageSize,
			string expType,
			string expMode,
			string expPage)
		{
			// Builds the recording audit file. It applies the grid's filters without sorting or
			// fetch paging, cuts to the current page when asked, and stores CSV or Excel in
			// session under a GUID whose download path is returned as JSON.
			try
			{
				if (!string.IsNullOrEmpty(startTime) && startTime.Equals("null"))
				{
					startTime = null;
				}

				if (!string.IsNullOrEmpty(endTime) && endTime.Equals("null"))
				{
					endTime = null;
				}

				if (string.IsNullOrEmpty(stationName) || stationName.Equals("null"))
				{
					stationName = null;
				}

				if (string.IsNullOrEmpty(ipAddress) || ipAddress.Equals("null"))
				{
					ipAddress = null;
				}

				if (string.IsNullOrEmpty(clientUser) || clientUser.Equals("null"))
				{
					clientUser = null;
				}

				if (string.IsNullOrEmpty(clientUserAuthority) || clientUserAuthority.Equals("null"))
				{
					clientUserAuthority = null;
				}

				if (string.IsNullOrEmpty(subscription) || subscription.Equals("null"))
				{
					subscription = null;
				}

				var filteredCount = 0;
				var pageLowerBound = 0;
				var pageUpperBound = int.MaxValue;

				var expDataScope = 0;
				var scopeStatus = false;
				// Only expPage parsing to ExportDataScope.ExportCurrent limits the file to one
				// page.
				if (int.TryParse(expPage, out expDataScope) && expDataScope == (int)ExportDataScope.ExportCurrent)
				{
					scopeStatus = true;
				}

				var currentTime = GetUserLocalTime();

				var beginTimeValue = currentTime.AddDays(-1);
				var endTimeValue = currentTime;

				// A bad time raises a BrineLioException that names the field. The outer catch
				// returns it as JSON.
				if (!string.IsNullOrEmpty(startTime))
				{
					try
					{
						beginTimeValue = TransformUtils.ParseDateTime(ProxyUtils.DecodeInput(startTime)).Value;
					}
					catch (Exception ex)
					{
						throw new BrineLioException(string.Format(RM.ERRORPARSING, "Start Time(From)"), ex);
					}
				}

				if (!string.IsNullOrEmpty(endTime))
				{
					try
					{
						endTimeValue = TransformUtils.ParseDateTime(ProxyUtils.DecodeInput(endTime)).Value;
					}
					catch (Exception ex)
					{
						throw new BrineLioException(string.Format(RM.ERRORPARSING, "Start Time(To)"), ex);
					}
				}

				var stationNameEnc = string.IsNullOrEmpty(stationName) ? stationName : ProxyUtils.EscapeInputStringQuery(ProxyUtils.DecodeInput(stationName));
				var clientUserEnc = string.IsNullOrEmpty(clientUser) ? clientUser : ProxyUtils.EscapeInputStringQuery(ProxyUtils.DecodeInput(clientUser));
				var clientUserAuthorityEnc = string.IsNullOrEmpty(clientUserAuthority) ? clientUserAuthority : ProxyUtils.EscapeInputStringQuery(ProxyUtils.DecodeInput(clientUserAuthority));
				var ipAddressEnc = string.IsNullOrEmpty(ipAddress) ? ipAddress : ProxyUtils.EscapeInputStringQuery(ProxyUtils.DecodeInput(ipAddress));
				var subscriptionEnc = string.IsNullOrEmpty(subscription) ? subscription : ProxyUtils.EscapeInputStringQuery(ProxyUtils.DecodeInput(subscription));

				ProxyRecordingEventCollection recordingDataCol = null;
				using (var reportDataManager = new PrxReportDataManager())
				{
					var groups = new GroupDescriptor();
					groups.Member = "GroupColumn";

					// The sort text here is empty, and the gateway name is passed without
					// DecodeString, where the grid action decodes it.
					var data = reportDataManager.GetRecordingEventData(pageLowerBound, pageUpperBound, string.Empty, clientUserEnc, clientUserAuthorityEnc, ipAddressEnc, stationNameEnc, beginTimeValue, endTimeValue, subscriptionEnc, out filteredCount, GatewayUserTimeOffset, SiteManager.GatewayName(), UserDateTimeFormat);
					if ((IsOperationModeHosted && (ProxyUserCategory == UserCategoryEnum.SubAdministrator || ProxyUserCategory == UserCategoryEnum.SubAuditor)))
					{
						//Replace with subscription specific data only
						recordingDataCol = new ProxyRecordingEventCollection();
						foreach (var recEvent in data)
						{
							if (string.Compare(recEvent.Subscription, AccountSubscription, true) == 0)
							{
								recordingDataCol.Add(recEvent);
							}
						}
					}
					else
					{
						recordingDataCol = data;
					}

					// An empty result after the subscription filter becomes the no-rows error, so
					// no file is stored.
					if (recordingDataCol.Count == 0)
					{
						throw new BrineLioException(RM.SEARCHRETURNEDNOROWS);
					}

					var exportMode = 0;
					var exportType = 0;
					var modeStatus = int.TryParse(expMode, out exportMode);
					var typeStatus = int.TryParse(expType, out exportType);

					if (modeStatus && typeStatus)
					{
						// Rows are built for the whole set, and the page slice after the header
						// follows.
						var exportData = CreateRecordingExportRows(recordingDataCol, (ExportMode)exportMode, (ExportTo)exportType);
						if (scopeStatus && exportData.Count > 1)
						{
							var ExportHeader = exportData[0];
							// Example: pageNum 1 and pageSize 25 keep the header plus data rows 1
							// to 25.
							var ExportDataRows = exportData.Skip(1).Skip((pageNum - 1) * pageSize).Take(pageSize).ToList();
							exportData = new List<ExpRow> { ExportHeader };
							exportData.AddRange(ExportDataRows);
						}

						//Export to CSV or Excel
						var fullFilePath = string.Empty;
						if (exportType == (int)ExportTo.CSV)
						{
							//CSV
							var eKey = Guid.NewGuid().ToString();
							fullFilePath = Url.Action("GetExportedFile", new { fileKey = eKey, fileType = "text/csv", fileName = "RecordingAudit.csv" });
							PrxContext.Current.HttpContext.Session[eKey] = GenerateCSV(exportData);
						}
						else
						{
							//Excel
							var eKey = Guid.NewGuid().ToString();
							fullFilePath = Url.Action("GetExportedFile", new { fileKey = eKey, fileType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", fileName = "RecordingAudit.xlsx" });
							// The worksheet name and the download file name are both
							// RecordingAudit.
							PrxContext.Current.HttpContext.Session[eKey] = GenerateExcel("RecordingAudit", exportData);
						}
						return GenerateJsonFilePathResult(fullFilePath);
					}
					else
					{
						if (!modeStatus)
						{
							throw new Exception("Invalid export mode.");
						}
						if (!typeStatus)
						{
							throw new Exception("Invalid export type.");
						}
						throw new Exception("Unknown Error.");
					}
				}
			}
			catch (Exception ex)
			{
				log.PrxLog.WriteWarning("ReportsController::ExportRecordingAudit");
				log.PrxLog.WriteException(ex);
				// Failures are logged and returned as JSON through GenerateJsonResult.
				return GenerateJsonResult(ex);
			}
		}

		/// <summary>
		/// The Create Recording Export Rows.
		/// </summary>
		/// <param name="recordingData">The recording data.</param>
		/// <param name="expMode">The Export Mode.</param>
		/// <param name="expTo">The Export To.</param>
		/// <returns>The result.</returns>
		private List<ExpRow> CreateRecordingExportRows(IEnumerable<ProxyRecordingEvent> recordingData, ExportMode expMode, ExportTo expTo)
		{
			// Header then one row per recording event. Any other mode outside hosted mode gives 6
			// columns. All in hosted mode gives 19: 3 leading ids, 4 basic columns, Subscription,
			// address and time, and 9 trailing detail columns.
			var expData = new List<ExpRow>();
			List<ExpCell> expRow = null;

			//Header
			expRow = new List<ExpCell>();
			if (expMode == ExportMode.All)
			{
				expRow.Add(new ExpCell("Recording Id"));
				expRow.Add(new ExpCell("Recording Detail Id"));
				expRow.Add(new ExpCell("Session Id"));
			}
			expRow.Add(new ExpCell("Description"));
			expRow.Add(new ExpCell("Action"));
			expRow.Add(new ExpCell("Initiated By"));
			expRow.Add(new ExpCell("Account Authority"));
			if (IsOperationModeHosted)
			{
				expRow.Add(new ExpCell("Subscription"));
			}
			expRow.Add(new ExpCell("Account Address"));
			expRow.Add(new ExpCell("Time" + DateTimeOffsetLabel));
			if (expMode == ExportMode.All)
			{
				expRow.Add(new ExpCell("Workstation Name"));
				expRow.Add(new ExpCell("Machine Name"));
				expRow.Add(new ExpCell("Host Address"));
				expRow.Add(new ExpCell("Protocol"));
				expRow.Add(new ExpCell("Recording File"));
				expRow.Add(new ExpCell("File Extension"));
				expRow.Add(new ExpCell("Event Id"));
				expRow.Add(new ExpCell("ClientAddress"));
				expRow.Add(new ExpCell("ClientUser"));
			}
			expData.Add(new ExpRow(expRow));

			//Rows
			foreach (var recordingRow in recordingData)
			{
				expRow = new List<ExpCell>();
				if (expMode == ExportMode.All)
				{
					expRow.Add(new ExpCell(recordingRow.RecordingId.ToString(), typeof(string), expTo));
					expRow.Add(new ExpCell(recordingRow.RecordingDetailId.ToString(), typeof(string), expTo));
					expRow.Add(new ExpCell(recordingRow.SessionId, typeof(string), expTo));
				}
				// Description is filled from GroupColumn and Action from EventDescripton, in
				// header order.
				expRow.Add(new ExpCell(recordingRow.GroupColumn, typeof(string), expTo));
				expRow.Add(new ExpCell(recordingRow.EventDescripton, typeof(string), expTo));
				expRow.Add(new ExpCell(recordingRow.ClientUser, typeof(string), expTo));
				expRow.Add(new ExpCell(recordingRow.ClientUserAuthority, typeof(string), expTo));
				if (IsOperationModeHosted)
				{
					expRow.Add(new ExpCell(recordingRow.Subscription, typeof(string), expTo));
				}
				expRow.Add(new ExpCell(recordingRow.ClientAddress, typeof(string), expTo));
				expRow.Add(new ExpCell(recordingRow.AuditTimeDisplay, typeof(string), expTo));
				if (expMode == ExportMode.All)
				{
					expRow.Add(new ExpCell(recordingRow.StationName, typeof(string), expTo));
					expRow.Add(new ExpCell(recordingRow.MachineName, typeof(string), expTo));
					expRow.Add(new ExpCell(recordingRow.HostIpAddress, typeof(string), expTo));
					expRow.Add(new ExpCell(recordingRow.Protocol, typeof(string), expTo));
					expRow.Add(new ExpCell(recordingRow.RecordingFile, typeof(string), expTo));
					expRow.Add(new ExpCell(recordingRow.FileExtension, typeof(string), expTo));
					expRow.Add(new ExpCell(recordingRow.EventId.ToString(), typeof(string), expTo));
					// ClientAddress and ClientUser are written again at the end of the detail
					// block, under the trailing ClientAddress and ClientUser headers, after the
					// same values already appear in the basic columns.
					expRow.Add(new ExpCell(recordingRow.ClientAddress, typeof(string), expTo));
					expRow.Add(new ExpCell(recordingRow.ClientUser, typeof(string), expTo));
				}
				expData.Add(new ExpRow(expRow));
			}
			return expData;
		}

		/// <summary>
		/// The default view when first accessing License Audit
		/// </summary>
		/// <returns>The action result.</returns>
		[AcceptVerbs(HttpVerbs.Get | HttpVerbs.Head)]
		public ActionResult LicenseAudit()
		{
			// The gate is the same as on the other pages, checked against the
			// Section.Analytics.LicensesAudit role. ProcessDisabledLinks may already have disabled
			// this page's link when the license submenu is hidden.
			try
			{
				if (!CheckGatewayContext())
				{
					return View("~/Views/Account/LogOn.aspx");
				}

				if (!SetTopLevelAccess())
				{
					LogOffRedirectError = CheckInitializationFailedError();
					return Redirect(LogOffUrl);
				}

				ProcessDisabledLinks();
				if (!CheckUserAccessByRole("Section.Analytics.LicensesAudit") || !DisplayAnalyticsSubMenu)
				{
					LogOffRedirectError = RM.ACCESSDENIED;
					return Redirect(LogOffUrl);
				}

				if (Request.QueryString.Count > 0)
				{
					return new HttpStatusCodeResult(HttpStatusCode.Forbidden, "Forbidden: improper query string");
				}

				// Replaces the active section in the shared navigation session key with the
				// licenses audit id.
				PrxContext.Current.HttpContext.Session["SECONDARYNAVIGATIONSECTIONID"] = "Section.Analytics.LicensesAudit";

				ViewData["UserDateTimeFormat"] = CalendarDateTimeFormat;
				ViewData["UserTime"] = GetUserLocalTime();

				var count = 0;
				var eventData = new ProxyLicenseEventCollection();

				// The quick-search box is labelled Account Name and calls the client-side
				// SearchLicenseAudit function.
				ViewData["QuickSearchModel"] = new QuickSearch
				{
					LabelClass = "detailWidth",
					Width = 360,
					ClickAction = "SearchLicenseAudit()",
					DefaultValue = string.Empty,
					Hint = "Contains",
					Label = "Account Name",
					DisplayAdvancedLink = true,
					DisplayRequired = false,
					ReSize = false
				};

				ViewData["Total"] = count;
				return View("LicenseAudit");
			}
			catch (Exception ex)
			{
				// Errors are logged and mapped to one of the two logoff messages before the
				// redirect.
				PrxLog.WriteWarning("ReportsController::LicenseAudit");
				log.PrxLog.WriteException(ex);
				LogOffRedirectError = IsSqlException(ex) ? RM.DBCONNECTIONERROR : RM.UNEXPECTEDERROR;
				return Redirect(LogOffUrl);
			}
		}

		/// <summary>
		/// The Get License Audit.
		/// </summary>
		/// <param name="request">The request param.</param>
		/// <param name="clientUser">The client user name.</param>
		/// <param name="clientUserAuthority">The  client user authority.</param>
		/// <param name="subscription">The subscription.</param>
		/// <param name="ipAddress">The ip address.</param>
		/// <param name="startTime">The start time.</param>
		/// <param name="endTime">The end time.</param>
		/// <param name="eventId">The license events.</param>
		/// <returns>The result.</returns>
		[HttpPost]
		[ValidateAntiForgeryToken]
		public ActionResult GetLicenseAudit(
			[DataSourceRequest] DataSourceRequest request,
			string clientUser,
			string clientUserAuthority,
			string subscription,
			string ipAddress,
			string startTime,
			string endTime,
			int eventId)
		{
			// Grid data for license events. Paging depends on the user. Hosted sub-users get up to
			// 999999 rows, filtered and paged in memory. Everyone else has the page index and size
			// passed straight to GetLicenseEvent, whose out count becomes the total.
			try
			{
				if (!string.IsNullOrEmpty(startTime) && startTime.Equals("null"))
				{
					startTime = null;
				}

				if (!string.IsNullOrEmpty(endTime) && endTime.Equals("null"))
				{
					endTime = null;
				}

				if (string.IsNullOrEmpty(clientUser) || clientUser.Equals("null"))
				{
					clientUser = null;
				}

				if (string.IsNullOrEmpty(clientUserAuthority) || clientUserAuthority.Equals("null"))
				{
					clientUserAuthority = null;
				}

				if (string.IsNullOrEmpty(subscription) || subscription.Equals("null"))
				{
					subscription = null;
				}

				// total is the only count in this action. On the page-0, size-0 path it stays
				// zero.
				var total = 0;
				IEnumerable<ProxyLicenseEvent> licenseData = null;

				if (request.Page == 0 && request.PageSize == 0)
				{
					licenseData = new ProxyLicenseEventCollection();
				}
				else
				{
					// The default window is the last day ending at GetUserLocalTime().
					var currentTime = GetUserLocalTime();

					var beginTimeValue = currentTime.AddDays(-1);
					var endTimeValue = currentTime;

					try
					{
						if (!string.IsNullOrEmpty(startTime))
						{
							beginTimeValue = TransformUtils.ParseDateTime(ProxyUtils.DecodeInput(startTime)).Value;
						}

						if (!string.IsNullOrEmpty(endTime))
						{
							endTimeValue = TransformUtils.ParseDateTime(ProxyUtils.DecodeInput(endTime)).Value;
						}
					}
					catch (Exception)
					{
						log.PrxLog.WriteWarning("ReportsController::GetLicenseAudit - Invalid Start Time: {0} OR End Time: {1}  passed.", ProxyUtils.DecodeInput(startTime), ProxyUtils.DecodeInput(endTime));
						// A bad time is answered with the LicenseAudit view and an empty license
						// collection.
						return View("LicenseAudit", new ProxyLicenseEventCollection());
					}

					var sortExp = new StringBuilder();
					var firstTime = true;
					// Page 0 becomes 1 when sorting, so request.Page - 1 below is never -1 on a
					// sorted request.
					if (request.Sorts.Count > 0 && request.Page == 0)
					{
						request.Page = 1;
					}

					foreach (var sortDescription in request.Sorts)
					{
						var sortCol = sortDescription.Member;
						if (sortCol == null || !Regex.IsMatch(sortCol, @"^[A-Za-z0-9_]+$"))
						{
							continue;
						}

						if (!firstTime)
						{
							sortExp.Append(", ");
						}

						// Example: LicenseExceedTimeDisplay ascending, then EventIdDisplay
						// descending, gives "LicenseExceedTime ASC, EventId DESC".
						if (sortCol.Equals("LicenseExceedTimeDisplay"))
						{
							sortCol = "LicenseExceedTime";
						}
						else if (sortCol.Equals("UserCategoryDisplay"))
						{
							sortCol = "UserCategory";
						}
						else if (sortCol.Equals("EventIdDisplay"))
						{
							sortCol = "EventId";
						}
						else if (sortCol.Equals("ClientAddress"))
						{
							sortCol = "ClientAddressSortable";
						}
						else if (sortCol.Equals("Subscription"))
						{
							sortCol = "Tenant";
						}

						sortExp.AppendFormat("{0} {1}", sortCol, (sortDescription.SortDirection == ListSortDirection.Ascending ? "ASC" : "DESC"));
						firstTime = false;
					}

					var clientUserEnc = string.IsNullOrEmpty(clientUser) ? clientUser : ProxyUtils.EscapeInputStringQuery(ProxyUtils.DecodeInput(clientUser));
					var clientUserAuthorityEnc = string.IsNullOrEmpty(clientUserAuthority) ? clientUserAuthority : ProxyUtils.EscapeInputStringQuery(ProxyUtils.DecodeInput(clientUserAuthority));
					var ipAddressEnc = string.IsNullOrEmpty(ipAddress) ? ipAddress : ProxyUtils.EscapeInputStringQuery(ProxyUtils.DecodeInput(ipAddress));
					var subscriptionEnc = string.IsNullOrEmpty(subscription) ? subscription : ProxyUtils.EscapeInputStringQuery(ProxyUtils.DecodeInput(subscription));

					using (var reportDataManager = new PrxReportDataManager())
					{
						if ((IsOperationModeHosted && (ProxyUserCategory == UserCategoryEnum.SubAdministrator || ProxyUserCategory == UserCategoryEnum.SubAuditor)))
						{
							//Replace with subscription specific data only
							var data = reportDataManager.GetLicenseEvent(0, 999999, sortExp.ToString(), clientUserEnc, clientUserAuthorityEnc, ipAddressEnc, beginTimeValue, endTimeValue, eventId, subscriptionEnc, out total, GatewayUserTimeOffset, UserDateTimeFormat);
							var subscriptionData = data.Where(licEvent => string.Compare(licEvent.Subscription, AccountSubscription, true) == 0).ToList();
							total = subscriptionData.Count;
							// Example: 120 matching rows, page 2 and size 50 give Total 120 and
							// rows 51 to 100.
							licenseData = subscriptionData.Skip((request.Page - 1) * request.PageSize).Take(request.PageSize).ToList();
						}
						else
						{
							// request.Page - 1 turns the grid's 1-based page into the 0-based
							// first argument. The data manager applies the page, and its out count
							// becomes the total.
							licenseData = reportDataManager.GetLicenseEvent(request.Page - 1, request.PageSize, sortExp.ToString(), clientUserEnc, clientUserAuthorityEnc, ipAddressEnc, beginTimeValue, endTimeValue, eventId, subscriptionEnc, out total, GatewayUserTimeOffset, UserDateTimeFormat).ToList();
						}
					}
				}

				// On every path the total matches the set the rows were paged from: zero for the
				// empty shortcut, the filtered count for sub-users, and the data manager's count
				// otherwise.
				ViewData["Total"] = total;
				var result = new DataSourceResult
				{
					Data = licenseData,
					Total = total
				};
				return Json(result, JsonRequestBehavior.AllowGet);
			}
			catch (Exception ex)
			{
				PrxLog.WriteWarning("ReportsController::GetLicenseAudit");
				log.PrxLog.WriteException(ex);
				LogOffRedirectError = IsSqlException(ex) ? RM.DBCONNECTIONERROR : RM.UNEXPECTEDERROR;
				// A failure sets the logoff message and answers the grid with a logoff content
				// result.
				return GenerateContentResult("logoff");
			}
		}

		/// <summary>
		/// The Export License Audit.
		/// </summary>
		/// <param name="clientUser">The client user.</param>
		/// <param name="clientUserAuthority">The client user authority.</param>
		/// <param name="subscription">The subscription.</param>
		/// <param name="ipAddress">The ip address.</param>
		/// <param name="startTime">The start time.</param>
		/// <param name="endTime">The end time.</param>
		/// <param name="eventId">The license events.</param>
		/// <param name="pageNum">The page number.</param>
		/// <param name="pageSize">The page size.</param>
		/// <param name="expType">The Export Type.</param>
		/// <param name="expMode">The Export Mode.</param>
		/// <param name="expPage">Export Data Scope</param>
		/// <returns>The result.</returns>
		[HttpPost]
		[ValidateAntiForgeryToken]
		public ActionResult ExportLicenseAudit(
			string clientUser,
			string clientUserAuthority,
			string subscription,
			string ipAddress,
			string startTime,
			string endTime,
			int eventId,
			int pageNum,
			int pageSize,
			string expType,
			string expMode,
			string expPage)
		{
			// Builds the license audit file. This is the only export that can page inside the data
			// call. The CSV or Excel content goes into session and the download path comes back as
			// JSON.
			try
			{
				if (!string.IsNullOrEmpty(startTime) && startTime.Equals("null"))
				{
					startTime = null;
				}

				if (!string.IsNullOrEmpty(endTime) && endTime.Equals("null"))
				{
					endTime = null;
				}

				if (string.IsNullOrEmpty(clientUser) || clientUser.Equals("null"))
				{
					clientUser = null;
				}

				if (string.IsNullOrEmpty(clientUserAuthority) || clientUserAuthority.Equals("null"))
				{
					clientUserAuthority = null;
				}

				if (string.IsNullOrEmpty(subscription) || subscription.Equals("null"))
				{
					subscription = null;
				}

				var filteredCount = 0;
				var pageLowerBound = 0;
				// The default bounds 0 and 999999 ask for every match.
				var pageUpperBound = 999999;

				var expDataScope = 0;
				var scopeStatus = int.TryParse(expPage, out expDataScope) && expDataScope == (int)ExportDataScope.ExportCurrent;
				var subscriptionOnly = IsOperationModeHosted && (ProxyUserCategory == UserCategoryEnum.SubAdministrator || ProxyUserCategory == UserCategoryEnum.SubAuditor);
				// Example: current-page scope, pageNum 2 and pageSize 25 with no subscription
				// filter send bounds 1 and 25. With the subscription filter the full set is
				// fetched and paged only after filtering.
				if (scopeStatus && !subscriptionOnly)
				{
					pageUpperBound = pageSize;
					pageLowerBound = pageNum - 1;
				}

				var currentTime = GetUserLocalTime();

				var beginTimeValue = currentTime.AddDays(-1);
				var endTimeValue = currentTime;

				// A bad time raises a BrineLioException that names the field, and the outer catch
				// returns it as JSON.
				if (!string.IsNullOrEmpty(startTime))
				{
					try
					{
						beginTimeValue = TransformUtils.ParseDateTime(ProxyUtils.DecodeInput(startTime)).Value;
					}
					catch (Exception ex)
					{
						throw new BrineLioException(string.Format(RM.ERRORPARSING, "Start Time(From)"), ex);
					}
				}

				if (!string.IsNullOrEmpty(endTime))
				{
					try
					{
						endTimeValue = TransformUtils.ParseDateTime(ProxyUtils.DecodeInput(endTime)).Value;
					}
					catch (Exception ex)
					{
						throw new BrineLioException(string.Format(RM.ERRORPARSING, "Start Time(To)"), ex);
					}
				}

				var clientUserEnc = string.IsNullOrEmpty(clientUser) ? clientUser : ProxyUtils.EscapeInputStringQuery(ProxyUtils.DecodeInput(clientUser));
				var clientUserAuthorityEnc = string.IsNullOrEmpty(clientUserAuthority) ? clientUserAuthority : ProxyUtils.EscapeInputStringQuery(ProxyUtils.DecodeInput(clientUserAuthority));
				var ipAddressEnc = string.IsNullOrEmpty(ipAddress) ? ipAddress : ProxyUtils.EscapeInputStringQuery(ProxyUtils.DecodeInput(ipAddress));
				var subscriptionEnc = string.IsNullOrEmpty(subscription) ? subscription : ProxyUtils.EscapeInputStringQuery(ProxyUtils.DecodeInput(subscription));
				
				using (var reportDataManager = new PrxReportDataManager())
				{
					// ToList turns the result into a List, so the filter and paging below can
					// reassign it.
					var licenseData = reportDataManager.GetLicenseEvent(pageLowerBound, pageUpperBound, null, clientUserEnc, clientUserAuthorityEnc, ipAddressEnc, beginTimeValue, endTimeValue, eventId, subscriptionEnc, out filteredCount, GatewayUserTimeOffset, UserDateTimeFormat).ToList();
					if (subscriptionOnly)
					{
						//Replace with subscription specific data only
						licenseData = licenseData.Where(licEvent => string.Compare(licEvent.Subscription, AccountSubscription, true) == 0).ToList();
						if (scopeStatus)
						{
							// Paging runs after the filter, so pageNum 2 with pageSize 25 takes
							// filtered rows 26 to 50.
							licenseData = licenseData.Skip((pageNum - 1) * pageSize).Take(pageSize).ToList();
						}
					}
					// An empty list after filtering and paging raises the no-rows error, so no
					// file is stored.
					if (licenseData.Count() == 0)
					{
						throw new BrineLioException(RM.SEARCHRETURNEDNOROWS);
					}

					var exportMode = 0;
					var exportType = 0;
					var modeStatus = int.TryParse(expMode, out exportMode);
					var typeStatus = int.TryParse(expType, out exportType);

					if (modeStatus && typeStatus)
					{
						//Export to CSV or Excel
						var fullFilePath = string.Empty;
						if (exportType == (int)ExportTo.CSV)
						{
							//CSV
							var eKey = Guid.NewGuid().ToString();
							fullFilePath = Url.Action("GetExportedFile", new { fileKey = eKey, fileType = "text/csv", fileName = "LicenseAudit.csv" });
							// Unlike the other exports, the rows are built inside each branch and
							// never sliced here, because any paging has already been applied to
							// the data.
							PrxContext.Current.HttpContext.Session[eKey] = GenerateCSV(CreateLicenseExportRows(licenseData, (ExportMode)exportMode, (ExportTo)exportType));
						}
						else
						{
							//Excel
							var eKey = Guid.NewGuid().ToString();
							fullFilePath = Url.Action("GetExportedFile", new { fileKey = eKey, fileType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", fileName = "LicenseAudit.xlsx" });
							PrxContext.Current.HttpContext.Session[eKey] = GenerateExcel("LicenseAudit", CreateLicenseExportRows(licenseData, (ExportMode)exportMode, (ExportTo)exportType));
						}
						return GenerateJsonFilePathResult(fullFilePath);
					}
					else
					{
						if (!modeStatus)
						{
							throw new Exception("Invalid export mode.");
						}
						if (!typeStatus)
						{
							throw new Exception("Invalid export type.");
						}
						throw new Exception("Unknown Error.");
					}
				}
			}
			catch (Exception ex)
			{
				log.PrxLog.WriteWarning("ReportsController::ExportLicenseAudit");
				log.PrxLog.WriteException(ex);
				// Failures are logged and returned as JSON through GenerateJsonResult.
				return GenerateJsonResult(ex);
			}
		}

		/// <summary>
		/// The Create License Export Rows.
		/// </summary>
		/// <param name="licEventData">The license event data.</param>
		/// <param name="expMode">The Export Mode.</param>
		/// <param name="expTo">The Export To.</param>
		/// <returns>The result.</returns>
		private List<ExpRow> CreateLicenseExportRows(IEnumerable<ProxyLicenseEvent> licEventData, ExportMode expMode, ExportTo expTo)
		{
			// Header then one row per license event. Any other mode outside hosted mode gives 7
			// columns. All in hosted mode gives 13: 3 leading ids, 3 account columns,
			// Subscription, 4 address, service and limit columns, and 2 trailing workstation
			// columns.
			var expData = new List<ExpRow>();
			List<ExpCell> expRow = null;

			//Header
			expRow = new List<ExpCell>();
			if (expMode == ExportMode.All)
			{
				expRow.Add(new ExpCell("License Event Id"));
				expRow.Add(new ExpCell("Host Key"));
				expRow.Add(new ExpCell("Application Id"));
			}
			expRow.Add(new ExpCell("Account Name"));
			expRow.Add(new ExpCell("Account Authority"));
			expRow.Add(new ExpCell("Account Type"));
			if (IsOperationModeHosted)
			{
				expRow.Add(new ExpCell("Subscription"));
			}
			expRow.Add(new ExpCell("Account Address"));
			expRow.Add(new ExpCell("Service"));
			expRow.Add(new ExpCell("Max License"));
			expRow.Add(new ExpCell("License Exceed Time" + DateTimeOffsetLabel));
			if (expMode == ExportMode.All)
			{
				expRow.Add(new ExpCell("Workstation Id"));
				expRow.Add(new ExpCell("Workstation Name"));
			}
			expData.Add(new ExpRow(expRow));

			//Rows
			foreach (var licEvent in licEventData)
			{
				expRow = new List<ExpCell>();
				if (expMode == ExportMode.All)
				{
					expRow.Add(new ExpCell(licEvent.EventId.ToString(), typeof(string), expTo));
					expRow.Add(new ExpCell(licEvent.ClientWksId, typeof(string), expTo));
					expRow.Add(new ExpCell(licEvent.ClientAppId, typeof(string), expTo));
				}
				expRow.Add(new ExpCell(licEvent.ClientUser, typeof(string), expTo));
				expRow.Add(new ExpCell(licEvent.ClientUserAuthority, typeof(string), expTo));
				expRow.Add(new ExpCell(licEvent.UserCategoryName, typeof(string), expTo));
				if (IsOperationModeHosted)
				{
					expRow.Add(new ExpCell(licEvent.Subscription, typeof(string), expTo));
				}
				expRow.Add(new ExpCell(licEvent.ClientAddress, typeof(string), expTo));
				// The Service column is filled from EventIdDisplay, the display form of the
				// license event.
				expRow.Add(new ExpCell(licEvent.EventIdDisplay, typeof(string), expTo));
				// Max License is the only cell declared as int. The count is written as text and
				// declared numeric for the target format.
				expRow.Add(new ExpCell(licEvent.MaxLicenseCount.ToString(), typeof(int), expTo));
				expRow.Add(new ExpCell(licEvent.LicenseExceedTimeDisplay, typeof(string), expTo));
				if (expMode == ExportMode.All)
				{
					expRow.Add(new ExpCell(licEvent.WorkstationId.ToString(), typeof(string), expTo));
					expRow.Add(new ExpCell(licEvent.StationName, typeof(string), expTo));
				}
				expData.Add(new ExpRow(expRow));
			}
			return expData;
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// Process Disabled Links
		/// </summary>
		private void ProcessDisabledLinks()
		{
			// When the license submenu is not shown, adds the license audit link to the disabled
			// navigation links. Every page action calls this before its role check.
			if (!DisplayLicenseAnalyticsSubMenu)
			{
				AddDisabledNavLinks("Section.Analytics.LicensesAudit");
			}
		}
		#endregion
	}
}
