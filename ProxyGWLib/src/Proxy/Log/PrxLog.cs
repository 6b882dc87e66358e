using System;

namespace Proxy.Log
{
    /// <summary>
    /// Static access to the process logger, as GroupHelper calls it (Proxy.Log.PrxLog.WriteError).
    /// </summary>
    internal static class PrxLog
    {
        public static void WriteError(string format, params object[] arguments)
        {
            LogManager.PrxLog.WriteError(format, arguments);
        }

        public static void WriteException(Exception ex)
        {
            LogManager.PrxLog.WriteException(ex);
        }
    }
}
