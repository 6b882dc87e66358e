using System.Linq;
using System.Text.RegularExpressions;

namespace Proxy.Common.Utils
{
    // Input checks of the web console's popups, reports and recordings.
    public static partial class ProxyUtils
    {
        private static readonly Regex KeyPattern = new Regex(@"^[A-Za-z0-9{}_=\-]{1,255}$");

        /// <summary>A gateway object key (host, session, client, group): hex id, GUID (braces allowed), name of letters/digits, or "w=" + a workstation id.</summary>
        public static bool ValidateKeyPattern(string key)
        {
            return key != null && KeyPattern.IsMatch(key);
        }

        /// <summary>
        /// A security row's unique id on a gateway ("gwy") or host ("hst") list: "AllowS-1-...", an
        /// account SID, or "inherited|SID|{parent}"; each part a key, one part a SID.
        /// </summary>
        public static bool ValidateUniqueId(string uniqueId, string kind)
        {
            if (string.IsNullOrEmpty(uniqueId) || (kind != "gwy" && kind != "hst"))
                return false;
            var parts = uniqueId.Split('|');
            return parts.Length <= 3 && parts.All(ValidateKeyPattern) && Regex.IsMatch(uniqueId, @"S-1-\d+(-\d+)*");
        }

        /// <summary>A search form's text as a literal LIKE fragment (see EscapeInputStringQuery); empty text is no filter.</summary>
        public static string EscapeInputString(string input)
        {
            return string.IsNullOrWhiteSpace(input) ? null : EscapeInputStringQuery(input);
        }

        /// <summary>The kind of host a Transience code names (negative: its recordings).</summary>
        public static string GetTransienceDescriptionString(int transience)
        {
            switch (transience)
            {
                case 0: return "Installed Host";
                case 1: return "Host for RDS";
                case 2: return "Session Host on Demand";
                case 4: return "Host for VDI";
                case 5: return "Pinned Host on Demand";
                case -1: return "Host for RDS Recordings";
                case -2: return "Host on Demand Recordings";
                case -4: return "Host for VDI Recordings";
                default: return transience < 0 ? "Transient Host Recordings" : "Host";
            }
        }
    }
}
