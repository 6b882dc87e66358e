namespace ConnectionWindow.RCConnectionSessions
{
    /// <summary>
    /// The recording playback description named by IConnectionWindowSite. Its home, RCSessions.cs,
    /// is out of the build until the connection window comes in (it needs the WebRC client SDK);
    /// this file leaves the build then.
    /// </summary>
    public class RCDiskPlaybackDescription
    {
        public RCDiskPlaybackDescription(string descriptionId, string recordingPath)
        {
            DescriptionId = descriptionId;
            RecordingPath = recordingPath;
        }

        public string DescriptionId { get; private set; }
        public string RecordingPath { get; private set; }
    }
}
