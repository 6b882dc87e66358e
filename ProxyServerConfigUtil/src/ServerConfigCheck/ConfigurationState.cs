/*
 * Gathers the local installation, database, IIS and discovery-document state of the Identity
 * Manager, Web Console and Gateway Server components into one object, checks that state, and turns
 * differences into change requests. Callers run the CollectPhase methods in order. Phase 1 creates
 * the ServerCheckManager and finds the installed products, phase 2 reads the database those
 * products point at, phase 3 reads the IIS web site, and phase 4 fetches the discovery document.
 * The two ValidateSupportedConfiguration methods fill unsupportedConfigDetails, and
 * CollectPhase99_ValidateConfiguration writes readable findings into explainConfigDetails.
 * ComputeChanges compares this state with another ConfigurationState and fills changeRequestList
 * with the edits needed to get from that state to this one.
 */
using PrxCertificateLib;
using ProxyDbHelper;
using ProxyHelperManaged;
using ProxyInterface;
using Proxy.OnDemandMgr.Helper;
using ProxyServerConfigUtil;
using static Proxy.Log.LogManager;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Http;
using System.Windows.Forms;
using System.ServiceProcess;

namespace ServerConfigCheck
{
    /// <summary>
    /// Holds public fields that the collection phases fill in and later methods read, so most
    /// members only mean something after the phase that sets them has run; for example, components
    /// stays null until phase 2.
    /// </summary>
    class ConfigurationState
    {
        /// <summary>
        /// Identity Manager facts: DiscoverInstalledSoftware fills most of them in phase 1, and
        /// phase 3 reads the application pool name, identity and running flag from IIS.
        /// </summary>
        public bool bIsPIMInstalled;
        public string pimSQLInstance;
        public string pimSQLDatabase;
        public string pimWebSiteName;
        public string pimWebSitePorts;
        public string applicationPoolPIM;
        public bool applicationPoolPIMIsRunning;
        public string applicationPoolPIMIdentity;

        /// <summary>
        /// The same set of facts for Web Console, filled by the same phases.
        /// </summary>
        public bool bIsWCInstalled;
        public string wcSQLInstance;
        public string wcSQLDatabase;
        public string wcWebSiteName;
        public string wcWebSitePorts;
        public string applicationPoolWC;
        public bool applicationPoolWCIsRunning;
        public string applicationPoolWCIdentity;

        /// <summary>
        /// Gateway Server facts: gwsSSLPort first comes from the installation lookup in phase 1 and
        /// is replaced by a nonzero database value in phase 2, and phase 2 loads gwsCertInfo for
        /// the computed fqdn.
        /// </summary>
        public bool bIsGWSInstalled;
        public string gwsSQLInstance;
        public string gwsSQLDatabase;
        public string gwsSSLPort;
        public string gwsServiceAccount;
        public CertificateInfo gwsCertInfo;

        /// <summary>
        /// The URLs and the trusted device list come from the PIM settings in the database in phase
        /// 2; RecomputeRecommendedURLs may overwrite the URLs, and ComputeChanges turns any
        /// difference from the original into a settings update.
        /// </summary>
        public string urlPIM;
        public string urlWCinternal;
        public string urlWCexternal;
        public string trustedDeviceList;
        public string fqdn;

        /// <summary>
        /// Result of phase 4: the probed URL, the HTTP status (or 999 when no response could be
        /// read), and extra text about a certificate error or the exception messages.
        /// </summary>
        public string pimDiscoveryUrl;
        public HttpStatusCode pimDiscovery;
        public string pimDiscoveryErrorExtra;

        public List<IISBindings> webBindings;           // from IIS configuration
        public string actualWebSite;                    // which Web Site contains the Proxy binding(s), if any
        public string actualWebSitePorts;               // comma-separated list of all ports associated with actual Web Site, computed

        public string[] WebConsoleRegistryBindingList;  // from registry, if Web Console is installed on this server

        public CertificateInfo newCertificateSelection;    // server recommends this new certificate

        /// <summary>
        /// Component rows loaded in phase 2 and searched by component type; GetComponentVersion,
        /// GetComponentRunAs and both validations loop over this list, so they need phase 2 to have
        /// run.
        /// </summary>
        private List<PrxComponent> components;               // from database

        /// <summary>
        /// Both strings are built by appending with +=, starting from null, so null means no
        /// finding; unsupportedConfigDetails stops the check, while explainConfigDetails lists
        /// items to fix or explain.
        /// </summary>
        public string unsupportedConfigDetails;
        public string explainConfigDetails;

        /// <summary>
        /// Queued changes. CollectPhase99 adds database name updates here, and ComputeChanges
        /// replaces the list with a new one that starts with the original state's entries.
        /// </summary>
        public List<ChangeRequest> changeRequestList;

        public ConfigurationState()
        {
            // The flags start false, so a state whose phase 1 never ran reports nothing installed.
            bIsPIMInstalled = bIsWCInstalled = bIsGWSInstalled = false;
            changeRequestList = new List<ChangeRequest>();
        }

        // correct way to clone this class:
        public ConfigurationState ShallowCopy()
        {
            // MemberwiseClone copies field values only, so the copy and its source share the same
            // webBindings, components and changeRequestList objects until one of them assigns a
            // new one.
            return (ConfigurationState)this.MemberwiseClone();
        }


        public String SQLDatabaseInstance
        {
            get
            {
                // Prefers the Identity Manager instance, then Web Console, then Gateway. Phase 1
                // reports installs where these differ, so when phase 1 passes, any non-null choice
                // names the same database. The result is null when no product reported one.
                return pimSQLInstance != null ? pimSQLInstance : (wcSQLInstance != null ? wcSQLInstance : gwsSQLInstance);
            }
        }


        public String SQLDatabaseDatabase
        {
            get
            {
                // Same precedence as SQLDatabaseInstance, applied to the database name.
                return pimSQLDatabase != null ? pimSQLDatabase : (wcSQLDatabase != null ? wcSQLDatabase : gwsSQLDatabase);
            }
        }


        public String GetComponentVersion(int componentType)
        {
            // Returns the version of the first component whose type matches, or "[unknown]" when
            // none does; the foreach throws if phase 2 has not yet loaded components.
            foreach (PrxComponent comp in components)
            {
                if (comp.ComponentType == componentType)
                {
                    return comp.Version;
                }
            }

            return "[unknown]";
        }

        public String GetComponentRunAs(int componentType)
        {
            // Same search as GetComponentVersion but returns RunAs; the empty-string default when
            // nothing matches lets callers call ToLower on the result.
            foreach (PrxComponent comp in components)
            {
                if (comp.ComponentType == componentType)
                {
                    return comp.RunAs;
                }
            }

            return "";
        }


        /// <summary>
        /// Set by CollectPhase1_InstalledSoftware and used by phases 2 and 3; it is null until
        /// phase 1 runs.
        /// </summary>
        public ServerCheckManager manager;


        public Boolean CollectPhase1_InstalledSoftware()
        {
            // Every later phase reuses the manager created here, so this phase has to run first.
            manager = new ServerCheckManager();

            // Gateway has no web site name, so its site argument goes into this throwaway
            // variable.
            String dummy = null;
            // Each call returns whether the product is installed and fills the SQL instance,
            // database, site name and port list through ref parameters; phase 1 validation reports
            // any of these left null for an installed product.
            bIsPIMInstalled = manager.DiscoverInstalledSoftware("Proxy Identity Manager", ref pimSQLInstance, ref pimSQLDatabase, ref pimWebSiteName, ref pimWebSitePorts);
            bIsWCInstalled = manager.DiscoverInstalledSoftware("BrineLio", ref wcSQLInstance, ref wcSQLDatabase, ref wcWebSiteName, ref wcWebSitePorts);
            bIsGWSInstalled = manager.DiscoverInstalledSoftware("Proxy Gateway", ref gwsSQLInstance, ref gwsSQLDatabase, ref dummy, ref gwsSSLPort);

            if( bIsGWSInstalled )
            {
                // CollectPhase99 compares this service account with the RunAs value stored in the
                // database.
                gwsServiceAccount = manager.GetServiceAccountName("ProxyGatewayService");
            }

            // Returns false when phase 1 validation recorded anything in unsupportedConfigDetails.
            return ValidateSupportedConfiguration_phase1();
        }


        public Boolean CollectPhase2_DatabaseInforation()
        {
            // Opens the database chosen by SQLDatabaseInstance and SQLDatabaseDatabase, so phase 1
            // must have filled those fields.
            manager.InitializeDatabaseHelper(SQLDatabaseInstance, SQLDatabaseDatabase);

            PIMSettingsModel pimSettings = manager.LoadPIMSettingsFromDatabase();
            urlPIM = pimSettings.IdentityManagerRoot;
            urlWCinternal = pimSettings.WebConsoleRootInternal;
            urlWCexternal = pimSettings.WebConsoleRootExternal;
            trustedDeviceList = pimSettings.TrustedDeviceList;

            // fqdn defaults to this machine's name and is replaced by the host part (no scheme or
            // port) of the Identity Manager URL, or of the internal Web Console URL when only Web
            // Console is installed; new Uri throws when that stored URL is null or not absolute.
            fqdn = GlobalState.machineServerName;
            if (bIsPIMInstalled)
            {
                Uri uriPIM = new Uri(urlPIM);
                fqdn = uriPIM.Host;
            }
            else if (bIsWCInstalled)
            {
                Uri uriWCint = new Uri(urlWCinternal);
                fqdn = uriWCint.Host;
            }

            // Loaded before phase 2 validation, which walks this list.
            components = manager.LoadComponentsFromDatabase();

            if (bIsGWSInstalled)
            {
                // The certificate is looked up for the fqdn chosen above, so the host must be
                // settled first.
                gwsCertInfo = manager.LoadGatewayCertificate(fqdn);
                ushort databasePort = manager.LoadGatewayPort("SSL");
                // A database port of 0 leaves the installation value in place; any other value
                // replaces it. For example, a registry value of "443" and a database value of 4443
                // give gwsSSLPort "4443", after a logged warning.
                if (databasePort != 0)
                {
                    if (gwsSSLPort != databasePort.ToString())
                    {
                        PrxLog.WriteWarning("CollectPhase2_DatabaseInforation found GWS port in registry = '{0}' but database = '{1}'", gwsSSLPort, databasePort.ToString());
                    }
                    gwsSSLPort = databasePort.ToString();   // database is reported to be truth
                }
            }

            // Phase 2 validation appends to whatever phase 1 left in unsupportedConfigDetails
            // rather than clearing it.
            return ValidateSupportedConfiguration_phase2();
        }


        public void CollectPhase3_IISConfiguration()
        {
            // The Identity Manager site wins when both are known; phase 1 reports installs where
            // the two site names differ.
            actualWebSite = pimWebSiteName != null ? pimWebSiteName : wcWebSiteName;
            if (actualWebSite == null)
            {
                // With no site, webBindings and actualWebSitePorts stay unset, and
                // WebConsoleRegistryBindingList is not replaced by an empty array.
                return;     // no IIS bindings
            }

            WebSiteModel webSite = manager.LoadIISConfiguration(actualWebSite);
            if (webSite == null)
            {
                // A named site that cannot be read stops the phase with an exception rather than
                // being recorded as a finding.
                throw new Exception(String.Format("Internet Information Services (IIS) Web Site '{0}' configuration could not be read", actualWebSite));
            }

            StringBuilder localports = new StringBuilder();
            webBindings = new List<IISBindings>();

            // Only bindings whose protocol is exactly "https" are kept, each with its certificate
            // info or null. Their ports are joined in binding order, so https bindings on 443 and
            // then 8443 give actualWebSitePorts "443,8443", and http bindings add nothing.
            foreach (WebSiteBindingModel binding in webSite.SiteBindings)
            {
                if (binding.Protocol.Equals("https"))
                {
                    if (binding.certInfo != null)
                    {
                        webBindings.Add(new IISBindings(binding.Protocol, binding.Port.ToString(), binding.certInfo));
                    }
                    else
                    {
                        webBindings.Add(new IISBindings(binding.Protocol, binding.Port.ToString(), null));
                    }
                    localports.Append((localports.Length > 0 ? "," : "") + binding.Port.ToString());
                }
            }

            actualWebSitePorts = localports.ToString();

            // The root application's pool is taken as the Web Console pool and the PIM
            // application's pool as the Identity Manager pool. Either is null when that
            // application is absent, and then its identity is not read.
            applicationPoolWC = webSite.SiteApplicationRoot?.ApplicationPoolName;
            applicationPoolPIM = webSite.SiteApplicationPIM?.ApplicationPoolName;
            if (applicationPoolPIM != null)
            {
                applicationPoolPIMIdentity = manager.LoadIISApplicationPoolIdentity(applicationPoolPIM);
            }
            if (applicationPoolWC != null)
            {
                applicationPoolWCIdentity = manager.LoadIISApplicationPoolIdentity(applicationPoolWC);
            }

            if (bIsWCInstalled)
            {
                Microsoft.Win32.RegistryKey regkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(CommonHelper.REGKEY_SOFTWARE_PROXYV10_HKLM + "\\" + CommonHelper.PROXYV10_WC_REG_PATH + "\\Bindings", Microsoft.Win32.RegistryKeyPermissionCheck.Default, System.Security.AccessControl.RegistryRights.ExecuteKey);
                if (regkey != null)
                {
                    WebConsoleRegistryBindingList = regkey.GetValueNames();
                }
            }

            if( WebConsoleRegistryBindingList == null )
            {
                // The empty array lets the loops in CollectPhase99 and ComputeChanges run over the
                // list without null checks.
                WebConsoleRegistryBindingList = new string[0];      // avoid nil
            }

            /*
             * Check if the application pools are running, as startup could be disabled
             */
            ProxyOnDemandMgrHelperClass prxOnDmndHelper = new ProxyOnDemandMgrHelperClass();

            if (applicationPoolPIM != null)
            {
                // The helper's result is stored as the running flag, and CollectPhase99 reports a
                // pool whose flag is false; a null pool name skips the call and leaves the flag
                // false.
                applicationPoolPIMIsRunning = prxOnDmndHelper.EnsureApplicationPoolStarted(applicationPoolPIM);
            }
            if (applicationPoolWC != null)
            {
                applicationPoolWCIsRunning = prxOnDmndHelper.EnsureApplicationPoolStarted(applicationPoolWC);
            }
        }


        private bool RemoteCertificateValidationCallback(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            PrxLog.WriteInfo("RemoteCertificateValidationCallback CertSubject: {0}, SslPolicyErrors: {1}.", certificate.Subject, sslPolicyErrors);

            return true;
        }


        private HttpClient CreateDiagnosticClient(HttpClientHandler handler)
        {
            handler.ServerCertificateCustomValidationCallback = (request, certificate, chain, sslPolicyErrors) => RemoteCertificateValidationCallback(request, certificate, chain, sslPolicyErrors);
            // The handler is passed with disposeHandler false, so the caller's own using block
            // disposes it.
            return new HttpClient(handler, false);
        }


        public void CollectPhase4_PIMDiscovery()
        {
            // 999 is not a real status; it marks that no response was read, and both the retry
            // below and CollectPhase99 test for it.
            pimDiscovery = (HttpStatusCode)999;
            pimDiscoveryErrorExtra = null;
            // The path is joined directly onto urlPIM, so the stored root's trailing slash is what
            // separates the two parts.
            pimDiscoveryUrl = urlPIM + "core/.well-known/openid-configuration";

            PrxLog.WriteInfo("CollectPhase4_PIMDiscovery pinging URL={0}", pimDiscoveryUrl);

            try
            {
                using (HttpClient client = new HttpClient())
                {
                    // Blocks on Result; a failed request surfaces as an exception that the catch
                    // logs, which leaves pimDiscovery at 999.
                    using (HttpResponseMessage response = client.GetAsync(pimDiscoveryUrl).Result)
                    {
                        // An OK answer only counts when its media type is application/json; any
                        // other type becomes UnsupportedMediaType, and non-OK codes are kept as
                        // they are.
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            if (response.Content.Headers.ContentType.MediaType.Equals("application/json"))
                            {
                                pimDiscovery = HttpStatusCode.OK;
                            }
                            else
                            {
                                pimDiscovery = HttpStatusCode.UnsupportedMediaType;
                            }
                        }
                        else
                        {
                            pimDiscovery = response.StatusCode;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                PrxLog.WriteError("CollectPhase4_PIMDiscovery caught exception trying to read PIM discovery document:");
                PrxLog.WriteException(ex);
            }

            /*
             * If we got an exception, try it again but ignore bad SSL certs
             */
            if(pimDiscovery == (HttpStatusCode)999)
            {
                // Runs only when the first attempt produced no response. It uses the client from
                // CreateDiagnosticClient, and every outcome here adds a note about an SSL
                // certificate error for CollectPhase99 to show.
                try
                {
                    PrxLog.WriteError("CollectPhase4_PIMDiscovery trying to read PIM discovery document w/o SSL Certificate validation...");

                    using (HttpClientHandler handler = new HttpClientHandler())
                    using (HttpClient client = CreateDiagnosticClient(handler))
                    {
                        using (HttpResponseMessage response = client.GetAsync(pimDiscoveryUrl).Result)
                        {
                            if (response.StatusCode == HttpStatusCode.OK)
                            {
                                if (response.Content.Headers.ContentType.MediaType.Equals("application/json"))
                                {
                                    pimDiscovery = HttpStatusCode.OK;
                                    pimDiscoveryErrorExtra = "There is an SSL Certificate error in the configuration, but the discovery document is otherwise OK.";
                                }
                                else
                                {
                                    pimDiscovery = HttpStatusCode.UnsupportedMediaType;
                                    pimDiscoveryErrorExtra = "In addition, there is an SSL Certificate error in the configuration.";
                                }
                            }
                            else
                            {
                                pimDiscovery = response.StatusCode;
                                pimDiscoveryErrorExtra = "In addition, there is an SSL Certificate error in the configuration.";
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    PrxLog.WriteError("CollectPhase4_PIMDiscovery caught exception trying to read PIM discovery document w/o SSL validation:");
                    PrxLog.WriteException(ex);
                    // If the retry also throws, pimDiscovery stays 999 and the extra text becomes
                    // the exception message followed by each inner message; a chain A, B, C gives
                    // "A (Inner: B) (Inner: C)".
                    pimDiscoveryErrorExtra = ex.Message;
                    Exception innerEx = ex.InnerException;
                    while(innerEx != null)
                    {
                        pimDiscoveryErrorExtra += " (Inner: " + innerEx.Message + ")";
                        innerEx = innerEx.InnerException;
                    }
                }
            }

            PrxLog.WriteInfo("CollectPhase4_PIMDiscovery done with pimDiscovery={0}; ErrorExtra={1}", pimDiscovery, pimDiscoveryErrorExtra==null?"n/a":pimDiscoveryErrorExtra);
        }



        private String ValidateBinding(String productName, String url)
        {
            // Checks one product URL against the collected https bindings and returns the first
            // problem as a message ending in a blank line, or null when there is none. new Uri
            // throws for a null or relative url, and a URL with no explicit port yields 443 for
            // https.
            Uri uri = new Uri(url);
            String host = uri.Host;
            int port = uri.Port;
            bool foundPort = false;
            bool certMatches = false, certPresent = false;

            foreach( IISBindings regBinding in webBindings)
            {
                // Ports are compared as strings, so a binding matches only when its text is
                // exactly the URL's port number.
                if (regBinding.port == port.ToString())
                {
                    foundPort = true;
                    // certMatches is recomputed for each binding on the URL's port, and
                    // certPresent keeps any match seen so far, including matches from bindings on
                    // other ports.
                    certMatches = regBinding.cert != null && CertificateUtils.CheckServerIdentity(regBinding.cert.x509cert, host);
                    certPresent |= certMatches;

                    // check if the server certificate is revoked or expired
                    CertificateUtils utils = new CertificateUtils();
                    String thumbprint = regBinding.cert?.Thumbprint;
                    System.Security.Cryptography.X509Certificates.X509Certificate2 cert = thumbprint != null ? utils.GetCertificateX509(thumbprint) : null;
                    // For the binding on the URL's port, the method returns at once, without
                    // examining later bindings, when any of these holds: no certificate info or
                    // thumbprint, a thumbprint the store lookup cannot find, no private key, or a
                    // failed Verify.
                    if( thumbprint== null )
                    {
                        return ( String.Format("{0} url {1} certificate appears to be deleted - thumbprint cannot be determined.\r\n\r\n", productName, url) );
                    }
                    if (cert == null)
                    {
                        return (String.Format("{0} url {1} certificate with thumbprint '{2}' not found.\r\n\r\n", productName, url, thumbprint));
                    }
                    if( !cert.HasPrivateKey)
                    {
                        return (String.Format("{0} url {1} certificate '{2}' does not have private key.\r\n\r\n", productName, url, regBinding.cert.CommonName));
                    }
                    if (!cert.Verify())
                    {
                        return (String.Format("{0} url {1} certificate '{2}' is not trusted.\r\n\r\n", productName, url, regBinding.cert.CommonName));
                    }
                }
                else
                {
                    // A binding on another port still counts as certificate coverage when its
                    // certificate matches the host.
                    if (regBinding.cert != null && CertificateUtils.CheckServerIdentity(regBinding.cert.x509cert, host))
                    {
                        certPresent = true;
                    }
                }
            }
            // These three checks fire only when trustedDeviceList is an empty string; when it is
            // null or non-empty the ?. comparison is false and the method returns null. No port
            // match and no certificate match gives the first message. A matching certificate on
            // another port, with no port match, gives the port-forwarding message.
            if (!foundPort && !certPresent && trustedDeviceList?.Length == 0)
            {
                return( String.Format( "{0} url '{1}' has neither a matching port nor certificate name in any web site binding.\r\n\r\n", productName, url) );
            }
            if (!certPresent && trustedDeviceList?.Length == 0)
            {
                return (String.Format("{0} url '{1}' does not have a certificate with a matching Subject Alternative Name (SAN) in any web site binding.\r\n\r\n", productName, url));
            }
            if (!foundPort && trustedDeviceList?.Length == 0)
            {
                return( String.Format( "{0} url '{1}' does not have a matching port in any web site binding; this may be expected if port forwarding is in effect.\r\n\r\n", productName, url) );
            }
            return null;
        }


        public bool ValidateSupportedConfiguration_phase1()
        {
            // Clearing both fields makes phase 1 start a fresh validation; later phases append to
            // them.
            unsupportedConfigDetails = null;
            explainConfigDetails = null;

            if (!bIsPIMInstalled && !bIsWCInstalled && !bIsGWSInstalled)
            {
               // Appending onto null yields just the new text, so the first finding needs no
               // special case.
               unsupportedConfigDetails += "This program requires that Identity Manager, Web Console, and/or Gateway Server are installed locally.\r\n\r\n";
            }
            if (bIsPIMInstalled)
            {
                if (pimSQLInstance == null || pimSQLDatabase == null || pimWebSiteName == null || pimWebSitePorts == null)
                {
                    unsupportedConfigDetails += "Identity Manager appears to be installed, but critical information is missing from the registry.  Please repair the installation.\r\n\r\n";
                }
            }
            if (bIsWCInstalled)
            {
                if (wcSQLInstance == null || wcSQLDatabase == null || wcWebSiteName == null || wcWebSitePorts == null)
                {
                    unsupportedConfigDetails += "Web Console appears to be installed, but critical information is missing from the registry.  Please repair the installation.\r\n\r\n";
                }
            }
            if (bIsGWSInstalled)
            {
                if (gwsSQLInstance == null || gwsSQLDatabase == null)
                {
                    unsupportedConfigDetails += "Gateway Server appears to be installed, but critical information is missing from the registry.  Please repair the installation.\r\n\r\n";
                }
            }

            /*
             * make sure all product components are referencing the same database
             */
            if (unsupportedConfigDetails == null)
            {
                // Reached only when nothing was reported missing above, which ensures the Equals
                // calls below run on non-null strings; the comparisons ignore case.
                if (bIsPIMInstalled && bIsWCInstalled)
                {
                    if (!pimSQLInstance.Equals(wcSQLInstance, System.StringComparison.OrdinalIgnoreCase) || !pimSQLDatabase.Equals(wcSQLDatabase, System.StringComparison.OrdinalIgnoreCase))
                    {
                        String buf = String.Format("Identity Manager and Web Console are referencing different databases ({0} {1}) vs ({2} {3})\r\n\r\n", pimSQLInstance, pimSQLDatabase, wcSQLInstance, wcSQLDatabase);
                        unsupportedConfigDetails += buf;
                    }
                    // The site names must match because CollectPhase3 reads only one site, the
                    // Identity Manager site when both are set.
                    if (!pimWebSiteName.Equals(wcWebSiteName, System.StringComparison.OrdinalIgnoreCase))
                    {
                        String buf = String.Format("Identity Manager and Web Console are installed in different IIS web sites ({0}) vs ({1})\r\n\r\n", pimWebSiteName, wcWebSiteName);
                        unsupportedConfigDetails += buf;
                    }
                }
                if (bIsGWSInstalled && bIsPIMInstalled)
                {
                    if (!gwsSQLInstance.Equals(pimSQLInstance, System.StringComparison.OrdinalIgnoreCase) || !gwsSQLDatabase.Equals(pimSQLDatabase, System.StringComparison.OrdinalIgnoreCase))
                    {
                        String buf = String.Format("Gateway Server and Identity Manager are referencing different databases ({0} {1}) vs ({2} {3})\r\n\r\n", gwsSQLInstance, gwsSQLDatabase, pimSQLInstance, pimSQLDatabase);
                        unsupportedConfigDetails += buf;
                    }
                }
                if (bIsGWSInstalled && bIsWCInstalled)
                {
                    if (!gwsSQLInstance.Equals(wcSQLInstance, System.StringComparison.OrdinalIgnoreCase) || !gwsSQLDatabase.Equals(wcSQLDatabase, System.StringComparison.OrdinalIgnoreCase))
                    {
                        String buf = String.Format("Gateway Server and Web Console are referencing different databases ({0} {1}) vs ({2} {3})\r\n\r\n", gwsSQLInstance, gwsSQLDatabase, wcSQLInstance, wcSQLDatabase);
                        unsupportedConfigDetails += buf;
                    }
                }
            }

            // True means phase 1 found nothing unsupported.
            return unsupportedConfigDetails == null;
        }

        public bool ValidateSupportedConfiguration_phase2()
        {
            // Each product type found in components sets one bit (Gateway 1, Web 2, Identity
            // Manager 4), so 7 means all three are registered in the database.
            int productsFound = 0;
            foreach (PrxComponent comp in components)
            {
                if (comp.ComponentType == (int)ProxyType.Gateway)
                {
                    productsFound |= 1;
                    /*
                     * confirm that this machine is what the database thinks it is
                     */
                    if (bIsGWSInstalled)
                    {
                        // For a product installed here, the database row's WorkstationId must
                        // equal this machine's GUID.
                        if(comp.WorkstationId != GlobalState.machineGuid)
                        {
                            unsupportedConfigDetails += "Gateway Server is installed on this machine, but database reports this component is on a different machine.\r\n\r\n";
                        }
                    }
                }
                if (comp.ComponentType == (int)ProxyType.Web)
                {
                    productsFound |= 2;
                    if (bIsWCInstalled)
                    {
                        if (comp.WorkstationId != GlobalState.machineGuid)
                        {
                            unsupportedConfigDetails += "Web Console is installed on this machine, but database reports this component is on a different machine.\r\n\r\n";
                        }
                    }
                }
                if (comp.ComponentType == (int)ProxyType.IdentityManager)
                {
                    productsFound |= 4;
                    if (bIsPIMInstalled)
                    {
                        if (comp.WorkstationId != GlobalState.machineGuid)
                        {
                            unsupportedConfigDetails += "Identity Manager is installed on this machine, but database reports this component is on a different machine.\r\n\r\n";
                        }
                    }
                }
            }
            if (productsFound != 7)
            {
                // The array is indexed by the bitmask, so its seven entries follow bit order; rows
                // for Gateway and Web give 1|2 = 3, which selects the "Web Console and Gateway
                // Server" text. Index 7 cannot occur, because this branch requires productsFound
                // != 7.
                string[] missingProducts = new string[] { "No components are installed; please install Identity Manager, Web Console, and Gateway Server.",
                    "Gateway Server is installed; please install Identity Manager and Web Console.",
                    "Web Console installled; please install Identity Manager and Gateway Server.",
                    "Web Console and Gateway Server are installled; please install Identity Manager.",
                    "Identity Manager is installed; please install Web Console and Gateway Server.",
                    "Identity Manager and Gateway Server are installed; please install Web Console.",
                    "Identity Manager and Web Console are installled; please install Gateway Server."
                };

                // This is an assignment, not +=, so the message replaces any machine-mismatch text
                // recorded in the loop above.
                unsupportedConfigDetails = "Server Configuration Check only works once all " + BrandInfoManaged.Resource1.ProductName + " Server components are installed.  " + missingProducts[productsFound] + "\r\n\r\n";
            }
            return unsupportedConfigDetails == null;
        }


        private String CanonicalizeAccountName(String accountName)
        {
            // Only a leading ".\" is rewritten: on a machine named SRV1, ".\svc" becomes
            // "SRV1\svc", while null, one-character and other names pass through unchanged.
            if(accountName!=null && accountName.Length > 1 && accountName[0] == '.' && accountName[1]=='\\')     // replace "." with machine name
            {
                accountName = System.Environment.MachineName + accountName.Substring(1);
            }
            return accountName;
        }


        public void CollectPhase99_ValidateConfiguration()
        {
            // Each installed product's URL is checked against the bindings, its pool must be
            // running, and its pool identity must match the RunAs value stored in the database,
            // compared through ToLower.
            if (bIsPIMInstalled)
            {
                String error = ValidateBinding("Identity Manager", urlPIM);
                if (error != null)
                {
                    explainConfigDetails += error;
                }
                if (!applicationPoolPIMIsRunning)
                {
                    explainConfigDetails += String.Format("IIS Application Pool '{0}' is not running and cannot be started.\r\nPlease check that the pool service account, or group BUILTIN\\IIS_IUSRS, is listed in the Local Security Policy > Log on as a batch job rights assignment.\r\n\r\n", applicationPoolPIM);
                }
                // A null pool identity is reported as a mismatch, because null never equals the
                // lowercased RunAs text on the right.
                if (applicationPoolPIMIdentity?.ToLower() != GetComponentRunAs((int)ProxyType.IdentityManager).ToLower())
                {
                    explainConfigDetails += String.Format("Identity Manager application pool configured to run as '{0}', but was installed to be '{1}'\r\n\r\n", applicationPoolPIMIdentity, GetComponentRunAs((int)ProxyType.IdentityManager));
                }
            }
            if (bIsWCInstalled)
            {
                String error = ValidateBinding("Web Console", urlWCinternal);
                if (error != null)
                {
                    explainConfigDetails += error;
                }
                if (!applicationPoolWCIsRunning)
                {
                    explainConfigDetails += String.Format("IIS Application Pool '{0}' is not running and cannot be started.\r\nPlease check that the pool service account, or group BUILTIN\\IIS_IUSRS, is listed in the Local Security Policy > Log on as a batch job rights assignment.\r\n\r\n", applicationPoolWC);
                }
                if (applicationPoolWCIdentity?.ToLower() != GetComponentRunAs((int)ProxyType.Web).ToLower())
                {
                    explainConfigDetails += String.Format("Web Console application pool configured to run as '{0}', but was installed to be '{1}'\r\n\r\n", applicationPoolWCIdentity, GetComponentRunAs((int)ProxyType.Web));
                }
            }

            if (bIsPIMInstalled || bIsWCInstalled)
            {
                // Relies on webBindings from phase 3. A binding lacks a usable certificate when
                // its info is null, its common name is empty or it has no thumbprint.
                if (webBindings.Count == 0)
                {
                    String buf = String.Format("Web Site does not have any HTTPS bindings.\r\n\r\n");
                    explainConfigDetails += buf;
                }
                else
                {
                    // verify that the selected certificate is still valid
                    foreach (IISBindings binding in webBindings)
                    {
                        if (binding.cert == null || binding.cert.CommonName.Length == 0 || binding.cert.Thumbprint == null)
                        {
                            String buf = String.Format("Web Site binding on port {0} does not have a valid SSL certificate selected.\r\n\r\n", binding.port);
                            explainConfigDetails += buf;
                        }
                    }
                }
            }


            /*
             * If Gateway Server is present, complain if it is not SSL-enabled
             */
            if (bIsGWSInstalled)
            {
                // A port of null or "-1" means SSL is disabled. Otherwise the certificate needs a
                // thumbprint and a Subject; a null Subject is taken to mean the certificate is not
                // in the store.
                if (gwsSSLPort==null || gwsSSLPort.CompareTo("-1")==0)
                {
                    String buf = String.Format("Gateway Server does not have SSL protocol enabled; this is strongly recommended.\r\n\r\n");
                    explainConfigDetails += buf;
                }
                else
                {
                    if (gwsCertInfo == null || gwsCertInfo.Thumbprint==null || gwsCertInfo.Thumbprint.Length == 0)
                    {
                        String buf = String.Format("Gateway Server does not have an SSL certificate selected; this is required for Mac and iOS support, and for the TLS Certificate Security Model.\r\n\r\n");
                        explainConfigDetails += buf;
                    }
                    else if (gwsCertInfo.Subject==null)
                    {
                        String buf = String.Format("Gateway Server has SSL certificate selected with thumbprint={0}, but this certificate cannot be loaded from the Windows Certificate Store\r\n\r\n", gwsCertInfo.Thumbprint);
                        explainConfigDetails += buf;
                    }
                }
                // Both sides are canonicalized so that ".\account" and "MACHINE\account" compare
                // equal, case-insensitively.
                if (CanonicalizeAccountName(gwsServiceAccount)?.ToLower() != CanonicalizeAccountName(GetComponentRunAs((int)ProxyType.Gateway))?.ToLower())
                {
                    explainConfigDetails += String.Format("Gateway Server service configured to run as '{0}', but was installed to be '{1}'\r\n\r\n", gwsServiceAccount, GetComponentRunAs((int)ProxyType.Gateway));
                }
            }

            /*
             * If both Web Conole and Gateway Server are present, verify that those differences are explained.
             */
            if ( bIsWCInstalled && bIsGWSInstalled)
            {
                 // Collects the http.sys reservations under /ws/gws/. Each IIS binding must appear
                 // as a registry value and, with ws/gws/ appended, as a reservation, and each
                 // registry value must map back to a binding. These matches use exact,
                 // case-sensitive string equality.
                 List<string> httpSysReservations = new List<string>();

                HttpSysAPIUtils httpSys = new HttpSysAPIUtils();
                httpSys.QueryURLsForPath("/ws/gws/", httpSysReservations);
                foreach (IISBindings binding in webBindings)
                {
                    bool bFound = false;
                    String bindingForReservation = ComputeHttpSysUrlFromBinding(binding);
                    String urlForReservation = bindingForReservation + "ws/gws/";
                    foreach (String regEntry in WebConsoleRegistryBindingList)
                    {
                        if (bindingForReservation == regEntry)
                        {
                            bFound = true;
                        }
                    }
                    if( !bFound )
                    {
                        String buf = String.Format("IIS Web Site binding on port {0} is not reflected in registry.\r\n\r\n", binding.port);
                        explainConfigDetails += buf;
                    }

                    bFound = false;
                    foreach (String httpSysRes in httpSysReservations)
                    {
                        if (urlForReservation == httpSysRes)
                        {
                            bFound = true;
                        }
                    }
                    if (!bFound)
                    {
                        String buf = String.Format("IIS Web Site binding on port {0} is not reflected in HTTPSYS reservations.\r\n\r\n", binding.port);
                        explainConfigDetails += buf;
                    }
                }
                // This reverse check catches registry entries left behind for ports the site no
                // longer binds.
                foreach (String urlBinding in WebConsoleRegistryBindingList)
                {
                    bool bFound = false;
                    foreach (IISBindings binding in webBindings)
                    {
                        if (ComputeHttpSysUrlFromBinding(binding) == urlBinding)
                        {
                            bFound = true;
                        }
                    }
                    if (!bFound )
                    {
                        String buf = String.Format("Web Console binding {0} in registry is not reflected in IIS Configuration.\r\n\r\n", urlBinding);
                        explainConfigDetails += buf;
                    }
                }
            }

            /*
             * Verify that Identity Manager discovery document is accessible from this server.
             * Gateway Service has to be able to read it, and most likely Web Console does too.
             * 
             * Do this AFTER verifying the certificate bindings for Web Console and Gateway Server,
             * so we can specifically complain if the cert is not accessible.
             */
            if (pimDiscovery != HttpStatusCode.OK || pimDiscoveryErrorExtra!=null)
            {
                String buf = String.Format("Identity Manager discovery document at '{0}' must be readable from Web Console and Gateway Server processes.  ", pimDiscoveryUrl);
                // The wording depends on what phase 4 saw: 999 means only exception text is
                // available, a status with extra text appends that note, and a plain status gives
                // the code and name, e.g. "HTTP error 404 (NotFound)". An OK status is still
                // reported when extra text records a certificate error.
                if(pimDiscovery == (HttpStatusCode)999)
                {
                    buf += String.Format("The following exception was thrown: {0}\r\n\r\n", pimDiscoveryErrorExtra);
                }
                else if(pimDiscoveryErrorExtra!=null)
                {
                    buf += String.Format("HTTP error {0} ({1}).  {2}\r\n\r\n", (int)pimDiscovery, pimDiscovery.ToString(), pimDiscoveryErrorExtra);
                }
                else
                {
                    buf += String.Format("HTTP error {0} ({1})\r\n\r\n", (int)pimDiscovery, pimDiscovery.ToString());
                }
                explainConfigDetails += buf;
            }

            /*
             * Check database for server names that do not match this machine's actual name
             */
            foreach (PrxComponent comp in components)
            {
                // For each installed product whose database ServerName, lowercased, differs from
                // GlobalState.machineServerName, a note is added and an update request is queued
                // in changeRequestList; ComputeChanges later copies these entries from the
                // original state.
                if (comp.ComponentType == (int)ProxyType.Gateway)
                {
                    if (bIsGWSInstalled && comp.ServerName.ToLower() != GlobalState.machineServerName)
                    {
                        explainConfigDetails += String.Format("Gateway Server actual name is {0}; database entry specifying {1} will be updated.\r\n\r\n", GlobalState.machineServerName, comp.ServerName);
                        changeRequestList.Add(new ChangeRequest_UpdatePrxComponent("0", GlobalState.machineGuid, GlobalState.machineServerName));
                    }
                }
                if (comp.ComponentType == (int)ProxyType.Web)
                {
                    if (bIsWCInstalled && comp.ServerName.ToLower() != GlobalState.machineServerName)
                    {
                        explainConfigDetails += String.Format("Web Console actual name is {0}; database entry specifying {1} will be updated.\r\n\r\n", GlobalState.machineServerName, comp.ServerName);
                        changeRequestList.Add(new ChangeRequest_UpdatePrxComponent("1", GlobalState.machineGuid, GlobalState.machineServerName));
                    }
                }
                if (comp.ComponentType == (int)ProxyType.IdentityManager)
                {
                    if (bIsPIMInstalled && comp.ServerName.ToLower() != GlobalState.machineServerName)
                    {
                        explainConfigDetails += String.Format("Identity Manager actual name is {0}; database entry specifying {1} will be updated.\r\n\r\n", GlobalState.machineServerName, comp.ServerName);
                        changeRequestList.Add(new ChangeRequest_UpdatePrxComponent("2", GlobalState.machineGuid, GlobalState.machineServerName));
                    }
                }
            }
        }


        public void RecomputeRecommendedURLs()
        {
            String[] ports = null;
            // actualWebSitePorts comes from phase 3 and must be non-null when either web product
            // is installed.
            if (bIsPIMInstalled || bIsWCInstalled)
            {
                ports = actualWebSitePorts.Split(',');
            }
            if (bIsPIMInstalled)
            {
                String firstPort = ports[0];
                if (firstPort != "443")
                {
                    urlPIM = "https://" + fqdn + ":" + firstPort + "/pim/";
                }
                else
                {
                    urlPIM = "https://" + fqdn + "/pim/";
                }
            }
            if (bIsWCInstalled)
            {
                String firstPort = ports[0];
                if (firstPort != "443")
                {
                    urlWCinternal = "https://" + fqdn + ":" + firstPort + "/";
                }
                else
                {
                    urlWCinternal = "https://" + fqdn + "/";
                }
                // The external Web Console URL uses the second port when there is one, otherwise
                // the same port as the internal URL; "443,8443" gives it ":8443", and "8443" alone
                // gives both URLs ":8443".
                if (ports.Length > 1)
                {
                    firstPort = ports[1];
                }
                if (firstPort != "443")
                {
                    urlWCexternal = "https://" + fqdn + ":" + firstPort + "/";
                }
                else
                {
                    urlWCexternal = "https://" + fqdn + "/";
                }
            }
        }

        /// <summary>
        /// The port argument is ignored and the result is always true, so in ComputeChanges the
        /// thumbprint comparison alone decides whether a kept binding's certificate is replaced.
        /// </summary>
        private bool IsIISBindingMentionedInUrl(String port)
        {
            /*
             * Do not support "binding without cert" as it's too complicated to detect "binding with missing cert" vs "binding with wildcard cert"
             */
            return true;
        }

        private String ComputeHttpSysUrlFromBinding( IISBindings binding)
        {
            return String.Format("{0}://+:{1}/", binding.protocol, binding.port);
        }

        private String ComputeHttpSysUrlFromPort(String port)
        {
            // Same form as ComputeHttpSysUrlFromBinding but always https, for use when only a port
            // string is known.
            return String.Format("https://+:{0}/", port);
        }

        public bool ComputeChanges( ConfigurationState _orig )
        {
            // Builds a new list instead of clearing the current one, because a ShallowCopy shares
            // its changeRequestList with the original. Entries the original queued, such as
            // CollectPhase99's server name updates, come first.
            changeRequestList = new List<ChangeRequest>();
            foreach(ChangeRequest req in _orig.changeRequestList)
            {
                changeRequestList.Add(req);
            }

            // != on strings compares values, so only a real text change queues a settings update.
            if (urlPIM != _orig.urlPIM)
            {
                changeRequestList.Add(new ChangeRequest_UpdatePIMSetting("IdentityManagerRoot", urlPIM));
            }
            if (urlWCinternal != _orig.urlWCinternal)
            {
                changeRequestList.Add(new ChangeRequest_UpdatePIMSetting("WebConsoleRootInternal", urlWCinternal));
            }
            if (urlWCexternal != _orig.urlWCexternal)
            {
                changeRequestList.Add(new ChangeRequest_UpdatePIMSetting("WebConsoleRootExternal", urlWCexternal));
            }

            if (bIsPIMInstalled || bIsWCInstalled)
            {
                // actualWebSitePorts is the desired port list and webBindings the site as read.
                // Ports with no https binding get an Add with newCertificateSelection, and
                // bindings on unlisted ports get a Remove. Desired "443,8443" against bindings on
                // 443 and 9443 gives Add 8443 and Remove 9443.
                String[] portsRequired = actualWebSitePorts.Split(',');

                // Pass 1: add IIS bindings that are missing
                foreach (String portRequired in portsRequired)
                {
                    bool bFound = false;
                    foreach (IISBindings binding in webBindings)
                    {
                        if (binding.protocol == "https" && binding.port == portRequired)
                        {
                            bFound = true;
                        }
                    }
                    if (!bFound)
                    {
                        /* add new IIS binding */
                        changeRequestList.Add(new ChangeRequest_ChangeIISBinding("Add", portRequired, newCertificateSelection));
                    }
                }

                // Pass 2: remove obsolete IIS bindings, or fix their certificates as needed
                foreach (IISBindings binding in webBindings)
                {
                    bool bFound = false;
                    foreach (String portRequired in portsRequired)
                    {
                        if (binding.protocol == "https" && binding.port == portRequired)
                        {
                            bFound = true;
                        }
                    }
                    if(!bFound)
                    {
                        /* if no longer mentioned in webports, remove IIS binding */
                        changeRequestList.Add(new ChangeRequest_ChangeIISBinding("Remove", binding.port, null));
                    }
                    else
                    {
                        // A kept binding gets a certificate change when it has no certificate or
                        // its thumbprint differs from newCertificateSelection, which is
                        // dereferenced here and so must be set whenever a kept binding has a
                        // certificate.
                        if (binding.cert == null || (IsIISBindingMentionedInUrl(binding.port) && !String.Equals(binding.cert.Thumbprint, newCertificateSelection.Thumbprint)))
                        {
                            /* change selected cert if it doesn't match the current recommendation */
                            changeRequestList.Add(new ChangeRequest_ChangeIISCertificate(newCertificateSelection, binding.port));
                        }
                    }
                }
            }

            /*
             * Change SecureSitePort value in HKLM registry
             */
            if (bIsPIMInstalled && actualWebSitePorts != pimWebSitePorts)
            {
                // Written only when the desired port list differs from the SecureSitePort value
                // read in phase 1; the Web Console value below follows the same rule.
                changeRequestList.Add(new ChangeRequest_WriteRegistryValue("Software\\Proxy Networks, Inc.\\Proxy v10\\Proxy Identity Manager", "SecureSitePort", actualWebSitePorts));
            }
            if (bIsWCInstalled && actualWebSitePorts != wcWebSitePorts)
            {
                changeRequestList.Add(new ChangeRequest_WriteRegistryValue("Software\\Proxy Networks, Inc.\\Proxy v10\\BrineLio", "SecureSitePort", actualWebSitePorts));
            }

            /*
             * Synchronize WebConsoleBindings registry with SecureSitePort ports
             */
            if (bIsWCInstalled && bIsGWSInstalled)
            {
                List<String> httpSysReservations = new List<string>();
                HttpSysAPIUtils httpSys = new HttpSysAPIUtils();
                httpSys.QueryURLsForPath("/ws/gws/", httpSysReservations);

                String[] portsRequired = actualWebSitePorts.Split(',');
                foreach (String portRequired in portsRequired)
                {
                    // Pass 1: add registry bindings that are missing
                    String matchingUrl = ComputeHttpSysUrlFromPort(portRequired);
                    String urlForReservation = matchingUrl + "ws/gws/";
                    bool bFound = false;
                    foreach (String regBinding in WebConsoleRegistryBindingList)
                    {
                        if (matchingUrl == regBinding)
                        {
                            bFound = true;
                        }
                    }
                    if (!bFound)
                    {
                        changeRequestList.Add(new ChangeRequest_WriteRegistryValue("Software\\BrisaRix, Inc.\\Proxy v10\\BrineLio\\Bindings", matchingUrl, portRequired));
                    }

                    // Pass 2: add Http.sys bindings that are missing
                    if (httpSysReservations.Find(delegate (String x) { return x.Equals(urlForReservation, StringComparison.OrdinalIgnoreCase); }) != null)
                    {
                        httpSysReservations.Remove(urlForReservation);
                    }
                    else
                    {
                        changeRequestList.Add(new ChangeRequest_AddHttpSysReservation(urlForReservation));
                    }
                }
                foreach (String regBinding in WebConsoleRegistryBindingList)
                {
                    // Pass 3: remove registry bindings that are obsolete
                    bool bFound = false;
                    foreach (String portRequired in portsRequired)
                    {
                        String matchingUrl = ComputeHttpSysUrlFromPort(portRequired);
                        if (matchingUrl == regBinding)
                        {
                            bFound = true;
                        }
                    }
                    if (!bFound)
                    {
                        changeRequestList.Add(new ChangeRequest_DeleteRegistryValue(CommonHelper.REGKEY_SOFTWARE_PROXYV10_HKLM + "\\" + CommonHelper.PROXYV10_WC_REG_PATH + "\\Bindings", regBinding));
                    }
                }
                foreach (String httpSysBinding in httpSysReservations)
                {
                    // Pass 4: any remaining http.sys reservations are obsolete and need to be removed.
                    changeRequestList.Add(new ChangeRequest_RemoveHttpSysReservation(httpSysBinding));
                }
            }

            /*
             * Handle changes to GWS settings
             */
            if (bIsGWSInstalled)
            {
                // The port change is queued only when the text differs from the original. A
                // certificate change is queued when no gateway certificate was loaded or its
                // thumbprint differs from newCertificateSelection.
                if (gwsSSLPort != _orig.gwsSSLPort)
                {
                    changeRequestList.Add(new ChangeRequest_ChangeGWSBinding(gwsSSLPort));
                }
                if (gwsCertInfo==null || gwsCertInfo.Thumbprint != newCertificateSelection.Thumbprint)
                {
                    changeRequestList.Add(new ChangeRequest_ChangeGWSCertificate(newCertificateSelection));
                }
            }

            // True when anything is queued, including entries copied from the original state.
            return changeRequestList.Count != 0;
        }
    }
}
