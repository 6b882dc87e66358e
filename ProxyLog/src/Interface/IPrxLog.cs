using System;

namespace Proxy.Interface.Log
{
    /// <summary>
    /// Severity of a log line, from the most to the least verbose. Debug, Info and Warn are the
    /// names some callers use for the same levels.
    /// </summary>
    public enum LogLevel
    {
        VERBOSEDEBUG = 0,
        DEBUG = 1,
        INFO = 2,
        Warn = 3,
        ERROR = 4,
        ALERT = 5,
        Debug = DEBUG,
        Info = INFO,
    }

    /// <summary>
    /// The product's logging interface.
    /// </summary>
    public interface IPrxLog
    {
        void WriteError(string format, params object[] arguments);
        void WriteDebug(string format, params object[] arguments);
        void WriteInfo(string format, params object[] arguments);
        void WriteWarning(string format, params object[] arguments);
        void WriteException(Exception ex);
        bool IsLogLevelEnable(LogLevel level);
    }

    /// <summary>
    /// A sink that a library writes its diagnostic lines to; the hosting program supplies it.
    /// </summary>
    public interface IParentDiagnosticLogSink
    {
        void WriteLine(string message);
    }
}
