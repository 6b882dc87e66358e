/*
 * Steps through the model's wizardPageOrder in both directions, skipping entries that
 * wizardPageEnabled marks false, and gets a fresh presenter for each shown page from the
 * createPage callback. Close requests carry either the restart flag or an exit code. Once
 * OnWizardFailure has recorded an exception, cancelling closes with the failure code without
 * asking.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ProxyInstallerWizardUI
{
    /// <summary>
    /// Walks the model's page order, skipping pages the model disables. Next on the last page
    /// asks to close with success; Cancel asks first, and after a failure closes with its code.
    /// </summary>
    public class ProxyGWSBundleWizardController : WizardController
    {
        /// <summary>
        /// Windows Installer's user-exit and install-failure codes, used as the bundle's exit
        /// codes.
        /// </summary>
        public const int ErrorInstallUserExit = 1602;
        public const int ErrorInstallFailure = 1603;

        private readonly ProxyGWSBundleWizardStateModel stateModel;
        private readonly Func<WizardPages, IWizardPresenter> createPage;
        /// <summary>
        /// -1 before the first page, so the first forward step lands on index 0.
        /// </summary>
        private int pageIndex = -1;

        public ProxyGWSBundleWizardController(IWizardView WizardContainer, ProxyGWSBundleWizardStateModel Model, Func<WizardPages, IWizardPresenter> CreatePage)
            : base(WizardContainer)
        {
            model = stateModel = Model;
            createPage = CreatePage;
        }

        public WizardPages? CurrentPage => pageIndex < 0 ? (WizardPages?)null : stateModel.wizardPageOrder[pageIndex];

        public override async Task OnMoveForward()
        {
            int next = FindEnabledPage(pageIndex, 1);
            if (next < 0)
                NotifyControllerRequestClose(stateModel.RestartRequired == RestartMode.Required);
            else
                ShowPage(next);
        }

        public override async Task OnMoveBackwards()
        {
            int previous = FindEnabledPage(pageIndex, -1);
            if (previous >= 0)
                ShowPage(previous);
        }

        public override async Task OnWizardRequestCancel()
        {
            if (stateModel.InstallationException == null &&
                wizardContainer.NotificationView.UserPrompt("Do you want to cancel the installation?", "Cancel", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                // Answering No keeps the wizard open and clears WizardWasCanceled.
                stateModel.WizardWasCanceled = false;
                return;
            }
            NotifyControllerRequestClose(false, stateModel.InstallationException == null ? ErrorInstallUserExit : ErrorInstallFailure);
        }

        public override void OnWizardFailure(Exception FailureException)
        {
            stateModel.InstallationException = FailureException;
            wizardContainer.BackEnabled = false;
            wizardContainer.NextEnabled = false;
            // With Back and Next off, Cancel is the only way on, and it closes with 1603 without a
            // prompt.
            wizardContainer.CancelIsClose = true;
        }

        private int FindEnabledPage(int from, int step)
        {
            // Example: the order is Welcome, InstallationMode, Database, ReadyToInstall, with
            // Database disabled. From 1 with step 1, index 2 is skipped and 3 is returned. From 3
            // with step -1, index 1 is returned. From 3 with step 1 the loop ends and -1 comes
            // back.
            for (int i = from + step; i >= 0 && i < stateModel.wizardPageOrder.Count; i += step)
            {
                if (!stateModel.wizardPageEnabled.TryGetValue(stateModel.wizardPageOrder[i], out bool enabled) || enabled)
                    return i;
            }
            return -1;
        }

        private void ShowPage(int index)
        {
            pageIndex = index;
            // A new presenter each time means the page re-reads the model, so the last page plans
            // again after earlier choices change.
            currentPresenter = createPage(stateModel.wizardPageOrder[index]);
            wizardContainer.ShowWizardPage(currentPresenter.PageName, currentPresenter.PageDescription, currentPresenter.View);
            wizardContainer.BackEnabled = FindEnabledPage(index, -1) >= 0;
            wizardContainer.NextEnabled = true;
            // The last enabled page shows Install or Remove in place of Next.
            wizardContainer.NextButtonType = FindEnabledPage(index, 1) >= 0 ? NextButtonLabels.Next
                : stateModel.InstallationMode == InstallationModeEnum.Remove ? NextButtonLabels.Remove : NextButtonLabels.Install;
        }
    }
}
