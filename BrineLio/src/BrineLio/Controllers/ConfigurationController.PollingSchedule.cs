/*
 * Serves the gateway polling-schedule screens and the gateway system-information page as MVC
 * actions on the partial ConfigurationController. Each polling action first calls
 * CheckInitialization(true), then reads or changes schedules through
 * SessionConfigurationRepository. Changes are gated on a SecurityManager permission check. When
 * initialization fails or an InvalidSessionStartException is thrown, the action records a reason
 * in LogOffRedirectError and answers with a log-off response. UpdatePollingSchedule turns raw form
 * fields into a protocol string, an address string and a GatewaySchedule whose Months,
 * DaysOfMonth, DaysOfWeek, Hours and Minutes are comma-separated text.
 */
using System;
using System.Linq;
using System.Text;
using System.Web.Mvc;
using Kendo.Mvc.UI;
using Proxy.Common.Enums;
using Proxy.Common.Utils;
using Proxy.PrxException;
using BrineLio.Core;
using BrineLio.Models;
using BrineLio.Helpers;
using BrineLio.Models.Misc;


namespace BrineLio.Controllers
{
    public partial class ConfigurationController : RefactorController
    {
        #region Polling

        // Returns a collection of polling jobs
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult GetGatewayPollingSchedule()
        {
            // Refreshes the license model when the gateway reports a license change, then returns
            // every polling schedule wrapped in a Kendo DataSourceResult. The permission flag is
            // computed once and copied onto each item, so all rows carry the same EditPermission
            // value. Every failure path answers with the plain content "logoff" after setting
            // LogOffRedirectError.
            try
            {
                // The license refresh runs before CheckInitialization, so it happens even when
                // initialization then fails.
                if (GatewayContext.IsLicenseModified())
                {
                    RefreshLicenseModel(null);
                }
                if (CheckInitialization(true))
                {
                    Proxy.Entity.Web.GatewayPollScheduleCollection ps = SessionConfigurationRepository.GetGatewayPollingSchedules(BrowserLocale());

                    // This is the same permission check (32 at SettingMaxAccess) that
                    // UpdatePollingSchedule and RemovePollingSchedule make before changing
                    // anything, so the flag sent to the client matches what those actions allow.
                    bool allowChange = GatewayContext.SecurityManager.CheckPermission(32, 
                                                                                      GatewayAccess.SettingMaxAccess);

                    foreach (var item in ps)
                    {
                        item.EditPermission = allowChange;
                    }
                    DataSourceResult result = new DataSourceResult { Data = ps };
                    return Json(result, JsonRequestBehavior.AllowGet);
                } 
                LogManager.PrxLog.WriteWarning("ConfigurationController::GetGatewayPollingSchedule::GatewayDisconnect");
                // The client only receives the word "logoff"; the reason travels separately in
                // LogOffRedirectError.
                LogOffRedirectError = CheckInitializationFailedError();
                return GenerateContentResult("logoff");
            }
            catch(InvalidSessionStartException e)
            {
                // InvalidSessionStartException is caught ahead of the general handler so it
                // records SERVERSESSIONERROR instead of a database or unexpected error, and it is
                // not written as an exception to the log.
                LogManager.PrxLog.WriteWarning("ConfigurationController::GetGatewayPollingSchedule::InvalidSessionStart");
                LogOffRedirectError = SERVERSESSIONERROR;
                return GenerateContentResult("logoff");
            }
            catch (Exception e)
            {
                LogManager.PrxLog.WriteWarning("ConfigurationController::GetGatewayPollingSchedule");
                LogManager.PrxLog.WriteException(e);
                // IsSqlException picks the recorded reason: DBCONNECTIONERROR for SQL failures,
                // UNEXPECTEDERROR for anything else.
                LogOffRedirectError = IsSqlException(e) ? DBCONNECTIONERROR : UNEXPECTEDERROR;
                return GenerateContentResult("logoff");
            }
        }
        /// <summary>
        /// Renders the GatewayPolling partial for one schedule. A non-empty pId loads that schedule
        /// from the repository, while a null or empty pId builds a blank one with defaults. Every
        /// error path renders the ErrorDisplay partial instead of JSON or a redirect.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult SelectPollSchedulePopup(string pId)
        {
            try
            {
                if (CheckInitialization(true))
                {
                    // Same permission check as the list and update actions; its result is stamped
                    // on both the schedule and its inner GatewaySchedule below.
                    bool allowChange = GatewayContext.SecurityManager.CheckPermission(32, 
                                                                                      GatewayAccess.SettingMaxAccess);
                    Proxy.Entity.Web.GatewayPollSchedule pollSchedule;
                    if (!string.IsNullOrEmpty(pId))
                    {
                        pollSchedule = SessionConfigurationRepository.GetGatewayPollingSchedule(pId, BrowserLocale());
                    }
                    else
                    {
                        // Defaults for a new schedule: protocol "IP", no address, every weekday
                        // "1,2,3,4,5,6,7", hour "0" and minute "00", with no month or day-of-month
                        // restriction.
                        pollSchedule = new Proxy.Entity.Web.GatewayPollSchedule();
                        pollSchedule.Protocol = "IP";
                        pollSchedule.Address = string.Empty;
                        // The GatewaySchedule must be created here because the Editable assignment
                        // below dereferences PollSchedule on both paths.
                        pollSchedule.PollSchedule = new Proxy.Entity.Web.GatewaySchedule();
                        pollSchedule.PollSchedule.BrowserLocale = BrowserLocale();
                        pollSchedule.PollSchedule.DaysOfWeek = "1,2,3,4,5,6,7";
                        pollSchedule.PollSchedule.Hours = "0";
                        pollSchedule.PollSchedule.Minutes = "00";
                        pollSchedule.PollSchedule.Months = "";
                        pollSchedule.PollSchedule.DaysOfMonth = "";
                    }
                    pollSchedule.EditPermission = allowChange;
                    pollSchedule.PollSchedule.Editable = allowChange;
                    
                    
                    // CalendarTimeFormat goes through ViewData because the partial's model is the
                    // schedule itself.
                    ViewData["CalendarTimeFormat"] = CalendarTimeFormat;
                    return PartialView("~/Views/Controls/Settings/GatewayPolling.ascx", pollSchedule);
                }
                LogManager.PrxLog.WriteWarning("ConfigurationController::SelectPollSchedulePopup::GatewayDisconnect");
                LogOffRedirectError = CheckInitializationFailedError();
                // The disconnect path shows the fixed UNEXPECTEDERROR message with ViewMode
                // "logoff" and no exception, while the catch blocks below pass the caught
                // exception instead.
                ErrorData error = new ErrorData
                {
                    ExceptionToReport = null,
                    ViewMode = "logoff",
                    Message = UNEXPECTEDERROR
                };
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", error);
            }
            catch (InvalidSessionStartException e)
            {
                LogManager.PrxLog.WriteWarning("ConfigurationController::SelectPollSchedulePopup::InvalidSessionStart");
                LogOffRedirectError = SERVERSESSIONERROR;
                ErrorData error = new ErrorData
                {
                    ExceptionToReport = e
                };
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", error);
            }
            catch (Exception e)
            {
                // Unlike the other catches, this one leaves LogOffRedirectError untouched and only
                // reports the exception in the popup.
                LogManager.PrxLog.WriteWarning("ConfigurationController::SelectPollSchedulePopup");
                LogManager.PrxLog.WriteException(e);
                ErrorData error = new ErrorData
                {
                    ExceptionToReport = e
                };
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", error);
            }
        }
        /// <summary>
        /// Validates the polling form and saves one schedule, creating it when pollingScheduleId is
        /// null or empty. Work runs in order: port, network address, then the schedule fields
        /// chosen by rbScheduleOption. Address errors return a JSON error at once, while range and
        /// format errors throw BrineLioException, which the last catch turns into a JSON result
        /// through GenerateJsonResult(e). Validation runs for every caller, but the schedule is
        /// only built and saved when the permission check passes; both outcomes return an empty
        /// JSON result.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult UpdatePollingSchedule(string pollingScheduleId,
                                                    string ddlPollingProtocol, string txtPort, 
                                                    int netType, 
                                                    string txtipv4add, string txtipv4firstAdd, string txtipv4Count,
                                                    string txtipv6Add,
                                                    int rbScheduleOption, string startSchTime,
                                                    bool cbSunday, bool cbMonday, bool cbTuesday, bool cbWednesday, bool cbThursday, bool cbFriday, bool cbSaturday,
                                                    string txtRepeatInt, string txtRepeatCount,
                                                    string txtSetMonths, string txtSetDays, string txtDayofWeek, string txtSetHours, string txtSetMinutes)
        {

            try
            {
                // When initialization fails nothing is validated; the request goes straight to the
                // logoff JSON reply.
                if (CheckInitialization(true))
                {
                    // Decode the URL encoded input.
                    txtPort = ProxyUtils.DecodeInput(txtPort);

                    // Port
                    int portNum = 0;
                    // The localized IDS_PORT_STANDARD text counts as "no port", just like a null,
                    // empty or whitespace-only box.
                    string aStandard = Proxy.Common.Resources.LocalizeManager.Localize.LocalizeString("IDS_PORT_STANDARD",
                                                                                                        BrowserLocale());
                    if (string.IsNullOrEmpty(txtPort))
                    {
                        txtPort = "";
                    }
                    else if (txtPort.Equals(aStandard) || txtPort.Trim().Equals(string.Empty))
                    {
                        txtPort = "";
                    }
                    else if (!Int32.TryParse(txtPort, out portNum) || portNum < 1 || portNum > 65535)
                    {
                        // Any other text must parse as an integer in 1 to 65535; "0", "70000" or
                        // "abc" throw with the range 1 to 65535 in the message.
                        throw new BrineLioException(
                            string.Format(Proxy.Common.Resources.LocalizeManager.Localize.LocalizeString("IDS_ERROR_INT_RANGE",
                                                                                                         BrowserLocale()),
                                                                                                         1, 65535));
                    }

                    // Example: protocol "IP" with port "8080" becomes "IP|8080"; with no port it
                    // stays "IP".
                    string protocol = ddlPollingProtocol + (string.IsNullOrEmpty(txtPort) ? string.Empty : "|" + txtPort);

                    // Network Option
                    txtipv4add = ProxyUtils.DecodeInput(txtipv4add);
                    // All address fields are decoded before the netType checks read them, even
                    // though only the one matching netType is used.
                    txtipv4firstAdd = ProxyUtils.DecodeInput(txtipv4firstAdd);
                    txtipv6Add = ProxyUtils.DecodeInput(txtipv6Add);
                    // Each user-entered option needs its own field non-empty and valid for its
                    // address family; the IsNullOrEmpty test comes first, so the validator is
                    // never reached with a null value.
                    if (netType == (int)NetworkOption.SpecificV4 && (string.IsNullOrEmpty(txtipv4add) || 
                                                                          !ProxyUtils.IsValidIPV4Address(txtipv4add)))
                    {
                        return GenerateJsonResultError(
                            Proxy.Common.Resources.LocalizeManager.Localize.LocalizeString("IDS_FMT_IP_ADDRESS",
                                                                                            BrowserLocale()));
                    }
                    if (netType == (int)NetworkOption.BlockV4 && (string.IsNullOrEmpty(txtipv4firstAdd) ||
                                                                           !ProxyUtils.IsValidIPV4Address(txtipv4firstAdd)))
                    {
                        return GenerateJsonResultError(
                            Proxy.Common.Resources.LocalizeManager.Localize.LocalizeString("IDS_FMT_IP_ADDRESS",
                                                                                            BrowserLocale()));
                    }
                    if (netType == (int)NetworkOption.SpecificV6 && (string.IsNullOrEmpty(txtipv6Add) ||
                                                                          !ProxyUtils.IsValidIPV6Address(txtipv6Add)))
                    {
                        return GenerateJsonResultError(
                            Proxy.Common.Resources.LocalizeManager.Localize.LocalizeString("IDS_FMT_IP_ADDRESS",
                                                                                             BrowserLocale()));
                    }
                    // The block count is parsed only for BlockV4 and must be an integer in 1 to
                    // 4096; the decoded text, not the parsed number, is later appended to the
                    // stored address.
                    if (netType == (int)NetworkOption.BlockV4)
                    {
                        txtipv4Count = ProxyUtils.DecodeInput(txtipv4Count);
                        int blockCount = 0;
                        if (!Int32.TryParse(txtipv4Count, out blockCount) || blockCount < 1 || blockCount > 4096)
                        {
                            throw new BrineLioException(
                                string.Format(Proxy.Common.Resources.LocalizeManager.Localize.LocalizeString("IDS_ERROR_INT_RANGE",
                                                                                                              BrowserLocale()),
                                                                                                              1, 4096));
                        }
                    }
                    // address is the single host that gets validated; netAddress is what gets
                    // stored. Example: first address A with count 16 stores "A(16)" but validates
                    // only A.
                    string netAddress = string.Empty;
                    string address = string.Empty;
                    string networkType = string.Empty;
                    switch (netType)
                    {
                        case (int) NetworkOption.SpecificV4:
                            address = txtipv4add;
                            netAddress = txtipv4add;
                            networkType = "IPV4";
                            break;
                        case (int) NetworkOption.BlockV4:
                            address = txtipv4firstAdd;
                            netAddress = txtipv4firstAdd + "(" + txtipv4Count + ")";
                            networkType = "IPV4";
                            break;
                        // The link-local and site-local options ignore user input and use the
                        // fixed addresses written here.
                        case (int) NetworkOption.LinkLocalV6:
                            address = "FF02::1";
                            netAddress = "FF02::1";
                            networkType = "IPV6";
                            break;
                        case (int) NetworkOption.SiteLocalV6:
                            address = "FF05::1";
                            netAddress = "FF05::1";
                            networkType = "IPV6";
                            break;
                        case (int) NetworkOption.SpecificV6:
                            address = txtipv6Add;
                            netAddress = txtipv6Add;
                            networkType = "IPV6";
                            break;
                        // A netType outside the five options throws, so it surfaces through the
                        // general catch as a JSON error rather than as an address error.
                        default:
                            throw new BrineLioException("Unknown network option");
                    
                    }
                    // Second check of the chosen address by family. For the specific options it
                    // repeats the earlier test; for the link-local and site-local cases it is the
                    // only check.
                    if ((networkType.Equals("IPV4") && !ProxyUtils.IsValidIPV4Address(address)) ||
                        (networkType.Equals("IPV6") && !ProxyUtils.IsValidIPV6Address(address)))
                    {
                        return
                        GenerateJsonResultError(
                            Proxy.Common.Resources.LocalizeManager.Localize.LocalizeString("IDS_FMT_IP_ADDRESS",
                                                                                            BrowserLocale()));
                    }

                    // Now lets update our in memory informatoin
                    if (GatewayContext.SecurityManager.CheckPermission(32, 
                                                                       GatewayAccess.SettingMaxAccess))
                    {
                        // Without the permission this whole block is skipped and nothing is saved,
                        // yet the action still returns an empty JSON result.
                        Proxy.Entity.Web.GatewayPollSchedule ps;
                        // A new schedule starts with every schedule field empty; each branch below
                        // then assigns the fields it handles.
                        if (string.IsNullOrEmpty(pollingScheduleId))
                        {
                            ps = new Proxy.Entity.Web.GatewayPollSchedule();
                            ps.PollSchedule = new Proxy.Entity.Web.GatewaySchedule();
                            ps.PollSchedule.BrowserLocale = BrowserLocale();
                            ps.PollSchedule.DaysOfWeek = "";
                            ps.PollSchedule.Hours = "";
                            ps.PollSchedule.Minutes = "";
                            ps.PollSchedule.Months = "";
                            ps.PollSchedule.DaysOfMonth = "";
                        }
                        else
                        {
                            // An existing schedule is loaded and edited in place; its schedule
                            // fields are overwritten below.
                            ps = SessionConfigurationRepository.GetGatewayPollingSchedule(pollingScheduleId, BrowserLocale());
                        }
                        ps.Protocol = protocol;
                        ps.Address = netAddress;
                        // rbScheduleOption is cast straight to ScheduleType. Schedule takes the
                        // free-form branch, and every other value takes the start-time branch.
                        ps.PollSchedule.TaskScheduleType = (ScheduleType)rbScheduleOption;
                        if (ps.PollSchedule.TaskScheduleType == ScheduleType.Schedule)
                        {
                            #region Schedule Option
                        // Free-form mode decodes, checks and assigns each list in turn.
                        // GatewaySchedule validators check months and weekdays, integer ranges
                        // check days and hours here, and Minutes is the only list that may not be
                        // empty.
                        Proxy.Common.Resources.Localize l = Proxy.Common.Resources.LocalizeManager.Localize;
                        txtSetMonths = ProxyUtils.DecodeInput(txtSetMonths);
                        if (!string.IsNullOrEmpty(txtSetMonths))
                        {
                            string message;
                            // IsValidMonth returns false with a message that is put into the
                            // bad-token text next to the localized field name.
                            if (!ps.PollSchedule.IsValidMonth(txtSetMonths, out message))
                            {
                                throw new BrineLioException(string.Format(l.LocalizeString("IDS_SCHEDULE_BAD_TOKEN", BrowserLocale()), 
                                                                          l.LocalizeString("IDS_MONTHS_ADMIN", BrowserLocale()),message));
                            }
                        }

                        ps.PollSchedule.Months = txtSetMonths;
                        txtSetDays = ProxyUtils.DecodeInput(txtSetDays);
                        if (!string.IsNullOrEmpty(txtSetDays))
                        {
                            // Each comma-separated token must be an integer in 1 to 31. "1,15,31"
                            // passes, while "0", "1-5" or an empty token as in "1,,2" throws.
                            foreach (string day in txtSetDays.Split(','))
                            {
                                if (ps.PollSchedule.TaskScheduleType == ScheduleType.Schedule)
                                {
                                    int d;
                                    if (!Int32.TryParse(day, out d) || (Int32.TryParse(day, out d) && (d < 1 || d > 31)))
                                    {
                                        throw new BrineLioException(string.Format(
                                            l.LocalizeString("IDS_SCHEDULE_OUT_OF_RANGE", BrowserLocale()), 
                                            l.LocalizeString("IDS_DAYS_ADMIN", BrowserLocale()), 
                                            1, 31));
                                    }
                                }
                            }
                        }
                        ps.PollSchedule.DaysOfMonth = txtSetDays;
                        txtDayofWeek = ProxyUtils.DecodeInput(txtDayofWeek);
                        if (!string.IsNullOrEmpty(txtDayofWeek))
                        {
                            string message;
                            // When IsValidWeekDay fails, its message also selects the error: text
                            // that parses as a non-negative integer gives the 1 to 7 range error,
                            // and anything else is shown as a bad token.
                            if (!ps.PollSchedule.IsValidWeekDay(txtDayofWeek, out message))
                            {
                                int num = 0;
                                if (Int32.TryParse(message, out num) && num >= 0)
                                {
                                    throw new
                                        BrineLioException(string.Format(
                                                          l.LocalizeString("IDS_SCHEDULE_OUT_OF_RANGE",
                                                                                            BrowserLocale()),
                                                                       l.LocalizeString("IDS_WEEKDAYS", BrowserLocale()),
                                                                                          1, 7));
                                }
                                else
                                {
                                    throw new BrineLioException(string.Format(
                                                                l.LocalizeString("IDS_SCHEDULE_BAD_TOKEN", BrowserLocale()), 
                                                                l.LocalizeString("IDS_WEEKDAYS", BrowserLocale()), message));
                                }
                            }
                        }
                        ps.PollSchedule.DaysOfWeek = txtDayofWeek;
                        txtSetHours = ProxyUtils.DecodeInput(txtSetHours);
                        if (!string.IsNullOrEmpty(txtSetHours))
                        {
                            // Hours tokens must be integers 0 to 23; an empty hours list is
                            // allowed and stored as an empty string.
                            foreach (string hour in txtSetHours.Split(','))
                            {
                                if (ps.PollSchedule.TaskScheduleType == ScheduleType.Schedule)
                                {
                                    int h;
                                    if (!Int32.TryParse(hour, out h) || (Int32.TryParse(hour, out h) && (h < 0 || h > 23)))
                                    {
                                        throw new BrineLioException(string.Format(
                                            l.LocalizeString("IDS_SCHEDULE_OUT_OF_RANGE", BrowserLocale()), 
                                            l.LocalizeString("IDS_HOURS", BrowserLocale()), 
                                            0, 23));
                                    }
                                }
                            }
                            ps.PollSchedule.Hours = txtSetHours;
                        }
                        else
                        {
                            ps.PollSchedule.Hours = string.Empty;
                        }
                        txtSetMinutes = ProxyUtils.DecodeInput(txtSetMinutes);
                        if (!string.IsNullOrEmpty(txtSetMinutes))
                        {
                            // Minutes tokens must be integers 0 to 59.
                            foreach (string min in txtSetMinutes.Split(','))
                            {
                                if (ps.PollSchedule.TaskScheduleType == ScheduleType.Schedule)
                                {
                                    int m;
                                    if (!Int32.TryParse(min, out m) || (Int32.TryParse(min, out m) && (m < 0 || m > 59)))
                                    {
                                        throw new BrineLioException(string.Format(
                                            l.LocalizeString("IDS_SCHEDULE_OUT_OF_RANGE", BrowserLocale()), 
                                            l.LocalizeString("IDS_MINUTES", BrowserLocale()), 
                                                             0, 59));
                                    }
                                }
                            }
                            ps.PollSchedule.Minutes = txtSetMinutes;
                        }
                        else
                        {
                            // An empty minutes list throws, so a Schedule-mode save always stores
                            // at least one minute; this message is a literal rather than a
                            // localized string.
                            throw new BrineLioException("Please enter a value for \"Minutes\".");
                        }
                        #endregion
                        }
                        else
                        {
                            #region Interval or single
                            // Start-time modes clear the month and day-of-month limits. Only Daily
                            // keeps a weekday list, built from the seven checkboxes by DaysString,
                            // and an empty result throws IDS_NO_BOXES_CHECKED.
                            ps.PollSchedule.Months = string.Empty;
                            ps.PollSchedule.DaysOfMonth = string.Empty;

                            if (ps.PollSchedule.TaskScheduleType == ScheduleType.Daily)
                            {
                                string daysString = DaysString(cbSunday, cbMonday, cbTuesday, cbWednesday, cbThursday,cbFriday, cbSaturday);
                                if (string.IsNullOrEmpty(daysString))
                                {
                                    throw new BrineLioException(
                                        Proxy.Common.Resources.LocalizeManager.Localize.LocalizeString(
                                            "IDS_NO_BOXES_CHECKED", 
                                            BrowserLocale()));
                                }
                                ps.PollSchedule.DaysOfWeek = daysString;
                            }
                            else
                            {
                                ps.PollSchedule.DaysOfWeek = string.Empty;
                            }

                            DateTime startTime;
                            // DateTime.TryParse uses the server's current culture. Only the hour
                            // and minute of the parsed value are used, and an unparsable start
                            // time throws.
                            if (DateTime.TryParse(startSchTime, out startTime))
                            {
                                int startHour = startTime.Hour;
                                int startMin = startTime.Minute;
                                StringBuilder hourString = new StringBuilder();

                                // Daily stores just the start hour; for example, a start of 7:30
                                // yields Hours "7" and Minutes "30". Types other than Daily and
                                // Interval leave the hour text empty.
                                if (ps.PollSchedule.TaskScheduleType == ScheduleType.Daily)
                                {
                                    hourString.Append(startHour.ToString());
                                }
                                else if (ps.PollSchedule.TaskScheduleType == ScheduleType.Interval)
                                {
                                    // Interval mode needs both boxes non-empty and numeric,
                                    // checked in order: repeat interval first, then repeat count.
                                    int RepeatCount;

                                    #region Checks for Client Data Errors
                                    if (string.IsNullOrEmpty(txtRepeatInt))
                                    {
                                        throw new BrineLioException(string.Format(
                                        Proxy.Common.Resources.LocalizeManager.Localize.LocalizeString("IDS_FMT_NEED_NUMBER",BrowserLocale()),
                                        Proxy.Common.Resources.LocalizeManager.Localize.LocalizeString("IDS_EDIT_REPEAT_HOURS", BrowserLocale())));
                                    }

                                    if (string.IsNullOrEmpty(txtRepeatCount))
                                    {
                                        throw new BrineLioException(string.Format(
                                        Proxy.Common.Resources.LocalizeManager.Localize.LocalizeString("IDS_FMT_NEED_NUMBER",BrowserLocale()),
                                        Proxy.Common.Resources.LocalizeManager.Localize.LocalizeString("IDS_EDIT_REPEAT_COUNT", BrowserLocale())));
                                    }

                                    // These starting values are overwritten by TryParse and the
                                    // calculation below before they are read.
                                    int numRepeats = 1;
                                    int maxRepeats = 0;
                                    int iValue = 1;

                                    //txtRepeatInt should have only been a text box number input
                                    if (!Int32.TryParse(txtRepeatInt, out iValue))
                                    {
                                        throw new BrineLioException(string.Format(
                                        Proxy.Common.Resources.LocalizeManager.Localize.LocalizeString("IDS_FMT_NEED_NUMBER", BrowserLocale()),
                                        Proxy.Common.Resources.LocalizeManager.Localize.LocalizeString("IDS_EDIT_REPEAT_HOURS", BrowserLocale())));
                                    }

                                    // The interval must be 1 to 12 hours; 0 or 13 throws with that
                                    // range.
                                    if (iValue < 1 || iValue > 12)
                                    {
                                        throw new BrineLioException(string.Format(
                                        Proxy.Common.Resources.LocalizeManager.Localize.LocalizeString("IDS_FMT_OUT_OF_RANGE", BrowserLocale()),
                                        Proxy.Common.Resources.LocalizeManager.Localize.LocalizeString("IDS_EDIT_REPEAT_HOURS", BrowserLocale()),
                                        1, 12));
                                    }

                                    //txtRepeatCount should have only been a text box number input
                                    if (!Int32.TryParse(txtRepeatCount, out numRepeats))
                                    {
                                        throw new BrineLioException(string.Format(
                                        Proxy.Common.Resources.LocalizeManager.Localize.LocalizeString("IDS_FMT_NEED_NUMBER", BrowserLocale()),
                                        Proxy.Common.Resources.LocalizeManager.Localize.LocalizeString("IDS_EDIT_REPEAT_COUNT", BrowserLocale())));
                                    }

                                    //maximum time between polls is 12 hours.  You should not have to loop more than this
                                    int calcInterval = 24 - startHour;
                                    // maxRepeats is the ceiling of (24 - startHour) / iValue,
                                    // using the decimal remainder to detect exact division.
                                    // Example: start 10 with interval 5 gives 14 / 5 = 2.8, so 3;
                                    // start 10 with interval 7 gives exactly 2. The ceiling keeps
                                    // the last polled hour below 24.
                                    maxRepeats = (((decimal)calcInterval / (decimal)iValue % 1) == 0) ? (calcInterval / iValue) : (calcInterval / iValue) + 1;                                    
                                    // At least two runs are required. A late start with a long
                                    // interval, such as start 22 with interval 5 (maximum 1), can
                                    // never pass.
                                    if (numRepeats < 2 || numRepeats > maxRepeats)
                                    {
                                        throw new BrineLioException(string.Format(
                                        Proxy.Common.Resources.LocalizeManager.Localize.LocalizeString("IDS_FMT_OUT_OF_RANGE", BrowserLocale()),
                                        Proxy.Common.Resources.LocalizeManager.Localize.LocalizeString("IDS_EDIT_REPEAT_COUNT", BrowserLocale()),
                                        2, maxRepeats));
                                    }
                                    #endregion

                                    //lets build the string
                                    for (int i = 0; i < numRepeats; ++i)
                                    {
                                        // The first run uses the start hour and each later run
                                        // adds iValue. Example: start 10, interval 4, count 4
                                        // gives "10,14,18,22".
                                        if (i > 0)
                                        {
                                            startHour += iValue;
                                        }
                                        hourString.Append(hourString.Length > 0 ? "," + startHour.ToString() : startHour.ToString());
                                    }
                                }
                                ps.PollSchedule.Hours = hourString.ToString();
                                // Minutes are zero-padded to two digits: 5 becomes "05", and 30
                                // stays "30".
                                if (startMin < 10)
                                {
                                    ps.PollSchedule.Minutes = "0" + startMin.ToString();
                                }
                                else
                                {
                                    ps.PollSchedule.Minutes = startMin.ToString();
                                }
                            }
                            else
                            {
                                throw new BrineLioException("Please enter a valid start time.");
                            }
                            #endregion
                        }
                        // Any throw above skips this call, so the repository only receives
                        // schedules that passed every check.
                        SessionConfigurationRepository.ModifyPollingSchedule(ps);
                    }
                    return JsonEmptyResult();
                }
                LogManager.PrxLog.WriteWarning("ConfigurationController::UpdatePollingSchedule::GatewayDisconnect");
                LogOffRedirectError = CheckInitializationFailedError();
                // Unlike the read actions, this reply carries the reason through
                // GenerateJsonResultLogoff as well as recording it in LogOffRedirectError.
                return GenerateJsonResultLogoff(CheckInitializationFailedError());
            }
            catch (InvalidSessionStartException e)
            {
                LogManager.PrxLog.WriteWarning("ConfigurationController::UpdatePollingSchedule::InvalidSessionStart");
                LogOffRedirectError = SERVERSESSIONERROR;
                return GenerateJsonResultLogoff(SERVERSESSIONERROR);
            }
            catch (Exception e)
            {
                LogManager.PrxLog.WriteWarning("ConfigurationController::UpdatePollingSchedule");
                LogManager.PrxLog.WriteException(e);
                // BrineLioException validation failures also land here and are logged as
                // exceptions before being returned as a JSON result.
                return GenerateJsonResult(e);
            }
        }
        /// <summary>
        /// Deletes schedule pId when the permission 32 check passes. Without permission it returns
        /// the same empty JSON result as a successful delete.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult RemovePollingSchedule(string pId)
        {
            try
            {
                if (CheckInitialization(true))
                {
                    if (GatewayContext.SecurityManager.CheckPermission(32,
                                                                       GatewayAccess.SettingMaxAccess))
                    {
                        SessionConfigurationRepository.RemoveGatewayPollingSchedule(pId);
                    }
                    return JsonEmptyResult();
                }
                LogManager.PrxLog.WriteWarning("ConfigurationController::RemovePollingSchedule::GatewayDisconnect");
                LogOffRedirectError = CheckInitializationFailedError();
                return GenerateJsonResultLogoff(CheckInitializationFailedError());
            }
            catch (InvalidSessionStartException e)
            {
                LogManager.PrxLog.WriteWarning("ConfigurationController::RemovePollingSchedule::InvalidSessionStart");
                LogOffRedirectError = SERVERSESSIONERROR;
                return GenerateJsonResultLogoff(SERVERSESSIONERROR);
            }
            catch (Exception e)
            {
                LogManager.PrxLog.WriteWarning("ConfigurationController::RemovePollingSchedule");
                LogManager.PrxLog.WriteException(e);
                return GenerateJsonResult(e);
            }
        }
        
        /// <summary>
        /// Asks the repository to poll schedule pId immediately. It checks permission 8 rather than
        /// the 32 used for editing, and it returns an empty JSON result whether or not the check
        /// allowed the call.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult PollNow(string pId)
        {
            try
            {
                if (CheckInitialization(true))
                {
                    if (GatewayContext.SecurityManager.CheckPermission(8,
                                                                       GatewayAccess.SettingMaxAccess))
                    {
                        SessionConfigurationRepository.PollNow(pId);
                    }
                    return JsonEmptyResult();
                }
                LogManager.PrxLog.WriteWarning("ConfigurationController::GetBrineLioSettings::GatewayDisconnect");
                LogOffRedirectError = CheckInitializationFailedError();
                return GenerateJsonResultLogoff(CheckInitializationFailedError());
            }
            catch (InvalidSessionStartException e)
            {
                LogManager.PrxLog.WriteWarning("ConfigurationController::GetBrineLioSettings::InvalidSessionStart");
                LogOffRedirectError = SERVERSESSIONERROR;
                return GenerateJsonResultLogoff(SERVERSESSIONERROR);
            }
            catch (Exception e)
            {
                LogManager.PrxLog.WriteWarning("ConfigurationController::PollNow");
                LogManager.PrxLog.WriteException(e);
                return GenerateJsonResult(e);
            }
        }
        #endregion

        #region Gateway System Info
        /// <summary>
        /// Renders the full system-information page for GET or POST. Access is checked in stages:
        /// without a gateway context the log-on view is shown, then top-level access is checked,
        /// then the Section.Gateway.SystemInformation role and the DisplaySysInfoSubMenu flag.
        /// Building the item list has its own try, so a failure there still renders the view with
        /// an AboutProxy whose Items may be unset; only failures outside it redirect to the log-off
        /// URL.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult GatewaySysInfo()
        {
            try
            {

                // The access failures below record the reason in LogOffRedirectError, then send a
                // temporary (302) redirect to the log-off URL.
                if (!CheckGatewayContext())
                    return View("~/Views/Account/LogOn.aspx");
                if (!SetTopLevelAccess())
                {
                    LogManager.PrxLog.WriteWarning("ConfigurationController::GatewaySysInfo::GatewayDisconnect");
                    LogOffRedirectError = CheckInitializationFailedError();
                    return Redirect(LogOffUrl);
                }
                // ProcessDisabledLinks is called before DisplaySysInfoSubMenu is read in the test
                // below.
                ProcessDisabledLinks();
                if (!CheckUserAccessByRole("Section.Gateway.SystemInformation") || !DisplaySysInfoSubMenu)
                {
                    LogOffRedirectError = ACCESSDENIED;
                    return Redirect(LogOffUrl);
                }

                // Records the current section in session under SECONDARYNAVIGATIONSECTIONID, then
                // clears any earlier sys-info generation state before the page is built.
                PrxContext.Current.HttpContext.Session["SECONDARYNAVIGATIONSECTIONID"] = "Section.Gateway.SystemInformation";
                GatewayContext.ClearSysInfoGenerationState();
                Proxy.Entity.Common.AboutProxy info = new Proxy.Entity.Common.AboutProxy();
                try
                {
                    string gwProtocol = string.Empty;
                    // GATEWAYPROTOCOL may carry a port suffix after "|". An explicit port of 0 is
                    // cut off at the last "|", so "IP|0" shows as "IP" while "IP|8080" stays
                    // whole; a missing session value leaves the protocol empty.
                    object sessionVar = PrxContext.Current.HttpContext.Session["GATEWAYPROTOCOL"];
                    if (sessionVar != null)
                    {
                        gwProtocol = (string)sessionVar;
                        //if ends with |0 fix this
                        if (gwProtocol.EndsWith("|0"))
                        {
                            gwProtocol = gwProtocol.Remove(gwProtocol.LastIndexOf("|"));
                        }
                    }
                    info.ProductName = SiteManager.ProductName();
                    Proxy.Entity.Web.GatewayStatsItemCollection items = new Proxy.Entity.Web.GatewayStatsItemCollection();
                    // The nine rows are numbered 1 to 9 in SettingSortOrder. Null version and
                    // display-name values become empty strings, and the station name passes
                    // through ProxyUtils.DecodeString.
                    items.Add(new Proxy.Entity.Web.GatewayStatsItem { SettingDescription = "Version", 
                                                                     SettingValue = GatewayContext.GetGatewayDisplayVersionString() ?? string.Empty, 
                                                                     SettingSortOrder = 1});
                    items.Add(new Proxy.Entity.Web.GatewayStatsItem
                    {
                        SettingDescription = "Gateway Station Name",
                        SettingValue = ProxyUtils.DecodeString(GatewayContext.GatewayDisplayName ?? string.Empty),
                        SettingSortOrder = 2
                    });
                    items.Add(new Proxy.Entity.Web.GatewayStatsItem { SettingDescription = "Gateway Protocol", 
                                                                     SettingValue = gwProtocol, 
                                                                     SettingSortOrder = 3});
                    items.Add(new Proxy.Entity.Web.GatewayStatsItem { SettingDescription = "License Mode", 
                                                                     SettingValue = SiteManager.GatewayLicenseMode() + SiteManager.LicenseExpirationMessage(), 
                                                                     SettingSortOrder = 4});
                    items.Add(new Proxy.Entity.Web.GatewayStatsItem { SettingDescription = "Gateway Internal Version", 
                                                                     SettingValue = GatewayContext.GetGatewayInternalVersionString() ?? string.Empty, 
                                                                     SettingSortOrder = 5});
                    items.Add(new Proxy.Entity.Web.GatewayStatsItem { SettingDescription = "Web Console Internal Version", 
                                                                     SettingValue = SiteManager.BrineLioVersion, 
                                                                     SettingSortOrder = 6});
                    items.Add(new Proxy.Entity.Web.GatewayStatsItem { SettingDescription = "Authentication Manager Internal Version", 
                                                                     SettingValue = SiteManager.GetIdentityManagerVersion(), 
                                                                     SettingSortOrder = 7});
                    items.Add(new Proxy.Entity.Web.GatewayStatsItem { SettingDescription = "Web Applications Internal Version", 
                                                                     SettingValue = SiteManager.GetWebAppsVersion(), 
                                                                     SettingSortOrder = 8});
                    items.Add(new Proxy.Entity.Web.GatewayStatsItem { SettingDescription = "Web Server Authentication",
                                                                     SettingValue = AuthenticationName(), 
                                                                     SettingSortOrder = 9});

                    info.Items = items;
                }
                catch (Exception e)
                {
                    LogManager.PrxLog.WriteWarning("ConfigurationController::GatewaySysInfo - Error generating About Info");
                    LogManager.PrxLog.WriteException(e);
                }
                return View("GatewaySysInfo", info);
            }
            catch (Exception e)
            {
                LogManager.PrxLog.WriteWarning("ConfigurationController::GatewaySysInfo");
                LogManager.PrxLog.WriteException(e);
                LogOffRedirectError = IsSqlException(e) ? DBCONNECTIONERROR : UNEXPECTEDERROR;
                return Redirect(LogOffUrl);
            }
        }

        /// <summary>
        /// Returns system-info records, fetched with the user's time offset, date-time format and
        /// locale, as a Kendo DataSourceResult ordered by Generated with the newest first. Its
        /// failure handling mirrors GetGatewayPollingSchedule: plain "logoff" content with the
        /// reason in LogOffRedirectError.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult GetGatewaySysInfo()
        {
            try
            {
                if (CheckInitialization(true))
                {
                    Proxy.Entity.Web.ProxySysInfoCollection sysInfo = SessionConfigurationRepository.GetGatewaySysInfoCollection(GatewayUserTimeOffset,
                                                                                                                                   UserDateTimeFormat,
                                                                                                                                   BrowserLocale());
                    // OrderByDescending is deferred, so the sort runs when the Json result
                    // enumerates the data.
                    DataSourceResult result = new DataSourceResult
                    {
                        Data = sysInfo.OrderByDescending(c => c.Generated)
                    }; 
                    return Json(result, JsonRequestBehavior.AllowGet);
                }  
                LogManager.PrxLog.WriteWarning("ConfigurationController::GetGatewayPollingSchedule::GatewayDisconnect");
                LogOffRedirectError = CheckInitializationFailedError();
                return GenerateContentResult("logoff");
            }
            catch (InvalidSessionStartException e)
            {
                LogManager.PrxLog.WriteWarning("ConfigurationController::GetGatewayPollingSchedule::InvalidSessionStart");
                LogOffRedirectError = SERVERSESSIONERROR;
                return GenerateContentResult("logoff");
            }
            catch (Exception e)
            {
                LogManager.PrxLog.WriteWarning("ConfigurationController::GetGatewayPollingSchedule");
                LogManager.PrxLog.WriteException(e);
                LogOffRedirectError = IsSqlException(e) ? DBCONNECTIONERROR : UNEXPECTEDERROR;
                return GenerateContentResult("logoff");
            }
        }
        #endregion

        
    }
}
