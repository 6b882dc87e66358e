/*
 * Reads and writes farm configuration through a FarmDbInfo built once from the SQL connection
 * parameters, and turns its out-parameter and string-valued calls into small model objects. The
 * reads return component rows, PIM URL settings, gateway protocol settings and the gateway
 * certificate. The writes update a component's server name, a PIM setting, the gateway SSL port
 * and the gateway certificate selection. Certificate reads combine the stored thumbprint with
 * details from the local certificate store, and certificate writes convert thumbprint strings to
 * bytes through IISConfigHelper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProxyDbHelper;

namespace ProxyServerConfigUtil
{
    public class ServerData
    {
        public String Name;
        public String Value;
        public String Category;
    }

    public class PIMSettingsModel
    {
        public String WebConsoleRootInternal;
        public String WebConsoleRootExternal;
        public String IdentityManagerRoot;
        public String TrustedDeviceList;

    }

    /// <summary>
    /// Flattened copy of one gateway protocol setting: the direct values go into ServerAccessMode
    /// and ServerRestrictions, and the hosted values go into the fields ending in Host.
    /// </summary>
    public class GatewayProtocol
    {
        public bool Enabled;
        public UInt16 Port;
        public int ServerAccessMode;
        public int ServerAccessModeHost;
        public String ServerRestrictions;
        public String ServerRestrictionsHost;
    }

    public class DatabaseHelper
    {
        FarmDbInfo _farmDbInfo;

        /// <summary>
        /// sqlAuthentication is passed on as a string; ServerCheckManager supplies "0" for Windows
        /// authentication and "1" otherwise.
        /// </summary>
        public DatabaseHelper(string dbInstanceName, string dbName, string sqlAuthentication, string username, string password)
        {
            _farmDbInfo = new FarmDbInfo(dbInstanceName, dbName, sqlAuthentication, username, password);
        }

        public List<PrxComponent> ReadComponents()
        {
            return _farmDbInfo.GetComponentTable(-1);

        }

        public PIMSettingsModel ReadPIMSettingUrls()
        {
            PIMSettingsModel ret = new PIMSettingsModel();

            // Unlike the three reads below, this one is not wrapped, so its failure reaches the
            // caller; the others leave their field null when the lookup throws.
            ret.IdentityManagerRoot = _farmDbInfo.GetPIMSetting("IdentityManagerRoot");
            try { ret.WebConsoleRootInternal = _farmDbInfo.GetPIMSetting("WebConsoleRootInternal"); }
            catch (Exception) { } ;
            try { ret.WebConsoleRootExternal = _farmDbInfo.GetPIMSetting("WebConsoleRootExternal"); }
            catch (Exception) { } ;
            // TrustedDeviceList comes from the gateway settings, not the PIM settings, but it is
            // returned in the same model.
            try { ret.TrustedDeviceList = _farmDbInfo.GetGatewaySetting("TrustedDeviceList"); }
            catch (Exception) { } ;

            Proxy.Log.LogManager.PrxLog.WriteInfo("ReadPIMSettingUrls WebConsoleRootInternal = {0}", ret.WebConsoleRootInternal);
            Proxy.Log.LogManager.PrxLog.WriteInfo("ReadPIMSettingUrls WebConsoleRootExternal = {0}", ret.WebConsoleRootExternal);
            Proxy.Log.LogManager.PrxLog.WriteInfo("ReadPIMSettingUrls TrustedDeviceList = {0}", ret.TrustedDeviceList);

            return ret;
        }



        public GatewayProtocol ReadGatewayProtocol(string protocol)
        {
            bool active;
            UInt16 port;
            int accessModeDirect, accessModeHosted;
            string restrictionsDirect, restrictionsHosted;

            _farmDbInfo.GetGatewayProtocolSetting(protocol, out active, out port, out accessModeDirect, out accessModeHosted, out restrictionsDirect, out restrictionsHosted);

            return new GatewayProtocol()
            {
                Enabled = active,
                Port = port,
                ServerAccessMode = accessModeDirect,
                ServerAccessModeHost = accessModeHosted,
                ServerRestrictions = restrictionsDirect,
                ServerRestrictionsHost = restrictionsHosted
            };
        }


        public PrxCertificateLib.CertificateInfo ReadGatewayCertificate(string fqdn)
        {
            string friendlyName;
            string commonName;
            DateTime notBefore;
            DateTime notAfter;
            string version;
            string thumbprint;


            try
            {
                _farmDbInfo.GetGatewayCertificate(out friendlyName, out thumbprint, out notBefore, out notAfter, out version, out commonName);
            }
            catch (Exception e)
            {
                Proxy.Log.LogManager.PrxLog.WriteError("ReadGatewayCertificate error:");
                Proxy.Log.LogManager.PrxLog.WriteException(e);

                // Database failures are logged and reported as null rather than thrown.
                return null;
            }


            var certUtils = new PrxCertificateLib.CertificateUtils();

            // try and get certificate details from Windows certificate store
            PrxCertificateLib.CertificateInfo ci = certUtils.GetCertificateInfo(thumbprint, fqdn);

            // When the store has no matching certificate, a bare CertificateInfo carrying only the
            // database thumbprint is returned, so callers can still see which certificate is
            // selected.
            if (ci == null)
                ci = new PrxCertificateLib.CertificateInfo() { Thumbprint = thumbprint };

            return ci;
        }


        public void UpdatePrxComponent(string component, Guid worksationID, string machinename)
        {
            // component must be an integer string such as "0", or int.Parse throws FormatException
            // before anything is read. Every returned row whose WorkstationId matches is renamed
            // and written back on its own, and no match means no write.
            List<PrxComponent> components = _farmDbInfo.GetComponentTable(int.Parse(component));
            foreach (PrxComponent comp in components)
            {
                if (comp.WorkstationId == worksationID)
                {
                    comp.ServerName = machinename;
                    _farmDbInfo.SetComponentTable(comp);
                }
            }
        }

        public void UpdatePIMSetting(string name, string value)
        {
            _farmDbInfo.SetPIMSetting(name, value);
        }

        public void UpdateGwsPortBinding(string protocol, string port)
        {
            // port is parsed as an integer, so "443" is stored as 443, and a non-numeric string
            // throws FormatException.
            _farmDbInfo.SetGatewayProtocolPort(protocol, int.Parse(port));        
        }

        public void UpdateGwsCertficiateSelection(PrxCertificateLib.CertificateInfo certificate)
        {
            // The thumbprint must be an even-length hex string. It is stored as bytes alongside
            // the raw data, the encoding type cast to int, the common name and the validity dates.
            byte[] raw = IISConfigHelper.ThumbprintStringToByteArray(certificate.Thumbprint);
            _farmDbInfo.SetGatewayCertificate(certificate.RawData, (int)(certificate.EncodingType), certificate.CommonName, raw, certificate.NotBefore, certificate.ExpirationDate);
        }

    }
}
