using ProxyDbHelper;
using ProxyInstallerSharedLib;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ProxyInstallerWizardUI
{
	/// <summary>
	/// SQL Servers Picker Presenter
	/// </summary>
	public class SQLServerPickerPresenter
	{
		#region Member Variables

		private Task							loadTask;		// This is the task used to lookup the servers in the background
		private CancellationTokenSource         loadTaskCancelTokenSource; // Cancel source for the task (if needed)

		private IGWSystemInstallationModel model;   // Provides the link to the SQL Server settings
		private IPickerView view;
		#endregion

		#region Class Events

		/// <summary>
		/// Event that occurs when we request the wizard close
		/// </summary>
		public event EventHandler RequestClose;

		#endregion

		#region Constructors
		/// <summary>
		/// Constructor
		/// </summary>
		public SQLServerPickerPresenter(IPickerView View, INotificationView NotificationView, IGWSystemInstallationModel Model)
		{
			this.model				= Model;

			this.view				= View;

			this.view.StartupMessage = "Searching for SQL Servers ... please wait ...";
			this.view.RequestCancel += View_RequestCancel;
			this.view.RequestSelectionComplete += View_RequestSelectionComplete;

			ServerList              = new List<string>();

			// The search begins in the constructor, before any caller can attach to RequestClose.
			StartLoadServers();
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
				return "SQL Server Picker";
			}
		}

		#endregion

		#region Private Implementation

		void View_RequestSelectionComplete(object sender, EventArgs e)
		{
			// This choice becomes the server the database page searches and names itself after.
			model.SqlAdmin.SqlServerAndInstance = view.SelectedItem;

			// Ask to be closed
			NotifyRequestClose();
		}

		void View_RequestCancel(object sender, EventArgs e)
		{
			// Ask to be closed
			NotifyRequestClose();
		}

		private void StartLoadServers()
		{
			this.view.UIBusy = true;

			// Configure backgound worker task
			loadTaskCancelTokenSource = new CancellationTokenSource();
			// The token only blocks a start that has not happened yet; LoadServers ignores it once
			// running.
			loadTask = new Task(() => LoadServers(), loadTaskCancelTokenSource.Token);
			// The continuation always runs, so UIBusy is reset on failure as well. It does not
			// marshal to the UI thread.
			loadTask.ContinueWith((task) =>
			{
				if (task.IsFaulted)
				{
					// All inner exception messages are joined with newlines under one "Exception:
					// " prefix.
					string exceptionList = "Exception: ";

					if (task.Exception != null)
						foreach (Exception ex in task.Exception.InnerExceptions)
						{
							exceptionList += ex.Message + "\n";
						}
					else
						exceptionList += "<unknown>";

					this.view.ShowErrorMessage(exceptionList);
				}
				else
				{
					// Reached only when no fault occurred, so a failed search never replaces the
					// list.
					this.view.ItemList = ServerList;
				}

				this.view.UIBusy = false;
			});

			// Start the async task
			loadTask.Start();
		}

		private void LoadServers()
		{
			//
			// Find all available SQL Servers
			//
			ServerList = Util.FindAvailableSQLServers(false);
		}

		private void NotifyRequestClose()
		{
			// A local copy guards against the event being cleared between the null check and the
			// call.
			EventHandler handler = this.RequestClose;
			if (handler != null)
			{
				handler(this, new EventArgs());
			}
		}

		private List<string>	ServerList		{ get; set; }
		#endregion
	}
}
