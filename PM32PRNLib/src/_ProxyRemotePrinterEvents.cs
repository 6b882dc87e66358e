/*
 * Exposes the remote printer component's dispatch event interface to .NET code. It declares one
 * delegate type per event, an event interface tied to the dispatch interface by ComEventInterface,
 * and the sink class the event provider registers with the component's connection point. The
 * component calls a sink's methods, and each method forwards to the delegate stored in that sink.
 */
namespace PM32PRNLib {
  using System.Runtime.InteropServices;

  /// <summary>
  /// The remote printer's event interface (the id Init asks the connection point container for).
  /// </summary>
  [ComImport, Guid("D1290B9C-156A-11D4-8356-00105A6BC646"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
  public interface _ProxyRemotePrinterEvents {
    /// <summary>
    /// Methods and signatures must match the component's event interface, because the component
    /// calls the sink through it.
    /// </summary>
    void onConnectSucceeded();
    void onConnectFailed(int hr);
    void onDisconnect();
    void onStartDoc();
    void onEndDoc();
    void onCancel();
    void onTransportError(int nID, string strMessage);
    void onConnectProgress(int nProgress);
  }

  /// <summary>
  /// Each delegate mirrors one interface method's parameters exactly, so a sink method can pass its
  /// arguments straight through.
  /// </summary>
  public delegate void _ProxyRemotePrinterEvents_onConnectSucceededEventHandler();
  public delegate void _ProxyRemotePrinterEvents_onConnectFailedEventHandler(int hr);
  public delegate void _ProxyRemotePrinterEvents_onDisconnectEventHandler();
  public delegate void _ProxyRemotePrinterEvents_onStartDocEventHandler();
  public delegate void _ProxyRemotePrinterEvents_onEndDocEventHandler();
  public delegate void _ProxyRemotePrinterEvents_onCancelEventHandler();
  public delegate void _ProxyRemotePrinterEvents_onTransportErrorEventHandler(int nID, string strMessage);
  public delegate void _ProxyRemotePrinterEvents_onConnectProgressEventHandler(int nProgress);

  /// <summary>
  /// The events of _ProxyRemotePrinterEvents as .NET events; the provider subscribes through the
  /// component's connection point.
  /// </summary>
  [ComEventInterface(typeof(_ProxyRemotePrinterEvents), typeof(_ProxyRemotePrinterEvents_EventProvider))]
  public interface _ProxyRemotePrinterEvents_Event {
    /// <summary>
    /// Each event is paired with the interface method of the same name and uses that method's
    /// delegate type.
    /// </summary>
    event _ProxyRemotePrinterEvents_onConnectSucceededEventHandler onConnectSucceeded;
    event _ProxyRemotePrinterEvents_onConnectFailedEventHandler onConnectFailed;
    event _ProxyRemotePrinterEvents_onDisconnectEventHandler onDisconnect;
    event _ProxyRemotePrinterEvents_onStartDocEventHandler onStartDoc;
    event _ProxyRemotePrinterEvents_onEndDocEventHandler onEndDoc;
    event _ProxyRemotePrinterEvents_onCancelEventHandler onCancel;
    event _ProxyRemotePrinterEvents_onTransportErrorEventHandler onTransportError;
    event _ProxyRemotePrinterEvents_onConnectProgressEventHandler onConnectProgress;
  }

  /// <summary>
  /// One sink per subscription: the component calls it, it calls the one delegate it holds.
  /// </summary>
  [ClassInterface(ClassInterfaceType.None)]
  internal sealed class _ProxyRemotePrinterEvents_SinkHelper : _ProxyRemotePrinterEvents {
    /// <summary>
    /// The cookie issued when this sink was advised on the connection point; ReleaseSubscriptions
    /// passes it back to Unadvise.
    /// </summary>
    public int m_dwCookie;
    /// <summary>
    /// In any one sink only one of these fields is set and the others stay null, which is why every
    /// method below uses a null-conditional call.
    /// </summary>
    public _ProxyRemotePrinterEvents_onConnectSucceededEventHandler m_onConnectSucceededDelegate;
    public _ProxyRemotePrinterEvents_onConnectFailedEventHandler m_onConnectFailedDelegate;
    public _ProxyRemotePrinterEvents_onDisconnectEventHandler m_onDisconnectDelegate;
    public _ProxyRemotePrinterEvents_onStartDocEventHandler m_onStartDocDelegate;
    public _ProxyRemotePrinterEvents_onEndDocEventHandler m_onEndDocDelegate;
    public _ProxyRemotePrinterEvents_onCancelEventHandler m_onCancelDelegate;
    public _ProxyRemotePrinterEvents_onTransportErrorEventHandler m_onTransportErrorDelegate;
    public _ProxyRemotePrinterEvents_onConnectProgressEventHandler m_onConnectProgressDelegate;

    /// <summary>
    /// A call for an event this sink does not carry is ignored, and the component's call returns
    /// normally.
    /// </summary>
    public void onConnectSucceeded() { m_onConnectSucceededDelegate?.Invoke(); }
    public void onConnectFailed(int hr) { m_onConnectFailedDelegate?.Invoke(hr); }
    public void onDisconnect() { m_onDisconnectDelegate?.Invoke(); }
    public void onStartDoc() { m_onStartDocDelegate?.Invoke(); }
    public void onEndDoc() { m_onEndDocDelegate?.Invoke(); }
    public void onCancel() { m_onCancelDelegate?.Invoke(); }
    /// <summary>
    /// Both arguments pass through unchanged, so strMessage reaches the handler exactly as the
    /// component sent it.
    /// </summary>
    public void onTransportError(int nID, string strMessage) { m_onTransportErrorDelegate?.Invoke(nID, strMessage); }
    public void onConnectProgress(int nProgress) { m_onConnectProgressDelegate?.Invoke(nProgress); }
  }
}
