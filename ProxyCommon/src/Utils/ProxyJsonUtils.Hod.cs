using System;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using Proxy.Common.Enums;

namespace Proxy.Common.Utils
{
    public partial class ProxyJsonUtils
    {
        /// <summary>
        /// The Windows Host-on-Demand settings: station, connection permission and lock mode, the
        /// tags (the configured one first, then the caller's, under PRXAUXILARYTAGS), the gateway
        /// for the requester's side (internal when its address is local) and the others it may
        /// use, the host services, the gateway id, the subscription (Epoch) and the profiles.
        /// Inline delivery puts it in a URL, so it is one line there; the file form is indented.
        /// </summary>
        public string CreateJsonString(HODFileDeliveryMode mode, string stationName, int connPermission, int connPermissionTimeout, int lockMode,
            NameValueCollection tags, string specifierInternal, string protocolInternal, string specifierExternal, string protocolExternal,
            string additionalGateways, int hostServices, string gatewayId, string epoch, string userModeProfile, string customProfile, bool isAddressLocal)
        {
            string nl = mode == HODFileDeliveryMode.Inline ? string.Empty : "\r\n", indent = mode == HODFileDeliveryMode.Inline ? string.Empty : "  ", sep = "," + nl + indent;
            string tagJson = "{" + string.Join(",", (tags ?? new NameValueCollection()).AllKeys.Where(k => !string.IsNullOrEmpty(k)).Select(k => Str(k) + ":" + Str(tags[k]))) + "}";
            string others = string.Join(",", new[] { isAddressLocal ? specifierExternal : specifierInternal }
                .Concat((additionalGateways ?? string.Empty).Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(g => g.Trim()))
                .Where(g => !string.IsNullOrEmpty(g)).Select(Str));
            var json = new StringBuilder("{" + nl + indent);
            json.Append("\"StationName\":" + Str(stationName) + sep);
            json.Append("\"ConnectionPermission\":" + connPermission + sep);
            json.Append("\"ConnectionPermissionTimeout\":" + connPermissionTimeout + sep);
            json.Append("\"LockWorkstationOnDefault\":" + lockMode + sep);
            json.Append("\"PRXAUXILARYTAGS\":" + tagJson + sep);
            json.Append("\"Gateway\":{\"Specifier\":" + Str(isAddressLocal ? specifierInternal : specifierExternal) + ",\"Protocol\":" + Str(isAddressLocal ? protocolInternal : protocolExternal) + "}" + sep);
            json.Append("\"AdditionalGateways\":[" + others + "]" + sep);
            json.Append("\"HostServicesEnabled\":" + hostServices + sep);
            json.Append("\"GatewayId\":" + Str(gatewayId) + sep);
            json.Append("\"Epoch\":" + Str(epoch) + sep);
            json.Append("\"UserModeProfile\":" + Str(userModeProfile) + sep);
            json.Append("\"CustomProfile\":" + Str(customProfile) + nl + "}");
            return json.ToString();
        }
    }
}
