namespace ProxyHelperManaged
{
  /// <summary>
  /// Registry locations shared by the installer tools.
  /// </summary>
  public static partial class CommonHelper
  {
    public const string REGKEY_SOFTWARE_PROXYV10_HKLM = @"SOFTWARE\BrisaRix, Inc.\Proxy v10";
    public const string PROXYV10_BUNDLE_REG_PATH = "BundleSettings";
    public const string PROXYV10_WC_REG_PATH = "BrineLio";
  }
}
