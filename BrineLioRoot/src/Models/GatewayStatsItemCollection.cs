/*
 * Named list type for setting rows, inheriting all List behaviour unchanged.
 */
using System.Collections.Generic;

namespace BrineLioRoot.Models
{
  public class GatewayStatsItemCollection : List<GatewayStatsItem>
  {
  }
}
