using System;

namespace Proxy.PrxException
{
    /// <summary>
    /// An error reported by the gateway SDK: its HRESULT, the error code it carries and the
    /// gateway's error text ("Unknown error" when the gateway gave none).
    /// </summary>
    public class ProxySDKException : Exception
    {
        public ProxySDKException(int hResult, string errorInfo, Exception innerException = null)
            : base(string.IsNullOrEmpty(errorInfo) ? "Unknown error" : errorInfo, innerException)
        {
            HResult = hResult;
            PrxHResult = hResult;
            PrxErrorCode = hResult & 0xFFFF;
            PrxErrorInfo = string.IsNullOrEmpty(errorInfo) ? "Unknown error" : errorInfo;
        }

        public int PrxHResult { get; private set; }

        public int PrxErrorCode { get; private set; }

        public string PrxErrorInfo { get; private set; }
    }
}
