/*
 * Hosts the installer wizard inside the bootstrapper engine. The constructor seeds the shared
 * state model: the SQL server defaults to this machine, the mode is Remove when the engine was
 * launched to uninstall, and the page order is fixed. It also routes each package's plan decision
 * through the model. Run builds the window, container, controller and presenter, starts the
 * controller once the window is shown, and returns the engine's exit code after the window closes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WixToolset.BootstrapperApplicationApi;

namespace ProxyInstallerWizardUI
{
    /// <summary>
    /// The bundle's bootstrapper application: creates the model over the engine, the window, the
    /// wizard container and the controller, lets the model decide each package's plan, and quits
    /// the engine with the controller's result.
    /// </summary>
    public class ProxyGWSBundleApplication : IBootstrapperWrapper
    {
        private readonly StandInEngine engine;
        private readonly List<KeyValuePair<string, RequestState>> plan = new List<KeyValuePair<string, RequestState>>();

        public ProxyGWSBundleApplication(StandInEngine Engine)
        {
            engine = Engine;
            Model = new ProxyGWSBundleWizardStateModel(this);
            Model.SqlAdmin.SqlServerAndInstance = Environment.MachineName;
            Model.SqlAdmin.SqlDatabaseName = ProxyGWSBundleWizardStateModel.DefaultDatabaseName;
            if (engine.Action == LaunchAction.Uninstall)
                Model.InstallationMode = InstallationModeEnum.Remove;
            Model.wizardPageOrder = new List<WizardPages> { WizardPages.Welcome, WizardPages.InstallationMode, WizardPages.Database, WizardPages.ReadyToInstall };
            // An empty map leaves every page enabled, since the controller treats a missing entry
            // as enabled.
            Model.wizardPageEnabled = new Dictionary<WizardPages, bool>();
            engine.PlanPackageBegin += (s, e) =>
            {
                // The state is copied to a local because the event argument's property can't be
                // passed by ref. It is written back afterwards so the engine sees the model's
                // choice.
                RequestState state = e.State;
                Model.ProcessPackagePlan(e.PackageId, ref state);
                e.State = state;
            };
        }

        public IEngine Engine => engine;
        public IBootstrapperCommand Command => engine;
        public ProxyGWSBundleWizardStateModel Model { get; }

        /// <summary>Plans the chain for the chosen mode and returns each package's planned state.</summary>
        public IList<KeyValuePair<string, RequestState>> PlanPackages()
        {
            // The chosen mode decides the launch action, so picking Remove on the mode page plans
            // an uninstall.
            engine.Plan(Model.InstallationMode == InstallationModeEnum.Remove ? LaunchAction.Uninstall : LaunchAction.Install);
            return engine.PlannedPackages;
        }

        public int Run()
        {
            Application.EnableVisualStyles();
            using (var form = new WizardMainForm(BrandInfoManaged.Resource1.ProductName + " Setup"))
            {
                var container = new WizardContainerView(form) { Dock = DockStyle.Fill };
                form.Controls.Add(container);
                var controller = new ProxyGWSBundleWizardController(container, Model, CreatePage);
                new WizardContainerPresenter(container, form, controller);
                // Tells a close the controller asked for apart from the user closing the window.
                bool closing = false;
                controller.RequestControllerClose += (s, e) =>
                {
                    engine.Quit(e.ErrorCode);
                    // Set before form.Close so the FormClosing handler lets this close through.
                    closing = true;
                    form.Close();
                };
                form.FormClosing += (s, e) =>
                {
                    if (!closing)
                    {
                        // A user close is cancelled and handed to the controller, which may prompt
                        // and then request the real close.
                        e.Cancel = true;
                        controller.Cancel();
                    }
                };
                form.Shown += (s, e) => controller.Start();
                Application.Run(form);
                // When the engine recorded no exit code, the run reports the user-exit code.
                return engine.ExitCode ?? ProxyGWSBundleWizardController.ErrorInstallUserExit;

                IWizardPresenter CreatePage(WizardPages page)
                {
                    switch (page)
                    {
                        case WizardPages.Welcome: return new WelcomePagePresenter(this);
                        case WizardPages.InstallationMode: return new InstallationModePagePresenter(Model);
                        case WizardPages.Database: return new DatabasePagePresenter(container, Model);
                        default: return new ReadyToInstallPagePresenter(Model, PlanPackages);
                    }
                }
            }
        }
    }
}
