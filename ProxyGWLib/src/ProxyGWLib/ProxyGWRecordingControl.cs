// Interop member of the gateway SDK the web console's recordings page reaches and that was not in
// the tree: recording a host's session on request (the other recording operations are on the
// active recording and session objects).
namespace ProxyGWLib
{
    public interface IProxyGWRecordingControl
    {
        /// <summary>Starts recording the host for minutes; the new active recording.</summary>
        IProxyGWActiveRecording startRecording(string bstrHostKey, int minutes, string bstrExtensionTag);
    }
}
