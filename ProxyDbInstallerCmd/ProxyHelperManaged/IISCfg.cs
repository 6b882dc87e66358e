namespace ProxyHelperManaged
{
  using Microsoft.Web.Administration;
  using System;
  using System.Linq;

  /// <summary>Changes the IIS configuration of the product's web site, logging to the installer session.</summary>
  public class IISCfg
  {
    private readonly IMsi msi;
    private readonly ServerManager server;

    private IISCfg(IMsi Msi, ServerManager Server)
    {
      msi = Msi;
      server = Server;
    }

    /// <param name="Server">IIS to work on; null opens this machine's.</param>
    public static IISCfg CreateInstance(IMsi Msi, ServerManager Server)
    {
      return new IISCfg(Msi, Server ?? new ServerManager());
    }

    private Site GetSite(string SiteName)
    {
      return server.Sites[SiteName] ?? throw new ArgumentException("IIS web site '" + SiteName + "' does not exist");
    }

    /// <summary>
    /// Adds a binding on all addresses for the port; where the site already has one for this
    /// protocol and port, its https certificate (from store My) is replaced instead.
    /// </summary>
    public void AddWebSitePortBinding(string SiteName, string Protocol, int Port, byte[] CertificateHash)
    {
      Site site = GetSite(SiteName);
      Binding binding = site.Bindings.FirstOrDefault(b => b.Protocol == Protocol && b.EndPoint.Port == Port);
      if (binding == null)
      {
        binding = site.Bindings.Add("*:" + Port + ":", Protocol);
      }
      if (Protocol == "https")
      {
        binding.CertificateHash = CertificateHash;
        binding.CertificateStoreName = CertificateHash == null ? null : "My";
      }
      server.CommitChanges();
      msi.Log("IISCfg: site '{0}' has {1} binding on port {2}", SiteName, Protocol, Port);
    }

    public void RemoveWebSitePortBinding(string SiteName, string Protocol, int Port)
    {
      Site site = GetSite(SiteName);
      foreach (Binding binding in site.Bindings.Where(b => b.Protocol == Protocol && b.EndPoint.Port == Port))
      {
        site.Bindings.Remove(binding);
      }
      server.CommitChanges();
      msi.Log("IISCfg: removed {0} binding on port {1} from site '{2}'", Protocol, Port, SiteName);
    }
  }
}
