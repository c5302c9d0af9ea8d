/*
 * Bundles the island scene's helpers into one object that is handed around as a unit. Most helpers
 * are built when this object is built. The timer is bound to the root's game object, and the
 * factory wraps the two factories passed in. The loader is stored as given rather than created
 * here.
 */
using PearlsPeril;
using Alsanor.Coroutines;
using PearlsPeril.GameState;
using PearlsPeril.Backend;

namespace PearlsPeril.Island
{
    public class IsoServices
    {
        /// <summary>
        /// Add this redueced service to have an estimated end time in the Iso scene
        /// </summary>
        public readonly TimerService timerService;
        public readonly IsoFactory isoFactory;
        public readonly ContractManager contractManager = new ContractManager();
        /// <summary>
        /// The grid map is fixed at 40 by 40 cells.
        /// </summary>
        public readonly GridMap gridMap = new GridMap(new IntVector2(40, 40));
        public readonly IsoLoader isoLoader;
        public readonly Grid grid = new Grid();
        public readonly IsoItemObserver isoItemObserver = new IsoItemObserver();
        public readonly SortingLayerManager layerManager = new SortingLayerManager();
        public readonly IsoItemInventoryController isoInventoryController = new IsoItemInventoryController();

        public IsoServices(
            IslandIsoRoot islandIsoRoot,
            IsoItemFactory isoItemFactory,
            IsoItemViewFactory isoItemViewFactory,
            IsoLoader isoLoader)
        {
            // Reads islandIsoRoot.gameObject, so the root must not be null.
            timerService = new TimerService(islandIsoRoot.gameObject);
            isoFactory = new IsoFactory(isoItemFactory, isoItemViewFactory);

            this.isoLoader = isoLoader;
        }
    }
}
