/*
 * Adapts the IMsi interface expected by ProxyHelperManaged to a non-interactive tool. Log calls
 * are written to the product log, while property, diagnostic-value and dialog calls return fixed
 * answers without storing or showing anything.
 */
using System;
using ProxyHelperManaged;

namespace ProxyServerConfigUtil
{
    public class LoggingHelper : IMsi
    {
        public string FormatString(string LineToWrite)
        {
            return LineToWrite;
        }

        public uint GetInstallDiagnosticValue(string Name, uint DefaultValue)
        {
            return DefaultValue;
        }

        public string GetProperty(string PropertyName, bool Format = false)
        {
            return "";
        }

        public void Log(Exception exc)
        {
            Proxy.Log.LogManager.PrxLog.WriteException(exc);    
        }

        public void Log(string Format, params object[] Arguments)
        {
            Proxy.Log.LogManager.PrxLog.WriteInfo(Format, Arguments);
        }

        /// <summary>
        /// Caption is dropped; only the formatted message is logged.
        /// </summary>
        public void ReportDiagnostic(string Caption, string MessageFmt, params object[] Arguments)
        {
            Proxy.Log.LogManager.PrxLog.WriteInfo(MessageFmt, Arguments);
        }

        public bool SetProperty(string PropertyName, string PropertyValue)
        {
            return true;
        }

        /// <summary>
        /// Returns 0 without displaying a dialog.
        /// </summary>
        public uint ShowErrorDialog(MessageBoxFlags MBFlags, string Format, params object[] Arguments)
        {
            return 0;
        }
    }
}
