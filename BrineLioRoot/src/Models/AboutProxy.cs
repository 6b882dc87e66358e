/*
 * Plain data holder for product and company text, a note string and a list of setting rows.
 */
namespace BrineLioRoot.Models
{
  public class AboutProxy
  {
    public string ProductName { get; set; }
    public string ProductVersion { get; set; }
    public string Message { get; set; }
    public string CompanyUrl { get; set; }
    public string CompanyName { get; set; }

    public string NoteDisplay { get; set; }

    public GatewayStatsItemCollection Items { get; set; }
  }
}
