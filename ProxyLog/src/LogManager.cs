using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Reflection;

using Proxy.Interface.Log;


namespace Proxy.Log
{
    /// <summary>
    /// 日志管理器
    /// </summary>
    public sealed class LogManager
    {
        // 日志管理类
        private static IPrxLog m_PrxLog = null;

        /// <summary>
        /// 日志类
        /// </summary>
        public static IPrxLog PrxLog
        {
            // Lazily creates the single shared logger on first access, so log4net configuration is
            // read only when logging is first needed.
            get
            {
                // The unlocked check avoids taking the lock on every call once the instance
                // exists.
                if (null == m_PrxLog)
                {
                    lock (syncObj)
                    {
                        // Checked again under the lock because another thread may have created the
                        // logger while this one waited.
                        if (null == m_PrxLog)
                        {
                            // The Logger constructor reads the application configuration file, so
                            // this runs only once for the program.
                            m_PrxLog = new Logger();
                        }
                    }
                }

                return m_PrxLog;
            }
            set
            {
                m_PrxLog = value;
            }
        }

        /// <summary>
        /// Folder of the log files: the app setting "LogDirectory", else Proxy/Logs under the
        /// temporary folder.
        /// </summary>
        public static string LogDirectory
        {
            get
            {
                return ConfigurationManager.AppSettings["LogDirectory"]
                    ?? Path.Combine(Path.GetTempPath(), "Proxy", "Logs");
            }
        }

        /// <summary>
        /// Makes the program's shared logger write to the file NAME.log.
        /// </summary>
        public static IPrxLog InitializeFileLogger(string name)
        {
            m_PrxLog = new Logger(name, Path.Combine(LogDirectory, name + ".log"));
            return m_PrxLog;
        }

        public static IPrxLog InitializeDebugLogger(string component, string prefix, bool isDefault)
        {
            return InitializeDebugLogger(component, prefix, Assembly.GetCallingAssembly(), isDefault, null);
        }

        public static IPrxLog InitializeDebugLogger(string component, string prefix, Assembly assembly)
        {
            return InitializeDebugLogger(component, prefix, assembly, false, null);
        }

        /// <summary>
        /// A component's debug log, the file PREFIX_COMPONENT.log in logDirectory (or LogDirectory);
        /// its first line names the assembly and its version. The default logger becomes the
        /// program's shared PrxLog.
        /// </summary>
        public static IPrxLog InitializeDebugLogger(string component, string prefix, Assembly assembly, bool isDefault, string logDirectory)
        {
            string file = Path.Combine(logDirectory ?? LogDirectory, prefix + "_" + component + ".log");
            IPrxLog log = new Logger(prefix + "." + component, file);
            AssemblyName name = (assembly ?? Assembly.GetCallingAssembly()).GetName();
            log.WriteInfo("{0} logging started: {1} {2}", component, name.Name, name.Version);
            if (isDefault)
            {
                m_PrxLog = log;
            }
            return log;
        }

        /// <summary>
        /// The debug filter flags of a component: the app setting "DebugLogFilterFlags.COMPONENT"
        /// (hexadecimal with 0x, else decimal), else the defaults.
        /// </summary>
        public static ulong GetDebugLogFilterFlags(string component, ulong defaultFlags)
        {
            string value = ConfigurationManager.AppSettings["DebugLogFilterFlags." + component];
            ulong flags;
            if (value != null && value.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                && ulong.TryParse(value.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out flags))
            {
                return flags;
            }
            return (value != null && ulong.TryParse(value, out flags)) ? flags : defaultFlags;
        }

        /// <summary>
        /// 私有构造函数（防止类被实例化）
        /// </summary>
        private LogManager()
        {
        }

        // 控制日志实例初始化的次序
        private static object syncObj = new object();
    }
}
