/*
 * Wraps one log4net logger, named "ProxyLogger" and configured from the application's XML
 * configuration file, behind the IPrxLog interface. Each Write method first asks log4net whether
 * its level is enabled. It then chooses between the plain call and the Format call by whether
 * arguments is null. Because arguments is a params array, a call such as WriteInfo("text") passes
 * an empty array rather than null and still goes through the Format call; only an explicit null
 * takes the plain path. WriteException always logs at Fatal level with the exception attached. For
 * Proxy SDK exceptions that carry an HResult, it adds a message built from their error fields.
 */
using System;

using Proxy.Interface.Log;
using Proxy.PrxException;

namespace Proxy.Log
{
    /// <summary>
    /// 提供对日志的读写
    /// </summary>
    public partial class Logger : IPrxLog
    {
        //log4net提供的日志接口对象
        private readonly log4net.ILog m_logger = null;

        /// <summary>
        /// 构造函数
        /// </summary>
        public Logger()
        {
            // 从配置文件中读取日志配置
            log4net.Config.XmlConfigurator.Configure();

            // 根据日志配置中的名称创建日志对象
            m_logger = log4net.LogManager.GetLogger("ProxyLogger");
        }

        /// <summary>
        /// 写系统错误日志
        /// </summary>
        /// <param name="format">日志格式</param>
        /// <param name="arguments">参数列表</param>
        public void WriteError(string format, params object[] arguments)
        {
            // 如果允许写该级别的日志
            if (m_logger.IsErrorEnabled)
            {
                // 如果没有参数
                if (arguments == null)
                {
                    // 输出日志
                    m_logger.Error(format);
                }
                // 如果有参数
                else
                {
                    // 输出日志
                    m_logger.ErrorFormat(format, arguments);
                }
            }
        }

        /// <summary>
        /// 写调试日志
        /// </summary>
        /// <param name="format">日志格式</param>
        /// <param name="arguments">参数列表</param>
        public void WriteDebug(string format, params object[] arguments)
        {
            // 如果允许写该级别的日志
            if (m_logger.IsErrorEnabled)
            {
                // 如果没有参数
                if (arguments == null)
                {
                    // 输出日志
                    m_logger.Debug(format);
                }
                // 如果有参数
                else
                {
                    // 输出日志
                    m_logger.DebugFormat(format, arguments);
                }
            }
        }

        /// <summary>
        /// 写信息日志
        /// </summary>
        /// <param name="format">日志格式</param>
        /// <param name="arguments">参数列表</param>
        public void WriteInfo(string format, params object[] arguments)
        {
            // 如果允许写该级别的日志
            if (m_logger.IsInfoEnabled)
            {
                // 如果没有参数
                if (arguments == null)
                {
                    // 输出日志
                    m_logger.Info(format);
                }
                // 如果有参数
                else
                {
                    // 输出日志
                    m_logger.InfoFormat(format, arguments);
                }
            }
        }

        /// <summary>
        /// 写警告日志
        /// </summary>
        /// <param name="format">日志格式</param>
        /// <param name="arguments">参数列表</param>
        public void WriteWarning(string format, params object[] arguments)
        {
            // 如果允许写该级别的日志
            if (m_logger.IsWarnEnabled)
            {
                // 如果没有参数
                if (arguments == null)
                {
                    // 输出日志
                    m_logger.Warn(format);
                }
                // 如果有参数
                else
                {
                    // 输出日志
                    m_logger.WarnFormat(format, arguments);
                }
            }
        }

        /// <summary>
        /// 写系统错误日志
        /// </summary>
        /// <param name="ex">异常</param>
        public void WriteException(Exception ex)
        {
            // 如果是Proxy SDK 异常并且存在错误码
            if (ex is ProxySDKException && ((ProxySDKException)ex).PrxHResult != 0)
            {
                // The type test in the condition has already passed, so this cast cannot fail, and
                // it runs only when PrxHResult is nonzero.
                ProxySDKException prxEx = (ProxySDKException)ex;

                // The exception goes in as log4net's second argument so that its own details
                // follow the message. For example, with PrxHResult 5 the message starts "HResult:
                // 5, Error Code", followed by PrxErrorCode and then PrxErrorInfo.
                m_logger.Fatal(
                    string.Format(
                    "HResult: {0}, Error Code {1}, Proxy Error Info {2}",
                    prxEx.PrxHResult,
                    prxEx.PrxErrorCode,
                    prxEx.PrxErrorInfo),
                    ex);
            }
            else
            {
                // This branch handles every other exception, and also any ProxySDKException whose
                // PrxHResult is 0. The message is left empty, so the entry holds only what log4net
                // renders from the exception itself.
                m_logger.Fatal(string.Empty, ex);
            }
        }
    }
}
