/*
 * Selects an item and updates everything tied to selection. Selection happens only in Normal
 * island mode for a selectable item; the item's displayed position is reset to its grid position
 * before it is stored as selected. A sound then plays, info bubbles are dimmed, connectable
 * neighbours and the item's view are refreshed, and the tooltip and selection marker are shown. A
 * building or region panel opens where the item type calls for it, and the camera is centred on
 * the item.
 */
using UnityEngine;
using Alsanor.MinMVC;
using Alsanor.UnityFramework;
using Shared.Audio;
using PearlsPeril.Island.Tooltip;

namespace PearlsPeril.Island.IsoItems
{
    public class SelectIsoItem
    {
        [Inject]
        public IContext context;

        [Inject]
        public IIsoItemViewControllerService isoItemViewControllerService;

        [Inject]
        public IGridMapService gridMapService;

        [Inject]
        public IPanelInfoBubbleService panelInfoBubbleService;

        [Inject]
        public IRegionManager regionManager;

        [Inject]
        public ISceneManager sceneManager;

        [Inject]
        public IIslandModel islandModel;

        [Inject]
        public IIsoItemSpriteRegistry isoItemSpriteRegistry;

        [Inject]
        public AudioController audioController;

        [Inject]
        public IGridService gridService;

        [Inject]
        public ISelectionMarkerViewController selectionMarkerViewController;

        [Inject]
        public IIsoItemTooltipService isoItemTooltipService;

        public void Execute(IsoItem isoItem)
        {
            if (islandModel.Mode != IslandModus.Normal || !IsSelectable(isoItem))
            {
                return;
            }

            // Resetting the displayed position drops any earlier drag offset, so selection always
            // starts from the stored position.
            isoItem.DisplayedGridPosition = isoItem.GridPosition;
            islandModel.SelectedIsoItem = isoItem;

            PlaySelectionSound();
            UpdatePanelInfoBubbles(isoItem);
            UpdateConnectableNeighbours(isoItem);
            UpdateIsoItemView(isoItem);
            ShowToolTipFor(isoItem);
            ShowSelectionMarkerFor(isoItem);
            ShowBuildingConstructionPanel(isoItem);
            ShowRegionUnlockPanel(isoItem);
            CenterCameraOnIsoItem(isoItem);
        }

        static bool IsSelectable(IsoItem isoItem)
        {
            return isoItem != null && isoItem.IsSelectable;
        }

        void PlaySelectionSound()
        {
            audioController.PlaySFX("ui_confirmation_click.mp3");
        }

        void UpdatePanelInfoBubbles(IsoItem isoItem)
        {
            // Hides this item's bubble and makes all bubbles non-interactive and half transparent
            // while something is selected.
            panelInfoBubbleService.HidePanel(isoItem);
            panelInfoBubbleService.SetInteractive(false);
            panelInfoBubbleService.SetTransparency(0.5f);
        }

        void UpdateConnectableNeighbours(IsoItem isoItem)
        {
            if (isoItem.IsConnectable)
            {
                context.Get<UpdateConnectableNeighbours>().Execute(isoItem);
            }
        }

        void UpdateIsoItemView(IsoItem isoItem)
        {
            int sortingOrder = gridService.GetSortingOrderForIsoItem(isoItem);
            var viewController = isoItemViewControllerService.GetViewController(isoItem);

            // Connectable items get the sprite variant for the selected state; neighbours use the
            // other variant in UpdateConnectableNeighbours.
            if (isoItem.IsConnectable)
            {
                viewController.SetSprite(isoItemSpriteRegistry.GetSpriteData(isoItem, true));
            }

            viewController.Select();
            viewController.SetSortingOrder(sortingOrder);
        }

        void ShowToolTipFor(IsoItem isoItem)
        {
            // Placeability is checked at the stored grid position, the same position the marker is
            // shown at.
            bool isPlaceable = gridMapService.IsIsoItemPlaceableAtPosition(isoItem, isoItem.GridPosition);
            isoItemTooltipService.Select(isoItem);
            isoItemTooltipService.SetPlaceable(isPlaceable);
        }

        void ShowSelectionMarkerFor(IsoItem isoItem)
        {
            Vector3 position = gridService.GridToWorldPosition(isoItem.GridPosition.x, isoItem.GridPosition.y);
            // The marker always starts in the Placed state on selection.
            selectionMarkerViewController.SetPlaceable(SelectionMarkerView.PlaceableState.Placed);
            selectionMarkerViewController.SetPosition(position);
        }

        void ShowBuildingConstructionPanel(IsoItem isoItem)
        {
            // Opens the panel only for a building at level -1 in the Default state, excluding
            // configs whose IdAsInt is 25.
            if (ShouldShowBuildingUpgradePanel(isoItem, 25))
            {
                sceneManager.Get<BuildingUpgradeRoot>().Show(isoItem);
            }
        }

        static bool ShouldShowBuildingUpgradePanel(IsoItem isoItem, int exceptForId)
        {
            return isoItem.IsBuilding && isoItem.Level == -1 && isoItem.State == IsoItemState.Default && isoItem.Config.IdAsInt != exceptForId;
        }

        void ShowRegionUnlockPanel(IsoItem isoItem)
        {
            if (isoItem.IsCloud)
            {
                // The cloud's grid position is converted to its region, and the unlock panel is
                // shown for that region.
                sceneManager.Get<RegionUnlockRoot>().Show(regionManager.GridPositionToRegion(isoItem.GridPosition));
            }
        }

        void CenterCameraOnIsoItem(IsoItem isoItem)
        {
            context.Get<CenterCamera>().Execute(isoItem, 800);
        }
    }
}
