/*
 * Commits a pending move: the item leaves movement mode, the grid map takes its displayed
 * position, and the item manager is told where the item came from before the selection is cleared.
 */
using Alsanor.MinMVC;
using PearlsPeril.GameState;

namespace PearlsPeril.Island.IsoItems
{
    public class ConfirmIsoItemMovement
    {
        [Inject]
        public IContext context;

        [Inject]
        public IIsoItemManager isoItemManager;

        [Inject]
        public IGridMapService gridMapService;

        public void Execute(IsoItem isoItem)
        {
            if (isoItem != null)
            {
                isoItem.IsInMovementMode = false;
                // Read before the grid move so that isoItemManager.Move receives the position the
                // item held before this confirmation, not the one it is being moved to.
                var oldPosition = isoItem.GridPosition;
                gridMapService.MoveItemToDisplayedPosition(isoItem);
                isoItemManager.Move(isoItem, oldPosition);
            }

            context.Get<DeselectIsoItem>().Execute();
        }
    }
}
