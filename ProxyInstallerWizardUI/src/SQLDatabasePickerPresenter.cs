using ProxyDbHelper;
using ProxyInstallerSharedLib;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ProxyInstallerWizardUI
{
	/// <summary>
	/// SQL Database Picker Presenter
	/// </summary>
	public class SQLDatabasePickerPresenter
	{
		#region Member Variables

		private Task                            loadTask;           // This is the task used to lookup the databases in the background
		private CancellationTokenSource         loadTaskCancelTokenSource;      // Cancel source for the task (if needed)
		private IGWSystemInstallationModel      model;  // Provides the link to the SQL Server settings
		private IPickerView                     view;
		#endregion

		#region Class Events

		/// <summary>
		/// Event that occurs when we request the view close
		/// </summary>
		public event EventHandler RequestClose;

		#endregion

		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		public SQLDatabasePickerPresenter(IPickerView View, INotificationView NotificationView, IGWSystemInstallationModel Model)
		{
			this.model				= Model;
			this.view				= View;

			view.StartupMessage = "Searching for databases ... please wait ...";
			view.RequestCancel += View_RequestCancel;
			view.RequestSelectionComplete += View_RequestSelectionComplete;

			ServerList              = new List<string>();

			// Loading starts at construction, so the view must already be wired up and
			// model.SqlAdmin must be set.
			StartLoad();
		}
		#endregion

		#region Presenter Implementation
		/// <summary>
		/// Page description
		/// </summary>
		public string PageDescription
		{
			get { return ""; }
		}

		/// <summary>
		/// Page name
		/// </summary>
		public string PageName
		{
			get
			{
				// Shows the server picked on the previous page, so it reads from the same settings
				// object.
				return string.Format("SQL Database Picker ({0})", model.SqlAdmin.SqlServerAndInstance);
			}
		}

		#endregion

		#region Private Implementation

		void View_RequestSelectionComplete(object sender, EventArgs e)
		{
			// The database name is stored as picked; an empty or null selection goes straight into
			// the settings.
			model.SqlAdmin.SqlDatabaseName = view.SelectedItem;

			// Ask to be closed
			NotifyRequestClose();
		}

		void View_RequestCancel(object sender, EventArgs e)
		{
			// Ask to be closed
			NotifyRequestClose();
		}

		private void StartLoad()
		{
			view.UIBusy = true;

			// Configure backgound worker task
			loadTaskCancelTokenSource  =new CancellationTokenSource();
			// The token only stops the task if cancelled before it starts; Load itself never
			// checks it, and nothing here cancels it.
			loadTask							= new Task(() => Load(), loadTaskCancelTokenSource.Token);
			// The continuation runs whether the task faults or not, so UIBusy is always cleared.
			// It is scheduled on the default scheduler, not the UI thread.
			loadTask.ContinueWith((task) =>
			{
				if (task.IsFaulted)
				{
					// Each inner exception message goes on its own line after a single "Exception:
					// " prefix.
					string exceptionList = "Exception: ";

					if (task.Exception != null)
						foreach (Exception ex in task.Exception.InnerExceptions)
						{
							exceptionList += ex.Message + "\n";
						}
					else
						exceptionList += "<unknown>";

					view.ShowErrorMessage(exceptionList);
				}
				else
				{
					// Runs only on success, so a fault leaves the view's list as it was.
					view.ItemList = ServerList;
				}

				view.UIBusy = false;
			});

			// Start the async task
			loadTask.Start();
		}

		private void Load()
		{
			//
			// Find all databases on the SQL Server
			//
			ServerList = Util.FindAvailableDatabases(model.SqlAdmin);
		}

		private void NotifyRequestClose()
		{
			// Copying the delegate first keeps a handler removed on another thread from causing a
			// null call.
			EventHandler handler = RequestClose;
			if (handler != null)
			{
				handler(this, new EventArgs());
			}
		}

		private List<string>	ServerList		{ get; set; }
		#endregion
	}
}
