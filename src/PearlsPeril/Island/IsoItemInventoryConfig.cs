/*
 * Holds a list of inventory requirement entries, each pairing badge and prestige unlock thresholds
 * with a cost.
 */
using System.Collections.Generic;
using Alsanor.MinMVC;

namespace PearlsPeril.Island
{
  public class IsoItemInventoryConfig
  {
    public List<IsoItemInventoryConfigEntry> requirements;
  }

  public class IsoItemInventoryConfigEntry
  {
    public int unlock_badges;
    public int unlock_prestige;
    public int cost;
  }
}
