/*
 * Marks an item's timer as done and shows its info bubble: an item under construction becomes
 * ConstructionComplete, and any other state becomes UpgradeComplete.
 */
using Alsanor.MinMVC;
using PearlsPeril.Island.Tooltip;

namespace PearlsPeril.Island.IsoItems
{
    public class IsoItemUpgradeTimerFinished
    {
        [Inject]
        public IPanelInfoBubbleService panelInfoBubbleService;

        public void Execute(IsoItem isoItem)
        {
            isoItem.State = isoItem.State == IsoItemState.UnderConstruction ? IsoItemState.ConstructionComplete : IsoItemState.UpgradeComplete;
            panelInfoBubbleService.ShowPanel(isoItem);
        }
    }
}
