/*
 * Describes one IIS binding as a protocol, a port kept as a string and a certificate. ShallowCopy
 * returns a member-wise copy that shares the same CertificateInfo object.
 */
using ProxyHelperManaged;
using Microsoft.Web.Administration;
using PrxCertificateLib;
using Proxy.Log;

namespace ServerConfigCheck
{
    class IISBindings
    {
        public string protocol;
        public string port;
        public CertificateInfo cert;

        public IISBindings (string _protocol, string _port, CertificateInfo _cert)
        {
            protocol = _protocol;
            port = _port;
            cert = _cert;
        }

        public IISBindings ShallowCopy()
        {
            return (IISBindings)this.MemberwiseClone();
        }
    }
}
