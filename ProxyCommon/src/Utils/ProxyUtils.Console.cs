using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace Proxy.Common.Utils
{
    // Input checks of the web console's search and network forms.
    public static partial class ProxyUtils
    {
        /// <summary>
        /// A search text as a literal part of a LIKE pattern (MariaDB: backslash escapes): its
        /// %, _ and \ match only themselves. Null stays null (no filter).
        /// </summary>
        public static string EscapeInputStringQuery(string input)
        {
            return input == null ? null : Regex.Replace(input.Trim(), @"[\\%_]", @"\$0");
        }

        /// <summary>Dotted IPv4 address of four decimal parts.</summary>
        public static bool IsValidIPV4Address(string address)
        {
            return !string.IsNullOrEmpty(address) && Regex.IsMatch(address, @"^\d{1,3}(\.\d{1,3}){3}$")
                && IPAddress.TryParse(address, out IPAddress ip) && ip.AddressFamily == AddressFamily.InterNetwork;
        }

        public static bool IsValidIPV6Address(string address)
        {
            return !string.IsNullOrEmpty(address) && address.Contains(":")
                && IPAddress.TryParse(address, out IPAddress ip) && ip.AddressFamily == AddressFamily.InterNetworkV6;
        }

        /// <summary>A hosted subscription name holds only A-Z, a-z, 0-9 and spaces.</summary>
        public static bool ValidateHostedSubscriptionName(string name)
        {
            return !string.IsNullOrEmpty(name) && Regex.IsMatch(name, "^[A-Za-z0-9 ]+$");
        }
    }

    public static partial class TransformUtils
    {
        /// <summary>A date/time typed in a search form (invariant or round-trip text); null when it is not one.</summary>
        public static DateTime? ParseDateTime(string value)
        {
            return DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out DateTime result) ? result : (DateTime?)null;
        }
    }
}
