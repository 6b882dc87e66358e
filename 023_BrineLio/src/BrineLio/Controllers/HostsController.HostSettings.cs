using Proxy.Common.Enums;
using Proxy.Entity.Web;
using BrineLio.Core;

namespace BrineLio.Controllers
{
    public partial class HostsController
    {
        /// <summary>
        /// Writes the group of the edited host settings (session "HOSTSETTINGS") to the connected host,
        /// then reads the host's settings again into the session.
        /// </summary>
        private void ApplyHostSettings(HostSettingGroup group, string hostSettingsMode)
        {
            HostSetting hostSettings = (HostSetting)PrxContext.Current.HttpContext.Session["HOSTSETTINGS"];
            HostContext.HostManager.ApplyHostSettings(hostSettings, group);
            ReadHostSettings(hostSettingsMode, hostSettings.IsTSTemplateMode);
        }
    }
}
