/*
 * Runs timed coin contracts for buildings. A saved finish time either restarts the timer for the
 * time left or marks the contract finished. A finished contract waits for the player to select the
 * building. On selection the coins are paid and a new contract starts with the duration from the
 * item's config.
 */
using System;
using PearlsPeril.GameState;
using PearlsPeril.Shared;
using Alsanor.UnityFramework;

namespace PearlsPeril.Island
{
    public class ContractManager : AService
    {
        private ResourceManager ResourceManager
        {
            get { return ServiceLocator.Get<ResourceManager>(true); }
        }

        IsoServices IsoServices
        {
            get { return SceneManager.Get<IslandIsoRoot>().services; }
        }

        IsoItemManager IsoItemManager
        {
            get { return ServiceLocator.Get<IsoItemManager>(true); }
        }

        SessionService SessionService
        {
            get { return ServiceLocator.Get<SessionService>(true); }
        } 
        
        /// <summary>
        /// Items that are not buildings are ignored.
        /// </summary>
        public void SetupContract(IsoItem item, IsoItemSaveData savedItem)
        {
            if (!item.IsBuilding())
            {
                return;
            }

            // A value of -1 or lower means no contract is running. Saved finish times are epoch
            // seconds. For example, a finish at 1000 when now is 940 gives a 60-second timer.
            if (savedItem.contract_finished_at > -1)
            {
                var diff = savedItem.contract_finished_at - PPTime.UtcNowEpoch;

                if (diff > 0)
                {
                    var span = TimeSpan.FromSeconds(diff);
                    IsoServices.timerService.CreateContract(item, span);
                }
                else
                {
                    HandleContractFinished(item);
                }
            }
        }

        public void HandleContractFinished(IsoItem item)
        {
            item.IsContractFinished = true;
            item.IsSelected = false;
            
            // Collection waits for the next selection of the item. HandleItemSelected unsubscribes
            // itself, so each finished contract pays out once.
            item.Selected += HandleItemSelected;
        }

        /// <summary>
        /// IsoFactory attaches this only to buildings whose level is below zero. It acts once, for
        /// a building in Default state at level 0, then unsubscribes and starts the first contract.
        /// </summary>
        public void HandleUpgradeStarted(IsoItem item)
        {
            if (item.State == IsoItemState.Default && item.Level == 0)
            {
                item.UpgradeStarted -= HandleUpgradeStarted;
                RestartContract(item);
            }
        }

        private void HandleItemSelected(bool state, IsoItem item)
        {
            // Deselection events are ignored; only a selection collects the contract.
            if (!state)
            {
                return;
            }

            item.Selected -= HandleItemSelected;
            item.IsContractFinished = false;
            
            IsoItemManager.FinishContract(item);
            var resources = new[] { Resource.Coins(item.Config.contract.coins) };
            ResourceManager.Add(new Price(resources));
            RestartContract(item);
            
            item.IsSelected = false;
        }

        public void RestartContract(IsoItem item)
        {
            // Config durations are milliseconds, unlike the saved finish time, which is in
            // seconds.
            var span = TimeSpan.FromMilliseconds(item.Config.contract.time);
            IsoServices.timerService.CreateContract(item, span);
        }
    }
}
