namespace ProxyHelperManaged
{
  using System.Net;
  using System.Net.NetworkInformation;

  public static partial class HelperUtils
  {
    /// <summary>This machine's fully qualified DNS name in lower case (host.domain, else what DNS gives for the host).</summary>
    public static string GetMachineFQDN()
    {
      IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();
      string host = properties.HostName;
      string domain = properties.DomainName;
      if (!string.IsNullOrEmpty(domain) && domain != "(none)" && !host.EndsWith("." + domain))
      {
        host += "." + domain;
      }
      else if (host.IndexOf('.') < 0)
      {
        try
        {
          host = Dns.GetHostEntry(host).HostName;
        }
        catch (System.Net.Sockets.SocketException)
        {
        }
      }
      return host.ToLowerInvariant();
    }
  }
}
