/*
 * Tests for the wizard controller's page navigation, validation failures and cancel prompt, and
 * for how the bundle application plans its packages. StubWizardView records the titles shown, the
 * errors shown and the button states, and it raises Back, Next and Cancel on request.
 * StubPresenter appends each Validate and SaveState call to a list shared with the test, so the
 * test can check the order of calls. TestBootstrapper wraps one StandInEngine, which serves as
 * both engine and command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using ProxyInstallerWizardUI;
using WixToolset.BootstrapperApplicationApi;
using Xunit;

namespace ProxyInstallerWizardUI.Tests
{
    internal class StubWizardView : IWizardView, INotificationView
    {
        public List<string> Titles = new List<string>();
        public List<string> Errors = new List<string>();
        public bool Back, Next, CancelClose;
        public NextButtonLabels NextType;
        /// <summary>
        /// Every cancel prompt is answered with this value, Yes unless a test changes it.
        /// </summary>
        public DialogResult PromptAnswer = DialogResult.Yes;

        public IntPtr WindowHandle => IntPtr.Zero;
        public INotificationView NotificationView => this;
        public bool BackEnabled { set => Back = value; }
        public bool NextEnabled { set => Next = value; }
        public bool CancelIsClose { set => CancelClose = value; }
        public NextButtonLabels NextButtonType { set => NextType = value; }
        public event EventHandler RequestBack, RequestCancel, RequestNext;
        /// <summary>
        /// The Click methods need the controller to have subscribed; raising an event with no
        /// handler throws.
        /// </summary>
        public void ClickNext() => RequestNext(this, EventArgs.Empty);
        public void ClickBack() => RequestBack(this, EventArgs.Empty);
        public void ClickCancel() => RequestCancel(this, EventArgs.Empty);
        public void ShowWizardPage(string Title, string Description, IWizardPageView WizardPage) => Titles.Add(Title);
        public void ShowPopup(IWizardPopupView WizardPopup) { }
        public void ClosePopup() { }
        public void SetAcceptButton(Button acceptButton) { }
        public void ShowError(Exception Exc) => Errors.Add(Exc.Message);
        public void ShowError(string ErrorMessage, params object[] Args) => Errors.Add(string.Format(ErrorMessage, Args));
        /// <summary>
        /// This overload always reports result 0 and records nothing.
        /// </summary>
        public int ShowError(MessageBoxButtons MBButtons, MessageBoxIcon MBIcons, string ErrorMessage, params object[] Args) => 0;
        public void ShowBusyMessage(string MessageFmt, params object[] Args) { }
        public void HideBusyMessage() { }
        public DialogResult UserPrompt(string Message, string Caption, MessageBoxButtons MBButtons, MessageBoxIcon MBIcon) => PromptAnswer;
    }

    internal class StubPresenter : IWizardPresenter
    {
        public Exception ValidateError;
        public List<string> Calls;
        public string PageName { get; set; }
        public string PageDescription => "";
        public IWizardPageView View => null;
        /// <summary>
        /// When ValidateError is set, the exception is thrown synchronously from Validate instead
        /// of coming back inside a faulted Task.
        /// </summary>
        public Task Validate() { Calls.Add("Validate " + PageName); return ValidateError == null ? Task.CompletedTask : throw ValidateError; }
        public Task SaveState() { Calls.Add("SaveState " + PageName); return Task.CompletedTask; }
    }

    public class WizardControllerTests
    {
        private readonly StubWizardView view = new StubWizardView();
        private readonly ProxyGWSBundleWizardStateModel model = new ProxyGWSBundleWizardStateModel(new TestBootstrapper());
        private readonly List<string> calls = new List<string>();
        private readonly ProxyGWSBundleWizardController controller;
        private Exception validateError;
        private RequestCloseEventArgs closed;

        public WizardControllerTests()
        {
            // InstallationMode is disabled, so navigation must skip it: Next from Welcome lands on
            // Database.
            model.wizardPageOrder = new List<WizardPages> { WizardPages.Welcome, WizardPages.InstallationMode, WizardPages.Database, WizardPages.ReadyToInstall };
            model.wizardPageEnabled = new Dictionary<WizardPages, bool> { { WizardPages.InstallationMode, false } };
            controller = new ProxyGWSBundleWizardController(view, model,
                page => new StubPresenter { PageName = page.ToString(), Calls = calls, ValidateError = validateError });
            controller.RequestControllerClose += (s, e) => closed = e;
        }

        [Fact]
        public void NextAndBackWalkTheEnabledPagesAndNextOnTheLastClosesWithSuccess()
        {
            controller.Start();
            view.ClickNext();
            view.ClickNext();
            view.ClickBack();
            Assert.Equal(new[] { "Welcome", "Database", "ReadyToInstall", "Database" }, view.Titles);
            // Going Back from ReadyToInstall calls SaveState on the page being left but does not
            // validate it, and going Back from Database is never exercised.
            Assert.Equal(new[] { "Validate Welcome", "SaveState Welcome", "Validate Database", "SaveState Database", "SaveState ReadyToInstall" }, calls);
            Assert.True(view.Back);
            view.ClickNext();
            Assert.Equal(NextButtonLabels.Install, view.NextType);
            view.ClickNext();
            // Next on the last page closes the controller with error code 0 instead of showing
            // another page.
            Assert.Equal(0, closed.ErrorCode);
        }

        [Theory]
        [InlineData("reboot", true, true)]
        [InlineData("silent", false, false)]
        [InlineData("plain", true, false)]
        public void FailedValidationKeepsThePage(string kind, bool errorShown, bool wizardFails)
        {
            controller.Start();
            // Welcome's presenter was built before the error was set, so the first Next passes and
            // only the Database page fails. A pending reboot shows an error and fails the wizard,
            // a silent failure shows nothing and keeps the page, and a plain exception shows its
            // message without failing the wizard.
            validateError = kind == "reboot" ? new PendingRebootException() : kind == "silent" ? new ValidationSilentFailException() : new Exception("bad input");
            view.ClickNext();
            view.ClickNext();
            Assert.Equal(new[] { "Welcome", "Database" }, view.Titles);
            Assert.Equal(errorShown, view.Errors.Count == 1);
            Assert.Equal(wizardFails, view.CancelClose);
            Assert.Equal(wizardFails, model.InstallationException != null);
            if (kind == "reboot")
                Assert.Contains("restart is pending", view.Errors[0]);
        }

        [Theory]
        [InlineData(DialogResult.No, null)]
        [InlineData(DialogResult.Yes, 1602)]
        public void CancelAsksBeforeClosing(DialogResult answer, int? exitCode)
        {
            controller.Start();
            view.PromptAnswer = answer;
            view.ClickCancel();
            // Answering No raises no close event, so closed stays null. Answering Yes closes with
            // 1602 and marks the wizard as canceled.
            Assert.Equal(exitCode, closed?.ErrorCode);
            Assert.Equal(exitCode != null, model.WizardWasCanceled);
        }
    }

    public class BundleApplicationTests
    {
        [Theory]
        [InlineData(LaunchAction.Install, RequestState.Present)]
        [InlineData(LaunchAction.Uninstall, RequestState.None)]
        public void EngineAsksTheModelForEveryPackageOfTheChain(LaunchAction action, RequestState databasePackage)
        {
            // The engine is built from the bundle chain and the launch action. The plan is
            // expected to hold one entry for each package in that chain.
            var application = new ProxyGWSBundleApplication(new StandInEngine(Program.BundleChain, action));
            var plan = application.PlanPackages().ToDictionary(p => p.Key, p => p.Value);
            Assert.Equal(Program.BundleChain.Length, plan.Count);
            Assert.Equal(databasePackage, plan["proxydbinstaller"]);
            // On uninstall the gateway package is planned Absent while the database package gets
            // None and so stays on the machine.
            Assert.Equal(action == LaunchAction.Install ? RequestState.Present : RequestState.Absent, plan["proxygwsinstaller"]);
        }
    }

    internal class TestBootstrapper : IBootstrapperWrapper
    {
        public readonly StandInEngine StandIn;
        /// <summary>
        /// The relation type is passed to the engine, so a test can simulate running as part of an
        /// upgrade.
        /// </summary>
        public TestBootstrapper(RelationType relation = RelationType.None) => StandIn = new StandInEngine(Program.BundleChain, LaunchAction.Install, relation);
        public IEngine Engine => StandIn;
        public IBootstrapperCommand Command => StandIn;
    }
}
