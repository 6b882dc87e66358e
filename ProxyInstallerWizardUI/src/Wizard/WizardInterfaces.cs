using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using ProxyDbHelper;
using WixToolset.BootstrapperApplicationApi;

namespace ProxyInstallerWizardUI
{
    public interface IView
    {
        IntPtr WindowHandle { get; }
    }

    /// <summary>Errors, prompts, busy state and the accept button of the window that holds the wizard.</summary>
    public interface INotificationView
    {
        void SetAcceptButton(Button acceptButton);
        void ShowError(Exception Exc);
        void ShowError(string ErrorMessage, params object[] Args);
        int ShowError(MessageBoxButtons MBButtons, MessageBoxIcon MBIcons, string ErrorMessage, params object[] Args);
        void ShowBusyMessage(string MessageFmt, params object[] Args);
        void HideBusyMessage();
        DialogResult UserPrompt(string Message, string Caption, MessageBoxButtons MBButtons, MessageBoxIcon MBIcon);
    }

    public interface IWizardView : IView
    {
        INotificationView NotificationView { get; }
        bool BackEnabled { set; }
        bool NextEnabled { set; }
        bool CancelIsClose { set; }
        NextButtonLabels NextButtonType { set; }
        event EventHandler RequestBack;
        event EventHandler RequestCancel;
        event EventHandler RequestNext;
        void ShowWizardPage(string Title, string Description, IWizardPageView WizardPage);
        void ShowPopup(IWizardPopupView WizardPopup);
        void ClosePopup();
    }

    /// <summary>NativeUIObject is the page's UserControl.</summary>
    public interface IWizardPageView
    {
        object NativeUIObject { get; }
        void ResetDefaultFocus();
    }

    /// <summary>NativeUIObject is the popup's Form.</summary>
    public interface IWizardPopupView
    {
        object NativeUIObject { get; }
    }

    public interface IWizardPresenter
    {
        string PageName { get; }
        string PageDescription { get; }
        IWizardPageView View { get; }
        Task Validate();
        Task SaveState();
    }

    public interface IWizardModel
    {
        bool WizardWasCanceled { get; set; }
        Exception InstallationException { get; set; }
    }

    /// <summary>The installer engine as the model sees it: the bootstrapper application's engine and command line.</summary>
    public interface IBootstrapperWrapper
    {
        IEngine Engine { get; }
        IBootstrapperCommand Command { get; }
    }

    public interface IGWSystemInstallationModel
    {
        InstallationModeEnum InstallationMode { get; set; }
        FarmDbInstallationModeEnum FarmDbInstallationMode { get; set; }
        SqlConnectionParameters SqlAdmin { get; set; }
        string SqlVersionDescription { get; set; }
        FarmDbInfo PreLoadDbData(bool bForceTouchDatabase);
        string GetBestPackageDescription(string PackageId);
        void ProcessPackagePlan(string PackageId, ref RequestState PlannedState);
    }

    public enum NextButtonLabels { Next, Install, Remove }

    public enum InstallationModeEnum { NewQuick, NewDatabaseOnly, ContinueInstallation, ModifyExistingInstallation, Remove }

    public enum FarmDbInstallationModeEnum { Create, Join }

    /// <summary>Stored in the farm database as the integer gateway setting OnDemandAppsMode.</summary>
    public enum OnDemandApplicationAccessType { useWindowsSetting }

    /// <summary>What the user asked for one product package on this machine; None leaves the detected state.</summary>
    public enum UserRequestState { None, Install, Upgrade, Remove, LeaveAlone }

    public enum RestartMode { None, Required }

    public enum WizardPages { Welcome, InstallationMode, Database, ReadyToInstall }

    public class PackageInfo
    {
        public string Description { get; set; }
    }

    public class LocallyInstalledProxyPackageInfo
    {
    }
}

namespace ProxyInstallerSharedLib
{
    using System.Collections.Generic;

    /// <summary>A popup list to pick one item from (SQL Servers, databases), filled in the background.</summary>
    public interface IPickerView
    {
        string StartupMessage { set; }
        bool UIBusy { set; }
        List<string> ItemList { set; }
        string SelectedItem { get; }
        event EventHandler RequestCancel;
        event EventHandler RequestSelectionComplete;
        void ShowErrorMessage(string Message);
    }
}
