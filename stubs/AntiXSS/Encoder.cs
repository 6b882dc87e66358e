// Stand-in for the Anti-XSS library's Encoder, written from the console's callers: white-list
// encoding, everything outside letters, digits and a few safe marks is escaped.
using System.Text;

namespace Microsoft.Security.Application
{
    public static class Encoder
    {
        static bool Safe(char c, string extra) =>
            (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || extra.IndexOf(c) >= 0;

        public static string HtmlEncode(string input, bool useNamedEntities = false) => Html(input, " .,-_", useNamedEntities);

        public static string HtmlAttributeEncode(string input) => Html(input, ".,-_", false);

        static string Html(string input, string safe, bool named)
        {
            if (string.IsNullOrEmpty(input)) return string.Empty;
            var sb = new StringBuilder(input.Length);
            foreach (char c in input)
            {
                // With named entities on, only <, >, & and " get names here and every other unsafe
                // character becomes a decimal reference, whereas the Anti-XSS library also takes
                // names such as &nbsp; and &copy; from its entity table.
                if (Safe(c, safe)) sb.Append(c);
                else if (named && c == '<') sb.Append("&lt;");
                else if (named && c == '>') sb.Append("&gt;");
                else if (named && c == '&') sb.Append("&amp;");
                else if (named && c == '"') sb.Append("&quot;");
                else sb.Append("&#").Append((int)c).Append(';');
            }
            return sb.ToString();
        }

        /// <summary>Escapes for a JavaScript string literal, in single quotes unless emitQuotes is false.</summary>
        public static string JavaScriptEncode(string input, bool emitQuotes = true)
        {
            var sb = new StringBuilder();
            if (emitQuotes) sb.Append('\'');
            foreach (char c in input ?? string.Empty)
            {
                if (Safe(c, " .,-_")) sb.Append(c);
                else if (c < 256) sb.Append("\\x").Append(((int)c).ToString("x2"));
                else sb.Append("\\u").Append(((int)c).ToString("x4"));
            }
            if (emitQuotes) sb.Append('\'');
            return sb.ToString();
        }

        public static string UrlEncode(string input)
        {
            if (string.IsNullOrEmpty(input)) return string.Empty;
            var sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(input))
            {
                char c = (char)b;
                if (Safe(c, ".-_~")) sb.Append(c);
                else sb.Append('%').Append(b.ToString("X2"));
            }
            return sb.ToString();
        }
    }
}
