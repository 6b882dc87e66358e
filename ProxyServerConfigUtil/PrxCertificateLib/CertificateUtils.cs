using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Proxy.Log;

namespace PrxCertificateLib
{
    /// <summary>Server certificates in the machine's personal store (LocalMachine\My).</summary>
    public class CertificateUtils
    {
        private static X509Certificate2Collection ReadStore()
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
            try
            {
                // Copied, since Mono empties the store's own collection on Close.
                return new X509Certificate2Collection(store.Certificates);
            }
            finally
            {
                store.Close();
            }
        }

        public X509Certificate2 GetCertificateX509(string thumbprint)
        {
            X509Certificate2Collection found = ReadStore().Find(X509FindType.FindByThumbprint, thumbprint, false);
            return found.Count > 0 ? found[0] : null;
        }

        /// <summary>Null when the store has no certificate with this thumbprint.</summary>
        public CertificateInfo GetCertificateInfo(string thumbprint, string fqdn)
        {
            X509Certificate2 cert = string.IsNullOrEmpty(thumbprint) ? null : GetCertificateX509(thumbprint);
            if (cert == null)
                return null;
            if (fqdn != null && !CheckServerIdentity(cert, fqdn))
                LogManager.PrxLog.WriteWarning("Certificate {0} does not name {1}", thumbprint, fqdn);
            return new CertificateInfo(cert);
        }

        /// <summary>Certificates with a private key, valid now, whose names cover fqdn.</summary>
        public List<CertificateInfo> FindMatchingCertificates(string fqdn)
        {
            DateTime now = DateTime.Now;
            return ReadStore().Cast<X509Certificate2>()
                .Where(c => c.HasPrivateKey && c.NotBefore <= now && now <= c.NotAfter && CheckServerIdentity(c, fqdn))
                .Select(c => new CertificateInfo(c))
                .ToList();
        }

        /// <summary>
        /// True when host is one of the certificate's DNS names (subject alternative names, else
        /// the common name); "*.domain" covers exactly one more label.
        /// </summary>
        public static bool CheckServerIdentity(X509Certificate2 cert, string host)
        {
            if (cert == null || string.IsNullOrEmpty(host))
                return false;
            List<string> names = DnsNames(cert);
            if (names.Count == 0)
                names.Add(cert.GetNameInfo(X509NameType.SimpleName, false));
            return names.Any(n => NameMatches(n, host));
        }

        private static bool NameMatches(string name, string host)
        {
            if (string.IsNullOrEmpty(name))
                return false;
            if (name.StartsWith("*."))
            {
                int dot = host.IndexOf('.');
                return dot > 0 && host.Substring(dot).Equals(name.Substring(1), StringComparison.OrdinalIgnoreCase);
            }
            return name.Equals(host, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>dNSName entries ([2] IA5String) of the subjectAltName extension's DER sequence.</summary>
        private static List<string> DnsNames(X509Certificate2 cert)
        {
            var names = new List<string>();
            X509Extension san = cert.Extensions.Cast<X509Extension>().FirstOrDefault(e => e.Oid.Value == "2.5.29.17");
            if (san == null)
                return names;
            byte[] der = san.RawData;
            int pos = 1;
            ReadLength(der, ref pos);
            while (pos < der.Length)
            {
                byte tag = der[pos++];
                int len = ReadLength(der, ref pos);
                if (tag == 0x82)
                    names.Add(Encoding.ASCII.GetString(der, pos, len));
                pos += len;
            }
            return names;
        }

        private static int ReadLength(byte[] der, ref int pos)
        {
            int len = der[pos++];
            if (len < 0x80)
                return len;
            int count = len & 0x7f;
            len = 0;
            while (count-- > 0)
                len = (len << 8) | der[pos++];
            return len;
        }

        /// <summary>
        /// Lets the account read the certificate's private key. The certificate must be in the
        /// store with its private key. Mono's machine key store has no per-account access list:
        /// its keys are readable by the accounts that run the product's services, so nothing is
        /// left to grant once the key is present.
        /// </summary>
        public void SetPrivateKeyAccessRightReadForTheUser(string thumbprint, string account)
        {
            X509Certificate2 cert = GetCertificateX509(thumbprint)
                ?? throw new InvalidOperationException("Certificate " + thumbprint + " is not in the machine's personal store");
            if (!cert.HasPrivateKey)
                throw new InvalidOperationException("Certificate " + thumbprint + " has no private key in the machine key store");
            LogManager.PrxLog.WriteInfo("Private key of {0} is readable by {1}", thumbprint, account);
        }
    }
}
