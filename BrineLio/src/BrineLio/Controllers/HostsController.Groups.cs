/*
 * Serves the host-group part of the hosts pages. It builds tree data for group pickers, exports
 * the group list, creates, updates and deletes groups through SessionUserGroupRepository, and
 * moves hosts and groups through GatewayContext.ProxyGatewayManager. Most actions first call
 * CheckInitialization(true); when that fails they log a GatewayDisconnect warning, store the error
 * in LogOffRedirectError and return a logoff JSON result. Exceptions are mostly caught and turned
 * into a JSON result, but SearchGroupByName logs the user off instead, and
 * SelectGroupDisplayChildren catches only a session-start failure. Insert, update and delete clear
 * the user-groups cache once the repository change returns, and two private recursive helpers walk
 * the ParentGroupId links of UserGroup lists.
 */
using Microsoft.Owin;
using Newtonsoft.Json;
using Proxy.Common.Enums;
using static Proxy.Common.Resources.LocalizeManager;
using Proxy.Common.Utils;
using Proxy.Entity.Web;
using Proxy.PrxException;
using Proxy.SDK;
using Proxy.Security;
using BrineLio.Core;
using BrineLio.Models;
using BrineLio.Models.Misc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.UI;
using static BrineLio.Core.LogManager;
using Kendo.Mvc.UI;
using Kendo.Mvc.Extensions;
using BrineLio.Controllers;

namespace BrineLio.Controllers
{
    public partial class HostsController : RefactorController
    {
        /// <summary>
        /// Writes the groups of selectedGroups into nodes in depth-first order: the children of
        /// parentGroupId sorted by name, each one followed at once by all of its own descendants.
        /// For example, with A (child a1) and B directly under parentGroupId, nodes receives A, a1,
        /// B. Every level scans the whole of selectedGroups again to find its children.
        /// </summary>
        private void TreeListGroupsNode(ref List<UserGroup> nodes, ref List<UserGroup> selectedGroups, Guid parentGroupId)
        {
            foreach (var selectedGroup in from g in selectedGroups where g.ParentGroupId == parentGroupId orderby g.GroupName ascending select g)
            {
                nodes.Add(selectedGroup);
                // The child check only saves a recursive call that would add nothing; the order in
                // nodes is the same either way.
                if (selectedGroups.Where(g => g.ParentGroupId == selectedGroup.GroupId).Count() > 0)
                {
                    TreeListGroupsNode(ref nodes, ref selectedGroups, selectedGroup.GroupId);
                }
            }
        }

        /// <summary>
        /// Adds to selectedGroups the groups under parentGroupId that have InheritPermissions set,
        /// and recurses only into those marked HasChildren, so a branch is followed only through
        /// inheriting groups. selectedGroupsHash holds the ids already in selectedGroups and has to
        /// start in step with it. For example, if parent P has X (inherits, has children) and Y
        /// (does not inherit), X is added and searched while Y and everything below it are skipped.
        /// </summary>
        private void SelectedGroupsNode(ref List<UserGroup> selectedGroups, ref HashSet<Guid> selectedGroupsHash, ref IEnumerable<UserGroup> groups, Guid parentGroupId)
        {
            // levelGroups is used only to count the inheriting children; the loop further down
            // filters groups again on its own.
            IOrderedEnumerable<UserGroup> levelGroups = groups.Where(g => g.ParentGroupId == parentGroupId).OrderBy(o => o.GroupName);
            var inheritPerms = 0;
            foreach (var group in levelGroups)
            {
                if (group.InheritPermissions)
                {
                    inheritPerms++;
                }
            }

            // Reached both when the parent has no children at all and when none of them inherit.
            // In either case the parent, if it is in selectedGroups, is marked as having no
            // children, and the UserGroup object itself is changed.
            if (inheritPerms == 0)
            {
                // Null when parentGroupId is not in selectedGroups, for instance at the top call,
                // and then nothing is changed.
                UserGroup group = selectedGroups.Where(g => g.GroupId == parentGroupId).FirstOrDefault();
                if (group != null)
                {
                    group.HasChildren = false;
                }
                return;
            }

            foreach (var selectedGroup in groups.Where(g => g.ParentGroupId == parentGroupId).OrderBy(o => o.GroupName))
            {

                if (selectedGroup.InheritPermissions)
                {
                    // A group met twice is added only once, but the recursion below still runs for
                    // it.
                    if (!selectedGroupsHash.Contains(selectedGroup.GroupId))
                    {
                        selectedGroupsHash.Add(selectedGroup.GroupId);
                        selectedGroups.Add(selectedGroup);
                    }
                    // The nested call clears HasChildren on this group when none of its children
                    // inherit, since the group is already in selectedGroups by then.
                    if (selectedGroup.HasChildren == true)
                    {
                        SelectedGroupsNode(ref selectedGroups, ref selectedGroupsHash, ref groups, selectedGroup.GroupId);
                    }
                }
            }
        }

        /// <summary>
        /// Returns, as JSON, the tree nodes for a group picker with check boxes. groupIds, the
        /// parsed mode and both flags are handed on to BuildGroupsTreeWithCheckBoxes.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult SelectGroupDisplayChildren(string groupIds, int displayMode, bool eOverride, bool excludeSystem)
        {
            try
            {
                if (CheckInitialization(true))
                {
                    GroupListDisplayMode modeEnum = GroupListDisplayMode.Levels;
                    // TryParse of an integer string also succeeds for numbers that no
                    // GroupListDisplayMode member defines, so the Levels default remains only when
                    // parsing fails.
                    Enum.TryParse(displayMode.ToString(), out modeEnum);

                    IEnumerable<UserGroup> groups = SessionUserGroupRepository.GetGroupsForUser(GenerateGroupSearchParams(), IsOperationModeHosted);
                    // In hosted table view the tree is flattened to one level. System groups are
                    // dropped and, when an All Hosts group exists, only its direct children stay.
                    // Without an All Hosts group every non-system group is kept.
                    if (modeEnum == GroupListDisplayMode.GroupViewTable && IsOperationModeHosted)
                    {
                        var newGroups = new UserGroupCollection();
                        var allHosts = groups.Where(p => p.IsGroupTypeAllHosts).FirstOrDefault();

                        foreach (var grp in groups)
                        {
                            if (grp.IsGroupTypeSystem)
                            {
                                continue;
                            }

                            if (allHosts != null && grp.ParentGroupId != allHosts.GroupId)
                            {
                                continue;
                            }

                            // Level is reset so that every kept group is treated as top level.
                            grp.Level = 0;
                            newGroups.Add(grp);
                        }

                        groups = newGroups;
                    }

                    IEnumerable<PrxTreeViewItemModel> treeNodes = BuildGroupsTreeWithCheckBoxes(
                        ref groups, groupIds, modeEnum, eOverride, excludeSystem);

                    return this.Json(treeNodes, JsonRequestBehavior.AllowGet);
                }

                PrxLog.WriteWarning(
                    "HostsController::SelectGroupDisplayChildren::GatewayDisconnect", new object[] { });
                // The error is both stored in LogOffRedirectError and sent back in the logoff
                // result.
                LogOffRedirectError = CheckInitializationFailedError();
                return GenerateJsonResultLogoff(CheckInitializationFailedError());
            }
            catch (InvalidSessionStartException)
            {
                PrxLog.WriteWarning(
                    "HostsController::SelectGroupDisplayChildren::InvalidSessionStart", new object[] { });
                LogOffRedirectError = SERVERSESSIONERROR;
                return GenerateJsonResultLogoff(SERVERSESSIONERROR);
            }
        }

        /// <summary>
        /// Builds the export file within this request and keeps it in the session under a new Guid
        /// key. Only a URL to GetExportedFile carrying that key, the content type and the file name
        /// is returned, so the client fetches the file in a second request. This action does not
        /// call CheckInitialization.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ExportGroupsData(string expType, string expMode, string expPage)
        {
            try
            {
                var userGroups = new UserGroupCollection(SessionUserGroupRepository.GetGroupsForUser(GenerateGroupSearchParams(), IsOperationModeHosted));
                // An empty list becomes an error through the catch below, rather than a file with
                // only a header row.
                if (userGroups.Count() == 0)
                {
                    throw new BrineLioException(SEARCHRETURNEDNOROWS);
                }

                SetParentPath(ref userGroups);

                var exportMode = 0;
                var exportType = 0;
                var resultMode = Int32.TryParse(expMode, out exportMode);
                var resultType = Int32.TryParse(expType, out exportType);

                // Both values must parse as integers; the numbers are then cast to the enums
                // without checking that they name a member.
                if (resultMode && resultType)
                {
                    var filepath = "";
                    // Any export type other than CSV produces an Excel workbook.
                    if (exportType == (int)ExportTo.CSV)
                    {
                        var id = Guid.NewGuid().ToString();
                        filepath = Url.Action("GetExportedFile", new { fileKey = id, fileType = "text/csv", fileName = "Groups.csv" });
                        // Each export takes a fresh session entry, and its key is the only link
                        // between this response and the later download.
                        PrxContext.Current.HttpContext.Session[id] = this.GenerateCSV(CreateGroupExportRows(
                            userGroups, (ExportMode)exportMode, (ExportTo)exportType));
                    }
                    else
                    {
                        var id = Guid.NewGuid().ToString();
                        filepath = Url.Action("GetExportedFile", new { fileKey = id, fileType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", fileName = "Groups.xlsx" });
                        PrxContext.Current.HttpContext.Session[id] = this.GenerateExcel("Groups", CreateGroupExportRows(
                             userGroups, (ExportMode)exportMode, (ExportTo)exportType));
                    }
                    return GenerateJsonFilePathResult(filepath);
                }
                // When both parses fail, the message names the export mode.
                throw new Exception(resultMode == false ? "Invalid export mode." : resultType == false ? "Invalid export type." : "Unknown Error.");
            }
            catch (Exception ex)
            {
                // Every failure, including the empty-list case, is logged and returned as a JSON
                // result.
                PrxLog.WriteWarning("HostsController::ExportGroupsData", new object[] { });
                PrxLog.WriteException(ex);
                return GenerateJsonResult(ex);
            }

        }

        /// <summary>
        /// Builds a header row and then one row per group, in the order given. ExportAdvanced gives
        /// nine columns, while any other mode gives only the group name. Every data row has the
        /// same column count as the header, so columns line up in both CSV and Excel.
        /// </summary>
        private List<ExpRow> CreateGroupExportRows(IEnumerable<UserGroup> groups, ExportMode expMode, ExportTo expTo)
        {
            var expRows = new List<ExpRow>();
            var expCells = new List<ExpCell>();
            expCells = new List<ExpCell>();
            if (expMode == ExportMode.ExportAdvanced)
            {
                expCells.Add(new ExpCell("Group Id"));
            }
            expCells.Add(new ExpCell("Group Name"));
            if (expMode == ExportMode.ExportAdvanced)
            {
                expCells.Add(new ExpCell("Group Description"));
                expCells.Add(new ExpCell("Group Type Display"));
                expCells.Add(new ExpCell("Host Count"));
                expCells.Add(new ExpCell("Group Type"));
                expCells.Add(new ExpCell("Parent Group Id"));
                expCells.Add(new ExpCell("Parent Group Name"));
                expCells.Add(new ExpCell("Parent Group Path"));
            }
            // The header cells are built without a type or export target, unlike the data cells.
            expRows.Add(new ExpRow(expCells));

            foreach (UserGroup grp in groups)
            {
                expCells = new List<ExpCell>();
                if (expMode == ExportMode.ExportAdvanced)
                {
                    expCells.Add(new ExpCell(grp.GroupId.ToString(), typeof(System.String), expTo));
                }
                expCells.Add(new ExpCell(grp.GroupName, typeof(System.String), expTo));
                if (expMode == ExportMode.ExportAdvanced)
                {
                    expCells.Add(new ExpCell(grp.GroupDescription, typeof(System.String), expTo));
                    expCells.Add(new ExpCell(grp.GroupTypeDisplay, typeof(System.String), expTo));
                    // Host count and group type are passed as strings but tagged as Int32 for the
                    // target format.
                    expCells.Add(new ExpCell(grp.HostCount.ToString(), typeof(System.Int32), expTo));
                    // GroupType is written as its numeric value; the Group Type Display column
                    // holds its readable form.
                    expCells.Add(new ExpCell(((int)grp.GroupType).ToString(), typeof(System.Int32), expTo));

                    // A group with no parent still gets three empty cells, which keeps the parent
                    // columns aligned with the header.
                    if (grp.ParentGroupId.HasValue)
                    {
                        expCells.Add(new ExpCell(
                            grp.ParentGroupId.ToString(), typeof(System.String), expTo));
                        expCells.Add(new ExpCell(grp.ParentGroupName, typeof(System.String), expTo));
                        expCells.Add(new ExpCell(grp.GroupParentPath, typeof(System.String), expTo));
                    }
                    else
                    {
                        expCells.Add(new ExpCell(string.Empty, typeof(System.String), expTo));
                        expCells.Add(new ExpCell(string.Empty, typeof(System.String), expTo));
                        expCells.Add(new ExpCell(string.Empty, typeof(System.String), expTo));
                    }
                }

                expRows.Add(new ExpRow(expCells));
            }

            return expRows;
        }

        /// <summary>
        /// Decodes the name and, when present, the description, then hands them to the repository
        /// along with the parent id exactly as the string arrived. The user-groups cache is cleared
        /// afterwards.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult UpdateGroup(Guid groupId, string groupName, string groupDescription, string parentGroupId, bool cbGrpSticky, bool cbGrpAD, bool cbGrpSystem)
        {
            try
            {
                if (CheckInitialization(true))
                {
                    groupName = ProxyUtils.DecodeInput(groupName);
                    // A null or empty description is passed on unchanged.
                    if (!string.IsNullOrEmpty(groupDescription))
                    {
                        groupDescription = ProxyUtils.DecodeInput(groupDescription);
                    }

                    SessionUserGroupRepository.Update(groupId, groupName, groupDescription, true,
                        parentGroupId, cbGrpSticky);

                    // Reached only when the update call returns; a failed update leaves the cache
                    // alone and goes to the catch.
                    ClearUserGroupsCache();
                    return JsonEmptyResult();
                }

                PrxLog.WriteWarning(
                    "HostsController::UpdateGroup::GatewayDisconnect", new object[] { });
                LogOffRedirectError = CheckInitializationFailedError();
                return GenerateJsonResultLogoff(CheckInitializationFailedError());
            }
            catch (InvalidSessionStartException)
            {
                // A session-start failure logs the user off, while any other error is returned as
                // JSON without a logoff.
                PrxLog.WriteWarning("HostsController::UpdateGroup::InvalidSessionStart", new object[] { });
                LogOffRedirectError = SERVERSESSIONERROR;
                return GenerateJsonResultLogoff(SERVERSESSIONERROR);
            }
            catch (Exception ex)
            {
                PrxLog.WriteWarning("HostsController::UpdateGroup", new object[] { });
                PrxLog.WriteException(ex);
                return GenerateJsonResult(ex);
            }
        }

        /// <summary>
        /// Validates the name and description, then inserts the group under the given parent. The
        /// group is created as FixedGroup when cbGrpSticky is set and as Undefined otherwise.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult InsertGroup(string groupName, string groupDescription, string parentGroupId, bool cbGrpSticky, bool cbGrpAD, bool cbGrpSystem)
        {
            try
            {
                if (CheckInitialization(true))
                {
                    // The empty check runs on the raw input, before decoding.
                    if (string.IsNullOrEmpty(groupName))
                    {
                        throw new BrineLioException(Localize.LocalizeString("IDS_ERROR_NOGROUP", BrowserLocale()));
                    }

                    groupName = ProxyUtils.DecodeInput(groupName);
                    // The limits apply to the decoded text: 80 characters for the name and, below,
                    // 255 for the description. A name that decodes to 81 characters is refused
                    // with the localized maximum-length message, whatever its raw length was.
                    if (groupName.Length > 80)
                    {
                        throw new BrineLioException(string.Format(Localize.LocalizeString("IDS_FMT_MAX_CHARS", BrowserLocale()),
                            80));
                    }

                    if (!string.IsNullOrEmpty(groupDescription))
                    {
                        groupDescription = ProxyUtils.DecodeInput(groupDescription);
                        if (groupDescription.Length > 255)
                        {
                            throw new BrineLioException(string.Format(Localize.LocalizeString("IDS_FMT_MAX_CHARS", BrowserLocale()),
                                255));
                        }
                    }

                    // Guid.Parse throws on a null or malformed parent id, and the general catch
                    // returns that as a JSON error.
                    SessionUserGroupRepository.Insert(
                        groupName,
                        groupDescription,
                        true,
                        Guid.Parse(parentGroupId),
                        cbGrpSticky ? GroupType.FixedGroup : GroupType.Undefined
                       );

                    ClearUserGroupsCache();
                    return JsonEmptyResult();
                }

                PrxLog.WriteWarning(
                    "HostsController::InsertGroup::GatewayDisconnect", new object[] { });
                LogOffRedirectError = CheckInitializationFailedError();
                return GenerateJsonResultLogoff(CheckInitializationFailedError());
            }
            catch (InvalidSessionStartException)
            {
                PrxLog.WriteWarning("HostsController::InsertGroup::InvalidSessionStart", new object[] { });
                LogOffRedirectError = SERVERSESSIONERROR;
                return GenerateJsonResultLogoff(SERVERSESSIONERROR);
            }
            catch (Exception ex)
            {
                PrxLog.WriteWarning("HostsController::InsertGroup", new object[] { });
                PrxLog.WriteException(ex);
                return GenerateJsonResult(ex);
            }
        }

        /// <summary>
        /// Deletes the group with the given id and returns the id of its parent as lowercase text.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteGroup(string groupId)
        {
            try
            {
                if (CheckInitialization(true))
                {
                    var gId = new Guid();
                    // An id that is not a valid Guid ends in the BrineLioException below, which
                    // the general catch returns as JSON.
                    if (Guid.TryParse(groupId, out gId))
                    {
                        // The group is read before deletion because its name is needed for the
                        // hosted check and its parent id for the result.
                        UserGroup grp = SessionUserGroupRepository.GetGroupById(ProxyTokenId, ProxyUserCategory, gId, IsGWAAccessAllowed);
                        if (IsOperationModeHosted)
                        {
                            string subscriptionLogo;
                            // In hosted mode, a group whose name has a subscription logo is
                            // refused before anything is deleted.
                            SiteManager.GetSubscriptionLogo(grp.GroupName, out subscriptionLogo);
                            if (!string.IsNullOrWhiteSpace(subscriptionLogo))
                                throw new BrineLioException("Cannot delete Group.  Group name matches a Hosted Subscription.");
                        }
                        SessionUserGroupRepository.Delete(gId);
                        ClearUserGroupsCache();
                        // For a group without a parent, ToString on the empty nullable Guid gives
                        // an empty string.
                        return GenerateJsonResult(grp.ParentGroupId.ToString().ToLower());
                    }

                    throw new BrineLioException(
                        "Invalid or out of range value provided for group id {0} to delete group operation.");
                }

                PrxLog.WriteWarning(
                    "HostsController::DeleteGroup::GatewayDisconnect", new object[] { });
                LogOffRedirectError = CheckInitializationFailedError();
                return GenerateJsonResultLogoff(CheckInitializationFailedError());
            }
            catch (InvalidSessionStartException)
            {
                PrxLog.WriteWarning("HostsController::DeleteGroup::InvalidSessionStart", new object[] { });
                LogOffRedirectError = SERVERSESSIONERROR;
                return GenerateJsonResultLogoff(SERVERSESSIONERROR);
            }
            catch (Exception ex)
            {
                PrxLog.WriteWarning("HostsController::DeleteGroup", new object[] { });
                PrxLog.WriteException(ex);
                return GenerateJsonResult(ex);
            }
        }

        /// <summary>
        /// Searches groups by name for a combo drop-down. It skips CheckInitialization, and any
        /// failure logs the user off instead of returning an error.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult SearchGroupByName(string text, string groupId, string popupAction = "0")
        {
            try
            {
                Guid? gId = null;
                // With no groupId a fresh Guid is passed, so the repository always receives a
                // value. A malformed groupId makes Guid.Parse throw, which leads to logoff.
                if (!string.IsNullOrEmpty(groupId))
                {
                    gId = Guid.Parse(groupId);
                }
                else
                {
                    gId = Guid.NewGuid();
                }

                // The search text is escaped before it reaches the query. The last argument is
                // false only when popupAction is "2"; the default "0" gives true.
                IEnumerable<UserGroup> groups = SessionUserGroupRepository.GetGroupsByName(
                    ProxyUtils.EscapeInputStringQuery(text),
                    gId,
                    ProxyTokenId,
                    ProxyUserCategory,
                    IsGWAAccessAllowed,
                    IsOperationModeHosted, popupAction != "2");

                return new JsonResult { Data = BuildGroupsComboDropDown(ref groups), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                PrxLog.WriteWarning("HostsController::SearchGroupByName", new object[] { });
                PrxLog.WriteException(ex);
                // A SQL exception sets DBCONNECTIONERROR and anything else UNEXPECTEDERROR. The
                // response is the plain text "logoff" rather than JSON.
                LogOffRedirectError = this.IsSqlException(ex) == true ? DBCONNECTIONERROR : UNEXPECTEDERROR;

                return GenerateContentResult("logoff");
            }
        }

        /// <summary>
        /// Adds a host to a group on the gateway, after checking the key and checking that the
        /// gateway holds the group.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult AddHostToGroup(string hostKey, Guid groupId)
        {
            try
            {
                // The key pattern is checked only when a key is given, so a null or empty key goes
                // on to the gateway. The check runs before CheckInitialization, so a bad key is
                // refused even when the gateway is disconnected.
                if (!string.IsNullOrEmpty(hostKey) && !ProxyUtils.ValidateKeyPattern(hostKey))
                {
                    PrxLog.WriteWarning("HostsController::AddHostToGroup - Invalid hostKey:{0} value passed.", hostKey);
                    throw new BrineLioException("Host key is invalid.");
                }

                if (CheckInitialization(true))
                {
                    // A group made in the console is the console's own folder: the gateway has no such group to take the host.
                    if (!GatewayContext.ProxyGatewayManager.HasGroup(groupId))
                        return GenerateJsonResultError(Localize.LocalizeString("IDS_INVALID_GROUP", BrowserLocale()));
                    GatewayContext.ProxyGatewayManager.AddGroupMember(hostKey, groupId);
                    return JsonEmptyResult();
                }


                PrxLog.WriteWarning(
                    "HostsController::AddHostsToGroup::GatewayDisconnect", new object[] { });
                LogOffRedirectError = CheckInitializationFailedError();
                return GenerateJsonResultLogoff(CheckInitializationFailedError());
            }
            catch (Exception ex)
            {
                // An InvalidSessionStartException, if raised, is handled here like any other
                // error, without a logoff.
                PrxLog.WriteWarning("HostsController::AddHostsToGroup", new object[] { });
                PrxLog.WriteException(ex);
                return GenerateJsonResult(ex);
            }
        }

        /// <summary>
        /// Moves the group move under the group to on the gateway.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult MoveGroupToGroup(Guid move, Guid to)
        {
            try
            {
                if (CheckInitialization(true))
                {
                    GatewayContext.ProxyGatewayManager.MoveGroupToGroup(move, to);
                    return JsonEmptyResult();
                }


                PrxLog.WriteWarning(
                    "HostsController::MoveGroupToGroup::GatewayDisconnect", new object[] { });
                LogOffRedirectError = CheckInitializationFailedError();
                return GenerateJsonResultLogoff(CheckInitializationFailedError());
            }
            catch (InvalidOperationException ex)
            {
                // The move would make a loop (PrxGroupDataManager.SetParentGroup): the user reads the refusal.
                return GenerateJsonResultError(ex.Message);
            }
            catch (Exception ex)
            {
                // Other failures are logged and returned as JSON, whereas the refusal caught above
                // is not logged.
                PrxLog.WriteWarning("HostsController::MoveGroupToGroup", new object[] { });
                PrxLog.WriteException(ex);
                return GenerateJsonResult(ex);
            }
        }

        /// <summary>
        /// Moves a host between groups. When from is the unmanaged group, the host is made managed
        /// instead and to is not used.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult MoveHostToGroup(string hostKey, Guid from, Guid to)
        {
            try
            {
                // Same key rule as the other host actions: the pattern is checked only for a
                // non-empty key, before the gateway connection is checked.
                if (!string.IsNullOrEmpty(hostKey) && !ProxyUtils.ValidateKeyPattern(hostKey))
                {
                    PrxLog.WriteWarning("HostsController::MoveHostToGroup - Invalid hostKey:{0} value passed.", hostKey);
                    throw new BrineLioException("Host key is invalid.");
                }

                if (CheckInitialization(true))
                {
                    // from is compared against SessionRepository.UnmanagedGroupId, a value held
                    // outside this controller.
                    if (from.Equals(SessionRepository.UnmanagedGroupId))
                    {
                        GatewayContext.ProxyGatewayManager.MoveHostToManaged(hostKey);
                    }
                    else
                    {
                        GatewayContext.ProxyGatewayManager.MoveGroupMember(hostKey, from, to);
                    }

                    return JsonEmptyResult();
                }


                PrxLog.WriteWarning(
                    "HostsController::MoveHostsToGroup::GatewayDisconnect", new object[] { });
                LogOffRedirectError = CheckInitializationFailedError();
                return GenerateJsonResultLogoff(CheckInitializationFailedError());
            }
            catch (Exception ex)
            {
                PrxLog.WriteWarning("HostsController::MoveHostsToGroup", new object[] { });
                PrxLog.WriteException(ex);
                return GenerateJsonResult(ex);
            }
        }

        /// <summary>
        /// Removes the host's membership in groupId, unless the host belongs to exactly one group.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult RemoveHostFromGroup(string hostKey, Guid groupId)
        {
            try
            {
                if (!string.IsNullOrEmpty(hostKey) && !ProxyUtils.ValidateKeyPattern(hostKey))
                {
                    PrxLog.WriteWarning("HostsController::RemoveHostFromGroup - Invalid hostKey:{0} value passed.", hostKey);
                    throw new BrineLioException("Host key is invalid.");
                }

                if (CheckInitialization(true))
                {
                    // The data manager is disposed on every path out of the block, including the
                    // early UNMANAGE return.
                    using (var dm = new Proxy.Data.PrxHostDataManager())
                    {
                        // The key is a two-character prefix followed by the host's Guid, or by a
                        // virtual host's id (the gateway's web services host), whose Guid is the
                        // MD5 hash of it, as the import keeps it. With exactly
                        // one membership nothing is removed and the client gets "UNMANAGE"
                        // instead, while zero or several memberships go on to removal.
                        if (dm.MembershipCount(ProxyUtils.HostIdOfKey(hostKey)) == 1)
                        {
                            // last group, force "All Hosts"
                            return GenerateJsonResult("UNMANAGE");
                        }

                        // The membership count covers all of the host's groups, not groupId alone,
                        // so this gateway call is made whenever the count is other than one.
                        GatewayContext.ProxyGatewayManager.RemoveGroupMember(hostKey, groupId);
                        return JsonEmptyResult();
                    }
                }

                PrxLog.WriteWarning(
                    "HostsController::RemoveHostFromGroup::GatewayDisconnect", new object[] { });
                LogOffRedirectError = CheckInitializationFailedError();
                return GenerateJsonResultLogoff(CheckInitializationFailedError());
            }
            catch (Exception ex)
            {
                PrxLog.WriteWarning("HostsController::RemoveHostFromGroup", new object[] { });
                PrxLog.WriteException(ex);
                return GenerateJsonResult(ex);
            }
        }

        /// <summary>
        /// Makes an unmanaged host managed, but only when CheckPermission(1024,
        /// GatewayAccess.DataMaxAccess) passes. Otherwise NOTPERMITTED is returned as an ordinary
        /// JSON result, not as an exception.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult MoveToManagedGroup(string hostKey)
        {
            try
            {
                if (!string.IsNullOrEmpty(hostKey) && !ProxyUtils.ValidateKeyPattern(hostKey))
                {
                    PrxLog.WriteWarning("HostsController::MoveToManagedGroup - Invalid hostKey:{0} value passed.", hostKey);
                    throw new BrineLioException("Host key is invalid.");
                }

                if (CheckInitialization(true))
                {
                    var sm = GatewayContext.SecurityManager;
                    if (sm.CheckPermission(1024, GatewayAccess.DataMaxAccess))
                    {
                        GatewayContext.ProxyGatewayManager.MoveHostToManaged(hostKey);
                        return JsonEmptyResult();

                    }
                    else
                    {
                        // Nothing on the gateway is changed when permission is refused.
                        return GenerateJsonResult(NOTPERMITTED);
                    }
                }

                PrxLog.WriteWarning(
                    "HostsController::MoveToManagedGroup::GatewayDisconnect", new object[] { });
                LogOffRedirectError = CheckInitializationFailedError();
                return GenerateJsonResultLogoff(CheckInitializationFailedError());
            }
            catch (Exception ex)
            {
                PrxLog.WriteWarning("HostsController::MoveToManagedGroup", new object[] { });
                PrxLog.WriteException(ex);
                return GenerateJsonResult(ex);
            }
        }

        /// <summary>
        /// Follows MoveToManagedGroup with the same key rule and permission check, but calls
        /// MoveHostToUnmanaged with false as its second argument.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult MoveToUnManagedGroup(string hostKey)
        {
            try
            {

                if (!string.IsNullOrEmpty(hostKey) && !ProxyUtils.ValidateKeyPattern(hostKey))
                {
                    PrxLog.WriteWarning("HostsController::MoveToUnManagedGroup - Invalid hostKey:{0} value passed.", hostKey);
                    throw new BrineLioException("Host key is invalid.");
                }

                if (CheckInitialization(true))
                {
                    var sm = GatewayContext.SecurityManager;
                    if (sm.CheckPermission(1024, GatewayAccess.DataMaxAccess))
                    {
                        // Reached only after both the key check and the permission check have
                        // passed.
                        GatewayContext.ProxyGatewayManager.MoveHostToUnmanaged(hostKey, false);
                        return JsonEmptyResult();

                    }
                    else
                    {
                        return GenerateJsonResult(NOTPERMITTED);
                    }
                }

                PrxLog.WriteWarning(
                    "HostsController::MoveToUnManagedGroup::GatewayDisconnect", new object[] { });
                LogOffRedirectError = CheckInitializationFailedError();
                return GenerateJsonResultLogoff(CheckInitializationFailedError());
            }
            catch (Exception ex)
            {
                PrxLog.WriteWarning("HostsController::MoveToUnManagedGroup", new object[] { });
                PrxLog.WriteException(ex);
                return GenerateJsonResult(ex);
            }
        }
    }
}
