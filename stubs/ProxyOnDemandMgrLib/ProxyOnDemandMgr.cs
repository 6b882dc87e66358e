// Stand-in for the ProxyOnDemandMgr COM server: a managed class (no COM under Mono).
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace ProxyOnDemandMgrLib
{
    public interface IProxyOnDemandMgr2
    {
        bool RecycleApplicationPoolByPathAndTouch(string appId, string path, string rootUrl);
        bool CreateIdentityManagerSigningCertificate();
    }

    [ComImport, Guid("F632320D-2910-11E2-A0AC-005056C00008"), CoClass(typeof(ProxyOnDemandMgrClass))]
    public interface ProxyOnDemandMgr : IProxyOnDemandMgr2 { }

    public class ProxyOnDemandMgrClass : ProxyOnDemandMgr
    {
        /// <summary>Restarts the web application at path by touching its Web.config.</summary>
        public bool RecycleApplicationPoolByPathAndTouch(string appId, string path, string rootUrl)
        {
            string config = Path.Combine(path ?? "", "Web.config");
            if (!File.Exists(config))
                return false;
            File.SetLastWriteTimeUtc(config, DateTime.UtcNow);
            return true;
        }

        /// <summary>Makes the PKCS#12 signing certificate named by the app setting "SigningCertificateFile" (relative to the application) with openssl.</summary>
        public bool CreateIdentityManagerSigningCertificate()
        {
            string file = ConfigurationManager.AppSettings["SigningCertificateFile"];
            if (string.IsNullOrEmpty(file))
                return false;
            file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            string key = file + ".key.pem", cert = file + ".crt.pem";
            return Run("req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=ProxyIdentityManagerSigning -keyout \"" + key + "\" -out \"" + cert + "\"")
                && Run("pkcs12 -export -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1 -passout pass: -inkey \"" + key + "\" -in \"" + cert + "\" -out \"" + file + "\"");
        }

        private static bool Run(string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo("openssl", arguments) { UseShellExecute = false, RedirectStandardError = true }))
            {
                process.StandardError.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode == 0;
            }
        }
    }
}
