using System;
using System.Windows.Forms;
using AxPM32PRNLib;
using PM32PRNLib;

/// <summary>
/// The remote printer control on a form. Its native control is not in the tree (and Mono has no
/// COM), so this program calls the control's event interface (006) as the control would; the
/// multicaster hands each event to the form's handlers, which print it.
/// </summary>
public static class Program
{
    [STAThread]
    public static void Main()
    {
        var form = new Form { Text = "Remote printer" };
        var printer = new AxProxyRemotePrinter();
        form.Controls.Add(printer);
        printer.onConnectProgress += (s, e) => Console.WriteLine("connecting: " + e.nProgress + "%");
        printer.onConnectSucceeded += (s, e) => Console.WriteLine("connected (sender is the form's control: " + (s == printer) + ")");
        printer.onStartDoc += (s, e) => Console.WriteLine("document started");
        printer.onEndDoc += (s, e) => Console.WriteLine("document printed");
        printer.onTransportError += (s, e) => Console.WriteLine("transport error " + e.nID + ": " + e.strMessage);
        printer.onDisconnect += (s, e) => Console.WriteLine("disconnected");

        _ProxyRemotePrinterEvents control = new AxProxyRemotePrinterEventMulticaster(printer);
        control.onConnectProgress(50);
        control.onConnectSucceeded();
        control.onStartDoc();
        control.onEndDoc();
        control.onTransportError(10054, "The connection was reset.");
        control.onDisconnect();
    }
}
