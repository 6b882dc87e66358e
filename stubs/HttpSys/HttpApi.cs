// Stand-in for HTTP.SYS, the host's HTTP Server API (httpapi.dll): the URL reservation (urlacl)
// table, one "url<TAB>sddl" line each, in the file named by HTTPSYS_URLACL_FILE, else
// <CommonApplicationData>/httpsys/urlacl.txt. Return values are Win32 error codes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace HttpSys
{
    public static class HttpApi
    {
        public const uint NO_ERROR = 0, ERROR_FILE_NOT_FOUND = 2, ERROR_INVALID_PARAMETER = 87, ERROR_ALREADY_EXISTS = 183;

        public static string StorePath =>
            Environment.GetEnvironmentVariable("HTTPSYS_URLACL_FILE")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "httpsys", "urlacl.txt");

        /// <summary>Reservations by URL (compared without case), with their SDDL.</summary>
        public static Dictionary<string, string> QueryUrlAcls()
        {
            var acls = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (File.Exists(StorePath))
            {
                foreach (string line in File.ReadAllLines(StorePath).Where(l => l.Contains('\t')))
                {
                    string[] parts = line.Split('\t');
                    acls[parts[0]] = parts[1];
                }
            }
            return acls;
        }

        /// <summary>A URL must be http(s)://host:port/path/ with the trailing slash.</summary>
        public static uint SetUrlAcl(string url, string sddl)
        {
            // No caller rights are checked here, while HTTP.SYS refuses to add or delete a
            // reservation for a caller without administrator rights and returns
            // ERROR_ACCESS_DENIED.
            if (!IsValidUrlPrefix(url) || string.IsNullOrEmpty(sddl))
                return ERROR_INVALID_PARAMETER;
            var acls = QueryUrlAcls();
            if (acls.ContainsKey(url))
                return ERROR_ALREADY_EXISTS;
            acls[url] = sddl;
            Save(acls);
            return NO_ERROR;
        }

        public static uint DeleteUrlAcl(string url)
        {
            var acls = QueryUrlAcls();
            if (!acls.Remove(url))
                return ERROR_FILE_NOT_FOUND;
            Save(acls);
            return NO_ERROR;
        }

        private static bool IsValidUrlPrefix(string url)
        {
            if (url == null || !url.EndsWith("/") || !(url.StartsWith("http://") || url.StartsWith("https://")))
                return false;
            string hostPort = url.Substring(url.IndexOf("//") + 2).Split('/')[0];
            int colon = hostPort.LastIndexOf(':');
            return colon > 0 && ushort.TryParse(hostPort.Substring(colon + 1), out ushort port) && port > 0;
        }

        private static void Save(Dictionary<string, string> acls)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(StorePath)));
            File.WriteAllLines(StorePath, acls.Select(a => a.Key + "\t" + a.Value));
        }
    }
}
