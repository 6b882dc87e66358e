/*
 * Holds the library's log in a static field that starts as a debug logger and is swapped for a
 * wrapper around a host's sink by SetParentLogger. A reference taken from PrxLog before the swap
 * keeps writing to the debug logger.
 */
using Proxy.Interface.Log;

namespace Proxy.Identity.Log
{
    /// <summary>
    /// The library's log: its own debug log until a hosting service hands in its sink, then lines
    /// go to that sink.
    /// </summary>
    public static class LogManager
    {
        private static IPrxLog prxLog_ = Proxy.Log.LogManager.InitializeDebugLogger("PIMInterfaceLib", "PIMLIB", false);

        public static IPrxLog PrxLog => prxLog_;

        public static void SetParentLogger(IParentDiagnosticLogSink sink)
        {
            // A null sink leaves the current log in place; a later non-null sink replaces an
            // earlier wrapper.
            if (sink != null)
                prxLog_ = new ParentSinkLog(sink);
        }

        private class ParentSinkLog : IPrxLog
        {
            private readonly IParentDiagnosticLogSink sink_;
            public ParentSinkLog(IParentDiagnosticLogSink sink) { sink_ = sink; }

            /// <summary>
            /// With no arguments the format is written as given, braces and all: ("WARN", "{x}")
            /// writes "WARN {x}".
            /// </summary>
            private void Write(string level, string format, object[] arguments) =>
                sink_.WriteLine(level + " " + (arguments == null || arguments.Length == 0 ? format : string.Format(format, arguments)));

            public void WriteError(string format, params object[] arguments) => Write("ERROR", format, arguments);
            public void WriteDebug(string format, params object[] arguments) => Write("DEBUG", format, arguments);
            public void WriteInfo(string format, params object[] arguments) => Write("INFO", format, arguments);
            public void WriteWarning(string format, params object[] arguments) => Write("WARN", format, arguments);
            public void WriteException(System.Exception ex) => Write("ERROR", "{0}", new object[] { ex });
            /// <summary>
            /// Every level reports enabled, so this wrapper filters nothing.
            /// </summary>
            public bool IsLogLevelEnable(LogLevel level) => true;
        }
    }
}
