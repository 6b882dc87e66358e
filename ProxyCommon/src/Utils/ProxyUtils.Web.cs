using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Proxy.Common.Utils
{
    /// <summary>Helpers of the root site: request input, client address, extension tags.</summary>
    public static partial class ProxyUtils
    {
        /// <summary>Undoes the URI encoding the pages apply to input they send; null gives "".</summary>
        public static string DecodeInput(string input)
        {
            return input == null ? string.Empty : Uri.UnescapeDataString(input);
        }

        public static string GetMachineName()
        {
            return Environment.MachineName;
        }

        /// <summary>The tag name of an extension tag stored as "name=value".</summary>
        public static string ExtractTagName(string extensionTag)
        {
            if (string.IsNullOrEmpty(extensionTag))
                return string.Empty;
            int eq = extensionTag.IndexOf('=');
            return (eq < 0 ? extensionTag : extensionTag.Substring(0, eq)).Trim();
        }

        /// <summary>The value of an extension tag stored as "name=value"; "" without "=".</summary>
        public static string ExtractTagValue(string extensionTag)
        {
            if (string.IsNullOrEmpty(extensionTag))
                return string.Empty;
            int eq = extensionTag.IndexOf('=');
            return eq < 0 ? string.Empty : extensionTag.Substring(eq + 1).Trim();
        }

        /// <summary>
        /// The client's address: X-Forwarded-For plus REMOTE_ADDR are walked from the nearest hop
        /// outward. The direct peer counts unless it is a trusted device (a proxy); the hop just
        /// beyond a trusted device counts when it is outside the local networks (less exceptions)
        /// and is otherwise kept as a fallback, as is the last trusted device. Any other hop
        /// counts at once. Without X-Forwarded-For the peer is the client.
        /// </summary>
        public static string EvaluateClientIpAddress(string xForwardedFor, string remoteAddr, string localNetworkAddresses, string localNetworkAddressExceptions, string trustedDeviceList)
        {
            if (string.IsNullOrEmpty(xForwardedFor))
                return remoteAddr;
            string fallback = string.Empty;
            bool afterTrusted = false;
            try
            {
                foreach (string item in (xForwardedFor + "," + remoteAddr).Split(',').Reverse())
                {
                    string hop = item.Trim();
                    if (hop.StartsWith("["))
                        hop = hop.Substring(1, hop.IndexOf(']') - 1);
                    else if (hop.Count(c => c == ':') == 1)
                        hop = hop.Substring(0, hop.IndexOf(':'));
                    bool trusted, local;
                    try
                    {
                        trusted = IsAddressInNetworkList(hop, trustedDeviceList);
                        local = IsAddressInNetworkList(hop, localNetworkAddresses) && !IsAddressInNetworkList(hop, localNetworkAddressExceptions);
                    }
                    catch (ArgumentException)
                    {
                        continue;
                    }
                    if (hop == remoteAddr && !trusted)
                        return hop;
                    if (trusted)
                    {
                        afterTrusted = true;
                        fallback = hop;
                    }
                    else if (!afterTrusted || !local)
                        return hop;
                    else
                    {
                        afterTrusted = false;
                        fallback = hop;
                    }
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                return string.Empty;
            }
            return string.IsNullOrEmpty(fallback) ? remoteAddr : fallback;
        }

        /// <summary>
        /// Whether an address lies in a list of entries separated by commas, semicolons or spaces:
        /// an address, a network with a prefix length or mask ("10.0.0.0/8", "10.0.0.0/255.0.0.0",
        /// "fd00::/8") or a range ("10.0.0.1-10.0.0.99"). An empty list holds nothing; an address
        /// that does not parse throws ArgumentException.
        /// </summary>
        public static bool IsAddressInNetworkList(string ipAddress, string networkAddressList)
        {
            IPAddress address;
            if (ipAddress == null || !IPAddress.TryParse(ipAddress.Trim(), out address))
                throw new ArgumentException("Not an IP address: '" + ipAddress + "'");
            if (address.IsIPv4MappedToIPv6)
                address = address.MapToIPv4();
            if (string.IsNullOrWhiteSpace(networkAddressList))
                return false;
            byte[] value = address.GetAddressBytes();
            foreach (string entry in networkAddressList.Split(new[] { ',', ';', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = entry.Split('/', '-');
                IPAddress first, second = null;
                if (!IPAddress.TryParse(parts[0], out first) || first.AddressFamily != address.AddressFamily
                    || (parts.Length > 1 && entry.Contains('-') && !IPAddress.TryParse(parts[1], out second)))
                    continue;
                byte[] low = first.GetAddressBytes(), high = low;
                if (second != null)
                    high = second.GetAddressBytes();
                else if (parts.Length > 1)
                {
                    byte[] mask = Mask(parts[1], low.Length);
                    if (mask == null)
                        continue;
                    low = low.Select((b, i) => (byte)(b & mask[i])).ToArray();
                    high = low.Select((b, i) => (byte)(b | ~mask[i])).ToArray();
                }
                if (Compare(low, value) <= 0 && Compare(value, high) <= 0)
                    return true;
            }
            return false;
        }

        private static byte[] Mask(string text, int length)
        {
            int bits;
            IPAddress mask;
            if (int.TryParse(text, out bits) && bits >= 0 && bits <= length * 8)
                return Enumerable.Range(0, length).Select(i => (byte)(0xFF << (8 - Math.Max(0, Math.Min(8, bits - i * 8))))).ToArray();
            if (length == 4 && IPAddress.TryParse(text, out mask) && mask.AddressFamily == AddressFamily.InterNetwork)
                return mask.GetAddressBytes();
            return null;
        }

        private static int Compare(byte[] a, byte[] b)
        {
            for (int i = 0; i < a.Length; i++)
                if (a[i] != b[i])
                    return a[i] < b[i] ? -1 : 1;
            return 0;
        }
    }
}
