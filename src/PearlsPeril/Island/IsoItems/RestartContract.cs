/*
 * Starts a new contract cycle for an item from its config. A timer is registered whose completion
 * runs IsoItemContractFinished, the finished flag is cleared and the info bubble is shown again.
 */
using System;
using PearlsPeril.Island.Tooltip;
using PearlsPeril.Logging;
using PearlsPeril.Shared;
using Alsanor.MinMVC;

namespace PearlsPeril.Island.IsoItems
{
  public class RestartContract
  {
    [Inject]
    public IContext context;
    [Inject]
    public IIsoItemContractTimerService contractTimerService;
    [Inject]
    public IPanelInfoBubbleService panelInfoBubbleService;
    [Inject]
    public ILog log;
    public void Execute (IsoItem isoItem)
    {
      var buildingContract = isoItem.Config.contract;
      if (buildingContract == null)
      {
        // Items without a contract just return, and only buildings log a warning about it.
        if (isoItem.IsBuilding)
        {
          log.Warn("Iso item " + isoItem + " : does not have a contract defined");
        }

        return;
      }

      var timeInMilisceonds = buildingContract.time;
      // The configured time is in milliseconds, so 60000 gives a one-minute timer.
      var timeSpanForContract = TimeSpan.FromMilliseconds(timeInMilisceonds);
      var isoItemScoped = isoItem;
      contractTimerService.Register(isoItem, timeSpanForContract, onComplete: () =>
      {
        context.Get<IsoItemContractFinished>().Execute(isoItemScoped);
      });
      isoItem.IsContractFinished = false;
      panelInfoBubbleService.ShowPanel(isoItem);
    }
  }
}
