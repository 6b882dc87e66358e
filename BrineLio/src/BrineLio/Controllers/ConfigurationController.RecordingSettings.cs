/*
 * Handles the admin screens for session recording and host grouping rules, working on a
 * ProxySetting object kept in session state under the gateway-settings key. The Update actions
 * check the gateway connection, validate form input, copy it into that object, store it back and
 * call ApplyGatewaySettings for one SettingGroup. The popup actions render partial views with the
 * same object as their model, and the Get actions return its collections as DataSourceResult JSON
 * for grids. The add and remove actions for auto-recording users and grouping rules change only
 * the session copy and its DataState flags, and apply nothing themselves. Failures become JSON
 * errors or an error partial, and a failed connection check or session start leads to a logoff
 * response.
 */
using System;
using System.Linq;
using System.Security.AccessControl;
using System.Text;
using System.Web.Mvc;
using Proxy.Common.Enums;
using Proxy.Common.Resources;
using Proxy.Common.Utils;
using Proxy.Entity.Web;
using Proxy.PrxException;
using BrineLio.Core;
using BrineLio.Models;
using Kendo.Mvc.UI;
using BrineLio.Models.Misc;

namespace BrineLio.Controllers
{
    public partial class ConfigurationController : RefactorController
    {
        #region Configuration / Settings

        /// <summary>
        /// Validates and applies the recording options in one pass. Inputs are checked in form
        /// order and the first failure ends the request, so nothing is written to the settings
        /// object unless every field passes. The two screen-capture flags are not validated at all.
        /// On success the method returns an empty JSON result, on a validation failure a JSON
        /// error, and when the connection check fails a JSON logoff response.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult UpdateRecordingSettings(
         string txtRecordingDir, string txtMinCheckpointBytes, string txtCheckpointBytes,
         string txtCheckpointSeconds, string txtMaxRecordedSessionSize, string txtMaxRecordedSessionDuration,
         string userScreenCaptureOverride, string userScreenCapturePreference)
        {
            try
            {
                // verify the gateway connection is active
                if (CheckInitialization(true))
                {
                    Localize localize = LocalizeManager.Localize;
                    // If the session entry is missing, the cast yields null and the first member
                    // access below throws. The general catch then turns that into a JSON error.
                    ProxySetting gwSettings = (ProxySetting)PrxContext.Current.HttpContext.Session["GatewaySettings"];

                    // validate recorded directory
                    string rdir = ProxyUtils.DecodeInput(txtRecordingDir);
                    // The blank check runs on the decoded text, so the rule applies to the path
                    // after ProxyUtils.DecodeInput has processed it.
                    if (string.IsNullOrEmpty(rdir))
                    {
                        return GenerateJsonResultError(
                            string.Format(LocalizeManager.Localize.LocalizeString("IDS_FMT_STRING_CANT_BE_BLANK", BrowserLocale()),
                            LocalizeManager.Localize.LocalizeString("IDS_RECORDING_DIRECTORY", BrowserLocale())));
                    }

                    // Rejects a path that contains any character from invalidFilePathChars. This
                    // message is built from a fixed English format string rather than a localized
                    // one.
                    if (!string.IsNullOrEmpty(rdir) && rdir.IndexOfAny(invalidFilePathChars) != -1)
                    {
                        return GenerateJsonResultError(
                            string.Format("Please enter a valid path for \"{0}\".  Do not use any illegal characters ( */<>?| ).",
                                LocalizeManager.Localize.LocalizeString("IDS_RECORDING_DIRECTORY", BrowserLocale())));
                    }

                    // The upper bound comes from the gateway's ConfigFilePathMaxLength, so the
                    // allowed length follows the gateway and not this form. For example, with a
                    // limit of 260 a 261-character path is rejected and a 260-character one
                    // passes.
                    if (rdir.Length > gwSettings.ConfigFilePathMaxLength)
                    {
                        return GenerateJsonResultError(
                                string.Format(LocalizeManager.Localize.LocalizeString("IDS_FMT_STRING_TOO_LONG", BrowserLocale()),
                                LocalizeManager.Localize.LocalizeString("IDS_RECORDING_DIRECTORY", BrowserLocale()),
                                gwSettings.ConfigFilePathMaxLength));
                    }

                    // validate min checkpoint bytes
                    int minCheckpointBytes = 0;
                    // A value that does not parse as an Int32 returns a JSON error right away. A
                    // value outside the gateway's range throws BrineLioException instead, and the
                    // general catch below turns it into a JSON error. The same pattern repeats for
                    // each numeric field.
                    if (!Int32.TryParse(txtMinCheckpointBytes, out minCheckpointBytes))
                    {
                        return GenerateJsonResultError(
                            string.Format(LocalizeManager.Localize.LocalizeString("IDS_FMT_NEED_NUMBER", BrowserLocale()),
                            LocalizeManager.Localize.LocalizeString("IDS_CHECKPOINT_MIN_BYTES", BrowserLocale())));
                    }
                    else if (minCheckpointBytes < gwSettings.MinCheckpointBytesMin || minCheckpointBytes > gwSettings.MinCheckpointBytesMax)
                    {
                        // Both bounds are inclusive. With a minimum of 0 and a maximum of 100, the
                        // value 100 passes and 101 throws. A value too large for Int32, such as
                        // "3000000000", already fails TryParse and gets the need-number error
                        // rather than this range error.
                        throw new BrineLioException(string.Format(localize.LocalizeString("IDS_FMT_OUT_OF_RANGE", BrowserLocale()),
                            localize.LocalizeString("IDS_CHECKPOINT_MIN_BYTES", BrowserLocale()), 
                            gwSettings.MinCheckpointBytesMin, gwSettings.MinCheckpointBytesMax));
                    }

                    // validate checkpoint bytes
                    int checkpointBytes = 0;
                    if (!Int32.TryParse(txtCheckpointBytes, out checkpointBytes))
                    {
                        return GenerateJsonResultError(
                            string.Format(LocalizeManager.Localize.LocalizeString("IDS_FMT_NEED_NUMBER", BrowserLocale()),
                            LocalizeManager.Localize.LocalizeString("IDS_CHECKPOINT_BYTES", BrowserLocale())));
                    }
                    else if (checkpointBytes < gwSettings.CheckpointBytesMin || checkpointBytes > gwSettings.CheckpointBytesMax)
                    {
                        throw new BrineLioException(string.Format(localize.LocalizeString("IDS_FMT_OUT_OF_RANGE", BrowserLocale()),
                            localize.LocalizeString("IDS_CHECKPOINT_BYTES", BrowserLocale()),
                            gwSettings.CheckpointBytesMin, gwSettings.CheckpointBytesMax));
                    }

                    // validate checkpoint seconds
                    int checkpointSeconds = 0;
                    // Each field is parsed as a whole Int32, so a decimal such as "1.5" fails
                    // TryParse and returns the need-number error for that field.
                    if (!Int32.TryParse(txtCheckpointSeconds, out checkpointSeconds))
                    {
                        return GenerateJsonResultError(
                            string.Format(LocalizeManager.Localize.LocalizeString("IDS_FMT_NEED_NUMBER", BrowserLocale()),
                            LocalizeManager.Localize.LocalizeString("IDS_CHECKPOINT_SECONDS", BrowserLocale())));
                    }
                    else if (checkpointSeconds < gwSettings.CheckpointSecondsMin || checkpointSeconds > gwSettings.CheckpointSecondsMax)
                    {
                        throw new BrineLioException(string.Format(localize.LocalizeString("IDS_FMT_OUT_OF_RANGE", BrowserLocale()),
                            localize.LocalizeString("IDS_CHECKPOINT_SECONDS", BrowserLocale()),
                            gwSettings.CheckpointSecondsMin, gwSettings.CheckpointSecondsMax));
                    }

                    // validate max size
                    int maxSize = 0;
                    // Each numeric field is checked only against its own gateway-supplied bounds
                    // and is never compared with any other field.
                    if (!Int32.TryParse(txtMaxRecordedSessionSize, out maxSize))
                    {
                        return GenerateJsonResultError(
                            string.Format(LocalizeManager.Localize.LocalizeString("IDS_FMT_NEED_NUMBER", BrowserLocale()),
                            LocalizeManager.Localize.LocalizeString("IDS_MAX_RECORDED_SESSION_SIZE", BrowserLocale())));
                    }
                    else if (maxSize < gwSettings.MaxRecordedSessionSizeMin || maxSize > gwSettings.MaxRecordedSessionSizeMax)
                    {
                        throw new BrineLioException(string.Format(localize.LocalizeString("IDS_FMT_OUT_OF_RANGE", BrowserLocale()),
                            localize.LocalizeString("IDS_MAX_RECORDED_SESSION_SIZE", BrowserLocale()),
                            gwSettings.MaxRecordedSessionSizeMin, gwSettings.MaxRecordedSessionSizeMax));
                    }

                    // validate max duration
                    int maxDuration = 0;
                    if (!Int32.TryParse(txtMaxRecordedSessionDuration, out maxDuration))
                    {
                        return GenerateJsonResultError(
                            string.Format(LocalizeManager.Localize.LocalizeString("IDS_FMT_NEED_NUMBER", BrowserLocale()),
                            LocalizeManager.Localize.LocalizeString("IDS_MAX_RECORDED_SESSION_DURATION", BrowserLocale())));
                    }
                    else if (maxDuration < gwSettings.MaxRecordedSessionDurationMin || maxDuration > gwSettings.MaxRecordedSessionDurationMax)
                    {
                        throw new BrineLioException(string.Format(localize.LocalizeString("IDS_FMT_OUT_OF_RANGE", BrowserLocale()),
                            localize.LocalizeString("IDS_MAX_RECORDED_SESSION_DURATION", BrowserLocale()),
                            gwSettings.MaxRecordedSessionDurationMin, gwSettings.MaxRecordedSessionDurationMax));
                    }

                    // These assignments run only after the path and all five numbers have passed,
                    // so a rejected request leaves the session object unchanged.
                    gwSettings.RecordingFileDirectory.Value = rdir;
                    gwSettings.MinCheckpointBytes.Value = minCheckpointBytes;
                    gwSettings.CheckpointBytes.Value = checkpointBytes;
                    gwSettings.CheckpointSeconds.Value = checkpointSeconds;
                    gwSettings.MaxRecordedSessionSize.Value = maxSize;
                    gwSettings.MaxRecordedSessionDuration.Value = maxDuration;
                    // Any value other than "0" counts as true, including null or an empty string
                    // when the field is absent from the post. Only "0" switches either option off.
                    gwSettings.OverrideHostScrCapSettings.Value = userScreenCaptureOverride != "0";
                    gwSettings.PreferUserModeScrCap.Value = userScreenCapturePreference != "0";

                    // Stores the updated object back in session before the apply call, so the
                    // stored object holds the new values when that call runs.
                    PrxContext.Current.HttpContext.Session["GATEWAYSETTINGS"] = gwSettings;
                    // The Recording group carries every recording field set above to the gateway.
                    ApplyGatewaySettings(SettingGroup.Recording);

                    // Reads the settings from session again after the apply call, so the check
                    // below compares against the object stored there now rather than the local
                    // copy. If the stored directory differs from the submitted one, the request
                    // reports an invalid path even though the apply call returned.
                    gwSettings = (ProxySetting)PrxContext.Current.HttpContext.Session["GatewaySettings"];

                    // verify the recorded status
                    if (gwSettings.RecordingFileDirectory.Value != rdir)
                        return GenerateJsonResultError(
                            String.Format("Please enter a valid path for \"{0}\".",
                                LocalizeManager.Localize.LocalizeString("IDS_RECORDING_DIRECTORY", BrowserLocale())));

                    // all is well return success
                    return JsonEmptyResult();
                }
                // Reached only when CheckInitialization(true) returns false. The reason is kept in
                // LogOffRedirectError and is also sent in the logoff JSON.
                LogManager.PrxLog.WriteWarning("ConfigurationController::UpdateRecordingSettings::GatewayDisconnect");
                LogOffRedirectError = CheckInitializationFailedError();
                return GenerateJsonResultLogoff(CheckInitializationFailedError());
            }
            catch (InvalidSessionStartException)
            {
                // This catch comes before the general one, so a session-start failure produces a
                // logoff response with SERVERSESSIONERROR instead of an ordinary error.
                LogManager.PrxLog.WriteWarning("ConfigurationController::UpdateRecordingSettings::InvalidSessionStart");
                LogOffRedirectError = SERVERSESSIONERROR;
                return GenerateJsonResultLogoff(SERVERSESSIONERROR);
            }
            catch (Exception exc)
            {
                // Catches the BrineLioException range errors thrown above as well as any other
                // failure, including one raised by ApplyGatewaySettings. GenerateJsonResult builds
                // the error response from the exception.
                LogManager.PrxLog.WriteWarning("ConfigurationController::UpdateRecordingSettings");
                LogManager.PrxLog.WriteException(exc);
                return GenerateJsonResult(exc);
            }
        }

        /// <summary>
        /// Renders the auto-recording dialog with the session settings as its model. When the
        /// connection check fails or the session start is invalid, it renders the error partial in
        /// logoff mode instead.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult AutoRecordingSettingsPopup()
        {
            try
            {
                if (CheckInitialization(true))
                {
                    ProxySetting gwSettings = (ProxySetting)PrxContext.Current.HttpContext.Session["GatewaySettings"];
                    return PartialView("~/Views/Controls/Settings/AutoRecordingSettings.ascx", gwSettings);
                }
                LogManager.PrxLog.WriteWarning("ConfigurationController::GeneralSettingsPopup::RecordingSettingsPopup");
                LogOffRedirectError = CheckInitializationFailedError();
                // The logoff view mode and a null exception make the error partial show the
                // connection message rather than exception details.
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData()
                {
                    ExceptionToReport = null,
                    ViewMode = "logoff",
                    Message = CheckInitializationFailedError()
                });
            }
            catch (InvalidSessionStartException)
            {
                LogManager.PrxLog.WriteWarning("ConfigurationController::GeneralSettingsPopup::RecordingSettingsPopup");
                LogOffRedirectError = SERVERSESSIONERROR;
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData()
                {
                    ExceptionToReport = null,
                    ViewMode = "logoff",
                    Message = SERVERSESSIONERROR
                });
            }
            catch (Exception exc)
            {
                LogManager.PrxLog.WriteWarning("ConfigurationController::RecordingSettingsPopup");
                LogManager.PrxLog.WriteException(exc);
                // Unlike the two logoff paths, this error partial receives the exception and no
                // ViewMode.
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData()
                {
                    ExceptionToReport = exc
                });
            }
        }

        /// <summary>
        /// Grid data source for the auto-recording user list. It performs no connection check and
        /// returns the session collection as it stands, with no paging or filtering applied. A
        /// missing session entry causes an exception that is returned as a content result.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult GetAutoRecordingUsers()
        {
            try
            {
                ProxySetting gwSettings = (ProxySetting)PrxContext.Current.HttpContext.Session["GatewaySettings"];

                DataSourceResult result = new DataSourceResult()
                {
                    Data = gwSettings.AutoRecordingUsers.Value
                };

                return Json(result, JsonRequestBehavior.AllowGet);
            }
            catch (Exception e)
            {
                LogManager.PrxLog.WriteWarning("ConfigurationController::GetAutoRecordingUsers");
                LogManager.PrxLog.WriteException(e);
                return GenerateContentResult(e);
            }
        }


        /// <summary>
        /// Builds the model for the add-user dialog as an allow entry for user accounts. The domain
        /// list and the current domain are taken from the session directory searcher.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult AddNewAutoRecordingAcePopup()
        {
            try
            {
                if (CheckInitialization(true))
                {
                    // GetSessionDirectorySearcher is called only after the connection check has
                    // succeeded.
                    SessionDirectorySearcher sessionSearcher = GetSessionDirectorySearcher();

                    NewAce autoRecordingUser = new NewAce();
                    autoRecordingUser.AceType = AceType.AccessAllowed;
                    autoRecordingUser.SearchDomains = sessionSearcher.SearchAccountDomains;
                    autoRecordingUser.GatewayDomain = sessionSearcher.CurrentDomainName;
                    autoRecordingUser.ObjectType = ProxyAccountType.User;
                    autoRecordingUser.DisplayAce = true;
                    autoRecordingUser.PrefixForUniqueId = string.Empty;

                    return PartialView("~/Views/Controls/Security/AddNewAutoRecordingUser.ascx", autoRecordingUser);
                }
                LogManager.PrxLog.WriteWarning("ConfigurationController::AddNewAutoRecordingAcePopup::GatewayDisconnect");
                LogOffRedirectError = CheckInitializationFailedError();
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData()
                {
                    ExceptionToReport = null,
                    ViewMode = "logoff",
                    Message = CheckInitializationFailedError()
                });
            }
            catch (InvalidSessionStartException)
            {
                LogManager.PrxLog.WriteWarning("ConfigurationController::AddNewAutoRecordingAcePopup::InvalidSessionStart");
                LogOffRedirectError = SERVERSESSIONERROR;
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData()
                {
                    ExceptionToReport = null,
                    ViewMode = "logoff",
                    Message = SERVERSESSIONERROR
                });
            }
            catch (Exception exc)
            {
                LogManager.PrxLog.WriteWarning("ConfigurationController::AddNewAutoRecordingAcePopup");
                LogManager.PrxLog.WriteException(exc);
                // This failure path passes a fixed message to the error partial along with the
                // exception.
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData()
                {
                    ExceptionToReport = exc,
                    Message = "Error initializing add new permission dialogue. "
                });
            }
        }

        /// <summary>
        /// Adds one account to the session copy of the auto-recording list. If an account with the
        /// same AccountId is already in the list, the request changes nothing and still returns
        /// success.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult AddAutoRecordingUser(string accountId, ProxyAccountType accountType, 
            string accountName, string displayName, string emailAddress, string accountAuthority)
        {
            try
            {
                // The text fields are decoded before storage. accountId and accountType are stored
                // exactly as received.
                accountName = ProxyUtils.DecodeInput(accountName);
                displayName = ProxyUtils.DecodeInput(displayName);
                emailAddress = ProxyUtils.DecodeInput(emailAddress);
                accountAuthority = ProxyUtils.DecodeInput(accountAuthority);

                ProxySetting gwSettings = (ProxySetting)PrxContext.Current.HttpContext.Session["GatewaySettings"];
                ProxyAccountCollection autoRecordingUsers = gwSettings.AutoRecordingUsers.Value;

                // Matching uses string Equals on AccountId, which is case-sensitive: two ids that
                // differ only in letter case count as different accounts. Decoding does not affect
                // this check because accountId is not decoded.
                ProxyAccount autoRecordingUser =
                    autoRecordingUsers.Where(u => u.AccountId.Equals(accountId)).FirstOrDefault();

                if (autoRecordingUser == null)
                {
                    // AccountImage is "windows-user" for ProxyAccountType.User and "windows-group"
                    // for every other account type.
                    autoRecordingUsers.Add(
                        new ProxyAccount()
                        {
                            AccountName = accountName,
                            DisplayName = displayName,
                            EmailAddress = emailAddress,
                            AccountAuthority = accountAuthority,
                            AccountId = accountId,
                            AccountType = accountType,
                            AccountImage = (accountType == ProxyAccountType.User) ? "windows-user" : "windows-group"
                        });

                    // Flags the collection as modified and stores the object back in session.
                    // Nothing is sent to the gateway here.
                    gwSettings.AutoRecordingUsers.DataState = DataState.Modify;
                    gwSettings.AutoRecordingUsers.Value = autoRecordingUsers;
                    PrxContext.Current.HttpContext.Session["GatewaySettings"] = gwSettings;
                }

                return JsonEmptyResult();

            }
            catch (Exception exc)
            {
                LogManager.PrxLog.WriteWarning("ConfigurationController::AddGatewayAce");
                LogManager.PrxLog.WriteException(exc);
                return GenerateJsonResult(exc);
            }
        }


        /// <summary>
        /// Removes the account whose AccountId matches exactly. An unknown id changes nothing and
        /// still returns success. Only the first match is removed, so if the list held two entries
        /// with the same id, one of them would remain.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult RemoveAutoRecordingUser(string accountId)
        {
            try
            {
                ProxySetting gwSettings = (ProxySetting)PrxContext.Current.HttpContext.Session["GatewaySettings"];
                ProxyAccountCollection autoRecordingUsers = gwSettings.AutoRecordingUsers.Value;

                ProxyAccount autoRecordingUser = autoRecordingUsers.Where(u => u.AccountId.Equals(accountId)).FirstOrDefault();

                if (autoRecordingUser != null)
                {
                    autoRecordingUsers.Remove(autoRecordingUser);
                    // As in AddAutoRecordingUser, the collection is flagged Modify and the session
                    // object is stored back without any apply call.
                    gwSettings.AutoRecordingUsers.DataState = DataState.Modify;
                    gwSettings.AutoRecordingUsers.Value = autoRecordingUsers;
                    PrxContext.Current.HttpContext.Session["GatewaySettings"] = gwSettings;
                }

                return JsonEmptyResult();

            }
            catch (Exception exc)
            {
                LogManager.PrxLog.WriteWarning("ConfigurationController::AddGatewayAce");
                LogManager.PrxLog.WriteException(exc);
                return GenerateJsonResult(exc);
            }
        }


        /// <summary>
        /// Saves the auto-recording switch and, when it is on, the chosen groups, then applies the
        /// AutoRecording setting group. With the switch off, or with an empty selectedGroups,
        /// AutoRecordingGroups keeps its previous value.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult UpdateAutoRecordingSettings(bool cbAutoRecording, string selectedGroups)
        {
            try
            {
                // verify the gateway connection is active
                if (CheckInitialization(true))
                {
                    ProxySetting gwSettings = (ProxySetting)PrxContext.Current.HttpContext.Session["GatewaySettings"];

                    gwSettings.AutoRecordingEnabled.Value = cbAutoRecording;

                    if(cbAutoRecording && ! string.IsNullOrEmpty(selectedGroups))
                    {
                        StringBuilder selectIds= new StringBuilder();
                        // Each comma-separated entry must parse as a Guid. A malformed entry, or
                        // the empty entry that a trailing comma creates, throws FormatException.
                        // The general catch then returns a JSON error, and neither the session
                        // store nor the apply call is reached.
                        string[] ids = selectedGroups.Split(',');
                        foreach (string id in ids)
                        {
                            Guid guid = Guid.Parse(id);

                            selectIds.Append((selectIds.Length > 0) ? "," : string.Empty);
                            // Format "B" writes the Guid in braces with hyphens, and ToUpper makes
                            // the hex digits upper case, so any accepted input form is stored in
                            // one uniform form. Entries are joined with commas, and no separator
                            // is written before the first entry.
                            selectIds.Append(guid.ToString("B").ToUpper());
                        }

                        gwSettings.AutoRecordingGroups.Value = selectIds.ToString();
                    }

                    PrxContext.Current.HttpContext.Session["GatewaySettings"] = gwSettings;
                    // Applies only the AutoRecording group. The recording fields saved by
                    // UpdateRecordingSettings go to the gateway under SettingGroup.Recording
                    // instead.
                    ApplyGatewaySettings(SettingGroup.AutoRecording);

                    // all is well return success
                    return JsonEmptyResult();
                }

                LogManager.PrxLog.WriteWarning("ConfigurationController::UpdateAutoRecordingSettings::GatewayDisconnect");
                LogOffRedirectError = CheckInitializationFailedError();
                return GenerateJsonResultLogoff(CheckInitializationFailedError());
            }
            catch (InvalidSessionStartException)
            {
                LogManager.PrxLog.WriteWarning("ConfigurationController::UpdateAutoRecordingSettings::InvalidSessionStart");
                LogOffRedirectError = SERVERSESSIONERROR;
                return GenerateJsonResultLogoff(SERVERSESSIONERROR);
            }
            catch (Exception exc)
            {
                LogManager.PrxLog.WriteWarning("ConfigurationController::UpdateAutoRecordingSettings");
                LogManager.PrxLog.WriteException(exc);
                return GenerateJsonResult(exc);
            }
        }

        #endregion


        #region Host Grouping

        /// <summary>
        /// Renders the grouping-rules dialog. ViewData carries the count of normal-type user groups
        /// and the CSS classes that disable buttons. The group button is disabled when there are no
        /// normal groups, and the AD-group button when no search domain is Active Directory. Hosted
        /// operation mode disables both, overriding the earlier checks.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult HostGroupingRulesPopup()
        {
            try
            {
                if (CheckInitialization(true))
                {
                    ProxySetting gwSettings = (ProxySetting)PrxContext.Current.HttpContext.Session["GatewaySettings"];
                    var groups = SessionUserGroupRepository.GetUserGroups(this.ProxyTokenId, this.IsGWAAccessAllowed);

                    ViewData["NoGroupsMessage"] = LocalizeManager.Localize.LocalizeString("IDS_NOGROUPS", BrowserLocale());
                    ViewData["GroupsCount"] = groups.Where(p => p.IsGroupTypeNormal).Count();
                    ViewData["DisabledButton"] = (groups.Where(p => p.IsGroupTypeNormal).Count() == 0) ? "k-state-disabled" : "";
                    ViewData["ADGroupButtonDisabled"] = string.Empty;

                    SessionDirectorySearcher sessionSearcher = GetSessionDirectorySearcher();
                    DomainInfoCollection activeDirectoryDomains = new DomainInfoCollection();
                    // Only computer-search domains flagged IsActiveDirectory count toward enabling
                    // the AD-group button.
                    activeDirectoryDomains.AddRange(sessionSearcher.SearchComputerDomains.Where(p => p.IsActiveDirectory));
                    if (activeDirectoryDomains.Count() == 0)
                    {
                        ViewData["ADGroupButtonDisabled"] = "k-state-disabled";
                    }

                    // Runs after the other checks, so hosted mode disables both buttons whatever
                    // the group and domain counts are.
                    if (IsOperationModeHosted)
                    {
                        ViewData["DisabledButton"] = "k-state-disabled";
                        ViewData["ADGroupButtonDisabled"] = "k-state-disabled";
                    }

                    return PartialView("~/Views/Controls/Settings/GroupingRules.ascx", gwSettings);
                }
                LogManager.PrxLog.WriteWarning("ConfigurationController::HostGroupingRulesPopup::GatewayDisconnect");
                LogOffRedirectError = CheckInitializationFailedError();
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData()
                {
                    ExceptionToReport = null,
                    ViewMode = "logoff",
                    Message = CheckInitializationFailedError()
                });
            }
            catch (InvalidSessionStartException)
            {
                LogManager.PrxLog.WriteWarning("ConfigurationController::HostGroupingRulesPopup::InvalidSessionStart");
                LogOffRedirectError = SERVERSESSIONERROR;
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData()
                {
                    ExceptionToReport = null,
                    ViewMode = "logoff",
                    Message = SERVERSESSIONERROR
                });
            }
            catch (Exception exc)
            {
                LogManager.PrxLog.WriteWarning("ConfigurationController::HostGroupingRulesPopup");
                LogManager.PrxLog.WriteException(exc);
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData()
                {
                    ExceptionToReport = exc
                });
            }
        }

        /// <summary>
        /// Grid data source for grouping rules. Rules marked DataState.Delete are always left out,
        /// because removing a saved rule only flags it. A ruleType of "1" to "4" narrows the list
        /// to Group, HostPool, LoadBalance or AD_Group rules. Null, empty or any other value
        /// returns every rule not marked for deletion.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult GetHostGroupingRules(string ruleType)
        {
            try
            {
                ProxySetting gwSettings = (ProxySetting)PrxContext.Current.HttpContext.Session["GatewaySettings"];
                // The Where query is deferred. It runs when the JSON result is serialized and
                // reads the session collection at that moment.
                var rules = gwSettings.HostGroupingRules.Value.Where(p => p.DataState != DataState.Delete);
                if (!string.IsNullOrEmpty(ruleType))
                {
                    if (ruleType.Equals("1"))
                    {
                        rules = gwSettings.HostGroupingRules.Value.Where(p => (p.DataState != DataState.Delete) && p.RuleType == HostGroupingRuleType.Group);
                    }
                    else if (ruleType.Equals("2"))
                    {
                        rules = gwSettings.HostGroupingRules.Value.Where(p => (p.DataState != DataState.Delete) && p.RuleType == HostGroupingRuleType.HostPool);
                    }
                    else if (ruleType.Equals("3"))
                    {
                        rules = gwSettings.HostGroupingRules.Value.Where(p => (p.DataState != DataState.Delete) && p.RuleType == HostGroupingRuleType.LoadBalance);
                    }
                    else if (ruleType.Equals("4"))
                    {
                        rules = gwSettings.HostGroupingRules.Value.Where(p => (p.DataState != DataState.Delete) && p.RuleType == HostGroupingRuleType.AD_Group);
                    }
                }
                DataSourceResult result = new DataSourceResult()
                {
                    Data = rules,
                };

                return Json(result, JsonRequestBehavior.AllowGet);
            }
            catch (Exception e)
            {
                LogManager.PrxLog.WriteWarning("ConfigurationController::GetHostGroupingRules");
                LogManager.PrxLog.WriteException(e);
                return GenerateContentResult(e);
            }
        }

        /// <summary>
        /// Removes a grouping rule by Key. A rule still in the Add state is taken out of the
        /// collection. Any other rule stays in the collection and is marked Delete, so
        /// GetHostGroupingRules hides it. An unknown key changes no rule, but the display is still
        /// cleared, the settings stored back and success returned.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult RemoveHostGroupingRule(string key)
        {
            try
            {
                ProxySetting gwSettings = (ProxySetting)PrxContext.Current.HttpContext.Session["GATEWAYSETTINGS"];

                HostGroupingRule rule = gwSettings.HostGroupingRules.Value.Where(p => p.Key == key).FirstOrDefault();

                if (rule != null)
                {
                    // Only rules in the Add state leave the collection at once; every other state,
                    // including Modify, is changed to Delete instead.
                    if (rule.DataState == DataState.Add)
                    {
                        gwSettings.HostGroupingRules.Value.Remove(rule);
                    }
                    else
                    {
                        rule.DataState = DataState.Delete;
                    }
                }
                gwSettings.ClearDisplay();
                // Stores the object back in session even when no rule matched the key.
                PrxContext.Current.HttpContext.Session["GATEWAYSETTINGS"] = gwSettings;
                return JsonEmptyResult();
            }
            catch (Exception e)
            {
                LogManager.PrxLog.WriteWarning("ConfigurationController::RemoveHostGroupingRule");
                LogManager.PrxLog.WriteException(e);
                return GenerateJsonResult(e);
            }
        }
        #endregion
    }
}
