using System;
using System.Windows.Forms;
using AxPRXCHATLib;

/// <summary>
/// The chat control's transport error reaching a form's handler. The library holds only the
/// event's data and handler type (the native control is not in the tree, and Mono has no COM), so
/// this program raises the event as the control's wrapper would, with the form as its sender.
/// </summary>
public static class Program
{
    [STAThread]
    public static void Main()
    {
        var form = new Form { Text = "Chat" };
        _ProxyChatEvents_onTransportErrorEventHandler onTransportError =
            (sender, e) => Console.WriteLine(((Form)sender).Text + ": transport error " + e.nID + ": " + e.strMessage);
        onTransportError(form, new _ProxyChatEvents_onTransportErrorEvent(10054, "The connection was reset."));
    }
}
