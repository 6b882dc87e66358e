/*
 * Handles hosts-page POST requests: gateway commands (disconnect a host's services or one service,
 * disconnect a control connection, send wake-on-LAN, queue a status update, stop a host instance),
 * upkeep of the session set of expanded group nodes, and building group data for a tree and a tree
 * list. The gateway actions and SelectGroups act only when CheckInitialization returns true,
 * otherwise they return a logoff JSON result; they also turn InvalidSessionStartException into a
 * logoff with SERVERSESSIONERROR, and log other exceptions. Expanded-node state is shared through
 * ExpandedGroupNodes and the session flag "ExpandedGroupNodesInit": SelectGroups reads the flag
 * after InitExpandedGrupNodes, and BuildGroupsTree clears it after the first build.
 * SelectedGroupsDisplay relies on ExtractTreeListGroups to turn a comma-separated id list into a
 * parent-linked list for the Kendo tree data source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;
using Kendo.Mvc.Extensions;
using Kendo.Mvc.UI;
using Proxy.Common.Utils;
using Proxy.Entity.Web;
using BrineLio.Core;
using Proxy.Common.Enums;
using Proxy.Entity;
using BrineLio.Helpers;
using BrineLio.Models;
using Proxy.Data;
using Proxy.Common;
using PrxException = Proxy.PrxException;

namespace BrineLio.Controllers
{
    public partial class HostsController : RefactorController
    {
        #region Actions
        #region Post Actions
        /// <summary>
        /// Asks the gateway to disconnect every active service of a host, always leaving the
        /// management service until the others are done. A null or empty hostKey skips the pattern
        /// check and is passed to the data manager as is.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DisconnectServices(string hostKey)
        {
            const string Method = "HostsController::DisconnectServices";
            // One local reference to GatewayContext is used for every disconnect call in the loop
            // and after it.
            GatewayContext proxyGatewayContext = GatewayContext;

            try
            {
                // Only non-empty keys are pattern-checked; a bad key throws BrineLioException,
                // which the general catch below logs and returns as a JSON error.
                if (!string.IsNullOrEmpty(hostKey) && !ProxyUtils.ValidateKeyPattern(hostKey))
                {
                    LogManager.PrxLog.WriteWarning("HostsController::DisconnectServices - Invalid hostKey:{0} value passed.", hostKey);
                    throw new PrxException.BrineLioException("Host key is invalid.");
                }
                if (CheckInitialization())
                {
                    using (var activeDataManager = new PrxActiveDataManager())
                    {
                        var managementServiceId = 0L;
                        var services = (List<ActiveHostService>)activeDataManager.GetActiveHostServices(hostKey, GatewayUserTimeOffset, UserDateTimeFormat);
                        foreach (var service in services)
                        {
                            // The management service is not disconnected in the loop; its id is
                            // saved so it goes last, and if several entries are Management only
                            // the last one's id is kept.
                            if (service.EnumService == HostService.Management)
                            {
                                managementServiceId = service.Id;
                                continue;
                            }

                            // Service ids are sent in the hex form made by ConvertIdToHex, not as
                            // decimal numbers.
                            proxyGatewayContext.ProxyGatewayManager.DisconnectHostService(hostKey, ProxyUtils.ConvertIdToHex(service.Id));
                        }

                        // Zero means no management service was seen. Example: services 7 (other)
                        // and 5 (Management) give disconnect calls for 7 first, then 5.
                        if (managementServiceId != 0)
                        {
                            proxyGatewayContext.ProxyGatewayManager.DisconnectHostService(
                                hostKey, ProxyUtils.ConvertIdToHex(managementServiceId));
                        }
                    }

                    return JsonEmptyResult();
                }
                LogManager.PrxLog.WriteWarning("{0}::GatewayDisconnect", Method);

                // The logoff error is stored in LogOffRedirectError and also sent in the JSON
                // result, so both carry the same message.
                LogOffRedirectError = CheckInitializationFailedError();
                return GenerateJsonResultLogoff(CheckInitializationFailedError());
            }
            catch (PrxException.InvalidSessionStartException)
            {
                LogManager.PrxLog.WriteWarning("{0}::InvalidSessionStart", Method);
                LogOffRedirectError = SERVERSESSIONERROR;
                return GenerateJsonResultLogoff(SERVERSESSIONERROR);
            }
            catch (Exception ex)
            {
                // Any other failure is logged as a warning plus the full exception, and the client
                // gets a JSON error instead of being logged off.
                LogManager.PrxLog.WriteWarning("{0}", Method);

                LogManager.PrxLog.WriteException(ex);

                return GenerateJsonResult(ex);
            }
        }

        /// <summary>
        /// Disconnects a single active service whose id arrives as decimal text; unlike
        /// DisconnectServices, hostKey is not pattern-checked here.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DisconnectService(string hostKey, string activeHostId)
        {
            const string Method = "HostsController::DisconnectService";

            try
            {
                if (CheckInitialization())
                {
                    long actId;
                    // An empty or null id throws BrineLioException, which the general catch
                    // returns as a JSON error.
                    if (!string.IsNullOrEmpty(activeHostId))
                    {
                        // long.Parse throws on non-numeric or out-of-range text, also ending in
                        // the general catch; for example "255" is parsed and then sent in hex
                        // form.
                        actId = long.Parse(activeHostId);
                        GatewayContext.ProxyGatewayManager.DisconnectHostService(hostKey, ProxyUtils.ConvertIdToHex(actId));
                    }
                    else
                        throw new PrxException.BrineLioException("Invalid activeHostId");

                    ProxyUtils.ConvertIdToHex(actId);

                    return JsonEmptyResult();
                }
                LogManager.PrxLog.WriteWarning("HostsController::DisconnectService::GatewayDisconnect");

                LogOffRedirectError = CheckInitializationFailedError();
                return GenerateJsonResultLogoff(CheckInitializationFailedError());
            }
            catch (PrxException.InvalidSessionStartException)
            {
                LogManager.PrxLog.WriteWarning("{0}::InvalidSessionStart", Method);
                LogOffRedirectError = SERVERSESSIONERROR;
                return GenerateJsonResultLogoff(SERVERSESSIONERROR);
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteWarning("{0}", Method);

                LogManager.PrxLog.WriteException(ex);

                return GenerateJsonResult(ex);
            }
        }

        /// <summary>
        /// Passes workstationId to the gateway unchecked, once initialization succeeds.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DisconnectHostControlConnection(string workstationId)
        {
            const string Method = "HostsController::DisconnectHostControlConnection";

            try
            {
                if (CheckInitialization())
                {
                    GatewayContext.ProxyGatewayManager.DisconnectHostControlConnection(workstationId);

                    return JsonEmptyResult();
                }
                LogManager.PrxLog.WriteWarning("HostsController::DisconnectHostControlConnection::GatewayDisconnect");

                LogOffRedirectError = CheckInitializationFailedError();
                return GenerateJsonResultLogoff(CheckInitializationFailedError());
            }
            catch (PrxException.InvalidSessionStartException)
            {
                LogManager.PrxLog.WriteWarning("{0}::InvalidSessionStart", Method);
                LogOffRedirectError = SERVERSESSIONERROR;
                return GenerateJsonResultLogoff(SERVERSESSIONERROR);
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteWarning("{0}", Method);

                LogManager.PrxLog.WriteException(ex);

                return GenerateJsonResult(ex);
            }
        }

        /// <summary>
        /// Asks the gateway to send a wake-on-LAN for the host; an empty key skips the pattern
        /// check and reaches SendWOL as is.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult SendWakeOnLAN(string hostKey)
        {
            const string Method = "HostsController::SendWakeOnLAN";

            try
            {
                if (!string.IsNullOrEmpty(hostKey) && !ProxyUtils.ValidateKeyPattern(hostKey))
                {
                    LogManager.PrxLog.WriteWarning("HostsController::SendWakeOnLAN - Invalid hostKey:{0} value passed.", hostKey);
                    throw new PrxException.BrineLioException("Host key is invalid.");
                }
                if (CheckInitialization())
                    GatewayContext.ProxyGatewayManager.SendWOL(hostKey);
                else
                {
                    LogManager.PrxLog.WriteWarning("HostsController::SendWakeOnLAN::GatewayDiscnnect");

                    LogOffRedirectError = CheckInitializationFailedError();
                    return GenerateJsonResultLogoff(CheckInitializationFailedError());
                }

                return JsonEmptyResult();
            }
            catch (PrxException.InvalidSessionStartException)
            {
                LogManager.PrxLog.WriteWarning("HostsController::SendWakeOnLAN::InvalidSessionStart");
                LogOffRedirectError = SERVERSESSIONERROR;
                return GenerateJsonResultLogoff(SERVERSESSIONERROR);
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteWarning("{0}", Method);

                LogManager.PrxLog.WriteException(ex);

                return GenerateJsonResult(ex);
            }
        }

        /// <summary>
        /// Asks the gateway to queue a status update for the host, with the same key check and
        /// logoff handling as SendWakeOnLAN.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult QueueStatusUpdate(string hostKey)
        {
            const string Method = "HostsController::QueueStatusUpdate";

            try
            {
                if (!string.IsNullOrEmpty(hostKey) && !ProxyUtils.ValidateKeyPattern(hostKey))
                {
                    LogManager.PrxLog.WriteWarning("HostsController::QueueStatusUpdate - Invalid hostKey:{0} value passed.", hostKey);
                    throw new PrxException.BrineLioException("Host key is invalid.");
                }
                if (CheckInitialization())
                {
                    GatewayContext.ProxyGatewayManager.QueueHostStatusUpdate(hostKey);

                }
                else
                {
                    LogManager.PrxLog.WriteWarning("HostsController::QueueStatusUpdate::GatewayDiscnnect");

                    LogOffRedirectError = CheckInitializationFailedError();
                    return GenerateJsonResultLogoff(CheckInitializationFailedError());
                }

                return JsonEmptyResult();
            }
            catch (PrxException.InvalidSessionStartException)
            {
                LogManager.PrxLog.WriteWarning("HostsController::QueueStatusUpdate::InvalidSessionStart");
                LogOffRedirectError = SERVERSESSIONERROR;
                return GenerateJsonResultLogoff(SERVERSESSIONERROR);
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteWarning("{0}", Method);

                LogManager.PrxLog.WriteException(ex);

                return GenerateJsonResult(ex);
            }
        }

        /// <summary>
        /// Asks the gateway to stop the host instance; the key check and error paths match the
        /// other single-host actions.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult StopHostInstance(string hostKey)
        {
            const string method = "HostsController::StopHostInstance";

            try
            {
                if (!string.IsNullOrEmpty(hostKey) && !ProxyUtils.ValidateKeyPattern(hostKey))
                {
                    LogManager.PrxLog.WriteWarning("HostsController::StopHostInstance - Invalid hostKey:{0} value passed.", hostKey);
                    throw new PrxException.BrineLioException("Host key is invalid.");
                }
                if (CheckInitialization())
                {
                    GatewayContext.ProxyGatewayManager.StopHostInstance(hostKey);
                }
                else
                {
                    LogManager.PrxLog.WriteWarning("{0}::GatewayDiscnnect", method);

                    LogOffRedirectError = CheckInitializationFailedError();
                    return GenerateJsonResultLogoff(CheckInitializationFailedError());
                }

                return JsonEmptyResult();
            }
            catch (PrxException.InvalidSessionStartException)
            {
                LogManager.PrxLog.WriteWarning("{0}::InvalidSessionStart", method);
                LogOffRedirectError = SERVERSESSIONERROR;
                return GenerateJsonResultLogoff(SERVERSESSIONERROR);
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteWarning("{0}", method);

                LogManager.PrxLog.WriteException(ex);

                return GenerateJsonResult(ex);
            }
        }

        /// <summary>
        /// Marks a tree group as expanded in the session set; an id already present leaves the set
        /// untouched. This works without CheckInitialization.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult AddGroupToExpandedNodes(Guid groupId)
        {
            const string Method = "HostsController::AddGroupToExpandedNodes";

            try
            {
                // InitExpandedGrupNodes runs before ExpandedGroupNodes is read, as in every action
                // here that touches the set.
                InitExpandedGrupNodes();
                var areas = ExpandedGroupNodes;
                if (!areas.Contains(groupId))
                {
                    areas.Add(groupId);
                    // The changed set is written back through the property setter, and only when
                    // something was added.
                    ExpandedGroupNodes = areas;
                }
                return JsonEmptyResult();
            }
            catch (Exception ex)
            {
                Proxy.Log.LogManager.PrxLog.WriteWarning("{0}", Method);

                LogManager.PrxLog.WriteException(ex);

                // This action passes the exception itself to GenerateJsonResultError, while the
                // two remove actions send UNEXPECTEDERROR.
                return GenerateJsonResultError(ex);
            }
        }

        /// <summary>
        /// Removes a group from the expanded set when the tree node collapses; an absent id leaves
        /// the set as it is.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult RemoveGroupFromExpandedNodes(Guid groupId)
        {
            const string Method = "HostsController::RemoveGroupFromExpandedNodes";

            try
            {
                InitExpandedGrupNodes();
                var areas = ExpandedGroupNodes;
                if (areas.Contains(groupId))
                {
                    areas.Remove(groupId);
                    ExpandedGroupNodes = areas;
                }
                return JsonEmptyResult();
            }
            catch (Exception ex)
            {
                Proxy.Log.LogManager.PrxLog.WriteWarning("{0}", Method);

                LogManager.PrxLog.WriteException(ex);

                return GenerateJsonResultError(UNEXPECTEDERROR);
            }
        }

        /// <summary>
        /// Empties the expanded set; the setter runs only when the set held at least one id.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult RemoveAllGroupsFromExpandedNodes()
        {
            const string Method = "HostsController::RemoveAllGroupsFromExpandedNodes";

            try
            {
                InitExpandedGrupNodes();
                var areas = ExpandedGroupNodes;
                if (areas.Count > 0)
                {
                    areas.Clear();
                    ExpandedGroupNodes = areas;
                }
                return JsonEmptyResult();
            }
            catch (Exception ex)
            {
                Proxy.Log.LogManager.PrxLog.WriteWarning("{0}", Method);

                LogManager.PrxLog.WriteException(ex);

                return GenerateJsonResultError(UNEXPECTEDERROR);
            }
        }

        /// <summary>
        /// Returns the group tree as JSON nodes; with clearCache true, ClearUserGroupsCache runs
        /// before the groups are fetched, so the fetch below starts after the cache is cleared.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult SelectGroups(Guid groupId, bool clearCache)
        {
            const string Method = "HostsController::SelectGroups";

            try
            {
                if (CheckInitialization())
                {
                    if (clearCache)
                    {
                        ClearUserGroupsCache();
                    }

                    InitExpandedGrupNodes();
                    // The first-run flag is read after InitExpandedGrupNodes and decides whether
                    // BuildGroupsTree opens all ordinary root groups.
                    var isFirstRun = (bool)HttpContext.Session["ExpandedGroupNodesInit"];

                    // Groups are fetched for the current user and then filtered through
                    // ApplyUserGroupSecurity before the tree is built.
                    var subItems = ApplyUserGroupSecurity(SessionUserGroupRepository.GetGroupsForUser(GenerateGroupSearchParams(), IsOperationModeHosted));

                    // BuildGroupsTree may add ids to the passed set on the first run and save it
                    // back to ExpandedGroupNodes.
                    var nodes = BuildGroupsTree(ref subItems, ExpandedGroupNodes, isFirstRun);

                    return Json(nodes, JsonRequestBehavior.DenyGet);
                }
                LogManager.PrxLog.WriteWarning("HostsController::SelectGroups::GatewayDisconnect");

                LogOffRedirectError = CheckInitializationFailedError();
                return GenerateJsonResultLogoff(CheckInitializationFailedError());


            }
            catch (PrxException.InvalidSessionStartException)
            {
                LogManager.PrxLog.WriteWarning("HostsController::SelectGroups::InvalidSessionStart");
                LogOffRedirectError = SERVERSESSIONERROR;
                return GenerateJsonResultLogoff(SERVERSESSIONERROR);
            }

            catch (Exception ex)
            {
                Proxy.Log.LogManager.PrxLog.WriteWarning("{0}", Method);

                LogManager.PrxLog.WriteException(ex);

                // Unlike the other actions, any failure here logs the user off: DBCONNECTIONERROR
                // when IsSqlException is true, otherwise UNEXPECTEDERROR.
                LogOffRedirectError = IsSqlException(ex) ? DBCONNECTIONERROR : UNEXPECTEDERROR;
                return GenerateJsonResultLogoff(LogOffRedirectError);
            }
        }


        #endregion


        #region Private Members

        /// <summary>
        /// Builds the root nodes in a fixed order: My Hosts first, then ordinary root groups by
        /// name, then system-info roots, then the unmanaged group last. Root means ParentGroupId is
        /// null and GroupType is not UPMSystemInfo.
        /// </summary>
        private List<TreeViewNode> BuildGroupsTree(ref IEnumerable<UserGroup> groups, HashSet<Guid> expandedGroups, bool firstRun)
        {
            // Holds the unmanaged root; if several roots are unmanaged, only the last one in name
            // order is kept.
            TreeViewNode middleTreeNode = null;
            var unmanagedNodeCollection = new List<TreeViewNode>();
            var esrNodeCollection = new List<TreeViewNode>();

            // The group whose id equals SessionRepository.MyHostId becomes a leaf node with no
            // children.
            var myHostsNode = groups.Where(g => g.GroupId == SessionRepository.MyHostId).FirstOrDefault();
            if (myHostsNode != null)
            {
                var g = myHostsNode;
                unmanagedNodeCollection.Add(new TreeViewNode
                {
                    Id = g.GroupId.ToString().ToLower(),
                    Items = null,
                    Text = g.GroupName,
                    HasChildren = false,
                    Desc = g.GroupDescription,
                    CM = g.ContextMenu,
                });
            }
            else
            {
                var sb = new StringBuilder();
                sb.Append("{\"text\":\"View Details...\"},");

                var cm = "[" + sb.ToString().TrimEnd(new[] { ',' }) + "]";

                unmanagedNodeCollection.Add(new TreeViewNode
                {
                    Id = SessionRepository.MyHostId.ToString().ToLower(),
                    Items = null,
                    Text = "My Hosts",
                    Desc = "My Hosts",
                    HasChildren = false,
                    CM = cm
                });
            }

            foreach (var group in groups.Where(g => g.ParentGroupId == null && g.GroupType != GroupType.UPMSystemInfo).OrderBy(o => o.GroupName))
            {
                if (group != null && group.IsGroupTypeSystemInfo)
                {
                    List<TreeViewNode> items = null;

                    // Children are built only when some group names this one as parent; otherwise
                    // Items is null, while HasChildren still comes from the group.
                    if (groups.Count(g => g.ParentGroupId == group.GroupId) > 0)
                        items = BuildGroupsTreeNodes(ref groups, group.GroupId, expandedGroups);

                    esrNodeCollection.Add(new TreeViewNode
                    {
                        Id = group.GroupId.ToString().ToLower(),
                        Text = group.GroupName,
                        Items = items,
                        HasChildren = group.HasChildren,
                        Expanded = expandedGroups.Contains(group.GroupId),
                        Desc = group.GroupDescription,
                        CM = group.ContextMenu,
                    });
                }
                else if (group != null && group.IsGroupTypeUnmanaged)
                {
                    middleTreeNode = new TreeViewNode
                    {
                        Id = group.GroupId.ToString().ToLower(),
                        Text = group.GroupName,
                        Items = null,
                        HasChildren = false,
                        Desc = group.GroupDescription,
                        CM = group.ContextMenu,
                    };
                }
                else
                {
                    // On the first run each ordinary root is added to the expanded set, so the
                    // first tree opens them; system-info and unmanaged roots are not added.
                    if (firstRun && !expandedGroups.Contains(group.GroupId))
                        expandedGroups.Add(group.GroupId);

                    List<TreeViewNode> items = null;
                    if (groups.Count(g => g.ParentGroupId == group.GroupId) > 0)
                        items = BuildGroupsTreeNodes(ref groups, group.GroupId, expandedGroups);


                    unmanagedNodeCollection.Add(new TreeViewNode
                    {
                        Id = group.GroupId.ToString().ToLower(),
                        Text = group.GroupName,
                        Items = items,
                        HasChildren = group.HasChildren,
                        Expanded = expandedGroups.Contains(group.GroupId),
                        Desc = group.GroupDescription,
                        CM = group.ContextMenu,
                    });
                }
            }

            // System-info roots follow the ordinary ones, and the unmanaged node is appended after
            // both.
            if (esrNodeCollection.Count > 0)
                unmanagedNodeCollection.AddRange(esrNodeCollection);
            if (middleTreeNode != null)
                unmanagedNodeCollection.Add(middleTreeNode);
            // After the first run the expanded set is saved and the flag turned off, so later
            // builds keep the user's own expand and collapse choices.
            if (firstRun)
            {
                ExpandedGroupNodes = expandedGroups;
                HttpContext.Session["ExpandedGroupNodesInit"] = false;
            }

            return unmanagedNodeCollection;
        }

        /// <summary>
        /// Builds the children of one parent, depth-first, recursing on the HasChildren flag rather
        /// than on a child count. ParentGroupId links are expected to form a tree. Expanded is
        /// taken from the set at each level, so deeper nodes open only when the user opened them.
        /// </summary>
        private List<TreeViewNode> BuildGroupsTreeNodes(ref IEnumerable<UserGroup> groups, Guid parentGroupId, HashSet<Guid> expandedGroups)
        {
            var list = new List<TreeViewNode>();
            foreach (var group in groups.Where(g => g.ParentGroupId == parentGroupId))
            {
                List<TreeViewNode> items = null;

                if (group.HasChildren)
                    items = BuildGroupsTreeNodes(ref groups, group.GroupId, expandedGroups);

                list.Add(new TreeViewNode
                {
                    Id = group.GroupId.ToString().ToLower(),
                    Text = group.GroupName,
                    Items = items,
                    HasChildren = group.HasChildren,
                    Expanded = expandedGroups.Contains(group.GroupId),
                    Desc = group.GroupDescription,
                    CM = group.ContextMenu,
                });
            }

            return list;
        }
        #endregion
        #endregion Actions

        #region Actions

        #region Get Actions

        /// <summary>
        /// Returns the chosen groups and their descendants as a Kendo tree-list result. It has no
        /// CheckInitialization or try/catch; groups are fetched with
        /// GenerateGroupSearchParams(false).
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult SelectedGroupsDisplay([DataSourceRequest]DataSourceRequest request, string groupIds)
        {
            var subItems = SessionUserGroupRepository.GetGroupsForUser(GenerateGroupSearchParams(false), IsOperationModeHosted);
            // ToTreeDataSourceResult links rows through GroupId and ParentGroupId and maps each
            // row with ToUserGroupModel.
            var result = ExtractTreeListGroups(ref subItems, groupIds).ToTreeDataSourceResult(request,
                e => e.GroupId,
                e => e.ParentGroupId,
                e => e.ToUserGroupModel()
                );

            return Json(result, JsonRequestBehavior.DenyGet);

        }

        /// <summary>
        /// Turns a comma-separated id list into the selected groups plus the descendants gathered
        /// by SelectedGroupsNode, with roots re-parented and ordered for display.
        /// </summary>
        private List<UserGroup> ExtractTreeListGroups(ref IEnumerable<UserGroup> groups, string selectedGroupIds)
        {
            var groupsHash = new HashSet<Guid>();
            var selectedGroupsHash = new HashSet<Guid>();

            if (!string.IsNullOrEmpty(selectedGroupIds))
            {
                Guid gID;

                // Ids that fail Guid.TryParse are ignored and repeats skipped; for example
                // "x,G1,G1,G2" yields G1 and G2.
                foreach (var selectedGroup in selectedGroupIds.Split(','))
                {
                    if (Guid.TryParse(selectedGroup, out gID))
                    {
                        // groupsHash starts equal to selectedGroupsHash but is passed by ref to
                        // SelectedGroupsNode, and is the set checked when parents are cleared
                        // below.
                        if (groupsHash.Contains(gID)) continue;
                        groupsHash.Add(gID);
                        selectedGroupsHash.Add(gID);
                    }
                }
            }

            var newSubItems = new List<UserGroup>();
            foreach (var groupId in selectedGroupsHash.AsEnumerable())
            {
                // Selected ids that are not among the user's groups are skipped.
                var node = groups.Where(p => p.GroupId == groupId).FirstOrDefault();
                if (node == null) continue;
                newSubItems.Add(node);
                if (node.HasChildren)
                {
                    SelectedGroupsNode(ref newSubItems, ref groupsHash, ref groups, node.GroupId);
                    // If no children of the node ended up in the list, HasChildren is set to false
                    // on the group object itself.
                    if (newSubItems.Where(g => g.ParentGroupId == node.GroupId).Count() == 0)
                        node.HasChildren = false;
                }
            }

            // A parent outside groupsHash is cleared, so the item becomes a root; selecting only
            // child C of group P makes C a root.
            foreach (var node in newSubItems)
            {
                if (node.ParentGroupId != null)
                    if (!groupsHash.Contains(node.ParentGroupId.Value))
                        node.ParentGroupId = null;
            }

            // A single item is returned as is, without the root ordering below.
            if (newSubItems.Count == 1)
                return newSubItems;

            var esrlGroups = new List<UserGroup>();
            var unmanaged = new List<UserGroup>();
            // Roots are taken in name order; each root is followed by the descendants that
            // TreeListGroupsNode adds, non-system-info roots first and system-info roots appended
            // at the end.
            foreach (var selectedGroup in newSubItems.Where(g => g.ParentGroupId == null).OrderBy(o => o.GroupName))
            {
                if (selectedGroup == null) continue;

                if (selectedGroup.IsGroupTypeSystemInfo)
                {
                    esrlGroups.Add(selectedGroup);
                    if (newSubItems.Count(g => g.ParentGroupId == selectedGroup.GroupId) > 0)
                        TreeListGroupsNode(ref esrlGroups, ref newSubItems, selectedGroup.GroupId);
                }
                else
                {
                    unmanaged.Add(selectedGroup);
                    if (newSubItems.Count(g => g.ParentGroupId == selectedGroup.GroupId) > 0)
                        TreeListGroupsNode(ref unmanaged, ref newSubItems, selectedGroup.GroupId);
                }
            }

            if (esrlGroups.Count > 0)
                unmanaged.AddRange(esrlGroups);

            return unmanaged;
        }

        #endregion
        #endregion

    }
}
