using System.Runtime.InteropServices;
using Proxy.Common.Utils;

namespace PRXCMNLib
{
    public interface IProxyNetworkUtilities
    {
    }

    [ComImport, Guid("D1290D1B-156A-11D4-8356-00105A6BC646"), CoClass(typeof(ProxyNetworkUtilitiesClass))]
    public interface ProxyNetworkUtilities : IProxyNetworkUtilities2
    {
    }

    /// <summary>
    /// The local-network address check, managed (no COM under Mono): 1 when the address is in the
    /// local network list and not in the exception list, else 0 (list forms: ProxyUtils.IsAddressInNetworkList).
    /// </summary>
    [Guid("D1290AD0-156A-11D4-8356-00105A6BC646")]
    public class ProxyNetworkUtilitiesClass : ProxyNetworkUtilities
    {
        public int EvaluateLocalNetworkAddressWithExceptions(string bstrInputIPAddress, string bstrLocalNetworkAddresses, string bstrLocalNetworkAddressExceptions)
        {
            return ProxyUtils.IsAddressInNetworkList(bstrInputIPAddress, bstrLocalNetworkAddresses)
                && !ProxyUtils.IsAddressInNetworkList(bstrInputIPAddress, bstrLocalNetworkAddressExceptions) ? 1 : 0;
        }
    }
}
