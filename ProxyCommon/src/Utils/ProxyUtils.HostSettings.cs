using System.Text.RegularExpressions;

namespace Proxy.Common.Utils
{
    public static partial class ProxyUtils
    {
        /// <summary>
        /// One entry of an address restriction list in a form the list holds: an IPv4 address, with
        /// a count "(n)" or a mask "[m.m.m.m]", or an IPv6 address with an optional "/prefix" (0-128).
        /// </summary>
        public static bool ValidateNetworksValue(string networkValue)
        {
            Match v4 = Regex.Match(networkValue ?? string.Empty, @"^(?<a>[0-9.]+)(\((?<c>\d{1,10})\)|\[(?<m>[0-9.]+)\])?$");
            if (v4.Success)
                return IsValidIPV4Address(v4.Groups["a"].Value) && (!v4.Groups["m"].Success || IsValidIPV4Address(v4.Groups["m"].Value));
            Match v6 = Regex.Match(networkValue ?? string.Empty, @"^(?<a>[0-9A-Fa-f:.]+)(/(?<p>\d{1,3}))?$");
            return v6.Success && v6.Groups["a"].Value.Contains(":") && IsValidIPV6Address(v6.Groups["a"].Value)
                && (!v6.Groups["p"].Success || int.Parse(v6.Groups["p"].Value) <= 128);
        }
    }
}
