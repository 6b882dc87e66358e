/*
 * Presenters for the four wizard pages. Each gives a title, a description and a view, a Validate
 * run on Next, and a SaveState that writes its choices into the shared model. The mode page also
 * switches the database page on or off. The database page copies its fields to and from the
 * model's SqlAdmin settings and probes for an existing farm, and the last page lists the engine's
 * plan for the chosen mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using ProxyDbHelper;
using WixToolset.BootstrapperApplicationApi;

namespace ProxyInstallerWizardUI
{
    /// <summary>First page; Next stops with the pending-reboot failure while the engine reports a restart is due.</summary>
    public class WelcomePagePresenter : IWizardPresenter
    {
        private readonly IBootstrapperWrapper bootstrapper;

        public WelcomePagePresenter(IBootstrapperWrapper Bootstrapper)
        {
            bootstrapper = Bootstrapper;
            var view = new WizardPageView();
            view.AddRow(null, new Label { AutoSize = true, Text = "This wizard installs the gateway, the web console, the identity manager and their database.\n\nClick Next to continue." });
            View = view;
        }

        public string PageName => "Welcome to " + BrandInfoManaged.Resource1.ProductName + " Setup";
        public string PageDescription => "";
        public IWizardPageView View { get; }

        public Task Validate()
        {
            // Only a RebootPending variable that exists and equals "1" raises
            // PendingRebootException.
            if (bootstrapper.Engine.ContainsVariable("RebootPending") && bootstrapper.Engine.GetVariableString("RebootPending") == "1")
                throw new PendingRebootException();
            return Task.CompletedTask;
        }

        public Task SaveState() => Task.CompletedTask;
    }

    public class InstallationModePagePresenter : IWizardPresenter
    {
        private readonly ProxyGWSBundleWizardStateModel model;
        private readonly ComboBox modes = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };

        public InstallationModePagePresenter(ProxyGWSBundleWizardStateModel Model)
        {
            model = Model;
            // The items are the boxed enum values, so setting SelectedItem to the model's value
            // selects the equal item, and SaveState can cast the selection straight back.
            modes.Items.AddRange(Enum.GetValues(typeof(InstallationModeEnum)).Cast<object>().ToArray());
            modes.SelectedItem = model.InstallationMode;
            var view = new WizardPageView();
            view.AddRow("Installation type:", modes);
            View = view;
        }

        public string PageName => "Installation Type";
        public string PageDescription => "Choose what this run installs or changes.";
        public IWizardPageView View { get; }

        public Task Validate() => Task.CompletedTask;

        /// <summary>Removal needs no database, so the database page is skipped.</summary>
        public Task SaveState()
        {
            model.InstallationMode = (InstallationModeEnum)modes.SelectedItem;
            // The controller skips a page marked false here, so in Remove mode Next goes from this
            // page straight to the last one.
            model.wizardPageEnabled[WizardPages.Database] = model.InstallationMode != InstallationModeEnum.Remove;
            return Task.CompletedTask;
        }
    }

    /// <summary>SQL Server and database of the farm; Next reads an existing farm's settings into the model.</summary>
    public class DatabasePagePresenter : IWizardPresenter
    {
        private readonly IWizardView wizard;
        private readonly IGWSystemInstallationModel model;
        private readonly TextBox server, user, password, database;
        private readonly ComboBox authentication = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly Label farm = new Label { AutoSize = true };

        public DatabasePagePresenter(IWizardView Wizard, IGWSystemInstallationModel Model)
        {
            wizard = Wizard;
            model = Model;
            var view = new WizardPageView();
            server = view.AddRow("SQL Server:", new TextBox(), PickerButton(true));
            authentication.Items.AddRange(new object[] { SqlAuthenticationType.Windows, SqlAuthenticationType.Sql });
            view.AddRow("Authentication:", authentication);
            user = view.AddRow("User name:", new TextBox());
            password = view.AddRow("Password:", new TextBox { UseSystemPasswordChar = true });
            database = view.AddRow("Database:", new TextBox(), PickerButton(false));
            view.AddRow(null, farm);
            // User name and password can be edited only for SQL authentication. The handler is
            // attached before Load, so the initial selection sets their state too.
            authentication.SelectedIndexChanged += (s, e) => user.Enabled = password.Enabled = (SqlAuthenticationType)authentication.SelectedItem == SqlAuthenticationType.Sql;
            View = view;
            Load();
        }

        public string PageName => "Database";
        public string PageDescription => "Select the SQL Server and the farm database. An existing farm database is joined, a new name creates a farm.";
        public IWizardPageView View { get; }

        public async Task Validate()
        {
            // Apply runs first so the check and the farm probe use the values now in the fields.
            Apply();
            if (string.IsNullOrWhiteSpace(model.SqlAdmin.SqlServerAndInstance) || string.IsNullOrWhiteSpace(model.SqlAdmin.SqlDatabaseName))
                throw new Exception("Enter the SQL Server and the database name.");
            // The probe runs on a pool thread, and the await returns to the caller's context
            // before the label text is set.
            FarmDbInfo farmDb = await Task.Run(() => model.PreLoadDbData(false));
            farm.Text = FarmText(farmDb);
        }

        public Task SaveState()
        {
            Apply();
            return Task.CompletedTask;
        }

        private Button PickerButton(bool servers)
        {
            var button = new Button { Text = "Browse...", AutoSize = true };
            button.Click += (s, e) => Pick(servers);
            return button;
        }

        private void Pick(bool servers)
        {
            // Apply runs first so the picker starts from what was typed.
            Apply();
            var picker = new PickerForm();
            // Both pickers close the popup through this same handler.
            EventHandler close = (s, e) => wizard.ClosePopup();
            if (servers)
            {
                var presenter = new SQLServerPickerPresenter(picker, wizard.NotificationView, model);
                presenter.RequestClose += close;
                picker.Text = presenter.PageName;
            }
            else
            {
                var presenter = new SQLDatabasePickerPresenter(picker, wizard.NotificationView, model);
                presenter.RequestClose += close;
                picker.Text = presenter.PageName;
            }
            // Once ShowPopup returns, the picker is disposed and Load refreshes the fields, so a
            // server or database the picker wrote to the model appears on the page.
            wizard.ShowPopup(picker);
            picker.Dispose();
            Load();
        }

        /// <summary>
        /// Copies the model's SqlAdmin values into the fields; Apply does the reverse.
        /// </summary>
        private void Load()
        {
            server.Text = model.SqlAdmin.SqlServerAndInstance;
            authentication.SelectedItem = model.SqlAdmin.authType;
            user.Text = model.SqlAdmin.authUsername;
            password.Text = model.SqlAdmin.authPassword;
            database.Text = model.SqlAdmin.SqlDatabaseName;
        }

        private void Apply()
        {
            // Server and database names are trimmed; user name and password are stored exactly as
            // typed.
            model.SqlAdmin.SqlServerAndInstance = server.Text.Trim();
            model.SqlAdmin.authType = (SqlAuthenticationType)authentication.SelectedItem;
            model.SqlAdmin.authUsername = user.Text;
            model.SqlAdmin.authPassword = password.Text;
            model.SqlAdmin.SqlDatabaseName = database.Text.Trim();
        }

        private string FarmText(FarmDbInfo farmDb) =>
            (farmDb != null && model.FarmDbInstallationMode == FarmDbInstallationModeEnum.Join ? "Existing farm database found: it will be joined." : "A new farm database will be created.")
            + "\n" + model.SqlVersionDescription;
    }

    /// <summary>Last page: shows the plan the engine made with the model's choices for each package.</summary>
    public class ReadyToInstallPagePresenter : IWizardPresenter
    {
        public ReadyToInstallPagePresenter(IGWSystemInstallationModel Model, Func<IList<KeyValuePair<string, RequestState>>> Plan)
        {
            var view = new WizardPageView();
            var list = view.AddRow(null, new ListBox { Height = 300, IntegralHeight = false, ItemHeight = Control.DefaultFont.Height + 4 });
            // Plan() runs here, so the engine plans again each time the controller creates this
            // page. Each row reads as the package description, a colon and the package's planned
            // state.
            foreach (var package in Plan())
                list.Items.Add(Model.GetBestPackageDescription(package.Key) + ": " + package.Value);
            View = view;
            // Remove mode names no database; otherwise the text gives the database, the server and
            // whether the farm is joined or created.
            PageDescription = Model.InstallationMode == InstallationModeEnum.Remove
                ? "Click Remove to remove the product."
                : string.Format("Farm database {0} on {1} ({2}). Click Install to start.", Model.SqlAdmin.SqlDatabaseName, Model.SqlAdmin.SqlServerAndInstance,
                    Model.FarmDbInstallationMode == FarmDbInstallationModeEnum.Join ? "join" : "create");
        }

        public string PageName => "Ready to Install";
        public string PageDescription { get; }
        public IWizardPageView View { get; }

        public Task Validate() => Task.CompletedTask;

        public Task SaveState() => Task.CompletedTask;
    }
}
