/*
 * Commits the selected preview item to the island, taking one of three paths by preview type.
 * Inventory items are restored from their inventory slot, rewardable items are placed with a
 * prestige effect, and shop items are bought only if payment succeeds; otherwise the preview is
 * cancelled. A bought plant is created with its prestige and a new shop preview of the same plant
 * is opened at a position stepped away from the last one, so plants can be placed one after
 * another. Other bought items are created at prestige 0 and then either show the building upgrade
 * panel or start an upgrade.
 */
using UnityEngine;
using Alsanor.MinMVC;
using Alsanor.UnityFramework;
using Shared.Audio;
using PearlsPeril.GameState;
using PearlsPeril.Backend;
using PearlsPeril.Tracking;
using PearlsPeril.Shared;

namespace PearlsPeril.Island.IsoItems
{
    public class ConfirmIsoItemPreview
    {
        [Inject]
        public IGridMapService gridMapService;

        [Inject]
        public IContext context;

        [Inject]
        public IIsoBackendService isoBackendService;

        [Inject]
        public ISceneManager sceneManager;

        [Inject]
        public IIslandModel islandModel;

        [Inject]
        public IIsoItemSpriteRegistry isoItemSpriteRegistry;

        [Inject]
        public AudioController audioController;

        [Inject]
        public IIsoItemManager isoItemManager;

        [Inject]
        public IResourceManager resourceManager;

        [Inject]
        public TrackingService trackingService;

        /// <summary>
        /// Shared by every instance and kept between calls, so each plant purchase steps on from
        /// where the previous plant preview was placed.
        /// </summary>
        static IntVector2 lastPlacementPosition = IntVector2.zero;

        public void Execute()
        {
            IsoItem currentSelected = islandModel.SelectedIsoItem;

            if (currentSelected == null || !currentSelected.IsInPreviewMode)
            {
                return;
            }

            // Runs before any branch, so every path commits the position the player dragged the
            // preview to.
            ConsolidateChangedGridPosition(currentSelected);

            IPreviewIsoItemConfig previewConfig = currentSelected.PreviewConfig;
            var previewType = previewConfig.PreviewType;

            switch (previewType)
            {
                case PreviewType.Inventory:
                    ClearPreviewing(currentSelected);
                    RestoreItemFromInventory(currentSelected, ((PreviewIndexedIsoItem)previewConfig).InventoryIndex);
                    break;
                case PreviewType.Rewardable:
                    ClearPreviewing(currentSelected);
                    PlaceItemFromRewardableInventory(currentSelected);
                    break;
                case PreviewType.Shop:
                    if (CanBePurchased(currentSelected))
                    {
                        ClearPreviewing(currentSelected);
                        PurchaseItem(currentSelected);
                    }
                    else
                    {
                        // A failed payment leaves the preview in place until this cancels it,
                        // which deselects and destroys the preview item.
                        context.Get<CancelIsoItemPreview>().Execute();
                    }

                    break;
            }
        }

        void ConsolidateChangedGridPosition(IsoItem isoItem)
        {
            gridMapService.MoveItemToDisplayedPosition(isoItem);
        }

        /// <summary>
        /// Drops the preview config before the item is committed; each branch calls this before
        /// placing or purchasing.
        /// </summary>
        static void ClearPreviewing(IsoItem isoItem)
        {
            isoItem.ResetPreviewConfig();
        }

        void RestoreItemFromInventory(IsoItem isoItem, int inventoryIndex)
        {
            // Set to Default before the manager places the item, so it is stored in its normal
            // state.
            isoItem.State = IsoItemState.Default;
            isoItemManager.PlaceFromInventory(isoItem, inventoryIndex);
            DeselectCurrentSelected();
        }

        void PlaceItemFromRewardableInventory(IsoItem isoItem)
        {
            isoItem.State = IsoItemState.Default;
            isoItemManager.PlaceFromRewardableInventory(isoItem);
            PlayPrestigeEffect(isoItem);
            DeselectCurrentSelected();
        }

        /// <summary>
        /// resourceManager.Pay is called inside this check, so the payment is attempted here and
        /// its boolean result decides whether the purchase goes ahead.
        /// </summary>
        bool CanBePurchased(IsoItem currentSelected)
        {
            return resourceManager.Pay(currentSelected.Config.GetPrice(), null, TrackingSource.FROM_ISLAND, currentSelected.Config);
        }

        void PurchaseItem(IsoItem isoItem)
        {
            MarkIslandShopRootAsDirty();
            TrackPurchasedIsoItem(isoItem);

            // Plants are created with their own prestige and stay in preview mode; every other
            // item is created with prestige 0 and is deselected at the end.
            if (isoItem.IsPlant)
            {
                CreateItemInTheBackend(isoItem, isoItem.Prestige);
                PlayPrestigeAndCoinCostEffectsIfNeeded(isoItem);
                // No explicit deselect on this path: EnterIsoItemPreviewMode clears the current
                // selection itself before selecting the new preview.
                ContinuePreviewModeForPlants(isoItem);
            }
            else
            {
                PlayCoinsEffect(isoItem);
                UpdateIsoItemState(isoItem);
                UpdateIsoItemView(isoItem);
                CreateItemInTheBackend(isoItem, 0);

                // Buildings are deselected before their upgrade panel loads; other items start
                // their upgrade first and are deselected afterwards.
                if (isoItem.IsBuilding)
                {
                    DeselectCurrentSelected();
                    ShowBuildingUpgradePanel(isoItem);
                }
                else
                {
                    context.Get<StartIsoItemUpgrade>().Execute(isoItem, false);
                    DeselectCurrentSelected();
                }
            }
        }

        void MarkIslandShopRootAsDirty()
        {
            var islandShopRoot = sceneManager.Get<IslandShopRoot>();
            // Uses the root type's boolean conversion, so a missing shop root is skipped rather
            // than marked.
            if (islandShopRoot)
            {
                islandShopRoot.IsDirty = true;
            }
        }

        void TrackPurchasedIsoItem(IsoItem isoItem)
        {
            trackingService.TrackPurchasedIsoItem(isoItem);
        }

        void DeselectCurrentSelected()
        {
            context.Get<DeselectIsoItem>().Execute();
        }

        void CreateItemInTheBackend(IsoItem isoItem, int prestige)
        {
            isoItemManager.Create(isoItem, prestige);
            isoBackendService.Create(isoItem);
            audioController.PlaySFX("iso_build_construct.mp3");
        }

        void ContinuePreviewModeForPlants(IsoItem isoItem)
        {
            // Direction is taken from the stored last placement to this plant. Example: last
            // (3,4), this plant at (4,4); if the direction returned is (1,0), the next candidate
            // is (5,4), and that becomes the new last placement.
            IntVector2 previousDirection = gridMapService.GetSpawnDirection(lastPlacementPosition, isoItem.GridPosition);
            IntVector2 newPlacementPosition = isoItem.GridPosition + previousDirection;

            lastPlacementPosition = newPlacementPosition;

            var previewConfig = new PreviewIsoItemConfig(PreviewType.Shop);
            // The candidate position is only a hint; EnterIsoItemPreviewMode searches for a
            // placeable spot near it.
            context.Get<EnterIsoItemPreviewMode>().Execute(isoItem.Config, newPlacementPosition, previewConfig);
        }

        void UpdateIsoItemState(IsoItem isoItem)
        {
            if (isoItem.IsUpgradeable)
            {
                // Upgradeable items start at level -1, matching the level the shop preview gives
                // them.
                isoItem.Level = -1;
            }

            isoItem.State = IsoItemState.Default;
        }

        void UpdateIsoItemView(IsoItem isoItem)
        {
            isoItemSpriteRegistry.SwapIsoItemSprite(isoItem);
        }

        void PlayPrestigeAndCoinCostEffectsIfNeeded(IsoItem isoItem)
        {
            // Effects play only for plants with a complete_timer of zero or less; timed plants get
            // none here.
            bool isInstantPlant = isoItem.Config.complete_timer <= 0;
            if (isInstantPlant)
            {
                IsoItemEffectsController().PlayPrestigeAndCoinCostEffects(isoItem);
            }
        }

        void PlayPrestigeEffect(IsoItem isoItem)
        {
            IsoItemEffectsController().PlayPrestigeEffects(isoItem);
        }

        void PlayCoinsEffect(IsoItem isoItem)
        {
            IsoItemEffectsController().ShowCoinCostTextEffect(isoItem);
        }

        IsoItemEffectsController IsoItemEffectsController()
        {
            // Looked up from the scene on every call rather than cached.
            return sceneManager.Get<IslandIsoRoot>().isoItemEffectsController;
        }

        void ShowBuildingUpgradePanel(IsoItem isoItem)
        {
            sceneManager.LoadScene<BuildingUpgradeRoot>(true, panelUpgradeBuilding => { panelUpgradeBuilding.Show(isoItem); });
        }
    }
}
