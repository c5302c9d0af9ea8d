/*
 * Unlocks a region step by step: tracks the unlock, tells the backend and marks the region in game
 * data, removes the region's cloud, and unlocks any monument there. It then refreshes every
 * remaining cloud and the cloud render texture after playing the explore sound. The cloud and the
 * monument are both found at the region's grid position, looked up by category.
 */
using Alsanor.MinMVC;
using PearlsPeril.Backend;
using PearlsPeril.GameStateServices;
using PearlsPeril.Island.IsoItems;
using PearlsPeril.Shared;
using PearlsPeril.GameState;
using Shared.Audio;
using PearlsPeril.Island.Tooltip;

namespace PearlsPeril.Island.Regions
{
    public class UnlockRegion
    {
        [Inject]
        public AudioController audioController;

        [Inject]
        public IIsoBackendService backendService;

        [Inject]
        public IGameStateService gameStateService;

        [Inject]
        public IContext context;

        [Inject]
        public TrackingService trackingService;

        [Inject]
        public IGridMapService gridMapService;

        [Inject]
        public IRegionManager regionManager;

        [Inject]
        public IIsoItemSpriteRegistry isoItemSpriteRegistry;

        [Inject]
        public IPanelInfoBubbleService panelInfoBubbleService;

        [Inject]
        public IPanelInfoBubbleFactory panelInfoBubbleFactory;

        [Inject]
        public IIsoItemManager isoItemManager;

        [Inject]
        public IIsoItemViewControllerService isoItemViewControllerService;

        public void Execute(IntVector2 regionPosition)
        {
            // Tracking happens before any state changes.
            trackingService.TrackRegionUnlock(regionPosition);

            UpdateBackendAndGamestate(regionPosition);
            RemoveCloud(regionPosition);
            UnlockMonumentIfExist(regionPosition);
            context.Get<UpdateRegions>().Execute();

            audioController.PlaySFX("iso_area_explore.mp3");

            context.Get<UpdateCloudsRenderTexture>().Execute();
        }

        void UpdateBackendAndGamestate(IntVector2 regionPosition)
        {
            backendService.UnlockRegion(regionPosition);
            // Game data stores the region as an array of arrays indexed by region x then y; 1
            // marks it unlocked.
            gameStateService.GameData.regions[regionPosition.x][regionPosition.y] = 1;
        }

        void RemoveCloud(IntVector2 regionPosition)
        {
            IntVector2 position = regionManager.RegionToGridPosition(regionPosition);
            IsoItem cloudItem = gridMapService.GetItemAt(position.x, position.y, IsoCategory.CategoryNameToInt("clouds"));

            if (cloudItem != null)
            {
                // Deselected before destruction so the cloud is no longer the selected item when
                // it is destroyed.
                context.Get<DeselectIsoItem>().Execute();
                context.Get<DestroyIsoItem>().Execute(cloudItem);
            }
        }

        void UnlockMonumentIfExist(IntVector2 regionPosition)
        {
            IntVector2 position = regionManager.RegionToGridPosition(regionPosition);
            IsoItem monumentItem = gridMapService.GetItemAt(position.x, position.y, IsoCategory.CategoryNameToInt("monuments"));

            if (monumentItem == null)
            {
                return;
            }

            // Saved before the in-memory item changes; the save data uses level -1 and the item's
            // current grid position and prestige.
            PersistUnlockedMonument(monumentItem);

            monumentItem.State = IsoItemState.Default;
            // Level -1 and the Default state together match what SelectIsoItem checks for before
            // it shows the building upgrade panel.
            monumentItem.Level = -1;

            // The sprite is swapped after the level and state change so it reflects them.
            isoItemSpriteRegistry.SwapIsoItemSprite(monumentItem);

            // The view controller is cast to the monument type and Unlock is called on it
            // directly.
            IsoItemMonumentViewController monumentViewController = (isoItemViewControllerService.GetViewController(monumentItem) as IsoItemMonumentViewController);
            monumentViewController.Unlock();

            // A bubble is created, registered and shown only when the factory can build one for
            // this monument.
            if (panelInfoBubbleFactory.CanCreate(monumentItem))
            {
                var panelInfoBubblesForIsoItem = panelInfoBubbleFactory.Create(monumentItem);
                panelInfoBubbleService.AddPanel(monumentItem, panelInfoBubblesForIsoItem);
                panelInfoBubbleService.ShowPanel(monumentItem);
            }
        }

        void PersistUnlockedMonument(IsoItem isoItem)
        {
            var isoItemData = new IsoItemSaveData {type_id = isoItem.Config.IdAsInt, x = isoItem.GridPosition.x, y = isoItem.GridPosition.y, level = -1};

            isoItemManager.Add(isoItemData, isoItem.Prestige);
        }
    }
}
