namespace Proxy.GWCSvc
{
    using System.ComponentModel;
    using System.ServiceProcess;
    using Proxy.Log;

    /// <summary>
    /// The Proxy Windows Service that starts or stops the service manager.
    /// </summary>
    internal class PrxGWC : System.ServiceProcess.ServiceBase
    {
        /// <summary>
        /// Set in the constructor so that ServiceManager can stop the service when reconnect
        /// attempts run out. It stays null in -debug runs, where no PrxGWC is created.
        /// </summary>
        private static PrxGWC m_ServiceInstance;
        private ServiceManager m_mgr;
        private System.ComponentModel.IContainer components = null;

        public static PrxGWC ServiceInstance
        {
            get
            {
                return m_ServiceInstance;
            }
        }
        /// <summary>
        /// Constructor of the Proxy service.
        /// </summary>
        public PrxGWC(ServiceManager mgr)
        {
            InitializeComponent();
            m_mgr = mgr;
            m_ServiceInstance = this;
        }

        /// <summary>
        /// OnStart function that is called when the service startup event is triggered from the 
        /// service control manager or when the service is loaded. This function calls the StartOperation
        /// function of the service manager.
        /// </summary>
        /// <param name="args">Options passed to on the command line during service startup.</param>
        protected override void OnStart(string[] args)
        {
            LogManager.PrxLog.WriteInfo("PrxGWC::OnStart handler called");
            m_mgr.StartOperation();
        }

        /// <summary>
        /// OnStop function that is called when the service stop event is triggered from the 
        /// service control manager or when the service is unloaded. This function calls the StopOperation 
        /// function of the service manager.
        /// </summary>
        protected override void OnStop()
        {
            LogManager.PrxLog.WriteInfo("PrxGWC::OnStop handler called");
            m_mgr.StopOperation();
        }

        /// <summary>
        /// With CanShutdown set, system shutdown calls OnShutdown instead of OnStop, so operations
        /// must be stopped here too.
        /// </summary>
        protected override void OnShutdown()
        {
            LogManager.PrxLog.WriteInfo("PrxGWC::OnShutdown handler called");
            m_mgr.StopOperation();
        }

        /// <summary>
        /// Dispose of the components.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// ServiceName must match the name set by PrxGWCInstaller.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "ProxyGatewayCompanion";
            this.CanStop = true;
            this.CanShutdown = true;
        }
    }
}
