using Proxy.Common.Enums;

namespace BrineLio.Core
{
    public partial class GatewayContext
    {
        /// <summary>The gateway's text for a host's last status code.</summary>
        public string GetProxyErrorInfo(LastHostStatus status)
        {
            return GetProxyErrorInfo((int)status);
        }
    }
}
