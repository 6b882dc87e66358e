/*
 * Receives callbacks from the COM component's _ProxyRemotePrinterEvents event interface and
 * forwards each one to the owning AxProxyRemotePrinter. Each callback wraps its arguments, or an
 * empty System.EventArgs when it has none, and calls the parent's matching RaiseOn method with the
 * parent as sender.
 */
namespace AxPM32PRNLib
{

	using System;
	using Microsoft.Win32;
	using System.Runtime.InteropServices;
	
	/// <summary>
	/// With ClassInterfaceType.None, COM sees only the implemented event interface, not a generated
	/// class interface.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	public class AxProxyRemotePrinterEventMulticaster: PM32PRNLib._ProxyRemotePrinterEvents
	{
		
		/// <summary>
		/// Set once in the constructor; a null parent would make every callback throw
		/// NullReferenceException.
		/// </summary>
		private AxProxyRemotePrinter parent;
		
		public AxProxyRemotePrinterEventMulticaster(AxProxyRemotePrinter parent)
		{
			this.parent = parent;
		}
		
		public virtual void onConnectSucceeded()
		{
			System.EventArgs e = new System.EventArgs();
			this.parent.RaiseOnonConnectSucceeded(this.parent, e);
		}
		
		public virtual void onConnectFailed(int hr)
		{
			// The failure code hr is passed through unchanged inside the event arguments.
			AxPM32PRNLib._ProxyRemotePrinterEvents_onConnectFailedEvent e = new AxPM32PRNLib._ProxyRemotePrinterEvents_onConnectFailedEvent(hr);
			this.parent.RaiseOnonConnectFailed(this.parent, e);
		}
		
		public virtual void onDisconnect()
		{
			System.EventArgs e = new System.EventArgs();
			this.parent.RaiseOnonDisconnect(this.parent, e);
		}
		
		public virtual void onStartDoc()
		{
			System.EventArgs e = new System.EventArgs();
			this.parent.RaiseOnonStartDoc(this.parent, e);
		}
		
		public virtual void onEndDoc()
		{
			System.EventArgs e = new System.EventArgs();
			this.parent.RaiseOnonEndDoc(this.parent, e);
		}
		
		public virtual void onCancel()
		{
			System.EventArgs e = new System.EventArgs();
			this.parent.RaiseOnonCancel(this.parent, e);
		}
		
		public virtual void onTransportError(int nID, string strMessage)
		{
			// Both the numeric ID and the message text are passed on unchanged.
			AxPM32PRNLib._ProxyRemotePrinterEvents_onTransportErrorEvent e = new AxPM32PRNLib._ProxyRemotePrinterEvents_onTransportErrorEvent(nID, strMessage);
			this.parent.RaiseOnonTransportError(this.parent, e);
		}
		
		public virtual void onConnectProgress(int nProgress)
		{
			AxPM32PRNLib._ProxyRemotePrinterEvents_onConnectProgressEvent e = new AxPM32PRNLib._ProxyRemotePrinterEvents_onConnectProgressEvent(nProgress);
			this.parent.RaiseOnonConnectProgress(this.parent, e);
		}
	}
}
