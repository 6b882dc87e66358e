namespace AxProxyFTLib {
    using System.Windows.Forms;
    
    
    /// <summary>
    /// OCX event payload class
    /// </summary>
    public class _ProxyFTEvents_onTransportErrorEvent {
        
        /// <summary>
        /// Public writable fields; one handler's change is seen by the handlers after it.
        /// </summary>
        public int nID;
        
        public string strMessage;
        
        /// <summary>
        /// Stores both values as passed, without checks, so handlers may receive a null message.
        /// </summary>
        public _ProxyFTEvents_onTransportErrorEvent(int nID, string strMessage) {
            this.nID = nID;
            this.strMessage = strMessage;
        }
    }
    
    /// <summary>
    /// OCX event multicast delegate
    /// </summary>
    public delegate void _ProxyFTEvents_onTransportErrorEventHandler(object sender, _ProxyFTEvents_onTransportErrorEvent e);
}
