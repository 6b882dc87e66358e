using System;

namespace Proxy.Mono.Utility.PrxLog
{
    /// <summary>
    /// Lines of a debug category (a bit of Logger.Config.flags): info lines are written only while
    /// the category's flag is set; errors are always written.
    /// </summary>
    public static class InstanceLoggerMask
    {
        public static void WriteInfo(this InstanceLogger log, ulong mask, string format, params object[] arguments)
        {
            if ((Logger.Config.flags & mask) != 0)
                log.WriteInfo(format, arguments);
        }

        public static void WriteError(this InstanceLogger log, ulong mask, string format, params object[] arguments) { log.WriteError(format, arguments); }

        public static void WriteException(this InstanceLogger log, ulong mask, Exception ex) { log.WriteException(ex); }
    }
}
