/*
 * Builds island items through IsoItemFactory, creates their views and subscribes their events. Set
 * isHomeIsland before creating items: home items are wired to timers, contracts, sale effects and
 * the UI, while other islands only get friend-reward handling. Every item made through SetupItem
 * is also hooked to the backend observer. Blockers are returned as they come from the item
 * factory, with no view and no events.
 */
using PearlsPeril.GameState;
using Alsanor.UnityFramework;

namespace PearlsPeril.Island
{
    public class IsoFactory
    {
        public bool isHomeIsland = false;

        IsoItemFactory itemFactory;
        IsoItemViewFactory viewFactory;

        public IsoFactory(IsoItemFactory itemFactory, IsoItemViewFactory viewFactory)
        {
            this.itemFactory = itemFactory;
            this.viewFactory = viewFactory;
        }

        IslandIsoRoot isoRoot
        {
            get {return SceneManager.Get<IslandIsoRoot>();}
        }

        public IsoItem CreateCloud(IntVector2 gridPosition, bool isSelectable)
        {
            var item = itemFactory.CreateCloud(gridPosition, isSelectable);
            return SetupItem(item);
        }

        public IsoItem CreateItemPreview(IsoItemConfig config, IntVector2 gridPosition)
        {
            var item = itemFactory.CreateItemPreview(config, gridPosition);
            // The Preview state is set after the view and events are set up.
            SetupItem(item);
            item.State = IsoItemState.Preview;
            return item;
        }

        public IsoItem CreateItemFromSave(IsoItemSaveData savedItem)
        {
            var item = itemFactory.CreateItemFromSave(savedItem);
            return SetupItem(item);
        }

        public IsoItem CreateBlocker(IntVector2 gridPosition)
        {
            return itemFactory.CreateBlocker(gridPosition);
        }

        private IsoItem SetupItem(IsoItem item)
        {
            // A null item from the item factory passes through without a view or event wiring.
            if (item != null)
            {
                viewFactory.CreateGameObject(item);
                SetupEvents(item);
                RegisterBackendObserver(item);
            }
            
            return item;
        }

        private void SetupEvents(IsoItem item)
        {
            var uiController = SceneManager.Get<IslandIsoUIRoot>().uiController;

            if (isHomeIsland)
            {
                item.UpgradeStarted += IslandIsoRoot.Services.timerService.HandleUpgradeStarted;
                item.StateChanged += IslandIsoRoot.Services.timerService.HandleStateChanged;
                item.StateChanged += uiController.HandleStateChanged;
                item.ContractFinished += uiController.HandleContractFinished;
                item.Selected += uiController.HandleItemSelected;

                // Only buildings below level 0 get the one-shot handler that starts their first
                // contract.
                if (item.IsBuilding() && item.Level < 0)
                {
                    item.UpgradeStarted += isoRoot.services.contractManager.HandleUpgradeStarted;
                }
                
                item.Sold += isoRoot.isoItemEffectsController.PlayCoinEffects;
            }
            else
            {
                item.FriendReward += uiController.HandleFriendRewardAvailable;
                item.Selected += HandleFriendRewardItemSelected;
            }
        }

        private void HandleFriendRewardItemSelected(bool state, IsoItem item)
        {
            // Only a selection clears the friend-reward mark; deselection leaves it.
            if (item.IsFriendReward)
            {
                if (state)
                {
                    item.IsFriendReward = false;
                }
            }
        }

        private void RegisterBackendObserver(IsoItem item)
        {
            var backend = isoRoot.services.isoItemObserver;
        
            item.GridPositionChanged += backend.HandleGridPositionChanged;
            item.StateChanged += backend.HandleStateChanged;
            item.UpgradeFinished += backend.HandleUpgradeFinished;
            item.Sold += backend.HandleSold;
            item.Stored += backend.HandleStored;
            item.FriendReward += backend.HandleFriendReward;
        }
    }
}
