using System;
using Proxy.Common.Enums;
using Proxy.Data;
using Proxy.Entity.Web;

namespace BrineLio.Models
{
    public static partial class SessionUserGroupRepository
    {
        /// <summary>The groups holding a host (by its workstation id) that the token's account sees; all of them with gateway-administrator access.</summary>
        public static UserGroupCollection GetGroupForHost(Guid hostId, int tokenId, bool isGWAAccessAllowed)
        {
            using (var dm = new PrxGroupDataManager())
            {
                var groups = dm.GetGroupsForHost(hostId, tokenId, isGWAAccessAllowed);
                groups.ForEach(g => g.IsGWAAccessAllowed = isGWAAccessAllowed);
                return groups;
            }
        }
    }
}

namespace BrineLio.Models.Misc
{
    /// <summary>The export popup's choices: columns, file type, rows, and the list (section) exported.</summary>
    public class Export
    {
        public ExportMode ExptMode { get; set; }
        public ExportTo ExptTo { get; set; }
        public ExportPage ExptPage { get; set; }
        public string ExptTarget { get; set; }
        public string ExptTargetDisplay { get; set; }
        /// <summary>The expPage value the section's export action reads as the current page (the other of 0 and 1: all pages).</summary>
        public int CurrentPageValue { get; set; }
        /// <summary>The expType value the section's export action reads as CSV (the other of 0 and 1: Excel).</summary>
        public int CsvValue { get; set; }
    }

    /// <summary>The start-recording popup: host, extension tag and length in minutes.</summary>
    public class RecordingParam
    {
        public string HostKey { get; set; }
        public string ExtensionTag { get; set; }
        public int RecordingDuration { get; set; }
    }
}

namespace BrineLio.Models.Users
{
    /// <summary>The add/edit group popup's group.</summary>
    public class UserGroupNode
    {
        public Guid GroupId { get; set; }
        public string DisplayGroupId { get; set; }
        public string ParentGroupId { get; set; }
        public string GroupName { get; set; }
        public string GroupDescription { get; set; }
        public bool InheritPermissions { get; set; }
        public bool ModifyPermission { get; set; }
        public GroupType GroupType { get; set; }
    }
}
