/*
 * Abandons a pending move: the item leaves movement mode, its displayed position is reset to its
 * stored grid position, and the grid map is moved back to match before the selection is cleared.
 */
using Alsanor.MinMVC;

namespace PearlsPeril.Island.IsoItems
{
    public class CancelIsoItemMovement
    {
        [Inject]
        public IContext context;

        [Inject]
        public IGridMapService gridMapService;

        public void Execute(IsoItem isoItem)
        {
            if (isoItem != null)
            {
                isoItem.IsInMovementMode = false;
                isoItem.DisplayedGridPosition = isoItem.GridPosition;
                gridMapService.MoveItemToDisplayedPosition(isoItem);
            }

            // Deselection runs even when isoItem is null, so calling this with no item still
            // clears the selection.
            context.Get<DeselectIsoItem>().Execute();
        }
    }
}
