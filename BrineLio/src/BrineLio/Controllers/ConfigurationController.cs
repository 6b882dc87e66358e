/*
 * Serves the gateway management pages: an entry action redirects to the first sub-page the user
 * may open, one action renders the license page, and post endpoints list license keys, build
 * license usage rows as Kendo JSON or as an HTML list, show the add-license popup and add a key.
 * Most actions confirm the gateway session with CheckGatewayContext or CheckInitialization(true),
 * then fetch the license from SessionConfigurationRepository and pass it to RefreshLicenseModel
 * before reading it. Failures store a reason in LogOffRedirectError and return a logoff redirect,
 * text, JSON or error view. LicenseCountView reads the license model number from the session.
 */
using System;
using System.IO;
using System.Web.Mvc;
using Kendo.Mvc.UI;
using Proxy.Entity.Common;
using Proxy.Entity.Web;
using Proxy.PrxException;
using BrineLio.Core;
using BrineLio.Helpers;
using BrineLio.Models;
using BrineLio.Models.Misc;
using System.Net.Mail;
using Proxy.Common.Enums;
using Proxy.Common.Utils;
using System.Linq;
using System.Web.Security;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Security.Cryptography.X509Certificates;
using System.Security;
using System.Text;
using static Proxy.Common.Resources.LocalizeManager;
using System.Reflection;
using Proxy.Security;
using System.Linq.Expressions;
using static BrineLio.Core.PrxContext;

namespace BrineLio.Controllers
{
    public partial class ConfigurationController : RefactorController
    {
        /// <summary>
        /// Validation messages for the gateway protocol, gateway address and on-demand URL fields;
        /// the address and URL messages list the characters those fields may not contain.
        /// </summary>
        private const string gwyProtErrorMessage = "Please provide a value for \"Gateway Server protocol and port\" in <protocol> or <protocol>|<port> format, where <protocol> is TCP, UDP, SSL, WS, or WSS.";
        private const string gwySpfrErrorMessage = "Please provide a value for \"Gateway Server address\".";
        private const string gwySpfrValidationErrorMessage = "\"Gateway Server address\" cannot contain the following characters: \"( )\",;<>@[\\]\".";
        private const string appUrlErrorMessage = "Please provide a value for \"URL to access On Demand Applications\" in http://<server> or https://<server> format.";
        private const string appUrlValidationErrorMessage = "\"URL to access On Demand Applications\" cannot contain the following characters: \"( )\",;<>@[\\]\". Please provide a value in http://<server> or https://<server> format.";
        /// <summary>
        /// Format string whose {0} takes the name of the field with the invalid or out-of-range
        /// value.
        /// </summary>
        private const string invalidValue = "Invalid or out of range value provided for {0}.";
        private const string EMAIL_TO = "to";
        private const string EMAIL_SUB = "subject";
        private const string EMAIL_BODY = "body";
        private const string REC_HOST = "host";
        private const string REC_DUR = "duration";
        private const string REC_EXTG = "extensiontag";

        #region GatewayManagement

        /// <summary>
        /// Redirects to the first gateway sub-page the user may see, checked in this order:
        /// settings, network, license, polling, system information, integrity. Each later condition
        /// repeats all the earlier ones, so P is only overwritten while every earlier page is
        /// hidden. Example: settings and network hidden, license visible. P becomes
        /// NetworkSettings, then GatewayLicense, and no later condition holds, so the redirect goes
        /// to GatewayLicense.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Head)]
        public ActionResult Index()
        {
            // check session and get configuration
            if (!CheckGatewayContext())
            {
                // Without a gateway context the logon view is rendered directly instead of
                // redirecting.
                return View("~/Views/Account/LogOn.aspx");
            }

            string P = "GatewaySettings";

            // first check if the user has access to the settings page
            if (!DisplaySettingsSubMenu)
            {
                P = "NetworkSettings";
            }

            // if not, next check if the user has access to the network page
            if (!DisplaySettingsSubMenu && !DisplayNetworkSubMenu)
            {
                P = "GatewayLicense";
            }

            // if not, next check if the user has access to the license page
            if (!DisplaySettingsSubMenu && !DisplayNetworkSubMenu && !DisplayLicenseSubMenu)
            {
                P = "GatewayPolling";
            }

            // if not, next check if the user has access to the polling page
            if (!DisplaySettingsSubMenu && !DisplayNetworkSubMenu && !DisplayLicenseSubMenu && !DisplayPollingSubMenu)
            {
                P = "GatewaySysInfo";
            }

            // if not, next check if the user has access to the information page
            if (!DisplaySettingsSubMenu && !DisplayNetworkSubMenu && !DisplayLicenseSubMenu && !DisplayPollingSubMenu && !DisplaySysInfoSubMenu)
            {
                P = "GatewayIntegrity";
            }

            // if not, next check if the user has access to the integrity page
            if (!DisplaySettingsSubMenu && !DisplayNetworkSubMenu && !DisplayLicenseSubMenu && !DisplayPollingSubMenu && !DisplaySysInfoSubMenu && !DisplayIntegritySubMenu)
            {
                // Every sub-page is hidden, so there is no page to redirect to; the access-denied
                // reason is stored for the logoff page.
                LogOffRedirectError = ACCESSDENIED;
                return Redirect(LogOffUrl); // no access
            }

            // Logged only when a target page was found.
            LogManager.PrxLog.WriteInfo("ConfigurationController.Index()");
            return RedirectToAction(P);
        }

        /// <summary>
        /// Adds a disabled navigation link for each gateway sub-page whose Display flag is false.
        /// The licenses id matches the one GatewayLicense passes to CheckUserAccessByRole and
        /// stores as the secondary navigation id, so these strings must stay in step.
        /// </summary>
        private void ProcessDisabledLinks()
        {
            if (!DisplaySettingsSubMenu)
            {
                AddDisabledNavLinks("Section.Gateway.GatewaySettings");
            }
            if (!DisplayNetworkSubMenu)
            {
                AddDisabledNavLinks("Section.Gateway.Network");
            }
            if (!DisplayLicenseSubMenu)
            {
                AddDisabledNavLinks("Section.Gateway.Licenses");
            }
            if (!DisplayPollingSubMenu)
            {
                AddDisabledNavLinks("Section.Gateway.PollingRanges");
            }
            if (!DisplaySysInfoSubMenu)
            {
                AddDisabledNavLinks("Section.Gateway.SystemInformation");
            }
            if (!DisplayIntegritySubMenu)
            {
                AddDisabledNavLinks("Section.Gateway.Integrity");
            }
        }

        /// <summary>
        /// Renders the license page after three gates in order. A missing gateway context returns
        /// the logon view. A failed top-level access setup logs off with the initialization error.
        /// A failed licenses role check, or a hidden license sub-menu, logs off as access denied.
        /// Any exception also logs off.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Head)]
        public ActionResult GatewayLicense()
        {
            try
            {
                // check session and get configuration
                if (!CheckGatewayContext())
                {
                    return View("~/Views/Account/LogOn.aspx");
                }

                // populate global and personal access
                if (!SetTopLevelAccess())
                {
                    // A failed SetTopLevelAccess is logged as a gateway disconnect and ends the
                    // session with the initialization error reason.
                    LogManager.PrxLog.WriteWarning("ConfigurationController::GatewayLicense::GatewayDisconnect");
                    LogOffRedirectError = CheckInitializationFailedError();
                    return Redirect(LogOffUrl);
                }

                // Reached only after the session and top-level access checks pass, so a failed
                // check returns before any links are changed.
                ProcessDisabledLinks(); // update disabled links if any

                // security check to allow access within this action
                if (!CheckUserAccessByRole("Section.Gateway.Licenses") || !DisplayLicenseSubMenu)
                {
                    LogOffRedirectError = ACCESSDENIED;
                    return Redirect(LogOffUrl); // no access
                }

                // Marks licenses as the active secondary navigation section for this session,
                // using the same id as the role check above.
                PrxContext.Current.HttpContext.Session["SECONDARYNAVIGATIONSECTIONID"] = "Section.Gateway.Licenses"; // set secondary navigation id

                // A license changed on the gateway is refreshed before the view renders; null is
                // passed here, unlike the endpoints that pass a freshly fetched license.
                if (GatewayContext.IsLicenseModified())
                {
                    RefreshLicenseModel(null);
                }

                // The view receives an empty string when the permission check passes and the word
                // disabled otherwise, for its add-license control.
                ViewData["AddLicensePermission"] = GatewayContext.SecurityManager.CheckPermission(8, GatewayAccess.SettingMaxAccess) ? string.Empty : "disabled";
                return View("GatewayLicense");
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteWarning("ConfigurationController::GatewayLicense");
                LogManager.PrxLog.WriteException(ex);
                // IsSqlException chooses between the database-connection reason and the generic
                // unexpected-error reason shown after logoff.
                LogOffRedirectError = IsSqlException(ex) ? DBCONNECTIONERROR : UNEXPECTEDERROR;
                return Redirect(LogOffUrl);
            }
        }

        /// <summary>
        /// Returns the license keys as Kendo DataSourceResult JSON for the keys grid. Each key's
        /// RemovePermission comes from the same permission check the page uses for adding, so
        /// adding and removing share one permission rule. When the gateway is offline, or the
        /// session start is invalid, the text logoff is returned and the reason is kept in
        /// LogOffRedirectError.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult GetGatewayLicense()
        {
            try
            {
                // check if the server is online
                if (CheckInitialization(true))
                {
                    // The fetched license is handed to RefreshLicenseModel before its keys are
                    // read.
                    GatewayLicense gatewayLicense = SessionConfigurationRepository.GetGatewayLicense(true);
                    RefreshLicenseModel(gatewayLicense);
                    foreach (ProxyLicenseKey key in gatewayLicense.LicenseKeys)
                    {
                        key.ProxyKey = key.ProxyKey;
                        key.RemovePermission = GatewayContext.SecurityManager.CheckPermission(8, GatewayAccess.SettingMaxAccess) ? string.Empty : "disabled";
                    }

                    // package the response in a Kendo data source result object
                    DataSourceResult result = new DataSourceResult
                    {
                        Data = gatewayLicense.LicenseKeys
                    };

                    // return the result as Json
                    return Json(result, JsonRequestBehavior.AllowGet);
                }
                else
                {
                    // Offline: the text logoff is returned instead of JSON, and the reason is
                    // saved in LogOffRedirectError.
                    LogManager.PrxLog.WriteWarning("ConfigurationController::GetGatewayLicense::GatewayDisconnect");
                    LogOffRedirectError = CheckInitializationFailedError();
                    return GenerateContentResult("logoff");
                }
            }
            catch (InvalidSessionStartException)
            {
                // This catch comes before the general handler so that an invalid session start
                // maps to the server session error rather than the database or unexpected one. C#
                // also requires the more specific catch to come first.
                LogManager.PrxLog.WriteWarning("ConfigurationController::GetGatewayLicense::InvalidSessionStart");
                LogOffRedirectError = SERVERSESSIONERROR;
                return GenerateContentResult("logoff");
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteWarning("ConfigurationController::GetGatewayLicense");
                LogManager.PrxLog.WriteException(ex);
                LogOffRedirectError = IsSqlException(ex) ? DBCONNECTIONERROR : UNEXPECTEDERROR;
                return GenerateContentResult("logoff");
            }
        }

        /// <summary>
        /// Returns the partial view for the license count grid, rendered without a model. Offline
        /// and exception paths return a logoff content result that carries the error reason.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult LoadLicenseCountGrid()
        {
            try
            {
                // check if the server is online
                if (CheckInitialization(true))
                {
                    // A license changed on the gateway is refreshed before the grid view renders.
                    if (GatewayContext.IsLicenseModified())
                    {
                        RefreshLicenseModel(null);
                    }
                    return PartialView("~/Views/Controls/Popups/LicenseSummaryView.ascx"); // return the grid for license count
                }
                else
                {
                    // Unlike GetGatewayLicense, this offline path passes the reason straight into
                    // the logoff content result.
                    LogManager.PrxLog.WriteWarning("ConfigurationController::LoadLicenseCountGrid::GatewayDisconnect");
                    LogOffRedirectError = CheckInitializationFailedError();
                    return GenerateContentResultLogoff(LogOffRedirectError);
                }
            }
            catch (InvalidSessionStartException)
            {
                LogManager.PrxLog.WriteWarning("ConfigurationController::LoadLicenseCountGrid::InvalidSessionStart");
                LogOffRedirectError = SERVERSESSIONERROR;
                return GenerateContentResultLogoff(SERVERSESSIONERROR);
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteWarning("ConfigurationController::LoadLicenseCountGrid");
                LogManager.PrxLog.WriteException(ex);
                LogOffRedirectError = IsSqlException(ex) ? DBCONNECTIONERROR : UNEXPECTEDERROR;
                return GenerateContentResultLogoff(LogOffRedirectError);
            }
        }

        /// <summary>
        /// Builds the rows of the license count grid as Kendo JSON. The user rows depend on the
        /// license model: 1 (personal) adds none, 4 (hosted) adds a subscription row and five user
        /// rows, and any other value adds four concurrent user rows. Four host rows and a
        /// capabilities row follow in every mode. Each row puts the current count in SettingValue
        /// and the maximum in SettingValue2.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult LicenseCountData()
        {
            DataSourceResult result;

            try
            {
                // check if the server is online
                if (CheckInitialization(true))
                {
                    // if license is modified we need to refresh
                    if (GatewayContext.IsLicenseModified())
                    {
                        RefreshLicenseModel(null);
                    }
                    // check permission
                    GatewayContext.SecurityManager.CheckPermission(4, GatewayAccess.SettingMaxAccess);

                    // get the gateway license
                    GatewayLicense gatewayLicense = SessionConfigurationRepository.GetGatewayLicense(true);
                    // RefreshLicenseModel gets the fetched license before GatewayLicenseModel is
                    // tested below.
                    RefreshLicenseModel(gatewayLicense);

                    GatewayStats gatewayStats = new GatewayStats();
                    GatewayStatsItemCollection data = new GatewayStatsItemCollection();
                    // Personal mode sets only the header and adds no user rows, so the grid starts
                    // with the host rows.
                    if (GatewayLicenseModel == 1)  // PERSONAL MODE
                    {
                        gatewayStats.Header = "Managed Workstations (currently in use / maximum allowed)";
                        gatewayStats.DisplayHeader = true;
                        gatewayStats.IsConcurrentLicenseMode = false;
                    }
                    else if (GatewayLicenseModel == 4) // HOSTED MODE
                    {
                        gatewayStats.Header = "Subscriptions/Subscription Users (currently in use / maximum allowed)";
                        gatewayStats.DisplayHeader = true;
                        gatewayStats.IsConcurrentLicenseMode = true;

                        data.Add(new GatewayStatsItem
                        {
                            SettingDescription = "Subscriptions",
                            SettingValue = gatewayLicense.CurrentSubscriptions,
                            SettingValue2 = gatewayLicense.MaxSubscriptions,
                            SettingSortOrder = 1
                        });

                        data.Add(new GatewayStatsItem
                        {
                            SettingDescription = "Global Admin users",
                            SettingValue = gatewayLicense.CurrentConcurrentAdmins,
                            SettingValue2 = gatewayLicense.MaxConcurrentAdmins,
                            SettingSortOrder = 1
                        });

                        // No maximum is shown for limited admins; the second value is left empty.
                        data.Add(new GatewayStatsItem
                        {
                            SettingDescription = "Limited Admin users",
                            SettingValue = gatewayLicense.CurrentConcurrentLimitedAdmins,
                            SettingValue2 = string.Empty,
                            SettingSortOrder = 2
                        });
                        data.Add(new GatewayStatsItem
                        {
                            SettingDescription = "Global users",
                            SettingValue = gatewayLicense.CurrentConcurrentGlobalUsers,
                            SettingValue2 = gatewayLicense.MaxConcurrentGlobalUsers,
                            SettingSortOrder = 3
                        });
                        data.Add(new GatewayStatsItem
                        {
                            SettingDescription = "Subscription Admin users",
                            SettingValue = gatewayLicense.CurrentConcurrentSubAdmins,
                            SettingValue2 = gatewayLicense.MaxConcurrentSubAdmins,
                            SettingSortOrder = 4
                        });

                        data.Add(new GatewayStatsItem
                        {
                            SettingDescription = "Subscription users",
                            SettingValue = gatewayLicense.CurrentConcurrentMasters,
                            SettingValue2 = gatewayLicense.MaxConcurrentMasters,
                            SettingSortOrder = 5
                        });
                    }
                    else // CONCURRENT MODE
                    {
                        // Any model number other than 1 or 4 lands here and is shown as
                        // concurrent.
                        gatewayStats.Header = "Concurrent Users (currently in use / maximum allowed)";
                        gatewayStats.DisplayHeader = true;
                        gatewayStats.IsConcurrentLicenseMode = true;

                        data.Add(new GatewayStatsItem
                        {
                            SettingDescription = "Administrative users",
                            SettingValue = gatewayLicense.CurrentConcurrentAdmins,
                            SettingValue2 = gatewayLicense.MaxConcurrentAdmins,
                            SettingSortOrder = 1
                        });
                        data.Add(new GatewayStatsItem
                        {
                            SettingDescription = "Standard users",
                            SettingValue = gatewayLicense.CurrentConcurrentMasters,
                            SettingValue2 = gatewayLicense.MaxConcurrentMasters,
                            SettingSortOrder = 2
                        });
                        data.Add(new GatewayStatsItem
                        {
                            SettingDescription = "Personal users",
                            SettingValue = gatewayLicense.CurrentConcurrentUsers,
                            SettingValue2 = gatewayLicense.MaxConcurrentPersonalUsers,
                            SettingSortOrder = 3
                        });
                        data.Add(new GatewayStatsItem
                        {
                            SettingDescription = "Limited Admin users",
                            SettingValue = gatewayLicense.CurrentConcurrentLimitedAdmins,
                            SettingValue2 = string.Empty,
                            SettingSortOrder = 4
                        });
                    }

                    data.Add(new GatewayStatsItem
                    {
                        SettingDescription = "Non-Transient workstations",
                        SettingValue = gatewayLicense.CurrentManagedHosts,
                        SettingValue2 = gatewayLicense.MaxManagedHosts,
                        SettingSortOrder = 5
                    });

                    data.Add(new GatewayStatsItem
                    {
                        SettingDescription = "Host for RDS",
                        SettingValue = gatewayLicense.CurrentManagedHostsTS,
                        SettingValue2 = gatewayLicense.MaxManagedHostsTS,
                        SettingSortOrder = 6
                    });

                    // The current value joins three counts into one string. For example, session
                    // 3, pinned 1 and mobile 0 gives "3 / 1 / 0", shown against the single
                    // on-demand maximum.
                    data.Add(new GatewayStatsItem
                    {
                        SettingDescription = "Host on Demand (session / pinned / mobile)",
                        SettingValue = $"{gatewayLicense.CurrentManagedHostsHDSession} / {gatewayLicense.CurrentManagedHostsHDPinned} / {gatewayLicense.CurrentManagedHostsMobile}",
                        SettingValue2 = gatewayLicense.MaxManagedHostsHD,
                        SettingSortOrder = 7
                    });

                    data.Add(new GatewayStatsItem
                    {
                        SettingDescription = "Host for Transient VDI",
                        SettingValue = gatewayLicense.CurrentManagedHostsVDI,
                        SettingValue2 = gatewayLicense.MaxManagedHostsVDI,
                        SettingSortOrder = 8
                    });

                    // Each capability bit set in LicenseCaps appends its label and a comma, and
                    // TrimEnd then strips the trailing comma and space. Example: with only
                    // RemoteView and Chat set, "Remote View, Chat, " trims to "Remote View, Chat".
                    // With no bits set the value stays empty. Labels appear in the order of the
                    // checks.
                    var charsToTrim = new char[] { ',', ' ' };
                    string gwCapabilitesColValue = "";
                    if ((gatewayLicense.LicenseCaps & (ulong)ProxyProductCaps.RemoteView) != 0) gwCapabilitesColValue += "Remote View, ";
                    if ((gatewayLicense.LicenseCaps & (ulong)ProxyProductCaps.InputControl) != 0) gwCapabilitesColValue += "Input Control, ";
                    // The FileTransmission flag is shown with the label Clipboard.
                    if ((gatewayLicense.LicenseCaps & (ulong)ProxyProductCaps.FileTransmission) != 0) gwCapabilitesColValue += "Clipboard, ";
                    if ((gatewayLicense.LicenseCaps & (ulong)ProxyProductCaps.FileTransfer) != 0) gwCapabilitesColValue += "File Transfer, ";
                    if ((gatewayLicense.LicenseCaps & (ulong)ProxyProductCaps.PrintingPassthru) != 0) gwCapabilitesColValue += "Remote Printing, ";
                    if ((gatewayLicense.LicenseCaps & (ulong)ProxyProductCaps.HostAccessCapture) != 0) gwCapabilitesColValue += "Remote Management, ";
                    if ((gatewayLicense.LicenseCaps & (ulong)ProxyProductCaps.Chat) != 0) gwCapabilitesColValue += "Chat, ";
                    if ((gatewayLicense.LicenseCaps & (ulong)ProxyProductCaps.AudioOutputPassthru) != 0) gwCapabilitesColValue += "Remote Speaker, ";
                    if ((gatewayLicense.LicenseCaps & (ulong)ProxyProductCaps.Terminal) != 0) gwCapabilitesColValue += "Remote Terminal, ";
                    if ((gatewayLicense.LicenseCaps & (ulong)ProxyProductCaps.Recording) != 0) gwCapabilitesColValue += "Recording, ";
                    gwCapabilitesColValue = gwCapabilitesColValue.TrimEnd(charsToTrim);
                    data.Add(new GatewayStatsItem
                    {
                        SettingDescription = "Gateway Server Capabilities",
                        SettingValue = gwCapabilitesColValue,
                        SettingValue2 = string.Empty,
                        SettingSortOrder = 9
                    });

                    gatewayStats.Items = data;
                    // package the response in a Kendo data source result object
                    result = new DataSourceResult
                    {
                        Data = data
                    };

                    // return the result as Json
                    return Json(result, JsonRequestBehavior.AllowGet);
                }
                else
                {
                    LogManager.PrxLog.WriteWarning("ConfigurationController::LicenseCountData::GatewayDisconnect");
                    LogOffRedirectError = CheckInitializationFailedError();
                    return GenerateContentResult("logoff");
                }
            }
            catch (InvalidSessionStartException)
            {
                LogManager.PrxLog.WriteWarning("ConfigurationController::LicenseCountData::InvalidSessionStart");
                LogOffRedirectError = SERVERSESSIONERROR;
                return GenerateContentResult("logoff");
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteWarning("ConfigurationController::LicenseCountData");
                LogManager.PrxLog.WriteException(ex);
                return GenerateContentResult("logoff");
            }
        }

        /// <summary>
        /// Builds the license usage summary as an HTML unordered list, returned as plain content,
        /// with one item per counter in the form label: current / maximum. When the license
        /// sub-menu is hidden, empty content is returned before any gateway call. Unlike
        /// LicenseCountData, this action reads the license model straight from the
        /// GatewayLicenseModel session entry, and other exceptions return an error result rather
        /// than logoff.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult LicenseCountView()
        {
            try
            {
                if (!DisplayLicenseSubMenu)
                {
                    return Content(string.Empty);
                }

                // if license is modified we need to refresh
                if (GatewayContext.IsLicenseModified())
                {
                    RefreshLicenseModel(null);
                }

                // check if the server is online
                if (CheckInitialization(true))
                {
                    // check permission
                    GatewayContext.SecurityManager.CheckPermission(4, GatewayAccess.SettingMaxAccess);
                    // get the license
                    GatewayLicense license = SessionConfigurationRepository.GetGatewayLicense(true);
                    RefreshLicenseModel(license);

                    StringBuilder output = new StringBuilder();
                    output.Append("<ul class=\"detailDisplay\">");

                    // Unboxes the session value as int, so a missing or non-int entry throws and
                    // goes to the general handler. Model 4 is hosted.
                    if (((int)PrxContext.Current.HttpContext.Session["GatewayLicenseModel"] == 4)) // HOSTED MODE
                    {
                        // Gateway-wide categories see every hosted counter and subscription
                        // categories see only their own subscription's usage. Any other category
                        // gets an empty list.
                        if (ProxyUserCategory == UserCategoryEnum.Master || ProxyUserCategory == UserCategoryEnum.Admin || ProxyUserCategory == UserCategoryEnum.Global)
                        {
                            output.AppendFormat("<li class=\"detailText\"><span class=\"detailWidthEL\">{0}:</span> {1} / {2}</li>", "Subscriptions (in use / maximum allowed)", license.CurrentSubscriptions, license.MaxSubscriptions);
                            output.AppendFormat("<li class=\"detailText\"><span class=\"detailWidthEL\">{0}:</span> {1} / {2}</li>", "Global Admin users (in use / maximum allowed)", license.CurrentConcurrentAdmins, license.MaxConcurrentAdmins);
                            output.AppendFormat("<li class=\"detailText\"><span class=\"detailWidthEL\">{0}:</span> {1} / {2}</li>", "Global users (in use / maximum allowed)", license.CurrentConcurrentGlobalUsers, license.MaxConcurrentGlobalUsers);
                            output.AppendFormat("<li class=\"detailText\"><span class=\"detailWidthEL\">{0}:</span> {1} / {2}</li>", "Subscription Admin users (in use / maximum allowed)", license.CurrentConcurrentSubAdmins, license.MaxConcurrentSubAdmins);
                            output.AppendFormat("<li class=\"detailText\"><span class=\"detailWidthEL\">{0}:</span> {1} / {2}</li>", "Subscription users (in use / maximum allowed)", license.CurrentConcurrentMasters, license.MaxConcurrentMasters);
                            output.AppendFormat("<li class=\"detailText\"><span class=\"detailWidthEL\">{0}:</span> {1} / {2}</li>", "Non-Transient workstations (in use / maximum allowed)", license.CurrentManagedHosts, license.MaxManagedHosts);
                            output.AppendFormat("<li class=\"detailText\"><span class=\"detailWidthEL\">{0}:</span> {1} / {2}</li>", "Host for RDS (in use / maximum allowed)", license.CurrentManagedHostsTS, license.MaxManagedHostsTS);
                            output.AppendFormat("<li class=\"detailText\"><span class=\"detailWidthEL\">{0}:</span> {1} / {2} / {3} / {4}</li>", "Host on Demand (session / pinned / mobile / maximum allowed)", license.CurrentManagedHostsHDSession, license.CurrentManagedHostsHDPinned, license.CurrentManagedHostsMobile, license.MaxManagedHostsHD);
                            output.AppendFormat("<li class=\"detailText\"><span class=\"detailWidthEL\">{0}:</span> {1} / {2}</li>", "Host for Transient VDI (in use / maximum allowed)", license.CurrentManagedHostsVDI, license.MaxManagedHostsVDI);
                        }
                        else if (ProxyUserCategory == UserCategoryEnum.SubscriptionAdmin || ProxyUserCategory == UserCategoryEnum.SubscriptionUser)
                        {
                            // Usage is looked up for the current AccountSubscription; when it is
                            // null the list is closed with no items.
                            HostedSubscriptionUsage usage = GatewayContext.ProxyGatewayManager.GetSubscriptionUsage(AccountSubscription);
                            if (usage != null)
                            {
                                output.AppendFormat("<li class=\"detailText\"><span class=\"detailWidthEL\">{0}:</span> {1} / {2}</li>", "Subscription Admin users (in use / maximum allowed)", usage.AdminUserInUse, usage.AdminUserLimit);
                                output.AppendFormat("<li class=\"detailText\"><span class=\"detailWidthEL\">{0}:</span> {1} / {2}</li>", "Subscription users (in use / maximum allowed)", usage.ConcurrentUserInUse, usage.ConcurrentUserLimit);
                                output.AppendFormat("<li class=\"detailText\"><span class=\"detailWidthEL\">{0}:</span> {1} / {2}</li>", "Managed workstations (in use / maximum allowed)", usage.ManagedHostInUse, usage.ManagedHostLimit);
                            }
                        }
                    }
                    else // CONCURRENT or PERSONAL MODE
                    {
                        // Only model 2 adds the user rows; model 1 and any other non-hosted value
                        // show host rows only.
                        if (((int)PrxContext.Current.HttpContext.Session["GatewayLicenseModel"] == 2)) // CONCURRENT MODE
                        {
                            output.AppendFormat("<li class=\"detailText\"><span class=\"detailWidthEL\">{0}:</span> {1} / {2}</li>", "Administrative users (in use / maximum allowed)", license.CurrentConcurrentAdmins, license.MaxConcurrentAdmins);
                            output.AppendFormat("<li class=\"detailText\"><span class=\"detailWidthEL\">{0}:</span> {1} / {2}</li>", "Standard users (in use / maximum allowed)", license.CurrentConcurrentMasters, license.MaxConcurrentMasters);
                            output.AppendFormat("<li class=\"detailText\"><span class=\"detailWidthEL\">{0}:</span> {1} / {2}</li>", "Personal users (in use / maximum allowed)", license.CurrentConcurrentUsers, license.MaxConcurrentPersonalUsers);
                        }
                        output.AppendFormat("<li class=\"detailText\"><span class=\"detailWidthEL\">{0}:</span> {1} / {2}</li>", "Non-Transient workstations (in use / maximum allowed)", license.CurrentManagedHosts, license.MaxManagedHosts);
                        output.AppendFormat("<li class=\"detailText\"><span class=\"detailWidthEL\">{0}:</span> {1} / {2}</li>", "Host for RDS (in use / maximum allowed)", license.CurrentManagedHostsTS, license.MaxManagedHostsTS);
                        // Four values: the session, pinned and mobile counts, then the shared
                        // maximum, for example 3 / 1 / 0 / 10.
                        output.AppendFormat("<li class=\"detailText\"><span class=\"detailWidthEL\">{0}:</span> {1} / {2} / {3} / {4}</li>", "Host on Demand (session / pinned / mobile / maximum allowed)", license.CurrentManagedHostsHDSession, license.CurrentManagedHostsHDPinned, license.CurrentManagedHostsMobile, license.MaxManagedHostsHD);
                        output.AppendFormat("<li class=\"detailText\"><span class=\"detailWidthEL\">{0}:</span> {1} / {2}</li>", "Host for Transient VDI (in use / maximum allowed)", license.CurrentManagedHostsVDI, license.MaxManagedHostsVDI);
                    }
                    output.Append("</ul>");

                    return Content(output.ToString());
                }
                else
                {
                    LogManager.PrxLog.WriteWarning("ConfigurationController::LicenseCountView::GatewayDisconnect");
                    LogOffRedirectError = CheckInitializationFailedError();
                    return GenerateContentResultLogoff(CheckInitializationFailedError());
                }
            }
            catch (InvalidSessionStartException)
            {
                LogManager.PrxLog.WriteWarning("ConfigurationController::LicenseCountView::InvalidSessionStart");
                LogOffRedirectError = SERVERSESSIONERROR;
                return GenerateContentResultLogoff(SERVERSESSIONERROR);
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteWarning("ConfigurationController::LicenseCountView");
                LogManager.PrxLog.WriteException(ex);
                // Other exceptions return an error result built from the exception instead of a
                // logoff response.
                return GenerateContentResultError(ex);
            }
        }

        /// <summary>
        /// Returns the add-license popup when the gateway is online. Otherwise it returns the error
        /// popup in logoff mode with the initialization error as its message. Only
        /// InvalidSessionStartException is caught here, so any other exception propagates out of
        /// the action.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult AddGatewayLicensePopup()
        {
            try
            {
                // check if the server is online
                if (CheckInitialization(true))
                {
                    return PartialView("~/Views/Controls/Base/GatewayLicense.ascx");
                }
                else
                {
                    LogManager.PrxLog.WriteWarning("ConfigurationController::AddGatewayLicensePopup::GatewayDisconnect");
                    LogOffRedirectError = CheckInitializationFailedError();
                    return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = CheckInitializationFailedError() });
                }
            }
            catch (InvalidSessionStartException)
            {
                LogManager.PrxLog.WriteWarning("ConfigurationController::AddGatewayLicensePopup::InvalidSessionStart");
                LogOffRedirectError = SERVERSESSIONERROR;
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = SERVERSESSIONERROR });
            }
        }

        /// <summary>
        /// Adds a license key on the gateway. An empty or null key returns an error before any
        /// decoding or gateway call. The key is decoded with ProxyUtils.DecodeInput, and the add
        /// runs only when the permission check passes; without that permission the action returns
        /// the same empty JSON as a successful add. Any exception, including one raised by the
        /// gateway's AddLicense, returns the localized license error for the browser's locale.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult AddLicense(string txtLicenseKey)
        {
            try
            {
                if (string.IsNullOrEmpty(txtLicenseKey))
                {
                    return GenerateJsonResultError("Please enter a license key.");
                }
                else
                {
                    // decode it
                    txtLicenseKey = ProxyUtils.DecodeInput(txtLicenseKey);

                    bool isMax = GatewayContext.SecurityManager.CheckPermission(8, GatewayAccess.SettingMaxAccess);
                    if (isMax)
                    {
                        // The online check runs only after permission is confirmed; when offline,
                        // a JSON logoff result carries the initialization error.
                        if (CheckInitialization(true) && GatewayContext != null)
                        {
                            // call the addLicense on the gateway manager object
                            GatewayContext.ProxyGatewayManager.AddLicense(txtLicenseKey);
                        }
                        else
                        {
                            LogManager.PrxLog.WriteWarning("ConfigurationController::AddLicense::GatewayDisconnect");
                            LogOffRedirectError = CheckInitializationFailedError();
                            return GenerateJsonResultLogoff(CheckInitializationFailedError());
                        }

                        // After the add, the license is fetched again and passed to
                        // RefreshLicenseModel, as the other license endpoints do before reading
                        // it.
                        GatewayLicense gatewayLicense = SessionConfigurationRepository.GetGatewayLicense(true);
                        RefreshLicenseModel(gatewayLicense);

                        // set remove permissions
                        foreach (ProxyLicenseKey key in gatewayLicense.LicenseKeys)
                        {
                            key.RemovePermission = isMax ? string.Empty : "disabled";
                        }
                    }
                    return JsonEmptyResult();
                }
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteWarning("ConfigurationController::AddLicense");
                LogManager.PrxLog.WriteException(ex);
                return GenerateJsonResultError(Localize.LocalizeString("IDS_ERROR_LICENSE", BrowserLocale()));
            }
        }
    }
    #endregion
}
