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
