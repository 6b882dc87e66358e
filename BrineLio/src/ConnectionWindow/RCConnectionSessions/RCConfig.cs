/*
 * Static configuration for the connection window. It registers the CSS and script bundles for the
 * connection and media windows, keeps the site and logging objects, and initializes the FFmpeg
 * library. Initialize reads PrxLog and RcLog, so SetLogging must run before it for FFmpeg to get a
 * logger and for a failure to be logged rather than silently dropped.
 */
using Proxy.Mono.Utility.PrxLog;
using Proxy.WebApps.ClientSDK.WebRC;
using System;
using System.Web;
using System.Web.Optimization;

namespace ConnectionWindow.RCConnectionSessions
{
    public class RCConfig
    {
        #region Static Settings
        public static IConnectionWindowSite CWSite { get; private set; }
        public static IRCConnectionLogging RcLog { get; private set; }
        public static IPrxLog PrxLog { get; private set; }
        public static RCLogLevel RcLogLevel { get; private set; }
        public static ulong PrxDebugFlags { get; private set; }
        public static LogConfig PrxLogConfig
        {
            // A new LogConfig is built on each read, so it reflects the latest SetLogging values
            // rather than a cached copy.
            get
            {                
                return new LogConfig
                {
                    logger = PrxLog,
                    level = RCToPrxLogAdapter.RCToPrxLogLevel(RcLogLevel),
                    flags = PrxDebugFlags
                };
            }
        }
        #endregion

        #region Resource Registration
        public static void RegisterAll()
        {
            var cssBundle = new StyleBundle("~/Content/RCConnectionWindowCSS");
            cssBundle.Include("~/Content/bootstrap.css", "~/Content/RCConnectionWindow.css");

            // "{version}" lets the bundler match the versioned file name; both script bundles
            // share their first seven scripts and differ only in the last two.
            var jsBundle = new ScriptBundle("~/bundles/RCConnectionWindowJS");
            jsBundle.Include("~/Scripts/Base64.js",
                        "~/Scripts/jquery-{version}.js",
                        "~/Scripts/modernizr-BrisaRixCustom-{version}.js",
                        "~/Scripts/bootstrap.js",
                        "~/Scripts/RCCommon.js",
                        "~/Scripts/RCToolbar.js",
                        "~/Scripts/RCProtocol.js",
                        "~/Scripts/RCConnectionWindow.js",
                        "~/Scripts/RCUI.js");

            var jsRCMediaBundle = new ScriptBundle("~/bundles/RCMediaWindowJS");
            jsRCMediaBundle.Include("~/Scripts/Base64.js",
                            "~/Scripts/jquery-{version}.js",
                            "~/Scripts/modernizr-BrisaRixCustom-{version}.js",
                            "~/Scripts/bootstrap.js",
                            "~/Scripts/RCCommon.js",
                            "~/Scripts/RCToolbar.js",
                            "~/Scripts/RCProtocol.js",
                            "~/Scripts/RCMediaController.js",
                            "~/Scripts/RCMediaUI.js");


            // Bundles are served only once added to BundleTable.Bundles.
            BundleTable.Bundles.Add(cssBundle);
            BundleTable.Bundles.Add(jsBundle);

            BundleTable.Bundles.Add(jsRCMediaBundle);
            
        }
        #endregion

        #region Logging
        public static void SetConnectionWindowSite(IConnectionWindowSite cwSite)
        {
            CWSite = cwSite;
        }

        /// <summary>
        /// rcLog must not be null because its LogLevel is read. That level is captured once here,
        /// so later changes on rcLog do not reach RcLogLevel or PrxLogConfig.
        /// </summary>
        public static void SetLogging(IRCConnectionLogging rcLog, ulong prxDebugFlags)
        {
            RcLog = rcLog;
            PrxLog = new RCToPrxLogAdapter(rcLog);
            RcLogLevel = rcLog.LogLevel;
            PrxDebugFlags = prxDebugFlags;
        }
        #endregion

        public static void Initialize()
        {
            // An exception at any step skips the remaining steps. It is caught here and logged
            // only if SetLogging supplied RcLog; otherwise the failure is dropped.
            try
            {
                Proxy.Mono.Common.Media.FFMPEG.FFmpegBinariesHelper.RegisterFFmpegBinaries();
                Proxy.Mono.Common.Media.FFMPEG.FFmpegHelper.SetupLogging(PrxLog);
                Proxy.Mono.Common.Media.FFMPEG.FFmpegHelper.RegisterAllCodecs();
            }
            catch (Exception ex)
            {
                if (RcLog != null)
                {
                    RcLog.WriteError("Error initializing FFmpeg library");
                    RcLog.WriteException(ex);
                }
            }
        }   
    }
}
