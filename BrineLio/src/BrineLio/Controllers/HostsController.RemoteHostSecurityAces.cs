/*
 * Serves the remote-host security editor: a popup that lists accounts, checkbox lists of general
 * and specific rights, and actions that add, remove, apply or cancel access entries. The state is
 * kept in the session. The editable descriptor lives in HostSetting.RemoteHostSecurity under the
 * "HOSTSETTINGS" key and is fetched from the host on first use by the popup, add or remove
 * actions. The popup also stores the selected account's view under "PROXYREMOTEHOSTSECURITY",
 * which the checkbox action reads, so the popup must run first. Apply writes the descriptor to the
 * host, and cancel clears both so the next call re-fetches.
 */
#region General Imports
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;

#endregion

using Proxy.Common;
using Proxy.Common.Enums;
using static Proxy.Common.Resources.LocalizeManager;
using Proxy.Common.Utils;
using Proxy.Entity;
using static BrineLio.Core.LogManager;
using Proxy.Entity.Security;
using Proxy.Entity.Web;
using BrineLio.Core;
using BrineLio.Helpers;
using BrineLio.Models;
using BrineLio.Models.Misc;

using System.Security.AccessControl;

namespace BrineLio.Controllers
{
    public partial class HostsController : RefactorController
    {
       
       
        /// <summary>
        /// Opens the access-entry popup for one account. It validates the identifiers, loads or
        /// reuses the session descriptor, derives the account's view from it and renders that view.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult RemoteHostSecurityACEPopup(string uniqueId, string hostKey, ProxyAccountType accountType, bool readOnly)
        {
            try
            {
                // An empty uniqueId skips validation; only a non-empty value that fails the "hst"
                // pattern check is rejected. The rejection sets LogOffRedirectError and shows the
                // error popup in "logoff" mode rather than a plain error.
                if (!string.IsNullOrEmpty(uniqueId) && !ProxyUtils.ValidateUniqueId(uniqueId, "hst"))
                {
                    LogManager.PrxLog.WriteWarning("HostsController::RemoteHostSecurityACEPopup - Invalid uniqueId:{0} value passed.", uniqueId);
                    LogOffRedirectError = UNEXPECTEDERROR;
                    return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = UNEXPECTEDERROR });
                }

                // The same rule applies to hostKey: empty passes, and a non-empty value must match
                // the key pattern or the user is sent to the logoff error.
                if (!string.IsNullOrEmpty(hostKey) && !ProxyUtils.ValidateKeyPattern(hostKey))
                {
                    LogManager.PrxLog.WriteWarning("HostsController::RemoteHostSecurityACEPopup - Invalid hostKey:{0} value passed.", hostKey);
                    LogOffRedirectError = UNEXPECTEDERROR;
                    return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = UNEXPECTEDERROR });
                }

                // Without a live host connection nothing is read from session or host, and the
                // no-connection message is shown instead.
                if (HostConnectionActive())
                {
                   LogManager.PrxLog.WriteInfo("GetRemoteHostSecurity BEGIN uniqueId: " + uniqueId);
                   /*
                    * GetRemoteHostPermission returns the access to use the HostSecurity section and 
                    * GetRemoteHostSecurity returns the permissions data for all three.
                    */

                    ProxyRemoteHostSecurity permission = HostContext.HostSecurityManager.GetRemoteHostPermission();
                    // The three READ_DAC checks are passed to GetRemoteHostSecurity with the
                    // browser locale when the descriptor has to be fetched.
                    bool hostAdminReadAccess = HostContext.HostSecurityManager.CheckPermission(READ_DAC, permission.HostAdminRights);
                    bool hostSettingReadAccess = HostContext.HostSecurityManager.CheckPermission(READ_DAC, permission.HostSettingsRights);
                    bool hostServiceReadAccess = HostContext.HostSecurityManager.CheckPermission(READ_DAC, permission.HostServiceRights);

                    // The descriptor is cached on the session's HostSetting. Edits made by the add
                    // and remove actions live only here until apply writes them, so a non-null
                    // value is reused rather than re-read.
                    HostSetting hostSetting = (HostSetting)PrxContext.Current.HttpContext.Session["HOSTSETTINGS"];
                    if (hostSetting.RemoteHostSecurity == null)
                    {
                        hostSetting.RemoteHostSecurity = HostContext.HostSecurityManager.GetRemoteHostSecurity(BrowserLocale(), hostServiceReadAccess, hostSettingReadAccess, hostAdminReadAccess);
                        PrxContext.Current.HttpContext.Session["HOSTSETTINGS"] = hostSetting;
                    }
                    RemoteHostSecurity securityDescriptor = hostSetting.RemoteHostSecurity;
                    // The account's view is built from the shared descriptor using hostKey,
                    // uniqueId and accountType.
                    ProxyRemoteHostSecurity prhs = RemoteHstSecurityByUniqueId(securityDescriptor, hostKey, uniqueId, accountType);
                    // The client's readOnly flag is stored on the view. RemoteHostACECheckboxes
                    // later ORs it with a missing WRITE_DAC to make its checkboxes read-only.
                    prhs.IsReadOnly = readOnly;
                    // Both session keys are set here, and RemoteHostACECheckboxes reads
                    // "PROXYREMOTEHOSTSECURITY" for its rights lists.
                    PrxContext.Current.HttpContext.Session["PROXYREMOTEHOSTSECURITY"] = prhs;
                    PrxContext.Current.HttpContext.Session["REMOTEHOSTSECURITY"] = securityDescriptor;
                    LogManager.PrxLog.WriteInfo("GetRemoteHostSecurity END uniqueId: " + uniqueId);
                    return PartialView("~/Views/Controls/Security/RemoteHostSecurityACE.ascx", prhs);
                }
                else
                {
                    LogManager.PrxLog.WriteWarning("HostsController::RemoteHostSecurityACEPopup::HostDisconnect");
                    return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, Message = NoHostConnectionError() });
                }
            }
            catch (Exception updateexc)
            {
                // Any exception from validation, permission checks or the host fetch ends here and
                // is shown in the error popup with the exception attached.
                LogManager.PrxLog.WriteWarning("HostsController::RemoteHostSecurityACEPopup");
                LogManager.PrxLog.WriteException(updateexc);
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = updateexc });
            }

        }

        /// <summary>
        /// Returns the checkbox items for one security section of the account opened in the popup,
        /// as JSON. A denial message is returned if the user cannot read that section.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult RemoteHostACECheckboxes(string target, int securableObject, string id)
        {
            if (HostConnectionActive())
            {
                ProxyRemoteHostSecurity permission = RemoteHostAccess();
                // securableObject arrives as an integer and is cast to the enum. A value matching
                // none of the three cases leaves hasReadAccess false and yields the
                // permission-denied result.
                ProxySecurityType securable = (ProxySecurityType)securableObject;
                bool hasReadAccess = false;
                bool hasWrite = false;
                AccessRightCollecton specificRights = null;
                AccessRightCollecton generalRights = null;
                // This is the account view stored by RemoteHostSecurityACEPopup. It is
                // dereferenced only inside a case whose READ_DAC check passed.
                ProxyRemoteHostSecurity prhx = (ProxyRemoteHostSecurity)PrxContext.Current.HttpContext.Session["PROXYREMOTEHOSTSECURITY"];
                switch (securable)
                {
                    case ProxySecurityType.HostService:
                        // The assignment inside the condition both records read access and gates
                        // the branch. Write access and the rights lists are taken only when
                        // reading is allowed.
                        if (hasReadAccess = HostContext.HostSecurityManager.CheckPermission(READ_DAC, permission.HostServiceRights))
                        {
                            hasWrite = HostContext.HostSecurityManager.CheckPermission(WRITE_DAC, permission.HostServiceRights);
                            specificRights = prhx.HostServiceRights.SpecificRights;
                            generalRights = prhx.HostServiceRights.GeneralRights;
                        }
                        break;
                    case ProxySecurityType.HostAdmin:
                        if (hasReadAccess = HostContext.HostSecurityManager.CheckPermission(READ_DAC, permission.HostAdminRights))
                        {
                            hasWrite = HostContext.HostSecurityManager.CheckPermission(WRITE_DAC, permission.HostAdminRights);
                            specificRights = prhx.HostAdminRights.SpecificRights;
                            generalRights = prhx.HostAdminRights.GeneralRights;
                        }
                        break;

                    case ProxySecurityType.HostSetting:
                        if (hasReadAccess = HostContext.HostSecurityManager.CheckPermission(READ_DAC, permission.HostSettingsRights))
                        {
                            hasWrite = HostContext.HostSecurityManager.CheckPermission(WRITE_DAC, permission.HostSettingsRights);
                            specificRights = prhx.HostSettingsRights.SpecificRights;
                            generalRights = prhx.HostSettingsRights.GeneralRights;
                        }
                        break;
                }
                // Read access is checked before the null test below, so a denied section returns
                // the denial text rather than an empty JSON result.
                if (!hasReadAccess)
                {
                    return GenerateContentResult(IDS_PERM_DENIED);
                }

                if (specificRights != null && generalRights != null)
                {
                    AceItemModelCollection items = null;
                    // target selects the list. "general" with no id returns the top-level general
                    // rights. "general" with an id returns the dependent rights of one general
                    // right. "specific" returns the specific rights.
                    if (target == "general")
                    {
                        if (string.IsNullOrEmpty(id))
                        {

                            // The items are read-only when the user lacks WRITE_DAC on this
                            // section or the popup was opened read-only. For example, WRITE_DAC
                            // granted with IsReadOnly true still gives read-only items.
                            items = PopulateGeneralRights2(generalRights, !hasWrite || prhx.IsReadOnly);
                        }
                        else
                        {
                            int val = 0;
                            // id is the BitMask of a general right. For example, id "4" selects
                            // the general right whose BitMask equals 4 and returns its dependent
                            // rights. First() requires such a right to exist, and a non-numeric id
                            // leaves items unset.
                            if (Int32.TryParse(id, out val))
                            {
                                items = PopulateDependentRights2(generalRights.Where(p => p.BitMask == val).First().DependentRights);
                            }
                        }
                    }
                    else if (target == "specific")
                    {
                        items = PopulateSpecificRights2(specificRights, !hasWrite || prhx.IsReadOnly);
                    }
                    return Json(items.AsEnumerable(), JsonRequestBehavior.AllowGet);
                }
                else
                {
                    // If no rights lists were gathered, an empty JSON result is returned instead
                    // of a list.
                    return JsonEmptyResult();
                }
            }
            else
            {
                // With no host connection the failure comes back as a JSON error, not a view,
                // because callers of this action expect JSON.
                LogManager.PrxLog.WriteWarning("HostsController::RemoteHostACECheckboxes::HostDisconnect");
                return GenerateJsonResultError(NoHostConnectionError());
            }
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ApplyRemoteHostSecurity()
        {
            // The pending descriptor is written to the host; the cancel then drops it, so the
            // list is read from the host again.
            try
            {
                // If the write throws, the cancel below is skipped. The pending descriptor then
                // stays in the session, and the exception is returned as JSON.
                WriteRemoteHostSecurity((HostSetting)PrxContext.Current.HttpContext.Session["HOSTSETTINGS"]);
                return CancelRemoteHostSecurity();
            }
            catch (Exception updateexc)
            {
                LogManager.PrxLog.WriteWarning("HostsController::ApplyRemoteHostSecurity");
                LogManager.PrxLog.WriteException(updateexc);
                return GenerateJsonResult(updateexc);
            }
        }


        /// <summary>
        /// Discards pending edits. Clearing RemoteHostSecurity makes the next popup, add or remove
        /// call fetch the descriptor from the host again.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult CancelRemoteHostSecurity()
        {
            try
            {
                HostSetting hostSetting = (HostSetting)PrxContext.Current.HttpContext.Session["HOSTSETTINGS"];
                // The HostSetting is written back to the session only when there was a cached
                // descriptor to clear.
                if (hostSetting.RemoteHostSecurity != null)
                {
                    hostSetting.RemoteHostSecurity = null;
                    PrxContext.Current.HttpContext.Session["HOSTSETTINGS"] = hostSetting;

                }
                // Dropping the account view means RemoteHostACECheckboxes has no popup state until
                // the popup is opened again.
                PrxContext.Current.HttpContext.Session["PROXYREMOTEHOSTSECURITY"] = null;
                return JsonEmptyResult();
            }
            catch (Exception updateexc)
            {
                LogManager.PrxLog.WriteWarning("HostsController::CancelRemoteHostSecurity");
                LogManager.PrxLog.WriteException(updateexc);
                return GenerateJsonResult(updateexc);
            }

        }

        /// <summary>
        /// Adds one account to the pending descriptor, giving it a new entry in every section the
        /// user may edit. Nothing is written to the host until apply.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult AddRemoteHostACE(string targetId, string accountId, string aceType, ProxyAccountType accountType, string accountName)
        {
            try
            {
                // accountName is decoded before it is used both in duplicate messages and as the
                // new entries' name.
                accountName = ProxyUtils.DecodeInput(accountName);
                ProxyRemoteHostSecurity permission = HostContext.HostSecurityManager.GetRemoteHostPermission();
                bool hostAdminReadAccess = HostContext.HostSecurityManager.CheckPermission(READ_DAC, permission.HostAdminRights);
                bool hostSettingReadAccess = HostContext.HostSecurityManager.CheckPermission(READ_DAC, permission.HostSettingsRights);
                bool hostServiceReadAccess = HostContext.HostSecurityManager.CheckPermission(READ_DAC, permission.HostServiceRights);

                HostSetting hostSetting = (HostSetting)PrxContext.Current.HttpContext.Session["HOSTSETTINGS"];
                // Same lazy fetch as the popup, so an add works even if the descriptor was cleared
                // by a cancel.
                if (hostSetting.RemoteHostSecurity == null)
                {
                    hostSetting.RemoteHostSecurity = HostContext.HostSecurityManager.GetRemoteHostSecurity(BrowserLocale(), hostServiceReadAccess, hostSettingReadAccess, hostAdminReadAccess);
                    PrxContext.Current.HttpContext.Session["HOSTSETTINGS"] = hostSetting;
                }
                RemoteHostSecurity securityDescriptor = hostSetting.RemoteHostSecurity;

                string uniqueId = accountId;
                // Allow is the default. Only the exact, case-sensitive text "Deny" gives
                // AccessDenied, so null, empty, "deny" or any unknown text produce an allow entry.
                AceType aet = AceType.AccessAllowed;
                if (!string.IsNullOrEmpty(aceType))
                {
                    if (aceType.Equals("Deny"))
                    {
                        aet = AceType.AccessDenied;
                    }
                    else if (aceType.Equals("Allow"))
                    {
                        aet = AceType.AccessAllowed;
                    }
                }
                // An account already present in any section is refused, checked in the order
                // service, admin, settings, and only the first match is reported. The Allow/Deny
                // word in the message comes from the requested type, not from the existing entry.
                var val = securityDescriptor.HostServiceRights.Where(p => p.UniqueIdWithACE == uniqueId).FirstOrDefault();
                if (val != null)
                {
                    return GenerateJsonResultError(string.Format(Localize.LocalizeString("HOST_SERVICE_PERMISSION_EXISTS",BrowserLocale()),accountName,(aet==AceType.AccessAllowed)?"Allow":"Deny"));
                }
                var val1 = securityDescriptor.HostAdminRights.Where(p => p.UniqueIdWithACE == uniqueId).FirstOrDefault();
                if (val1 != null)
                {
                    return GenerateJsonResultError(string.Format(Localize.LocalizeString("HOST_ADMIN_PERMISSION_EXISTS", BrowserLocale()), accountName, (aet == AceType.AccessAllowed) ? "Allow" : "Deny"));
                }

                var val2 = securityDescriptor.HostSettingsRights.Where(p => p.UniqueIdWithACE == uniqueId).FirstOrDefault();
                if (val2 != null)
                {
                    return GenerateJsonResultError(string.Format(Localize.LocalizeString("HOST_SETTING_PERMISSION_EXISTS", BrowserLocale()), accountName, (aet == AceType.AccessAllowed) ? "Allow" : "Deny"));
                }

                // Sections are added to independently. A section where the user lacks WRITE_DAC
                // gets no entry, and if none allow writing, the call still returns success with
                // nothing added.
                ProxyRemoteHostSecurity prhx = RemoteHostAccess();
                if (HostContext.HostSecurityManager.CheckPermission(WRITE_DAC, prhx.HostAdminRights))
                {
                    // Each new entry has an empty string for its fourth argument and
                    // PropagationType.None; ParseUniqueId converts the raw accountId.
                    securityDescriptor.HostAdminRights.Add(AddNewAce(ProxySecurityType.HostAdmin, accountName, ParseUniqueId(accountId), string.Empty, accountType, PropagationType.None, aet));
                }
                if (HostContext.HostSecurityManager.CheckPermission(WRITE_DAC, prhx.HostServiceRights))
                {
                    securityDescriptor.HostServiceRights.Add(AddNewAce(ProxySecurityType.HostService, accountName, ParseUniqueId(accountId), string.Empty, accountType, PropagationType.None, aet));
                }
                if (HostContext.HostSecurityManager.CheckPermission(WRITE_DAC, prhx.HostSettingsRights))
                {
                    securityDescriptor.HostSettingsRights.Add(AddNewAce(ProxySecurityType.HostSetting, accountName, ParseUniqueId(accountId), string.Empty, accountType, PropagationType.None, aet));
                }
                hostSetting.RemoteHostSecurity = securityDescriptor;
                // The updated descriptor is also stored under "REMOTEHOSTSECURITY", the key the
                // popup sets.
                PrxContext.Current.HttpContext.Session["REMOTEHOSTSECURITY"] = securityDescriptor;
                return JsonEmptyResult();
            }
            catch (Exception updateexc)
            {
                LogManager.PrxLog.WriteWarning("HostsController::AddRemoteHostAce");
                LogManager.PrxLog.WriteException(updateexc);
                return GenerateJsonResult(updateexc);
            }
        }

        /// <summary>
        /// Marks an account's entries for deletion in the pending descriptor. It refuses, by
        /// undoing its marks, if that would leave any section without an entry holding WRITE_DAC.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult RemoveRemoteHostAce(string val)
        {
            try
            {
                // The account id is the text after the first '~'. For example, "row~abc" gives
                // "abc". A value with no '~' throws, and the catch returns that error as JSON.
                string uniqueId = val.Split('~')[1];
                ProxyRemoteHostSecurity permission = RemoteHostAccess();
                bool hostAdminReadAccess = HostContext.HostSecurityManager.CheckPermission(READ_DAC, permission.HostAdminRights);
                bool hostSettingReadAccess = HostContext.HostSecurityManager.CheckPermission(READ_DAC, permission.HostSettingsRights);
                bool hostServiceReadAccess = HostContext.HostSecurityManager.CheckPermission(READ_DAC, permission.HostServiceRights);

                HostSetting hostSetting = (HostSetting)PrxContext.Current.HttpContext.Session["HOSTSETTINGS"];
                if (hostSetting.RemoteHostSecurity == null)
                {
                    hostSetting.RemoteHostSecurity = HostContext.HostSecurityManager.GetRemoteHostSecurity(BrowserLocale(), hostServiceReadAccess, hostSettingReadAccess, hostAdminReadAccess);
                    PrxContext.Current.HttpContext.Session["HOSTSETTINGS"] = hostSetting;
                }
                RemoteHostSecurity securityDescriptor = hostSetting.RemoteHostSecurity;
                bool hostAdminPermPresent = false;
                bool hostServicePermPresent = false;
                bool hostSettingPermPresent = false;
                DataState hostAdminOldState = DataState.UNKNOWN;
                DataState hostServiceOldState = DataState.UNKNOWN;
                DataState hostSettingOldState = DataState.UNKNOWN;
                // Entries are not removed but set to DELETE, and the old state is kept so the
                // change can be undone below. Only sections where the user holds WRITE_DAC are
                // touched.
                if (HostContext.HostSecurityManager.CheckPermission(WRITE_DAC, permission.HostAdminRights))
                {
                    if (securityDescriptor.HostAdminRights.Where(p => p.UniqueIdWithACE == uniqueId).FirstOrDefault() != null)
                    {
                        hostAdminOldState = securityDescriptor.HostAdminRights.Where(p => p.UniqueIdWithACE == uniqueId).FirstOrDefault().CurrentState;
                        securityDescriptor.HostAdminRights.Where(p => p.UniqueIdWithACE == uniqueId).FirstOrDefault().CurrentState = DataState.DELETE;
                        hostAdminPermPresent = true;
                    }

                }
                if (HostContext.HostSecurityManager.CheckPermission(WRITE_DAC, permission.HostServiceRights))
                {
                    if (securityDescriptor.HostServiceRights.Where(p => p.UniqueIdWithACE == uniqueId).FirstOrDefault() != null)
                    {
                        hostServiceOldState = securityDescriptor.HostServiceRights.Where(p => p.UniqueIdWithACE == uniqueId).FirstOrDefault().CurrentState;
                        securityDescriptor.HostServiceRights.Where(p => p.UniqueIdWithACE == uniqueId).FirstOrDefault().CurrentState = DataState.DELETE;
                        hostServicePermPresent = true;
                    }

                }

                if (HostContext.HostSecurityManager.CheckPermission(WRITE_DAC, permission.HostSettingsRights))
                {
                    if (securityDescriptor.HostSettingsRights.Where(p => p.UniqueIdWithACE == uniqueId).FirstOrDefault() != null)
                    {

                        hostSettingOldState = securityDescriptor.HostSettingsRights.Where(p => p.UniqueIdWithACE == uniqueId).FirstOrDefault().CurrentState;
                        securityDescriptor.HostSettingsRights.Where(p => p.UniqueIdWithACE == uniqueId).FirstOrDefault().CurrentState = DataState.DELETE;
                        hostSettingPermPresent = true;
                    }

                }
                // Check for a remaining ACE in each Security Container.
                bool containsValuesInEachSecurityContainer;
                // The rule: each of the three sections must keep at least one entry not marked
                // DELETE whose AccessMask contains every WRITE_DAC bit. For example, if the
                // removed account was the only HostAdmin entry with WRITE_DAC, that count drops to
                // 0 and the check fails.
                if (securityDescriptor.HostAdminRights.Where(p => p.CurrentState != DataState.DELETE && (p.AccessMask & WRITE_DAC) == WRITE_DAC).Count() > 0
                    && securityDescriptor.HostServiceRights.Where(p => p.CurrentState != DataState.DELETE && (p.AccessMask & WRITE_DAC) == WRITE_DAC).Count() > 0
                    && securityDescriptor.HostSettingsRights.Where(p => p.CurrentState != DataState.DELETE && (p.AccessMask & WRITE_DAC) == WRITE_DAC).Count() > 0)
                    containsValuesInEachSecurityContainer = true;
                else
                    containsValuesInEachSecurityContainer = false;

                // if there is no other ACE with this permission we need to warn the user before committing.
                if (!containsValuesInEachSecurityContainer)
                {
                    // When the rule fails, each entry marked above gets its recorded state back,
                    // so the descriptor ends as it was before the call.
                    if (hostAdminPermPresent)
                    {
                        securityDescriptor.HostAdminRights.Where(p => p.UniqueIdWithACE == uniqueId).FirstOrDefault().CurrentState = hostAdminOldState;
                    }
                    if (hostServicePermPresent)
                    {
                        securityDescriptor.HostServiceRights.Where(p => p.UniqueIdWithACE == uniqueId).FirstOrDefault().CurrentState = hostServiceOldState;
                    }
                    if (hostSettingPermPresent)
                    {
                        securityDescriptor.HostSettingsRights.Where(p => p.UniqueIdWithACE == uniqueId).FirstOrDefault().CurrentState = hostSettingOldState;
                    }
                }
                // The session is updated on both paths. After a refused removal it holds the
                // restored states, so the entries stay in place.
                hostSetting.RemoteHostSecurity = securityDescriptor;
                PrxContext.Current.HttpContext.Session["HOSTSETTINGS"] = hostSetting;
                if (containsValuesInEachSecurityContainer)
                {
                    return JsonEmptyResult();
                }
                else
                {
                    // The refusal is returned as this message, and the entries have already been
                    // restored above.
                    return GenerateJsonResult("Warning: Removing these permissions will deny users access to this Host. At least one account with Edit Security permissions on all security types is required.");
                }
            }
            catch (Exception updateexc)
            {
                // Failures, including a missing session HostSetting or a bad val, are logged and
                // returned as JSON.
                LogManager.PrxLog.WriteWarning("HostsController::RemoveRemoteHostAce");
                LogManager.PrxLog.WriteException(updateexc);
                return GenerateJsonResult(updateexc);
            }
        }
    }
}
