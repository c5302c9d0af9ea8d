/*
 * Creates island items through IsoItemFactory and connects each one to its view, the UI, timers
 * and the backend observer. Init must supply a view factory before any item except a blocker is
 * created, and Reset clears it again. The isHomeIsland flag is read when each item is set up. On
 * the home island, items get timer, contract, UI and coin-effect handlers. On a friend island,
 * they get only friend-reward handlers.
 */
using MinMVC;
using PearlsPeril.Backend;
using PearlsPeril.GameState;

namespace PearlsPeril.Island
{
    public class IsoFactoryService
    {
        [Inject]
        public IsoItemFactory itemFactory;

        [Inject]
        public TimerService timerService;

        [Inject]
        public IsoContractService isoContractService;

        [Inject]
        public IsoItemObserver observer;

        [Inject]
        public Alsanor.UnityFramework.ISceneManager sceneManager;

        /// <summary>
        /// Read at setup time, so it must be set before items are created. Changing it later
        /// doesn't rewire existing items.
        /// </summary>
        public bool isHomeIsland;

        private IsoItemViewFactory viewFactory{ get; set; }

        public void Init(IsoItemViewFactory factory)
        {
            viewFactory = factory;
        }

        public IsoItem CreateCloud(IntVector2 gridPosition, bool isSelectable)
        {
            IsoItem item = itemFactory.CreateCloud(gridPosition, isSelectable);
            return SetupItem(item);
        }

        public IsoItem CreateItemPreview(IsoItemConfig config, IntVector2 gridPosition)
        {
            IsoItem item = itemFactory.CreateItemPreview(config, gridPosition);
            SetupItem(item);
            // The state is set after setup, so every handler attached there is already in place
            // when it changes.
            item.State = IsoItemState.Preview;

            return item;
        }

        public IsoItem CreateItemFromSave(IsoItemSaveData savedItem)
        {
            IsoItem item = itemFactory.CreateItemFromSave(savedItem);
            return SetupItem(item);
        }

        public IsoItem CreateBlocker(IntVector2 gridPosition)
        {
            // Blockers skip SetupItem entirely: they get no view, no event handlers and no backend
            // observer.
            return itemFactory.CreateBlocker(gridPosition);
        }

        private IsoItem SetupItem(IsoItem item)
        {
            // A null from the item factory is passed through unchanged.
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
            // Requires the island UI scene to be loaded, even for friend islands.
            IslandIsoUIController ui = sceneManager.Get<IslandIsoUIRoot>().IslandIsoUiController;

            if (isHomeIsland)
            {
                item.UpgradeStarted += timerService.HandleUpgradeStarted;
                item.StateChanged += timerService.HandleStateChanged;

                item.StateChanged += ui.HandleStateChanged;
                item.ContractFinished += ui.HandleContractFinished;
                item.Selected += ui.HandleItemSelected;
                item.DraggedChanged += ui.HandleItemDragged;
                item.PlaceableChanged += ui.HandleItemPlaceableChanged;

                if (item.IsBuilding())
                {
                    // The contract service handles upgrades only for buildings with a negative
                    // level.
                    if (item.Level < 0)
                    {
                        item.UpgradeStarted += isoContractService.HandleUpgradeStarted;
                    }
                    item.UpgradeStarted += ui.HandleUpgradeStarted;
                }
                var root = sceneManager.Get<IslandIsoRoot>();
                item.Sold += root.isoItemEffectsController.PlayCoinEffects;
            }
            else
            {
                item.FriendReward += ui.HandleFriendRewardAvailable;
                item.Selected += HandleFriendRewardItemSelected;
            }
        }

        private void HandleFriendRewardItemSelected(bool state, IsoItem item)
        {
            // Selecting a friend-reward item clears its reward flag. Deselection leaves it
            // unchanged.
            if(item.IsFriendReward)
                if(state != false)
                    item.IsFriendReward = false;
        }

        private void RegisterBackendObserver(IsoItem item)
        {
            // Attached for both home and friend islands, so the observer sees grid moves, state
            // changes, upgrades, sales, storage and friend rewards.
            item.GridPositionChanged += observer.HandleGridPositionChanged;
            item.StateChanged += observer.HandleStateChanged;
            item.UpgradeFinished += observer.HandleUpgradeFinished;
            item.Sold += observer.HandleSold;

            item.Stored += observer.HandleStored;
            item.FriendReward += observer.HandleFriendReward;
        }

        public void Reset()
        {
            viewFactory = null;
        }
    }
}
