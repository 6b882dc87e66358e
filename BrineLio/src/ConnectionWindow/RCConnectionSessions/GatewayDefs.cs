/*
 * Settable holder for a gateway's specifier, protocol, port and SDK runtime license key.
 */
using System.Web;

namespace ConnectionWindow.RCConnectionSessions
{
    public class GatewayDefs
    {
        public string GatewaySpecifier { get; set; }
        public string Protocol { get; set; }
        public string Port { get; set; }
        public string SdkRuntimeLicensekey { get; set; }
    }
}
