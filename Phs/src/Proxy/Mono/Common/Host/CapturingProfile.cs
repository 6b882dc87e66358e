namespace Proxy.Mono.Common.Host
{
    public enum UserModeImageType
    {
        Unspecified = 0,
        JPEG = 1,
        HDPhoto = 2,
        JPEG2000 = 3,
        Hextile = 4,
        BMP = 5,
        BMPXOR = 6,
    }

    /// <summary>
    /// A named capture profile a user picks: image coding and quality, polling and bandwidth.
    /// </summary>
    public class UserModeProfile
    {
        public string Key;
        public string Description;
        public int ImageType;
        public int ImageQuality;
        public int ForegroundPollingFrequency;
        public int BackgroundPollingFrequency;
        public int CaptureFrequency;
        public int BandwidthLimit;
    }

    /// <summary>
    /// The profile screen capture runs with: the user's profile and the image type and
    /// compression the session settled on.
    /// </summary>
    public class CapturingProfile
    {
        public string Key;
        public UserModeProfile Profile;
        public UserModeImageType ImageType;
        public int Compression;

        public override string ToString()
        {
            return string.Format("{0} ({1}, {2}, quality {3})", Key, Profile?.Description, ImageType, Profile?.ImageQuality);
        }
    }
}
