/*
 * One setting row: a description, two value strings and an integer sort position.
 */
namespace BrineLioRoot.Models
{
  public class GatewayStatsItem
  {
    public string SettingDescription { get; set; }
    public string SettingValue { get; set; }
    public string SettingValue2 { get; set; }
    public int SettingSortOrder { get; set; }
  }
}
