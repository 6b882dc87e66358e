/*
 * Serves the Gateway Settings and Network pages through SettingsPage, which runs four checks in
 * order: the gateway context, top-level access, the section's role and the submenu flag. Only
 * after all of them does it load the settings and render the view. A missing gateway context shows
 * the log-on view, and any other failed check or exception sets LogOffRedirectError and redirects
 * to the log-off URL. RecordingSettingsPopup answers with partial views instead, so its failures
 * come back as the error popup.
 */
using System;
using System.Web.Mvc;
using BrineLio.Core;
using BrineLio.Models.Misc;
using Proxy.PrxException;

namespace BrineLio.Controllers
{
    // The Gateway Settings and Network pages, named by the menu and by Index: the same checks as
    // the other gateway pages, then the settings read into the session, where their popups read them.
    public partial class ConfigurationController
    {
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Head)]
        public ActionResult GatewaySettings()
        {
            // The submenu flag is passed as a delegate, so SettingsPage reads it only after the
            // access checks have run.
            return SettingsPage("GatewaySettings", "Section.Gateway.GatewaySettings", () => DisplaySettingsSubMenu);
        }

        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Head)]
        public ActionResult NetworkSettings()
        {
            return SettingsPage("NetworkSettings", "Section.Gateway.Network", () => DisplayNetworkSubMenu);
        }

        /// <summary>The Recording group's Edit on Gateway Settings: the fields UpdateRecordingSettings reads, with the session's values.</summary>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult RecordingSettingsPopup()
        {
            try
            {
                // Failures here return the error partial in log-off mode instead of redirecting,
                // carrying the same message stored in LogOffRedirectError.
                if (CheckInitialization(true))
                {
                    return PartialView("~/Views/Controls/Settings/RecordingSettings.ascx", PrxContext.Current.HttpContext.Session["GatewaySettings"]);
                }
                LogOffRedirectError = CheckInitializationFailedError();
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ViewMode = "logoff", Message = LogOffRedirectError });
            }
            catch (InvalidSessionStartException)
            {
                LogOffRedirectError = SERVERSESSIONERROR;
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ViewMode = "logoff", Message = SERVERSESSIONERROR });
            }
            catch (Exception exc)
            {
                LogManager.PrxLog.WriteException(exc);
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = exc });
            }
        }

        private ActionResult SettingsPage(string view, string section, Func<bool> subMenu)
        {
            try
            {
                if (!CheckGatewayContext())
                {
                    return View("~/Views/Account/LogOn.aspx");
                }
                if (!SetTopLevelAccess())
                {
                    LogManager.PrxLog.WriteWarning("ConfigurationController::" + view + "::GatewayDisconnect");
                    LogOffRedirectError = CheckInitializationFailedError();
                    return Redirect(LogOffUrl);
                }
                ProcessDisabledLinks();
                // The || stops at a failed role check, so the submenu delegate is not invoked in
                // that case.
                if (!CheckUserAccessByRole(section) || !subMenu())
                {
                    LogOffRedirectError = ACCESSDENIED;
                    return Redirect(LogOffUrl);
                }
                PrxContext.Current.HttpContext.Session["SECONDARYNAVIGATIONSECTIONID"] = section;
                // Settings are read only after every check has passed.
                ReadGatewaySettings();
                return View(view, PrxContext.Current.HttpContext.Session["GATEWAYSETTINGS"]);
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteWarning("ConfigurationController::" + view);
                LogManager.PrxLog.WriteException(ex);
                // SQL failures get the database error text, and anything else gets the generic
                // one.
                LogOffRedirectError = IsSqlException(ex) ? DBCONNECTIONERROR : UNEXPECTEDERROR;
                return Redirect(LogOffUrl);
            }
        }
    }
}
