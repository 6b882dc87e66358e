/*
 * Writes a diagnostic report through an IPrxReportFile2 sink covering IIS application pools and
 * sites, local certificate stores, and the tables of the gateway's configuration database.
 * DoIISReporting adds each HTTPS binding's certificate thumbprint to the static iisCertThumbprints
 * list. DoCertificateReporting works on a copy of that list, so calling it after DoIISReporting
 * lets it flag configured certificates that are absent from the LocalMachine MY store.
 * ReportCertificateStore and DumpCertificate walk a store and print each certificate, and
 * ValidateCertificate builds a chain for the detailed entries. DoSQLReporting opens one
 * MySqlConnection, fills collections through ReadSetting and ReadMultiSetting, and prints one
 * section per table.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security;
using System.Text;
using System.Runtime.InteropServices;
using Microsoft.Web.Administration;
using MySqlConnector;
using ProxyDbHelper;
using ProxyIdentityManager;
using System.Linq;
using System.Web.Configuration;


namespace Proxy.Utility.NorroTix
{
    /// <summary>
    /// Exposed to COM with no generated class interface, so COM clients reach this class only
    /// through IPrxSysInfoNet2. The fixed Guid is its class identity and has to stay the same for
    /// clients that were registered against it.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("F632320D-2910-11E2-A0AC-005056C00008")]
    public class PrxSysInfoNet : IPrxSysInfoNet2
    {
        /// <summary>
        /// Base indent step passed to the report sink. Nested levels use multiples of it: 2 *
        /// Indent_ = 4 for binding and application fields, and 3 * Indent_ = 6 for certificate
        /// details and authentication flags.
        /// </summary>
        private static int Indent_ = 2;

        #region " --------- UNSAFE "

        /// <summary>
        /// P/Invoke into crypt32 so a certificate store can be opened by a name string, which is
        /// used below for the ProxyHostService store. On failure it returns a zero handle, and
        /// SetLastError lets the Win32 error code be read afterwards.
        /// </summary>
        [DllImport("crypt32.dll", EntryPoint = "CertOpenStore", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        public static extern IntPtr CertOpenStore(
            IntPtr storeProvider,
            UInt32 dwMsgAndCertEncodingType,
            IntPtr hCryptProv,
            UInt32 dwFlags,
            string cchNameString);

        /// <summary>
        /// Releases a handle returned by CertOpenStore; the caller passes 0 as the flags.
        /// </summary>
        [DllImport("crypt32.dll", EntryPoint = "CertCloseStore", SetLastError = true)]
        public static extern bool CertCloseStore(IntPtr hCertStore, uint dwFlags);

        #endregion " --------- UNSAFE "

        /// <summary>
        /// Reports three stores in turn: LocalMachine MY, the ProxyHostService MY store and
        /// LocalMachine Root. Each store has its own try/catch, so a failure in one is written to
        /// the report and the next store is still reported. For the MY store it also lists every
        /// expected thumbprint that was not found there.
        /// </summary>
        public void DoCertificateReporting(IPrxReportFile2 ReportFile, string gwsCertThumbprint)
        {
            X509Store store = null;
            // Works on a copy, because ReportCertificateStore removes each thumbprint it finds.
            // Without the copy, the static list would shrink and a later run would lose the IIS
            // thumbprints.
            List<string> sortedCertThumbprints = new List<string>(iisCertThumbprints);

            //
            // Add certificate to sorted list unless it already exists on that list
            //
            if (!string.IsNullOrEmpty(gwsCertThumbprint) && !sortedCertThumbprints.Exists(x => String.Compare(x, gwsCertThumbprint, StringComparison.InvariantCultureIgnoreCase) == 0))
            {
                // The gateway thumbprint is added only if it is non-empty and not already present.
                // The comparison ignores case, so "ab12" is treated as a duplicate of "AB12".
                sortedCertThumbprints.Add(gwsCertThumbprint);
            }

            //###############################################################################################
            //###############################################################################################
            //###############################################################################################
            //###############################################################################################
            //
            // Report LocalMachine MY store
            //

            try
            {
                store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                store.Open(OpenFlags.ReadOnly);
                // Passing the list makes ReportCertificateStore dump matching certificates in full
                // and remove them from the list. Whatever is left afterwards was configured but
                // not found in this store.
                ReportCertificateStore(ReportFile, store, "My", "LocalMachine", true, sortedCertThumbprints);

                // Example: the list holds {A, B} and the store contains only A. A is removed
                // during the walk, leaving B, which is reported here as missing.
                if (sortedCertThumbprints.Count > 0)
                {
                    ReportFile.OutputMinorHeading("Missing Certificate(s)");
                    foreach (string certThumbprint in sortedCertThumbprints)
                    {
                        ReportFile.OutputMessage($"ERROR: Certificate {certThumbprint} configured for use but missing from LocalMachine/MY store");
                        // Each missing thumbprint is written twice: once as a report line and once
                        // as an entry in the sink's possible-issue list.
                        ReportFile.AddPossibleIssue($"Certificate {certThumbprint} configured for use but missing from LocalMachine/MY store");

                    }
                }
            }
            catch (Exception ex)
            {
                // If we can't open the store just move on...
                ReportFile.OutputString("Unable to open store MY on LocalMachine", ex.Message, 0);
            }

            //###############################################################################################
            //###############################################################################################
            //###############################################################################################
            //###############################################################################################
            //
            // Report ProxyHostService MY store
            //

            try
            {
                // Opens the MY store of the ProxyHostService service by name through crypt32. A
                // zero handle skips this section and writes nothing to the report.
                IntPtr hCertStore = CertOpenStore((IntPtr)10, 0, (IntPtr)0, 327680, @"ProxyHostService\MY");
                if (hCertStore != (IntPtr)0x00)
                {
                    // Wraps the native handle in an X509Store. A null list is passed, so no
                    // missing-certificate check is done for this store.
                    store = new X509Store(hCertStore);
                    ReportCertificateStore(ReportFile, store, "My", "ProxyHostService", true, null);
                    // The native handle is closed here after reporting. ReportCertificateStore
                    // catches its own exceptions, so this line is reached even when enumeration
                    // fails.
                    CertCloseStore(hCertStore, 0);
                }
            }
            catch (Exception ex)
            {
                // If we can't open the store just move on...
                ReportFile.OutputString(@"Unable to open store SERVICE\ProxyHostService\MY", ex.Message, 0);
            }

            //###############################################################################################
            //###############################################################################################
            //###############################################################################################
            //###############################################################################################
            //
            // Report LocalMachine Root store
            //

            try
            {
                // Root certificates are reported with bIncludeDetails false. Each one therefore
                // shows only its friendly name, expiry date and thumbprint, with no chain
                // building.
                store = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
                store.Open(OpenFlags.ReadOnly);
                ReportCertificateStore(ReportFile, store, "Root", "LocalMachine", false, null);
            }
            catch (Exception ex)
            {
                // If we can't open the store just move on...
                ReportFile.OutputString("Unable to open store ROOT on LocalMachine", ex.Message, 0);
            }

        }
        /// <summary>
        /// Writes a major heading, then a minor heading for each certificate's subject, followed by
        /// that certificate's dump. Certificates on listCertThumbprints get a detailed dump and are
        /// removed from the list; the caller relies on this to find missing ones. The list may be
        /// null. An exception during enumeration stops the walk and is written to the report.
        /// </summary>
        public void ReportCertificateStore(IPrxReportFile2 ReportFile, X509Store store, string name, string location, bool bIncludeDetails, List<string> listCertThumbprints)
        {
            ReportFile.OutputMajorHeading($"Certificate Store: {location}/{name}");
            try
            {
                foreach (X509Certificate2 cert in store.Certificates)
                {
                    ReportFile.OutputMinorHeading(cert.SubjectName.Name);
                    //
                    // If we have a list, and the cert is on the list, report more detail... and remove from the list
                    //
                    string listed = listCertThumbprints?.Find(x => String.Compare(x, cert.Thumbprint, StringComparison.InvariantCultureIgnoreCase) == 0);
                    // When listCertThumbprints is null, the ?. operator yields null here, so every
                    // certificate takes the ordinary dump path below.
                    if (!string.IsNullOrEmpty(listed))
                    {
                        DumpCertificate(ReportFile, cert, 0, true, true);
                        // Removes the matched entry from the caller's list, which is how
                        // DoCertificateReporting learns which thumbprints were found. The continue
                        // statement prevents a second, less detailed dump of the same certificate.
                        listCertThumbprints.Remove(listed);
                        continue;
                    }

                    DumpCertificate(ReportFile, cert, 0, bIncludeDetails, false);
                }
            }
            catch (Exception ex)
            {
                // If we can't open the store just move on...
                ReportFile.OutputString($"Unable to open store {name} on {location}", ex.Message, 0);
            }
        }
        /// <summary>
        /// Static, so it is shared by every instance and every call. DoIISReporting only ever adds
        /// to it, and DoCertificateReporting only reads a copy of it.
        /// </summary>
        static List<string> iisCertThumbprints = new List<string>();
        /// <summary>
        /// Reports IIS application pools and then sites, including each site's bindings,
        /// applications and authentication settings. It also collects the thumbprints of HTTPS
        /// binding certificates into iisCertThumbprints. The pool section and the site section each
        /// have an outer try/catch, so one exception ends the rest of that section only.
        /// </summary>
        public void DoIISReporting(IPrxReportFile2 ReportFile)
        {
            ServerManager serverManager;
            ConfigurationSection section;

            // Created outside any try block, so a failure to read the IIS configuration reaches
            // the caller instead of the report.
            serverManager = new ServerManager();
            ApplicationPoolCollection appPool = (ApplicationPoolCollection)serverManager.ApplicationPools;

            ReportFile.OutputMinorHeading("Application Pools");
            //
            // Report all application pools
            //
            try
            {
                foreach (ApplicationPool applicationPool in appPool)
                {
                    ReportFile.OutputSectionHeading("Application Pool", "", 0);
                    ReportFile.OutputString("Name", applicationPool.Name, Indent_);
                    ReportFile.OutputString("ManagedPipelineMode", applicationPool.ManagedPipelineMode.ToString(), Indent_);
                    ReportFile.OutputString("ManagedRuntimeVersion", applicationPool.ManagedRuntimeVersion, Indent_);
                    ReportFile.OutputBoolean("Enable32BitAppOnWin64", applicationPool.Enable32BitAppOnWin64, Indent_);
                    ReportFile.OutputString("IdentityType", applicationPool.ProcessModel.IdentityType.ToString(), Indent_);
                    ReportFile.OutputString("Username", applicationPool.ProcessModel.UserName, Indent_);
                    ReportFile.OutputBoolean("AutoStart", applicationPool.AutoStart, Indent_);
                    try
                    {
                        // Reading a pool's runtime state can throw. It has its own try/catch so
                        // the remaining pool fields are still printed.
                        ReportFile.OutputString("State", applicationPool.State.ToString(), Indent_);
                    }
                    catch (Exception ex)
                    {
                        ReportFile.OutputString("State", $"Exception occurred: {ex.Message}", Indent_);
                    }
                    ReportFile.OutputString("IdleTimeout", applicationPool.ProcessModel.IdleTimeout.ToString(), Indent_);
                    // The restart interval is truncated to whole minutes. For example, 29 hours
                    // gives 1740, and 90.5 minutes would give 90.
                    ReportFile.OutputString("PeriodicRestart (Minutes)", ((int)applicationPool.Recycling.PeriodicRestart.Time.TotalMinutes).ToString(), Indent_);
                }
            }
            catch (Exception ex)
            {
                // Reached when any pool throws outside the State block. Pools after the failing
                // one are not reported.
                ReportFile.OutputString("ApplicationPools", $"Exception occurred: {ex.Message}", Indent_);
            }

            //
            // Report all web sites
            //
            ReportFile.OutputMinorHeading("Web Sites");

            try
            {
                SiteCollection siteCollection = serverManager.Sites;
                foreach (Site site in siteCollection)
                {
                    ReportFile.OutputSectionHeading("Web Site", "", 0);

                    ReportFile.OutputString("Name", site.Name, Indent_);
                    ReportFile.OutputString("Id", site.Id.ToString(), Indent_);
                    //
                    // Bindings
                    //
                    foreach (Microsoft.Web.Administration.Binding binding in site.Bindings)
                    {
                        ReportFile.OutputString("Binding", "", Indent_);
                        ReportFile.OutputString("BindingInformation", binding.BindingInformation, 2 * Indent_);
                        ReportFile.OutputString("Protocol", binding.Protocol, 2 * Indent_);

                        // The case-insensitive compare means a protocol of "HTTPS" is also handled
                        // as https.
                        if (string.Compare(binding.Protocol, "https", true) == 0)
                        {
                            if (binding.CertificateHash != null)
                            {
                                // Converts the binding's hash bytes to uppercase hex, the same
                                // form X509Certificate2.Thumbprint uses. For example, {0x0A, 0xFF}
                                // becomes "0AFF".
                                StringBuilder sbThumbPrint = new StringBuilder();
                                for (int i = 0; i < binding.CertificateHash.Length; i++)
                                {
                                    sbThumbPrint.AppendFormat("{0:X2}", binding.CertificateHash[i]);
                                }

                                // Adds the thumbprint only once, even when several bindings or
                                // sites share the certificate. The check ignores case.
                                if (!iisCertThumbprints.Exists(x => String.Compare(x, sbThumbPrint.ToString(), StringComparison.InvariantCultureIgnoreCase) == 0))
                                {
                                    iisCertThumbprints.Add(sbThumbPrint.ToString());
                                }

                                try
                                {
                                    // Opens the store named by the binding, which is not always
                                    // MY.
                                    X509Store store = new X509Store(binding.CertificateStoreName, StoreLocation.LocalMachine);
                                    store.Open(OpenFlags.ReadOnly);

                                    // validOnly is false so that an expired or untrusted
                                    // certificate is found too; DumpCertificate reports its
                                    // chain status.
                                    X509Certificate2Collection certCollection = store.Certificates.Find(X509FindType.FindByThumbprint, sbThumbPrint.ToString(), false);

                                    if (certCollection.Count > 0)
                                    {
                                        //
                                        // We can tell IIS is actually using the cert here...
                                        //
                                        ReportFile.OutputString("Certificate", certCollection[0].SubjectName.Name, 2 * Indent_);
                                        // A certificate found through a binding is dumped with
                                        // full details at indent 6 (3 * Indent_).
                                        DumpCertificate(ReportFile, certCollection[0], 3 * Indent_, true, false);
                                    }
                                    else
                                    {
                                        //
                                        // Cert stored in hash but not found in store... throw exception to process failure
                                        //
                                        throw new Exception();
                                    }

                                    // The continue statement skips the "<< Not Selected >>" line
                                    // that follows the hash block.
                                    continue;
                                }
                                catch (Exception)
                                {
                                    // Go to generic failure... log error as we can't find the cert.
                                    // Report this as an error to user.
                                    ReportFile.OutputString("Certificate Hash", sbThumbPrint.ToString(), 2 * Indent_);
                                    // This catch handles both a store that will not open and the
                                    // deliberate throw when the thumbprint is not found. In either
                                    // case the raw hash and an error line are printed at indent 6.
                                    ReportFile.OutputString("ERROR", $"Unable to find certificate in store '{binding.CertificateStoreName}'", 2 * Indent_ + Indent_);
                                    continue;
                                }
                            }
                            // Reached only for an https binding whose CertificateHash is null.
                            ReportFile.OutputString("Certificate", "<< Not Selected >>", 2 * Indent_);
                        }
                    }

                    //
                    // Applications
                    //
                    foreach (Microsoft.Web.Administration.Application application in site.Applications)
                    {
                        ReportFile.OutputString("Application", "", Indent_);
                        ReportFile.OutputString("Path", application.Path, 2 * Indent_);
                        ReportFile.OutputString("ApplicationPoolName", application.ApplicationPoolName, 2 * Indent_);
                        ReportFile.OutputString("EnabledProtocol", application.EnabledProtocols, 2 * Indent_);
                        // Takes the physical path from the application's root virtual directory
                        // "/".
                        ReportFile.OutputString("PhysicalPath", application.VirtualDirectories["/"].PhysicalPath, 2 * Indent_);
                        //
                        // Get authentication state
                        //
                        ReportFile.OutputString("Authentication", "", 2 * Indent_);

                        // Both configurations are fetched for every application. The first one
                        // holds the server-level settings that are read by location path.
                        Configuration conf = serverManager.GetApplicationHostConfiguration();
                        Configuration appWebConfiguration = serverManager.GetWebConfiguration(site.Name, application.Path);
                        // The location path joins the site name and the application path. For
                        // example, "Default Web Site" + "/app" gives "Default Web Site/app", and
                        // the root application gives "Default Web Site/".
                        section = conf.GetSection("system.webServer/security/authentication/anonymousAuthentication", site.Name + application.Path);
                        // When the section is null the flag is reported as false. The attribute
                        // value is cast directly to bool.
                        bool bAnonymousAuthentication = (section != null ? (bool)section["enabled"] : false);
                        ReportFile.OutputBoolean("Anonymous Auth", bAnonymousAuthentication, 3 * Indent_);

                        //
                        // Get forms state - some applications do not have web.config file
                        //                 - access actual app-scoped web.config via: GetWebConfiguration
                        //
                        section = null;
                        try
                        {
                            // An application may have no web.config, or one that cannot be read.
                            // Any exception is swallowed and section stays null, so Forms Auth is
                            // reported as false.
                            section = appWebConfiguration?.GetSection("system.web/authentication");
                        }
                        catch (Exception)
                        {
                        }

                        // Forms Auth is true only when the mode attribute, cast to
                        // AuthenticationMode, equals Forms.
                        bool bFormsAuthentication = (section != null ? (AuthenticationMode)section.GetAttributeValue("mode") == AuthenticationMode.Forms : false);
                        ReportFile.OutputBoolean("Forms Auth", bFormsAuthentication, 3 * Indent_);

                        section = conf.GetSection("system.webServer/security/authentication/basicAuthentication", site.Name + application.Path);
                        bool bBasicAuthentication = (section != null ? (bool)section["enabled"] : false);
                        ReportFile.OutputBoolean("Basic Auth", bBasicAuthentication, 3 * Indent_);

                        section = conf.GetSection("system.webServer/security/authentication/windowsAuthentication", site.Name + application.Path);
                        bool bWindowsAuthentication = (section != null ? (bool)section["enabled"] : false);
                        ReportFile.OutputBoolean("Windows Auth", bWindowsAuthentication, 3 * Indent_);

                    }
                }
            }
            catch (Exception ex)
            {
                // One exception ends the whole site section, so sites and applications after the
                // failing one are not reported.
                ReportFile.OutputString("Sites", $"Exception occurred: {ex.Message}", Indent_);
            }

        }

        /// <summary>
        /// Pulls subject alternative names out of the multi-line text produced by
        /// AsnEncodedData.Format(true). Only lines starting with "DNS Name" or "IP Address" are
        /// used, and the trimmed text after '=' is added to names. For example, "DNS
        /// Name=gateway01" adds "gateway01". A line with zero or several '=' signs gives a split
        /// length other than 2 and is dropped.
        /// </summary>
        private static void ParseASNFmtData(string frmtData, List<string> names)
        {
            string[] sArray = frmtData.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string temp in sArray)
            {
                if (temp.StartsWith("DNS Name", StringComparison.OrdinalIgnoreCase) ||
                    temp.StartsWith("IP Address", StringComparison.OrdinalIgnoreCase))
                {
                    string[] kvp = temp.Split(new[] { '=' });
                    if (kvp.Length == 2)
                    {
                        names.Add(kvp[1].Trim());
                    }
                }
            }
        }
        /// <summary>
        /// Builds a chain for cert and returns the result of Build. It also returns the thumbprint
        /// of the last chain element, or "" when the chain is empty, and a copy of the chain
        /// status, or null. Revocation is checked online for the end certificate only, with each
        /// URL fetch limited to 5 seconds.
        /// </summary>
        private static bool ValidateCertificate(X509Certificate2 cert,bool useMachineContext, out X509ChainStatus[] status,out string rootCertThumbprint)
        {
            
                // With useMachineContext true, the chain is built from the machine's certificate
                // stores instead of the current user's stores.
                X509Chain ch = new X509Chain(useMachineContext);

                ch.ChainPolicy.RevocationFlag = X509RevocationFlag.EndCertificateOnly;
                ch.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                ch.ChainPolicy.UrlRetrievalTimeout = new TimeSpan(0, 0, 5);

                bool valid = ch.Build(cert);
                int count = ch.ChainElements.Count;

                if (count > 0)
                {
                    // The last element is the top of the chain that was built. For example, with
                    // three elements (leaf, intermediate, root) index 2 is read.
                    rootCertThumbprint = ch.ChainElements[count-1].Certificate.Thumbprint;
                }
                else
                {
                    rootCertThumbprint = "";
                }

                if (ch.ChainStatus != null)
                {
                    // The status array is cloned before the chain object is reset below, so the
                    // caller keeps its own array afterwards.
                    status = (X509ChainStatus[])ch.ChainStatus.Clone();
                }
                else
                {
                    status = null;
                }
                    ch.Reset();
                
                return valid;
        }
        /// <summary>
        /// Prints certificate fields at the given indent. The friendly name, expiry date and
        /// thumbprint are always printed. With bIncludeDetails, it also prints the start date,
        /// whether a private key is present, key usages, subject alternative names, the chain root
        /// and any chain errors. Any exception is caught and written as an error line, so the
        /// caller's loop continues with the next certificate.
        /// </summary>
        public static void DumpCertificate(IPrxReportFile2 ReportFile, X509Certificate2 cert, int Indent, bool bIncludeDetails, bool bIncludeMoreDetails)
        {
            try
            {
                ReportFile.OutputString("Friendly Name", cert.FriendlyName, Indent);
                if (bIncludeDetails)
                {
                    // Dates are converted to the local time zone of the machine running the
                    // report.
                    ReportFile.OutputString("Valid From", cert.NotBefore.ToLocalTime().ToString(), Indent);
                }
                ReportFile.OutputString("Valid Until", cert.NotAfter.ToLocalTime().ToString(), Indent);
                ReportFile.OutputString("Thumbprint", cert.Thumbprint, Indent);
                if (bIncludeDetails)
                {
                    ReportFile.OutputString("Has Private Key", cert.HasPrivateKey ? "Yes" : "No", Indent);
                    foreach (X509Extension extension in cert.Extensions)
                    {
                        // Extensions are matched by OID friendly-name text. The casts below rely
                        // on X509Certificate2 supplying the typed subclasses for these extensions.
                        if (extension.Oid.FriendlyName == "Key Usage")
                        {
                            //
                            // Access the extension as a Key Usage extension
                            //
                            X509KeyUsageExtension keyUsage = (X509KeyUsageExtension)extension;
                            //
                            // Now specify the key usages as per individual Key Usage constants.
                            //
                            ReportFile.OutputString("Key Usage", keyUsage.KeyUsages.ToString(), Indent);
                        }
                        else if (extension.Oid.FriendlyName == "Enhanced Key Usage")
                        {
                            //
                            // Use the other method to calculate the Enhanced Key Usage Extension value.
                            //
                            X509EnhancedKeyUsageExtension extKeyUsage = (X509EnhancedKeyUsageExtension)extension;
                            // Writes one line per enhanced key usage, showing the OID's friendly
                            // name followed by its dotted value in parentheses.
                            foreach (Oid oid in extKeyUsage.EnhancedKeyUsages)
                            {
                                //
                                // Get friendly name and value of all Usage Flags set.
                                //
                                ReportFile.OutputString("Enh Key Usage", oid.FriendlyName + "(" + oid.Value + ")", Indent);
                            }
                        }
                        else if (extension.Oid.FriendlyName == "Subject Alternative Name")
                        {
                            AsnEncodedData data = new AsnEncodedData(extension.Oid, extension.RawData);
                            // Passing true to Format puts each name on its own line, which
                            // ParseASNFmtData needs because it splits on line breaks.
                            string fdata = data.Format(true);

                            List<string> names = new List<string>();
                            ParseASNFmtData(fdata, names);

                            foreach (string name in names)
                            {
                                ReportFile.OutputString("Subject Alt Name", name, Indent);
                            }


                        }
                    }
                    //
                    // RevokedCertificate - check would be performed against a Certificate Revocation List (CRL) 
                    // The X509Chain class will try to construct a certificate chain for the certificate. 
                    // The chain will start with the root certificate authority's (CA) certificate and will progress down the chain
                    // until the chain ends in the certificate that's being verified. 
                    // The certificates that make up the chain will be located in the certificate stores.
                    //

                    X509ChainStatus[] elementStatus = null;
                    string rootCACert;
                    // Uses the machine context. Chain building can make network calls for
                    // revocation, each limited to 5 seconds by ValidateCertificate.
                    bool isValid = ValidateCertificate(cert, true, out elementStatus, out rootCACert);

                    if (!string.IsNullOrEmpty(rootCACert))
                    {
                        // The root is marked "(self-signed)" when its thumbprint matches the
                        // certificate's own thumbprint, compared in lower case.
                        if (rootCACert.ToLower() == cert.Thumbprint.ToLower())
                        {
                            ReportFile.OutputString("Chain root thumbprint", rootCACert + " (self-signed)", Indent);
                        }
                        else
                        {
                            ReportFile.OutputString("Chain root thumbprint", rootCACert, Indent);

                        }
                    }
                    // Chain status lines are written only when Build returned false. Each status
                    // is printed with its StatusInformation text.
                    if (!isValid)
                    {
                        foreach (X509ChainStatus element in elementStatus)
                        {
                            ReportFile.OutputString("Status", element.StatusInformation, Indent);

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // ex.ToString() writes the exception type, message and stack trace into the
                // report.
                ReportFile.OutputString("Error accessing cert", ex.ToString(), Indent);
            }
        }
        /// <summary>
        /// Builds a MySqlConnector connection string from the settings produced by
        /// PrxDbConnectionInfo. It then sets a 120-second connect timeout and the database name.
        /// Only an empty DbName selects the default name; null is not equal to "" and is passed
        /// through to builder.Database unchanged.
        /// </summary>
        public static string GenerateConnectionString(string DbInstanceName, bool SqlAuthentication, string Username, string Password, string DbName = "")
        {
            // The server name, login and password map to MariaDB as the database installer maps them.
            MySqlConnectionStringBuilder builder = new MySqlConnectionStringBuilder(new PrxDbConnectionInfo(DbInstanceName, null,
                SqlAuthentication ? SqlAuthenticationType.Sql : SqlAuthenticationType.Windows, Username, Password).ConnectionString(null));
            builder.ConnectionTimeout = 120;

            if(DbName == "")
            {
                DbName = "RemoteControlGatewayDb";
            }
            builder.Database = DbName;

            // With integrated security the OS user's own login is used, and no user ID or password
            // is written into the string. The caller passes empty ones in that case.

            return builder.ToString();
        }
        /// <summary>
        /// Runs the command and adds one name/value pair per row from the two named columns. An
        /// empty result leaves the collection unchanged. The using block disposes the reader
        /// whether or not rows were returned.
        /// </summary>
        private static void ReadSetting(MySqlCommand command, string settingNameColumn, string settingValueColumn, ref ProxyNameValuePairCollection settingCollection)
        {
            using (MySqlDataReader reader = command.ExecuteReader())
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        // Convert.ToString turns a DBNull column value into an empty string, so
                        // NULL settings are reported as blank.
                        settingCollection.Add(new ProxyNameValuePair(Convert.ToString(reader[settingNameColumn]), Convert.ToString(reader[settingValueColumn])));
                    }
                    if (!reader.IsClosed) { reader.Close(); }
                }
            }
        }
        /// <summary>
        /// Runs the command and builds one ProxyRow per result row, reading only the listed columns
        /// in the order given. Every listed column has to exist in the result set. Byte-array
        /// values become dashless uppercase hex: {0x1F, 0xA0} gives "1F-A0" from BitConverter and
        /// then "1FA0".
        /// </summary>
        private static void ReadMultiSetting(MySqlCommand command, string[] settingValueColumn, ref ProxyRowCollection rowCollection)
        {
            using (MySqlDataReader reader = command.ExecuteReader())
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        ProxyRow row = new ProxyRow();
                        foreach (string col in settingValueColumn)
                        {
                            if (reader[col] is byte[])
                            {
                                var hash = BitConverter.ToString((byte[])reader[col]);
                                row.Properties.Add(new ProxyNameValuePair(col, hash.Replace("-", "")));
                            }
                            else
                            {
                                row.Properties.Add(new ProxyNameValuePair(col, Convert.ToString(reader[col])));
                            }
                        }
                        rowCollection.Add(row);
                    }
                    if (!reader.IsClosed) { reader.Close(); }
                }
            }
        }
        /// <summary>
        /// Prints the connection settings with the password masked, then opens one connection and
        /// reports a fixed series of tables. If the connection fails to open, the error is written
        /// and the method returns. After that point the queries are not wrapped, so a failing query
        /// ends the method with an exception.
        /// </summary>
        public void DoSQLReporting(
            IPrxReportFile2 ReportFile,
            string SQLInstance,
            string SQLDatabase,
            int SQLAuthenticationType,
            string Username,
            string Password)
        {
            ReportFile.OutputMinorHeading("Select Database Tables");

            ReportFile.OutputSectionHeading("Connection Information", "", 0);
            ReportFile.OutputString("Server", SQLInstance, Indent_);
            ReportFile.OutputString("Database", SQLDatabase, Indent_);
            // The report shows "SQL" only for a value above zero; the connection below chooses its
            // branch with != 0.
            ReportFile.OutputString("Authentication", ((SQLAuthenticationType > 0) ? "SQL" : "Integrated"), Indent_);
            ReportFile.OutputString("Username", Username, Indent_);
            // Only whether a password exists is shown. Any non-empty password prints as ten
            // asterisks.
            ReportFile.OutputString("Password", (Password.Length > 0) ? "**********" : "", Indent_);


            MySqlConnection connection = new MySqlConnection();
            // SQL authentication: the connection string is first built with empty credentials. The
            // real user ID and password are then set through a second builder. The SecureString is
            // converted back to plain text by NetworkCredential before it is assigned.
            if (SQLAuthenticationType != 0)
            {
                connection.ConnectionString = GenerateConnectionString(SQLInstance, true, "", "", SQLDatabase);
                SecureString pwd = new SecureString();
                foreach (char c in Password)
                {
                    pwd.AppendChar(c);
                }
                pwd.MakeReadOnly();
                connection.ConnectionString = new MySqlConnectionStringBuilder(connection.ConnectionString) { UserID = Username, Password = new System.Net.NetworkCredential("", pwd).Password }.ConnectionString;
            }
            else
            {
                // Integrated authentication passes Username and Password straight to
                // GenerateConnectionString. The Database line above shows the name as given, while
                // GenerateConnectionString replaces an empty SQLDatabase with its default name.
                connection.ConnectionString = GenerateConnectionString(SQLInstance, false, Username,  Password, SQLDatabase);
            }

            try
            {
                connection.Open();
            }
            catch (Exception ex)
            {
                ReportFile.OutputString("Connection Status", $"Exception occurred: {ex.Message}", Indent_);
                // Returning here means none of the table sections below are reported.
                return;
            }
            //
            // SQL Version
            //
            ReportFile.OutputMessage("----------------------------------------------------------------------------------------------------");
            ReportFile.OutputSectionHeading("SQL @@VERSION","",0);
            {
                ProxyNameValuePairCollection settings = new ProxyNameValuePairCollection();
                // A single-row query that returns the server's @@version under the name "Version".
                ReadSetting(
                    new MySqlCommand("select N'Version' ConfigKey, @@version ConfigValue")
                    {
                        Connection = connection,
                        CommandType = CommandType.Text
                    }, "ConfigKey", "ConfigValue", ref settings);
                foreach (ProxyNameValuePair pair in settings)
                {
                    ReportFile.OutputString(pair.Name, pair.Value, Indent_);
                }
            }
            //
            // PrxComponent
            //
            ReportFile.OutputMessage("----------------------------------------------------------------------------------------------------");
            ReportFile.OutputSectionHeading("PrxComponent", "", 0);
            ReportFile.OutputMessage("Note ComponentType:: 0 = Gateway Server; 1 = Web Console; 2 = Identity Manager");
            {
                ProxyRowCollection rows = new ProxyRowCollection();
                // Column names must match the PrxComponent schema. They are printed per row in
                // this order, regardless of the table's own column order.
                ReadMultiSetting(
                    new MySqlCommand("Select * from PrxComponent Order By ComponentType")
                    {
                        Connection = connection,
                        CommandType = CommandType.Text
                    }, 
                    new string[]
                    {
                         "ComponentId",
                        "ComponentType",
                        "ServerName",
                        "RunAs",
                        "ComponentVersion",
                        "InstallDate",
                        "InstalledBy",
                    }, 
                    ref rows);
                foreach (ProxyRow row in rows)
                {
                    ReportFile.OutputString("Row", "", Indent_);
                    foreach (ProxyNameValuePair pair in row.Properties)
                    {
                        ReportFile.OutputString(pair.Name, pair.Value, 2 * Indent_);
                    }
                }
            }
            //
            // PrxGateway
            //
            ReportFile.OutputMessage("----------------------------------------------------------------------------------------------------");
            ReportFile.OutputSectionHeading("PrxGateway", "", 0);
            {
                ProxyRowCollection rows = new ProxyRowCollection();
                ReadMultiSetting(
                    new MySqlCommand(
                        "Select * from PrxGateway"
                    )
                    {
                        Connection = connection,
                        CommandType = CommandType.Text
                    }, 
                    new string[]
                    {
                        "GatewayId"
                    }, 
                    ref rows);
                foreach (ProxyRow row in rows)
                {
                    foreach (ProxyNameValuePair pair in row.Properties)
                    {
                        ReportFile.OutputString(pair.Name, pair.Value, Indent_);
                    }
                }
            }
            //
            // PrxConfiguration
            //
            ReportFile.OutputMessage("----------------------------------------------------------------------------------------------------");
            ReportFile.OutputSectionHeading("PrxConfiguration", "", 0);
            {
                ProxyNameValuePairCollection settings = new ProxyNameValuePairCollection();
                ReadSetting(
                    new MySqlCommand(
                        "Select * from PrxConfiguration"
                    )
                    {
                        Connection = connection,
                        CommandType = CommandType.Text
                    }, "ConfigKey", "ConfigValue", ref settings);
                foreach (ProxyNameValuePair pair in settings)
                {
                    ReportFile.OutputString(pair.Name, pair.Value, Indent_);
                }

            }

            // Fixed list of Identity Manager settings. They are printed in this order whether or
            // not they exist in the table, and other settings in the table are not shown.
            List<String> options = new List<string>();
            options.Add("IdentityManagerRoot");
            options.Add("WebConsoleRootInternal");
            options.Add("WebConsoleRootExternal");
            
            options.Add("UseLocalDomain");
            options.Add("RequireLDAPS");
            options.Add("AllowMasterSSO");
            options.Add("PreferUPNname");
            options.Add("UseAzureAD");
            options.Add("AzureADDomain");
            options.Add("AzureADClientId");
            options.Add("RequireExternalLoginForWC");
            options.Add("ExternalLoginAllowed");

            
            //
            // PrxPIMSettings
            //   
            ReportFile.OutputMessage("----------------------------------------------------------------------------------------------------");
            ReportFile.OutputSectionHeading("PrxPIMSetting", "aka Identity Manager Settings", 0);
            {
                ProxyNameValuePairCollection settings = new ProxyNameValuePairCollection();
                ReadSetting(
                    new MySqlCommand("Select * from PrxPIMSetting")
                    {
                        Connection = connection,
                        CommandType = CommandType.Text
                    }, "SettingName", "SettingValue", ref settings);
                foreach( String name in options)
                {
                    // Matches setting names case-insensitively and takes the first match, so a
                    // later row with the same name is ignored.
                    ProxyNameValuePair pair = settings.FirstOrDefault(x => x.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
                    if (pair != null)
                    {
                        ReportFile.OutputString(name, pair.Value, Indent_);
                    }
                    else
                    {
                        // A setting that is absent from PrxPIMSetting is printed as "<< not
                        // defined >>" instead of being skipped.
                        ReportFile.OutputString(name, "<< not defined >>", Indent_);
                    }
                }
            }
            //
            // PrxGatewaySetting
            //
            ReportFile.OutputMessage("----------------------------------------------------------------------------------------------------");
            ReportFile.OutputSectionHeading("PrxGatewaySetting", "aka Gateway Settings", 0);
            {
                ProxyNameValuePairCollection settings = new ProxyNameValuePairCollection();
                ReadSetting(
                    new MySqlCommand("Select * from PrxGatewaySetting")
                    {
                        Connection = connection,
                        CommandType = CommandType.Text
                    }, "SettingName", "SettingValue", ref settings);
                // Unlike PrxPIMSetting, every gateway setting row is printed, in the order the
                // reader returns them.
                foreach (ProxyNameValuePair pair in settings)
                {
                    ReportFile.OutputString(pair.Name, pair.Value, Indent_);
                }

            }

            //
            // PrxGatewayProtSetting
            //
            ReportFile.OutputMessage("----------------------------------------------------------------------------------------------------");
            ReportFile.OutputSectionHeading("PrxGatewayProtSetting", "aka Protocols Settings", 0);
            {
                ProxyRowCollection rows = new ProxyRowCollection();
                ReadMultiSetting(
                    new MySqlCommand("Select * from PrxGatewayProtSetting")
                    {
                        Connection = connection,
                        CommandType = CommandType.Text
                    }, 
                    new string[]
                    {
                        "ProtocolName",
                        "GatewayId",
                        "IsEnabled",
                        "Port",
                        "ServerAccessMode",
                        "ServerAccessModeHost",
                        "ServerRestrictions",
                        "ServerRestrictionsHost"
                    }, 
                    ref rows);
                foreach (ProxyRow row in rows)
                {
                    ReportFile.OutputString("Row", "", Indent_);
                    foreach (ProxyNameValuePair pair in row.Properties)
                    {
                        ReportFile.OutputString(pair.Name, pair.Value, 2 * Indent_);
                    }
                }
            }

            //
            // PrxGatewayProtStatus
            //
            ReportFile.OutputMessage("----------------------------------------------------------------------------------------------------");
            ReportFile.OutputSectionHeading("PrxGatewayProtStatus", "aka Protocols Status", 0);
            {
                ProxyRowCollection rows = new ProxyRowCollection();
                ReadMultiSetting(
                    new MySqlCommand("Select * from PrxGatewayProtStatus")
                    {
                        Connection = connection,
                        CommandType = CommandType.Text
                    }, 
                    new string[]
                    {
                        "ProtocolName",
                        "ActualPort",
                        "StartupPort",
                        "PrimaryAddress",
                        "FullAddress",
                        "ListenerAddressBindings",
                        "ProtocolStatus"
                    }, ref rows);
                foreach (ProxyRow row in rows)
                {
                    ReportFile.OutputString("Row", "", Indent_);
                    foreach (ProxyNameValuePair pair in row.Properties)
                    {
                        ReportFile.OutputString(pair.Name, pair.Value, 2 * Indent_);
                    }
                }
            }
            //
            // PrxGatewayPollSetting
            //
            ReportFile.OutputMessage("----------------------------------------------------------------------------------------------------");
            ReportFile.OutputSectionHeading("PrxGatewayPollSetting", "aka Polling Ranges", 0);
            {
                ProxyRowCollection rows = new ProxyRowCollection();
                ReadMultiSetting(
                    new MySqlCommand("Select * from PrxGatewayPollSetting")
                    {
                        Connection = connection,
                        CommandType = CommandType.Text
                    }, 
                    new string[]
                    {
                        "IpAddress",
                        "Protocol",
                        "SchMonths",
                        "SchHours",
                        "SchMinutes",
                        "DaysOfMonth",
                        "DaysOfWeek"
                    }, 
                    ref rows);
                foreach (ProxyRow row in rows)
                {
                    ReportFile.OutputString("Row", "", Indent_);
                    foreach (ProxyNameValuePair pair in row.Properties)
                    {
                        ReportFile.OutputString(pair.Name, pair.Value, 2 * Indent_);
                    }
                }
            }
            //
            // PrxGatewaySchSetting
            //
            ReportFile.OutputMessage("----------------------------------------------------------------------------------------------------");
            ReportFile.OutputSectionHeading("PrxGatewaySchSetting", "aka Periodic Tasks Schedule", 0);
            {
                ProxyRowCollection rows = new ProxyRowCollection();
                ReadMultiSetting(
                    new MySqlCommand("Select * from PrxGatewaySchSetting")
                    {
                        Connection = connection,
                        CommandType = CommandType.Text
                    }, 
                    new string[]
                    {
                        "SchMonths",
                        "SchHours",
                        "SchMinutes",
                        "DaysOfMonth",
                        "DaysOfWeek"
                    }, 
                    ref rows);
                foreach (ProxyRow row in rows)
                {
                    ReportFile.OutputString("Row", "", Indent_);
                    foreach (ProxyNameValuePair pair in row.Properties)
                    {
                        ReportFile.OutputString(pair.Name, pair.Value, 2 * Indent_);
                    }
                }
            }
            //
            // PrxGatewayCertificate
            //
            ReportFile.OutputMessage("----------------------------------------------------------------------------------------------------");
            ReportFile.OutputSectionHeading("PrxGatewayCertificate", "aka Gateway Certificate", 0);
            {
                ProxyRowCollection rows = new ProxyRowCollection();
                ReadMultiSetting(
                    new MySqlCommand("Select * from PrxGatewayCertificate")
                    {
                        Connection = connection,
                        CommandType = CommandType.Text
                    }, 
                    new string[]
                    {
                        "CertificateName",
                        "CertNotBefore",
                        "CertNotAfter",
                        "Thumbprint"
                    }, 
                    ref rows);
                foreach (ProxyRow row in rows)
                {
                    ReportFile.OutputString("Row", "", Indent_);
                    foreach (ProxyNameValuePair pair in row.Properties)
                    {
                        ReportFile.OutputString(pair.Name, pair.Value, 2 * Indent_);
                    }
                }
            }
            //
            // RowCounts
            //
            ReportFile.OutputMessage("----------------------------------------------------------------------------------------------------");
            ReportFile.OutputSectionHeading("RowCounts per TableName", ".......  RowCounts  TotalSizeMB", 0);
            {
                ProxyRowCollection rows = new ProxyRowCollection();
                // Expects three columns per row, TableName, RowCounts and TotalSizeMB. They are
                // stored in that order, which the index-based formatting below depends on.
                ReadMultiSetting(
                    new MySqlCommand("SELECT t.Name AS TableName, p.rows AS RowCounts, CAST(ROUND((SUM(a.total_pages) / 128.00), 2) AS NUMERIC(36, 2)) AS TotalSizeMB " +
                               " FROM sys.tables t INNER JOIN sys.indexes i ON t.OBJECT_ID = i.object_id " +
                               " INNER JOIN sys.partitions p ON i.object_id = p.OBJECT_ID AND i.index_id = p.index_id " +
                               " INNER JOIN sys.allocation_units a ON p.partition_id = a.container_id " +
                               " INNER JOIN sys.schemas s ON t.schema_id = s.schema_id" +
                               " GROUP BY t.Name, s.Name, p.Rows" +
                               " ORDER BY s.Name, t.Name")
                    {
                        Connection = connection,
                        CommandType = CommandType.Text
                    },
                    new string[]
                    {
                        "TableName",
                        "RowCounts",
                        "TotalSizeMB"
                    },
                    ref rows);
                foreach (ProxyRow row in rows)
                {
                    // The dots are padded on and then the result is cut to 35 characters. For
                    // example, "PrxGateway" (10 characters) becomes the name followed by 25 dots.
                    // Names longer than 35 characters are truncated, and names shorter than 35 get
                    // the dotted leader.
                    string tableName = row.Properties[0].Value + "....................................";
                    // Right-aligns the name in 35 columns, the row count in 10 and the size in 12,
                    // under the heading text set in the section heading.
                    string s = String.Format("  {0,35} {1,10} {2,12}", tableName.Substring(0, 35), row.Properties[1].Value, row.Properties[2].Value);
                    ReportFile.OutputMessage(s);
                }

            }


            // Close and Dispose are reached only when every query succeeded.
            connection.Close();
            connection.Dispose();
        }



    }

}
