// The gateway SDK's network address check (ProxyNetworkUtilities), as a managed class.
using System;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;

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
    /// Lists hold entries separated by commas, semicolons or spaces: an address ("10.1.2.3"), a
    /// prefix ("10.0.0.0/8", "fd00::/8") or a range ("10.0.0.1-10.0.0.99"). Answers 1 for a match, 0 otherwise;
    /// an address that does not parse throws ArgumentException.
    /// </summary>
    public class ProxyNetworkUtilitiesClass : ProxyNetworkUtilities
    {
        public int EvaluateLocalNetworkAddress(string ipAddress, string networkAddressList)
        {
            return InList(Parse(ipAddress), networkAddressList) ? 1 : 0;
        }

        public int EvaluateLocalNetworkAddressWithExceptions(string ipAddress, string networkAddressList, string exceptionList)
        {
            IPAddress address = Parse(ipAddress);
            return InList(address, networkAddressList) && !InList(address, exceptionList) ? 1 : 0;
        }

        private static IPAddress Parse(string text)
        {
            IPAddress address;
            if (text == null || !IPAddress.TryParse(text.Trim(), out address))
                throw new ArgumentException("Not an IP address: '" + text + "'");
            return address.IsIPv4MappedToIPv6 ? address.MapToIPv4() : address;
        }

        private static bool InList(IPAddress address, string list)
        {
            if (string.IsNullOrWhiteSpace(list))
                return false;
            return list.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries).Any(entry => Matches(address, entry.Trim()));
        }

        private static bool Matches(IPAddress address, string entry)
        {
            byte[] value = address.GetAddressBytes();
            int slash = entry.IndexOf('/'), dash = entry.IndexOf('-');
            IPAddress low, high;
            if (slash > 0)
            {
                int bits;
                if (!IPAddress.TryParse(entry.Substring(0, slash), out low) || !int.TryParse(entry.Substring(slash + 1), out bits))
                    return false;
                byte[] net = low.GetAddressBytes();
                if (net.Length != value.Length || bits < 0 || bits > net.Length * 8)
                    return false;
                for (int i = 0; i < net.Length; i++)
                {
                    int keep = Math.Max(0, Math.Min(8, bits - i * 8));
                    byte mask = (byte)(0xFF << (8 - keep));
                    if ((net[i] & mask) != (value[i] & mask))
                        return false;
                }
                return true;
            }
            if (dash > 0)
            {
                if (!IPAddress.TryParse(entry.Substring(0, dash), out low) || !IPAddress.TryParse(entry.Substring(dash + 1), out high))
                    return false;
                return Compare(low.GetAddressBytes(), value) <= 0 && Compare(value, high.GetAddressBytes()) <= 0;
            }
            return IPAddress.TryParse(entry, out low) && low.Equals(address);
        }

        private static int Compare(byte[] a, byte[] b)
        {
            if (a.Length != b.Length)
                return a.Length < b.Length ? -1 : 1;
            for (int i = 0; i < a.Length; i++)
                if (a[i] != b[i])
                    return a[i] < b[i] ? -1 : 1;
            return 0;
        }
    }
}
