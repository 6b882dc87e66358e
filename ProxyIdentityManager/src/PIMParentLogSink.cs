/*
 * Forwards each diagnostic line to a proxy debug logger; the field is static, so the most recently
 * constructed sink's logger serves every instance.
 */
using Proxy.Interface.Log;
using Proxy.Log;

namespace ProxyIdentityManager
{
    public class PIMParentLogSink : IParentDiagnosticLogSink
    {
        private static IPrxLog m_PrxLog = null;

        public PIMParentLogSink(string component, string prefix)
        {
            m_PrxLog = Proxy.Log.LogManager.InitializeDebugLogger(component, prefix, false) as IPrxLog;
        }

        public void WriteLine(string message)
        {
            m_PrxLog.WriteDebug(message);
        }
    }
}
