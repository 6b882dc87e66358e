/*
 * Reads IIS site, application, binding and application-pool settings through ServerManager from
 * Microsoft.Web.Administration. HTTPS port bindings are changed through a
 * ProxyHelperManaged.IISCfg instance, and LoggingHelper routes that instance's log output to the
 * product log. ReadWebSiteInfo builds a WebSiteModel for one site and asks a CertificateHelper for
 * the details of each HTTPS binding that has a certificate hash. Thumbprints move between byte
 * arrays and lowercase hex strings through the two static converters, which DatabaseHelper also
 * uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Web.Administration;


namespace ProxyServerConfigUtil
{
    /// <summary>
    /// Snapshot of one IIS site; the two application fields stay null when the site has no
    /// application at "/" or "/pim".
    /// </summary>
    public class WebSiteModel 
    {
        public string SiteName;
        public long SiteId;
        public WebApplicationModel SiteApplicationRoot;
        public WebApplicationModel SiteApplicationPIM;
        public List<WebSiteBindingModel> SiteBindings;
    }

    public class WebApplicationModel
    {
        public string Path;
        public string PhysicalPath;
        public string ApplicationPoolName;
        public string EnabledProtocols;
    }
    public class WebSiteBindingModel
    {
        public string BindingInformation;    
        public string CertificateThumbPrint;
        public string CertificateStoreName;
        public int Port;
        public string Host;
        public string Protocol;

        // expanded certificate info
        public PrxCertificateLib.CertificateInfo certInfo;

    }


    public class IISConfigHelper
    {
        private ProxyHelperManaged.IISCfg _iisCfg;
        private ServerManager _server;

        public IISConfigHelper()
        {
            _server = new ServerManager(); 
            // IISCfg gets a LoggingHelper, so its installer-style logging, property and dialog
            // calls are answered without any user interface.
            _iisCfg = ProxyHelperManaged.IISCfg.CreateInstance(new LoggingHelper(), null);
        }

        public WebSiteModel ReadWebSiteInfo(string _webSiteName, CertificateHelper _certHelper)
        {
            WebSiteModel webSiteModel = null;
            // Site names are compared with case-sensitive Equals; when no site matches, the method
            // returns null without reading anything else.
            Site site = _server.Sites.Where(p => p.Name.Equals(_webSiteName)).FirstOrDefault<Site>();

            if (site != null)
            {
                webSiteModel = new WebSiteModel();
                webSiteModel.SiteName = site.Name;
                webSiteModel.SiteId = site.Id;

                Application webAppcation = site.Applications.Where(p => p.Path.Equals("/")).FirstOrDefault<Application>();
                if (webAppcation != null)
                {
                    WebApplicationModel webApp = new WebApplicationModel();
                    webApp.Path = webAppcation.Path;
                    // The physical path is taken from the application's first virtual directory.
                    webApp.PhysicalPath = webAppcation.VirtualDirectories[0].PhysicalPath;
                    webApp.ApplicationPoolName = webAppcation.ApplicationPoolName;
                    webApp.EnabledProtocols = webAppcation.EnabledProtocols;
                    webSiteModel.SiteApplicationRoot = webApp;
                }

                webAppcation = site.Applications.Where(p => p.Path.Equals("/pim")).FirstOrDefault<Application>();
                if (webAppcation != null)
                {
                    WebApplicationModel webApp = new WebApplicationModel();
                    webApp.Path = webAppcation.Path;
                    webApp.PhysicalPath = webAppcation.VirtualDirectories[0].PhysicalPath;
                    webApp.ApplicationPoolName = webAppcation.ApplicationPoolName;
                    webApp.EnabledProtocols = webAppcation.EnabledProtocols;
                    webSiteModel.SiteApplicationPIM = webApp;
                }

                BindingCollection bindings = site.Bindings;
                List<WebSiteBindingModel> sitesBindings = new List<WebSiteBindingModel>();
                foreach (Binding b in bindings)
                {
                    WebSiteBindingModel binding = new WebSiteBindingModel();
                    binding.BindingInformation = b.BindingInformation;
                    binding.Port = b.EndPoint.Port;
                    binding.Host = b.Host;
                    binding.Protocol = b.Protocol;



                    // Only HTTPS bindings with a certificate hash get a thumbprint, a store name
                    // and certificate details. The thumbprint is lowercase hex, and the lookup
                    // passes a null FQDN.
                    if (b.Protocol.Equals("https") && b.CertificateHash != null)
                    {
                        binding.CertificateThumbPrint = ByteArrayToThumbprintString(b.CertificateHash);
                        binding.CertificateStoreName = b.CertificateStoreName;

                        binding.certInfo = _certHelper.GetCertificateInfo(binding.CertificateThumbPrint, null);
                    }
                    sitesBindings.Add(binding);
                }

                webSiteModel.SiteBindings = sitesBindings;
            }
            return webSiteModel;
        }

        public string ReadAppPoolIdentity(string poolName)
        {
            // The pool lookup uses a fresh ServerManager; a lookup that throws and a missing pool
            // both yield null.
            ServerManager serverManager = new ServerManager();

            ApplicationPool pool;
            try
            {
                pool = serverManager.ApplicationPools[poolName];
            }
            catch (Exception)
            {
                return null;
            }

            if (pool == null)
                return null;

            // Built-in identities come back as bracketed labels such as "[NetworkService]"; any
            // other identity type falls through to the configured user name.
            if (pool.ProcessModel.IdentityType == ProcessModelIdentityType.ApplicationPoolIdentity)
                return "[ApplicationPoolIdentity]";

            if (pool.ProcessModel.IdentityType == ProcessModelIdentityType.LocalService)
                return "[LocalService]";

            if (pool.ProcessModel.IdentityType == ProcessModelIdentityType.LocalSystem)
                return "[LocalSystem]";

            if (pool.ProcessModel.IdentityType == ProcessModelIdentityType.NetworkService)
                return "[NetworkService]";

            return pool.ProcessModel.UserName;
        }


        /// <summary>
        /// Writes each byte as two lowercase hex digits, so { 0x0A, 0xFF } becomes "0aff"; an empty
        /// array gives an empty string.
        /// </summary>
        public static string ByteArrayToThumbprintString(byte[] ba)
        {
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
                hex.AppendFormat("{0:x2}", b);

            return hex.ToString();
        }

        /// <summary>
        /// Inverse of ByteArrayToThumbprintString: "0aff" yields the two bytes { 0x0A, 0xFF }, and
        /// hex digits of either case parse. An odd-length string makes the last Substring throw,
        /// and a non-hex pair throws FormatException.
        /// </summary>
        public static byte[] ThumbprintStringToByteArray(string Thumbprint)
        {
            byte[] arr = new byte[Thumbprint.Length >> 1];

            for (int i = 0; i < Thumbprint.Length; i += 2)
                arr[i / 2] = byte.Parse(Thumbprint.Substring(i, 2), System.Globalization.NumberStyles.HexNumber);

            return arr;
        }


        public void AddWebSiteBinding(String _webSiteName, string _port, string thumbprint)
        {
            // An empty or null thumbprint is passed on as a null certificate hash; the port must
            // parse as an integer.
            _iisCfg.AddWebSitePortBinding(_webSiteName, "https", int.Parse(_port), String.IsNullOrEmpty(thumbprint) ? null : ThumbprintStringToByteArray(thumbprint));
        }

        public void RemoveWebSiteBinding(String _webSiteName, string _port)
        {
            _iisCfg.RemoveWebSitePortBinding(_webSiteName, "https", int.Parse(_port));
        }

        /// <summary>
        /// Reuses AddWebSitePortBinding with the new certificate hash; with an empty or null
        /// thumbprint, nothing is changed.
        /// </summary>
        public void AlterWebSiteBinding(String _webSiteName, string _port, string certThumbprint)
        {
            if (!String.IsNullOrEmpty(certThumbprint))
            {
                _iisCfg.AddWebSitePortBinding(_webSiteName, "https", int.Parse(_port), ThumbprintStringToByteArray(certThumbprint));
            }

        }



    }
}
