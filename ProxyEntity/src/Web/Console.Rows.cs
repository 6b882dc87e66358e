using System;
using Proxy.Common.Enums;
using Proxy.Entity.Gateway;

namespace Proxy.Entity.Web
{
    // Members the console's grids and pages read on the rows they show.

    /// <summary>A gateway the console connects to: its last status code and how it is trusted.</summary>
    public partial class GatewayConfig
    {
        /// <summary>0 OK, 1 connection pending, else an error or certificate code.</summary>
        public int GatewayLastStatus { get; set; }
        public GatewayConfigSecurityModel GatewaySecurityModel { get; set; }
        public ProxyCertError ProxyCertError { get; set; }
    }

    /// <summary>The certificate check's code (CertErrorCode.CERT_SUCCESS when valid) and the user's choice for it.</summary>
    public partial class ProxyCertError
    {
        public int CertErrorCode { get; set; }
        public int CertAction { get; set; }
        public string GatewayKey { get; set; }
        public string Locale { get; set; }
    }

    public partial class GroupsListItem
    {
        public GroupsListItem() { }

        public GroupsListItem(Guid groupId, string groupName, string groupNameWithParentPath, int groupType)
        {
            GroupId = groupId;
            GroupName = groupName;
            GroupNameWithParentPath = groupNameWithParentPath;
            GroupType = groupType;
        }

        public string GroupNameWithParentPath { get; set; }
    }

    /// <summary>Active connections are grouped by client.</summary>
    public partial class ActiveClient
    {
        public string Client { get { return ClientName; } }
    }

    public partial class ActiveConcurrentUser
    {
        public int IdentityId { get; set; }
        public bool IsOperationModeHosted { get; set; }
        public bool ViewDetailPermission { get; set; }
        public string RecordingPlaybackImage { get; set; }
    }

    public partial class ActiveConcurrentUserDetail
    {
        public string Group { get { return GroupKey; } }
    }

    public partial class ProxyEventData
    {
        public bool IsOperationModeHosted { get; set; }
    }

    /// <summary>Recordings are grouped by their station ("Recordings of ..."); DisplayMode is the player's (0: its default).</summary>
    public partial class UserSession
    {
        public string RecordingGroup { get { return RecordingGrouping == RecordingGroupBy.WorkstationUser ? WorkstationUserGroup : RecordingGrouping == RecordingGroupBy.StartedBy ? StartedByGroup : StationNameGroup; } }
        public int DisplayMode { get; set; }
    }
}

namespace Proxy.Entity.Gateway
{
    /// <summary>Settings are grouped under their group's header.</summary>
    public partial class SettingItem
    {
        public string Group { get { return ValueExt; } }
    }
}
