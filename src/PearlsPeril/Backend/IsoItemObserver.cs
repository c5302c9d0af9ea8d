/*
 * Translates iso item events into calls on the item manager. A preview item is created when its
 * state changes to anything but Default, and grid moves are forwarded together with the previous
 * cell. Upgrade completion, storing, selling and friend rewards map to Finish, Store, Delete and
 * CollectFriendReward. startingPosition remembers the cell a move sequence began from, with
 * IntVector2.zero meaning no sequence is open.
 */
using MinMVC;
using PearlsPeril.Backend;
using PearlsPeril.GameState;
using PearlsPeril.GameStateServices;
using PearlsPeril.Island;

#pragma warning disable 0649, 0169

namespace PearlsPeril.Backend
{
    public class IsoItemObserver
    {
        [Inject]
        public IIsoBackendService backendService;
        [Inject]
        public IsoItemManager isoItemManager;
        [Inject]
        public IIslandModel islandModel;

        private IntVector2 startingPosition = IntVector2.zero;

        public void HandleStateChanged(IsoItem item, IsoItemState lastState)
        {
            // Fires for a preview item only on a real change into a non-Default state, e.g.
            // Default to Upgrading creates it, while a report with the same state as before does
            // not.
            if (item.IsInPreviewMode && lastState != item.State && item.State != IsoItemState.Default)
            {
                isoItemManager.Create(item);
            }
        }

        public void HandleUpgradeFinished(IsoItem item, bool isSpeedUp, bool isDiscounted)
        {
            SendFinishCall(item, isSpeedUp, isDiscounted);
        }

        public void HandleGridPositionChanged(IsoItem item, IntVector2 lastPosition)
        {
            // Preview items and moves that end on the same cell are ignored, so neither reaches
            // the manager.
            if (item.IsInPreviewMode || item.GridPosition == lastPosition)
            {
                return;
            }
            
            // A sequence whose item was deselected on a new cell has ended.
            HandleItemSelected(islandModel.SelectedIsoItem == item, item);
            // Only the first move after a reset records the origin cell; later moves in the same
            // sequence keep it.
            if (startingPosition == IntVector2.zero)
            {
                startingPosition = lastPosition;
            }

            isoItemManager.Move(item, lastPosition);
        }

        private void HandleItemSelected(bool state, IsoItem item)
        {
            // Deselecting on a new cell ends the sequence and clears the start cell. Deselecting
            // back on the start cell keeps it, so the next move still counts from there.
            if (!state && item.GridPosition != startingPosition)
            {
                startingPosition = IntVector2.zero;
            }
        }

        public void HandleStored(IsoItem item)
        {
            isoItemManager.Store(item);
        }

        public void HandleSold(IsoItem item)
        {
            isoItemManager.Delete(item);
        }

        public void HandleFriendReward(IsoItem item)
        {
            if (!item.IsFriendReward)
            {
                isoItemManager.CollectFriendReward(item);
            }
        }

        private void SendFinishCall(IsoItem item, bool instant, bool isDiscounted)
        {
            // The manager takes isDiscounted before instant, the reverse of this method's own
            // parameter order.
            isoItemManager.Finish(item, isDiscounted, instant);
        }
    }
}
