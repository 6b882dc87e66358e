/*
 * Wraps one CertificateUtils instance, created at construction, and forwards certificate lookups
 * by thumbprint and FQDN to it.
 */
namespace ProxyServerConfigUtil
{
    public class CertificateHelper
    {
        PrxCertificateLib.CertificateUtils _certUtils;

        public CertificateHelper()
        {
            _certUtils = new PrxCertificateLib.CertificateUtils();
        }

        public PrxCertificateLib.CertificateInfo GetCertificateInfo(string thumbprint, string FQDN)
        {
            return _certUtils.GetCertificateInfo(thumbprint, FQDN);
        }
    }
}
