/*
 * Static front for one shared logger under the module name "Phs"; each method forwards its format
 * and arguments, or the exception, to the Logger method of the same level.
 */
using System;
using Proxy.Mono.Utility.PrxLog;

namespace Proxy
{
    /// <summary>
    /// The Mac host services' module logger.
    /// </summary>
    public static class Debug
    {
        public static Logger Log = new Logger("Phs");

        public static void WriteDebug(string format, params object[] arguments) { Log.WriteDebug(format, arguments); }
        public static void WriteInfo(string format, params object[] arguments) { Log.WriteInfo(format, arguments); }
        public static void WriteError(string format, params object[] arguments) { Log.WriteError(format, arguments); }
        public static void WriteException(Exception ex) { Log.WriteException(ex); }
    }
}
