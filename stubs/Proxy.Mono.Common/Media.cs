// Plain stand-in for Proxy.Mono.Common's media parts, which wrap FFmpeg's native libraries: only
// the members the web console's connection window calls. It loads and decodes nothing: it looks
// for the native libraries, logs what it found through the logger it is given, and names the
// video orientations a media stream describes.
using System;
using System.IO;
using System.Linq;
using Proxy.Mono.Utility.PrxLog;

namespace Proxy.Mono.Common.Media.FFMPEG
{
    public static class FFmpegBinariesHelper
    {
        private static readonly string[] Folders = { "/usr/lib/x86_64-linux-gnu", "/usr/lib", "/usr/local/lib", AppDomain.CurrentDomain.BaseDirectory };

        /// <summary>The folder holding libavcodec, or null when there is none.</summary>
        public static string BinariesPath { get; private set; }

        public static void RegisterFFmpegBinaries()
        {
            BinariesPath = Folders.FirstOrDefault(f => Directory.Exists(f) && Directory.EnumerateFiles(f, "libavcodec.so*").Any());
        }
    }

    public static class FFmpegHelper
    {
        private static IPrxLog Log;

        public static void SetupLogging(IPrxLog log)
        {
            Log = log;
        }

        public static void RegisterAllCodecs()
        {
            if (FFmpegBinariesHelper.BinariesPath == null)
                Log?.WriteWarning("FFmpeg", Environment.CurrentManagedThreadId, "No FFmpeg libraries found: media streams are not decoded.");
            else
                Log?.WriteInfo("FFmpeg", Environment.CurrentManagedThreadId, "FFmpeg libraries in {0}.", FFmpegBinariesHelper.BinariesPath);
        }
    }
}

namespace Proxy.Mono.Common.MediaDataStream
{
    /// <summary>How a video frame is turned; numbered from 1 (upright), the default the window sends.</summary>
    public enum VideoOrientation
    {
        Portrait = 1,
        LandscapeLeft,
        PortraitUpsideDown,
        LandscapeRight,
    }
}
