/*
 * Holds a single shared logger, named "WebApps", for the proxy code.
 */
using Proxy.Mono.Utility.PrxLog;

namespace Proxy
{
    internal static class Debug
    {
        internal static Logger Log = new Logger("WebApps");
    }
}
