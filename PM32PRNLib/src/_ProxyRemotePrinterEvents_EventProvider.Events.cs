/*
 * Routes the event interface's add and remove accessors to the provider's own add_ and remove_
 * methods and, on finalization, unadvises every sink still registered and releases the connection
 * point.
 */
namespace PM32PRNLib {

  internal sealed partial class _ProxyRemotePrinterEvents_EventProvider {

    /// <summary>
    /// Explicit implementations, so these events can be reached only through a
    /// _ProxyRemotePrinterEvents_Event reference.
    /// </summary>
    event _ProxyRemotePrinterEvents_onConnectSucceededEventHandler _ProxyRemotePrinterEvents_Event.onConnectSucceeded { add { add_onConnectSucceeded(value); } remove { remove_onConnectSucceeded(value); } }
    event _ProxyRemotePrinterEvents_onConnectFailedEventHandler _ProxyRemotePrinterEvents_Event.onConnectFailed { add { add_onConnectFailed(value); } remove { remove_onConnectFailed(value); } }
    event _ProxyRemotePrinterEvents_onDisconnectEventHandler _ProxyRemotePrinterEvents_Event.onDisconnect { add { add_onDisconnect(value); } remove { remove_onDisconnect(value); } }
    event _ProxyRemotePrinterEvents_onStartDocEventHandler _ProxyRemotePrinterEvents_Event.onStartDoc { add { add_onStartDoc(value); } remove { remove_onStartDoc(value); } }
    event _ProxyRemotePrinterEvents_onEndDocEventHandler _ProxyRemotePrinterEvents_Event.onEndDoc { add { add_onEndDoc(value); } remove { remove_onEndDoc(value); } }
    event _ProxyRemotePrinterEvents_onCancelEventHandler _ProxyRemotePrinterEvents_Event.onCancel { add { add_onCancel(value); } remove { remove_onCancel(value); } }
    event _ProxyRemotePrinterEvents_onTransportErrorEventHandler _ProxyRemotePrinterEvents_Event.onTransportError { add { add_onTransportError(value); } remove { remove_onTransportError(value); } }
    event _ProxyRemotePrinterEvents_onConnectProgressEventHandler _ProxyRemotePrinterEvents_Event.onConnectProgress { add { add_onConnectProgress(value); } remove { remove_onConnectProgress(value); } }

    /// <summary>
    /// Runs on the finalizer thread; if the subscriptions were already released,
    /// ReleaseSubscriptions returns at once.
    /// </summary>
    ~_ProxyRemotePrinterEvents_EventProvider() {
      this.ReleaseSubscriptions();
    }

    /// <summary>
    /// What Dispose and the finalizer do: unadvise every remaining sink and release the
    /// connection point.
    /// </summary>
    private void ReleaseSubscriptions() {
      try {
        // Locks on the instance itself, so teardown cannot interleave with other code that takes
        // this object's monitor.
        System.Threading.Monitor.Enter(this);
        // Null before any subscription has connected or after an earlier release, so a second call
        // does nothing.
        if ((this.m_ConnectionPoint == null)) {
          return;
        }
        foreach (_ProxyRemotePrinterEvents_SinkHelper helper in this.m_aEventSinkHelpers) {
          // An Unadvise failure leaves the loop early and skips the release below, leaving
          // m_ConnectionPoint set.
          this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
        }
        System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
        this.m_ConnectionPoint = null;
        // Both fields are cleared so a later call, from the finalizer for example, returns early
        // at the null check.
        this.m_aEventSinkHelpers = null;
      }
      catch (System.Exception) {
      }
      finally {
        // Runs on both the normal and the exception path, so the monitor is always released; the
        // caught exception itself is discarded.
        System.Threading.Monitor.Exit(this);
      }
    }
  }
}
