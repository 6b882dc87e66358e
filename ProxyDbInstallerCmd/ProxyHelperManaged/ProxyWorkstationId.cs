namespace ProxyHelperManaged
{
  using Microsoft.Win32;
  using System;

  /// <summary>
  /// The GUID that names this machine in the product database (PrxComponent.ComponentId), kept in
  /// the registry value WorkstationId under the product key.
  /// </summary>
  public class ProxyWorkstationId
  {
    /// <summary>Guid.Empty when none is stored and CreateIfMissing is false.</summary>
    public Guid GetWorkstationId(bool CreateIfMissing)
    {
      string stored = Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + CommonHelper.REGKEY_SOFTWARE_PROXYV10_HKLM, "WorkstationId", null) as string;
      if (Guid.TryParse(stored, out Guid id))
      {
        return id;
      }
      if (!CreateIfMissing)
      {
        return Guid.Empty;
      }
      id = Guid.NewGuid();
      Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + CommonHelper.REGKEY_SOFTWARE_PROXYV10_HKLM, "WorkstationId", id.ToString("B").ToUpperInvariant());
      return id;
    }
  }
}
