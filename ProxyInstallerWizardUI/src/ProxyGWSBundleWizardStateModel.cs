using System;
using System.Collections.Generic;
using ProxyDbHelper;
using WixToolset.BootstrapperApplicationApi;
using RequestState = WixToolset.BootstrapperApplicationApi.RequestState;

namespace ProxyInstallerWizardUI
{
    /// <summary>
    /// Beyond what the base WizardModel provides, the interface members here are plain
    /// auto-properties, so the only logic lives in PreLoadDbData, ProcessPackagePlan,
    /// GetBestPackageDescription and the reboot getters.
    /// </summary>
    public class ProxyGWSBundleWizardStateModel : WizardModel, IGWSystemInstallationModel, IWizardModel
    {
        #region Public Variables

        public const string DefaultDatabaseName = "RemoteControlGatewayDb";
        public const string DefaultSQLExpressInstanceName = ".\\SQLEXPRESS";
        /// <summary>
        /// Parsed by System.Version in the constructor to fill VersionMin, so it must stay a string
        /// of two to four numeric parts or constructing the model throws.
        /// </summary>
        private const string V10BeforeFCSVersion = "10.0.3334";

        #endregion

        #region Private Variables

        /// <summary>
        /// Key of the last database PreLoadDbData read successfully, built as server-and-instance,
        /// a colon, then database name, for example ".\SQLEXPRESS:RemoteControlGatewayDb". Empty
        /// means no cached read, and because every built key contains the colon, an empty value can
        /// never match.
        /// </summary>
        private string lastDbPreLoadInfo;

        #endregion

        #region Constructors

        // ------------------------------------------------------------------
        // Constructor
        // ------------------------------------------------------------------
        public ProxyGWSBundleWizardStateModel(IBootstrapperWrapper BootstrapperApplication)
        {
            // SqlAdmin supplies the server, database and credentials for every connection
            // PreLoadDbData opens, and its authValidation field receives the outcome; SqlService
            // is kept separately and is not read by this class.
            this.SqlAdmin = new SqlConnectionParameters();
            this.SqlService = new SqlConnectionParameters();
            // Starting true lets ProcessPackagePlan consider the SQL Express upgrade and
            // cumulative update packages unless the wizard turns this off.
            this.upgradeSqlExpressInstallation = true;
            this.isSql2019beingInstalled = false;

            this.PackagesInfo = new Dictionary<string, PackageInfo>();
            this.Upgradev10tov11 = null;
            this.LocallyInstalledProxyPackages = new Dictionary<string, LocallyInstalledProxyPackageInfo>();

            // Planning treats the run as a new quick install until the wizard picks another mode.
            this.InstallationMode = InstallationModeEnum.NewQuick;
            // Stays Create until PreLoadDbData manages to read the named database.
            this.FarmDbInstallationMode = FarmDbInstallationModeEnum.Create;
            this.GatewayLicenseKeys = new List<string>();
            this.isTrialLicenseSelected = false;
            this.licenseAgreementAccepted = false;

            this.WebConsoleUserIsSet = false;
            this.GatewayUserIsSet = false;
            this.PIMUserIsSet = false;

            this.Quiet = false;

            // --- stuff new for bundle installation ---
            this.Bootstrapper = BootstrapperApplication;

            this.InstallationException = null;
            
            // An empty thumbprint is what makes PreLoadDbData fetch the certificate from the
            // database; once it holds a value, later loads do not replace it.
            this.CertificateThumbprint = "";
            // Zero stands for no known port; PreLoadDbData only overwrites it with a nonzero port
            // read from the database.
            this.GatewaySSLProtocolPort = 0;
            this.WebSitePorts = new List<long>(new long[] { 443 });
            // This value doubles as "not yet chosen": PreLoadDbData only replaces the access type
            // from the database while it still equals useWindowsSetting.
            this.OnDemandApplicationAccess = OnDemandApplicationAccessType.useWindowsSetting;
            this.lastDbPreLoadInfo = "";
            this.InstallSqlExpress = true;
            this.SqlVersionDescription = String.Empty;
            // A null version means no instance version has been read yet; in NewQuick mode that is
            // the condition for planning the SQL Express clean install.
            this.SqlVersionNumber = null;
            this.VersionMin = new Version(V10BeforeFCSVersion);
            IsAzureActiveDirectoryInUse = false;
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Returns a FarmDbInfo for the named database when it can be read, a fresh unread
        /// connection object when the same server and database were read last time, and null when
        /// the database is not found (unforced) or cannot be read (unforced). It throws when master
        /// cannot be reached, or when bForceTouchDatabase is set and the database read fails; both
        /// throwing paths first set SqlAdmin.authValidation to FAILED_INSTANCE_INACCESSIBLE.
        /// </summary>
        public FarmDbInfo PreLoadDbData(bool bForceTouchDatabase)
        {
            Proxy.Log.LogManager.PrxLog.WriteInfo("PreLoadDbData Instance={0}, Database={1}", SqlAdmin.SqlServerAndInstance, SqlAdmin.SqlDatabaseName);
            // Only a non-null result from the sys.databases query below sets this; a forced call
            // reads the database even when it stays false.
            bool dbExists = false;
            // shortcut out if we have already loaded this database
            if (this.lastDbPreLoadInfo == SqlAdmin.SqlServerAndInstance + ":" + SqlAdmin.SqlDatabaseName)
            {
                Proxy.Log.LogManager.PrxLog.WriteInfo("PreLoadDbData - touching same database ({0}), just returning", this.lastDbPreLoadInfo);

                // Nothing is queried on this path, so the model keeps the licences, ports,
                // thumbprints and SQL version from the earlier read.
                return new ProxyDbHelper.FarmDbInfo(new PrxDbConnectionInfo(SqlAdmin.SqlServerAndInstance, SqlAdmin.SqlDatabaseName,
                    SqlAdmin.authType, SqlAdmin.authUsername, SqlAdmin.authPassword));
            }
            // Covers opening master, reading the instance version and the existence query; any
            // failure in them is logged and rethrown below.
            try
            {
                // attempt to accesss the database via 'master'
                FarmDbInfo dbmaster = new ProxyDbHelper.FarmDbInfo(new PrxDbConnectionInfo(SqlAdmin.SqlServerAndInstance, "master",
                    SqlAdmin.authType, SqlAdmin.authUsername, SqlAdmin.authPassword));
                
                // in case of exception

                lastDbPreLoadInfo = "";
                // the mode and the licence keys follow the database named now: only a readable database below joins
                FarmDbInstallationMode = FarmDbInstallationModeEnum.Create;
                GatewayLicenseKeys.Clear();
                Version instVersion;
                // The version is taken from master before the database check, so
                // SqlVersionDescription and SqlVersionNumber describe the instance even when the
                // database turns out to be missing, and ProcessPackagePlan relies on them for the
                // SQL Express decisions.
                SqlVersionDescription = dbmaster.GetSqlVersionString(out instVersion);
                SqlVersionNumber = instVersion;

                // issue "select database_id from sys.databases where name=<SqlDatabaseName>" to determine whether
                // the database exists

                var dbList = dbmaster.ExecuteQueryWithTimeout(30 * 1000, "select database_id from sys.databases where name=N'" + (SqlAdmin.SqlDatabaseName ?? "").Replace("'", "''") + "'");
                // Any non-null result counts as the database existing; only null leaves dbExists
                // false.
                if (dbList!=null)
                    dbExists = true;
            }
            catch (Exception e1)
            {
                // When the failure occurs after the reset above, the cache key is already empty,
                // the mode is Create and the licence list is cleared, so the model is not left
                // pointing at the previous database.
                SqlAdmin.authValidation = SqlCredentialsValidation.FAILED_INSTANCE_INACCESSIBLE ;

                Proxy.Log.LogManager.PrxLog.WriteInfo("PreLoadDbData - attempt to open DB threw exception when Authentication = {0}, SqlAuthUsername = {1}",
                    SqlAdmin.authType, SqlAdmin.authUsername);
                Proxy.Log.LogManager.PrxLog.WriteException(e1);
                // rethrow the exception
                throw;
            }

            // if bForceTouchDatabase and this points to the database we were using, go ahead and read the parameters

            if (bForceTouchDatabase || dbExists)
            {
                // Failures here are handled by the outer catch, which rethrows only for a forced
                // call.
                try
                {
                    FarmDbInfo dbprx = new ProxyDbHelper.FarmDbInfo(new PrxDbConnectionInfo(SqlAdmin.SqlServerAndInstance, SqlAdmin.SqlDatabaseName,
                        SqlAdmin.authType, SqlAdmin.authUsername, SqlAdmin.authPassword));

                    // The emptiness flag gates the licence, SSL port, host name and certificate
                    // reads; the access mode, secret thumbprint and directory reads further down
                    // run even on an empty database and have no catch of their own.
                    bool isDatabaseEmpty = dbprx.IsDatabaseEmpty();

                    // remember the database info for our next shortcut if we attempt to load the same database again
                    lastDbPreLoadInfo = SqlAdmin.SqlServerAndInstance + ":" + SqlAdmin.SqlDatabaseName;

                    // if we are able to access the database with the given parms, mark CanAccess as true 
                    SqlAdmin.authValidation = SqlCredentialsValidation.PASSED_CAN_ACCESS_INSTANCE;

                    // The cache key, PASSED_CAN_ACCESS_INSTANCE and Join are set before the
                    // remaining reads, so they stay set even if a later unguarded read throws into
                    // the outer catch.
                    FarmDbInstallationMode = FarmDbInstallationModeEnum.Join;

                    // read gateway licenses

                    if (!isDatabaseEmpty)
                    {
                        // A failed licence read is logged and skipped, leaving GatewayLicenseKeys
                        // empty because it was cleared before the existence check.
                        try
                        {
                            // For example "K1,,K2, K3 " adds K1, K2 and K3.
                            string[] licenses = dbprx.GetGatewaySetting("Licenses").Split(new char[] { ',' });
                            foreach (string s1 in licenses)
                            {
                                // filter out trailing/leading empty and blank spaces
                                if (!String.IsNullOrEmpty(s1) && !String.IsNullOrWhiteSpace(s1))
                                    GatewayLicenseKeys.Add(s1.Trim());
                            }
                        }
                        catch (Exception e1)
                        {
                            Proxy.Log.LogManager.PrxLog.WriteInfo("PreLoadDbData - attempt to read PrxGatewaySetting::Licenses threw exception when Authentication = {0}, SqlAuthUsername = {1}",
                                SqlAdmin.authType, SqlAdmin.authUsername);
                            Proxy.Log.LogManager.PrxLog.WriteException(e1);
                        }
                    } // not empty database

                    if (!isDatabaseEmpty)
                    {
                        try
                        {
                            // A zero port from the database leaves the current value, whether the
                            // default 0 or one the user entered.
                            var port = dbprx.GetGatewayProtocolPort("SSL");
                            if (port != 0)
                                this.GatewaySSLProtocolPort = port;

                            Proxy.Log.LogManager.PrxLog.WriteInfo("PreLoadDbData - gws ssl port={0}", GatewaySSLProtocolPort);
                        }
                        catch (Exception e1)
                        {
                            Proxy.Log.LogManager.PrxLog.WriteInfo("PreLoadDbData - attempt to read Gateway SSL info threw exception when Authentication = {0}, SqlAuthUsername = {1}",
                                SqlAdmin.authType, SqlAdmin.authUsername);
                            Proxy.Log.LogManager.PrxLog.WriteException(e1);
                        }
                    } // not empty database

                    if (!isDatabaseEmpty)
                    {
                        try
                        {
                            // Only the host part of the stored URI is kept; a relative or
                            // malformed value makes the Uri constructor throw, which is logged
                            // below and leaves PreferredFQDN unchanged.
                            string uri = dbprx.GetPIMSetting("IdentityManagerRoot");
                            if (!String.IsNullOrEmpty(uri))
                            {
                                System.Uri u = new Uri(uri);
                                if (!String.IsNullOrEmpty(u.DnsSafeHost))
                                    this.PreferredFQDN = u.DnsSafeHost;

                                Proxy.Log.LogManager.PrxLog.WriteInfo("PreLoadDbData - PreferredFQDN={0}", PreferredFQDN);
                            }

                        }
                        catch (Exception e1)
                        {
                            Proxy.Log.LogManager.PrxLog.WriteInfo("PreLoadDbData - attempt to read PrxPIMSetting::IdentityManagerRoot threw exception when Authentication = {0}, SqlAuthUsername = {1}",
                                SqlAdmin.authType, SqlAdmin.authUsername);
                            Proxy.Log.LogManager.PrxLog.WriteException(e1);
                        }
                    } // not empty database

                    // ok, this prevents us from reading the Gateway certificate more than once

                    if (!isDatabaseEmpty && String.IsNullOrEmpty(CertificateThumbprint))
                    {
                        // Only the sCertKey output is kept, stored as CertificateThumbprint; the
                        // certificate bodies, validity dates and issuer data are discarded.
                        try
                        {
                            string sCertBody, sCertKey, sCertIssuerBody;
                            DateTime certStartDate, certEndDate;
                            dbprx.GetGatewayCertificate(out sCertBody, out sCertKey,
                                out certStartDate, out certEndDate, out sCertIssuerBody,
                                out string sRootCertBody);
                            CertificateThumbprint = sCertKey;

                            Proxy.Log.LogManager.PrxLog.WriteInfo("PreLoadDbData - CertThumbprint={0}", CertificateThumbprint);

                        }
                        catch (Exception e1)
                        {
                            Proxy.Log.LogManager.PrxLog.WriteInfo("PreLoadDbData - attempt to read GatewayCertificate threw exception",
                                new object[] { });
                            Proxy.Log.LogManager.PrxLog.WriteException(e1);
                        }
                    } // not empty database

                    if (OnDemandApplicationAccess == OnDemandApplicationAccessType.useWindowsSetting)
                    {
                        // A missing or non-numeric setting fails TryParse and keeps
                        // useWindowsSetting. Any integer is cast to the enum, including one with
                        // no named member.
                        if (Int32.TryParse(dbprx.GetGatewaySetting("OnDemandAppsMode"), out int iAppsMode))
                            OnDemandApplicationAccess = (OnDemandApplicationAccessType)iAppsMode;

                        Proxy.Log.LogManager.PrxLog.WriteInfo("PreLoadDbData - OnDemandApplicationAccess={0}", OnDemandApplicationAccess);
                    }

                    // Unlike the certificate thumbprint, this is overwritten on every successful
                    // read, even with an empty value from an empty database.
                    this.SecretCertThumbprint = dbprx.GetPIMSetting("SecretStorageCertThumbprint");
                    Proxy.Log.LogManager.PrxLog.WriteInfo("PreLoadDbData - SecretCertThumbprint={0}", SecretCertThumbprint);

                    var aadDomain = dbprx.GetPIMSetting("AzureADDomain");
                    // Any non-blank AzureADDomain setting marks directory use; a missing or
                    // whitespace value clears the flag.
                    this.IsAzureActiveDirectoryInUse = !string.IsNullOrWhiteSpace(aadDomain);

                    // The connection object for the named database is handed back so the caller
                    // can keep using it.
                    return dbprx;
                }
                catch (Exception e1)
                {
                    // For a forced call the failure is fatal; otherwise the instance was reachable
                    // and the method falls through to return null with the mode still Create,
                    // unless Join was already set before the failing step.
                    if (bForceTouchDatabase)
                    {
                        SqlAdmin.authValidation = SqlCredentialsValidation.FAILED_INSTANCE_INACCESSIBLE;

                        Proxy.Log.LogManager.PrxLog.WriteError("PreLoadDbData - attempt to open DB threw exception when Authentication = {0}, SqlAuthUsername = {1}",
                            SqlAdmin.authType, SqlAdmin.authUsername);
                        Proxy.Log.LogManager.PrxLog.WriteException(e1);
                        // rethrow the exception
                        throw;
                    }
                    else
                    {
                        Proxy.Log.LogManager.PrxLog.WriteInfo("PreLoadDbData - was able to access SQL instance, but could not read database {0}",
                            SqlAdmin.SqlDatabaseName);
                        Proxy.Log.LogManager.PrxLog.WriteInfo("PreLoadDbData - this is not a fatal error (at this time)", new object[] { });
                    }
                }
            }

            // Reached when the database was not found and the call was not forced, or when an
            // unforced read of an existing database failed.
            return null;
        }

        #endregion

        #region IGWSystemInstallationModel - General settings

        public InstallationModeEnum InstallationMode { get; set;  }
        public bool InstallSqlExpress { get; set; }
        public string SqlVersionDescription { get; set; }
        public Version SqlVersionNumber { get; set; }
        public FarmDbInstallationModeEnum FarmDbInstallationMode { get; set; }
        public SqlConnectionParameters SqlAdmin { get; set; }
        public SqlConnectionParameters SqlService { get; set; }

        public bool DisallowDbChange { get; set; }
       
        public string WebConsoleUserAccount { get; set; }
        public string WebConsoleUserPassword { get; set; }
        public bool WebConsoleUserIsSet { get; set; }

        public string GatewayUserAccount { get; set; }
        public string GatewayUserPassword { get; set; }
        public bool GatewayUserIsSet { get; set; }

        public string PIMUserAccount { get; set; }
        public string PIMUserPassword { get; set; }
        public bool PIMUserIsSet { get; set; }

        public List<string> GatewayLicenseKeys { get; set; }
        public bool isTrialLicenseSelected  { get; set; }
        public bool licenseAgreementAccepted { get; set; }

        #endregion

        #region IGWSystemInstallationModel - Networking settings

        public bool upgradeSqlExpressInstallation { get; set; }
        public bool isSql2019beingInstalled { get; set; }
        public string MachineFQDN { get; set; }
        public string PreferredFQDN { get; set; }
        public string CertificateThumbprint { get; set; }
        public UInt16 GatewaySSLProtocolPort { get; set; }
        public List<long> WebSitePorts { get; set; }
        public OnDemandApplicationAccessType OnDemandApplicationAccess { get; set; }
        public string SecretCertThumbprint { get; set; }
        public bool IsAzureActiveDirectoryInUse { get; set; }

        #endregion


        #region IGWSystemInstallationModel - Bundle installation

        public IBootstrapperWrapper Bootstrapper { get; protected set; }

        public bool BundleUpgradeDetected { get; set; }
        public bool Quiet { get; set; }
        public UserRequestState UserRequestedLocalGWSInstall { get; set; }
        public UserRequestState UserRequestedLocalWCInstall { get; set; }
        public UserRequestState UserRequestedLocalPIMInstall { get; set; }
        public UserRequestState UserRequestedLocalWEBAPPSInstall { get; set; }
        public int DetectedDatabaseSchemaVersion { get; set; }

        public Dictionary<string, PackageInfo> PackagesInfo { get; set; }
        public string Upgradev10tov11 { get; set; }

        /// <summary>
        /// Falls back to the id itself when PackagesInfo has no entry, so an unknown package such
        /// as "sqlodbc" is shown as "sqlodbc"; a null id makes ContainsKey throw
        /// ArgumentNullException.
        /// </summary>
        public string GetBestPackageDescription(string PackageId)
        {
            if (!PackagesInfo.ContainsKey(PackageId))
                return PackageId;
            else
                return PackagesInfo[PackageId].Description;
        }

        public Dictionary<string, LocallyInstalledProxyPackageInfo> LocallyInstalledProxyPackages { get; set; }

        /// <summary>
        /// Called with the state already decided during detection and rewrites it in place through
        /// the ref parameter. A package id not listed under the current mode, or a mode matched by
        /// no branch, keeps the incoming state.
        /// </summary>
        public void ProcessPackagePlan(string PackageId, ref RequestState PlannedState)
        {
            Proxy.Log.LogManager.PrxLog.WriteInfo("ProcessPackagePlan: (enter) PackageId={0} InstallationMode={1} PlannedState={2}",
            PackageId, InstallationMode, PlannedState);

            // This chain only logs the user request that matters for each package; it changes no
            // state.
            if (PackageId == "proxygwsinstaller")
                Proxy.Log.LogManager.PrxLog.WriteInfo("ProcessPackagePlan({0}): UserRequestedLocalGWSInstall={1}", PackageId, UserRequestedLocalGWSInstall);
            else if (PackageId == "proxywcinstaller")
                Proxy.Log.LogManager.PrxLog.WriteInfo("ProcessPackagePlan({0}): UserRequestedLocalWCInstall={1}", PackageId, UserRequestedLocalWCInstall);
            else if (PackageId == "proxypiminstaller")
                Proxy.Log.LogManager.PrxLog.WriteInfo("ProcessPackagePlan({0}): UserRequestedLocalPIMInstall={1}", PackageId, UserRequestedLocalPIMInstall);
            else if (PackageId == "brinelioappsinstaller")
                Proxy.Log.LogManager.PrxLog.WriteInfo("ProcessPackagePlan({0}): UserRequestedLocalWEBAPPSInstall={1}", PackageId, UserRequestedLocalWEBAPPSInstall);
            else if (PackageId == "proxywcosfeatures")
                Proxy.Log.LogManager.PrxLog.WriteInfo("ProcessPackagePlan({0}): UserRequestedLocalPIMInstall={1}, UserRequestedLocalWCInstall={2}",
                    PackageId, UserRequestedLocalPIMInstall, UserRequestedLocalWCInstall);
            else
                Proxy.Log.LogManager.PrxLog.WriteInfo("ProcessPackagePlan({0}): PlannedState={1}", PackageId, PlannedState.ToString());

            // Default behavior is to retain state decision in detect phase (e.g. PlannedState remains the same)

            // COREQUISITE WORK

            if (this.InstallationMode == InstallationModeEnum.Remove)
            {
                // On removal, the database, SQL runtime and feature packages are never acted on,
                // while the bundle settings and the four component installers are only held at
                // None when the bundle command's relation is an upgrade.
                switch (PackageId)
                {
                    case "proxybundlesettings":
                        if (Bootstrapper.Command.Relation == RelationType.Upgrade)
                            PlannedState = RequestState.None;
                        break;

                    case "proxydbinstaller":
                    case "sqlexpresscleaninstall":
                    case "sqlexpressupgradeinstall":
                    case "sqlexpresscumulativeupdate":
                    case "sqlodbc":
                    case "sqlmsoledb":
                    case "proxywcosfeatures":
                    case "proxywcosfeaturesgui":
                        PlannedState = RequestState.None;
                        break;

                    case "proxywcinstaller":
                    case "proxypiminstaller":
                    case "proxygwsinstaller":
                    case "brinelioappsinstaller":
                        if (Bootstrapper.Command.Relation == RelationType.Upgrade)
                            PlannedState = RequestState.None;
                        break;
                }
            }
            else if (this.InstallationMode == InstallationModeEnum.NewQuick)
            {
                // The listed product packages keep their detected state; only the three SQL
                // Express packages are decided here.
                switch (PackageId)
                {
                    case "proxydbinstaller":
                    case "proxywcinstaller":
                    case "proxywcosfeatures":
                    case "proxygwsinstaller":
                    case "proxypiminstaller":
                    case "proxywcosfeaturesgui":
                    case "proxybundlesettings":
                    case "brinelioappsinstaller":
                    case "sqlodbc":
                    case "sqlmsoledb":
                        break;
                    case "sqlexpresscleaninstall":
                        PlannedState = RequestState.None;
                        // The clean install is planned only when no instance version was read; for
                        // example, with InstallSqlExpress true and SqlVersionNumber null it
                        // becomes Present and isSql2019beingInstalled is set, while any read
                        // version leaves it None.
                        if (InstallSqlExpress && this.SqlVersionNumber == null)
                        {
                            Proxy.Log.LogManager.PrxLog.WriteInfo("ProcessPackagePlan: Marking {0} as request=present", PackageId);
                            PlannedState = RequestState.Present;
                            isSql2019beingInstalled = true;
                            Proxy.Log.LogManager.PrxLog.WriteInfo("Note: SQL2019 is installed via SQLExpressCleanInstall");
                        }
                        break;
                    case "sqlexpressupgradeinstall":
                        PlannedState = RequestState.None;
                        // The eligibility check receives the instance name and the version
                        // PreLoadDbData recorded; when it returns false the package stays None.
                        if (this.upgradeSqlExpressInstallation && ProxySQLExpressManagement.IsSqlEligibleForVersionUpgrade(this.SqlAdmin.SqlServerAndInstance, this.SqlVersionNumber))
                        {
                            Proxy.Log.LogManager.PrxLog.WriteInfo("ProcessPackagePlan: Marking {0} as request=present", PackageId);
                            PlannedState = RequestState.Present;
                            isSql2019beingInstalled = true;
                            Proxy.Log.LogManager.PrxLog.WriteInfo("Note: SQL2019 is installed via SQLExpressUpgradeInstall");
                        }
                        break;
                    case "sqlexpresscumulativeupdate":
                        PlannedState = RequestState.None;
                        if (this.upgradeSqlExpressInstallation && ProxySQLExpressManagement.IsSqlEligibleForCumulativeUpdate(this.SqlAdmin.SqlServerAndInstance, this.SqlVersionNumber, this.SqlVersionDescription))
                        {
                            Proxy.Log.LogManager.PrxLog.WriteInfo("ProcessPackagePlan: Marking {0} as request=present", PackageId);
                            PlannedState = RequestState.Present;
                            isSql2019beingInstalled = true;
                            Proxy.Log.LogManager.PrxLog.WriteInfo("Note: SQL2019 is installed via SQLExpressCumulativeUpdate");
                        }
                        break;
                }
            }
            else if (this.InstallationMode == InstallationModeEnum.NewDatabaseOnly)
            {
                // Only the database installer keeps its detected state; each other listed package,
                // runtimes and SQL packages included, is set to None.
                switch (PackageId)
                {
                    case "proxydbinstaller":
                        break;
                    case "proxywcinstaller":
                    case "proxygwsinstaller":
                    case "proxypiminstaller":
                    case "proxywcosfeatures":
                    case "brinelioappsinstaller":
                    case "aspnetcoreruntime_x64":
                    case "sqlexpresscleaninstall":
                    case "sqlexpressupgradeinstall":
                    case "dotnetdesktopruntime_x64":
                    case "sqlexpresscumulativeupdate":
                    case "sqlodbc":
                    case "sqlmsoledb":
                    case "proxywcosfeaturesgui":
                    case "NetfxForBootstrapper":
                    case "visualcredistribution_x64":
                    case "visualcredistribution_x86":
                        PlannedState = RequestState.None;
                        break;
                }
            }
            // NEW BUNDLE BEHAVIORS
            else if (this.InstallationMode == InstallationModeEnum.ContinueInstallation ||
                    this.InstallationMode == InstallationModeEnum.ModifyExistingInstallation)
            {
                // Continue and modify share one set of rules, driven by the user's per-component
                // requests rather than the detected state.
                switch (PackageId)
                {
                    case "proxybundlesettings":
                        // always install the registry settings & set version
                        PlannedState = RequestState.Present;
                        Proxy.Log.LogManager.PrxLog.WriteInfo("ProcessPackagePlan: Marking {0} as request=present", PackageId);
                        break;

                    case "proxygwsinstaller":
                    case "proxypiminstaller":
                    case "proxywcosfeatures":
                    case "proxywcinstaller":
                    case "brinelioappsinstaller":
                        // The branches are tried in order, and Install and Upgrade both lead to
                        // Present, Remove to Absent and LeaveAlone to None. proxywcosfeatures
                        // becomes Present when any of the PIM, WC or WEBAPPS requests is Install
                        // or Upgrade, and None only when WC is LeaveAlone; it never becomes
                        // Absent. For example, PIM Install with WC LeaveAlone gives Present
                        // because the first branch wins, and all three set to Remove matches no
                        // branch and keeps the detected state.
                        if (((PackageId == "proxygwsinstaller") && (UserRequestedLocalGWSInstall == UserRequestState.Install))
                            || ((PackageId == "proxywcinstaller") && (UserRequestedLocalWCInstall == UserRequestState.Install))
                            || ((PackageId == "proxypiminstaller") && (UserRequestedLocalPIMInstall == UserRequestState.Install))
                            || ((PackageId == "brinelioappsinstaller") && (UserRequestedLocalWEBAPPSInstall == UserRequestState.Install))
                            || ((PackageId == "proxywcosfeatures") && ((UserRequestedLocalPIMInstall == UserRequestState.Install)
                                                                                                    || (UserRequestedLocalWCInstall == UserRequestState.Install)
                                                                                                    || (UserRequestedLocalWEBAPPSInstall == UserRequestState.Install))))
                        {
                            PlannedState = RequestState.Present;
                            Proxy.Log.LogManager.PrxLog.WriteInfo("ProcessPackagePlan: Marking {0} as request=present", PackageId);
                        }
                        else if (((PackageId == "proxygwsinstaller") && (UserRequestedLocalGWSInstall == UserRequestState.Upgrade))
                            || ((PackageId == "proxywcinstaller") && (UserRequestedLocalWCInstall == UserRequestState.Upgrade))
                            || ((PackageId == "proxypiminstaller") && (UserRequestedLocalPIMInstall == UserRequestState.Upgrade))
                            || ((PackageId == "brinelioappsinstaller") && (UserRequestedLocalWEBAPPSInstall == UserRequestState.Upgrade))
                            || ((PackageId == "proxywcosfeatures") && ((UserRequestedLocalPIMInstall == UserRequestState.Upgrade)
                                                                                                    || (UserRequestedLocalWEBAPPSInstall == UserRequestState.Upgrade)
                                                                                                    || (UserRequestedLocalWCInstall == UserRequestState.Upgrade))))
                        {
                            PlannedState = RequestState.Present;
                            Proxy.Log.LogManager.PrxLog.WriteInfo("ProcessPackagePlan: Marking {0} as request=present", PackageId);
                        }
                        else if (((PackageId == "proxygwsinstaller") && (UserRequestedLocalGWSInstall == UserRequestState.Remove))
                            || ((PackageId == "proxywcinstaller") && (UserRequestedLocalWCInstall == UserRequestState.Remove))
                            || ((PackageId == "proxypiminstaller") && (UserRequestedLocalPIMInstall == UserRequestState.Remove))
                            || ((PackageId == "brinelioappsinstaller") && (UserRequestedLocalWEBAPPSInstall == UserRequestState.Remove)))
                        {
                            PlannedState = RequestState.Absent;
                            Proxy.Log.LogManager.PrxLog.WriteInfo("ProcessPackagePlan: Marking {0} as request=absent", PackageId);
                        }
                        else if (((PackageId == "proxygwsinstaller") && (UserRequestedLocalGWSInstall == UserRequestState.LeaveAlone))
                            || ((PackageId == "proxywcinstaller") && (UserRequestedLocalWCInstall == UserRequestState.LeaveAlone))
                            || ((PackageId == "proxypiminstaller") && (UserRequestedLocalPIMInstall == UserRequestState.LeaveAlone))
                            || ((PackageId == "brinelioappsinstaller") && (UserRequestedLocalWEBAPPSInstall == UserRequestState.LeaveAlone))
                            || ((PackageId == "proxywcosfeatures") && (UserRequestedLocalWCInstall == UserRequestState.LeaveAlone)))
                        {
                            PlannedState = RequestState.None;
                            Proxy.Log.LogManager.PrxLog.WriteInfo("ProcessPackagePlan: Marking {0} as request=none", PackageId);
                        }
                        break;

                    // A clean SQL Express install is never planned when continuing or modifying an
                    // existing installation.
                    case "sqlexpresscleaninstall":
                        PlannedState = RequestState.None;
                        Proxy.Log.LogManager.PrxLog.WriteInfo("ProcessPackagePlan: Marking {0} as request=none", PackageId);
                        break;

                    case "sqlexpressupgradeinstall":
                        PlannedState = RequestState.None;
                        // Decided exactly as in NewQuick mode, apart from the extra note written
                        // to the log there.
                        if (this.upgradeSqlExpressInstallation && ProxySQLExpressManagement.IsSqlEligibleForVersionUpgrade(this.SqlAdmin.SqlServerAndInstance, this.SqlVersionNumber))
                        {
                            Proxy.Log.LogManager.PrxLog.WriteInfo("ProcessPackagePlan: Marking {0} as request=present", PackageId);
                            PlannedState = RequestState.Present;
                            isSql2019beingInstalled = true;
                        }
                        break;

                    case "sqlexpresscumulativeupdate":
                        PlannedState = RequestState.None;
                        if (this.upgradeSqlExpressInstallation && ProxySQLExpressManagement.IsSqlEligibleForCumulativeUpdate(this.SqlAdmin.SqlServerAndInstance, this.SqlVersionNumber, this.SqlVersionDescription))
                        {
                            Proxy.Log.LogManager.PrxLog.WriteInfo("ProcessPackagePlan: Marking {0} as request=present", PackageId);
                            PlannedState = RequestState.Present;
                            isSql2019beingInstalled = true;
                        }
                        break;

                    case "proxydbinstaller":
                        // The database installer runs only for schema versions below 1004876; for
                        // example, the default 0 of an unset DetectedDatabaseSchemaVersion plans
                        // it Present.
                        if (DetectedDatabaseSchemaVersion < 1004876)
                        {
                            PlannedState = RequestState.Present;
                            Proxy.Log.LogManager.PrxLog.WriteInfo("ProcessPackagePlan: Marking {0} as request=present", PackageId);
                        }
                        else
                        {
                            PlannedState = RequestState.None;
                            Proxy.Log.LogManager.PrxLog.WriteInfo("ProcessPackagePlan: Marking {0} as request=none", PackageId);
                        }
                       
                        break;
                }
            }

            // The exit log records the final state the engine will use, for comparison with the
            // entry log.
            Proxy.Log.LogManager.PrxLog.WriteInfo("ProcessPackagePlan: (exit)  PackageId={0} InstallationMode={1} PlannedState={2}",
                PackageId, InstallationMode, PlannedState);
        }

        #endregion

        #region IGWSystemInstallationModel - Reboot support

        public RestartMode RestartRequired { get; set; }

        public bool HasResumeStatePersisted
        {
            // True whenever the engine defines PROXYBUNDLERESUMESTATE, whatever its value.
            get { return (Bootstrapper.Engine.ContainsVariable("PROXYBUNDLERESUMESTATE")); }
        }

        public bool RestartedAfterNetfxForBootstrapper
        {
            // True only when the forced-restart variable names the NetfxForBootstrapper package;
            // the && keeps GetVariableString from being called when the variable is not defined.
            get { return (Bootstrapper.Engine.ContainsVariable("WixBundleForcedRestartPackage") &&
                          Bootstrapper.Engine.GetVariableString("WixBundleForcedRestartPackage") == "NetfxForBootstrapper"); }
        }

        #endregion

        #region NetworkDiscovery - Prerequisite checking support

        /// <summary>
        /// Not set by the constructor, so it is null until assigned.
        /// </summary>
        public List<string> LocalSQLInstanceNames { get; set; }

        #endregion

        #region SqlExpress - Prerequisite versioning support

        /// <summary>
        /// Only the constructor assigns this, from V10BeforeFCSVersion.
        /// </summary>
        public Version VersionMin { get; private set; }

        #endregion

        #region Wizard Page Management

        /// <summary>
        /// Neither page collection is created by the constructor; both stay null until assigned.
        /// </summary>
        public List<WizardPages> wizardPageOrder { get; set; }
        public Dictionary<WizardPages, bool> wizardPageEnabled { get; set; }

        #endregion
    }

}
