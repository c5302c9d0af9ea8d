/*
 * Restores a building's contract state from saved data. An item with an upgrade timer is marked
 * not finished. Otherwise, a building whose contract_finished_at is not -1 gets a timer for the
 * remaining seconds, or is marked finished if that time has passed.
 */
using System;
using PearlsPeril.GameState;
using PearlsPeril.Shared;
using Alsanor.MinMVC;

namespace PearlsPeril.Island.IsoItems
{
  public class SetupContract
  {
    [Inject]
    public IContext context;
    [Inject]
    public IIsoItemContractTimerService contractTimerService;
    [Inject]
    public IPPTime ppTime;

    public void Execute (IsoItem isoItem, IsoItemSaveData savedItem)
    {
      if (!isoItem.HasUpgradeTimer)
      {
        if (isoItem.IsBuilding && savedItem.contract_finished_at != -1)
        {
          // Example: a contract finishing at 1000 with the current time at 940 leaves a 60-second
          // timer; with the current time at 1000 or later, the contract is already finished.
          var diffTimeSeconds = savedItem.contract_finished_at - ppTime.UtcNowEpoch;

          if(diffTimeSeconds>0)
          {
            var timeSpanForContract = TimeSpan.FromSeconds(diffTimeSeconds);
            var isoItemScoped = isoItem;
            contractTimerService.Register(isoItem, timeSpanForContract, onComplete: () =>
            {
              context.Get<IsoItemContractFinished>().Execute(isoItemScoped);
            });
          }
          else
          {
            isoItem.IsContractFinished = true;
          }
        }
      }
      else
      {
        isoItem.IsContractFinished = false;
      }
    }
  }
}
