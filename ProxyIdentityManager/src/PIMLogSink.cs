/*
 * Adapts the IdentityServer3 logging interface to the proxy logger. GetLogger hands out a delegate
 * bound to ProxyLogger, which maps the IdentityServer3 level to a proxy level and writes enabled
 * messages. Nested and mapped contexts are not supported and return null. The logger field is
 * static, so each new sink replaces the logger that every instance writes to.
 */
using IdentityServer3.Core.Logging;
using Logger = IdentityServer3.Core.Logging.Logger;

using Proxy.Interface.Log;
using Proxy.Log;
using System;

namespace ProxyIdentityManager
{
    public class PIMLogSink : ILogProvider
    {
        private static IPrxLog m_PrxLog = null;

        public PIMLogSink(string component, string prefix)
        {
            m_PrxLog = Proxy.Log.LogManager.InitializeDebugLogger(component, prefix, false) as IPrxLog;
        }

        /// <summary>
        /// Any level not listed falls back to DEBUG.
        /// </summary>
        private Proxy.Interface.Log.LogLevel MapIdSvr3LevelToProxyLevel(IdentityServer3.Core.Logging.LogLevel level)
        {
            switch(level)
            {
                case IdentityServer3.Core.Logging.LogLevel.Debug:
                    return Proxy.Interface.Log.LogLevel.DEBUG;
                case IdentityServer3.Core.Logging.LogLevel.Info:
                    return Proxy.Interface.Log.LogLevel.INFO;
                case IdentityServer3.Core.Logging.LogLevel.Error:
                    return Proxy.Interface.Log.LogLevel.ERROR;
                case IdentityServer3.Core.Logging.LogLevel.Fatal:
                    return Proxy.Interface.Log.LogLevel.ALERT;
                case IdentityServer3.Core.Logging.LogLevel.Warn:
                    return Proxy.Interface.Log.LogLevel.ERROR;
                case IdentityServer3.Core.Logging.LogLevel.Trace:
                    return Proxy.Interface.Log.LogLevel.VERBOSEDEBUG;
                default:
                    return Proxy.Interface.Log.LogLevel.DEBUG;
            }
        }

        /// <summary>
        /// Called with a null messageFunc, this only reports whether the level is enabled, as the
        /// IdentityServer3 logger contract expects. An exception is written whatever the level. An
        /// enabled message is written through WriteDebug with formatParameters as its format
        /// arguments, whatever its original level. The return value says whether the message was
        /// written.
        /// </summary>
        private bool ProxyLogger(IdentityServer3.Core.Logging.LogLevel logLevel,
                                 Func<string> messageFunc,
                                 Exception exception = null,
                                 params object[] formatParameters)
        {
            if (messageFunc == null)
            {
                return m_PrxLog.IsLogLevelEnable(MapIdSvr3LevelToProxyLevel(logLevel));
            }

            if (exception != null)
            {
                m_PrxLog.WriteException(exception);
            }

            if (LogManager.PrxLog.IsLogLevelEnable(MapIdSvr3LevelToProxyLevel(logLevel)))
            {
                m_PrxLog.WriteDebug(messageFunc.Invoke(), formatParameters);
                return true;
            }
            return false;
        }

        public Logger GetLogger(string name)
        {
            return new Logger(ProxyLogger);
        }

        public IDisposable OpenNestedContext(string message)
        {
            return null;
        }

        public IDisposable OpenMappedContext(string key, string value)
        {
            return null;
        }

    }
}
