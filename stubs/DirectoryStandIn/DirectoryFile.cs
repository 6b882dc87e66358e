// Stand-in for the Active Directory domain and the Entra ID tenant: accounts, groups and computers
// are read from a text file named by PROXY_DIRECTORY_FILE (or the app setting "DirectoryFile").
// Lines, fields separated by '|', '#' starts a comment:
//   domain|NETBIOS|dns.name
//   entra|tenant.onmicrosoft.com
//   user|AUTHORITY|name|password|display name|email|id|group;group
//   group|AUTHORITY|name|description|id
//   computer|AUTHORITY|name|distinguished name|group DN;group DN
// AUTHORITY is a domain's NetBIOS name or the Entra tenant name.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;

namespace DirectoryStandIn
{
    public class DirectoryAccount
    {
        public string Authority, Name, Password, FriendlyName, Email, Id, DistinguishedName;
        public bool IsGroup;
        public List<string> Groups = new List<string>();
    }

    public partial class DirectoryFile
    {
        public List<KeyValuePair<string, string>> Domains = new List<KeyValuePair<string, string>>();
        public string EntraTenant = "";
        public List<DirectoryAccount> Accounts = new List<DirectoryAccount>();
        public List<DirectoryAccount> Computers = new List<DirectoryAccount>();

        /// <summary>A relative path is taken from the application's base folder.</summary>
        public static string DefaultPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("PROXY_DIRECTORY_FILE") ?? ConfigurationManager.AppSettings["DirectoryFile"];
                return string.IsNullOrEmpty(path) ? path : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
            }
        }

        /// <summary>The directory of the default file; empty when no file is given or it is missing.</summary>
        public static DirectoryFile Load() => Load(DefaultPath);

        public static DirectoryFile Load(string path)
        {
            var directory = new DirectoryFile();
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return directory;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                string[] f = line.Split('|').Select(s => s.Trim()).ToArray();
                string F(int i) => i < f.Length ? f[i] : "";
                List<string> L(int i) => F(i).Split(';').Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
                switch (f[0].ToLowerInvariant())
                {
                    case "domain": directory.Domains.Add(new KeyValuePair<string, string>(F(1), F(2))); break;
                    case "entra": directory.EntraTenant = F(1); break;
                    case "user":
                        directory.Accounts.Add(new DirectoryAccount { Authority = F(1), Name = F(2), Password = F(3), FriendlyName = F(4), Email = F(5), Id = F(6), Groups = L(7) });
                        break;
                    case "group":
                        directory.Accounts.Add(new DirectoryAccount { Authority = F(1), Name = F(2), FriendlyName = F(3), Id = F(4), IsGroup = true });
                        break;
                    case "computer":
                        directory.Computers.Add(new DirectoryAccount { Authority = F(1), Name = F(2), DistinguishedName = F(3), Groups = L(4) });
                        break;
                }
            }
            return directory;
        }

        private static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Checks a password. The user may be "AUTHORITY\name", "name@dns.name" or a bare name
        /// (then the authority given, if any, must match).
        /// </summary>
        public DirectoryAccount Validate(string authority, string userName, string password)
        {
            string name = userName ?? "";
            int slash = name.IndexOf('\\'), at = name.IndexOf('@');
            if (slash > 0)
            {
                authority = name.Substring(0, slash);
                name = name.Substring(slash + 1);
            }
            else if (at > 0)
            {
                string suffix = name.Substring(at + 1);
                var domain = Domains.FirstOrDefault(d => Same(d.Value, suffix));
                authority = domain.Key ?? suffix;
                name = name.Substring(0, at);
            }
            return Accounts.FirstOrDefault(a => !a.IsGroup && Same(a.Name, name)
                && (string.IsNullOrEmpty(authority) || Same(a.Authority, authority)) && a.Password == password);
        }

        /// <summary>Accounts of an authority whose name or display name starts with the text ("*" or "" for all).</summary>
        public List<DirectoryAccount> Search(string authority, string text, bool users, bool groups, int limit)
        {
            text = (text ?? "").Trim('*');
            return Accounts.Where(a => Same(a.Authority, authority) && (a.IsGroup ? groups : users)
                    && (a.Name.StartsWith(text, StringComparison.OrdinalIgnoreCase) || (a.FriendlyName ?? "").StartsWith(text, StringComparison.OrdinalIgnoreCase)))
                .OrderBy(a => a.IsGroup ? 0 : 1).Take(limit).ToList();
        }

        public List<DirectoryAccount> GroupsOf(DirectoryAccount user) =>
            Accounts.Where(g => g.IsGroup && Same(g.Authority, user.Authority) && user.Groups.Any(n => Same(n, g.Name))).ToList();

        public DirectoryAccount Computer(string authority, string name) =>
            Computers.FirstOrDefault(c => Same(c.Authority, authority) && Same(c.Name, name));
    }
}
