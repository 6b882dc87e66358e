/*
 * This part of Logger is a constructor that ties the instance to a log4net logger named name, plus
 * the level check callers make before writing. The first construction for a name builds a
 * size-rolled file appender at filePath and attaches it to that logger. The appender carries the
 * same name, which is how a later construction with that name sees the setup is done. That later
 * construction reuses the existing file and ignores its own filePath.
 */
using System;
using System.Configuration;
using System.IO;

using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;

using Proxy.Interface.Log;

namespace Proxy.Log
{
    public partial class Logger
    {
        /// <summary>
        /// A logger of its own name that writes to its own file, whatever the configuration file
        /// holds. The level comes from the app setting "LogLevel" (a log4net level name), else DEBUG.
        /// </summary>
        internal Logger(string name, string filePath)
        {
            Hierarchy hierarchy = (Hierarchy)log4net.LogManager.GetRepository(typeof(Logger).Assembly);
            log4net.Repository.Hierarchy.Logger logger = (log4net.Repository.Hierarchy.Logger)hierarchy.GetLogger(name);
            if (logger.GetAppender(name) == null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                PatternLayout layout = new PatternLayout("%date [%thread] %-5level %message%newline");
                layout.ActivateOptions();
                RollingFileAppender appender = new RollingFileAppender
                {
                    Name = name,
                    File = filePath,
                    AppendToFile = true,
                    Layout = layout,
                    RollingStyle = RollingFileAppender.RollingMode.Size,
                    MaximumFileSize = "10MB",
                    MaxSizeRollBackups = 5,
                    LockingModel = new FileAppender.MinimalLock(),
                };
                appender.ActivateOptions();
                logger.AddAppender(appender);
                // With additivity off, these lines stay out of the root logger's appenders and
                // land only in this file.
                logger.Additivity = false;
                // LevelMap gives null for a name it does not know, which falls back to Debug. For
                // example, a setting of "WARN" keeps Warn and above, while "nonsense" keeps Debug
                // and above.
                logger.Level = hierarchy.LevelMap[ConfigurationManager.AppSettings["LogLevel"] ?? "DEBUG"] ?? Level.Debug;
                hierarchy.Configured = true;
            }
            m_logger = log4net.LogManager.GetLogger(typeof(Logger).Assembly, name);
        }

        public bool IsLogLevelEnable(LogLevel level)
        {
            // IsEnabledFor uses the logger's effective level, which counts a level inherited from
            // a parent logger.
            return m_logger.Logger.IsEnabledFor(ToLog4NetLevel(level));
        }

        private static Level ToLog4NetLevel(LogLevel level)
        {
            switch (level)
            {
                case LogLevel.VERBOSEDEBUG: return Level.Verbose;
                case LogLevel.DEBUG: return Level.Debug;
                case LogLevel.INFO: return Level.Info;
                case LogLevel.Warn: return Level.Warn;
                case LogLevel.ERROR: return Level.Error;
                // Any other value maps to Alert, which is above Error. Such a level therefore
                // passes unless the logger's level is set above Alert.
                default: return Level.Alert;
            }
        }
    }
}
