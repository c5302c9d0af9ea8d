/*
 * Answers region questions for the island grid. It maps tile grid positions to regions of 5 tiles,
 * reads unlock state from the saved regions array, and checks unlock prices against the player's
 * resources. A region is selectable when one of its four orthogonal neighbours holds a value above
 * zero. An item is unlockable by the user only when it is a cloud, its region's price can be paid,
 * and that region is selectable.
 */
using PearlsPeril.Config;
using PearlsPeril.GameState;
using PearlsPeril.GameStateServices;
using PearlsPeril.Shared;
using Alsanor.MinMVC;

namespace PearlsPeril.Island
{
    public class RegionManager : IRegionManager
    {
        [Inject] public IResourceManager resourceManager;
        [Inject] public IConfigService configService;
        [Inject] public IGameStateService gameStateService;

        private RegionsConfig _regionsConfig;

        /************************** Properties *******************************/

        /// <summary>
        /// Grid array of regions. 1 Means it's unlocked. Anything less is a locked region
        /// </summary>
        private int[][] Regions
        {
            get { return gameStateService.GameData.regions; }
        }

        /// <summary>
        /// The RegionsConfig taken from the Config
        /// </summary>
        public RegionsConfig RegionsConfig
        {
            get
            {
                // Fetched from the config service on every access; the stored field is overwritten
                // each time rather than reused.
                _regionsConfig = configService.Get<RegionsConfig>();
                return _regionsConfig;
            }
        }


        /************************** Public Methods *******************************/

        public bool IsRegionSelectable(int x, int y)
        {
            //this.Regions are viz [row][column], which isn't the same as normal [x][y]
            return (IsValidRegion(x + 1, y) && this.Regions[x + 1][y] > 0)
                   || (IsValidRegion(x - 1, y) && this.Regions[x - 1][y] > 0)
                   || (IsValidRegion(x, y + 1) && this.Regions[x][y + 1] > 0)
                   || (IsValidRegion(x, y - 1) && this.Regions[x][y - 1] > 0);
        }

        /// <summary>
        /// Only the four neighbours are checked, never the region's own cell. For example, region
        /// (2,3) is selectable if [3][3], [1][3], [2][4] or [2][2] is above zero.
        /// </summary>
        private bool IsRegionSelectable(IntVector2 region)
        {
            return IsRegionSelectable(region.x, region.y);
        }

        /// <summary>
        /// Bounds check for a jagged array whose rows may differ in length. A neighbour off the
        /// grid counts as not unlocked.
        /// </summary>
        private bool IsValidRegion(int x, int y)
        {
            //this.Regions are viz [row][column], which isn't the same as normal [x][y]
            return (x >= 0 && x < this.Regions.Length) && (y >= 0 && y < this.Regions[x].Length);
        }

        public bool IsRegionForItemSelectable(IsoItem item)
        {
            var region = GridPositionToRegion(item.GridPosition);
            return IsRegionSelectable(region.x, region.y);
        }

        public bool IsRegionForGridPositionSelectable(IntVector2 gridPosition)
        {
            return IsRegionSelectable(GridPositionToRegion(gridPosition));
        }

        public IntVector2 GridPositionToRegion(IntVector2 gridPosition)
        {
            // Swaps the axes to match the row-then-column layout of the regions array, then
            // divides by the region size of 5. For example, grid (12, 7) becomes (7, 12) before
            // the division.
            return gridPosition.YX / 5;
        }

        public IntVector2 RegionToGridPosition(IntVector2 regionPosition)
        {
            // Reverse mapping: swaps the axes back and scales by 5, giving the region's corner
            // tile. For example, region (1, 2) gives grid (10, 5).
            return regionPosition.YX * 5;
        }

        public Price GetUnlockPrice(IntVector2 regionPosition)
        {
            return RegionsConfig.GetPrice(regionPosition);
        }

        public bool CanUnlockRegionForItem(IsoItem isoItem)
        {
            var regionPosition = GridPositionToRegion(isoItem.GridPosition);
            return CanUnlockRegion(regionPosition);
        }

        public bool CanUnlockRegion(IntVector2 regionPosition)
        {
            var price = GetUnlockPrice(regionPosition);
            // Checks affordability only; whether the region borders an unlocked one is checked
            // separately.
            return resourceManager.CheckPrice(price);
        }

        public bool IsUnlockableForUser(IsoItem isoItem)
        {
            var regionPosition = GridPositionToRegion(isoItem.GridPosition);
            return isoItem.IsCloud && CanUnlockRegion(regionPosition) && IsRegionSelectable(regionPosition);
        }
    }
}
