/*
 * Holds one access entry in the gateway security list for display. Rights are split into data,
 * settings and operations, each with a typed rights value, a max access number, display text and a
 * view flag. Nothing here derives one value from another, so callers must keep them consistent,
 * and AceTypeText is stored rather than computed from AceType.
 */
using Proxy.Common.Utils;
using Proxy.Entity.Security;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Proxy.Entity.Web
{
    public partial class ProxyGatewaySecurity : BrineLioBase
    {
        public string UniqueId { get; set; }
        public string UserSID { get; set; }
        public string UserName { get; set; }
        public AceType AceType { get; set; }
        public string AceTypeText { get; set; }
        public int DataMaxAccess { get; set; }
        public int SettingMaxAccess { get; set; }
        public int OperationMaxAccess { get; set; }
        public string DataRightsDisplay { get; set; }
        public string SettingRightsDisplay { get; set; }
        public string OperationRightsDisplay { get; set; }
        public GatewayDataRights DataRights { get; set; }
        public GatewaySettingsRights SettingsRights { get; set; }
        public GatewayOperationRights OperationRights { get; set; }

        public bool ViewDataPermissions { get; set; }
        public bool ViewSettingsPermissions { get; set; }
        public bool ViewOperationPermissions { get; set; }
    }
}
