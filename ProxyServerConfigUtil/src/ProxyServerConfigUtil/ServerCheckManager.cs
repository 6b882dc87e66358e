/*
 * Coordinates configuration checks and changes for one server. It finds the installed product's
 * SQL and site settings in the registry, then reads and updates farm data through a DatabaseHelper
 * and IIS settings through short-lived IISConfigHelper instances. The SQL credential fields must
 * be set before InitializeDatabaseHelper, which captures them, and every database-backed method
 * throws until that call has run. IIS methods need no setup and create a new helper on each call,
 * so each call reads or changes the current IIS state.
 */
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using Microsoft.Win32;
using ProxyDbHelper;

namespace ProxyServerConfigUtil
{
    public class ServerCheckManager
    {
        private DatabaseHelper _dbHelper;

        /// <summary>
        /// Defaults to Windows authentication with empty credentials; changing these after
        /// InitializeDatabaseHelper does not affect the helper already built.
        /// </summary>
        public SqlAuthenticationType SqlAuthenticationType;
        public string SQLUsername;
        public string SQLPassword;

        public ServerCheckManager()
        {
            this.SqlAuthenticationType = SqlAuthenticationType.Windows;
            this.SQLUsername = "";
            this.SQLPassword = "";
        }

        /// <summary>
        /// The ref parameters are overwritten only when the product's registry keys exist;
        /// otherwise they keep the caller's values, and the result is computed from whatever they
        /// then hold. Returns true only when both sqlInstance and sqlDatabase are non-empty;
        /// siteName and sitePort do not affect the result.
        /// </summary>
        public bool DiscoverInstalledSoftware(string productName, ref string sqlInstance, ref string sqlDatabase, ref string siteName, ref string sitePort)
        {
            // This product name, matched case-insensitively, keeps its database settings in a
            // Settings subkey and its port in SSLPort on the product key, and this branch never
            // sets siteName.
            if (productName.Equals("Proxy Gateway", StringComparison.OrdinalIgnoreCase))
            {

                RegistryKey productKey = Registry.LocalMachine.OpenSubKey(@"Software\Proxy Networks, Inc.\Proxy v10\" + productName);
                RegistryKey productSettingsKey = Registry.LocalMachine.OpenSubKey(@"Software\Proxy Networks, Inc.\Proxy v10\" + productName + "\\Settings");

                // If the Settings key is missing in the process's default registry view, both keys
                // are reopened through the explicit 64-bit view, so a 32-bit process can still
                // find them.
                if (productSettingsKey == null) 
                {
                    RegistryKey productKeyW64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                    productKey = productKeyW64.OpenSubKey(@"Software\Proxy Networks, Inc.\Proxy v10\" + productName);
                    productSettingsKey = productKeyW64.OpenSubKey(@"Software\Proxy Networks, Inc.\Proxy v10\" + productName + "\\Settings");
                }

                // Both keys are required; if either is missing, the ref values are left untouched.
                if (productKey != null && productSettingsKey != null)
                {
                    object o;

                    o = productSettingsKey.GetValue("DatabaseServer");
                    // The instance name is normalized by SqlConnectionParameters before it is
                    // handed back.
                    sqlInstance = o != null ? SqlConnectionParameters.NormalizeSqlServerAndInstanceName(o.ToString()) : null;
                    o = productSettingsKey.GetValue("DatabaseName");
                    sqlDatabase = o != null ? o.ToString() : null;
                    o = productKey.GetValue("SSLPort");
                    sitePort = o != null ? o.ToString() : null;

                    productSettingsKey.Close();
                    productKey.Close();
                }

            }
            else
            {

                // Other products keep all four values directly on the product key, which is read
                // through the default registry view only.
                RegistryKey productKey = Registry.LocalMachine.OpenSubKey(@"Software\Proxy Networks, Inc.\Proxy v10\" + productName);

                if (productKey != null)
                {
                    object o;

                    o = productKey.GetValue("SQLInstance");
                    sqlInstance = o != null ? SqlConnectionParameters.NormalizeSqlServerAndInstanceName(o.ToString()) : null;
                    o = productKey.GetValue("SQLDatabase");
                    sqlDatabase = o != null ? o.ToString() : null;
                    o = productKey.GetValue("SecureSiteName");
                    siteName = o != null ? o.ToString() : null;
                    o = productKey.GetValue("SecureSitePort");
                    sitePort = o != null ? o.ToString() : null;
                    productKey.Close();
                }
            }

            return sqlInstance != null && sqlDatabase != null && sqlInstance.Length != 0 && sqlDatabase.Length != 0;

        }


        /// <summary>
        /// Returns the ObjectName value of the service's registry key, or null when either the
        /// service key or the value is missing.
        /// </summary>
        public string GetServiceAccountName(string serviceName)
        {
            string accountName = null;
            RegistryKey serviceKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + serviceName);

            if (serviceKey != null)
            {
                object o = serviceKey.GetValue("ObjectName");
                accountName = o != null ? o.ToString() : null;
            }

            return accountName;
        }


        public void InitializeDatabaseHelper(string sqlInstance, string sqlDatabase)
        {
            // The authentication mode becomes "0" for Windows and "1" for anything else; username
            // and password are passed as they stand.
            _dbHelper = new DatabaseHelper(sqlInstance, sqlDatabase, this.SqlAuthenticationType == SqlAuthenticationType.Windows ? "0" : "1", SQLUsername, SQLPassword);
        }

        public List<PrxComponent> LoadComponentsFromDatabase()
        {
            if (_dbHelper == null)
                throw new Exception("Database parameters must be initialized before this call.");

            return _dbHelper.ReadComponents();
        }

        public PIMSettingsModel LoadPIMSettingsFromDatabase()
        {
            if (_dbHelper == null)
                throw new Exception("Database parameters must be initialized before this call.");

            return _dbHelper.ReadPIMSettingUrls();
        }


        /// <summary>
        /// Failures are logged and rethrown; a null result means no IIS site has that name.
        /// </summary>
        public WebSiteModel LoadIISConfiguration(string webSiteName)
        {
            IISConfigHelper _iisHelper = new IISConfigHelper();
            CertificateHelper _certHelper = new CertificateHelper();

            WebSiteModel _webSiteModel = null;
            try
            {
                _webSiteModel = _iisHelper.ReadWebSiteInfo(webSiteName, _certHelper);
            }
            catch (Exception e)
            {
                Proxy.Log.LogManager.PrxLog.WriteError("LoadIISConfiguration error:");
                Proxy.Log.LogManager.PrxLog.WriteException(e);

                throw;
            }

            return _webSiteModel;
        }


        public string LoadIISApplicationPoolIdentity(string poolName)
        {
            IISConfigHelper _iisHelper = new IISConfigHelper();

            string pi = null;
            try
            {
                pi = _iisHelper.ReadAppPoolIdentity(poolName);
            }
            catch (Exception e)
            {
                Proxy.Log.LogManager.PrxLog.WriteError("LoadIISApplicationPoolIdentity error:");
                Proxy.Log.LogManager.PrxLog.WriteException(e);

                throw;
            }

            return pi;
        }


        public PrxCertificateLib.CertificateInfo LoadGatewayCertificate(string fqdn)
        {
            if (_dbHelper == null)
                throw new Exception("Database parameters must be initialized before this call.");

            return _dbHelper.ReadGatewayCertificate(fqdn);
        }


        /// <summary>
        /// Returns the stored port only when the protocol is enabled, and 0 otherwise; a disabled
        /// protocol with port 443 still yields 0.
        /// </summary>
        public UInt16 LoadGatewayPort(string protocol)
        {
            if (_dbHelper == null)
                throw new Exception("Database parameters must be initialized before this call.");

            GatewayProtocol gatewayProtocol = _dbHelper.ReadGatewayProtocol(protocol);

            if (gatewayProtocol != null && gatewayProtocol.Enabled)
                return gatewayProtocol.Port;

            return 0;
        }



        /// <summary>
        /// component is a numeric string, like the codes "0", "1" and "2" that
        /// ChangeRequest_UpdatePrxComponent describes.
        /// </summary>
        public void UpdatePrxComponent(string component, Guid wksID, string machinename)
        {
            if (_dbHelper == null)
                throw new Exception("Database parameters must be initialized before this call.");

            _dbHelper.UpdatePrxComponent(component, wksID, machinename);        
        }

        public void UpdatePIMSetting(string name, string value)
        {
            if (_dbHelper == null)
                throw new Exception("Database parameters must be initialized before this call.");

            _dbHelper.UpdatePIMSetting(name, value);        
        }

        public void AddWebSiteBinding(string websiteName, string port, string thumbprint)
        {
            IISConfigHelper _iisHelper = new IISConfigHelper();
            _iisHelper.AddWebSiteBinding(websiteName, port, thumbprint);
        }

        public void RemoveWebSiteBinding(string websiteName, string port)
        {
            IISConfigHelper _iisHelper = new IISConfigHelper();
            _iisHelper.RemoveWebSiteBinding(websiteName, port);
        }

        /// <summary>
        /// Only the certificate's thumbprint is used; an empty thumbprint leaves the binding as it
        /// is.
        /// </summary>
        public void AlterWebSiteBinding(string websiteName, string port, PrxCertificateLib.CertificateInfo cert)
        {
            IISConfigHelper _iisHelper = new IISConfigHelper();
            _iisHelper.AlterWebSiteBinding(websiteName, port, cert.Thumbprint);
        }

        public void UpdateGwsPortBinding(string protocol, string port)
        {
            if (_dbHelper == null)
                throw new Exception("Database parameters must be initialized before this call.");

            _dbHelper.UpdateGwsPortBinding(protocol, port);
        }

        /// <summary>
        /// Writes the selection to the database only; ChangeRequest_ChangeGWSCertificate grants
        /// private-key access before calling this.
        /// </summary>
        public void UpdateGwsCertficiateSelection(PrxCertificateLib.CertificateInfo cert)
        {
            if (_dbHelper == null)
                throw new Exception("Database parameters must be initialized before this call.");

            _dbHelper.UpdateGwsCertficiateSelection(cert);
        }
    }
}
