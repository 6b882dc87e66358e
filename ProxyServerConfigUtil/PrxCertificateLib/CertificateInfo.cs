/*
 * Holds what the configuration tools use about a certificate. It is filled either from an
 * X509Certificate2 or through the empty constructor, where callers set only Thumbprint.
 * Description tells the two kinds apart by whether x509cert is set.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace PrxCertificateLib
{
    /// <summary>Windows certificate encoding flags (dwCertEncodingType).</summary>
    [Flags]
    public enum CertificateEncodingType
    {
        X509_ASN_ENCODING = 0x1,
        PKCS_7_ASN_ENCODING = 0x10000
    }

    /// <summary>
    /// A server certificate of the machine store. Thumbprint is lower-case hex; a certificate
    /// known only by a stored thumbprint has nothing else set.
    /// </summary>
    public class CertificateInfo
    {
        public string Thumbprint;
        public string CommonName;
        public string Subject;
        public DateTime NotBefore;
        public DateTime ExpirationDate;
        public byte[] RawData;
        public CertificateEncodingType EncodingType;
        public X509Certificate2 x509cert;

        public CertificateInfo() { }

        public CertificateInfo(X509Certificate2 cert)
        {
            x509cert = cert;
            // Lower-casing keeps thumbprints from here in the same form as the ones the class
            // documents, whatever case the framework returns.
            Thumbprint = cert.Thumbprint.ToLowerInvariant();
            // The empty-string fallback keeps CommonName non-null for Description.
            CommonName = cert.GetNameInfo(X509NameType.SimpleName, false) ?? "";
            Subject = cert.Subject;
            NotBefore = cert.NotBefore;
            ExpirationDate = cert.NotAfter;
            RawData = cert.RawData;
            // The two flags combine to 0x10001.
            EncodingType = CertificateEncodingType.X509_ASN_ENCODING | CertificateEncodingType.PKCS_7_ASN_ENCODING;
        }

        public string Description => x509cert == null
            ? string.Format("[thumbprint {0}]", Thumbprint)
            : string.Format("'{0}' (expires {1:yyyy-MM-dd}, thumbprint {2})", CommonName, ExpirationDate, Thumbprint);

        public override string ToString() => Description;
    }
}
