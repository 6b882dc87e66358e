namespace Proxy.GWCSvc
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Configuration.Install;
    using System.ServiceProcess;

    /// <summary>
    /// RunInstaller(true) lets the install tools find and run this installer.
    /// </summary>
    [RunInstaller(true)]
    public class PrxGWCInstaller : System.Configuration.Install.Installer
    {
        private System.ServiceProcess.ServiceProcessInstaller processInstaller;
        private System.ServiceProcess.ServiceInstaller serviceInstaller;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Constructor of the service installer.
        /// </summary>
        public PrxGWCInstaller()
        {
            InitializeComponent();

            //  Constructs a new ServiceProcessInstaller object. 
            processInstaller = new System.ServiceProcess.ServiceProcessInstaller();

            // Sets the service to run under the Local System account by default.
            processInstaller.Account = ServiceAccount.LocalSystem;

            // Specifies the service account user name if the service is to be installed where the user can select another user.
            processInstaller.Username = null;

            // Specifies the service account password if the service is to be installed where the user can select another user.
            processInstaller.Password = null;

            // Constructs a new ServiceInstaller object.
            serviceInstaller = new System.ServiceProcess.ServiceInstaller();
            // The service control manager starts these services first and will not start this one
            // if they cannot run. The names must match the installed service names exactly.
            serviceInstaller.ServicesDependedOn = new string[] { "ProxyGatewayService", "MSSQL$SQLEXPRESS" };
            // Specifies the start type of the target to be an automatic start
            serviceInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;

            //  Specifies the name of the service to be installed; this value is used by the system to identify the target service.
            serviceInstaller.ServiceName = "ProxyGatewayCompanion";

            // Specifies the friendly name that identifies the target service to the user.
            serviceInstaller.DisplayName = "PROXY Pro Gateway Companion Service";

            serviceInstaller.Description = "Companion service to Proxy Pro Gateway service";

            // Associate the ProcessInstaller and ServiceInstaller default properties to the Installer class.
            Installers.AddRange(new System.Configuration.Install.Installer[] { processInstaller, serviceInstaller });
        }

        public string ServiceName
        {
            get
            {
                return serviceInstaller.ServiceName;
            }
            set
            {
                serviceInstaller.ServiceName = value;
            }
        }

        public string DisplayName
        {
            get
            {
                return serviceInstaller.DisplayName;
            }
            set
            {
                serviceInstaller.DisplayName = value;
            }
        }

        public string Description
        {
            get
            {
                return serviceInstaller.Description;
            }
            set
            {
                serviceInstaller.Description = value;
            }
        }

        public ServiceStartMode StartType
        {
            get
            {
                return serviceInstaller.StartType;
            }
            set
            {
                serviceInstaller.StartType = value;
            }
        }

        public ServiceAccount Account
        {
            get
            {
                return processInstaller.Account;
            }
            set
            {
                processInstaller.Account = value;
            }
        }

        public string ServiceUsername
        {
            get
            {
                return processInstaller.Username;
            }
            set
            {
                processInstaller.Username = value;
            }
        }

        public string ServicePassword
        {
            get
            {
                return processInstaller.Password;
            }
            set
            {
                processInstaller.Password = value;
            }
        }
        /// <summary>
        /// Returns an empty string when the key is absent. The lookup then yields null, ToString
        /// throws, and the catch swallows it. A null Context is handled the same way.
        /// </summary>
        public string GetContextParameter(string key)
        {
            string sValue = "";
            try
            {
                sValue = this.Context.Parameters[key].ToString();
            }
            catch
            {
                sValue = "";
            }
            return sValue;
        }

        /// <summary>
        /// The "account" parameter is matched case-insensitively. An absent or unknown value keeps
        /// the account set in the constructor, which is LocalSystem.
        /// </summary>
        protected override void OnBeforeInstall(IDictionary savedState)
        {
            base.OnBeforeInstall(savedState);

            // based on user input on account (network service etc) set the processInstaller.Account
            string sAccount = GetContextParameter("account");
            switch (sAccount.ToLower())
            {
                case "user":
                    processInstaller.Account = ServiceAccount.User;
                    break;
                case "localservice":
                    processInstaller.Account = ServiceAccount.LocalService;
                    break;
                case "localsystem":
                    processInstaller.Account = ServiceAccount.LocalSystem;
                    break;
                case "networkservice":
                    processInstaller.Account = ServiceAccount.NetworkService;
                    break;
            }
            // User and password are applied only for the User account. Values are trimmed, and a
            // blank value leaves the property null, in which case the installer prompts for the
            // credentials.
            if (processInstaller.Account == ServiceAccount.User)
            {
                string sValue = GetContextParameter("user").Trim();
                string sPassword = GetContextParameter("password").Trim();

                if (!string.IsNullOrEmpty(sValue))
                {
                    processInstaller.Username = sValue;
                }
                if (!string.IsNullOrEmpty(sPassword))
                {
                    processInstaller.Password = sPassword;
                }
            }
        }

        protected override void OnBeforeUninstall(IDictionary savedState)
        {
            base.OnBeforeUninstall(savedState);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
    }
}
