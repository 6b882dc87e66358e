/*
 * Runs a step-by-step installer wizard by turning the view's Back, Next and Cancel events into
 * asynchronous moves between steps. Moving forward validates and saves the current presenter, then
 * calls the overridable OnMoveForward. Moving back saves without validating and calls
 * OnMoveBackwards. Exception types pick the outcome: FailInstallException reports its inner
 * exception through OnWizardFailure, ValidationSilentFailException stops quietly, and any other
 * exception is logged and shown. The base class leaves currentPresenter and model null, and
 * derived classes supply the steps and raise RequestControllerClose.
 */
using System;
using System.Threading.Tasks;
using Proxy.Log;

namespace ProxyInstallerWizardUI
{
	public class FailInstallException : Exception
	{
		/// <summary>
		/// Keeps the real error as InnerException, which the handlers log, show and pass to
		/// OnWizardFailure.
		/// </summary>
		public FailInstallException(Exception RealException) : base("Validate fail", RealException)
		{
		}

		/// <summary>
		/// Wraps the text in a new inner exception so that both constructors give handlers an
		/// InnerException to read.
		/// </summary>
		public FailInstallException(string Message) : base("Validate fail", new Exception(Message))
		{
		}
	}
	/// <summary>
	/// Caught in MoveForward to stay on the current step with no message, log entry or failure
	/// callback.
	/// </summary>
	public class ValidationSilentFailException : Exception
	{
		public ValidationSilentFailException()
		{
		}
	}
	/// <summary>
	/// Carries the pending-reboot resource text, so it follows the same FailInstallException path
	/// as any other install failure.
	/// </summary>
	public class PendingRebootException : FailInstallException
	{
		public PendingRebootException() : base(Properties.Resources.ErrorPendingReboot)
		{
		}
	}
	public class RequestCloseEventArgs
	{
		public RequestCloseEventArgs(bool ShouldRebootParam, int ErrorCodeParam)
		{
			ShouldReboot = ShouldRebootParam;
			ErrorCode = ErrorCodeParam;
		}
		public bool ShouldReboot { get; set; }
		public int ErrorCode { get; set; }
	}
	public class WizardController
	{
		protected IWizardView wizardContainer;
		protected WizardModel model;
		protected IWizardPresenter currentPresenter;
		public WizardController(IWizardView WizardContainer)
		{
			currentPresenter = null;
			model = null;
			wizardContainer = WizardContainer;
			wizardContainer.RequestBack += new EventHandler(WizardContainer_RequestBack);
			wizardContainer.RequestNext += new EventHandler(WizardContainer_RequestNext);
			wizardContainer.RequestCancel += new EventHandler(WizardContainer_RequestCancel);
		}

		public event EventHandler<RequestCloseEventArgs> RequestControllerClose;

		public void Start()
		{
			this.MoveForward();
		}

		public void Cancel()
		{
			this.WizardContainer_RequestCancel(this, new EventArgs());
		}

		/// <summary>
		/// This is async void, so callers cannot await it. Every exception is caught here, and the
		/// finally block always hides the busy message.
		/// </summary>
		protected async void MoveForward()
		{
			try
			{
				if (null != currentPresenter)
				{
					try
					{
						wizardContainer.NotificationView.ShowBusyMessage("");
						// Validation has its own try so a failed check keeps the current step.
						// Only FailInstallException calls OnWizardFailure; other errors are shown,
						// and the step can be retried.
						await currentPresenter.Validate();
					}
					catch (FailInstallException ex)
					{
						LogManager.PrxLog.WriteException(ex.InnerException);
						wizardContainer.NotificationView.ShowError("The installation was interrupted due to an error: {0}", ex.InnerException.Message);
						OnWizardFailure(ex.InnerException);
						return;
					}
					catch (ValidationSilentFailException)
					{
						return;
					}
					catch (Exception ex2)
					{
						LogManager.PrxLog.WriteException(ex2);
						wizardContainer.NotificationView.ShowError("{0}", ex2.Message);
						return;
					}
					finally
					{
						wizardContainer.NotificationView.HideBusyMessage();
					}
					// The inner finally has just hidden the busy message, so it is shown again for
					// the save. A SaveState exception falls through to the outer catches.
					wizardContainer.NotificationView.ShowBusyMessage("");
					await currentPresenter.SaveState();
				}
				LogManager.PrxLog.WriteInfo("MoveForward, calling OnMoveForward");
				Task moveForwardTask = OnMoveForward();
				await moveForwardTask;
				if (moveForwardTask.IsFaulted)
				{
					throw moveForwardTask.Exception.InnerException;
				}
				LogManager.PrxLog.WriteInfo("MoveForward, OnMoveForward done");
			}
			catch (OperationCanceledException)
			{
				LogManager.PrxLog.WriteError("MoveForward, got OperationCanceledException");
			}
			catch (FailInstallException ex3)
			{
				LogManager.PrxLog.WriteError("MoveForward, got FailInstallException");
				LogManager.PrxLog.WriteException(ex3);
				LogManager.PrxLog.WriteError("MoveForward, calling OnWizardFailure");
				// Passes the unwrapped cause, matching the validation path, so OnWizardFailure
				// never receives the FailInstallException wrapper.
				OnWizardFailure(ex3.InnerException);
				LogManager.PrxLog.WriteError("MoveForward, returning");
			}
			catch (Exception ex4)
			{
				LogManager.PrxLog.WriteError("MoveForward, got Exception: {0}", ex4.Message);
				LogManager.PrxLog.WriteException(ex4);
				OnWizardFailure(ex4);
			}
			finally
			{
				wizardContainer.NotificationView.HideBusyMessage();
			}
		}

		/// <summary>
		/// Saves the current state without validating it, so the user can always go back from a
		/// half-filled step.
		/// </summary>
		protected async void MoveBackwards()
		{
			try
			{
				wizardContainer.NotificationView.ShowBusyMessage("Loading");
				if (null != currentPresenter)
				{
					await currentPresenter.SaveState();
				}
				await OnMoveBackwards();
			}
			catch (OperationCanceledException)
			{
				LogManager.PrxLog.WriteError("MoveForward, got OperationCanceledException");
			}
			catch (Exception ex)
			{
				LogManager.PrxLog.WriteException(ex);
				wizardContainer.NotificationView.ShowError(ex);
				OnWizardFailure(ex);
			}
			finally
			{
				wizardContainer.NotificationView.HideBusyMessage();
			}
		}

		public virtual void OnWizardFailure(Exception FailureException)
		{
		}

		public virtual async Task OnMoveForward()
		{
		}

		public virtual async Task OnMoveBackwards()
		{
		}

		/// <summary>
		/// By default this runs an empty delegate through the task factory and completes with no
		/// other effect.
		/// </summary>
		public virtual async Task OnWizardRequestCancel()
		{
			await Task.Factory.StartNew(delegate ()
			{
			});
		}

		private async void WizardContainer_RequestCancel(object sender, EventArgs e)
		{
			try
			{
				// The flag is set before the override runs, so cancel logic can read it from the
				// model.
				model.WizardWasCanceled = true;
				await OnWizardRequestCancel();
			}
			catch (Exception ex)
			{
				LogManager.PrxLog.WriteException(ex);
				wizardContainer.NotificationView.ShowError(ex);
				OnWizardFailure(ex);
			}
		}

		private void WizardContainer_RequestNext(object sender, EventArgs e)
		{
			LogManager.PrxLog.WriteError("RequestNext, calling MoveForward");
			this.MoveForward();
			LogManager.PrxLog.WriteError("RequestNext, returning");
		}

		private void WizardContainer_RequestBack(object sender, EventArgs e)
		{
			this.MoveBackwards();
		}

		/// <summary>
		/// With the default arguments, listeners receive no reboot request and error code 0.
		/// </summary>
		protected void NotifyControllerRequestClose(bool ShouldReboot = false, int ErrorCode = 0)
		{
			if (this.RequestControllerClose != null)
			{
				this.RequestControllerClose(this, new RequestCloseEventArgs(ShouldReboot, ErrorCode));
			}
		}
	}
	/// <summary>
	/// Holds wizard-wide state: whether the user canceled and any exception recorded during
	/// installation.
	/// </summary>
	public class WizardModel : IWizardModel
	{
		public WizardModel()
		{
			this.WizardWasCanceled = false;
		}

		public bool WizardWasCanceled { get; set; }

		public Exception InstallationException { get; set; }
	}
}
