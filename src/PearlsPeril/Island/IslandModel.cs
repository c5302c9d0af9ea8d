/*
 * Holds the island's current mode and the currently selected iso item.
 */
namespace PearlsPeril.Island
{
  public class IslandModel : IIslandModel
  {
    public IslandModus Mode { get; set; }

    public IsoItem SelectedIsoItem { get; set; }
  }
}
