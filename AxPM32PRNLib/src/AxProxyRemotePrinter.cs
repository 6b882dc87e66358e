/*
 * Wraps a COM remote printer control for Windows Forms so that its connection and document events
 * reach ordinary .NET event handlers. AxHost calls CreateSink once the control exists. CreateSink
 * builds an event multicaster around this wrapper, connects it to the control's event interface
 * and keeps the connection cookie that DetachSink later uses to disconnect. The multicaster
 * forwards each control event to one of the internal Raise methods, which fire the matching public
 * event. The small event classes carry the values that three of those events deliver.
 */
namespace AxPM32PRNLib
{
	using System;
	using System.Windows.Forms;

	/// <summary>
	/// Event data for onConnectFailed; hr holds the integer code the control passes with the
	/// failure, copied without any check.
	/// </summary>
	public class _ProxyRemotePrinterEvents_onConnectFailedEvent
	{
		public int hr;

		public _ProxyRemotePrinterEvents_onConnectFailedEvent(int hr)
		{
			this.hr = hr;
		}
	}

	public delegate void _ProxyRemotePrinterEvents_onConnectFailedEventHandler(object sender, _ProxyRemotePrinterEvents_onConnectFailedEvent e);

	/// <summary>
	/// Event data for onTransportError, pairing the numeric identifier with the message text the
	/// control supplies.
	/// </summary>
	public class _ProxyRemotePrinterEvents_onTransportErrorEvent
	{
		public int nID;
		public string strMessage;

		public _ProxyRemotePrinterEvents_onTransportErrorEvent(int nID, string strMessage)
		{
			this.nID = nID;
			this.strMessage = strMessage;
		}
	}

	public delegate void _ProxyRemotePrinterEvents_onTransportErrorEventHandler(object sender, _ProxyRemotePrinterEvents_onTransportErrorEvent e);

	/// <summary>
	/// Event data for onConnectProgress; nProgress is passed through from the control unchanged,
	/// with no range check here.
	/// </summary>
	public class _ProxyRemotePrinterEvents_onConnectProgressEvent
	{
		public int nProgress;

		public _ProxyRemotePrinterEvents_onConnectProgressEvent(int nProgress)
		{
			this.nProgress = nProgress;
		}
	}

	public delegate void _ProxyRemotePrinterEvents_onConnectProgressEventHandler(object sender, _ProxyRemotePrinterEvents_onConnectProgressEvent e);

	/// <summary>
	/// The remote printer ActiveX control. Its events reach the handlers through the multicaster,
	/// which CreateSink connects to the control's event interface.
	/// </summary>
	// The control's CLSID is not in the tree (and there is no COM under Mono to create it).
	[AxHost.Clsid("{00000000-0000-0000-0000-000000000000}")]
	public class AxProxyRemotePrinter : AxHost
	{
		/// <summary>
		/// Created in CreateSink with a reference back to this wrapper, so its forwarded calls land
		/// on the Raise methods below. It is also the sink object handed to the connection point.
		/// </summary>
		private AxProxyRemotePrinterEventMulticaster eventMulticaster;
		/// <summary>
		/// Holds the connection-point link made in CreateSink. It stays null if that setup failed,
		/// and DetachSink relies on it to stop event delivery.
		/// </summary>
		private ConnectionPointCookie cookie;

		public AxProxyRemotePrinter() : base("00000000-0000-0000-0000-000000000000")
		{
		}

		public event EventHandler onConnectSucceeded;
		public event _ProxyRemotePrinterEvents_onConnectFailedEventHandler onConnectFailed;
		public event EventHandler onDisconnect;
		public event EventHandler onStartDoc;
		public event EventHandler onEndDoc;
		public event EventHandler onCancel;
		public event _ProxyRemotePrinterEvents_onTransportErrorEventHandler onTransportError;
		public event _ProxyRemotePrinterEvents_onConnectProgressEventHandler onConnectProgress;

		protected override void CreateSink()
		{
			try
			{
				// The multicaster must exist before the cookie is made, because the cookie
				// connects this very object as the sink. Any failure here is swallowed, which
				// leaves the wrapper usable but with no events ever raised.
				this.eventMulticaster = new AxProxyRemotePrinterEventMulticaster(this);
				this.cookie = new ConnectionPointCookie(this.GetOcx(), this.eventMulticaster, typeof(PM32PRNLib._ProxyRemotePrinterEvents));
			}
			catch (Exception)
			{
			}
		}

		protected override void DetachSink()
		{
			try
			{
				// If CreateSink never set the cookie, this call throws a NullReferenceException
				// that the empty catch absorbs, so detaching a wrapper that never connected has no
				// effect.
				this.cookie.Disconnect();
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Each Raise method is internal, so only code in this assembly such as the multicaster
		/// calls it. The null-conditional Invoke makes an event with no subscribers a no-op, and
		/// the sender passed in is forwarded rather than replaced with this wrapper.
		/// </summary>
		internal void RaiseOnonConnectSucceeded(object sender, EventArgs e) { this.onConnectSucceeded?.Invoke(sender, e); }
		internal void RaiseOnonConnectFailed(object sender, _ProxyRemotePrinterEvents_onConnectFailedEvent e) { this.onConnectFailed?.Invoke(sender, e); }
		internal void RaiseOnonDisconnect(object sender, EventArgs e) { this.onDisconnect?.Invoke(sender, e); }
		internal void RaiseOnonStartDoc(object sender, EventArgs e) { this.onStartDoc?.Invoke(sender, e); }
		internal void RaiseOnonEndDoc(object sender, EventArgs e) { this.onEndDoc?.Invoke(sender, e); }
		internal void RaiseOnonCancel(object sender, EventArgs e) { this.onCancel?.Invoke(sender, e); }
		internal void RaiseOnonTransportError(object sender, _ProxyRemotePrinterEvents_onTransportErrorEvent e) { this.onTransportError?.Invoke(sender, e); }
		internal void RaiseOnonConnectProgress(object sender, _ProxyRemotePrinterEvents_onConnectProgressEvent e) { this.onConnectProgress?.Invoke(sender, e); }
	}
}
