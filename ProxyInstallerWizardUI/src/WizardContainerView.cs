/*
 * A WinForms control that frames each wizard step with a header (bold title, description and
 * banner image), a panel holding the current page, a marquee status strip, and Back, Next and
 * Cancel buttons. Button clicks are raised as RequestBack, RequestNext and RequestCancel events.
 * Callers set BackEnabled and NextEnabled, and the values are kept in fields so SetBusy can
 * disable both buttons and later restore them. UpdateAcceptButton picks the button that Enter
 * triggers and hands it to the outer notification view passed to the constructor. Busy messages,
 * popups and the window handle go through Invoke, so these can be called off the UI thread.
 */
using ProxyInstallerWizardUI.Properties;
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace ProxyInstallerWizardUI
{
	/// <summary>
	/// Hosts the header, the current page, the busy strip and the Back, Next and Cancel buttons.
	/// Busy state is handled here. Errors, prompts and accept buttons go to the outer notification
	/// view.
	/// </summary>
	public class WizardContainerView : UserControl, IWizardView, IView, INotificationView
	{
		/// <summary>
		/// Set once in the constructor; it receives every non-null accept button and every error
		/// and prompt call.
		/// </summary>
		private INotificationView topLevelNotificationView;

		/// <summary>
		/// The form last passed to ShowPopup, which ClosePopup closes.
		/// </summary>
		private Form currentPopup;

		/// <summary>
		/// True from SetBusy(true) until SetBusy(false); it makes the disable and restore steps run
		/// once per change.
		/// </summary>
		private bool isBusy;

		/// <summary>
		/// Last value given to NextEnabled; it stays valid while busy state has the real button
		/// disabled, and UpdateAcceptButton reads it.
		/// </summary>
		private bool nextEnabled;

		/// <summary>
		/// Last value given to BackEnabled, kept for the same reason as nextEnabled.
		/// </summary>
		private bool backEnabled;

		private IContainer components;

		private Label pageTitle;

		private Label pageDescription;

		private TableLayoutPanel tableLayoutPanel1;

		private Panel panel1;

		private Panel wizardPagePanel;

		private PictureBox pictureBox1;

		private Label label1;

		private Panel panel2;

		private Button cancelButton;

		private Button nextButton;

		private Button backButton;

		private Panel statusPanel;

		private Label statusDisplay;

		private ProgressBar statusProgressDisplay;

		/// <summary>
		/// Returns this control, so busy messages change its own buttons while errors still reach
		/// the outer view.
		/// </summary>
		public INotificationView NotificationView
		{
			get
			{
				return this;
			}
		}

		public IntPtr WindowHandle
		{
			get
			{
				return this.GetWindowHandle();
			}
		}

		public WizardContainerView(INotificationView NotificationView)
		{
			this.topLevelNotificationView = NotificationView;
			this.currentPopup = null;
			this.InitializeComponent();
			// Replaces whatever the designer left in the picture box with the banner resource and
			// repaints it at once.
			this.pictureBox1.Image = BrandInfoManaged.Resource1.DialogBanner;
			this.pictureBox1.Refresh();
			// Clears the designer placeholder texts. The status strip stays hidden until a busy
			// message is shown.
			this.pageDescription.Text = "";
			this.pageTitle.Text = "";
			this.statusPanel.Visible = false;
			this.statusDisplay.Text = "";
			// Runtime labels come from resources, overriding the designer's literal "Back" and
			// "Next".
			this.backButton.Text = Resources.BackButtonLabel;
			this.nextButton.Text = Resources.NextButtonLabel;
			this.backButton.Click += new EventHandler(this.BackButton_Click);
			this.nextButton.Click += new EventHandler(this.NextButton_Click);
			this.cancelButton.Click += new EventHandler(this.CancelButton_Click);
		}

		private void NextButton_Click(object sender, EventArgs e)
		{
			this.NotifyRequestNext();
		}

		private void CancelButton_Click(object sender, EventArgs e)
		{
			// Stays disabled so repeated clicks send no more cancel requests. ShowWizardPage
			// enables it again.
			this.cancelButton.Enabled = false;
			this.NotifyRequestCancel();
		}

		private void BackButton_Click(object sender, EventArgs e)
		{
			this.NotifyRequestBack();
		}

		/// <summary>
		/// Enter goes to Next if enabled, else to Back if enabled, else to Cancel. The choice reads
		/// the stored flags, not the buttons' Enabled state.
		/// </summary>
		private void UpdateAcceptButton(bool setFocus = false)
		{
			// Example: with nextEnabled false and backEnabled true, Back becomes the accept
			// button; with both false, Enter goes to Cancel.
			if (this.nextEnabled && this.nextButton != null)
			{
				this.NotificationView.SetAcceptButton(this.nextButton);
			}
			else if (!this.backEnabled || this.backButton == null)
			{
				this.NotificationView.SetAcceptButton(this.cancelButton);
			}
			else
			{
				this.NotificationView.SetAcceptButton(this.backButton);
			}
			// Skipped while busy, because SetBusy disables the page panel first. If the first
			// control in the page panel is a wizard page, it may then move focus away from Next.
			if (setFocus && this.wizardPagePanel.Enabled)
			{
				if (this.nextEnabled && this.nextButton != null)
				{
					// Next gets focus first; the page found below can then move focus to its own
					// default control.
					this.nextButton.Select();
				}
				// GetNextControl(null, true) returns the first control in tab order inside the
				// panel, which after ShowWizardPage is the page just added.
				Control control = this.wizardPagePanel.GetNextControl(null, true);
				if (control != null && typeof(IWizardPageView).IsInstanceOfType(control))
				{
					((IWizardPageView)control).ResetDefaultFocus();
				}
			}
		}

		public bool BackEnabled
		{
			set
			{
				if (this.backButton != null)
				{
					// Kept so that SetBusy(false) can restore the button.
					this.backEnabled = value;
					this.backButton.Enabled = value;
					// Unlike NextEnabled, nothing is stored or recomputed when the button is null.
					this.UpdateAcceptButton(false);
				}
			}
		}

		public bool CancelIsClose
		{
			set
			{
				if (this.cancelButton != null)
				{
					if (!value)
					{
						// False shows the Cancel label; true shows the Close label. Only the text
						// changes, and the click still raises RequestCancel.
						this.cancelButton.Text = Resources.CancelButtonLabel;
						return;
					}
					this.cancelButton.Text = Resources.CloseButtonLabel;
				}
			}
		}

		public bool NextEnabled
		{
			set
			{
				if (this.nextButton != null)
				{
					this.nextEnabled = value;
					this.nextButton.Enabled = value;
				}
				this.UpdateAcceptButton(false);
			}
		}

		/// <summary>
		/// Install and Remove show the elevation shield, and Next removes it. Any other value
		/// leaves the button unchanged.
		/// </summary>
		public NextButtonLabels NextButtonType
		{
			set
			{
				if (this.nextButton != null)
				{
					// Next restores the plain label and removes the shield; Install and Remove set
					// their label and add the shield.
					if (value != NextButtonLabels.Next)
					{
						if (value == NextButtonLabels.Install)
						{
							this.nextButton.Text = Resources.InstallButtonLabel;
							UACShieldSupport.AddShieldToButton(this.nextButton);
							return;
						}
						if (value != NextButtonLabels.Remove)
						{
							return;
						}
						this.nextButton.Text = Resources.RemoveButtonLabel;
						UACShieldSupport.AddShieldToButton(this.nextButton);
						return;
					}
					else
					{
						this.nextButton.Text = Resources.NextButtonLabel;
						UACShieldSupport.RemoveShieldFromButton(this.nextButton);
					}
				}
			}
		}

		/// <summary>
		/// Changes only the text, so the shield state set by NextButtonType is left as it was.
		/// </summary>
		public bool NextIsRemove
		{
			set
			{
				if (this.nextButton != null)
				{
					if (value)
					{
						this.nextButton.Text = Resources.RemoveButtonLabel;
						return;
					}
					this.nextButton.Text = Resources.NextButtonLabel;
				}
			}
		}

		public event EventHandler RequestBack;

		public event EventHandler RequestCancel;

		public event EventHandler RequestNext;

		public void ResetDefaultSelectedButton()
		{
			this.UpdateAcceptButton(true);
		}

		/// <summary>
		/// Runs on the UI thread. The isBusy check makes repeated calls harmless, so Show and Hide
		/// may each be called more than once.
		/// </summary>
		private void SetBusy(bool Busy)
		{
			// A call from another thread re-enters this method on the UI thread and blocks until
			// it finishes.
			if (base.InvokeRequired)
			{
				base.Invoke(new Action(delegate ()
				{
					this.SetBusy(Busy);
				}));
				return;
			}
			if (Busy)
			{
				if (!this.isBusy)
				{
					this.wizardPagePanel.Enabled = false;
					base.UseWaitCursor = true;
					this.isBusy = true;
					// The buttons are disabled directly rather than through the properties, so
					// backEnabled and nextEnabled keep the values to restore.
					this.backButton.Enabled = false;
					this.nextButton.Enabled = false;
					this.UpdateAcceptButton(true);
				}
			}
			else if (this.isBusy)
			{
				this.wizardPagePanel.Enabled = true;
				base.UseWaitCursor = false;
				this.isBusy = false;
				// Restores the states last set through BackEnabled and NextEnabled.
				this.backButton.Enabled = this.backEnabled;
				this.nextButton.Enabled = this.nextEnabled;
				this.UpdateAcceptButton(true);
			}
		}

		/// <summary>
		/// NativeUIObject must be a UserControl. The previous page is removed from the panel but
		/// not disposed here.
		/// </summary>
		public void ShowWizardPage(string Title, string Description, IWizardPageView WizardPage)
		{
			this.cancelButton.Enabled = true;
			// Controls.Clear leaves the new page as the only child of the panel, which lets
			// UpdateAcceptButton find it as the first control.
			UserControl userControl = (UserControl)WizardPage.NativeUIObject;
			this.wizardPagePanel.Controls.Clear();
			this.wizardPagePanel.Controls.Add(userControl);
			userControl.Dock = DockStyle.Fill;
			this.pageTitle.Text = Title;
			this.pageDescription.Text = Description;
			// Runs after the page is added, so that its ResetDefaultFocus acts on the new page.
			this.UpdateAcceptButton(true);
		}

		/// <summary>
		/// Invoke blocks the caller until the modal dialog closes. NativeUIObject must be a Form.
		/// </summary>
		public void ShowPopup(IWizardPopupView WizardPopup)
		{
			// The cast runs on the calling thread, so a wrong type throws there before anything is
			// marshalled.
			Form popup = (Form)WizardPopup.NativeUIObject;
			base.Invoke(new Action(delegate ()
			{
				this.currentPopup = popup;
				this.currentPopup.ShowDialog();
			}));
		}

		public void ClosePopup()
		{
			base.Invoke(new Action(delegate ()
			{
				// Does nothing if ShowPopup has never been called.
				if (this.currentPopup != null)
				{
					this.currentPopup.Close();
				}
			}));
		}

		private void NotifyRequestBack()
		{
			// Handlers run on the thread that raised the click, which is the UI thread.
			if (this.RequestBack != null)
			{
				this.RequestBack(this, new EventArgs());
			}
		}

		private void NotifyRequestCancel()
		{
			if (this.RequestCancel != null)
			{
				this.RequestCancel(this, new EventArgs());
			}
		}

		private void NotifyRequestNext()
		{
			if (this.RequestNext != null)
			{
				this.RequestNext(this, new EventArgs());
			}
		}

		/// <summary>
		/// Null means this control recomputes its own accept button and focus.
		/// </summary>
		public void SetAcceptButton(Button acceptButton)
		{
			// A page passes its own button to make it the Enter target in the outer view.
			if (acceptButton != null)
			{
				this.topLevelNotificationView.SetAcceptButton(acceptButton);
				return;
			}
			this.UpdateAcceptButton(true);
		}

		public void ShowError(Exception Exc)
		{
			this.topLevelNotificationView.ShowError(Exc);
		}

		public void ShowError(string ErrorMessage, params object[] Args)
		{
			this.topLevelNotificationView.ShowError(ErrorMessage, Args);
		}

		public int ShowError(MessageBoxButtons MBButtons, MessageBoxIcon MBIcons, string ErrorMessage, params object[] Args)
		{
			return this.topLevelNotificationView.ShowError(MBButtons, MBIcons, ErrorMessage, Args);
		}

		/// <summary>
		/// Args are applied with string.Format, so braces in MessageFmt must match Args. An empty
		/// format leaves the status text blank.
		/// </summary>
		public void ShowBusyMessage(string MessageFmt, params object[] Args)
		{
			// SetBusy runs first so the page and buttons are disabled before the status text
			// appears.
			this.SetBusy(true);
			// Control.Invoke runs the delegate synchronously, on the UI thread, whether or not the
			// caller is already there.
			this.statusDisplay.Invoke(new MethodInvoker(delegate ()
			{
				this.statusPanel.Visible = true;
				this.statusProgressDisplay.Visible = true;
				// Example: MessageFmt "Step {0} of {1}" with Args 2 and 5 shows "Step 2 of 5"; a
				// placeholder index beyond Args throws FormatException.
				this.statusDisplay.Text = string.Format(MessageFmt, Args);
			}));
		}

		/// <summary>
		/// Shows the same strip and sets the same busy state as the overload above.
		/// </summary>
		public void ShowBusyMessage(Action CancelHandler, string MessageFmt, params object[] Args)
		{
			this.SetBusy(true);
			this.statusDisplay.Invoke(new MethodInvoker(delegate ()
			{
				this.statusPanel.Visible = true;
				this.statusProgressDisplay.Visible = true;
				this.statusDisplay.Text = string.Format(MessageFmt, Args);
			}));
		}

		public void HideBusyMessage()
		{
			// Busy state is cleared first, restoring the stored button states before the strip is
			// hidden and its text emptied.
			this.SetBusy(false);
			this.statusDisplay.Invoke(new MethodInvoker(delegate ()
			{
				this.statusPanel.Visible = false;
				this.statusProgressDisplay.Visible = false;
				this.statusDisplay.Text = "";
			}));
		}

		public DialogResult UserPrompt(string Message, string Caption, MessageBoxButtons MBButtons, MessageBoxIcon MBIcon)
		{
			return this.topLevelNotificationView.UserPrompt(Message, Caption, MBButtons, MBIcon);
		}

		/// <summary>
		/// Handle is read on the owning thread, because reading it may create the window.
		/// </summary>
		private IntPtr GetWindowHandle()
		{
			if (base.InvokeRequired)
			{
				// Invoke returns object, so the handle read on the UI thread is unboxed back to
				// IntPtr.
				return (IntPtr)base.Invoke(new WizardContainerView.GetWindowHandleDelegate(() => this.Handle));
			}
			return this.Handle;
		}

		protected override void Dispose(bool disposing)
		{
			// Managed components are released only on an explicit Dispose, not during
			// finalization.
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout: a one-column table with a 154-pixel header row, a page row taking the
		/// remaining height, a 48-pixel status row and a 77-pixel button row.
		/// </summary>
		private void InitializeComponent()
		{
			this.pageTitle = new Label();
			this.pageDescription = new Label();
			this.tableLayoutPanel1 = new TableLayoutPanel();
			this.panel2 = new Panel();
			this.cancelButton = new Button();
			this.nextButton = new Button();
			this.backButton = new Button();
			this.panel1 = new Panel();
			this.label1 = new Label();
			this.pictureBox1 = new PictureBox();
			this.wizardPagePanel = new Panel();
			this.statusPanel = new Panel();
			this.statusProgressDisplay = new ProgressBar();
			this.statusDisplay = new Label();
			this.tableLayoutPanel1.SuspendLayout();
			this.panel2.SuspendLayout();
			this.panel1.SuspendLayout();
			((ISupportInitialize)this.pictureBox1).BeginInit();
			this.statusPanel.SuspendLayout();
			base.SuspendLayout();
			this.pageTitle.AutoSize = true;
			this.pageTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
			this.pageTitle.Location = new System.Drawing.Point(4, 0);
			this.pageTitle.Margin = new Padding(4, 0, 4, 0);
			this.pageTitle.Name = "pageTitle";
			this.pageTitle.Size = new System.Drawing.Size(183, 20);
			this.pageTitle.TabIndex = 0;
			this.pageTitle.Text = "<wizard page name>";
			this.pageDescription.Location = new System.Drawing.Point(4, 40);
			this.pageDescription.Margin = new Padding(4, 0, 4, 0);
			this.pageDescription.Name = "pageDescription";
			this.pageDescription.Size = new System.Drawing.Size(510, 89);
			this.pageDescription.TabIndex = 1;
			this.pageDescription.Text = "<wizard page description>";
			this.tableLayoutPanel1.ColumnCount = 1;
			this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
			this.tableLayoutPanel1.Controls.Add(this.panel2, 0, 3);
			this.tableLayoutPanel1.Controls.Add(this.panel1, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.wizardPagePanel, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.statusPanel, 0, 2);
			this.tableLayoutPanel1.Dock = DockStyle.Fill;
			this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
			this.tableLayoutPanel1.Margin = new Padding(4, 5, 4, 5);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 4;
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 154f));
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 48f));
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 77f));
			this.tableLayoutPanel1.Size = new System.Drawing.Size(813, 1060);
			this.tableLayoutPanel1.TabIndex = 0;
			this.tableLayoutPanel1.TabStop = true;
			this.panel2.Controls.Add(this.cancelButton);
			this.panel2.Controls.Add(this.nextButton);
			this.panel2.Controls.Add(this.backButton);
			this.panel2.Dock = DockStyle.Fill;
			this.panel2.Location = new System.Drawing.Point(4, 988);
			this.panel2.Margin = new Padding(4, 5, 4, 5);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(805, 67);
			this.panel2.TabIndex = 2;
			this.cancelButton.Location = new System.Drawing.Point(645, 5);
			this.cancelButton.Margin = new Padding(4, 5, 4, 5);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(112, 35);
			this.cancelButton.TabIndex = 2;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.UseVisualStyleBackColor = true;
			this.nextButton.Location = new System.Drawing.Point(524, 5);
			this.nextButton.Margin = new Padding(4, 5, 4, 5);
			this.nextButton.Name = "nextButton";
			this.nextButton.Size = new System.Drawing.Size(112, 35);
			this.nextButton.TabIndex = 1;
			this.nextButton.Text = "Next";
			this.nextButton.UseVisualStyleBackColor = true;
			this.backButton.Location = new System.Drawing.Point(402, 5);
			this.backButton.Margin = new Padding(4, 5, 4, 5);
			this.backButton.Name = "backButton";
			this.backButton.Size = new System.Drawing.Size(112, 35);
			this.backButton.TabIndex = 0;
			this.backButton.Text = "Back";
			this.backButton.UseVisualStyleBackColor = true;
			this.panel1.Controls.Add(this.label1);
			this.panel1.Controls.Add(this.pageTitle);
			this.panel1.Controls.Add(this.pageDescription);
			this.panel1.Controls.Add(this.pictureBox1);
			this.panel1.Dock = DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(4, 5);
			this.panel1.Margin = new Padding(4, 5, 4, 5);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(805, 144);
			this.panel1.TabIndex = 0;
			this.label1.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
			this.label1.BorderStyle = BorderStyle.FixedSingle;
			this.label1.Location = new System.Drawing.Point(4, 129);
			this.label1.Margin = new Padding(4, 0, 4, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(795, 0);
			this.label1.TabIndex = 4;
			this.pictureBox1.Dock = DockStyle.Right;
			this.pictureBox1.ErrorImage = null;
			this.pictureBox1.InitialImage = null;
			this.pictureBox1.Location = new System.Drawing.Point(55, 0);
			this.pictureBox1.Margin = new Padding(4, 5, 4, 5);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(750, 144);
			this.pictureBox1.SizeMode = PictureBoxSizeMode.AutoSize;
			this.pictureBox1.TabIndex = 3;
			this.pictureBox1.TabStop = false;
			this.wizardPagePanel.Dock = DockStyle.Fill;
			this.wizardPagePanel.Location = new System.Drawing.Point(4, 159);
			this.wizardPagePanel.Margin = new Padding(4, 5, 4, 5);
			this.wizardPagePanel.Name = "wizardPagePanel";
			this.wizardPagePanel.Size = new System.Drawing.Size(805, 771);
			this.wizardPagePanel.TabIndex = 0;
			this.wizardPagePanel.TabStop = true;
			this.statusPanel.Controls.Add(this.statusProgressDisplay);
			this.statusPanel.Controls.Add(this.statusDisplay);
			this.statusPanel.Dock = DockStyle.Fill;
			this.statusPanel.Location = new System.Drawing.Point(4, 940);
			this.statusPanel.Margin = new Padding(4, 5, 4, 5);
			this.statusPanel.Name = "statusPanel";
			this.statusPanel.Size = new System.Drawing.Size(805, 38);
			this.statusPanel.TabIndex = 3;
			this.statusProgressDisplay.Dock = DockStyle.Top;
			this.statusProgressDisplay.Location = new System.Drawing.Point(0, 0);
			this.statusProgressDisplay.Margin = new Padding(4, 5, 4, 5);
			this.statusProgressDisplay.MarqueeAnimationSpeed = 10;
			this.statusProgressDisplay.Name = "statusProgressDisplay";
			this.statusProgressDisplay.Size = new System.Drawing.Size(805, 5);
			this.statusProgressDisplay.Style = ProgressBarStyle.Marquee;
			this.statusProgressDisplay.TabIndex = 1;
			this.statusDisplay.Dock = DockStyle.Bottom;
			this.statusDisplay.Location = new System.Drawing.Point(0, 18);
			this.statusDisplay.Margin = new Padding(4, 0, 4, 0);
			this.statusDisplay.Name = "statusDisplay";
			this.statusDisplay.Size = new System.Drawing.Size(805, 20);
			this.statusDisplay.TabIndex = 0;
			this.statusDisplay.Text = "label2";
			this.statusDisplay.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			base.AutoScaleDimensions = new System.Drawing.SizeF(9f, 20f);
			base.AutoScaleMode = AutoScaleMode.Font;
			base.Controls.Add(this.tableLayoutPanel1);
			base.Margin = new Padding(4, 5, 4, 5);
			base.Name = "WizardContainerView";
			base.Size = new System.Drawing.Size(813, 1060);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			((ISupportInitialize)this.pictureBox1).EndInit();
			this.statusPanel.ResumeLayout(false);
			base.ResumeLayout(false);
		}

		/// <summary>
		/// Typed delegate so Invoke can return the window handle from the UI thread.
		/// </summary>
		private delegate IntPtr GetWindowHandleDelegate();
	}
}
