/*
 * Serves the Subscriptions section of the web console. Two page actions render empty shells, and
 * their Kendo grids and popups then call the JSON and partial-view actions here. Nearly every
 * action runs the same order of steps: a session or initialization check, then a role check by
 * section key, then the work. Any failure sets LogOffRedirectError and answers with a logoff
 * marker, a redirect to LogOffUrl or an ErrorDisplay partial. Licenses and subscription records go
 * through the gateway manager and the configuration repository. Membership lives in directory
 * security groups named after the subscription with _Admins and _Users suffixes, reached through
 * the PIM interface, and group changes are retried or verified using the shared retry count and
 * delay constants.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MySqlConnector;
using ListSortDirection = System.ComponentModel.ListSortDirection;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Mvc;
using Kendo.Mvc;
using Kendo.Mvc.UI;
using Proxy.Common;
using Proxy.Common.Enums;
using Proxy.Common.Resources;
using static Proxy.Common.Resources.LocalizeManager;
using Proxy.Common.Utils;
using Proxy.Data;
using Proxy.Entity;
using Proxy.Entity.Common;
using Proxy.Entity.Web;
using Proxy.PrxException;
using Proxy.Identity.PIMInterfaceLib;
using BrineLio.Core;
using BrineLio.Helpers;
using BrineLio.Models;
using BrineLio.Models.Home;
using BrineLio.Models.Misc;

namespace BrineLio.Controllers
{
  /// <summary>
  /// Controller for the Subscriptions section. The helpers it calls on this (CheckInitialization,
  /// CheckUserAccessByRole, ProxyUserCategory, AccountSubscription, LogOffUrl, GatewayContext and
  /// the Generate*Result methods) come from RefactorController. Its own state is only the constants
  /// declared at the end, so every action builds its data per request from the session, the
  /// repositories and the directory.
  /// </summary>
  public class SubscriptionController : RefactorController
  {
    #region Private methods

    /// <summary>
    /// Registers the two sub-menu links as disabled when their display flags are off. The two tests
    /// are independent, so both links can be disabled in one request. The page actions call this
    /// after SetTopLevelAccess succeeds and before their own section role check.
    /// </summary>
    private void ProcessDisabledLinks()
    {
      if (!this.DisplayHostedSubscriptionsSubMenu)
      {
        AddDisabledNavLinks("Section.Subscriptions.HostedSubscriptions");
      }
      
      if (!this.DisplaySubscriptionAccountsSubMenu)
      {
        AddDisabledNavLinks("Section.Subscriptions.SubscriptionAccounts");
      }
    }

    #endregion

    // GET: Index
    //
    /// <summary>
    ///  Go to landing page for this section
    /// </summary>
    /// <returns></returns>
    public ActionResult Index()
    {
      // The session check comes first. Without a gateway context, the logon view is rendered in
      // place rather than redirecting to LogOffUrl.
      if (!this.CheckGatewayContext())
      {
        return this.View("~/Views/Account/LogOn.aspx");
      }

      // This is the section-wide role key. A user who lacks it is logged off with ACCESSDENIED
      // before any sub-page is chosen.
      if (!this.CheckUserAccessByRole("Section.Subscriptions"))
      {
        this.LogOffRedirectError = PrxTokenManager.ACCESSDENIED;
        return this.Redirect(this.LogOffUrl);
      }

      // Picks the landing sub-page: HostedSubscription by default, SubscriptionAccounts when the
      // hosted sub-menu is hidden. DisplaySubscriptionAccountsSubMenu is not tested here, because
      // SubscriptionAccounts tests it itself and logs the user off if that menu is hidden too.
      string sectionId = "HostedSubscription";
      if (!this.DisplayHostedSubscriptionsSubMenu)
      {
        sectionId = "SubscriptionAccounts";
      }

      LogManager.PrxLog.WriteInfo("SubscriptionController.Index()");
      return this.RedirectToAction(sectionId);
    }

    // GET: HostedSubscription
    //
    /// <summary>
    ///  View all managed subscriptions to which the user has access
    /// </summary>
    /// <returns></returns>
    public ActionResult HostedSubscription()
    {
      // Any exception from the checks or the view setup is logged and ends the session through
      // LogOffUrl. IsSqlException chooses DBCONNECTIONERROR over UNEXPECTEDERROR as the reason.
      try
      {
        // Tidies up views and redirects if session errors
        if (!this.CheckGatewayContext())
        {
          return this.View("~/Views/Account/LogOn.aspx");
        }
        // Check user access
        if (!this.SetTopLevelAccess())
        {
          // A failed SetTopLevelAccess is handled like a lost gateway.
          // CheckInitializationFailedError supplies the reason code carried to the logoff page.
          LogManager.PrxLog.WriteWarning("SubscriptionController::HostedSubscription::GatewayDisconnect");
          this.LogOffRedirectError = this.CheckInitializationFailedError();
          return this.Redirect(this.LogOffUrl);
        }

        // Runs before the sub-section role check so that the disabled links are registered for the
        // navigation of this request.
        this.ProcessDisabledLinks();
        if (!this.CheckUserAccessByRole("Section.Subscriptions.HostedSubscriptions"))
        {
          this.LogOffRedirectError = PrxTokenManager.ACCESSDENIED;
          return this.Redirect(this.LogOffUrl);
        }

        // Keep track of the current secondary section
        PrxContext.Current.HttpContext.Session["SECONDARYNAVIGATIONSECTIONID"] = "Section.Subscriptions.HostedSubscriptions";

        // The HostedSubscription view reads these ViewData keys. IsSubscriptionAdmin is true for
        // both SubscriptionAdmin and GroupSubscriptionAdmin, the same pair that
        // GetHostedSubscription uses to restrict rows.
        this.ViewData["AddHostedSubscription"] = string.Empty;
        this.ViewData["IsSubscriptionAdmin"] = (this.ProxyUserCategory == UserCategoryEnum.SubscriptionAdmin || this.ProxyUserCategory == UserCategoryEnum.GroupSubscriptionAdmin);
        // Quick search model
        QuickSearch quickSearchModel = new QuickSearch
        {
          LabelClass = "detailWidth",
          Width = 300,
          ClickAction = "SearchSubscriptions()",
          Hint = "Contains",
          Label = "Subscription Name",
          DefaultValue = null,
          DisplayAdvancedLink = false,
          DisplayRequired = false,
          ReSize = false,
        };
        // The quick search box is wired to the client function SearchSubscriptions(). Its typed
        // text corresponds to the optional subscriptionName filter taken by GetHostedSubscription.
        this.ViewData["QuickSearchModel"] = quickSearchModel;
        // Builds the shell of the view - declaratively filled by kendo
        return this.View("HostedSubscription", new HostedSubscriptionCollection());
      }
      catch (Exception e)
      {
        LogManager.PrxLog.WriteWarning("SubscriptionController::HostedSubscription");
        LogManager.PrxLog.WriteException(e);
        this.LogOffRedirectError = this.IsSqlException(e) ? PrxTokenManager.DBCONNECTIONERROR : PrxTokenManager.UNEXPECTEDERROR;
        return this.Redirect(this.LogOffUrl);
      }
    }

    // POST: GetHostedSubscription
    //
    /// <summary>
    ///  Get all hosted subscriptions that satisfy filter criteria
    /// </summary>
    /// <param name="request"> A datasource request </param>
    /// <param name="subscriptionName">(Optional) Used for quicksearch</param>
    /// <returns></returns>
    public ActionResult GetHostedSubscription([DataSourceRequest] DataSourceRequest request, string subscriptionName)
    {
      try
      {
        // CheckInitialization(true) gates the whole request. When it fails, the grid gets the
        // plain content "logoff" instead of JSON data.
        if (this.CheckInitialization(true))
        {
          if (!this.CheckUserAccessByRole("Section.Subscriptions.HostedSubscriptions"))
          {
            this.LogOffRedirectError = PrxTokenManager.ACCESSDENIED;
            // Grid callers get the same "logoff" content for a role failure, with ACCESSDENIED
            // stored as the reason.
            return this.GenerateContentResult("logoff");
          }

          if (!string.IsNullOrEmpty(subscriptionName))
          {
            // The quick-search text arrives encoded and is decoded only when present. A null or
            // empty value passes through unchanged and means no name filter in the repository
            // query.
            subscriptionName = ProxyUtils.DecodeInput(subscriptionName);
          }


          // Turns the Kendo sort descriptors into one comma-separated sort string. For example,
          // sorts on SubscriptionName ascending and then Licenses descending give
          // "SubscriptionName ASC, Licenses DESC". Member names pass through unchanged, so they
          // must be names GetHostedSubscriptions understands. With no sorts the string stays
          // empty.
          StringBuilder sortExpr = new StringBuilder();
          if (request.Sorts != null)
          {
            // The flag only controls where separators go: ", " is added before every descriptor
            // except the first.
            bool firstSort = true;
            foreach (SortDescriptor sd in request.Sorts)
            {
              if (!firstSort)
              {
                sortExpr.Append(", ");
              }

              string propName = sd.Member;
              sortExpr.AppendFormat("{0} {1}", propName, sd.SortDirection == ListSortDirection.Ascending ? "ASC" : "DESC");
              firstSort = false;
            }
          }

          // Kendo pages are 1-based while the repository takes a 0-based page index, hence Page -
          // 1. For example, grid page 3 of size 20 asks for index 2. totalRows receives the
          // repository's row count for the pager.
          int totalRows = 0 ;
          HostedSubscriptionCollection data = SessionConfigurationRepository.GetHostedSubscriptions(
                                            request.Page - 1, request.PageSize, sortExpr.ToString(), subscriptionName, out totalRows);
          // Permissions
          bool IsGroupAdmin = (this.ProxyUserCategory == UserCategoryEnum.GroupSubscriptionAdmin || this.ProxyUserCategory == UserCategoryEnum.SubscriptionAdmin);
          // The page is rebuilt with per-row permissions, and rows the caller may not see are
          // dropped.
          HostedSubscriptionCollection result = new HostedSubscriptionCollection();
          // A row is kept when the console is not in hosted mode, when the caller is not a
          // subscription admin, or when the row's name equals AccountSubscription ignoring case.
          // So in hosted mode a SubscriptionAdmin or GroupSubscriptionAdmin sees only their own
          // subscription, and every other caller sees every row of the page.
          foreach (HostedSubscription s in data)
          {
            // Not a global administrator
            if (!this.IsOperationModeHosted || !IsGroupAdmin || (string.Compare(s.SubscriptionName, this.AccountSubscription, true) == 0))
            {
              s.EditPermission = true;
              // Every kept row is editable. Delete is withheld from subscription admins in both
              // operation modes.
              s.DeletePermission = !IsGroupAdmin;
              // Only show licenses for global admins
              if (this.ProxyUserCategory != UserCategoryEnum.GlobalAdmin && this.ProxyUserCategory != UserCategoryEnum.GroupGlobalAdmin)
              {
                // License keys are blanked for every category except GlobalAdmin and
                // GroupGlobalAdmin, so other roles receive rows whose Licenses is an empty string.
                s.Licenses = string.Empty;
              }
              result.Add(s);
            }
          }

          if (this.IsOperationModeHosted && IsGroupAdmin)
          {
            // Once rows are filtered per subscription, the repository total no longer describes
            // what was returned, so the total becomes the number of rows kept. For example, a
            // repository total of 40 with only the caller's row surviving gives Total 1 and a
            // single-page grid.
            totalRows = result.Count;
          }

          var dataSourceResult = new DataSourceResult
          {
            Data = result,
            Total = totalRows
          };

          // AllowGet is needed because the grid may read this action with a GET request, and MVC
          // refuses JSON for GET otherwise.
          return Json(dataSourceResult, JsonRequestBehavior.AllowGet);
        }
        else
        {
          LogManager.PrxLog.WriteWarning("SubscriptionController::GetHostedSubscription::GatewayDisconnect");
          this.LogOffRedirectError = this.CheckInitializationFailedError();
          return this.GenerateContentResult("logoff");
        }
      }
      catch (InvalidSessionStartException)
      {
        // A session that started incorrectly is reported as SERVERSESSIONERROR rather than going
        // through the generic error mapping below.
        LogManager.PrxLog.WriteWarning("SubscriptionController::GetHostedSubscription::InvalidSessionStart");
        this.LogOffRedirectError = PrxTokenManager.SERVERSESSIONERROR;
        return this.GenerateContentResult("logoff");
      }
      catch (Exception e)
      {
        LogManager.PrxLog.WriteWarning("SubscriptionController::GetHostedSubscription");
        LogManager.PrxLog.WriteException(e);
        // The same SQL-versus-unexpected mapping as the page actions, returned as "logoff" content
        // so the grid caller can end the session.
        this.LogOffRedirectError = this.IsSqlException(e) ? PrxTokenManager.DBCONNECTIONERROR : PrxTokenManager.UNEXPECTEDERROR;
        return this.GenerateContentResult("logoff");
      }
    }

    // GET: HostedSubscriptionAddPopup
    //
    /// <summary>
    ///  Display window to add a license
    /// </summary>
    /// <returns></returns>
    public ActionResult HostedSubscriptionAddPopup()
    {
      try
      {
        if (this.CheckInitialization(true))
        {
          if (!this.CheckUserAccessByRole("Section.Subscriptions.HostedSubscriptions"))
          {
            this.LogOffRedirectError = PrxTokenManager.ACCESSDENIED;
            // The role failure is thrown so that it reaches the generic catch and renders
            // ErrorDisplay with this exception. LogOffRedirectError has already been set to
            // ACCESSDENIED by then.
            throw new Exception("Access denied");
          }

          return this.PartialView("~/Views/Controls/Popups/AddSubscriptionLicense.ascx");
        }
        else
        {
          LogManager.PrxLog.WriteWarning("SubscriptionController::HostedSubscriptionAddPopup::GatewayDisconnect");
          // When initialization fails, the popup shows ErrorDisplay in logoff mode with
          // UNEXPECTEDERROR as its message, while LogOffRedirectError keeps the specific reason.
          this.LogOffRedirectError = this.CheckInitializationFailedError();
          // Pass throw exception
          return this.PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData
          {
            ExceptionToReport = null,
            ViewMode = "logoff",
            Message = PrxTokenManager.UNEXPECTEDERROR,
          });
        }
      }
      catch (InvalidSessionStartException e)
      {
        // The session exception itself goes to ErrorDisplay so the popup can report it, and
        // SERVERSESSIONERROR is stored for the logoff that follows.
        LogManager.PrxLog.WriteWarning("SubscriptionController::HostedSubscriptionAddPopup::InvalidSessionStart");
        this.LogOffRedirectError = PrxTokenManager.SERVERSESSIONERROR;
        // Pass throw exception
        return this.PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData
        {
          ExceptionToReport = e,
        });
      }
      catch (Exception e)
      {
        // The generic catch does not touch LogOffRedirectError. Whatever an earlier check stored
        // is kept, for example ACCESSDENIED from the role test.
        LogManager.PrxLog.WriteWarning("SubscriptionController::HostedSubscriptionAddPopup");
        LogManager.PrxLog.WriteException(e);
        // Pass throw exception
        return this.PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData
        {
          ExceptionToReport = e,
        });
      }
    }

    // GET: HostedSubscriptionPopup
    //
    /// <summary>
    ///  Display window to view available licenses for a hosted subscription
    /// </summary>
    /// <param name="subscriptionName"> Subscription name</param>
    /// <returns></returns>
    public ActionResult HostedSubscriptionPopup(string subscriptionName)
    {
      try
      {
        if (this.CheckInitialization(true))
        {
          if (!this.CheckUserAccessByRole("Section.Subscriptions.HostedSubscriptions"))
          {
            this.LogOffRedirectError = PrxTokenManager.ACCESSDENIED;
            throw new Exception("Access denied");
          }

          // An empty name is thrown rather than returned, so it shows through ErrorDisplay like
          // any other popup error.
          if (string.IsNullOrEmpty(subscriptionName))
          {
            throw new Exception("Missing subscription name");
          }

          // Edit permission is forced on here for every caller who passed the role check, unlike
          // GetHostedSubscription, which works out permissions per row and category.
          HostedSubscription s = SessionConfigurationRepository.GetHostedSubscriptionByName(subscriptionName);
          s.EditPermission = true;
          return this.PartialView("~/Views/Controls/Popups/SubscriptionLicenses.ascx", s);
        }
        else
        {
          LogManager.PrxLog.WriteWarning("SubscriptionController::HostedSubscriptionPopup::GatewayDisconnect");
          this.LogOffRedirectError = this.CheckInitializationFailedError();
          // Pass throw exception
          return this.PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData
          {
            ExceptionToReport = null,
            ViewMode = "logoff",
            Message = PrxTokenManager.UNEXPECTEDERROR,
          });
        }
      }
      catch (InvalidSessionStartException e)
      {
        LogManager.PrxLog.WriteWarning("SubscriptionController::HostedSubscriptionPopup::InvalidSessionStart");
        this.LogOffRedirectError = PrxTokenManager.SERVERSESSIONERROR;
        // Pass throw exception
        return this.PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData
        {
          ExceptionToReport = e,
        });
      }
      catch (Exception e)
      {
        LogManager.PrxLog.WriteWarning("SubscriptionController::HostedSubscriptionPopup");
        LogManager.PrxLog.WriteException(e);
        // Pass throw exception
        return this.PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData
        {
          ExceptionToReport = e,
        });
      }
    }

    // GET: GetSubscriptionLicenses
    //
    /// <summary>
    ///  Get subscription licenses
    /// </summary>
    /// <param name="subscriptionName">subscription</param>
    /// <returns></returns>
    public ActionResult GetSubscriptionLicenses(string subscriptionName)
    {
      try
      {
        if (this.CheckInitialization(true))
        {
          if (!this.CheckUserAccessByRole("Section.Subscriptions.HostedSubscriptions"))
          {
            // Unlike the sibling actions, this role failure does not set LogOffRedirectError
            // before throwing. The generic catch therefore stores UNEXPECTEDERROR (or
            // DBCONNECTIONERROR) as the logoff reason.
            throw new Exception("Access denied");
          }

          if (string.IsNullOrEmpty(subscriptionName))
          {
            throw new Exception("Missing subscription name");
          }

          HostedSubscription s = SessionConfigurationRepository.GetHostedSubscriptionByName(subscriptionName);
          // Licenses is held as one comma-separated string, and each piece becomes a grid row. For
          // example, "K1,K2" gives two keys. Pieces are not trimmed and empty pieces are kept:
          // "K1,,K2" gives three rows, one with an empty key, and an empty Licenses string gives a
          // single row with an empty key.
          string[] licenses = s.Licenses.Split(new char[] { ',' });
          ProxyLicenseKeyCollection result = new ProxyLicenseKeyCollection();
          foreach (string key in licenses)
          {
            ProxyLicenseKey license = new ProxyLicenseKey();
            license.ProxyKey = key;
            result.Add(license);
          }

          // The list is not paged, so Total is simply the number of keys built.
          var dataSourceResult = new DataSourceResult()
          {
            Data = result,
            Total = result.Count
          };

          return this.Json(dataSourceResult, JsonRequestBehavior.AllowGet);
        }
        else
        {
          LogManager.PrxLog.WriteWarning("SubscriptionController::GetSubscriptionLicenses::GatewayDisconnect");
          this.LogOffRedirectError = this.CheckInitializationFailedError();
          return this.GenerateContentResult("logoff");
        }
      }
      catch (InvalidSessionStartException)
      {
        LogManager.PrxLog.WriteWarning("SubscriptionController::GetSubscriptionLicenses::InvalidSessionStart");
        this.LogOffRedirectError = PrxTokenManager.SERVERSESSIONERROR;
        return this.GenerateContentResult("logoff");
      }
      catch (Exception e)
      {
        LogManager.PrxLog.WriteWarning("SubscriptionController::GetSubscriptionLicenses");
        LogManager.PrxLog.WriteException(e);
        this.LogOffRedirectError = this.IsSqlException(e) ? PrxTokenManager.DBCONNECTIONERROR : PrxTokenManager.UNEXPECTEDERROR;
        return this.GenerateContentResult("logoff");
      }
    }

    /// <summary>
    /// Action to insert virtual workstations into the database when a license is added
    /// </summary>
    /// <param name="workstationid"></param>
    /// <param name="station"></param>
    /// <param name="machine"></param>
    private void CreateVirtualWorkstation(Guid workstationid, string station, string machine, int transience, Guid groupid)
    {
      // Inserts one workstation row through the PrxInsertWorkstation stored procedure. Only the
      // id, station and machine names, transience and group come from the caller; every other
      // column gets a fixed value. Any exception is logged and not rethrown, so the caller gets no
      // signal on whether the insert happened.
      string connectionString = PROXYDatabaseConfiguration.GetDatabaseConnectionString();
      LogManager.PrxLog.WriteInfo("CreateVirtualWorkstation: Accessing database");
      try
      {

        // The using block disposes the connection even if ExecuteNonQuery throws. The explicit
        // Close below only runs on the success path.
        using (MySqlConnection connection = new MySqlConnection(connectionString))
        {
          MySqlCommand cmd = new MySqlCommand("PrxInsertWorkstation")
          {
            Connection = connection,
            CommandType = CommandType.StoredProcedure
          };
          // Parameters are added in a fixed order and filled by index below, so the two lists must
          // stay aligned. Index 0 is WorkstationId, 4 StationName, 5 MachineName, 25 Transience
          // and 32 GroupId. Adding or removing a parameter here shifts every index that follows.
          cmd.Parameters.Add(new MySqlParameter("WorkstationId", MySqlDbType.Guid));
          cmd.Parameters.Add(new MySqlParameter("LastConnect", MySqlDbType.DateTime));
          cmd.Parameters.Add(new MySqlParameter("LastStatus", MySqlDbType.Int64));
          cmd.Parameters.Add(new MySqlParameter("LastUpdate", MySqlDbType.DateTime));
          cmd.Parameters.Add(new MySqlParameter("StationName", MySqlDbType.VarChar));
          cmd.Parameters.Add(new MySqlParameter("MachineName", MySqlDbType.VarChar));
          cmd.Parameters.Add(new MySqlParameter("DNSName", MySqlDbType.VarChar));
          cmd.Parameters.Add(new MySqlParameter("HostPIN", MySqlDbType.VarChar));
          cmd.Parameters.Add(new MySqlParameter("IpAddress", MySqlDbType.VarChar));
          cmd.Parameters.Add(new MySqlParameter("LastKNownIpAddress", MySqlDbType.VarChar));
          cmd.Parameters.Add(new MySqlParameter("Protocol", MySqlDbType.VarChar));
          cmd.Parameters.Add(new MySqlParameter("SerialNumber", MySqlDbType.VarChar));
          cmd.Parameters.Add(new MySqlParameter("HostCRC", MySqlDbType.Int32));
          cmd.Parameters.Add(new MySqlParameter("HostVersion", MySqlDbType.VarChar));
          cmd.Parameters.Add(new MySqlParameter("OperatingSystem", MySqlDbType.VarChar));
          cmd.Parameters.Add(new MySqlParameter("MacAddress", MySqlDbType.VarChar));
          cmd.Parameters.Add(new MySqlParameter("HostCaps", MySqlDbType.Int32));
          cmd.Parameters.Add(new MySqlParameter("SharedSecret", MySqlDbType.VarChar));
          cmd.Parameters.Add(new MySqlParameter("GpxFlags", MySqlDbType.Int32));
          cmd.Parameters.Add(new MySqlParameter("TrialExp", MySqlDbType.Int32));
          cmd.Parameters.Add(new MySqlParameter("SessionId", MySqlDbType.Int32));
          cmd.Parameters.Add(new MySqlParameter("IsKnownGateway", MySqlDbType.Bit));
          cmd.Parameters.Add(new MySqlParameter("IsManaged", MySqlDbType.Bit));
          cmd.Parameters.Add(new MySqlParameter("IsRunning", MySqlDbType.Bit));
          cmd.Parameters.Add(new MySqlParameter("IsSharedSecret", MySqlDbType.Bit));
          cmd.Parameters.Add(new MySqlParameter("Transience", MySqlDbType.Int32));
          cmd.Parameters.Add(new MySqlParameter("TransientRecordingId", MySqlDbType.VarChar));
          cmd.Parameters.Add(new MySqlParameter("TSClientIpAddress", MySqlDbType.VarChar));
          cmd.Parameters.Add(new MySqlParameter("TSClientName", MySqlDbType.VarChar));
          cmd.Parameters.Add(new MySqlParameter("LastStatusIsControlConnection", MySqlDbType.Bit));
          cmd.Parameters.Add(new MySqlParameter("LoggedInUser", MySqlDbType.VarChar));
          cmd.Parameters.Add(new MySqlParameter("InheritPermissions", MySqlDbType.Bit));
          cmd.Parameters.Add(new MySqlParameter("GroupId", MySqlDbType.Guid));

          cmd.Parameters[0].Value = workstationid;
          // new DateTime(0L) is the minimum DateTime value. It is used for both LastConnect and
          // LastUpdate, and LastStatus is 0.
          cmd.Parameters[1].Value = new DateTime(0L);
          cmd.Parameters[2].Value = 0;
          cmd.Parameters[3].Value = new DateTime(0L);
          cmd.Parameters[4].Value = station;
          cmd.Parameters[5].Value = machine;
          // Text columns with no real value get ProxyConstants.NOTAPPLICABLE instead of null.
          // Protocol is the one text field given a literal value, "internal".
          cmd.Parameters[6].Value = ProxyConstants.NOTAPPLICABLE;
          cmd.Parameters[7].Value = ProxyConstants.NOTAPPLICABLE;
          cmd.Parameters[8].Value = ProxyConstants.NOTAPPLICABLE;
          cmd.Parameters[9].Value = ProxyConstants.NOTAPPLICABLE;
          cmd.Parameters[10].Value = "internal";
          cmd.Parameters[11].Value = ProxyConstants.NOTAPPLICABLE;
          cmd.Parameters[12].Value = 0;
          cmd.Parameters[13].Value = ProxyConstants.NOTAPPLICABLE;
          cmd.Parameters[14].Value = ProxyConstants.NOTAPPLICABLE;
          cmd.Parameters[15].Value = ProxyConstants.NOTAPPLICABLE;
          // HostCaps is stored as an int, so the enum flag is cast to its numeric value.
          cmd.Parameters[16].Value = (int)(HostCaps.NetConnect);
          cmd.Parameters[17].Value = ProxyConstants.NOTAPPLICABLE;
          cmd.Parameters[18].Value = 0;
          cmd.Parameters[19].Value = 0;
          cmd.Parameters[20].Value = 0;
          // Boolean columns in order: IsKnownGateway false, IsManaged true, IsRunning false,
          // IsSharedSecret false.
          cmd.Parameters[21].Value = false;
          cmd.Parameters[22].Value = true;
          cmd.Parameters[23].Value = false;
          cmd.Parameters[24].Value = false;
          // Transience is the only numeric setting taken from the caller. RemoveHostedSubscription
          // later branches on the sign of this value for each host.
          cmd.Parameters[25].Value = transience;
          cmd.Parameters[26].Value = ProxyConstants.NOTAPPLICABLE;
          cmd.Parameters[27].Value = ProxyConstants.NOTAPPLICABLE;
          cmd.Parameters[28].Value = ProxyConstants.NOTAPPLICABLE;
          cmd.Parameters[29].Value = false;
          cmd.Parameters[30].Value = ProxyConstants.NOTAPPLICABLE;
          // InheritPermissions is set to true, and GroupId places the row under the caller's
          // group.
          cmd.Parameters[31].Value = true;
          cmd.Parameters[32].Value = groupid;

          // The connection opens only after every parameter has a value, so a failure while
          // building the command never opens a connection.
          connection.Open();
          cmd.ExecuteNonQuery();
          connection.Close();
          LogManager.PrxLog.WriteInfo("CreateVirtualWorkstation({0}, {1}) updated database", workstationid, station);
        }

      }
      catch (Exception e)
      {
        // The failure is logged with the workstation id and station name only. The parameter
        // values are not written to the log.
        LogManager.PrxLog.WriteError("Error in CreateVirtualWorkstation({0}, {1}):", workstationid, station);
        LogManager.PrxLog.WriteException(e);
      }
    }

    // POST: AddLicense
    //
    /// <summary>
    ///  Add a subscription license key
    /// </summary>
    /// <param name="txtLicenseKey">License key</param>
    /// <returns></returns>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public ActionResult AddLicense(string txtLicenseKey)
    {
      try
      {

        // Both initialization and a gateway context are required, because the key is added through
        // GatewayContext.ProxyGatewayManager.
        if (this.CheckInitialization(true) && this.GatewayContext != null)
        {
          // Only allow action in Hosted mode
          if (this.IsOperationModeHosted)
          {
            // Check if global admin
            if (this.ProxyUserCategory == UserCategoryEnum.GlobalAdmin || this.ProxyUserCategory == UserCategoryEnum.GroupGlobalAdmin)
            {
              // This is reached only in hosted mode by GlobalAdmin or GroupGlobalAdmin. Other
              // callers fall through to the empty JSON result at the end without any change, and
              // that result looks the same as success.
              if (string.IsNullOrEmpty(txtLicenseKey))
              {
                return this.GenerateJsonResultError("Please enter a license key.");
              }
              else
              {
                txtLicenseKey = ProxyUtils.DecodeInput(txtLicenseKey);
                int totalRowsDummy = 0;

                // A snapshot of existing subscriptions (index 0, up to 9999 rows, no sort, no
                // filter) is taken before the key is added. The check below compares against it to
                // tell whether the key created a new subscription or extended an existing one.
                HostedSubscriptionCollection result = SessionConfigurationRepository.GetHostedSubscriptions(0, 9999, "", null, out totalRowsDummy);

                // Returns the name of the subscription the key belongs to. A rejected key throws
                // into the outer catch, which answers with PrxErrorInfo or the localized
                // IDS_ERROR_LICENSE text.
                string subscriptionName = this.GatewayContext.ProxyGatewayManager.AddSubscriptionLicense(txtLicenseKey);
                // The name is matched ignoring case against the snapshot taken before the add. If
                // the subscription already existed, the key simply joined it and setup ends here.
                // Directory and proxy groups are created only for a subscription that is new.
                bool found = result.Find(delegate (HostedSubscription s) { return (string.Compare(s.SubscriptionName, subscriptionName, true) == 0); }) != null;
                if (found)
                {
                  return this.JsonEmptyResult();
                }
                // Get the owner proxy account
                string parentGroupId = Models.SessionUserGroupRepository.GetGroupsByName(subscriptionName, SessionRepository.MyHostId, this.ProxyTokenId, this.ProxyUserCategory, true, false, true)
                  .FirstOrDefault(g => g.GroupName.Equals(subscriptionName, StringComparison.CurrentCultureIgnoreCase))
                  .GroupId.ToString();

                // Create EntraID Security Groups for admins and users of this subscription
                string adminGroupName = subscriptionName + "_Admins";
                // Group names follow the pattern subscription name plus _Admins or _Users. Every
                // other action in this controller builds the same names, so the pattern has to
                // change everywhere or nowhere.
                string adminGroupId = string.Empty;
                string authority = string.Empty;
                string userGroupName = subscriptionName + "_Users";
                string userGroupId = string.Empty;
                // Failures in this block become JSON errors for the client. The license the
                // gateway has already added is left in place.
                try
                {
                  PIMInterface_v11 api = SiteManager.GetPIMInterface();
                  // Create groups for Administrators and Users of the subscription
                  ApiResult<string> createGroupResult1 = api.CreateSecGroupInDirectory(adminGroupName);
                  // Both creates are attempted and logged before either failure is raised. A
                  // failed admin group therefore does not prevent the user group from being
                  // created.
                  if (!createGroupResult1.Success)
                  {
                    LogManager.PrxLog.WriteWarning("SubscriptionController::AddLicense - Error creating EntraID security group '{0}': [{1}] {2}", adminGroupName, createGroupResult1.ErrorCode ?? "UNKNOWN", createGroupResult1.ErrorMessage ?? "Unknown error");
                  }

                  ApiResult<string> createGroupResult2 = api.CreateSecGroupInDirectory(userGroupName);
                  if (!createGroupResult2.Success)
                  {
                    LogManager.PrxLog.WriteWarning("SubscriptionController::AddLicense - Error creating EntraID security group '{0}': [{1}] {2}", userGroupName, createGroupResult2.ErrorCode ?? "UNKNOWN", createGroupResult2.ErrorMessage ?? "Unknown error");
                  }

                  // The directory authority is read even when a create failed. If it cannot be
                  // read, the groups are imported with an empty authority.
                  ApiResult<string> getDirAuthoriyResult = api.GetDirectoryAuthority();
                  authority = getDirAuthoriyResult.Success ? getDirAuthoriyResult.Data : string.Empty;

                  // Failures are raised only now, after both attempts and the authority lookup.
                  // The admin group error takes precedence when both creates failed.
                  if (!createGroupResult1.Success)
                  {
                    throw new Exception(string.Format("Error creating administrative security group: {0}", createGroupResult1.ErrorMessage));
                  }
                  if (!createGroupResult2.Success)
                  {
                    throw new Exception(string.Format("Error creating user security group: {0}", createGroupResult2.ErrorMessage));
                  }

                  // A successful create returns the new group's identifier in Data. It becomes the
                  // account id of the matching imported proxy group.
                  adminGroupId = createGroupResult1.Data;
                  userGroupId = createGroupResult2.Data;

                  // Import accounts into proxy database, need to use ImportUser to build owner group
                  this.ImportUser(
                    UserCategoryEnum.SubscriptionAdmin,
                    adminGroupId,
                    adminGroupName,
                    authority,
                    ProxyAccountType.ProxyGroup,
                    new string[] { parentGroupId },
                    string.Empty,
                    string.Empty,
                    string.Format("{0} group", adminGroupName));

                  // Both directory groups are imported as ProxyGroup accounts under the
                  // subscription's proxy group: admins as SubscriptionAdmin and users as
                  // SubscriptionUser. Neither has a host id or email, and the display name is
                  // "<group name> group".
                  this.ImportUser(
                    UserCategoryEnum.SubscriptionUser,
                    userGroupId,
                    userGroupName,
                    authority,
                    ProxyAccountType.ProxyGroup,
                    new string[] { parentGroupId },
                    string.Empty,
                    string.Empty,
                    string.Format("{0} group", userGroupName));
                }
                catch (Exception e)
                {
                  LogManager.PrxLog.WriteWarning("SubscriptionController::AddLicense");
                  LogManager.PrxLog.WriteException(e);
                  // Only ProxySDKException carries PrxErrorInfo. Its text reaches the client
                  // unless it is the generic "Unknown error", in which case a fixed directory
                  // message is shown.
                  var error = e as ProxySDKException;
                  if (error != null && error.PrxErrorInfo != "Unknown error")
                  {
                    return this.GenerateJsonResultError(error.PrxErrorInfo);
                  }
                  else
                  {
                    return this.GenerateJsonResultError("Error while accessing EntraID directory.");
                  }
                }

              }
            }
          }

          // Reached after a successful setup, after a key that joined an existing subscription,
          // and by callers outside hosted mode or without global admin rights.
          return this.JsonEmptyResult();
        }
        else
        {
          LogManager.PrxLog.WriteWarning("SubscriptionController::AddLicense::GatewayDisconnect");
          this.LogOffRedirectError = this.CheckInitializationFailedError();
          // A JSON logoff result carrying the initialization error, so the client can redirect to
          // the logoff page.
          return this.GenerateJsonResultLogoff(this.CheckInitializationFailedError());
        }
      }
      catch (Exception e)
      {
        LogManager.PrxLog.WriteWarning("SubscriptionController::AddLicense");
        LogManager.PrxLog.WriteException(e);
        // The same PrxErrorInfo rule as the inner catch. Here the fallback is the localized
        // license error in the caller's browser locale.
        var error = e as ProxySDKException;
        if (error != null && error.PrxErrorInfo != "Unknown error")
        {
          return this.GenerateJsonResultError(error.PrxErrorInfo);
        }
        else
        {
          return this.GenerateJsonResultError(LocalizeManager.Localize.LocalizeString("IDS_ERROR_LICENSE", this.BrowserLocale()));
        }
      }
    }

    /// <summary>
    /// Writes one account-category record through PrxAccountDataManager. The category selects a
    /// fixed set of six numeric arguments for UpdateUserCategory, passed as literals. The leading
    /// -1, the true flag and the null argument are the same in every branch. Categories not listed,
    /// such as GroupSubscriptionAdmin, write nothing and raise no error.
    /// </summary>
    private void ImportUser(UserCategoryEnum accountCategory, string accountId, string accountName, string accountAuthority,
        ProxyAccountType accountType, string[] selectedGroupIds, string hostId, string emailAddress, string displayName)
    {
      using (PrxAccountDataManager pDataMgr = new PrxAccountDataManager())
      {
        // The two global admin categories share their first four numbers and differ only in the
        // last two.
        if (accountCategory == UserCategoryEnum.GlobalAdmin)
        {
          pDataMgr.UpdateUserCategory(-1, accountId, accountName, accountCategory, true, accountAuthority, accountType,
                                      selectedGroupIds, hostId, null, emailAddress, displayName,
                                      407551, 393244, 2146893823, 458759, 1540095, 458755);
        }
        else if (accountCategory == UserCategoryEnum.GroupGlobalAdmin)
        {
          pDataMgr.UpdateUserCategory(-1, accountId, accountName, accountCategory, true, accountAuthority, accountType,
                                      selectedGroupIds, hostId, null, emailAddress, displayName,
                                      407551, 393244, 2146893823, 458759, 1, 65537);
        }
        else if (accountCategory == UserCategoryEnum.SubscriptionAdmin)
        {
          pDataMgr.UpdateUserCategory(-1, accountId, accountName, accountCategory, true, accountAuthority, accountType,
                                      selectedGroupIds, hostId, null, emailAddress, displayName,
                                      13311, 0, 15859724, 458759, 1081343, 3);
        }
        else if (accountCategory == UserCategoryEnum.SubscriptionUser || accountCategory == UserCategoryEnum.UserGroup)
        {
          pDataMgr.UpdateUserCategory(-1, accountId, accountName, accountCategory, true, accountAuthority, accountType,
                                      selectedGroupIds, hostId, null, emailAddress, displayName,
                                      1, 0, 0, 1, 1081343, 3);
        }
        else if (accountCategory == UserCategoryEnum.SessionUser)
        {
          pDataMgr.UpdateUserCategory(-1, accountId, accountName, accountCategory, true, accountAuthority, accountType,
                                      selectedGroupIds, hostId, null, emailAddress, displayName,
                                      1, 0, 0, 0, 1081343, 0);
        }
      }
    }

    // POST: RemoveHostedSubscription
    //
    /// <summary>
    ///  Remove a hosted subscription - will not delete the proxy gateway (groups, users)
    ///  remove subscription, remove all licenses, remove all hosts in the subscription
    /// </summary>
    /// <param name="subscriptionName"> Subscription name</param>
    /// <returns></returns>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public ActionResult RemoveHostedSubscription(string subscriptionName)
    {
      try
      {
        if (this.CheckInitialization(true))
        {
          // Only a global admin in hosted mode reaches the removal. Anyone else with an
          // initialized session drops to the Unauthorized log and gets a JSON logoff result.
          if (this.IsOperationModeHosted)
          {
            if (this.ProxyUserCategory == UserCategoryEnum.GlobalAdmin || this.ProxyUserCategory == UserCategoryEnum.GroupGlobalAdmin)
            {
              LogManager.PrxLog.WriteInfo("SubscriptionController::RemoveHostedSubscription({0}) starting", subscriptionName);
              // The subscription record is removed first. Everything after this works from the
              // proxy group with the same name, so an exception later leaves the subscription gone
              // while hosts, accounts or groups may remain.
              SessionConfigurationRepository.RemoveHostedSubscription(subscriptionName);

              // Find the subscription group with group name
              UserGroup group = SessionUserGroupRepository.GetGroupsByName(subscriptionName, null, 0, UserCategoryEnum.GlobalAdmin, true, this.IsOperationModeHosted, false).FirstOrDefault();
              // The first group returned for the subscription name is taken as the subscription's
              // proxy group, and its id drives the host query and the account cleanup below.
              IEnumerable<UserHost> subscriptionHosts = null;
              if (group != null)
              {
                int totalRowsDummy = 0;
                // Fetches every host of the group, up to 9999 of any status, newest StartTime
                // first.
                subscriptionHosts = SessionUserHostRepository.GetHostForGroup(new UserHostSearchCriteria
                {
                  TokenId = 0,
                  GroupId = group.GroupId,
                  RowsPerPage = 9999,
                  FilterStatus = "All",
                  SortExpression = "StartTime DESC",
                }, out totalRowsDummy, false);
              }
              foreach (UserHost host in subscriptionHosts)
              {
                // The sign of Transience decides the cleanup. Positive hosts are stopped and then
                // unmanaged, zero hosts are only unmanaged, and negative hosts are deleted and not
                // unmanaged. For example, 3 is stopped then moved, 0 is only moved, and -1 is only
                // deleted.
                if (host.Transience > 0)
                {
                  // Stop instance
                  this.GatewayContext.ProxyGatewayManager.StopHostInstance(host.HostKey);
                }
                else if (host.Transience < 0)
                {
                  // Delete permanent instance
                  this.GatewayContext.ProxyGatewayManager.DeleteHost(host.HostKey);
                }

                if (host.Transience >= 0)
                {
                  // Move the managed hosts into the singular unmanaged group for each host
                  try
                  {
                    // A ProxySDKException while unmanaging one host is logged and the loop moves
                    // on to the next host. Any other exception, including from StopHostInstance or
                    // DeleteHost, aborts the rest of the removal.
                    this.GatewayContext.ProxyGatewayManager.MoveHostToUnmanaged(host.HostKey, true);
                  }
                  catch (ProxySDKException e)
                  {
                    LogManager.PrxLog.WriteWarning("SubscriptionController::RemoveHostedSubscription::Exception while unmanaging Host {0}", host.HostKey);
                    LogManager.PrxLog.WriteException(e);
                  }
                }
              }

              //Set the users of this subscription to remove the group and permissions
              using (PrxAccountDataManager pDataMgr = new PrxAccountDataManager())
              {
                int rows = 0;
                // Loads up to 9999 account-category rows with no filter and removes those that are
                // SubscriptionUser or SubscriptionAdmin and whose GroupIdString parses to this
                // subscription's group id. Empty or unparsable group ids are skipped, and accounts
                // of other subscriptions are left alone.
                UserCategoryDataCollection userCategoryDatas = pDataMgr.GetUserCategoryData(null, null, null, null, 0,
                                    9999, null, null, out rows, this.GatewayUserTimeOffset, null, null, this.UserDateTimeFormat);

                foreach (UserCategoryData userCategoryData in userCategoryDatas)
                {
                  if (userCategoryData.UserCategory == UserCategoryEnum.SubscriptionUser || userCategoryData.UserCategory == UserCategoryEnum.SubscriptionAdmin)
                  {
                    Guid parsedGuid;
                    if (!string.IsNullOrEmpty(userCategoryData.GroupIdString) &&
                        Guid.TryParse(userCategoryData.GroupIdString, out parsedGuid) &&
                        parsedGuid == group.GroupId)
                    {
                      pDataMgr.RemoveUserCategory(userCategoryData.IdentityId);
                    }
                  }
                }
              }

              // The proxy group is deleted only after its member categories are removed. The
              // user-group cache is then cleared so later lookups don't return the deleted group.
              SessionUserGroupRepository.Delete(group.GroupId);
              this.ClearUserGroupsCache();

              // Directory cleanup is best-effort. A failure for either group is logged, the other
              // group is still attempted, and the removal still reports success.
              try
              {
                PIMInterface_v11 api = SiteManager.GetPIMInterface();

                string groupName = subscriptionName + "_Admins";
                // The names are built with the same suffix pattern that AddLicense used to create
                // the groups.
                ApiResult<bool> deleteGroupResult = api.DeleteSecGroupInDirectory(groupName);
                if (!deleteGroupResult.Success)
                {
                  LogManager.PrxLog.WriteWarning("SubscriptionController::RemoveHostedSubscription - Error deleting EntraID security group '{0}': [{1}] {2}", groupName, deleteGroupResult.ErrorCode ?? "UNKNOWN", deleteGroupResult.ErrorMessage ?? "Unknown error");
                }

                groupName = subscriptionName + "_Users";
                deleteGroupResult = api.DeleteSecGroupInDirectory(groupName);
                if (!deleteGroupResult.Success)
                {
                  LogManager.PrxLog.WriteWarning("SubscriptionController::RemoveHostedSubscription - Error deleting EntraID security group '{0}': [{1}] {2}", groupName, deleteGroupResult.ErrorCode ?? "UNKNOWN", deleteGroupResult.ErrorMessage ?? "Unknown error");
                }
              }
              catch (Exception e)
              {
                LogManager.PrxLog.WriteWarning("SubscriptionController::RemoveHostedSubscription::Error while deleting EntraID security group.");
                LogManager.PrxLog.WriteException(e);
              }

              // Success is an empty JSON result, the same shape AddLicense returns.
              return this.JsonEmptyResult();
            }
          }

          LogManager.PrxLog.WriteWarning("SubscriptionController::RemoveHostedSubscription::Unauthorized");
          this.LogOffRedirectError = this.CheckInitializationFailedError();
          return this.GenerateJsonResultLogoff(this.CheckInitializationFailedError());
        }
        else
        {
          LogManager.PrxLog.WriteWarning("SubscriptionController::RemoveHostedSubscription::GatewayDisconnect");
          this.LogOffRedirectError = this.CheckInitializationFailedError();
          return this.GenerateJsonResultLogoff(this.CheckInitializationFailedError());
        }
      }
      catch (InvalidSessionStartException)
      {
        LogManager.PrxLog.WriteWarning("SubscriptionController::RemoveHostedSubscription::InvalidSessionStart");
        this.LogOffRedirectError = PrxTokenManager.SERVERSESSIONERROR;
        return this.GenerateJsonResultLogoff(PrxTokenManager.SERVERSESSIONERROR);
      }
      catch (Exception e)
      {
        LogManager.PrxLog.WriteWarning("SubscriptionController::RemoveHostedSubscription");
        LogManager.PrxLog.WriteException(e);
        // Unexpected errors are sent back as a JSON error result, not as a logoff.
        return this.GenerateJsonResult(e);
      }
    }

    // GET: HostedSubscriptionLogoPopup
    //
    /// <summary>
    ///  Display Logo files for a subscription
    /// </summary>
    /// <param name="subscriptionName"> Subscription name</param>
    /// <returns>ActionResult</returns>
    public ActionResult HostedSubscriptionLogoPopup(string subscriptionName)
    {
      try
      {
        if (this.CheckInitialization(true))
        {
          if (!this.CheckUserAccessByRole("Section.Subscriptions.HostedSubscriptions"))
          {
            this.LogOffRedirectError = PrxTokenManager.ACCESSDENIED;
            throw new Exception("Access denied");
          }

          if (!string.IsNullOrEmpty(subscriptionName))
          {
            HostedSubscriptionLogo s = SessionConfigurationRepository.getHostedSubscriptionLogoByName(subscriptionName);
            return this.PartialView("~/Views/Controls/Settings/HostedSubscriptionLogo.ascx", s);
          }
          else
          {
            // A null or empty name raises BrineLioException, which the generic catch turns into an
            // ErrorDisplay partial.
            throw new BrineLioException("Invalid name pased to read subscription logo.");
          }
        }
        else
        {
          LogManager.PrxLog.WriteWarning("SubscriptionController::HostedSubscriptionLogoPopup::GatewayDisconnect");
          this.LogOffRedirectError = this.CheckInitializationFailedError();
          // Unlike the other popups, a failed initialization here returns plain "logoff" content
          // instead of the ErrorDisplay partial.
          return this.GenerateContentResult("logoff");
        }
      }
      catch (InvalidSessionStartException e)
      {
        // The log text for this popup uses the HostedSubscriptionPopup label, so searching the
        // logs under that name also finds logo popup failures.
        LogManager.PrxLog.WriteWarning("SubscriptionController::HostedSubscriptionPopup::InvalidSessionStart");
        this.LogOffRedirectError = PrxTokenManager.SERVERSESSIONERROR;
        // Pass throw exception
        return this.PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData
        {
          ExceptionToReport = e,
        });
      }
      catch (Exception e)
      {
        LogManager.PrxLog.WriteWarning("SubscriptionController::HostedSubscriptionPopup");
        LogManager.PrxLog.WriteException(e);
        // Pass throw exception
        return this.PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData
        {
          ExceptionToReport = e,
        });
      }
    }

    // POST: UpdateHostedSubscriptionLogo
    //
    /// <summary>
    ///  Update Logo file for a subscription
    /// </summary>
    /// <param name="subscriptionName"> Subscription name</param>
    /// <param name="logoFile"> Logo File Content</param>
    /// <param name="removeLogo"> Bool to indicate whether or not logo should be removed </param>
    /// <returns>ActionResult</returns>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public ActionResult UpdateHostedSubscriptionLogo(string subscriptionName, IEnumerable<HttpPostedFileBase> logoFile, bool removeLogo = false)
    {
      try
      {
        // This is a form post, and every path ends in a redirect. Failures go to
        // HostedSubscription with a message in TempData under SUBSCRIPTIONLOGOERROR, and a bad
        // session start goes to LogOffUrl. When initialization fails, nothing is changed and no
        // message is set.
        if (this.CheckInitialization(true))
        {
          if (!this.CheckUserAccessByRole("Section.Subscriptions.HostedSubscriptions"))
          {
            this.LogOffRedirectError = PrxTokenManager.ACCESSDENIED;
            throw new Exception("Access denied");
          }

          if (removeLogo)
          {
            // An empty byte array is what removes the logo. removeLogo takes priority over any
            // uploaded file.
            SessionConfigurationRepository.ModifyHostedSubscriptionLogo(subscriptionName, new byte[] { });
          }
          else if (logoFile != null && logoFile.Count() > 0 && logoFile.First().ContentLength > 0)
          {
            // Check file size
            if (logoFile.First().ContentLength > 65535)
            {
              // Only the first posted file is used, and its size limit is 65535 bytes. A
              // 65535-byte file is accepted and a 65536-byte file is rejected with this message.
              this.TempData["SUBSCRIPTIONLOGOERROR"] = "Logo file must not exceed 64 KB";
              return this.RedirectToAction("HostedSubscription");
            }

            // Read bytes from http input stream
            byte[] fileContent;
            // The request stream is copied into memory so the repository gets the whole file as
            // one byte array.
            using (MemoryStream ms = new MemoryStream())
            {
              logoFile.First().InputStream.CopyTo(ms);
              fileContent = ms.ToArray();
              ms.Close();
            }

            // Update subscriptoin logo
            SessionConfigurationRepository.ModifyHostedSubscriptionLogo(subscriptionName, fileContent);
          }
          else
          {
            // Reached when nothing was posted or the first file is empty. The redirect still
            // happens, with this message waiting in TempData.
            this.TempData["SUBSCRIPTIONLOGOERROR"] = "Error reading uploaded file";
          }
        }
      }
      catch (InvalidSessionStartException)
      {
        LogManager.PrxLog.WriteWarning("SubscriptionController::UpdateHostedSubscriptionLogo::InvalidSessionStart");
        this.LogOffRedirectError = PrxTokenManager.SERVERSESSIONERROR;
        return this.Redirect(this.LogOffUrl);
      }
      catch (Exception e)
      {
        LogManager.PrxLog.WriteWarning("SubscriptionController::UpdateHostedSubscriptionLogo");
        LogManager.PrxLog.WriteException(e);
        // The exception text goes into TempData for the HostedSubscription page to show after the
        // redirect.
        this.TempData["SUBSCRIPTIONLOGOERROR"] = this.ExtractExceptionString(e);
      }

      return this.RedirectToAction("HostedSubscription");
    }

    // POST: RemoveSubscriptionLicense
    //
    /// <summary>
    ///  Remove a license
    /// </summary>
    /// <param name="subscriptionName">Subscription name</param>
    /// <param name="txtLicenseKey">License to be removed</param>
    /// <returns></returns>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public ActionResult RemoveSubscriptionLicense(string subscriptionName, string txtLicenseKey)
    {
      try
      {
        // A missing subscription or key returns empty JSON before any check, which the client
        // cannot tell apart from success.
        if (string.IsNullOrEmpty(subscriptionName) || string.IsNullOrEmpty(txtLicenseKey))
        {
          return this.JsonEmptyResult();
        }

        // Decode here first
        txtLicenseKey = ProxyUtils.DecodeInput(txtLicenseKey);

        // Only allow action in Hosted mode
        if (this.IsOperationModeHosted)
        {
          // Check if global admin
          if (this.ProxyUserCategory == UserCategoryEnum.GlobalAdmin || this.ProxyUserCategory == UserCategoryEnum.GroupGlobalAdmin)
          {

            // Initialization is tested only after the hosted-mode and global admin tests. Callers
            // who fail those tests get empty JSON without any session check.
            if (this.CheckInitialization(true) && this.GatewayContext != null)
            {
              // Remove License Key
              this.GatewayContext.ProxyGatewayManager.RemoveSubscriptionLicense(subscriptionName, txtLicenseKey);
            }
            else
            {
              LogManager.PrxLog.WriteWarning("SubscriptionController::RemoveSubscriptionLicense::GatewayDisconnect");
              this.LogOffRedirectError = this.CheckInitializationFailedError();
              return this.GenerateJsonResultLogoff(this.CheckInitializationFailedError());
            }
          }
        }

        // Returned both after a removal and for callers outside hosted mode or without global
        // admin rights.
        return this.JsonEmptyResult();
      }
      catch (InvalidSessionStartException)
      {
        // The failure paths redirect while the normal paths return JSON. A session error goes to
        // LogOffUrl, and other exceptions reach HostedSubscription with the message stored under
        // the logo error key.
        LogManager.PrxLog.WriteWarning("SubscriptionController::RemoveSubscriptionLicense::InvalidSessionStart");
        this.LogOffRedirectError = PrxTokenManager.SERVERSESSIONERROR;
        return this.Redirect(this.LogOffUrl);
      }
      catch (Exception e)
      {
        LogManager.PrxLog.WriteWarning("SubscriptionController::RemoveSubscriptionLicense");
        LogManager.PrxLog.WriteException(e);
        this.TempData["SUBSCRIPTIONLOGOERROR"] = this.ExtractExceptionString(e);
      }

      return this.RedirectToAction("HostedSubscription");
    }

    // GET: SubscriptionAccounts
    //
    /// <summary>
    ///  Allow admins to manage the accounts within their subscription
    /// </summary>
    /// <returns></returns>
    public ActionResult SubscriptionAccounts()
    {
      try
      {
        if (!this.CheckGatewayContext())
        {
          return this.View("~/Views/Account/LogOn.aspx");
        }

        // Check user access
        if (!this.SetTopLevelAccess())
        {
          LogManager.PrxLog.WriteWarning("SubscriptionController::SubscriptionAccounts::GatewayDisconnect");
          this.LogOffRedirectError = this.CheckInitializationFailedError();
          return this.Redirect(this.LogOffUrl);
        }

        this.ProcessDisabledLinks();
        // Requires both the role key and the sub-menu flag. This also covers Index, which sends
        // users here when the hosted sub-menu is hidden, whatever this flag says.
        if (!this.CheckUserAccessByRole("Section.Subscriptions.SubscriptionAccounts") || !this.DisplaySubscriptionAccountsSubMenu)
        {
          this.LogOffRedirectError = PrxTokenManager.ACCESSDENIED;
          return this.Redirect(this.LogOffUrl);
        }

        // Keep track of the current secondary section
        PrxContext.Current.HttpContext.Session["SECONDARYNAVIGATIONSECTIONID"] = "Section.Subscriptions.SubscriptionAccounts";

        // IsGroupAdmin here means SubscriptionAdmin or GroupSubscriptionAdmin, the same test the
        // HostedSubscription page uses for its IsSubscriptionAdmin flag.
        bool IsGroupAdmin = (this.ProxyUserCategory == UserCategoryEnum.GroupSubscriptionAdmin || this.ProxyUserCategory == UserCategoryEnum.SubscriptionAdmin);
        // Additional viewData that is specific to SubscriptionAccounts page views
        this.ViewData["AddSubscriptionAccount"] = string.Empty;
        this.ViewData["IsSubscriptionAdmin"] = IsGroupAdmin;

        // Quick search model
        QuickSearch quickSearchModel = new QuickSearch
        {
          LabelClass = "detailWidth",
          Width = 300,
          ClickAction = "SearchUsers()",
          Hint = "Contains",
          Label = "Account Name",
          DefaultValue = null,
          DisplayAdvancedLink = false,
          DisplayRequired = false,
          ReSize = false,
        };
        this.ViewData["QuickSearchModel"] = quickSearchModel;
        // The view gets the operation mode as well, since each row built by
        // GetSubscriptionAccounts carries the same value.
        this.ViewData["IsOperationModeHosted"] = this.IsOperationModeHosted;

        return this.View("SubscriptionAccounts");
      }
      catch (Exception e)
      {
        LogManager.PrxLog.WriteWarning("SubscriptionController::SubscriptionAccounts");
        LogManager.PrxLog.WriteException(e);
        this.LogOffRedirectError = this.IsSqlException(e) ? PrxTokenManager.DBCONNECTIONERROR : PrxTokenManager.UNEXPECTEDERROR;
        return this.Redirect(this.LogOffUrl);
      }
    }

    // POST: GetSubscriptionAccounts
    //
    /// <summary>
    ///  Get users to be displayed in Kendo grid
    /// </summary>
    /// <param name="request">Parameters from datasource in View</param>
    /// <param name="accountName">(Optiona) Used for quick serach</param>
    /// <param name="subscription">(Optiona) Used for quick serach to indicate subscription of accounts</param>
    /// <returns></returns>
    public ActionResult GetSubscriptionAccounts([DataSourceRequest] DataSourceRequest request, string accountName, string subscription)
    {
      try
      {
        if (this.CheckInitialization(true))
        {
          // Permission check
          if (!this.CheckUserAccessByRole("Section.Subscriptions.HostedSubscriptions"))
          {
            this.LogOffRedirectError = PrxTokenManager.ACCESSDENIED;
            throw new Exception("Access denied");
          }

          // Both filters are decoded whether or not they are present. An empty result means no
          // filter in the name tests below.
          accountName = ProxyUtils.DecodeInput(accountName);
          subscription = ProxyUtils.DecodeInput(subscription);

          StringBuilder sortExpr = new StringBuilder();
          bool firstSort = true;
          // Display-only grid columns are mapped to fields that can be sorted: LastLoginDisplay
          // becomes LastLogin and UserCategoryDisplay becomes UserCategory. For example, a
          // descending sort on UserCategoryDisplay becomes "UserCategory DESC".
          foreach (SortDescriptor sd in request.Sorts)
          {
            if (!firstSort)
            {
              sortExpr.Append(", ");
            }

            string propName = sd.Member;
            if (propName.Equals("LastLoginDisplay"))
            {
              propName = "LastLogin";
            }

            if (propName.Equals("UserCategoryDisplay"))
            {
              propName = "UserCategory";
            }

            sortExpr.AppendFormat("{0} {1}", propName, sd.SortDirection == ListSortDirection.Ascending ? "ASC" : "DESC");
            firstSort = false;
          }

          int totalRows = 0;
          UserCategoryDataCollection data = new UserCategoryDataCollection();
          
          // Directory errors inside this block are logged and not rethrown. The grid receives
          // whatever rows were collected before the failure, possibly none, instead of a logoff.
          try
          {
            PIMInterface_v11 api = SiteManager.GetPIMInterface();

            // Determine subscription scopes
            var groupNames = new List<string>();
            // Global admins get accounts of the hosted subscriptions whose names contain the
            // subscription filter. Every other caller is limited to AccountSubscription, and the
            // subscription filter is ignored for them.
            if (this.ProxyUserCategory == UserCategoryEnum.GlobalAdmin || this.ProxyUserCategory == UserCategoryEnum.GroupGlobalAdmin)
            {
              int totalRowsDummy = 0;
              // The grid's page, page size and account sort string are passed to the subscription
              // query, so which subscriptions are scanned depends on the grid's paging and
              // sorting.
              HostedSubscriptionCollection subscriptions = SessionConfigurationRepository.GetHostedSubscriptions(request.Page - 1, request.PageSize, sortExpr.ToString(), subscription, out totalRowsDummy);
              foreach (var s in subscriptions)
              {
                // The filter is tested again here as a case-insensitive substring match. An empty
                // filter keeps every subscription the query returned.
                if (string.IsNullOrEmpty(subscription) || s.SubscriptionName.IndexOf(subscription, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                  groupNames.Add(s.SubscriptionName);
                }
              }
            }
            else
            {
              // A non-global caller's scope is just their own subscription name, so the loop below
              // runs once.
              groupNames.Add(this.AccountSubscription);
            }

            // Enumerate each subscription
            foreach (var gName in groupNames)
            {
              // Load Admins
              var adminGroupName = gName + "_Admins";
              // Each subscription is read as two directory groups. Members of the _Admins group
              // become SubscriptionAdmin rows and members of the _Users group become
              // SubscriptionUser rows, so a user found in both groups appears twice. A failed or
              // empty lookup is logged, and that group adds no rows.
              ApiResult<DirectoryUserInfo[]> getAdminUsersResult = api.GetUsersExInDirectory(adminGroupName);
              if (getAdminUsersResult.Success && getAdminUsersResult.Data != null)
              {
                foreach (DirectoryUserInfo userInfo in getAdminUsersResult.Data)
                {
                  if (string.IsNullOrEmpty(accountName) || userInfo.UserName.IndexOf(accountName, StringComparison.OrdinalIgnoreCase) >= 0)
                  {
                    var item = new UserCategoryData();
                    item.AccountName = userInfo.UserName;
                    item.AccountAuthority = "EntraID";
                    item.IsOperationModeHosted = this.IsOperationModeHosted;
                    item.UserCategory = UserCategoryEnum.SubscriptionAdmin;
                    item.GroupName = gName;
                    item.EditPermission = true;
                    item.DeletePermission = true;
                    // The status column comes from the directory's user type and invitation state
                    // through ComputeAccountStatus. Every row is marked editable and deletable
                    // with EntraID as its authority.
                    item.AccountStatus = ComputeAccountStatus(userInfo.UserType, userInfo.ExternalUserState);
                    data.Add(item);
                  }
                }
              }
              else
              {
                LogManager.PrxLog.WriteWarning("SubscriptionController::GetSubscriptionAccounts - Admins API failed for '{0}': [{1}] {2}", adminGroupName, getAdminUsersResult.ErrorCode ?? "UNKNOWN", getAdminUsersResult.ErrorMessage ?? "Unknown error");
              }

              // Load Users
              var userGroupName = gName + "_Users";
              // Same construction as the admin rows, with SubscriptionUser as the category and the
              // _Users group as the source.
              ApiResult<DirectoryUserInfo[]> getUsersResult = api.GetUsersExInDirectory(userGroupName);
              if (getUsersResult.Success && getUsersResult.Data != null)
              {
                foreach (DirectoryUserInfo userInfo in getUsersResult.Data)
                {
                  if (string.IsNullOrEmpty(accountName) || userInfo.UserName.IndexOf(accountName, StringComparison.OrdinalIgnoreCase) >= 0)
                  {
                    var item = new UserCategoryData();
                    item.AccountName = userInfo.UserName;
                    item.AccountAuthority = "EntraID";
                    item.UserCategory = UserCategoryEnum.SubscriptionUser;
                    item.IsOperationModeHosted = this.IsOperationModeHosted;
                    item.GroupName = gName;
                    item.EditPermission = true;
                    item.DeletePermission = true;
                    item.AccountStatus = ComputeAccountStatus(userInfo.UserType, userInfo.ExternalUserState);
                    data.Add(item);
                  }
                }
              }
              else
              {
                LogManager.PrxLog.WriteWarning("SubscriptionController::GetSubscriptionAccounts - Users API failed for '{0}': [{1}] {2}", userGroupName, getUsersResult.ErrorCode ?? "UNKNOWN", getUsersResult.ErrorMessage ?? "Unknown error");
              }
            }
          }
          catch (Exception e)
          {
            LogManager.PrxLog.WriteWarning("SubscriptionController::GetSubscriptionAccounts - Error calling UserMgmt API");
            LogManager.PrxLog.WriteException(e);
          }

          // Rows are built in memory and returned whole, so Total is the number of rows built and
          // the grid's page size does not cut the list down.
          totalRows = data.Count;

          var dataSourceResult = new DataSourceResult
          {
            Data = data,
            Total = totalRows
          };

          return this.Json(dataSourceResult, JsonRequestBehavior.AllowGet);
        }
        else
        {
          LogManager.PrxLog.WriteWarning("SubscriptionController::GetSubscriptionAccounts::GatewayDisconnect");
          this.LogOffRedirectError = this.CheckInitializationFailedError();
          return this.GenerateContentResult("logoff");
        }
      }
      catch (InvalidSessionStartException)
      {
        LogManager.PrxLog.WriteWarning("SubscriptionController::GetSubscriptionAccounts::InvalidSessionStart");
        this.LogOffRedirectError = PrxTokenManager.SERVERSESSIONERROR;
        return this.GenerateContentResult("logoff");
      }
      catch (Exception e)
      {
        LogManager.PrxLog.WriteWarning("SubscriptionController::GetSubscriptionAccounts");
        LogManager.PrxLog.WriteException(e);
        this.LogOffRedirectError = this.IsSqlException(e) ? PrxTokenManager.DBCONNECTIONERROR : PrxTokenManager.UNEXPECTEDERROR;
        return this.GenerateContentResult("logoff");
      }
    }

    /// <summary>
    /// Computes a human-readable account status from EntraID user fields.
    /// </summary>
    private string ComputeAccountStatus(string userType, string externalUserState)
    {
      // Maps directory fields to a display string. A Guest with PendingAcceptance gives
      // "Invitation Pending", a Guest with Accepted gives "Accepted", and any other Guest state
      // gives "Guest". Every other user type, including null, gives "Member". The comparisons are
      // exact and case-sensitive, so a type of "guest" counts as Member.
      if (userType == "Guest")
      {
        if (externalUserState == "PendingAcceptance")
          return "Invitation Pending";
        if (externalUserState == "Accepted")
          return "Accepted";
        return "Guest";
      }

      return "Member";
    }

    // GET: GetInviteUserPopup
    //
    /// <summary>
    ///  Display window to invite user into subscription with specific user type
    /// </summary>
    /// <returns></returns>
    public ActionResult GetInviteUserPopup()
    {
      try
      {
        if (this.CheckInitialization(true))
        {
          if (!this.CheckUserAccessByRole("Section.Subscriptions.HostedSubscriptions"))
          {
            this.LogOffRedirectError = PrxTokenManager.ACCESSDENIED;
            throw new Exception("Access denied");
          }

          // Compute defaults for the GetInviteUserPopup view data
          bool IsGroupAdmin = this.ProxyUserCategory == UserCategoryEnum.GlobalAdmin || this.ProxyUserCategory == UserCategoryEnum.GroupGlobalAdmin;

          // IsGroupAdmin here means GlobalAdmin or GroupGlobalAdmin, the opposite sense to the
          // other actions. A global admin gets an empty default and the full list of subscription
          // names. Everyone else gets their own subscription as the default and an empty list.
          string defaultSubscriptionName = this.AccountSubscription;
          List<string> subscriptionList = new List<string>();
          if (IsGroupAdmin)
          {
            defaultSubscriptionName = string.Empty;

            int totalRowsDummy = 0;
            // int.MaxValue as the page size with index 0 fetches every subscription in one call,
            // sorted by name and with an empty name filter.
            HostedSubscriptionCollection hostedSubscriptions = SessionConfigurationRepository.GetHostedSubscriptions(0, int.MaxValue, "SubscriptionName ASC", string.Empty, out totalRowsDummy);
            foreach (var subscription in hostedSubscriptions)
            {
              subscriptionList.Add(subscription.SubscriptionName);
            }
          }
          // Assign defaults
          this.ViewData["SubscriptionName"] = defaultSubscriptionName;
          this.ViewData["IsGlobalAdmin"] = IsGroupAdmin;
          this.ViewData["SubscriptionList"] = subscriptionList;
          // The locale goes to the popup along with the defaults, so the view can format its text
          // for the caller's browser.
          this.ViewData["BrowserLocale"] = this.BrowserLocale();

          return this.PartialView("~/Views/Controls/Popups/InviteSubscriptionUser.ascx");
        }
        else
        {
          LogManager.PrxLog.WriteWarning("SubscriptionController::GetInviteUserPopup::GatewayDisconnect");
          this.LogOffRedirectError = this.CheckInitializationFailedError();
          return this.GenerateContentResult("logoff");
        }
      }
      catch (InvalidSessionStartException)
      {
        LogManager.PrxLog.WriteWarning("SubscriptionController::GetInviteUserPopup::InvalidSessionStart");
        this.LogOffRedirectError = PrxTokenManager.SERVERSESSIONERROR;
        return this.GenerateContentResult("logoff");
      }
      catch (Exception e)
      {
        LogManager.PrxLog.WriteWarning("SubscriptionController::GetInviteUserPopup");
        LogManager.PrxLog.WriteException(e);
        this.LogOffRedirectError = this.IsSqlException(e) ? PrxTokenManager.DBCONNECTIONERROR : PrxTokenManager.UNEXPECTEDERROR;
        return this.GenerateContentResult("logoff");
      }
    }

    // POST: InviteUser
    //
    /// <summary>
    /// Invite user into specific subscription with specific user type
    /// </summary>
    /// <param name="emailAddress">The email address of the user to be invited to a subscription</param>
    /// <param name="accountType">The type of user: SubscriptionAdmin or SubscriptionUser</param>
    /// <param name="subscriptionName">A subscription user will be admin for</param>
    /// <param name="resendInvite">When true, forces a resend of a pending invitation</param>
    /// <returns>Json when success or error message</returns>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public ActionResult InviteUser(string emailAddress, string accountType, string subscriptionName, bool resendInvite = false)
    {
      try
      {
        if (this.CheckInitialization(true))
        {
          if (!this.CheckUserAccessByRole("Section.Subscriptions.HostedSubscriptions"))
          {
            this.LogOffRedirectError = PrxTokenManager.ACCESSDENIED;
            throw new Exception("Access denied");
          }

          // Decode input and prepare data
          emailAddress = ProxyUtils.DecodeInput(emailAddress);
          subscriptionName = ProxyUtils.DecodeInput(subscriptionName);

          // Preventation - Use the account's current subscription if the user is not super admin.
          if (this.ProxyUserCategory == UserCategoryEnum.SubscriptionAdmin || this.ProxyUserCategory == UserCategoryEnum.GroupSubscriptionAdmin)
          {
            // Subscription admins can only invite into their own subscription, so the posted name
            // is replaced before it is validated.
            subscriptionName = this.AccountSubscription;
          }

          if (string.IsNullOrEmpty(emailAddress))
          {
            // Validation messages are returned through GenerateJsonResult, while directory
            // failures below use GenerateJsonResultError.
            return this.GenerateJsonResult("Email address is required.");
          }

          if (string.IsNullOrEmpty(subscriptionName))
          {
            return this.GenerateJsonResult("Subscription name is required.");
          }

          // Any accountType other than exactly "SubscriptionAdmin" (case-sensitive) targets the
          // _Users group. For example, "subscriptionadmin" or null invites a plain user.
          var groupName = accountType == "SubscriptionAdmin" ? subscriptionName + "_Admins" : subscriptionName + "_Users";

          PIMInterface_v11 sdk = SiteManager.GetPIMInterface();

          // Check for existing user in any subscription 
          ApiResult<DirectoryUserInfo> detailsResult = sdk.GetUserDetailsInDirectory(emailAddress);
          // NOT_FOUND is the expected answer for a new user and is not treated as an error. Any
          // other failure stops the invite before anything in the directory is changed.
          if (!detailsResult.Success && detailsResult.ErrorCode != "NOT_FOUND")
          {
            // GetUserDetailsInDirectory failed for a reason other than the user not existing
            LogManager.PrxLog.WriteInfo("SubscriptionController::InviteUser - GetUserDetails failed for {0}: [{1}] {2}",
                emailAddress, detailsResult.ErrorCode ?? "UNKNOWN", detailsResult.ErrorMessage ?? "Unknown error");
            return this.GenerateJsonResultError("Unable to verify user status in the directory. Please try again.");
          }

          // Data is null when the user was not found, which sends the flow to the create branch
          // below.
          DirectoryUserInfo userInfo = detailsResult.Data;

          if (userInfo != null)
          {
            // Check if user is already in the target group
            string[] groups = userInfo.Groups ?? Array.Empty<string>();
            // Group names are compared ignoring case. The current subscription group is the first
            // group other than the target whose name ends in _Admins or _Users. For example, with
            // target S1_Users and groups [S1_Admins], it is S1_Admins, so a role change inside the
            // same subscription is blocked here as well.
            bool alreadyInTargetGroup = groups.Any(g => string.Equals(g, groupName, StringComparison.OrdinalIgnoreCase));

            // Find which subscription group the user currently belongs to (if any)
            string currentSubscributionGroup = groups.FirstOrDefault(g =>
              !string.Equals(g, groupName, StringComparison.OrdinalIgnoreCase) &&
              (g.EndsWith("_Admins", StringComparison.OrdinalIgnoreCase) || g.EndsWith("_Users", StringComparison.OrdinalIgnoreCase)));

            if (alreadyInTargetGroup)
            {
              // For a user already in the target group with a pending invitation, the exchange
              // takes two requests. The first returns a warning carrying the email so the client
              // can ask for confirmation, and a repeat with resendInvite true deletes and
              // recreates the guest.
              if (string.Equals(userInfo.ExternalUserState, "PendingAcceptance", StringComparison.OrdinalIgnoreCase))
              {
                if (!resendInvite)
                {
                  LogManager.PrxLog.WriteInfo("SubscriptionController::InviteUser - {0} has a pending invitation in group {1}, prompting for resend confirmation",
                      emailAddress, groupName);

                  return this.GenerateJsonResultWarning(emailAddress);
                }

                // Resend invitation: delete pending guest and re-invite
                LogManager.PrxLog.WriteInfo("SubscriptionController::InviteUser - Resending invitation to {0} via delete-and-reinvite (was in group {1})",
                    emailAddress, groupName);

                // Delete-then-create is the resend mechanism. If the create fails after a
                // successful delete, the user stays removed from the directory and the create
                // error is returned.
                ApiResult<bool> deleteResult = sdk.DeleteUserInDirectory(emailAddress);
                if (!deleteResult.Success)
                {
                  LogManager.PrxLog.WriteInfo("SubscriptionController::InviteUser - Failed to delete user {0} for resend: [{1}] {2}",
                      emailAddress, deleteResult.ErrorCode ?? "UNKNOWN", deleteResult.ErrorMessage ?? "Unknown error");
                  return this.GenerateJsonResultError(deleteResult.ErrorMessage ?? "Failed to remove the existing pending invitation.");
                }

                ApiResult<string> reinviteResult = sdk.CreateUserInDirectory(emailAddress, subscriptionName);
                if (!reinviteResult.Success)
                {
                  LogManager.PrxLog.WriteInfo("SubscriptionController::InviteUser - Failed to reinvite {0}: [{1}] {2}",
                      emailAddress, reinviteResult.ErrorCode ?? "UNKNOWN", reinviteResult.ErrorMessage ?? "Unknown error");
                  return this.GenerateJsonResultError(reinviteResult.ErrorMessage ?? "Failed to resend invitation.");
                }

                // Re-add to the correct group with retry for transient server errors
                ApiResult<bool> reinviteAddGroup = sdk.AddSecGroupMembershipInDirectory(groupName, emailAddress);
                // The recreated user has no group memberships, so it is added to the target group
                // again. Retries run only while the result is marked Retryable, with up to 8 more
                // attempts spaced 750 ms apart after the first call, so at most about 6 seconds of
                // waiting. A non-retryable failure ends the loop at once.
                for (int retryCount = 0; retryCount < ASYNC_WEBAPI_MAX_RETRY_COUNT && !reinviteAddGroup.Success && reinviteAddGroup.Retryable; retryCount++)
                {
                  LogManager.PrxLog.WriteInfo("SubscriptionController::InviteUser - Failed to re-add {0} to group {1} after resend: [{2}] {3}, retrying (attempt {4} of {5})...",
                      emailAddress, groupName, reinviteAddGroup.ErrorCode ?? "UNKNOWN", reinviteAddGroup.ErrorMessage ?? "Unknown error", retryCount + 1, ASYNC_WEBAPI_MAX_RETRY_COUNT);
                  // Thread.Sleep blocks the request thread for the whole delay.
                  Thread.Sleep(ASYNC_WEBAPI_RETRY_DELAY_MS);
                  reinviteAddGroup = sdk.AddSecGroupMembershipInDirectory(groupName, emailAddress);
                }

                if (!reinviteAddGroup.Success)
                {
                  LogManager.PrxLog.WriteInfo("SubscriptionController::InviteUser - Failed to re-add {0} to group {1} after all retries: [{2}] {3}",
                      emailAddress, groupName, reinviteAddGroup.ErrorCode ?? "UNKNOWN", reinviteAddGroup.ErrorMessage ?? "Unknown error");
                  return this.GenerateJsonResultError(reinviteAddGroup.ErrorMessage ?? string.Format("Invitation resent but failed to re-add the user to subscription {0}.", subscriptionName));
                }

                // An empty message in a normal JSON result signals success to the client, here and
                // at the end of the method.
                return this.GenerateJsonResult(string.Empty);
              }

              // Active user already in the target group
              LogManager.PrxLog.WriteInfo("SubscriptionController::InviteUser - {0} is already an active member of group {1}",
                  emailAddress, groupName);
              // An active member already in the target group is reported as an error, and the
              // directory is not changed.
              return this.GenerateJsonResultError(string.Format("User {0} is already an active member of this subscription.", emailAddress));
            }

            // User exists but is in a different subscription group - block the invite
            if (currentSubscributionGroup != null)
            {
              // Membership in any other subscription group blocks the invite. The user has to be
              // removed from that subscription before being invited here.
              LogManager.PrxLog.WriteInfo("SubscriptionController::InviteUser - {0} is already in group {1}, blocking invite to {2}",
                  emailAddress, currentSubscributionGroup, groupName);
              return this.GenerateJsonResultError(string.Format(
                  "User {0} already belongs to group {1}. To assign them to a different subscription or role, first remove them from their current subscription.",
                  emailAddress, currentSubscributionGroup));
            }

            // User exists but is not a subscription member (e.g., guest from another resident directory).
            // Resend the invitation so Entra ID can redeem the guest in the target tenant.
            if (!string.Equals(userInfo.UserType, "Member", StringComparison.OrdinalIgnoreCase))
            {
              // A non-Member user outside any subscription group gets a fresh invitation. A
              // failure here is only logged, and the flow still adds the user to the group.
              ApiResult<string> resendResult = sdk.CreateUserInDirectory(emailAddress, subscriptionName);
              if (!resendResult.Success)
              {
                LogManager.PrxLog.WriteInfo("SubscriptionController::InviteUser - Could not resend invite to guest {0}: [{1}] {2} (continuing to add to group)",
                    emailAddress, resendResult.ErrorCode ?? "UNKNOWN", resendResult.ErrorMessage ?? "Unknown error");
                // Don't block - guest may already have a redeemed invitation in this tenant
              }
            }
          }
          else
          {
            // User doesn't exist - create them
            ApiResult<string> apiResultID = sdk.CreateUserInDirectory(emailAddress, subscriptionName);
            // For a new user, a failed create stops the invite before any group change.
            if (!apiResultID.Success)
            {
              LogManager.PrxLog.WriteInfo("SubscriptionController::InviteUser - Failed to create user {0}: [{1}] {2}",
                  emailAddress, apiResultID.ErrorCode ?? "UNKNOWN", apiResultID.ErrorMessage ?? "Unknown error");
              return this.GenerateJsonResultError(apiResultID.ErrorMessage ?? "An error occurred attempting to invite the user");
            }
          }

          // Add user to the group with retry for transient server errors
          ApiResult<bool> apiResult = sdk.AddSecGroupMembershipInDirectory(groupName, emailAddress);
          // Same retry rule as the resend path: only failures marked Retryable are attempted
          // again, with the shared count and delay.
          for (int retryCount = 0; retryCount < ASYNC_WEBAPI_MAX_RETRY_COUNT && !apiResult.Success && apiResult.Retryable; retryCount++)
          {
            LogManager.PrxLog.WriteInfo("SubscriptionController::InviteUser - Failed to add user {0} to group {1}: [{2}] {3}, retrying (attempt {4} of {5})...",
                emailAddress, groupName, apiResult.ErrorCode ?? "UNKNOWN", apiResult.ErrorMessage ?? "Unknown error", retryCount + 1, ASYNC_WEBAPI_MAX_RETRY_COUNT);
            Thread.Sleep(ASYNC_WEBAPI_RETRY_DELAY_MS);
            apiResult = sdk.AddSecGroupMembershipInDirectory(groupName, emailAddress);
          }

          // The directory's own message is preferred, and the formatted fallback is used only when
          // ErrorMessage is null.
          if (!apiResult.Success)
          {
            LogManager.PrxLog.WriteInfo("SubscriptionController::InviteUser - Failed to add user {0} to group {1} after all retries: [{2}] {3}",
              emailAddress, groupName, apiResult.ErrorCode ?? "UNKNOWN", apiResult.ErrorMessage ?? "Unknown error");
            return this.GenerateJsonResultError(apiResult.ErrorMessage ?? string.Format("An error occurred attempting to add the user to subscription {0}", subscriptionName));
          }

          LogManager.PrxLog.WriteInfo("SubscriptionController::InviteUser - Added {0} to group {1}", emailAddress, groupName);
          return this.GenerateJsonResult(string.Empty);
        }
        else
        {
          LogManager.PrxLog.WriteWarning("SubscriptionController::InviteUser::GatewayDisconnect");
          this.LogOffRedirectError = this.CheckInitializationFailedError();
          // The content is "logoff" followed directly by the error code, unlike the bare "logoff"
          // returned by the grid and popup actions.
          return this.GenerateContentResult("logoff" + this.LogOffRedirectError);
        }
      }
      catch (InvalidSessionStartException)
      {
        LogManager.PrxLog.WriteWarning("SubscriptionController::InviteUser::InvalidSessionStart");
        this.LogOffRedirectError = PrxTokenManager.SERVERSESSIONERROR;
        return this.GenerateContentResult("logoff" + this.LogOffRedirectError);
      }
      catch (Exception e)
      {
        LogManager.PrxLog.WriteWarning("SubscriptionController::InviteUser");
        LogManager.PrxLog.WriteException(e);
        // Unexpected errors return the exception message in a normal JSON result instead of
        // logging the user off.
        return this.GenerateJsonResult("An error occurred while inviting the user: " + e.Message);
      }
    }

    // POST: RemoveSubscriptionUser
    //
    /// <summary>
    /// Remove a user from a subscription and delete the account from the directory
    /// </summary>
    /// <param name="accountName">Account name to be removed from this subscription and deleted</param>
    /// <param name="groupName">The subscription group currently existing this account</param>
    /// <returns>Json when success or error message</returns>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public ActionResult RemoveSubscriptionUser(string accountName, string groupName)
    {
      try
      {
        if (this.CheckInitialization(true))
        {
          if (!this.CheckUserAccessByRole("Section.Subscriptions.HostedSubscriptions"))
          {
            this.LogOffRedirectError = PrxTokenManager.ACCESSDENIED;
            throw new Exception("Access denied");
          }

          // Decode input and prepare data
          accountName = ProxyUtils.DecodeInput(accountName);
          groupName = ProxyUtils.DecodeInput(groupName);

          // Use the account's current subscription if the user is not super admin.
          bool isSubscriptionAdmin = this.ProxyUserCategory == UserCategoryEnum.SubscriptionAdmin || this.ProxyUserCategory == UserCategoryEnum.GroupSubscriptionAdmin;
          if (isSubscriptionAdmin)
          {
            // For subscription admins, groupName is replaced by AccountSubscription and from then
            // on holds a subscription name. The membership test below derives the _Admins and
            // _Users names from it.
            groupName = this.AccountSubscription;
          }

          // Both values are validated after the replacement, so a subscription admin with an empty
          // AccountSubscription also gets the group-name message.
          if (string.IsNullOrEmpty(accountName))
          {
            return this.GenerateJsonResult("Account name is required.");
          }

          if (string.IsNullOrEmpty(groupName))
          {
            return this.GenerateJsonResult("Group name is required.");
          }

          // Call UserMgmt API to delete user account in EntraID
          PIMInterface_v11 api = SiteManager.GetPIMInterface();

          // Only subscription admins go through the membership test. Global admins can delete any
          // directory account by name without it.
          if (isSubscriptionAdmin)
          {
            // The account must belong to the subscription being managed
            ApiResult<DirectoryUserInfo> memberDetails = api.GetUserDetailsInDirectory(accountName);
            // A failed or empty details lookup gives no groups and is treated as not a member. The
            // reply uses the same wording as a failed delete, so the two cases look alike to the
            // client.
            string[] memberGroups = (memberDetails.Success && memberDetails.Data != null ? memberDetails.Data.Groups : null) ?? Array.Empty<string>();
            string adminGroup = groupName + "_Admins";
            string userGroup = groupName + "_Users";
            bool isMember = memberGroups.Any(g => string.Equals(g, adminGroup, StringComparison.OrdinalIgnoreCase) || string.Equals(g, userGroup, StringComparison.OrdinalIgnoreCase));
            if (!isMember)
            {
              LogManager.PrxLog.WriteWarning("SubscriptionController::RemoveSubscriptionUser - User {0} is not a member of subscription {1}", accountName, groupName);
              return this.GenerateJsonResult("User could not be deleted from directory.");
            }
          }

          // This deletes the whole directory account, not just one membership, so the user loses
          // every group at once.
          ApiResult<bool> deleteResult = api.DeleteUserInDirectory(accountName);

          // Both Success and a true Data are required. Success with false Data counts as a failure
          // and is logged as "deletion returned false".
          if (!deleteResult.Success || !deleteResult.Data)
          {
            string errorDetail = deleteResult.Success ? "deletion returned false" : deleteResult.ErrorCode + ": " + deleteResult.ErrorMessage;
            LogManager.PrxLog.WriteWarning("SubscriptionController::RemoveSubscriptionUser - Failed to delete user {0} from directory: {1}", accountName, errorDetail);
            return this.GenerateJsonResult("User could not be deleted from directory.");
          }

          LogManager.PrxLog.WriteInfo("SubscriptionController::RemoveSubscriptionUser - Successfully removed and deleted user {0} from subscription {1}", accountName, groupName);
          return this.GenerateJsonResult(string.Empty);
        }
        else
        {
          LogManager.PrxLog.WriteWarning("SubscriptionController::RemoveSubscriptionUser::GatewayDisconnect");
          this.LogOffRedirectError = this.CheckInitializationFailedError();
          return this.GenerateContentResult("logoff" + this.LogOffRedirectError);
        }
      }
      catch (InvalidSessionStartException)
      {
        LogManager.PrxLog.WriteWarning("SubscriptionController::RemoveSubscriptionUser::InvalidSessionStart");
        this.LogOffRedirectError = PrxTokenManager.SERVERSESSIONERROR;
        return this.GenerateContentResult("logoff" + this.LogOffRedirectError);
      }
      catch (Exception e)
      {
        LogManager.PrxLog.WriteWarning("SubscriptionController::RemoveSubscriptionUser");
        LogManager.PrxLog.WriteException(e);
        return this.GenerateJsonResult("An error occurred while removing the user: " + e.Message);
      }
    }

    // POST: PromoteDemoteSubscriptionUser
    //
    /// <summary>
    /// Promote or demote a subscription user between admin and user roles
    /// </summary>
    /// <param name="accountName">Account name to promote or demote</param>
    /// <param name="groupName">Subscription name</param>
    /// <param name="promote">True to promote to admin, false to demote to user</param>
    /// <returns>Json when success or error message</returns>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public ActionResult PromoteDemoteSubscriptionUser(string accountName, string groupName, bool promote)
    {
      try
      {
        if (this.CheckInitialization(true))
        {
          if (!this.CheckUserAccessByRole("Section.Subscriptions.HostedSubscriptions"))
          {
            this.LogOffRedirectError = PrxTokenManager.ACCESSDENIED;
            throw new Exception("Access denied");
          }

          // Decode input and prepare data
          accountName = ProxyUtils.DecodeInput(accountName);
          groupName = ProxyUtils.DecodeInput(groupName);

          // The account name is validated before the subscription replacement, and the group name
          // after it.
          if (string.IsNullOrEmpty(accountName))
          {
            return this.GenerateJsonResult("Account name is required.");
          }

          // Use the account's current subscription if the user is not super admin.
          if (this.ProxyUserCategory == UserCategoryEnum.SubscriptionAdmin || this.ProxyUserCategory == UserCategoryEnum.GroupSubscriptionAdmin)
          {
            // Subscription admins can only change roles inside their own subscription, whatever
            // group name was posted.
            groupName = this.AccountSubscription;
          }

          if (string.IsNullOrEmpty(groupName))
          {
            return this.GenerateJsonResult("Group name is required.");
          }

          PIMInterface_v11 api = SiteManager.GetPIMInterface();
          // Determine from/to groups
          string fromGroup, toGroup;
          // With promote true the user moves from the _Users group to the _Admins group; with
          // false, the other way round.
          if (promote)
          {
            fromGroup = groupName + "_Users";
            toGroup = groupName + "_Admins";
          }
          else
          {
            fromGroup = groupName + "_Admins";
            toGroup = groupName + "_Users";
          }

          // Remove from source group
          ApiResult<bool> removeResult = api.RemoveSecGroupMembershipInDirectory(fromGroup, accountName);
          // Removal runs first. If it fails, nothing has changed and the user keeps the old role.
          if (!removeResult.Success || !removeResult.Data)
          {
            string errorDetail = removeResult.Success ? "removal returned false" : removeResult.ErrorCode + ": " + removeResult.ErrorMessage;
            LogManager.PrxLog.WriteWarning("SubscriptionController::PromoteDemoteSubscriptionUser - Failed to remove user {0} from group {1}: {2}", accountName, fromGroup, errorDetail);
            return this.GenerateJsonResult(string.Format("Failed to remove user from {0}.", fromGroup));
          }

          // Add to target group
          ApiResult<bool> addResult = api.AddSecGroupMembershipInDirectory(toGroup, accountName);
          if (!addResult.Success || !addResult.Data)
          {
            string errorDetail = addResult.Success ? "addition returned false" : addResult.ErrorCode + ": " + addResult.ErrorMessage;
            LogManager.PrxLog.WriteWarning("SubscriptionController::PromoteDemoteSubscriptionUser - Failed to add user {0} to group {1}: {2}", accountName, toGroup, errorDetail);
            // When the add fails after a successful removal, the user is put back into the source
            // group. The result of that call is not inspected, and the add failure is reported
            // either way.
            api.AddSecGroupMembershipInDirectory(fromGroup, accountName); // Rollback
            return this.GenerateJsonResult(string.Format("Failed to add user to {0}.", toGroup));
          }

          // Verify membership change (retry loop for Graph API group membership lag)
          // We use 8 retries with 750ms delay to allow ~6 seconds for propagation.
          bool membershipChangePending = true;
          // Each attempt sleeps first and then reads both groups. The change counts as done only
          // when the user appears in the target group and no longer in the source group. An
          // exception during a check is logged, and the next attempt still runs.
          for (int attempt = 0; attempt < ASYNC_WEBAPI_MAX_RETRY_COUNT && membershipChangePending; attempt++)
          {
            LogManager.PrxLog.WriteInfo("SubscriptionController::PromoteDemoteSubscriptionUser - Verifying role change for user {0} (attempt {1} of {2})...", accountName, attempt + 1, ASYNC_WEBAPI_MAX_RETRY_COUNT);
            System.Threading.Thread.Sleep(ASYNC_WEBAPI_RETRY_DELAY_MS);

            bool inTargetGroup = false;
            bool inSourceGroup = false;

            try
            {
              var targetGroupResult = api.GetUsersInDirectory(toGroup);
              if (targetGroupResult.Success && targetGroupResult.Data != null)
              {
                foreach (var u in targetGroupResult.Data)
                {
                  // Member names are matched against accountName ignoring case. A failed or empty
                  // group read leaves the matching flag false for that attempt.
                  if (u.Equals(accountName, StringComparison.OrdinalIgnoreCase))
                  {
                    inTargetGroup = true;
                    break;
                  }
                }
              }

              var sourceGroupResult = api.GetUsersInDirectory(fromGroup);
              if (sourceGroupResult.Success && sourceGroupResult.Data != null)
              {
                foreach (var u in sourceGroupResult.Data)
                {
                  if (u.Equals(accountName, StringComparison.OrdinalIgnoreCase))
                  {
                    inSourceGroup = true;
                    break;
                  }
                }
              }

              if (inTargetGroup && !inSourceGroup)
              {
                membershipChangePending = false;
              }
            }
            catch (Exception vex)
            {
              LogManager.PrxLog.WriteWarning("SubscriptionController::PromoteDemoteSubscriptionUser - Error during verification: {0}", vex.Message);
            }
          }

          // An unverified change after all attempts is not treated as a failure. The change was
          // submitted, so the message asks the user to refresh rather than rolling back.
          if (membershipChangePending)
          {
            string actionStr = promote ? "promotion" : "demotion";
            LogManager.PrxLog.WriteWarning("SubscriptionController::PromoteDemoteSubscriptionUser - User {0} role change verification incomplete", accountName);
            return this.GenerateJsonResult(string.Format("User {0} {1} initiated but verification pending. Please refresh in a moment.", accountName, actionStr));
          }

          string actionStr2 = promote ? "promoted to Admin" : "demoted to User";
          LogManager.PrxLog.WriteInfo("SubscriptionController::PromoteDemoteSubscriptionUser - Successfully {0} user {1} in subscription {2}", actionStr2, accountName, groupName);
          return this.GenerateJsonResult(string.Empty);
        }
        else
        {
          LogManager.PrxLog.WriteWarning("SubscriptionController::PromoteDemoteSubscriptionUser::GatewayDisconnect");
          this.LogOffRedirectError = this.CheckInitializationFailedError();
          return this.GenerateContentResult("logoff" + this.LogOffRedirectError);
        }
      }
      catch (InvalidSessionStartException)
      {
        LogManager.PrxLog.WriteWarning("SubscriptionController::PromoteDemoteSubscriptionUser::InvalidSessionStart");
        this.LogOffRedirectError = PrxTokenManager.SERVERSESSIONERROR;
        return this.GenerateContentResult("logoff" + this.LogOffRedirectError);
      }
      catch (Exception e)
      {
        LogManager.PrxLog.WriteWarning("SubscriptionController::PromoteDemoteSubscriptionUser");
        LogManager.PrxLog.WriteException(e);
        return this.GenerateJsonResult("An error occurred while changing the user role: " + e.Message);
      }
    }

    // GET: AccountDetails
    //
    /// <summary>
    /// Display details for a subscription account
    /// </summary>
    /// <param name="accountName">Account name</param>
    /// <param name="groupName">Subscription name</param>
    /// <param name="userCategory">User category (SubscriptionAdmin or SubscriptionUser)</param>
    /// <returns></returns>
    public ActionResult AccountDetails(string accountName, string groupName, int userCategory)
    {
      try
      {
        if (this.CheckInitialization(true))
        {
          if (!this.CheckUserAccessByRole("Section.Subscriptions.HostedSubscriptions"))
          {
            this.LogOffRedirectError = PrxTokenManager.ACCESSDENIED;
            throw new Exception("Access denied");
          }

          accountName = ProxyUtils.DecodeInput(accountName);

          PIMInterface_v11 api = SiteManager.GetPIMInterface();
          ApiResult<DirectoryUserInfo> detailsResult = api.GetUserDetailsInDirectory(accountName);

          // userCategory is compared with the numeric value of SubscriptionAdmin. Any other
          // number, including an invalid one, shows as Subscription User.
          string accountType = userCategory == (int)UserCategoryEnum.SubscriptionAdmin ? "Subscription Admin" : "Subscription User";

          var detail = new DetailDisplay();
          detail.BtnDisplay = string.Empty;
          var details = new DetailDisplayItemCollection();
          // Rows 1 to 4 come from the request and always appear. Rows 5 to 9 come from the
          // directory lookup, and only row 5 appears when the lookup fails.
          details.Add(new DetailDisplayItem() { SettingDescription = "Account Name", SettingValue = accountName, SettingSortOrder = 1 });
          details.Add(new DetailDisplayItem() { SettingDescription = "Account Authority", SettingValue = "EntraID", SettingSortOrder = 2 });
          details.Add(new DetailDisplayItem() { SettingDescription = "Account Type", SettingValue = accountType, SettingSortOrder = 3 });
          details.Add(new DetailDisplayItem() { SettingDescription = "Subscription", SettingValue = groupName, SettingSortOrder = 4 });

          if (detailsResult.Success && detailsResult.Data != null)
          {
            var userInfo = detailsResult.Data;
            details.Add(new DetailDisplayItem() { SettingDescription = "Account Status", SettingValue = this.ComputeAccountStatus(userInfo.UserType, userInfo.ExternalUserState), SettingSortOrder = 5 });
            // The state change time may be absent. The null-conditional call then leaves this row
            // with a null value instead of throwing.
            details.Add(new DetailDisplayItem() { SettingDescription = "Last Update", SettingValue = userInfo.ExternalUserStateChangeDateTime?.ToString(), SettingSortOrder = 6 });
            details.Add(new DetailDisplayItem() { SettingDescription = "Email Address", SettingValue = userInfo.EmailAddress, SettingSortOrder = 7 });
            details.Add(new DetailDisplayItem() { SettingDescription = "User Principal Name", SettingValue = userInfo.UserPrincipalName, SettingSortOrder = 8 });
            details.Add(new DetailDisplayItem() { SettingDescription = "Object Id", SettingValue = userInfo.ObjectId, SettingSortOrder = 9 });
          }
          else
          {
            // On failure the row reads "Error retrieving details". The directory code and message
            // go only to the log.
            string errorDetail = detailsResult.ErrorCode + ": " + detailsResult.ErrorMessage;
            LogManager.PrxLog.WriteWarning("SubscriptionController::AccountDetails - Failed to get user details for {0}: {1}", accountName, errorDetail);
            details.Add(new DetailDisplayItem() { SettingDescription = "Account Status", SettingValue = "Error retrieving details", SettingSortOrder = 5 });
          }

          detail.Items = details;
          // The same DetailDisplay partial is used by other detail popups. BtnDisplay is left
          // empty, and SettingSortOrder decides the row order.
          return this.PartialView("~/Views/Controls/Popups/DetailDisplay.ascx", detail);
        }
        else
        {
          LogManager.PrxLog.WriteWarning("SubscriptionController::AccountDetails::GatewayDisconnect");
          this.LogOffRedirectError = this.CheckInitializationFailedError();
          return this.GenerateContentResult("logoff");
        }
      }
      catch (InvalidSessionStartException)
      {
        LogManager.PrxLog.WriteWarning("SubscriptionController::AccountDetails::InvalidSessionStart");
        this.LogOffRedirectError = PrxTokenManager.SERVERSESSIONERROR;
        return this.GenerateContentResult("logoff");
      }
      catch (Exception e)
      {
        LogManager.PrxLog.WriteWarning("SubscriptionController::AccountDetails");
        LogManager.PrxLog.WriteException(e);
        this.LogOffRedirectError = this.IsSqlException(e) ? PrxTokenManager.DBCONNECTIONERROR : PrxTokenManager.UNEXPECTEDERROR;
        return this.GenerateContentResult("logoff");
      }
    }
    #region Protected Member Variables

    /// <summary>
    /// Format string with one placeholder for the name of the offending value.
    /// </summary>
    private const string invalidValue = "Invalid or out of range value provided for {0}.";

    /// <summary>
    /// Shared attempt limit for the InviteUser group-add retries and the
    /// PromoteDemoteSubscriptionUser verification loop. Raising it lengthens how long those
    /// requests can block.
    /// </summary>
    private const int ASYNC_WEBAPI_MAX_RETRY_COUNT = 8;

    /// <summary>
    /// Wait before each retry or verification attempt, taken with Thread.Sleep on the request
    /// thread. Multiplied by the retry count, 8 × 750, it caps the added wait at 6000 ms per loop.
    /// </summary>
    private const int ASYNC_WEBAPI_RETRY_DELAY_MS = 750;

    #endregion
  }
}
