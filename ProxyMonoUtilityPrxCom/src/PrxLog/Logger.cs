/*
 * Sends every module's lines through one process-wide LogConfig. Each line first passes a level
 * gate, then goes either to the installed IPrxLog sink or, while no sink is set, to Trace,
 * formatted here. The sink receives the module name, thread id, format and raw arguments and does
 * its own formatting. A Logger holds only its module name and reads Config on every call, so
 * replacing Config or its logger field takes effect on the next line. InstanceLogger wraps a
 * Logger and puts a per-object tag in front of every format.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace Proxy.Mono.Utility.PrxLog
{
    /// <summary>
    /// A lower value is more severe. A line is written when its level is at or below Config.level,
    /// and None is never written.
    /// </summary>
    public enum LogLevel
    {
        None = 0,
        Error = 1,
        Warning = 2,
        Info = 3,
        Debug = 4,
    }

    /// <summary>
    /// A log sink: each line comes with the module that wrote it and the thread id.
    /// </summary>
    public interface IPrxLog
    {
        void WriteDebug(string module, int threadId, string format, params object[] arguments);
        void WriteError(string module, int threadId, string format, params object[] arguments);
        void WriteException(string module, int threadId, Exception ex);
        void WriteInfo(string module, int threadId, string format, params object[] arguments);
        void WriteWarning(string module, int threadId, string format, params object[] arguments);
        IntPtr LoggerContext { get; set; }
    }

    /// <summary>
    /// Where the modules' lines go, up to which level, and the debug filter flags.
    /// </summary>
    public class LogConfig
    {
        public IPrxLog logger;
        /// <summary>
        /// The default is Info, so Debug lines are dropped until level is raised to Debug.
        /// </summary>
        public LogLevel level = LogLevel.Info;
        public ulong flags;
    }

    /// <summary>
    /// The logger of one module. Its lines go to Logger.Config's sink, or to Trace while none is
    /// set, when their level is within the configured one.
    /// </summary>
    public class Logger
    {
        public static LogConfig Config { get; set; } = new LogConfig();

        public Logger(string module)
        {
            Module = module;
        }

        public string Module { get; private set; }

        public bool IsEnabled(LogLevel level)
        {
            // With Config.level at Warning (2), Error (1) and Warning (2) pass while Info (3) and
            // Debug (4) do not. A configured level of None (0) stops every line.
            return level != LogLevel.None && level <= Config.level;
        }

        public void WriteDebug(string format, params object[] arguments) { Write(LogLevel.Debug, format, arguments); }
        public void WriteInfo(string format, params object[] arguments) { Write(LogLevel.Info, format, arguments); }
        public void WriteWarning(string format, params object[] arguments) { Write(LogLevel.Warning, format, arguments); }
        public void WriteError(string format, params object[] arguments) { Write(LogLevel.Error, format, arguments); }

        public void WriteException(Exception ex)
        {
            // Exceptions pass or fail the same gate as Error lines.
            if (!IsEnabled(LogLevel.Error))
                return;
            IPrxLog sink = Config.logger;
            if (sink != null)
                sink.WriteException(Module, Thread.CurrentThread.ManagedThreadId, ex);
            else
                Trace.WriteLine(string.Format("{0}::{1}:: {2}", Module, Thread.CurrentThread.ManagedThreadId, ex));
        }

        private void Write(LogLevel level, string format, object[] arguments)
        {
            if (!IsEnabled(level))
                return;
            int threadId = Thread.CurrentThread.ManagedThreadId;
            // The sink is read once into a local, so one line goes wholly to the sink or wholly to
            // Trace even if Config.logger changes meanwhile.
            IPrxLog sink = Config.logger;
            if (sink == null)
            {
                // string.Format runs only when there are arguments, so a bare message containing
                // literal braces does not throw.
                string text = (arguments == null || arguments.Length == 0) ? format : string.Format(format, arguments);
                // Example: module "Net", thread 7, Warning and "lost link" give "Net::7:: Warning
                // lost link".
                Trace.WriteLine(string.Format("{0}::{1}:: {2} {3}", Module, threadId, level, text));
                return;
            }
            switch (level)
            {
                case LogLevel.Debug: sink.WriteDebug(Module, threadId, format, arguments); break;
                case LogLevel.Info: sink.WriteInfo(Module, threadId, format, arguments); break;
                case LogLevel.Warning: sink.WriteWarning(Module, threadId, format, arguments); break;
                // None never reaches this point because IsEnabled rejects it, so default only
                // handles Error.
                default: sink.WriteError(Module, threadId, format, arguments); break;
            }
        }
    }

    /// <summary>
    /// A module's logger for one object: each line starts with the object's type and hash code.
    /// </summary>
    public class InstanceLogger
    {
        private readonly Logger logger;
        private readonly string prefix;

        public InstanceLogger(Logger logger, object instance)
        {
            this.logger = logger;
            // The tag is joined to a format string that later goes through string.Format, so any
            // braces in it are doubled to stay literal. For a hash code of 42, the tag reads
            // "[Session#2a] " for a type named Session.
            prefix = string.Format("[{0}#{1:x}] ", instance.GetType().Name, instance.GetHashCode()).Replace("{", "{{").Replace("}", "}}");
        }

        public void WriteDebug(string format, params object[] arguments) { logger.WriteDebug(prefix + format, arguments); }
        public void WriteInfo(string format, params object[] arguments) { logger.WriteInfo(prefix + format, arguments); }
        public void WriteWarning(string format, params object[] arguments) { logger.WriteWarning(prefix + format, arguments); }
        public void WriteError(string format, params object[] arguments) { logger.WriteError(prefix + format, arguments); }
        /// <summary>
        /// An exception goes through without the instance tag.
        /// </summary>
        public void WriteException(Exception ex) { logger.WriteException(ex); }
    }
}
