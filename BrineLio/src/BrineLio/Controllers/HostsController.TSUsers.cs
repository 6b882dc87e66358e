/*
 * Serves a connected host's TSUsers access list to Kendo grid and popup views, and stages edits to
 * that list in the session before they are written back. The list is read from the host once
 * through HostSecurityManager and cached as TSUsersSecurity on the HostSetting object stored under
 * "HOSTSETTINGS". GetTSUsers, TSUsersACEPopup, AddTSUsersACE and RemoveTSUsersAce all load that
 * cache lazily and change its entries in place. TSUsersACEPopup has to run before
 * TSUsersACECheckboxes, because it leaves the chosen entry under "PROXYTSUSERSSECURITY" for the
 * checkbox lists to read. ApplyTSUsers writes the staged list, and CancelTSUsers then drops the
 * cache so the next read comes fresh from the host.
 */
using Kendo.Mvc;
using Kendo.Mvc.UI;
using Proxy.Common.Enums;
using static Proxy.Common.Resources.LocalizeManager;
using Proxy.Common.Utils;
using Proxy.Entity.Security;
using Proxy.Entity.Web;
using BrineLio;
using BrineLio.Core;
using BrineLio.Models;
using BrineLio.Models.Misc;
using Entity = Proxy.Entity;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Web.Mvc;

namespace BrineLio.Controllers
{
    public partial class HostsController : RefactorController
    {
        #region TSUsers
        /// <summary>
        /// Controller method that handles creation of TSUsers ACL,
        /// PartialView result is the Controls/TSUsers.ascx.
        /// </summary>
        /// <returns>ErrorDisplay.ascx if error occurs, else TSUsers.ascx.</returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult TSUsers()
        {
            try
            {
                // The view actions check the host connection first. Without a connection they show
                // the no-connection message in the error popup instead of going on.
                if (HostConnectionActive())
                {
                    Core.LogManager.PrxLog.WriteInfo("SecurityController.TSUsers()");
                    // The view uses this value as an HTML attribute. An empty string leaves the
                    // add control enabled, and "disabled" turns it off when
                    // ExtractTSUsersEditPermissions reports no edit right.
                    ViewData["AddTSUsersPermission"] = ExtractTSUsersEditPermissions() ? string.Empty : "disabled";
                    return PartialView("~/Views/Controls/Security/TSUsers.ascx");
                }
                else
                {
                    Core.LogManager.PrxLog.WriteWarning("HostsController::TSUsers::HostDisconnect");
                    return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, Message = NoHostConnectionError() });
                }
            }
            catch (Exception ex)
            {
                Core.LogManager.PrxLog.WriteWarning("HostsController::TSUsers");
                Core.LogManager.PrxLog.WriteException(ex);

                // Any failure is logged and shown through the error popup with the exception
                // attached. This includes a missing "HOSTSETTINGS" session entry, which fails on
                // first use.
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = ex });
            }
        }

        /// <summary>
        /// Retrieves TSUsers list of ACEs.
        /// </summary>
        /// <returns>Data table containing a list of TSUsersView.</returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult GetTSUsers([DataSourceRequest] DataSourceRequest request, string hostKey)
        {
            try
            {
                if (HostConnectionActive())
                {
                    Core.LogManager.PrxLog.WriteInfo("GetTSUsers BEGIN ");

                    // Permissions come from the host's own security on the TSUsers list, not from
                    // the entries being shown. READ_DAC decides whether rights are displayed, and
                    // WRITE_DAC decides whether rows can be edited or deleted.
                    ProxyTSUsersSecurity tsuAccess = HostContext.HostSecurityManager.GetTSUsersPermission();
                   
                    bool readPermission = HostContext.HostSecurityManager.CheckPermission(READ_DAC, tsuAccess.TSUsersRights);
                    
                    bool editPermission = HostContext.HostSecurityManager.CheckPermission(WRITE_DAC, tsuAccess.TSUsersRights);
                                       
                    //retrieve TSUsers info
                    HostSetting hostSettings = Core.PrxContext.Current.HttpContext.Session["HOSTSETTINGS"] as HostSetting;
                                        
                    // The list is fetched from the host only when the session holds none. The
                    // HostSetting is written back so later calls in the same session reuse this
                    // staged copy, including any unsaved adds and removals.
                    if (hostSettings.TSUsersSecurity == null)
                    {
                        hostSettings.TSUsersSecurity = HostContext.HostSecurityManager.GetTSUsersSecurity(BrowserLocale());
                        Core.PrxContext.Current.HttpContext.Session["HOSTSETTINGS"] = hostSettings;
                    }
                    Proxy.Entity.Security.TSUsersSecurity tsUserSecurity = hostSettings.TSUsersSecurity;
                    
                    //determine if entire TSUsers ACL was modified and display delete ACE button
                    bool removeAttribute = tsUserSecurity.TSUsersRights.Where(p => p.CurrentState != DataState.None).Count() > 0;
                    // An entry whose CurrentState is anything but None counts as a pending change,
                    // whether it was added, changed or marked deleted. The flag is stored on the
                    // HostSetting and also copied into every row as RemoveAttribute.
                    hostSettings.TSUsersSecurityModified = removeAttribute;

                    // The dictionary is keyed by unique id and passed by ref to ParseTSUsersACE,
                    // which fills it with one row per id from each entry's UniqueIdWithACE.
                    Dictionary<string, ProxyTSUsersSecurity> dicUniqueIdAce = new Dictionary<string, ProxyTSUsersSecurity>();
                    // Without read permission nothing is parsed, so no rows reach the grid.
                    if (readPermission)
                    {
                        foreach (Proxy.Entity.Security.TSUsersRights tsur in tsUserSecurity.TSUsersRights)
                        {
                            ParseTSUsersACE(ref dicUniqueIdAce, tsur.UniqueIdWithACE, tsur, readPermission, hostKey);
                        }
                    }
                    else
                    {
                        foreach (ProxyTSUsersSecurity tsu in dicUniqueIdAce.Values)
                        {
                            tsu.TSUsersRightsDisplay = IDS_PERM_DENIED;
                            tsu.TSUsersRights = null;
                        }
                    }

                    Core.LogManager.PrxLog.WriteInfo("GetTSUsers END");

                    // Rows are ordered by account name when the request carries no recognised
                    // sort.
                    IOrderedEnumerable<Entity.Web.ProxyTSUsersSecurity> values = dicUniqueIdAce.Values.OrderBy(o => o.AccountName);


                    // Each descriptor replaces the whole ordering instead of adding a secondary
                    // key. With several sorts, only the last one on AccountName or
                    // TSUsersRightsDisplay takes effect, and sorts on other members are ignored.
                    foreach (SortDescriptor sort in request.Sorts)
                    {
                        if (sort.SortDirection == ListSortDirection.Ascending)
                        {
                            switch (sort.Member)
                            {
                                case "AccountName":
                                    values = dicUniqueIdAce.Values.OrderBy(o => o.AccountName);
                                    break;
                                case "TSUsersRightsDisplay":
                                    // The rights column is sorted by the numeric access mask, not
                                    // by its display text. For example, a mask of 1 sorts before a
                                    // mask of 3 whatever their localized labels read.
                                    values = dicUniqueIdAce.Values.OrderBy(o => o.TSUsersAccessMask);
                                    break;
                            }
                        }
                        else if (sort.SortDirection == ListSortDirection.Descending)
                        {
                            switch (sort.Member)
                            {
                                case "AccountName":
                                    values = dicUniqueIdAce.Values.OrderByDescending(o => o.AccountName);
                                    break;
                                case "TSUsersRightsDisplay":
                                    values = dicUniqueIdAce.Values.OrderByDescending(o => o.TSUsersAccessMask);
                                    break;
                            }
                        }
                    }


                    List<TSUsersView> listSources = new List<TSUsersView>();
                    foreach (Proxy.Entity.Web.ProxyTSUsersSecurity g in values)
                    {
                        // A row with no rights text shows IDS_NONE when the caller may read and
                        // IDS_PERM_DENIED otherwise. The delete right mirrors the edit right. Only
                        // enUserType gets the "windows-user" image; every other account type gets
                        // "windows-group".
                        listSources.Add(new TSUsersView
                        {
                            HostKey = g.HostKey, 
                            StationName = g.StationName,
                            UniqueId = g.UniqueId,
                            AccountId = g.AccountId,
                            AccountName = g.AccountName,
                            AceTypeText = g.AceTypeText,
                            TSUsersRightsDisplay = string.IsNullOrEmpty(g.TSUsersRightsDisplay) ? (readPermission ? IDS_NONE : IDS_PERM_DENIED) : g.TSUsersRightsDisplay,
                            RemoveAttribute = removeAttribute,
                            ReadPermission = readPermission,
                            EditPermission = editPermission,
                            DeletePermission = editPermission,
                            AddPermission = ExtractTSUsersEditPermissions() ? string.Empty : "disabled",
                            AccountType = g.AccountType,
                            AccountImage = (g.AccountType == ProxyAccountType.enUserType) ? "windows-user" : "windows-group"
                        });
                    }
                    // Only Data is set, with no total or paging, so the grid receives the whole
                    // sorted list in one response.
                    DataSourceResult result = new DataSourceResult
                    {
                        Data = listSources,
                    };
                    return base.Json(result, JsonRequestBehavior.AllowGet);
                }
                else
                {
                    Core.LogManager.PrxLog.WriteWarning("HostsController::GetTSUsers::HostDisconnect");
                    // Grid data requests report errors through GenerateContentResult, not through
                    // the error popup view that the view actions use.
                    return GenerateContentResult(NoHostConnectionError());
                }
            }
            catch (Exception ex)
            {
                Core.LogManager.PrxLog.WriteWarning("HostsController::GetTSUsers");
                Core.LogManager.PrxLog.WriteException(ex);

                return GenerateContentResult(ex);
            }
        }

        /// <summary>
        /// Controller method that handles creation of pop-up dialog for addition of new TSUsers Ace.
        /// Properties populated: list of searchable domains, this Host as the argument, object type is setb Specific Rights and Generic Rights are popullated and sent via view framework.
        /// PartialView result is the Controls/AddNewTSUsersAce.ascx.
        /// </summary>
        /// <returns>ErrorDisplay.ascx if error occurs, else AddNewTSUsersAce.ascx.</returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult AddNewTSUsersACEPopup(string hostKey)
        {
            try
            {
                // An empty hostKey skips validation. Only a non-empty key that fails the pattern
                // check is rejected; that sets LogOffRedirectError and returns the error view in
                // logoff mode.
                if (!string.IsNullOrEmpty(hostKey) && !ProxyUtils.ValidateKeyPattern(hostKey))
                {
                    Core.LogManager.PrxLog.WriteWarning("HostsController::AddNewTSUsersAcePopup - Invalid hostKey:{0} value passed.", hostKey);
                    LogOffRedirectError = UNEXPECTEDERROR;
                    return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = UNEXPECTEDERROR });
                }

                if (HostConnectionActive())
                {
                    // The caller's edit permission on the list is passed to the domain search as
                    // its last argument. The default domain comes back through defaultDom.
                    ProxyTSUsersSecurity tsuAccess = TSUsersAccess();
                    bool editPermission = HostContext.HostSecurityManager.CheckPermission(WRITE_DAC, tsuAccess.TSUsersRights);

                    // retrieve searchable domains
                    string defaultDom;
                    DomainInfoCollection domains = HostContext.HostSecurityManager.SearchableDomains(out defaultDom, false, false, false, editPermission);
                    // The new entry dialog starts as an Allow entry for a user account, with the
                    // host key handed to the view as TargetId.
                    var newAce = new NewAce
                    {
                        AceType = AceType.AccessAllowed,
                        SearchDomains = domains,
                        GatewayDomain = defaultDom,
                        ObjectType = ProxyAccountType.enUserType,
                        DisplayAce = true,
                        PrefixForUniqueId = "False|",
                        TargetId = hostKey
                    };
                    return PartialView("~/Views/Controls/Security/AddNewTSUsersAce.ascx", newAce);
                }
                else
                {
                    Core.LogManager.PrxLog.WriteWarning("HostsController::AddNewTSUsersAcePopup::HostDisconnect");
                    return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, Message = NoHostConnectionError() });
                }
            }
            catch (Exception ex)
            {
                Core.LogManager.PrxLog.WriteWarning("HostsController::AddNewTSUsersAcePopup");
                Core.LogManager.PrxLog.WriteException(ex);

                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = ex });
            }
        }

        /// <summary>
        /// Controller method that handles gathering of existing TSUsers ACL permissions,
        /// PartialView result is the Controls/TSUsersAce.ascx.
        /// </summary>
        /// <param name="uniqueId">Identifier for the ACE.</param>
        /// <param name="hostKey">Identifier for the Host.</param>
        /// <param name="accountType">Account Type.</param>
        /// <returns>ErrorDisplay.ascx if error occurs, else TSUssersAce.ascx.</returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult TSUsersACEPopup(string uniqueId, string hostKey, ProxyAccountType accountType, bool readOnly)
        {
            try
            {
                // Both ids are checked only when present. A malformed value ends the request in
                // logoff mode, the same way as in AddNewTSUsersACEPopup.
                if (!string.IsNullOrEmpty(uniqueId) && !ProxyUtils.ValidateUniqueId(uniqueId, "hst"))
                {
                    Core.LogManager.PrxLog.WriteWarning("HostsController::TSUsersACEPopup - Invalid uniqueId:{0} value passed.", uniqueId);
                    LogOffRedirectError = UNEXPECTEDERROR;
                    return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = UNEXPECTEDERROR });
                }
                if (!string.IsNullOrEmpty(hostKey) && !ProxyUtils.ValidateKeyPattern(hostKey))
                {
                    Core.LogManager.PrxLog.WriteWarning("HostsController::TSUsersACEPopup - Invalid hostKey:{0} value passed.", hostKey);
                    LogOffRedirectError = UNEXPECTEDERROR;
                    return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, ViewMode = "logoff", Message = UNEXPECTEDERROR });
                }
                if (HostConnectionActive())
                {
                    Core.LogManager.PrxLog.WriteInfo("GetTSUsersPopup BEGIN uniqueId: " + uniqueId);

                    //retrieve tsusers access
                    HostSetting hostSettings = Core.PrxContext.Current.HttpContext.Session["HOSTSETTINGS"] as HostSetting;

                    // This uses the same lazy load as GetTSUsers, so an opened entry reflects the
                    // staged changes that have not been applied yet.
                    if (hostSettings.TSUsersSecurity == null)
                    {
                        hostSettings.TSUsersSecurity = HostContext.HostSecurityManager.GetTSUsersSecurity(BrowserLocale());
                        Core.PrxContext.Current.HttpContext.Session["HOSTSETTINGS"] = hostSettings;
                    }
                    Proxy.Entity.Security.TSUsersSecurity tsUsersSecurity = hostSettings.TSUsersSecurity;

                    //display a tsusers ace detail
                    ProxyTSUsersSecurity tsu = TSUsersByUniqueId(tsUsersSecurity, hostKey, uniqueId, accountType);
                    // IsReadOnly is stored on the entry itself. TSUsersACECheckboxes then renders
                    // its checkboxes read-only even when the caller has edit permission.
                    tsu.IsReadOnly = readOnly;
                    // The chosen entry is parked in the session. TSUsersACECheckboxes reads it
                    // back from this key, so this action must run first, and CancelTSUsers clears
                    // it.
                    Core.PrxContext.Current.HttpContext.Session["PROXYTSUSERSSECURITY"] = tsu;

                    hostSettings.TSUsersSecurity = tsUsersSecurity;
                    // The list is also kept under "TSUSERSSECURITY", a key separate from the
                    // HostSetting cache. AddTSUsersACE and RemoveTSUsersAce write to this key too.
                    Core.PrxContext.Current.HttpContext.Session["TSUSERSSECURITY"] = tsUsersSecurity;

                    Core.LogManager.PrxLog.WriteInfo("GetTSUsersPopup END uniqueId: " + uniqueId);

                    return PartialView("~/Views/Controls/Security/TSUsersACE.ascx", tsu);
                }
                else
                {
                    Core.LogManager.PrxLog.WriteWarning("HostsController::TSUsersACEPopup::HostDisconnect");
                    return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = null, Message = NoHostConnectionError() });
                }
            }
            catch (Exception ex)
            {
                Core.LogManager.PrxLog.WriteWarning("HostsController::TSUsersACEPopup");
                Core.LogManager.PrxLog.WriteException(ex);

                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = ex });
            }
        }

        /// <summary>
        /// Reloads TSUsers ACE generic and specific rights.
        /// </summary>
        /// <param name="target">Specific or generic rights drop down.</param>
        /// <param name="securableObject">Security type.</param>
        /// <param name="id">Bit mask for the generic rights.</param>
        /// <returns>If successful, json result containing AceItemModelCollection, else ExceptionToReport.</returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult TSUsersACECheckboxes(string target, int securableObject, string id)
        {
            // Exceptions in this action are not caught locally. A missing parked entry, or a
            // general right id with no matching mask, therefore throws past the error helpers.
            if (HostConnectionActive())
            {
                ProxyTSUsersSecurity tsAccess = TSUsersAccess();
                int object_ = securableObject, aceBitMask = 0; ;
                bool readPermission = false, editPermission = false;
                AccessRightCollecton specificRights = null, genericRights = null;

                //retrieve current display ace
                ProxyTSUsersSecurity tsur = Core.PrxContext.Current.HttpContext.Session["PROXYTSUSERSSECURITY"] as ProxyTSUsersSecurity;

                // Only SP_TSUSERS is handled. Any other securableObject value leaves
                // readPermission false and gets the permission-denied text.
                switch (object_)
                {
                    case (int)ProxySecurityType.SP_TSUSERS:
                        if ((readPermission = HostContext.HostSecurityManager.CheckPermission(READ_DAC, tsAccess.TSUsersRights)))
                        {
                            editPermission = HostContext.HostSecurityManager.CheckPermission(WRITE_DAC, tsAccess.TSUsersRights);
                            specificRights = tsur.TSUsersRights.SpecificRights;
                            genericRights = tsur.TSUsersRights.GeneralRights;
                        }
                        break;
                }
                if (!readPermission)
                {
                    return GenerateContentResult(IDS_PERM_DENIED);
                }
                // Access is also denied when the parked entry carries no specific or no general
                // rights collection.
                if (specificRights == null || genericRights == null)
                {
                    return GenerateContentResult(IDS_PERM_DENIED);
                }

                AceItemModelCollection aceItems = null;

                // "general" with no id returns the top-level general rights. "general" with a
                // numeric id such as "4" returns the dependent rights of the first general right
                // whose BitMask is 4. "specific" returns the specific rights. Lists built from
                // general or specific rights are read-only when the caller lacks WRITE_DAC or the
                // entry was opened read-only.
                switch (target)
                {
                    case "general":
                        if (string.IsNullOrEmpty(id))
                        {
                            //populate new dependent rights
                            aceItems = PopulateGeneralRights2(genericRights, !editPermission || tsur.IsReadOnly);
                        }
                        else
                        {
                            //populate new dependent rights
                            if (int.TryParse(id, out aceBitMask))
                            {
                                // First() throws when no general right has the given mask. An id
                                // that does not parse as an int leaves aceItems unset.
                                aceItems = PopulateDependentRights2(genericRights.Where(p => p.BitMask == aceBitMask).First().DependentRights);
                            }
                        }
                        break;

                    case "specific":
                        //populate specific rights
                        aceItems = PopulateSpecificRights2(specificRights, !editPermission || tsur.IsReadOnly);
                        break;
                }
                return Json(aceItems.AsEnumerable(), JsonRequestBehavior.AllowGet);
            }
            else
            {
                Core.LogManager.PrxLog.WriteWarning("HostsController::TSUssersACECheckboxes::HostDisconnect");
                // A lost host connection is reported as a JSON error, matching the JSON result
                // this action returns on success.
                return GenerateJsonResultError(NoHostConnectionError());
            }
        }

        /// <summary>
        /// Writes the pending TSUsers ACL to the host; the cancel then drops it, so the list is read from the host again.
        /// </summary>
        /// <returns>Json empty result.</returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ApplyTSUsers()
        {
            try
            {
                // The write uses the HostSetting from the session. If the write throws,
                // CancelTSUsers is not reached and the staged list stays in place for another
                // attempt.
                WriteTSUsersSecurity(Core.PrxContext.Current.HttpContext.Session["HOSTSETTINGS"] as HostSetting);
                return CancelTSUsers();
            }
            catch (Exception ex)
            {
                Core.LogManager.PrxLog.WriteWarning("HostsController::ApplyTSUsers");
                Core.LogManager.PrxLog.WriteException(ex);

                return GenerateJsonResult(ex);
            }
        }

        /// <summary>
        /// Cancels TSUsers ACL changes.
        /// </summary>
        /// <returns>Json empty result.</returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult CancelTSUsers()
        {
            try
            {
                HostSetting hostSettings = Core.PrxContext.Current.HttpContext.Session["HOSTSETTINGS"] as HostSetting;
                // Dropping TSUsersSecurity discards every staged add and removal, so the next
                // reader reloads the list from the host.
                if (hostSettings.TSUsersSecurity != null)
                {
                    hostSettings.TSUsersSecurity = null;
                    Core.PrxContext.Current.HttpContext.Session["HOSTSETTINGS"] = hostSettings;
                }
                // This also forgets the entry opened by TSUsersACEPopup, so TSUsersACECheckboxes
                // no longer finds it.
                Core.PrxContext.Current.HttpContext.Session["PROXYTSUSERSSECURITY"] = null;

                return JsonEmptyResult();
            }
            catch (Exception ex)
            {
                Core.LogManager.PrxLog.WriteWarning("HostsController::CancelTSUsers");
                Core.LogManager.PrxLog.WriteException(ex);

                return GenerateJsonResult(ex);
            }
        }

        /// <summary>
        /// Adds new ACE.
        /// </summary>
        /// <param name="targetId">The key for the firewall.</param>
        /// <param name="accountId">Account identifier.</param>
        /// <param name="aceType">Ace type.</param>
        /// <param name="accountType">User or Group.</param>
        /// <param name="accountName">Ace name.</param>
        /// <returns>Json empty result.</returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult AddTSUsersACE(string targetId, string accountId, string aceType, ProxyAccountType accountType, string accountName)
        {
            try
            {
                // The account name is decoded before it is used, both in the duplicate message and
                // in the new entry.
                accountName = ProxyUtils.DecodeInput(accountName);

                //retrieve general security
                HostSetting hostSettings = Core.PrxContext.Current.HttpContext.Session["HOSTSETTINGS"] as HostSetting;

                // The same lazy load is used here, so the new entry joins the staged list rather
                // than a fresh copy from the host.
                if (hostSettings.TSUsersSecurity == null)
                {
                    hostSettings.TSUsersSecurity = HostContext.HostSecurityManager.GetTSUsersSecurity(BrowserLocale());
                    Core.PrxContext.Current.HttpContext.Session["HOSTSETTINGS"] = hostSettings;
                }
                Proxy.Entity.Security.TSUsersSecurity tsUsersSecurity = hostSettings.TSUsersSecurity;

                string uniqueId = accountId;
                // The ACE type defaults to Allow. Only the exact, case-sensitive text "Deny" gives
                // AccessDenied; any other value, including an empty one, stays Allow.
                AceType aceType_ = AceType.AccessAllowed;
                if (!string.IsNullOrEmpty(aceType))
                {
                    if (aceType.Equals("Deny"))
                    {
                        aceType_ = AceType.AccessDenied;
                    }
                    else if (aceType.Equals("Allow"))
                    {
                        aceType_ = AceType.AccessAllowed;
                    }
                }

                //Check whether SecurityId exists in the User or Group ACL collection; and if one was found, returns an error.
                var cmd = tsUsersSecurity.TSUsersRights.Where(p => p.UniqueIdWithACE == uniqueId).FirstOrDefault();
                // The duplicate check compares the raw accountId with each entry's
                // UniqueIdWithACE, including entries marked deleted. A match returns the localized
                // TSUSER_PERMISSION_EXISTS message filled with the account name and "Allow" or
                // "Deny".
                if (cmd != null)
                {
                    return GenerateJsonResultError(string.Format(Localize.LocalizeString("TSUSER_PERMISSION_EXISTS", BrowserLocale()), accountName, (aceType_ == AceType.AccessAllowed) ? "Allow" : "Deny"));
                }
                else
                {
                    ProxyTSUsersSecurity tsuAccess = TSUsersAccess();

                    // Without WRITE_DAC on the list nothing is added, yet the list is stored and
                    // an empty success result is still returned.
                    if (HostContext.HostSecurityManager.CheckPermission(WRITE_DAC, tsuAccess.TSUsersRights))
                    {
                        // The account id goes through ParseUniqueId, and the entry is created with
                        // no propagation. The result is cast through object to TSUsersRights
                        // before it joins the list.
                        var newAce = (TSUsersRights)(object)AddNewAce(ProxySecurityType.SP_TSUSERS, accountName, ParseUniqueId(accountId), string.Empty, accountType, PropagationType.enNoPropagation, aceType_);
                        tsUsersSecurity.TSUsersRights.Add(newAce);
                    }
                    hostSettings.TSUsersSecurity = tsUsersSecurity;
                    Core.PrxContext.Current.HttpContext.Session["TSUSERSSECURITY"] = tsUsersSecurity;

                    return JsonEmptyResult();
                }
            }
            catch (Exception ex)
            {
                Core.LogManager.PrxLog.WriteWarning("HostsController::AddTSUsersAce");
                Core.LogManager.PrxLog.WriteException(ex);

                return GenerateJsonResult(ex);
            }
        }

        /// <summary>
        /// Removes an entire ACE with all its permissions based on the security type and identified user or group.
        /// </summary>
        /// <param name="val">First portion contains security type, 2nd is unique id of the ace.</param>
        /// <returns>Json empty result.</returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult RemoveTSUsersAce(string val)
        {
            try
            {
                // The unique id is the second '~'-separated part of val. A value without '~'
                // throws IndexOutOfRangeException, which the catch turns into an error result.
                string uniqueId = val.Split('~')[1];

                ProxyTSUsersSecurity tsuAccess = TSUsersAccess();
                // Entries are marked for removal only when the caller has WRITE_DAC on the list.
                // Without it the list is left unchanged, but it still goes through the guard
                // below.
                bool editPermission = HostContext.HostSecurityManager.CheckPermission(WRITE_DAC, tsuAccess.TSUsersRights);

                HostSetting hostSettings = Core.PrxContext.Current.HttpContext.Session["HOSTSETTINGS"] as HostSetting;

                if (hostSettings.TSUsersSecurity == null)
                {
                    hostSettings.TSUsersSecurity = HostContext.HostSecurityManager.GetTSUsersSecurity(BrowserLocale());
                    Core.PrxContext.Current.HttpContext.Session["HOSTSETTINGS"] = hostSettings;
                }
                Proxy.Entity.Security.TSUsersSecurity tsUsersSecurity = hostSettings.TSUsersSecurity;

                bool savedChangesAce = false;
                DataState stateSaved = DataState.None;

                if (editPermission)
                {
                    //retrieve uniqueid if already saved
                    if (tsUsersSecurity.TSUsersRights.Where(p => p.UniqueIdWithACE == uniqueId).FirstOrDefault() != null)
                    {
                        // The entry stays in the list, marked Deleted, so GetTSUsers counts it as
                        // a pending change. Its previous state is kept so the mark can be undone.
                        stateSaved = tsUsersSecurity.TSUsersRights.Where(p => p.UniqueIdWithACE == uniqueId).FirstOrDefault().CurrentState;
                        tsUsersSecurity.TSUsersRights.Where(p => p.UniqueIdWithACE == uniqueId).FirstOrDefault().CurrentState = DataState.Deleted;
                        savedChangesAce = true;
                    }
                }

                //ensure at least one Everyone/User or Group has Full control for TSUsers                
                bool writeOnSecTypes = tsUsersSecurity.TSUsersRights.Where(p => p.CurrentState != DataState.Deleted && (p.AccessMask & WRITE_DAC) == WRITE_DAC).Count() > 0;

                // At least one entry not marked deleted must hold every WRITE_DAC bit in its
                // AccessMask. For example, if A holds WRITE_DAC and B does not, removing A leaves
                // none, so A gets its saved state back and the warning is returned. Removing B
                // passes the guard.
                if (!writeOnSecTypes)
                {
                    if (savedChangesAce)
                    {
                        tsUsersSecurity.TSUsersRights.Where(p => p.UniqueIdWithACE == uniqueId).FirstOrDefault().CurrentState = stateSaved;
                    }
                }
                hostSettings.TSUsersSecurity = tsUsersSecurity;
                Core.PrxContext.Current.HttpContext.Session["TSUSERSSECURITY"] = tsUsersSecurity;

                // The warning goes out after the list has been stored. It also fires when nothing
                // was marked but no entry holds WRITE_DAC.
                if (!writeOnSecTypes)
                {
                    return GenerateJsonResult("Warning: Removing these permissions will deny users access to this Host. At least one account with Edit Security permissions on all security types is required.");
                }
                return JsonEmptyResult();
            }
            catch (Exception ex)
            {
                Core.LogManager.PrxLog.WriteWarning("HostsController::RemoveTSUsersAce");
                Core.LogManager.PrxLog.WriteException(ex);

                return GenerateJsonResult(ex);
            }
        }
        #endregion
    }
}
