using System;
using System.Linq;
using ProxyGWLib;

namespace Proxy.SDK
{
    /// <summary>The console's recording operations on the connected gateway.</summary>
    public partial class GatewayManager
    {
        public void StartRecording(int minutes, string hostKey, string extensionTag)
        {
            ((IProxyGWRecordingControl)m_ProxyGW).startRecording(hostKey, minutes, extensionTag ?? string.Empty);
        }

        /// <summary>Ends the active recording of the session recordingId ("{guid}").</summary>
        public void StopRecording(string recordingId)
        {
            ActiveRecording(recordingId).endRecording();
        }

        /// <summary>Sets the active recording to stop minutes after it started.</summary>
        public void AdjustRecording(int minutes, string recordingId)
        {
            ActiveRecording(recordingId).relativeStopTime = minutes;
        }

        /// <summary>Deletes a recorded session (its file and its entry) on the gateway.</summary>
        public void DeleteRecording(string sessionKey)
        {
            IProxyGWSession session = m_ProxyGW.lookupSession(sessionKey);
            if (session == null)
                throw new ArgumentException("The recording " + sessionKey + " is not on the gateway.");
            session.deleteSession();
        }

        private IProxyGWActiveRecording2 ActiveRecording(string recordingId)
        {
            Guid id = Guid.Parse(recordingId);
            return m_ProxyGW.getActiveRecordings().Cast<IProxyGWActiveRecording2>()
                .FirstOrDefault(r => Guid.TryParse(r.sessionKey, out Guid key) && key == id)
                ?? throw new ArgumentException("No active recording " + recordingId + ".");
        }
    }
}
