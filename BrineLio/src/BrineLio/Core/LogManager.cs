/*
 * Gives the web console one shared logger, created in the static constructor, and adapts that
 * logger to two external logging interfaces. PIMParentLogSink creates a logger when constructed
 * and writes every line at debug level. WebRCLogger forwards each call to the shared logger and
 * reports its level as the most verbose one enabled.
 */
using System;
using Proxy.Interface.Log;
using Proxy.Log;
using System.Reflection;

namespace BrineLio.Core
{
    /// <summary>
    /// This class serves as a central point of access to the logging functionality.
    /// </summary>
    public class LogManager
    {
        /// <summary>
        /// Assigned by the static constructor, which runs before any static member is accessed, so
        /// PrxLog is set when first read.
        /// </summary>
        static private IPrxLog m_PrxLog = null;
        public static IPrxLog PrxLog { get { return m_PrxLog; } }

        public static Proxy.Interface.Log.IParentDiagnosticLogSink GetIParentDiagnosticLogSink(string component, string prefix)
        {
            return new PIMParentLogSink(component, prefix);
        }

        static LogManager()
        {
            m_PrxLog = Proxy.Log.LogManager.InitializeDebugLogger("WebConsole", "PWC", Assembly.GetExecutingAssembly(), true, null);
        }

        /// <summary>
        /// Returns the library's filter flags for the component and logs them beside the default,
        /// both in hex.
        /// </summary>
        public static ulong GetDebugLogFiterFlags(string component, ulong defaultFlags)
        {
            ulong flags = Proxy.Log.LogManager.GetDebugLogFilterFlags(component, defaultFlags);
            m_PrxLog.WriteDebug(String.Format("GetDebugLogFiterFlags({0}) flags = 0x{1:x} where default = 0x{2:x}", component, flags, defaultFlags));
            return flags;
        }

    }

    // Pim Parent Log Sink
    public class PIMParentLogSink : IParentDiagnosticLogSink
    {
        private static IPrxLog m_PrxLog = null;

        public PIMParentLogSink(string component, string prefix)
        {
            // Creates the logger with the assembly that called this constructor rather than this
            // one.
            m_PrxLog = Proxy.Log.LogManager.InitializeDebugLogger(component, prefix, Assembly.GetCallingAssembly());
        }

        public void WriteLine(string message)
        {
            m_PrxLog.WriteDebug(message);
        }
    }

    // Logging class for WebRC Generic Handler
    public class WebRCLogger : ConnectionWindow.RCConnectionSessions.IRCConnectionLogging
    {
        #region IRCConnectionLogging Members

        /// <summary>
        /// Checks levels from most to least verbose: Debug enabled gives Debug, else Info gives
        /// Info, else Warn gives Warning, and Error when none of those is on.
        /// </summary>
        ConnectionWindow.RCConnectionSessions.RCLogLevel ConnectionWindow.RCConnectionSessions.IRCConnectionLogging.LogLevel
        {
            get
            {
                if (LogManager.PrxLog.IsLogLevelEnable(LogLevel.Debug))
                {
                    return ConnectionWindow.RCConnectionSessions.RCLogLevel.Debug;
                }

                if (LogManager.PrxLog.IsLogLevelEnable(LogLevel.Info))
                {
                    return ConnectionWindow.RCConnectionSessions.RCLogLevel.Info;
                }

                if (LogManager.PrxLog.IsLogLevelEnable(LogLevel.Warn))
                {
                    return ConnectionWindow.RCConnectionSessions.RCLogLevel.Warning;
                }

                return ConnectionWindow.RCConnectionSessions.RCLogLevel.Error;
            }
        }

        public void WriteDebug(string format, params object[] arguments)
        {
            LogManager.PrxLog.WriteDebug(format, arguments);
        }


        public void WriteError(string format, params object[] arguments)
        {
            LogManager.PrxLog.WriteError(format, arguments);
        }

        public void WriteException(Exception ex)
        {
            LogManager.PrxLog.WriteException(ex);
        }

        public void WriteInfo(string format, params object[] arguments)
        {
            LogManager.PrxLog.WriteInfo(format, arguments);
        }

        public void WriteWarning(string format, params object[] arguments)
        {
            LogManager.PrxLog.WriteWarning(format, arguments);
        }

        #endregion
    }
}
