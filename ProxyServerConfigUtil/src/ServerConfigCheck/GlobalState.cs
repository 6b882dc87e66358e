/*
 * Holds process-wide state for the configuration check: the current and proposed
 * ConfigurationState objects, plus the machine's workstation GUID and FQDN. The static constructor
 * fills the GUID and FQDN once, before any static member is first used. ValidateDNSName checks a
 * user-entered name for shape and DNS resolvability and turns failures into exceptions with
 * readable messages.
 */
using ProxyHelperManaged;
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.ServiceProcess;
using System.Windows.Forms;
using PrxCertificateLib;

namespace ServerConfigCheck
{
    class GlobalState
    {
        public static ConfigurationState _currentConfiguration;
        public static ConfigurationState _proposedConfiguration;
        public static Guid machineGuid;
        public static string machineServerName;

        static GlobalState()
        {
            ProxyWorkstationId workStationId = new ProxyWorkstationId();
            machineGuid = workStationId.GetWorkstationId(true);
            machineServerName = HelperUtils.GetMachineFQDN();
        }


        public static string ValidateDNSName(string fqdn)
        {
            // A name such as "server" fails here because it has no dot, and an all-whitespace name
            // fails because it trims to empty.
            if (fqdn.Trim() == "" || fqdn.IndexOf('.') < 0)
                throw new Exception("Please enter a valid fully qualified domain name, which must include at least one dot.");

            try
            {
                // The returned entry is not used; only whether resolution throws matters.
                IPHostEntry en = Dns.GetHostEntry(fqdn);
            }
            catch (SocketException soex)
            {
                string errMsg = "";

                // A missing DNS record gets its own message, and any other socket error is wrapped
                // with its original text.
                if (soex.SocketErrorCode == SocketError.HostNotFound)
                    errMsg = "The specified name could not be resolved. This might be expected if the name has not been entered into DNS yet; this should be done first.";
                else
                    errMsg = string.Format("An error ocurred while trying to resolve the name: {0}.", soex.Message);

                throw new Exception(errMsg);
            }

            // On success the name is normalized to lowercase, so "Host.Corp.Local" comes back as
            // "host.corp.local".
            return fqdn.ToLower();
        }
    }
}
