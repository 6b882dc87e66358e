/*
 * Stores the wizard container view and the notification view given to its constructor; the
 * constructor only assigns these two fields and starts no work.
 */
namespace ProxyInstallerWizardUI
{
	/// <summary>
	/// Application Wizard Container Presenter
	/// </summary>
	public class WizardContainerPresenter
	{
		#region Member Variables

		private IWizardView view;
		INotificationView notificationView;
		#endregion

		#region Constructors
		/// <summary>
		/// Constructor
		/// </summary>
		public WizardContainerPresenter(IWizardView View, INotificationView NotificationView, WizardController Controller)
		{
			this.view				= View;
			this.notificationView	= NotificationView;
		}
		#endregion
	}
}
