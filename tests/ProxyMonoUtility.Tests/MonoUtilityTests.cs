/*
 * Tests for the module logger in Mono Utility and for WebAppError. The Sink prefixes each level's
 * output with one letter, so a single list shows both which calls got past the level filter set
 * through the static Logger.Config and their formatted text. InstanceLogger wraps a module Logger
 * and tags each line with its owner.
 */
using System;
using System.Collections.Generic;

using Proxy.Mono.Utility.PrxLog;
using Proxy.WebApps.ClientSDK.WebApps;
using Xunit;

namespace ProxyMonoUtility.Tests
{
    public class MonoUtilityTests
    {
        private class Sink : IPrxLog
        {
            public readonly List<string> Lines = new List<string>();
            public void WriteDebug(string module, int threadId, string format, params object[] arguments) { Lines.Add("D " + module + " " + string.Format(format, arguments)); }
            public void WriteError(string module, int threadId, string format, params object[] arguments) { Lines.Add("E " + module + " " + string.Format(format, arguments)); }
            public void WriteException(string module, int threadId, Exception ex) { Lines.Add("X " + module + " " + ex.Message); }
            public void WriteInfo(string module, int threadId, string format, params object[] arguments) { Lines.Add("I " + module + " " + string.Format(format, arguments)); }
            public void WriteWarning(string module, int threadId, string format, params object[] arguments) { Lines.Add("W " + module + " " + string.Format(format, arguments)); }
            public IntPtr LoggerContext { get; set; }
        }

        [Fact]
        public void ModuleLoggerForwardsToTheSinkWithinTheConfiguredLevel()
        {
            var sink = new Sink();
            // At level Info, debug lines are dropped while info and error lines go through.
            Logger.Config = new LogConfig { logger = sink, level = LogLevel.Info };
            var log = new Logger("WebApps");
            var instance = new InstanceLogger(log, "owner");

            log.WriteInfo("started {0}", 1);
            log.WriteDebug("not written");
            instance.WriteError("failed {0}", "x");

            // The instance logger adds [type#hash] before the text, with the owner's type name and
            // its hash code in lowercase hex. The hash is computed at run time because string hash
            // codes can differ between processes.
            Assert.Equal(new[] { "I WebApps started 1", "E WebApps [String#" + "owner".GetHashCode().ToString("x") + "] failed x" }, sink.Lines);
        }

        [Fact]
        public void WebAppErrorKeepsAPlainExceptionsMessageAndLooksUpOtherCodes()
        {
            // A plain exception keeps its own message as ErrorMessage.
            Assert.Equal("plain", new WebAppError(new Exception("plain")).ErrorMessage);

            var coded = new WebAppError(unchecked((int)0x80072EE2));
            Assert.Equal(unchecked((int)0x80072EE2), coded.ErrorCode);
            // A bare code is kept as given, and its message is looked up, with the code shown in
            // lowercase hex.
            Assert.Equal("Unknown error 0x80072ee2", coded.ErrorMessage);
        }
    }
}
