/*
 * Runs the repeating contract timer of building items. On load it restores a saved deadline.
 * Finishing marks the item and waits for the next selection. Selecting a finished item
 * unsubscribes, reports to the item manager, adds the configured coins and restarts the timer with
 * the configured time.
 */
using System;
using MinMVC;
using PearlsPeril.GameState;
using PearlsPeril.Shared;

namespace PearlsPeril.Island
{
    public class IsoContractService
    {
        [Inject]
        public TimerService timerService;
        [Inject]
        public IsoItemManager isoItemManager;
        [Inject]
        public ResourceManager resourceManager;
        [Inject]
        public IPPTime ppTime;

        public void SetupContract(IsoItem item, IsoItemSaveData savedItem)
        {
            if (!item.IsBuilding())
            {
                return;
            }

            // A saved deadline of -1 or lower means no running contract; e.g. deadline 1000 with
            // now 940 restores a 60 s timer, while now 1000 or later finishes it at once.
            if (savedItem.contract_finished_at > -1)
            {
                int diff = savedItem.contract_finished_at - ppTime.UtcNowEpoch;
                if (diff > 0)
                {
                    var timespan = TimeSpan.FromSeconds(diff);
                    timerService.CreateContract(item, timespan);
                }
                else
                {
                    HandleContractFinished(item);   
                }
            }
        }

        public void HandleContractFinished(IsoItem item, bool wasDestroyed = false)
        {
            if (!wasDestroyed)
            {
                item.IsContractFinished = true;
            }
            // Deselecting first means the player must select the item again to collect; a
            // destroyed item is not flagged finished but still waits for selection.
            item.IsSelected = false;
            item.Selected += HandleItemSelected;
        }

        public void HandleUpgradeStarted(IsoItem item)
        {
            // Only an item at level 0 in Default state starts its contract here, and the handler
            // removes itself so later upgrades do not restart it.
            if (item.State == IsoItemState.Default && item.Level == 0)
            {
                item.UpgradeStarted -= HandleUpgradeStarted;
                RestartContract(item);
            }
        }

        void HandleItemSelected(bool state, IsoItem item)
        {
            if (!state)
            {
                return;
            }
            item.Selected -= HandleItemSelected;
            item.IsContractFinished = false;
            isoItemManager.FinishContract(item);
            resourceManager.Add( new Price( Resource.Coins(item.Config.contract.coins) ) );
            RestartContract(item);
            // Cleared after restarting so the collecting tap does not leave the item selected.
            item.IsSelected = false;
        }

        public void RestartContract(IsoItem item)
        {
            // contract.time is read as milliseconds, whereas saved deadlines are compared as epoch
            // seconds.
            var time = TimeSpan.FromMilliseconds(item.Config.contract.time);
            timerService.CreateContract(item, time);
        }
    }
}
