/*
 * A list dialog that a presenter fills from another thread: every view property and
 * ShowErrorMessage goes through OnUiThread, so the presenter never touches the controls directly.
 * The buttons and list only raise events. OK, Enter or a double-click on a row raise
 * RequestSelectionComplete, Cancel raises RequestCancel, and whoever handles them reads
 * SelectedItem and ends the dialog. Setting UIBusy to false after a fill picks the status text
 * from whether any rows arrived.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ProxyInstallerSharedLib;

namespace ProxyInstallerWizardUI
{
    /// <summary>Popup list for the SQL Server and database pickers. The presenters fill it from a worker thread.</summary>
    public class PickerForm : Form, IPickerView, IWizardPopupView
    {
        // Mono's rows are one pixel over the font's height and cut off underscores: the rows get room below the text.
        private readonly ListBox list = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false, ItemHeight = DefaultFont.Height + 4 };
        private readonly Label status = new Label { Dock = DockStyle.Top, Height = 24 };
        /// <summary>
        /// DialogResult.None keeps a click on OK, or Enter through AcceptButton, from closing a
        /// modal dialog by itself. Closing is left to the RequestSelectionComplete handler.
        /// </summary>
        private readonly Button okButton = new Button { Text = "OK", DialogResult = DialogResult.None, Enabled = false };
        private readonly Button cancelButton = new Button { Text = "Cancel" };

        public PickerForm()
        {
            ClientSize = new Size(360, 320);
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            // The panel flows right to left, so Cancel, added first, sits at the far right with OK
            // to its left.
            buttons.Controls.AddRange(new Control[] { cancelButton, okButton });
            // Docking is laid out from the last control in the collection to the first. The status
            // label and button bar therefore claim the top and bottom edges, and the Fill list,
            // added first, takes only what they leave.
            Controls.AddRange(new Control[] { list, status, buttons });
            AcceptButton = okButton;
            CancelButton = cancelButton;
            // OK is enabled only while a row is selected. The double-click handler checks the
            // selection itself because a double-click can land on empty list space.
            list.SelectedIndexChanged += (s, e) => okButton.Enabled = list.SelectedItem != null;
            list.DoubleClick += (s, e) => { if (list.SelectedItem != null) RequestSelectionComplete?.Invoke(this, EventArgs.Empty); };
            okButton.Click += (s, e) => RequestSelectionComplete?.Invoke(this, EventArgs.Empty);
            cancelButton.Click += (s, e) => RequestCancel?.Invoke(this, EventArgs.Empty);
            // The presenter starts filling the list before the dialog shows, so the handle must exist for BeginInvoke.
            CreateHandle();
        }

        public event EventHandler RequestCancel;
        public event EventHandler RequestSelectionComplete;

        public object NativeUIObject => this;

        /// <summary>
        /// This is a direct cast, since the list only ever holds the strings that ItemList put in.
        /// It is null when no row is selected.
        /// </summary>
        public string SelectedItem => (string)list.SelectedItem;

        public string StartupMessage { set => OnUiThread(() => status.Text = value); }

        public bool UIBusy
        {
            set => OnUiThread(() =>
            {
                UseWaitCursor = value;
                list.Enabled = !value;
                // The row count decides the text, so ItemList should be set before UIBusy goes
                // false. Both are posted in call order, so the check sees the filled list.
                if (!value && list.Items.Count == 0)
                    status.Text = "Nothing found.";
                else if (!value)
                    status.Text = "";
            });
        }

        public List<string> ItemList
        {
            set => OnUiThread(() =>
            {
                // Each set replaces the rows instead of appending to them.
                list.Items.Clear();
                list.Items.AddRange(value.ToArray());
            });
        }

        public void ShowErrorMessage(string Message) => OnUiThread(() => MessageBox.Show(this, Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error));

        /// <summary>
        /// Off the UI thread the action is only posted with BeginInvoke, so the setter returns
        /// before the control changes. On the UI thread the action runs at once.
        /// </summary>
        private void OnUiThread(Action action)
        {
            if (InvokeRequired)
                BeginInvoke(action);
            else
                action();
        }
    }
}
