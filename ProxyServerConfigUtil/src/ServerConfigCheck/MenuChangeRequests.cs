/*
 * Defines change requests that add or remove an HTTP.SYS URL reservation, plus a helper that
 * builds a sample list of change requests. Each request exposes a type label, a ToString preview
 * of the pending action and ExecuteChange. ExecuteChange logs the call, performs it through
 * HttpSysAPIUtils and throws when the call returns a nonzero code. The sample list uses the
 * certificate matching the machine FQDN that expires last.
 */
using Proxy.Log;
using PrxCertificateLib;
using ProxyHelperManaged;
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.ServiceProcess;
using System.Windows.Forms;

namespace ServerConfigCheck
{
    class ChangeRequest_AddHttpSysReservation : ChangeRequest
    {
        string url;

        public ChangeRequest_AddHttpSysReservation(string _url)
        {
            url = _url;
        }

        public override string TypeDescription { get { return "HTTP.SYS Reservation"; } }

        public override string ToString() { return string.Format("HTTP.SYS Reservation for [{0}] will be made", url); }

        public override void ExecuteChange()
        {
            LogManager.PrxLog.WriteInfo("ChangeRequest_AddHttpSysReservation: AddURL({0}, {1})", url, "NT SERVICE\\ProxyGatewayService");

            HttpSysAPIUtils httpSysUtils = new HttpSysAPIUtils();
            try
            {
                // The reservation is granted to the ProxyGatewayService virtual service account,
                // the same account named in the log line above.
                uint errCode = httpSysUtils.AddURL(url, "NT SERVICE\\ProxyGatewayService", true, false, true);
                // Any nonzero return code counts as failure and is reported together with the URL.
                if (errCode != 0)
                    throw new Exception(string.Format("ChangeRequest_AddHttpSysReservation for [{1}] failed, error = {0}", errCode, url));
            }
            catch (IdentityNotMappedException ex)
            {
                // If the service account name cannot be resolved to an identity, the original
                // exception is logged and then replaced by a ChangeRequestWarning rather than a
                // plain exception.
                LogManager.PrxLog.WriteError("ChangeRequest_AddHttpSysReservation::ExecuteChange error:");
                LogManager.PrxLog.WriteException(ex);
                throw new ChangeRequestWarning("Warning: ProxyGatewayService not found - this is unexpected in production.\r\n");
            }
        }
    }

    class ChangeRequest_RemoveHttpSysReservation : ChangeRequest
    {
        string url;

        public ChangeRequest_RemoveHttpSysReservation(string _url)
        {
            url = _url;
        }

        public override string TypeDescription { get { return "HTTP.SYS Reservation"; } }

        public override string ToString() { return string.Format("HTTP.SYS Reservation for [{0}] will be removed", url); }

        public override void ExecuteChange()
        {
            LogManager.PrxLog.WriteInfo("ChangeRequest_RemoveHttpSysReservation: RemoveURL({0})", url);

            HttpSysAPIUtils httpSysUtils = new HttpSysAPIUtils();
            if (httpSysUtils == null)
                throw new Exception(string.Format("ChangeRequest_RemoveHttpSysReservation for [{0}]  failed, unable to create HttpSysAPIUtils", url));

            // RemoveURL signals success with zero; any other code becomes an exception carrying
            // that code.
            uint errCode = httpSysUtils.RemoveURL(url);
            if (errCode != 0)
                throw new Exception(string.Format("ChangeRequest_RemoveHttpSysReservation for [{0}]  failed, error = {1}", url, errCode));
        }
    }

    class ChangeRequestTesting
    {
        public static List<ChangeRequest> GetChangeRequestTestList()
        {
            List<ChangeRequest> changeRequestList = new List<ChangeRequest>();

            string machineFQDN = HelperUtils.GetMachineFQDN();
            CertificateUtils certificateUtils = new CertificateUtils();
            List<CertificateInfo> certInfoList = certificateUtils.FindMatchingCertificates(machineFQDN);

            // The comparison swaps the operands, so certificates that expire later sort first.
            certInfoList.Sort(delegate (CertificateInfo a, CertificateInfo b)
            {
                return b.ExpirationDate.CompareTo(a.ExpirationDate);
            });

            // Index 0 holds the latest-expiring match, so the same certificate is used for both
            // the IIS binding and the gateway certificate requests. If no certificate matches,
            // indexing element 0 throws.
            CertificateInfo selectedCert = certInfoList[0];
            changeRequestList.Add((new ChangeRequest_UpdatePrxComponent("2", GlobalState.machineGuid, machineFQDN)));
            changeRequestList.Add((new ChangeRequest_UpdatePIMSetting("IdentityManagerRoot", "https://" + machineFQDN + "/pim/")));
            changeRequestList.Add((new ChangeRequest_ChangeIISBinding("Add", "4321", selectedCert)));
            changeRequestList.Add((new ChangeRequest_ChangeGWSBinding("5432")));
            changeRequestList.Add((new ChangeRequest_ChangeGWSCertificate(selectedCert)));
            changeRequestList.Add((new ChangeRequest_WriteRegistryValue("Software\\Proxy Networks, Inc.\\Proxy v10\\Proxy Gateway", "TestName", "TestValue")));

            return changeRequestList;
        }
    }
}
