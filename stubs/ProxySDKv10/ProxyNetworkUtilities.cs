// The gateway SDK's network address check (ProxyNetworkUtilities), as a managed class.
using System.Runtime.InteropServices;
using Proxy.Common.Utils;

namespace ProxySDKv10
{
    public interface IProxyNetworkUtilities
    {
        int EvaluateLocalNetworkAddress(string ipAddress, string networkAddressList);
        int EvaluateLocalNetworkAddressWithExceptions(string ipAddress, string networkAddressList, string exceptionList);
    }

    [ComImport, Guid("F63231F8-2910-11E2-A0AC-005056C00008"), CoClass(typeof(ProxyNetworkUtilitiesClass))]
    public interface ProxyNetworkUtilities : IProxyNetworkUtilities { }

    /// <summary>
    /// The product's address check (Proxy.Common's ProxyUtils.IsAddressInNetworkList): 1 for a match,
    /// 0 otherwise; an address that does not parse throws ArgumentException.
    /// </summary>
    public class ProxyNetworkUtilitiesClass : ProxyNetworkUtilities
    {
        public int EvaluateLocalNetworkAddress(string ipAddress, string networkAddressList)
        {
            return ProxyUtils.IsAddressInNetworkList(ipAddress, networkAddressList) ? 1 : 0;
        }

        public int EvaluateLocalNetworkAddressWithExceptions(string ipAddress, string networkAddressList, string exceptionList)
        {
            return ProxyUtils.IsAddressInNetworkList(ipAddress, networkAddressList)
                && !ProxyUtils.IsAddressInNetworkList(ipAddress, exceptionList) ? 1 : 0;
        }
    }
}
