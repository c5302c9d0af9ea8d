/*
 * Clears island state when the island is left. The selection is nulled first, then hover handling,
 * grid map, view factory, view controllers and info bubbles are disposed, and sorting layers and
 * the contract and upgrade timer services are reset.
 */
using Alsanor.MinMVC;
using PearlsPeril.Island.Interaction;
using PearlsPeril.Island.Tooltip;

namespace PearlsPeril.Island.IsoItems
{
    public class IslandTearDown
    {
        [Inject]
        public IIslandModel islandModel;

        [Inject]
        public IGridMapService gridMapService;

        [Inject]
        public IIsoItemViewControllerService isoItemViewControllerService;

        [Inject]
        public IMouseHover mouseHover;

        [Inject]
        public IPanelInfoBubbleService panelInfoBubbleService;

        [Inject]
        public IIsoItemContractTimerService contractTimerService;

        [Inject]
        public IIsoItemUpgradeTimerService upgradeTimerService;

        [Inject]
        public IIsoItemViewFactory isoItemViewFactory;

        [Inject]
        public ISortingLayerService sortingLayerService;

        public void Execute()
        {
            // Cleared before the services are disposed, so nothing keeps a reference to a selected
            // item whose view is being torn down.
            islandModel.SelectedIsoItem = null;
            mouseHover.Dispose();
            gridMapService.Dispose();
            isoItemViewFactory.Dispose();
            isoItemViewControllerService.Dispose();
            panelInfoBubbleService.Dispose();
            sortingLayerService.Reset();
            contractTimerService.Reset();
            upgradeTimerService.Reset();
        }
    }
}
