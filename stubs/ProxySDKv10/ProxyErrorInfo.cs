// Stand-in for the gateway SDK's error text object (ProxyErrorInfo): a plain managed class.
using System.ComponentModel;

namespace ProxySDKv10
{
    public class ProxyErrorInfo
    {
        /// <summary>The system's text for a Win32 HRESULT (0x8007xxxx); empty for codes without one.</summary>
        public string MessageForID(uint id)
        {
            return (id & 0xFFFF0000) == 0x80070000 ? new Win32Exception((int)(id & 0xFFFF)).Message : string.Empty;
        }
    }
}
