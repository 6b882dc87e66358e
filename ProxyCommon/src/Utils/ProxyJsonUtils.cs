using System.Text;
using System.Web;

namespace Proxy.Common.Utils
{
    /// <summary>
    /// The Host-on-Demand settings (JSON) a host reads on start: its station name, how a
    /// connection is permitted, its extension tag and the gateway it reports to.
    /// </summary>
    public partial class ProxyJsonUtils
    {
        /// <summary>The Mac host settings file, indented.</summary>
        public string CreateMacJsonFileString(string stationName, int connPermission, int connPermissionTimeout, string extTagName, string extTagValue, string gatewaySpecifier, string protocol, int port)
        {
            return MacJson(stationName, connPermission, connPermissionTimeout, extTagName, extTagValue, gatewaySpecifier, protocol, port, "\r\n", "  ");
        }

        /// <summary>The same settings on one line, as stored in the configuration and sent inline.</summary>
        public string CreateMacJsonDbString(string stationName, int connPermission, int connPermissionTimeout, string extTagName, string extTagValue, string gatewaySpecifier, string protocol, int port)
        {
            return MacJson(stationName, connPermission, connPermissionTimeout, extTagName, extTagValue, gatewaySpecifier, protocol, port, string.Empty, string.Empty);
        }

        private static string MacJson(string stationName, int connPermission, int connPermissionTimeout, string extTagName, string extTagValue, string gatewaySpecifier, string protocol, int port, string nl, string indent)
        {
            string sep = "," + nl + indent;
            string tags = string.IsNullOrEmpty(extTagName) ? "{}" : "{" + Str(extTagName) + ":" + Str(extTagValue) + "}";
            var json = new StringBuilder("{" + nl + indent);
            json.Append("\"StationName\":" + Str(stationName) + sep);
            json.Append("\"ConnectionPermission\":" + connPermission + sep);
            json.Append("\"ConnectionPermissionTimeout\":" + connPermissionTimeout + sep);
            json.Append("\"ExtensionTags\":" + tags + sep);
            json.Append("\"Gateway\":{\"Specifier\":" + Str(gatewaySpecifier) + ",\"Protocol\":" + Str(protocol) + ",\"Port\":" + port + "}" + nl + "}");
            return json.ToString();
        }

        private static string Str(string value)
        {
            return HttpUtility.JavaScriptStringEncode(value ?? string.Empty, true);
        }
    }
}
