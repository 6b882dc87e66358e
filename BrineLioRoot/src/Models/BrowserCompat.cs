/*
 * Holds browser details, product and company text, a readiness flag turned into a text label,
 * setting rows and two link strings.
 */
namespace BrineLioRoot.Models
{
  public class BrowserCompat
  {
    public string BrowserInfo { get; set; }

    public string ProductName { get; set; }
    public string ProductVersion { get; set; }
    public string Message { get; set; }
    public string CompanyUrl { get; set; }
    public string CompanyName { get; set; }

    public bool ClickOnceReady { get; set; }
    /// <summary>
    /// Recomputed on each read: false gives NOT LICENSED, true gives LICENSED.
    /// </summary>
    public string ClickOnceResult
    {
      get
      {
        if (!ClickOnceReady) return "NOT LICENSED";
        return "LICENSED";
      }
    }

    public GatewayStatsItemCollection Items { get; set; }

    public string DisplayFFLink { get; set; }
    public string DisplayCLink { get; set; }
  }
}
