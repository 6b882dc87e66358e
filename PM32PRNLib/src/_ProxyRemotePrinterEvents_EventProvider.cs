/*
 * Connects managed event subscriptions to a COM connection point for eight printer events. Each
 * add_ method creates a sink helper, registers it with the connection point through Advise, and
 * stores the returned cookie and the caller's delegate in it. Init looks up the connection point
 * lazily on the first subscription, using the container passed to the constructor, and the helpers
 * are kept in one shared ArrayList. Each remove_ method finds the first helper holding an equal
 * delegate for its event and unregisters it by cookie. When that helper was the last one, the
 * method releases the connection point and clears both fields, so a later add starts over through
 * Init.
 */
namespace PM32PRNLib {
  using System;
  
  
  internal sealed partial class _ProxyRemotePrinterEvents_EventProvider : _ProxyRemotePrinterEvents_Event, System.IDisposable {
    
    /// <summary>
    /// Set only by the constructor. Init reads it each time the subscription state is rebuilt after
    /// a full release.
    /// </summary>
    private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
    
    /// <summary>
    /// Holds one sink helper per subscription, in the order they were added, for all eight events
    /// together. It is null before the first add and again after the last helper is removed. The
    /// remove_ methods test this null to see that there is nothing to undo.
    /// </summary>
    private System.Collections.ArrayList m_aEventSinkHelpers;
    
    /// <summary>
    /// Null until the first add_ call runs Init, and reset to null when it is released with the
    /// last subscription. The add_ methods test this field, not the list, to decide whether to run
    /// Init.
    /// </summary>
    private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;
    
    /// <summary>
    /// Fetches the connection point for one fixed interface id and starts an empty helper list. It
    /// is called only under the instance lock from an add_ method while no connection point is
    /// held. The remove path clears the list together with the connection point, so creating a
    /// fresh list here loses no helpers.
    /// </summary>
    private void Init() {
      System.Runtime.InteropServices.ComTypes.IConnectionPoint tmp;
      tmp = null;
      System.Guid tmp1;
      // These sixteen bytes form the interface identifier given to the Guid byte-array
      // constructor. Changing any of them makes FindConnectionPoint ask for a different interface.
      byte[] bytes = new byte[16];
      bytes[0] = ((byte)(156));
      bytes[1] = ((byte)(11));
      bytes[2] = ((byte)(41));
      bytes[3] = ((byte)(209));
      bytes[4] = ((byte)(106));
      bytes[5] = ((byte)(21));
      bytes[6] = ((byte)(212));
      bytes[7] = ((byte)(17));
      bytes[8] = ((byte)(131));
      bytes[9] = ((byte)(86));
      bytes[10] = ((byte)(0));
      bytes[11] = ((byte)(16));
      bytes[12] = ((byte)(90));
      bytes[13] = ((byte)(107));
      bytes[14] = ((byte)(198));
      bytes[15] = ((byte)(70));
      tmp1 = new System.Guid(bytes);
      // If this call throws, the exception leaves the calling add_ method after the finally block
      // releases the lock. Both fields then keep their null values, so the next add_ call tries
      // Init again.
      this.m_ConnectionPointContainer.FindConnectionPoint(ref tmp1, out tmp);
      this.m_ConnectionPoint = ((System.Runtime.InteropServices.ComTypes.IConnectionPoint)(tmp));
      this.m_aEventSinkHelpers = new System.Collections.ArrayList();
    }
    
    /// <summary>
    /// Subscribes one handler. Every call makes its own helper and its own Advise registration, so
    /// adding the same delegate twice gives two helpers with two cookies, and it takes two removals
    /// to undo both.
    /// </summary>
    public void add_onConnectSucceeded(_ProxyRemotePrinterEvents_onConnectSucceededEventHandler value) {
      _ProxyRemotePrinterEvents_SinkHelper tmp;
      int tmp1;
      int tmp2;
      try {
        // The null check runs only after the lock is taken, which keeps two concurrent first
        // subscribers from both running Init.
        System.Threading.Monitor.Enter(this);
        if ((this.m_ConnectionPoint == null)) {
          this.Init();
        }
        tmp = new _ProxyRemotePrinterEvents_SinkHelper();
        tmp1 = 0;
        // Advise hands the helper to the COM source and returns the cookie that Unadvise needs
        // later. If Advise throws, the helper never reaches the list.
        this.m_ConnectionPoint.Advise(((object)(tmp)), out tmp1);
        tmp.m_dwCookie = tmp1;
        // Only this event's delegate field is set on the new helper. The remove_ methods for other
        // events skip any helper whose field for their own event is null.
        tmp.m_onConnectSucceededDelegate = value;
        tmp2 = this.m_aEventSinkHelpers.Add(((object)(tmp)));
      }
      finally {
        System.Threading.Monitor.Exit(this);
      }
    }
    
    /// <summary>
    /// Undoes one earlier add_onConnectSucceeded with an equal delegate by removing the first
    /// matching helper in list order. A delegate that was never added, or a call made before any
    /// add, changes nothing.
    /// </summary>
    public void remove_onConnectSucceeded(_ProxyRemotePrinterEvents_onConnectSucceededEventHandler value) {
      int numEventSinkHelpers;
      int index;
      _ProxyRemotePrinterEvents_SinkHelper tmp1;
      try {
        System.Threading.Monitor.Enter(this);
        // A null list means no subscriptions are held: none were ever made, or the last one was
        // removed.
        if ((this.m_aEventSinkHelpers != null)) {
          // The count is read before anything is removed. Every path that removes a helper breaks
          // out of the loop right away, so the shrunken list is never indexed past its end.
          numEventSinkHelpers = this.m_aEventSinkHelpers.Count;
          for (index = 0; (index < numEventSinkHelpers); index = (index + 1)) {
            tmp1 = ((_ProxyRemotePrinterEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
            // Delegate.Equals compares target object and method, so a newly built delegate for the
            // same method on the same instance still finds the helper.
            if (((tmp1.m_onConnectSucceededDelegate != null) 
                        && ((bool)(tmp1.m_onConnectSucceededDelegate.Equals(value))))) {
              this.m_aEventSinkHelpers.RemoveAt(index);
              // The cookie stored at add time tells the source which registration to drop.
              this.m_ConnectionPoint.Unadvise(tmp1.m_dwCookie);
              // The count was read before the removal. With three helpers of any events the count
              // is 3, so the connection point stays for the other two. With a single helper the
              // count is 1 and the release below runs.
              if ((numEventSinkHelpers > 1)) {
				  break;
              }
              // Releasing the connection point and clearing both fields puts the object back in
              // its starting state, so the next add_ for any event runs Init again.
              System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
              this.m_ConnectionPoint = null;
              this.m_aEventSinkHelpers = null;
			  break;
            }
          }
        }
      }
      finally {
        System.Threading.Monitor.Exit(this);
      }
    }
    
    /// <summary>
    /// Works like add_onConnectSucceeded but fills the helper's onConnectFailed field. Helpers for
    /// every event share the one list and the one connection point.
    /// </summary>
    public void add_onConnectFailed(_ProxyRemotePrinterEvents_onConnectFailedEventHandler value) {
      _ProxyRemotePrinterEvents_SinkHelper tmp;
      int tmp1;
      int tmp2;
      try {
        System.Threading.Monitor.Enter(this);
        if ((this.m_ConnectionPoint == null)) {
          this.Init();
        }
        tmp = new _ProxyRemotePrinterEvents_SinkHelper();
        tmp1 = 0;
        this.m_ConnectionPoint.Advise(((object)(tmp)), out tmp1);
        tmp.m_dwCookie = tmp1;
        tmp.m_onConnectFailedDelegate = value;
        tmp2 = this.m_aEventSinkHelpers.Add(((object)(tmp)));
      }
      finally {
        System.Threading.Monitor.Exit(this);
      }
    }
    
    /// <summary>
    /// The search covers the shared list. Removing an onConnectFailed handler keeps the connection
    /// point while helpers for other events remain, and the last helper of any event triggers the
    /// release.
    /// </summary>
    public void remove_onConnectFailed(_ProxyRemotePrinterEvents_onConnectFailedEventHandler value) {
      int numEventSinkHelpers;
      int index;
      _ProxyRemotePrinterEvents_SinkHelper tmp1;
      try {
        System.Threading.Monitor.Enter(this);
        if ((this.m_aEventSinkHelpers != null)) {
          numEventSinkHelpers = this.m_aEventSinkHelpers.Count;
          for (index = 0; (index < numEventSinkHelpers); index = (index + 1)) {
            tmp1 = ((_ProxyRemotePrinterEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
            if (((tmp1.m_onConnectFailedDelegate != null) 
                        && ((bool)(tmp1.m_onConnectFailedDelegate.Equals(value))))) {
              this.m_aEventSinkHelpers.RemoveAt(index);
              this.m_ConnectionPoint.Unadvise(tmp1.m_dwCookie);
              if ((numEventSinkHelpers > 1)) {
				  break;
              }
              System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
              this.m_ConnectionPoint = null;
              this.m_aEventSinkHelpers = null;
			  break;
            }
          }
        }
      }
      finally {
        System.Threading.Monitor.Exit(this);
      }
    }
    
    /// <summary>
    /// Subscribes an onDisconnect handler with its own helper and cookie, running Init first if no
    /// connection point is held.
    /// </summary>
    public void add_onDisconnect(_ProxyRemotePrinterEvents_onDisconnectEventHandler value) {
      _ProxyRemotePrinterEvents_SinkHelper tmp;
      int tmp1;
      int tmp2;
      try {
        System.Threading.Monitor.Enter(this);
        if ((this.m_ConnectionPoint == null)) {
          this.Init();
        }
        tmp = new _ProxyRemotePrinterEvents_SinkHelper();
        tmp1 = 0;
        this.m_ConnectionPoint.Advise(((object)(tmp)), out tmp1);
        tmp.m_dwCookie = tmp1;
        tmp.m_onDisconnectDelegate = value;
        tmp2 = this.m_aEventSinkHelpers.Add(((object)(tmp)));
      }
      finally {
        System.Threading.Monitor.Exit(this);
      }
    }
    
    /// <summary>
    /// Matches only on the onDisconnect field, so a helper made for another event is never removed
    /// here, even when that helper holds an equal delegate.
    /// </summary>
    public void remove_onDisconnect(_ProxyRemotePrinterEvents_onDisconnectEventHandler value) {
      int numEventSinkHelpers;
      int index;
      _ProxyRemotePrinterEvents_SinkHelper tmp1;
      try {
        System.Threading.Monitor.Enter(this);
        if ((this.m_aEventSinkHelpers != null)) {
          numEventSinkHelpers = this.m_aEventSinkHelpers.Count;
          for (index = 0; (index < numEventSinkHelpers); index = (index + 1)) {
            tmp1 = ((_ProxyRemotePrinterEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
            if (((tmp1.m_onDisconnectDelegate != null) 
                        && ((bool)(tmp1.m_onDisconnectDelegate.Equals(value))))) {
              this.m_aEventSinkHelpers.RemoveAt(index);
              this.m_ConnectionPoint.Unadvise(tmp1.m_dwCookie);
              if ((numEventSinkHelpers > 1)) {
				  break;
              }
              System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
              this.m_ConnectionPoint = null;
              this.m_aEventSinkHelpers = null;
			  break;
            }
          }
        }
      }
      finally {
        System.Threading.Monitor.Exit(this);
      }
    }
    
    /// <summary>
    /// Adds an onStartDoc subscription. Any failure inside the try still releases the monitor
    /// through the finally block.
    /// </summary>
    public void add_onStartDoc(_ProxyRemotePrinterEvents_onStartDocEventHandler value) {
      _ProxyRemotePrinterEvents_SinkHelper tmp;
      int tmp1;
      int tmp2;
      try {
        System.Threading.Monitor.Enter(this);
        if ((this.m_ConnectionPoint == null)) {
          this.Init();
        }
        tmp = new _ProxyRemotePrinterEvents_SinkHelper();
        tmp1 = 0;
        this.m_ConnectionPoint.Advise(((object)(tmp)), out tmp1);
        tmp.m_dwCookie = tmp1;
        tmp.m_onStartDocDelegate = value;
        tmp2 = this.m_aEventSinkHelpers.Add(((object)(tmp)));
      }
      finally {
        System.Threading.Monitor.Exit(this);
      }
    }
    
    /// <summary>
    /// Removes at most one onStartDoc subscription per call, the earliest one added with an equal
    /// delegate.
    /// </summary>
    public void remove_onStartDoc(_ProxyRemotePrinterEvents_onStartDocEventHandler value) {
      int numEventSinkHelpers;
      int index;
      _ProxyRemotePrinterEvents_SinkHelper tmp1;
      try {
        System.Threading.Monitor.Enter(this);
        if ((this.m_aEventSinkHelpers != null)) {
          numEventSinkHelpers = this.m_aEventSinkHelpers.Count;
          for (index = 0; (index < numEventSinkHelpers); index = (index + 1)) {
            tmp1 = ((_ProxyRemotePrinterEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
            if (((tmp1.m_onStartDocDelegate != null) 
                        && ((bool)(tmp1.m_onStartDocDelegate.Equals(value))))) {
              this.m_aEventSinkHelpers.RemoveAt(index);
              this.m_ConnectionPoint.Unadvise(tmp1.m_dwCookie);
              if ((numEventSinkHelpers > 1)) {
				  break;
              }
              System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
              this.m_ConnectionPoint = null;
              this.m_aEventSinkHelpers = null;
			  break;
            }
          }
        }
      }
      finally {
        System.Threading.Monitor.Exit(this);
      }
    }
    
    /// <summary>
    /// Adds an onEndDoc subscription through a fresh helper registered with Advise.
    /// </summary>
    public void add_onEndDoc(_ProxyRemotePrinterEvents_onEndDocEventHandler value) {
      _ProxyRemotePrinterEvents_SinkHelper tmp;
      int tmp1;
      int tmp2;
      try {
        System.Threading.Monitor.Enter(this);
        if ((this.m_ConnectionPoint == null)) {
          this.Init();
        }
        tmp = new _ProxyRemotePrinterEvents_SinkHelper();
        tmp1 = 0;
        this.m_ConnectionPoint.Advise(((object)(tmp)), out tmp1);
        tmp.m_dwCookie = tmp1;
        tmp.m_onEndDocDelegate = value;
        tmp2 = this.m_aEventSinkHelpers.Add(((object)(tmp)));
      }
      finally {
        System.Threading.Monitor.Exit(this);
      }
    }
    
    /// <summary>
    /// Removes the earliest equal onEndDoc subscription. When it was the only helper left, the
    /// connection point is released as well.
    /// </summary>
    public void remove_onEndDoc(_ProxyRemotePrinterEvents_onEndDocEventHandler value) {
      int numEventSinkHelpers;
      int index;
      _ProxyRemotePrinterEvents_SinkHelper tmp1;
      try {
        System.Threading.Monitor.Enter(this);
        if ((this.m_aEventSinkHelpers != null)) {
          numEventSinkHelpers = this.m_aEventSinkHelpers.Count;
          for (index = 0; (index < numEventSinkHelpers); index = (index + 1)) {
            tmp1 = ((_ProxyRemotePrinterEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
            if (((tmp1.m_onEndDocDelegate != null) 
                        && ((bool)(tmp1.m_onEndDocDelegate.Equals(value))))) {
              this.m_aEventSinkHelpers.RemoveAt(index);
              this.m_ConnectionPoint.Unadvise(tmp1.m_dwCookie);
              if ((numEventSinkHelpers > 1)) {
				  break;
              }
              System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
              this.m_ConnectionPoint = null;
              this.m_aEventSinkHelpers = null;
			  break;
            }
          }
        }
      }
      finally {
        System.Threading.Monitor.Exit(this);
      }
    }
    
    /// <summary>
    /// Adds an onCancel subscription. Init runs first after the object was just built or after
    /// every earlier subscription was removed.
    /// </summary>
    public void add_onCancel(_ProxyRemotePrinterEvents_onCancelEventHandler value) {
      _ProxyRemotePrinterEvents_SinkHelper tmp;
      int tmp1;
      int tmp2;
      try {
        System.Threading.Monitor.Enter(this);
        if ((this.m_ConnectionPoint == null)) {
          this.Init();
        }
        tmp = new _ProxyRemotePrinterEvents_SinkHelper();
        tmp1 = 0;
        this.m_ConnectionPoint.Advise(((object)(tmp)), out tmp1);
        tmp.m_dwCookie = tmp1;
        tmp.m_onCancelDelegate = value;
        tmp2 = this.m_aEventSinkHelpers.Add(((object)(tmp)));
      }
      finally {
        System.Threading.Monitor.Exit(this);
      }
    }
    
    /// <summary>
    /// Removes the earliest equal onCancel subscription. A null value matches nothing because
    /// Equals is called on the stored delegate.
    /// </summary>
    public void remove_onCancel(_ProxyRemotePrinterEvents_onCancelEventHandler value) {
      int numEventSinkHelpers;
      int index;
      _ProxyRemotePrinterEvents_SinkHelper tmp1;
      try {
        System.Threading.Monitor.Enter(this);
        if ((this.m_aEventSinkHelpers != null)) {
          numEventSinkHelpers = this.m_aEventSinkHelpers.Count;
          for (index = 0; (index < numEventSinkHelpers); index = (index + 1)) {
            tmp1 = ((_ProxyRemotePrinterEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
            if (((tmp1.m_onCancelDelegate != null) 
                        && ((bool)(tmp1.m_onCancelDelegate.Equals(value))))) {
              this.m_aEventSinkHelpers.RemoveAt(index);
              this.m_ConnectionPoint.Unadvise(tmp1.m_dwCookie);
              if ((numEventSinkHelpers > 1)) {
				  break;
              }
              System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
              this.m_ConnectionPoint = null;
              this.m_aEventSinkHelpers = null;
			  break;
            }
          }
        }
      }
      finally {
        System.Threading.Monitor.Exit(this);
      }
    }
    
    /// <summary>
    /// Adds an onTransportError subscription, recording the cookie needed to unregister it.
    /// </summary>
    public void add_onTransportError(_ProxyRemotePrinterEvents_onTransportErrorEventHandler value) {
      _ProxyRemotePrinterEvents_SinkHelper tmp;
      int tmp1;
      int tmp2;
      try {
        System.Threading.Monitor.Enter(this);
        if ((this.m_ConnectionPoint == null)) {
          this.Init();
        }
        tmp = new _ProxyRemotePrinterEvents_SinkHelper();
        tmp1 = 0;
        this.m_ConnectionPoint.Advise(((object)(tmp)), out tmp1);
        tmp.m_dwCookie = tmp1;
        tmp.m_onTransportErrorDelegate = value;
        tmp2 = this.m_aEventSinkHelpers.Add(((object)(tmp)));
      }
      finally {
        System.Threading.Monitor.Exit(this);
      }
    }
    
    /// <summary>
    /// Removes the earliest equal onTransportError subscription and unregisters it with its stored
    /// cookie.
    /// </summary>
    public void remove_onTransportError(_ProxyRemotePrinterEvents_onTransportErrorEventHandler value) {
      int numEventSinkHelpers;
      int index;
      _ProxyRemotePrinterEvents_SinkHelper tmp1;
      try {
        System.Threading.Monitor.Enter(this);
        if ((this.m_aEventSinkHelpers != null)) {
          numEventSinkHelpers = this.m_aEventSinkHelpers.Count;
          for (index = 0; (index < numEventSinkHelpers); index = (index + 1)) {
            tmp1 = ((_ProxyRemotePrinterEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
            if (((tmp1.m_onTransportErrorDelegate != null) 
                        && ((bool)(tmp1.m_onTransportErrorDelegate.Equals(value))))) {
              this.m_aEventSinkHelpers.RemoveAt(index);
              this.m_ConnectionPoint.Unadvise(tmp1.m_dwCookie);
              if ((numEventSinkHelpers > 1)) {
				  break;
              }
              System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
              this.m_ConnectionPoint = null;
              this.m_aEventSinkHelpers = null;
			  break;
            }
          }
        }
      }
      finally {
        System.Threading.Monitor.Exit(this);
      }
    }
    
    /// <summary>
    /// Adds an onConnectProgress subscription under the same lock as every other add and remove.
    /// </summary>
    public void add_onConnectProgress(_ProxyRemotePrinterEvents_onConnectProgressEventHandler value) {
      _ProxyRemotePrinterEvents_SinkHelper tmp;
      int tmp1;
      int tmp2;
      try {
        System.Threading.Monitor.Enter(this);
        if ((this.m_ConnectionPoint == null)) {
          this.Init();
        }
        tmp = new _ProxyRemotePrinterEvents_SinkHelper();
        tmp1 = 0;
        this.m_ConnectionPoint.Advise(((object)(tmp)), out tmp1);
        tmp.m_dwCookie = tmp1;
        tmp.m_onConnectProgressDelegate = value;
        tmp2 = this.m_aEventSinkHelpers.Add(((object)(tmp)));
      }
      finally {
        System.Threading.Monitor.Exit(this);
      }
    }
    
    /// <summary>
    /// Removes the earliest equal onConnectProgress subscription. If no helpers remain, the
    /// connection point is released and the fields are reset.
    /// </summary>
    public void remove_onConnectProgress(_ProxyRemotePrinterEvents_onConnectProgressEventHandler value) {
      int numEventSinkHelpers;
      int index;
      _ProxyRemotePrinterEvents_SinkHelper tmp1;
      try {
        System.Threading.Monitor.Enter(this);
        if ((this.m_aEventSinkHelpers != null)) {
          numEventSinkHelpers = this.m_aEventSinkHelpers.Count;
          for (index = 0; (index < numEventSinkHelpers); index = (index + 1)) {
            tmp1 = ((_ProxyRemotePrinterEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
            if (((tmp1.m_onConnectProgressDelegate != null) 
                        && ((bool)(tmp1.m_onConnectProgressDelegate.Equals(value))))) {
              this.m_aEventSinkHelpers.RemoveAt(index);
              this.m_ConnectionPoint.Unadvise(tmp1.m_dwCookie);
              if ((numEventSinkHelpers > 1)) {
				  break;
              }
              System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
              this.m_ConnectionPoint = null;
              this.m_aEventSinkHelpers = null;
			  break;
            }
          }
        }
      }
      finally {
        System.Threading.Monitor.Exit(this);
      }
    }
    
    /// <summary>
    /// Only stores the container; nothing is looked up until the first add_ call. The cast throws
    /// if the object does not implement IConnectionPointContainer.
    /// </summary>
    public _ProxyRemotePrinterEvents_EventProvider(object container) {
      {
        m_ConnectionPointContainer = ((System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)(container));
      }
    }
    
    /// <summary>
    /// After ReleaseSubscriptions runs, SuppressFinalize tells the garbage collector not to call a
    /// finalizer for this instance.
    /// </summary>
    public void Dispose() {
      this.ReleaseSubscriptions();
      System.GC.SuppressFinalize(this);
    }
  }
}
