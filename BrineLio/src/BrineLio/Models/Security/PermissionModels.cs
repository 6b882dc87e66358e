namespace BrineLio.Models.Security
{
    /// <summary>Row of the identity permissions grid for the gateway.</summary>
    public class GatewayPermissionModel
    {
        public string DataRightsDisplay { get; set; }
        public string SettingRightsDisplay { get; set; }
        public string OperationRightsDisplay { get; set; }
    }

    /// <summary>Row of the identity permissions grid for a group.</summary>
    public class GroupPermissionModel
    {
        public string GroupName { get; set; }
        public string ParentName { get; set; }
        public string GroupRightsDisplay { get; set; }
        public string SessionRightsDisplay { get; set; }
        public string HostRightsDisplay { get; set; }
    }

    /// <summary>Row of the identity permissions grid for a host.</summary>
    public class HostPermissionModel
    {
        public string HostName { get; set; }
        public string ParentName { get; set; }
        public string SessionRightsDisplay { get; set; }
        public string HostRightsDisplay { get; set; }
    }
}
