/*
 * Holds the shared proxy logger, created once by the static constructor before first use. It also
 * builds IdentityServer3 log providers and parent log sinks, each of which sets up its own logger.
 */
using IdentityServer3.Core.Logging;

using Proxy.Interface.Log;
using Proxy.Log;

using Microsoft.Owin;

namespace ProxyIdentityManager
{
    public class LogManager
    {
        private static IPrxLog m_PrxLog = null;
        public static IPrxLog PrxLog { get { return m_PrxLog; } }

        public static ILogProvider GetILogProvider(string component, string prefix)
        {
            return new PIMLogSink(component, prefix);
        }


        public static IParentDiagnosticLogSink GetIParentDiagnosticLogSink(string component, string prefix)
        {
            return new PIMParentLogSink(component, prefix);
        }
        

        static LogManager()
        {
            // The as cast yields null if the result is not an IPrxLog, in which case PrxLog
            // returns null to every caller.
            m_PrxLog = Proxy.Log.LogManager.InitializeDebugLogger("IdentityManager", "PIM", true) as IPrxLog;
        }
    } 
}
