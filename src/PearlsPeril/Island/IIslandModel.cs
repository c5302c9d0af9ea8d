/*
 * Declares the island's current IslandModus and selected IsoItem, both settable.
 */
namespace PearlsPeril.Island
{
    public interface IIslandModel
    {
         IslandModus Mode { get; set; }
         IsoItem SelectedIsoItem { get; set; }
    }
}
