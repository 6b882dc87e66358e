namespace BrandInfoManaged
{
  using System.Drawing;

  /// <summary>
  /// Brand texts. The real branding is not in the tree: these are neutral placeholders taken from
  /// names the tree uses (product "Proxy", company "Proxy Networks, Inc.").
  /// </summary>
  public static class Resource1
  {
    private static Bitmap dialogBanner;

    public static string ProductName => "Proxy";

    public static string CompanyName => "Proxy Networks, Inc.";

    public static string BrandedCopyrightCompany => CompanyName;

    public static string BrandedCopyrightNoticeComplete => "Copyright (c) " + BrandedCopyrightCompany + " All rights reserved.";

    /// <summary>Blank 493x58 banner image for the installer wizard.</summary>
    public static Bitmap DialogBanner => dialogBanner ?? (dialogBanner = new Bitmap(493, 58));
  }
}
