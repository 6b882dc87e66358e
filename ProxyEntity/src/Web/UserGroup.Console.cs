using System;
using Proxy.Common.Enums;

namespace Proxy.Entity.Web
{
    /// <summary>A group in the console's group tree, with the user's rights on it; its kind is read from GroupType.</summary>
    public partial class UserGroup
    {
        public Guid? ParentGroupId { get; set; }
        public int Level { get; set; }
        public bool HasChildren { get; set; }
        public bool InheritPermissions { get; set; }
        /// <summary>The names of the groups above this one, joined with " &gt; "; empty for a root group.</summary>
        public string GroupParentPath { get; set; }

        public string GroupNameWithParentPath
        {
            get { return string.IsNullOrEmpty(GroupParentPath) ? GroupName : GroupParentPath + " > " + GroupName; }
        }

        public int GroupMaxAccess { get; set; }
        public int HostMaxAccess { get; set; }
        public int SessionMaxAccess { get; set; }
        public bool AddPermission { get; set; }
        public bool ModifyPermission { get; set; }
        public bool MovePermission { get; set; }

        public bool IsGroupTypeNormal { get { return GroupType == GroupType.GrpUserFolder; } }
        public bool IsGroupTypeAD { get { return GroupType == GroupType.GrpActiveDirectory; } }
        public bool IsGroupTypeAllHosts { get { return GroupType == GroupType.GrpAllHosts; } }
        public bool IsGroupTypeMyHosts { get { return GroupType == GroupType.GrpMyHosts; } }
        public bool IsGroupTypeSystemInfo { get { return GroupType == GroupType.GrpSys_SysInfo; } }
        public bool IsGroupTypeTransient { get { return GroupType == GroupType.GrpSys_ProvisionHost; } }
        public bool IsGroupTypeTerminalServices { get { return GroupType == GroupType.GrpSys_Remote_Support; } }
        public bool IsGroupTypeUnmanaged { get { return GroupType == GroupType.GrpUnmanagedHosts; } }
    }

    /// <summary>A host row with the user's rights on it and the connect links the console shows for it.</summary>
    public partial class UserHost
    {
        public int HostMaxAccess { get; set; }
        public int SessionMaxAccess { get; set; }

        /// <summary>Application hosts (mobile, web share) are the gateway's virtual hosts: their machine is "virtual".</summary>
        public bool IsMobileHost { get { return string.Equals(MachineName, "virtual", StringComparison.OrdinalIgnoreCase); } }

        public bool IsModEnabled { get; set; }
        public bool DisplayMasterLink { get; set; }
        public bool DisplayWebRCLink { get; set; }
        public bool DisplayRemoteTerminalLink { get; set; }
    }

    /// <summary>
    /// The console's host search: the signed-in user (token, identity, category, subscription),
    /// its time display and the PIN / status filters. The category is kept as the console names
    /// it; ProxyUserCategory follows it where the gateway has the same category (-1..4).
    /// </summary>
    public partial class UserHostSearchCriteria
    {
        private UserCategoryEnum m_UserCategory = UserCategoryEnum.Unknown;

        public UserCategoryEnum UserCategory
        {
            get { return m_UserCategory; }
            set
            {
                m_UserCategory = value;
                ProxyUserCategory = value >= UserCategoryEnum.Unknown && (int)value <= (int)ProxyUserCategory.usercatLast
                    ? (ProxyUserCategory)(int)value : ProxyUserCategory.usercatUnknown;
            }
        }

        public int TokenId { get; set; }
        public int IdentityId { get; set; }
        public string Subscription { get; set; }
        /// <summary>A limited administrator's primary workstation: only that host is searched.</summary>
        public string WorkstationId { get; set; }
        public string HostPIN { get; set; }
        public string FilterStatus { get; set; }
        public TimeSpan LocalTimeOffset { get; set; }
        public string DateTimeFormat { get; set; }
        public bool DisplayAllActiveRecording { get; set; }
        public bool EncodeStationName { get; set; }
    }
}
