using System;
using System.Linq;
using System.Web.Mvc;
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
    
        /// <summary>
        /// Test of the gateway connection popup: takes the protocol and address given for the listed gateway
        /// (a new one stays new) and starts the host's test of them; answers as CheckGatewayTest, which the popup asks until done.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult TestGatewayConnection(string key, string ddlProtocol, string txtStationSpecifier)
        {
            try
            {
                if (!HostConnectionActive())
                    return GenerateJsonResultError(NoHostConnectionError());
                HostSetting hostSettings = (HostSetting)PrxContext.Current.HttpContext.Session["HOSTSETTINGS"];
                GatewayConfig gateway = hostSettings.GatewayConfigs.Value.First(p => p.GatewayKey == key);
                gateway.GatewayProtocol = ddlProtocol;
                gateway.GatewayStationSpecifier = gateway.GatewayDisplayName = txtStationSpecifier;
                if (gateway.DataState != DataState.NEW)
                    gateway.DataState = DataState.MODIFIED;
                HostContext.TestGatewayConnection(key, BrowserLocale(), ddlProtocol, txtStationSpecifier);
                return CheckGatewayTest(key);
            }
            catch (Exception exception)
            {
                LogManager.PrxLog.WriteWarning("HostsController::TestGatewayConnection");
                LogManager.PrxLog.WriteException(exception);
                return GenerateJsonResult(exception);
            }
        }

        /// <summary>OK of the Gateways popup: writes the host's gateway list (the Gateways group).</summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult UpdateGatewaySettings(string hostSettingsMode)
        {
            try
            {
                if (!HostConnectionActive())
                    return GenerateJsonResultError(NoHostConnectionError());
                if (((HostSetting)PrxContext.Current.HttpContext.Session["HOSTSETTINGS"]).HostPermission.GatewayConfigsEditable)
                    ApplyHostSettings(HostSettingGroup.Gateways, hostSettingsMode);
                return JsonEmptyResult();
            }
            catch (Exception exception)
            {
                LogManager.PrxLog.WriteWarning("HostsController::UpdateGatewaySettings");
                LogManager.PrxLog.WriteException(exception);
                return GenerateJsonResult(exception);
            }
        }
    }
}
