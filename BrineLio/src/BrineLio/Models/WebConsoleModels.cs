/*
 * Plain data shapes for the web console: group search criteria, the flags behind the single and
 * multiple host context menus, the cells and rows of an exported list, and the nodes of the
 * access-rights tree. None of them reads data on its own; callers fill them in.
 */
using System;
using System.Collections.Generic;
using DocumentFormat.OpenXml.Spreadsheet;
using Proxy.Common.Enums;

namespace BrineLio.Models
{
    /// <summary>What a group list query asks for; built by RefactorController.GenerateGroupSearchParams.</summary>
    public class UserGroupSearchCriteria
    {
        /// <summary>
        /// Passed as the token to the group query.
        /// </summary>
        public int TokenId { get; set; }
        public Guid? GroupId { get; set; }
        /// <summary>
        /// An empty name is turned into null by the group query, so it does not filter.
        /// </summary>
        public string GroupName { get; set; }
        public int GroupType { get; set; }
        public int? MaxLevel { get; set; }
        public UserCategoryEnum UserCategory { get; set; }
        public string SortExpression { get; set; }
        /// <summary>
        /// When true, the group query returns every group as for an administrator, and each group's
        /// IsGWAAccessAllowed is set to this value.
        /// </summary>
        public bool IsAdmin { get; set; }
        public bool EncodeGroupName { get; set; }
    }
}

namespace BrineLio.Models.Hosts
{
    /// <summary>The flags deciding which entries a host's context menu offers.</summary>
    public class HostContextMenu
    {
        public string HostId { get; set; }
        public string HostKey { get; set; }
        public string StationName { get; set; }
        public string HostProtocol { get; set; }
        /// <summary>
        /// UserCategoryAllow is true only for Administrator, so a SystemAdministrator gets false
        /// there even though the repositories let both categories see everything.
        /// </summary>
        public UserCategoryEnum UserCategory { get; set; }
        /// <summary>Only administrators may change a host's group membership.</summary>
        public bool UserCategoryAllow => UserCategory == UserCategoryEnum.Administrator;
        public int Transience { get; set; }
        public bool IsHostManaged { get; set; }
        public bool IsHostVirtual { get; set; }
        public bool IsWin { get; set; }
        public bool IsRecordingActive { get; set; }
        public bool ManageHostPermission { get; set; }
        public bool DeleteHostPermission { get; set; }
        public bool HostSecurityPermission { get; set; }
        public bool EditHostSettingsPermission { get; set; }
        public bool StartRecordingPermission { get; set; }
        public bool ModifyActiveRecordingPermission { get; set; }
        public bool RemoteTerminalPermission { get; set; }
        public bool RemoteManagementPermission { get; set; }
        public bool RecordingCapabilityEnabled { get; set; }
        public bool RemoteTerminalEnabled { get; set; }
        public bool RemoteManagementEnabled { get; set; }
        public bool DisplayClickOnceLink { get; set; }
        public bool DisplayWebRCLink { get; set; }
        public bool DisplayMasterLink { get; set; }
        public bool ViewRecordedSessions { get; set; }
    }

    /// <summary>The context menu of a multiple host selection, with the counts of each kind selected.</summary>
    public class MultiHostContextMenu
    {
        public UserCategoryEnum UserCategory { get; set; }
        public bool ManageHostPermission { get; set; }
        public bool DisplayClickOnceLink { get; set; }
        public bool DisplayWebRCLink { get; set; }
        /// <summary>
        /// The counts of normal, transient, HOD and recording-transient hosts in the selection.
        /// </summary>
        public int NormalHosts { get; set; }
        public int TransientHosts { get; set; }
        public int HodHosts { get; set; }
        public int RecTransientHosts { get; set; }
    }
}

namespace BrineLio.Models.Misc
{
    /// <summary>One cell of an exported list (Excel or CSV).</summary>
    public partial class ExpCell
    {
        /// <summary>
        /// A new cell is an OpenXml inline string until ValueType is changed.
        /// </summary>
        public ExpCell(string value) { Value = value; ValueType = CellValues.InlineString; }
        public string Value { get; set; }
        public CellValues ValueType { get; set; }
    }

    public class ExpRow
    {
        /// <summary>
        /// Keeps the list that was passed, not a copy, so later changes to that list show in the
        /// row.
        /// </summary>
        public ExpRow(List<ExpCell> cells) { ExpCells = cells; }
        public List<ExpCell> ExpCells { get; }
    }
}

namespace BrineLio.Models.Home { }
namespace BrineLio.Models.Accounts { }

namespace BrineLio.Models
{
    /// <summary>A node of the access-rights tree (field names as the client tree reads them).</summary>
    public class AceItemModel
    {
        /// <summary>
        /// The lowercase names are the member names the client tree reads when these objects are
        /// serialized.
        /// </summary>
        public string text { get; set; }
        public string id { get; set; }
        public bool enabled { get; set; }
        public bool isSelected { get; set; }
        public bool expanded { get; set; }
        public bool hasChildren { get; set; }
        public bool checkable { get; set; }
    }

    public class AceItemModelCollection : List<AceItemModel> { }
}
