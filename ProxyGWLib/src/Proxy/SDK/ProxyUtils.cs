using System;
using System.Globalization;
using System.Net;

namespace Proxy.SDK
{
    /// <summary>
    /// The conversions of gateway values the import helpers use (they call them as
    /// Proxy.Common.Utils.ProxyUtils members; that class is not partial, so they are held here,
    /// in the helpers' own namespace, which takes precedence over their using directives).
    /// </summary>
    internal static class ProxyUtils
    {
        public static string GetMd5Hash(string input)
        {
            return Proxy.Common.Utils.ProxyUtils.GetMd5Hash(input);
        }

        /// <summary>Gateway object keys are hexadecimal numbers, optionally with 0x.</summary>
        public static long ConvertIdToLong(string id)
        {
            string hex = id.Trim();
            if (hex.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                hex = hex.Substring(2);
            return long.Parse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
        }

        /// <summary>The DNS name of an address, or the address itself when it does not resolve.</summary>
        public static string IpToServerName(string address)
        {
            try
            {
                return Dns.GetHostEntry(address).HostName;
            }
            catch (Exception)
            {
                return address;
            }
        }

        /// <summary>"TCP:2303" gives "TCP".</summary>
        public static string GetProtocol(string protocol)
        {
            if (protocol == null)
                return null;
            int colon = protocol.IndexOf(':');
            return colon < 0 ? protocol : protocol.Substring(0, colon);
        }

        /// <summary>"TCP:2303" gives 2303; no port gives 0.</summary>
        public static int GetPort(string protocol)
        {
            int colon = protocol == null ? -1 : protocol.IndexOf(':');
            int port;
            return colon >= 0 && int.TryParse(protocol.Substring(colon + 1), out port) ? port : 0;
        }
    }

    /// <summary>Account name handling of the security import (see ProxyUtils on why it is here).</summary>
    internal static class TransformUtils
    {
        public static string UserSIDToName(System.Security.Principal.SecurityIdentifier sid)
        {
            return Proxy.Common.Utils.TransformUtils.UserSIDToName(sid);
        }

        /// <summary>Splits DOMAIN\user or user@domain; a bare name has an empty domain.</summary>
        public static void ParseUserName(string userName, out string domain, out string account)
        {
            int slash = userName.IndexOf('\\');
            int at = userName.LastIndexOf('@');
            if (slash >= 0)
            {
                domain = userName.Substring(0, slash);
                account = userName.Substring(slash + 1);
            }
            else if (at >= 0)
            {
                domain = userName.Substring(at + 1);
                account = userName.Substring(0, at);
            }
            else
            {
                domain = string.Empty;
                account = userName;
            }
        }
    }
}
