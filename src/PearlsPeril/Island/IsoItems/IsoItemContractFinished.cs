/*
 * Flags the item's contract as finished and shows its info bubble; RestartContract and
 * SetupContract run this when a contract timer completes.
 */
using PearlsPeril.Island.Tooltip;
using Alsanor.MinMVC;

namespace PearlsPeril.Island.IsoItems
{
  public class IsoItemContractFinished
  {
    [Inject]
    public IPanelInfoBubbleService panelInfoBubbleService;

    public void Execute (IsoItem isoItem)
    {
      isoItem.IsContractFinished = true;

      panelInfoBubbleService.ShowPanel(isoItem);
    }
  }
}
