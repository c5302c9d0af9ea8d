/*
 * Replays the touch handling for an item as if it had been tapped. Three handlers are created
 * fresh and each responds only if it accepts the item, in the order friend reward, contract
 * rewards, upgrade. The selection-change handler always responds last, without being asked first.
 */
using Alsanor.MinMVC;
using PearlsPeril.Island.Interaction;

namespace PearlsPeril.Island.IsoItems
{
    public class SimulateSelectIsoItemOnTouch
    {
        [Inject]
        public IContext context;

        public void Execute(IsoItem isoItem)
        {
            PerformTouchInteraction<CollectFriendRewardOnTouch>(isoItem);
            PerformTouchInteraction<CollectContractRewardsOnTouch>(isoItem);
            PerformTouchInteraction<UpgradeIsoItemOnTouch>(isoItem);

            // Called without ShouldRespond, so the selection change runs after whichever handlers
            // above responded.
            context.Create<ChangeCurrentSelectedOnTouch>().Respond(isoItem);
        }

        void PerformTouchInteraction<T>(IsoItem isoItem) where T : IIsoItemOnTouchHandler, new()
        {
            var isoItemHandler = context.Create<T>();

            if (isoItemHandler.ShouldRespond(isoItem))
            {
                isoItemHandler.Respond(isoItem);
            }
        }
    }
}
