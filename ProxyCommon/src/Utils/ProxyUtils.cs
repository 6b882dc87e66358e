using System;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Proxy.Common.Enums;

namespace Proxy.Common.Utils
{
    /// <summary>
    /// Text helpers of the web console and the SDK helpers.
    /// </summary>
    public static partial class ProxyUtils
    {
        /// <summary>HTML-encodes a value for a page or an attribute.</summary>
        public static string EncodeString(string value)
        {
            return WebUtility.HtmlEncode(value);
        }

        /// <summary>Undoes EncodeString, for names that were stored encoded.</summary>
        public static string DecodeString(string value)
        {
            return WebUtility.HtmlDecode(value);
        }

        /// <summary>Escapes a value for a JavaScript string literal.</summary>
        public static string EscapeString(string value)
        {
            return HttpUtility.JavaScriptStringEncode(value);
        }

        /// <summary>
        /// MD5 of the UTF-8 text as 32 hex digits, which Guid parses: the stable id of a virtual
        /// workstation named by the text.
        /// </summary>
        public static string GetMd5Hash(string input)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
                StringBuilder sb = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                {
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }

        /// <summary>The host id of a host key (a two-character prefix and the workstation id): its Guid, or for a
        /// virtual host (the gateway's web services host) the one derived from the MD5 hash, as the import keeps it.</summary>
        public static Guid HostIdOfKey(string hostKey) =>
            Guid.TryParse(hostKey.Substring(2), out Guid id) ? id : Guid.Parse(GetMd5Hash(hostKey.Substring(2)));

        /// <summary>Name of a service, as the audit filter lists them.</summary>
        public static string ServiceDisplay(HostService service)
        {
            switch (service)
            {
                case HostService.RemoteDisplay: return "Remote Control";
                case HostService.Clipboard: return "Clipboard";
                case HostService.FileTransfer: return "File Transfer";
                case HostService.RemotePrinting: return "Remote Printing";
                case HostService.RemoteManagement: return "Remote Management";
                case HostService.Chat: return "Chat";
                case HostService.RemoteSpeaker: return "Remote Speaker";
                case HostService.RemoteTerminal: return "Remote Terminal";
                case HostService.Management: return "Management";
                default: return ((int)service).ToString();
            }
        }

        /// <summary>Formats a time with the user's date/time format; an empty format gives the general form.</summary>
        public static string ToDateTimeString(this DateTime dateTime, string format)
        {
            return dateTime.ToString(format);
        }

        public static string ConvertToCommaDelStr(string[] values)
        {
            return string.Join(",", values);
        }
    }
}
