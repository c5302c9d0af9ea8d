/*
 * Creates a preview item from a config and makes it the current selection. The current selection
 * is cleared first, the item is built by the factory and given a level by preview type, placed at
 * a free spot near the candidate position, given a view, and then selected. Without a candidate
 * position, the grid cell under the screen centre is used. The view is created before
 * SelectIsoItem runs because selection fetches the item's view controller and calls Select on it.
 */
using UnityEngine;
using Alsanor.MinMVC;
using PearlsPeril.Shared;

namespace PearlsPeril.Island.IsoItems
{
    public class EnterIsoItemPreviewMode
    {
        [Inject]
        public IGridMapService gridMapService;

        [Inject]
        public IGridService gridService;

        [Inject]
        public IContext context;

        [Inject]
        public IIsoItemFactory isoItemFactory;

        [Inject]
        public IIsoItemViewFactory isoItemViewFactory;

        /// <summary>
        /// Only the Y constant is used, as the horizontal fraction of the far boundary point; the X
        /// constant is not referenced.
        /// </summary>
        const float PLACEMENT_PORTION_OF_SCREEN_X = 0.5f;
        const float PLACEMENT_PORTION_OF_SCREEN_Y = 0.75f;

        /// <summary>
        /// Overload for callers without a position: starts the search from the grid cell at the
        /// screen centre.
        /// </summary>
        public void Execute(IsoItemConfig itemConfig, IPreviewIsoItemConfig previewConfig)
        {
            Execute(itemConfig, GetGridPositionForScreenCenter(), previewConfig);
        }

        public void Execute(IsoItemConfig itemConfig, IntVector2 candidatePosition, IPreviewIsoItemConfig previewConfig)
        {
            ClearCurrentSelected();

            IsoItem isoItem = CreatePreviewIsoItem(itemConfig, candidatePosition, previewConfig);
            IntVector2 position = FindPlaceableSpotNear(isoItem, candidatePosition, GetItemPlacementDimensions());

            UpdateIsoItemPosition(isoItem, position);

            isoItemViewFactory.CreateViewAndController(isoItem);

            context.Get<SelectIsoItem>().Execute(isoItem);
        }

        IsoItem CreatePreviewIsoItem(IsoItemConfig itemConfig, IntVector2 candidatePosition, IPreviewIsoItemConfig previewConfig)
        {
            IsoItem isoItem = isoItemFactory.CreateIsoItemPreview(itemConfig, candidatePosition);
            isoItem.PreviewConfig = previewConfig;

            // Shop previews of upgradeable items start at level -1, other shop items and inventory
            // items at MaxLevel; Rewardable previews keep the level the factory gave them.
            switch (previewConfig.PreviewType)
            {
                case PreviewType.Shop:
                    isoItem.Level = isoItem.IsUpgradeable ? -1 : isoItem.MaxLevel;
                    break;
                case PreviewType.Inventory:
                    isoItem.Level = isoItem.MaxLevel;
                    break;
            }

            return isoItem;
        }

        void ClearCurrentSelected()
        {
            context.Get<DeselectCurrentSelectedIsoItem>().Execute();
        }

        IntVector2 FindPlaceableSpotNear(IsoItem isoItem, IntVector2 candidatePosition, IntVector2 getItemPlacementDimensions)
        {
            // The search area is the grid extent derived from the screen, so the spot found is
            // bounded by what the screen covers.
            var position = gridMapService.FindPlaceableSpotNear(candidatePosition, getItemPlacementDimensions, isoItem);
            return position;
        }

        void UpdateIsoItemPosition(IsoItem isoItem, IntVector2 position)
        {
            // Displayed position is set before the grid map move, since the move places the item
            // at its displayed position.
            isoItem.DisplayedGridPosition = position;
            gridMapService.MoveItemToDisplayedPosition(isoItem);
        }

        IntVector2 GetGridPositionForScreenCenter()
        {
            Vector3 screenPosition = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0);
            return gridService.ScreenToGridPosition(screenPosition);
        }

        IntVector2 GetItemPlacementDimensions()
        {
            // Two screen points are converted to grid cells. Example on a 1000x800 screen:
            // (250,100) and (750,700); the returned dimensions are the first cell minus the
            // second.
            Vector3 screenPositionForRightBoundary = new Vector3(Screen.width * 0.25f, Screen.height * 0.125f, 0);
            Vector3 screenPositionForLeftBoundary = new Vector3(Screen.width * PLACEMENT_PORTION_OF_SCREEN_Y, Screen.height * 0.875f, 0);

            IntVector2 horizontalBoundary = gridService.ScreenToGridPosition(screenPositionForRightBoundary);
            IntVector2 verticalBoundary = gridService.ScreenToGridPosition(screenPositionForLeftBoundary);

            IntVector2 itemPlacementDimensions = horizontalBoundary - verticalBoundary;
            return itemPlacementDimensions;
        }
    }
}
