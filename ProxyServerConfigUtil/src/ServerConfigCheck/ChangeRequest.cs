/*
 * Defines queued configuration changes: each ChangeRequest subclass captures its arguments when
 * built, describes itself through TypeDescription and ToString, and applies itself in
 * ExecuteChange. Execution goes through GlobalState._proposedConfiguration. Its manager performs
 * the database and IIS updates, and its actualWebSite and gwsServiceAccount are read when a change
 * runs, not when the change is built, so that state must be filled in before any change executes.
 * Registry changes are applied directly under HKEY_LOCAL_MACHINE.
 */
using System;
using Microsoft.Win32;

namespace ServerConfigCheck
{
    /// <summary>
    /// Exception subclass carrying only a message, so warnings can be told apart from other
    /// failures by type.
    /// </summary>
    public class ChangeRequestWarning : Exception
    {
        public ChangeRequestWarning(string message) : base(message) { }
    }

    public class ChangeRequest
    {
        /// <summary>
        /// Set to true by the constructor; no ExecuteChange in these classes checks it.
        /// </summary>
        public bool enabled;
        public ChangeRequest() 
        {
            enabled = true;
        }
        /// <summary>
        /// Category label for display; each subclass overrides it with a label such as "Database"
        /// or "Registry".
        /// </summary>
        public virtual string TypeDescription { get { return "Unknown"; } }
        /// <summary>
        /// Subclasses must override this; the base version always throws.
        /// </summary>
        public virtual void ExecuteChange() { throw new Exception("base ChangeRequest does not implement an Exexcute method"); }
    }

    class ChangeRequest_UpdatePrxComponent : ChangeRequest
    {
        string component;
        Guid wksID;
        String machinename;

        public ChangeRequest_UpdatePrxComponent(String _component, Guid _wksID, String _machinename)
        {
            component = _component;
            wksID = _wksID;
            machinename = _machinename;
        }

        public override string TypeDescription { get { return "Database"; } }

        public override string ToString()
        {
            return String.Format("{0} machine name will be set to '{1}'", ComponentCodeToDescription(component), machinename);
        }

        public override void ExecuteChange()
        {
            // wksID selects which rows of this component code get the new machine name.
            Proxy.Log.LogManager.PrxLog.WriteInfo("ChangeRequest_UpdatePrxComponent: UpdatePrxComponent({0}, {1}, {2})", component, wksID, machinename);
            GlobalState._proposedConfiguration.manager.UpdatePrxComponent(component, wksID, machinename);
        }

        /// <summary>
        /// Maps the codes "0", "1" and "2" to display names; any other string, including a
        /// non-numeric one, shows as "Unknown".
        /// </summary>
        string ComponentCodeToDescription(string type)
        {
            if (type == "0")
                return "Gateway Server";

            if (type == "1")
                return "Web Console";

            if (type == "2")
                return "Identity Manager";

            return "Unknown";
        }
    }

    class ChangeRequest_UpdatePIMSetting : ChangeRequest
    {
        string name;
        string value;

        public ChangeRequest_UpdatePIMSetting(String _name, String _value)
        {
            name = _name;
            value = _value;
        }

        public override string TypeDescription { get { return "Database"; } }

        public override string ToString()
        {
            return String.Format("Setting '{0}' will be set to '{1}'", name, value);
        }

        public override void ExecuteChange()
        {
            Proxy.Log.LogManager.PrxLog.WriteInfo("ChangeRequest_UpdatePIMSetting: UpdatePIMSetting({0}, {1})", name, value);
            GlobalState._proposedConfiguration.manager.UpdatePIMSetting(name, value);
        }
    }



    class ChangeRequest_ChangeIISBinding : ChangeRequest
    {
        string op;
        string port;
        string certThumbprint;


        /// <summary>
        /// The certificate is optional, and only its thumbprint is kept. An Add without a
        /// certificate passes a null thumbprint, which the IIS helper turns into a null certificate
        /// hash.
        /// </summary>
        public ChangeRequest_ChangeIISBinding(string _op, String _port, PrxCertificateLib.CertificateInfo _cert = null)
        {
            op = _op;
            port = _port;
            if (_cert != null)
                certThumbprint = _cert.Thumbprint;

            // op must be exactly "Add" or "Remove", case-sensitive; although the fields are
            // already set, a constructor that throws yields no object.
            if (op != "Add" && op != "Remove")
                throw new Exception("ChangeRequest_ChangeIISBinding supports operations 'Add' and 'Remove' only");  
        }

        public override string TypeDescription { get { return "IIS Binding"; } }

        public override string ToString()
        {
            return String.Format("{0} binding on IIS port {1}", op, port);
        }

        public override void ExecuteChange()
        {
            // The site is whatever actualWebSite holds when the change runs, not when it was
            // queued.
            if (op == "Add")
            {
                Proxy.Log.LogManager.PrxLog.WriteInfo("ChangeRequest_ChangeIISBinding: AddWebSiteBinding({0}, {1}, {2})", GlobalState._proposedConfiguration.actualWebSite, port, certThumbprint);
                GlobalState._proposedConfiguration.manager.AddWebSiteBinding(GlobalState._proposedConfiguration.actualWebSite, port, certThumbprint);
            }
            else if (op == "Remove")
            {
                Proxy.Log.LogManager.PrxLog.WriteInfo("ChangeRequest_ChangeIISBinding: RemoveWebSiteBinding({0}, {1})", GlobalState._proposedConfiguration.actualWebSite, port);
                GlobalState._proposedConfiguration.manager.RemoveWebSiteBinding(GlobalState._proposedConfiguration.actualWebSite, port);
            }
        }
    }

    class ChangeRequest_ChangeGWSBinding : ChangeRequest
    {
        string port;

        public ChangeRequest_ChangeGWSBinding(String _port)
        {
            port = _port;
        }

        public override string TypeDescription { get { return "GWS SSL Port"; } }

        public override string ToString()
        {
            return String.Format("Gateway Server SSL listening port is {0}", port);
        }

        /// <summary>
        /// The protocol is fixed to "SSL"; the port string is parsed as an integer later, so "443"
        /// is stored as 443.
        /// </summary>
        public override void ExecuteChange()
        {
            Proxy.Log.LogManager.PrxLog.WriteInfo("ChangeRequest_ChangeGWSBinding: UpdateGwsPortBinding({0}, {1})", "SSL", port);
            GlobalState._proposedConfiguration.manager.UpdateGwsPortBinding("SSL", port);
        }
    }


    class ChangeRequest_ChangeIISCertificate : ChangeRequest
    {
        PrxCertificateLib.CertificateInfo cert;
        string port;

        public ChangeRequest_ChangeIISCertificate(PrxCertificateLib.CertificateInfo _cert, String _port)
        {
            this.cert = _cert;
            this.port = _port;
        }

        public override string TypeDescription { get { return "IIS Certificate"; } }

        public override string ToString()
        {
            // Uses cert.Description, so cert must be non-null whenever the request is displayed.
            return String.Format("Select certificate {0} on IIS port {1}", cert.Description, port);
        }

        /// <summary>
        /// AlterWebSiteBinding leaves the binding untouched when the certificate's thumbprint is
        /// empty.
        /// </summary>
        public override void ExecuteChange()
        {
            Proxy.Log.LogManager.PrxLog.WriteInfo("ChangeRequest_ChangeIISCertificate: AlterWebSiteBinding({0}, {1}, {2})", GlobalState._proposedConfiguration.actualWebSite, port, cert);
            GlobalState._proposedConfiguration.manager.AlterWebSiteBinding(GlobalState._proposedConfiguration.actualWebSite, port, cert);
        }
    }

    class ChangeRequest_ChangeGWSCertificate : ChangeRequest
    {
        PrxCertificateLib.CertificateInfo cert;

        public ChangeRequest_ChangeGWSCertificate(PrxCertificateLib.CertificateInfo _cert)
        {
            this.cert = _cert;
        }

        public override string TypeDescription { get { return "GWS Certificate"; } }

        public override string ToString()
        {
            return String.Format("Select certificate {0} into Gateway Server", cert.Description);
        }

        /// <summary>
        /// The service account is granted read access to the private key before the database
        /// selection is written, so if the grant throws, the selection is not stored. The grant is
        /// skipped when no account is known or the thumbprint is empty, and the database update
        /// still runs.
        /// </summary>
        public override void ExecuteChange()
        {
            PrxCertificateLib.CertificateUtils _certUtils = new PrxCertificateLib.CertificateUtils();

            if (GlobalState._proposedConfiguration.gwsServiceAccount != null && !String.IsNullOrEmpty(cert.Thumbprint))
            {
                Proxy.Log.LogManager.PrxLog.WriteInfo("ChangeRequest_ChangeGWSCertificate: SetPrivateKeyAccessRightReadForTheUser({0}, {1})", cert.Thumbprint, GlobalState._proposedConfiguration.gwsServiceAccount);
                _certUtils.SetPrivateKeyAccessRightReadForTheUser(cert.Thumbprint, GlobalState._proposedConfiguration.gwsServiceAccount);
            }

            Proxy.Log.LogManager.PrxLog.WriteInfo("ChangeRequest_ChangeGWSCertificate: UpdateGwsCertficiateSelection({0})", cert);
            GlobalState._proposedConfiguration.manager.UpdateGwsCertficiateSelection(cert);
        }
    }


    class ChangeRequest_WriteRegistryValue : ChangeRequest
    {
        string key;
        string name;
        string value;
        RegistryValueKind type;

        /// <summary>
        /// The value kind defaults to String.
        /// </summary>
        public ChangeRequest_WriteRegistryValue(string _key, string _name, string _value)
        {
            key = _key;
            name = _name;
            value = _value;
            type = RegistryValueKind.String;
        }

        public ChangeRequest_WriteRegistryValue(string _key, string _name, string _value, RegistryValueKind _type)
        {
            key = _key;
            name = _name;
            value = _value;
            type = _type;
        }

        public override string TypeDescription { get { return "Registry"; } }

        public override string ToString()
        {
            return String.Format(@"Registry name/value pair [{0}]=[{1}] in '{2}'", name, value, key);
        }

        /// <summary>
        /// key is relative to HKEY_LOCAL_MACHINE, and Registry.SetValue creates it if it is
        /// missing. For DWord the text is parsed, so "1" is written as the integer 1 and a
        /// non-numeric value throws FormatException; every other kind receives the string as given.
        /// </summary>
        public override void ExecuteChange()
        {
            Proxy.Log.LogManager.PrxLog.WriteInfo("ChangeRequest_WriteRegistryValue: SetValue({0}, {1}, {2}, {3})", @"HKEY_LOCAL_MACHINE\" + key, name, value, type);

            if (type == RegistryValueKind.DWord)
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + key, name, int.Parse(value), type);
            else
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + key, name, value, type);
        }
    }


    class ChangeRequest_DeleteRegistryValue : ChangeRequest
    {
        string key;
        string name;

        public ChangeRequest_DeleteRegistryValue(string _key, string _name)
        {
            key = _key;
            name = _name;
        }

        public override string TypeDescription { get { return "Registry"; } }

        public override string ToString()
        {
            return String.Format(@"Registry name [{0}] will be deleted in '{1}'", name, key);
        }

        public override void ExecuteChange()
        {
            Proxy.Log.LogManager.PrxLog.WriteInfo("ChangeRequest_DeleteRegistryValue: DeleteValue({0}, {1})", @"HKEY_LOCAL_MACHINE\" + key, name);

            // Opens the key with SetValue rights only. A missing key is skipped, and DeleteValue
            // with throwOnMissingValue set to false ignores a missing value.
            RegistryKey regKey = Registry.LocalMachine.OpenSubKey(key, RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.SetValue);
            if (regKey != null)
                regKey.DeleteValue(name, false);
        }
    }
}
