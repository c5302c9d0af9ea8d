/*
 * Refreshes the sprites of connectable neighbours around a connectable item so their joins match.
 * Preview items and non-connectable items are skipped, and so is any neighbour that is not
 * connectable or has no view controller.
 */
using System.Collections.Generic;
using Alsanor.MinMVC;

namespace PearlsPeril.Island.IsoItems
{
    public class UpdateConnectableNeighbours
    {
        [Inject]
        public IGridMapService gridMapService;

        [Inject]
        public IIsoItemSpriteRegistry isoItemSpriteRegistry;

        [Inject]
        public IIsoItemViewControllerService isoItemViewControllerService;

        public void Execute(IsoItem isoItem)
        {
            if (isoItem.IsInPreviewMode || !isoItem.IsConnectable)
            {
                return;
            }

            HashSet<IsoItem> neighbours = gridMapService.GetNeighboursForItem(isoItem);
            foreach (IsoItem neighbour in neighbours)
            {
                if (!neighbour.IsConnectable)
                {
                    continue;
                }

                var neighbourViewController = isoItemViewControllerService.GetViewController(neighbour);
                if (neighbourViewController != null)
                {
                    // Passing false asks for the unselected sprite variant; SelectIsoItem passes
                    // true for the item being selected.
                    neighbourViewController.SetSprite(isoItemSpriteRegistry.GetSpriteData(neighbour, false));
                }
            }
        }
    }
}
