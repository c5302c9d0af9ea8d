/*
 * Declares island region handling: the regions config, selectability and unlock checks by item or
 * by position, unlock prices, and conversion between grid positions and region positions.
 */
namespace PearlsPeril.Island
{
    using Config;
    using GameState;
    using Shared;

    public interface IRegionManager
    {
        RegionsConfig RegionsConfig { get; }
        bool IsRegionForItemSelectable(IsoItem item);
        bool IsRegionForGridPositionSelectable(IntVector2 gridPosition);
        Price GetUnlockPrice(IntVector2 regionPosition);
        bool CanUnlockRegion(IntVector2 regionPosition);
        bool CanUnlockRegionForItem(IsoItem isoItem);
        bool IsUnlockableForUser(IsoItem isoItem);
        /// <summary>
        /// The two converters go in opposite directions, grid to region and region to grid.
        /// </summary>
        IntVector2 GridPositionToRegion(IntVector2 gridPosition);
        IntVector2 RegionToGridPosition(IntVector2 regionPosition);
    }
}
