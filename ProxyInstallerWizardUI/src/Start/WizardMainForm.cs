/*
 * The wizard's top-level window, which also serves as its notification view for errors, prompts
 * and the busy cursor.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ProxyInstallerWizardUI
{
    /// <summary>The bundle's window: holds the wizard container and shows its errors and prompts.</summary>
    public class WizardMainForm : Form, INotificationView
    {
        public WizardMainForm(string title)
        {
            Text = title;
            ClientSize = new Size(640, 560);
            StartPosition = FormStartPosition.CenterScreen;
        }

        public void SetAcceptButton(Button acceptButton) => AcceptButton = acceptButton;

        /// <summary>
        /// Passing the message as the argument to "{0}" keeps any braces in it from being read as
        /// format items.
        /// </summary>
        public void ShowError(Exception Exc) => ShowError("{0}", Exc.Message);

        public void ShowError(string ErrorMessage, params object[] Args) =>
            ShowError(MessageBoxButtons.OK, MessageBoxIcon.Error, ErrorMessage, Args);

        public int ShowError(MessageBoxButtons MBButtons, MessageBoxIcon MBIcons, string ErrorMessage, params object[] Args) =>
            (int)UserPrompt(string.Format(ErrorMessage, Args), Text, MBButtons, MBIcons);

        /// <summary>
        /// The message is not shown; only the wait cursor signals that the wizard is busy.
        /// </summary>
        public void ShowBusyMessage(string MessageFmt, params object[] Args) => UseWaitCursor = true;

        public void HideBusyMessage() => UseWaitCursor = false;

        public DialogResult UserPrompt(string Message, string Caption, MessageBoxButtons MBButtons, MessageBoxIcon MBIcon) =>
            InvokeRequired ? (DialogResult)Invoke(new Func<DialogResult>(() => MessageBox.Show(this, Message, Caption, MBButtons, MBIcon)))
                           : MessageBox.Show(this, Message, Caption, MBButtons, MBIcon);
    }
}
