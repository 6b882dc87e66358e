namespace ProxyHelperManaged
{
  using HttpSys;
  using Microsoft.Win32;
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Security.Cryptography;
  using System.Security.Principal;
  using System.Text;

  /// <summary>HTTP.SYS URL reservations. Methods return the HTTP API's Win32 error code, 0 on success.</summary>
  public class HttpSysAPIUtils
  {
    /// <summary>
    /// Reserves Url for Account: listen gives GX, delegate GW, both GA. Throws
    /// IdentityNotMappedException when the account does not exist (an "NT SERVICE\name" account
    /// exists while that service is installed).
    /// </summary>
    public uint AddURL(string Url, string Account, bool AllowListen, bool AllowDelegate, bool ReplaceExisting)
    {
      string rights = AllowListen && AllowDelegate ? "GA" : AllowListen ? "GX" : "GW";
      string sddl = "D:(A;;" + rights + ";;;" + AccountSid(Account) + ")";
      if (ReplaceExisting && HttpApi.QueryUrlAcls().ContainsKey(Url))
      {
        HttpApi.DeleteUrlAcl(Url);
      }
      return HttpApi.SetUrlAcl(Url, sddl);
    }

    public uint RemoveURL(string Url)
    {
      return HttpApi.DeleteUrlAcl(Url);
    }

    /// <summary>Adds to Urls every reservation whose path is Path, e.g. "https://+:443/ws/gws/" for "/ws/gws/".</summary>
    public void QueryURLsForPath(string Path, List<string> Urls)
    {
      foreach (string url in HttpApi.QueryUrlAcls().Keys)
      {
        int hostStart = url.IndexOf("//") + 2;
        int pathStart = url.IndexOf('/', hostStart);
        if (pathStart > 0 && url.Substring(pathStart).Equals(Path, StringComparison.OrdinalIgnoreCase))
        {
          Urls.Add(url);
        }
      }
    }

    private static string AccountSid(string Account)
    {
      const string servicePrefix = @"NT SERVICE\";
      if (!Account.StartsWith(servicePrefix, StringComparison.OrdinalIgnoreCase))
      {
        return new NTAccount(Account).Translate(typeof(SecurityIdentifier)).Value;
      }
      string service = Account.Substring(servicePrefix.Length);
      using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + service))
      {
        if (key == null)
        {
          throw new IdentityNotMappedException("Service account " + Account + " does not exist");
        }
      }
      // A service's SID: S-1-5-80 and the SHA-1 of its upper-case UTF-16 name as five 32-bit words.
      byte[] hash;
      using (SHA1 sha = SHA1.Create())
      {
        hash = sha.ComputeHash(Encoding.Unicode.GetBytes(service.ToUpperInvariant()));
      }
      return "S-1-5-80-" + string.Join("-", Enumerable.Range(0, 5).Select(i => BitConverter.ToUInt32(hash, 4 * i)));
    }
  }
}
