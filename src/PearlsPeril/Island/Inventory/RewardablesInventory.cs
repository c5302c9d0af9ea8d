/*
 * Records rewardable items in game state and in the recently added list. Placing an item removes
 * it from both and always notifies the backend.
 */
using PearlsPeril.Backend;
using PearlsPeril.GameState;
using PearlsPeril.GameStateServices;
using PearlsPeril.Island;
using Alsanor.MinMVC;

namespace PearlsPeril.Island.Inventory
{
    public class RewardablesInventory : IRewardablesInventory
    {
        [Inject] public IRecentlyAddedRewardables recentlyAddedRewardables;
        [Inject] public IGameStateService gameStateService;
        [Inject] public IIsoBackendService backendService;

        RewardedIsoItemsState rewardedItems
        {
            get { return gameStateService.GameData.rewardable_iso_inventory; }
        }

        public void Add(string isoItemId, bool shouldStoreRemotely = false)
        {
            recentlyAddedRewardables.AddRewardableId(isoItemId);
            rewardedItems.Add(isoItemId);

            // The backend is told about additions only when the caller asks, and the default is
            // false.
            if (shouldStoreRemotely)
            {
                backendService.AddRewardableToInventory(isoItemId);
            }
        }

        public void PlaceAndRemove(IsoItem isoItem)
        {
            string isoItemId = isoItem.Config.id;

            rewardedItems.Remove(isoItemId);

            // Checking first skips the prefs write that RemoveRewardableId performs even when
            // nothing is removed.
            if (recentlyAddedRewardables.HasRewardableId(isoItemId))
            {
                recentlyAddedRewardables.RemoveRewardableId(isoItemId);
            }

            backendService.PlaceRewardable(isoItem);
        }
    }
}
