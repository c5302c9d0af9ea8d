using JetBrains.Annotations;
using System.Collections;
using PearlsPeril.Shared;
using Alsanor.MinMVC;
using Alsanor.TriggerManager;

namespace PearlsPeril.Island
{
	public class RewardableIsoItemTrigger : ATrigger
	{
		string _rewardedItemToShow;

		[Inject, UsedImplicitly]
		public GameState.IPlayerPrefsService playerPrefsService;

		[Inject, UsedImplicitly]
		public GameStateServices.IGameStateService gameDataService;

		public override void Trigger()
		{
			StartCoroutine(ShowPopup());
		}

		public override bool IsFinal
		{
			get
			{
				// Only final when a rewarded item was found on the most recent IsPending read.
				// IsFinal depends on IsPending having been evaluated first.
				return !_rewardedItemToShow.IsNullOrEmpty();
			}
		}

		public override bool IsPending
		{
			get
            {
                // The IsPending getter also records which item Trigger will later show.
                _rewardedItemToShow = RewardedIsoItemNeedsPopup();

				if(_rewardedItemToShow.IsNullOrEmpty())
				{
					return false;
				}

				GameState.RewardedIsoItemsState rewardable_iso_inventory = gameDataService.GameData.rewardable_iso_inventory;
                // Items no longer in the rewardable inventory were passed over when looking for
                // the unseen one, so they do not hold back later rewards.
                return rewardable_iso_inventory.HasItem(_rewardedItemToShow);
			}
		}

		IEnumerator ShowPopup()
		{
			var popup = sceneManager.LoadSceneAndAwaitInitialization<RewardableIsoItemUIRoot>(true, true);
			yield return popup;

			popup.ReturnValue.Show(_rewardedItemToShow);

			CompletedSignal.Dispatch();	
		}

        string RewardedIsoItemNeedsPopup()
        {
            var popupsSeen = playerPrefsService.Data.playerData.rewardedIsoItemsPopupSeen;
            foreach (var popupSeen in popupsSeen)
            {
                // Returns the first unseen key of an item still held, in dictionary enumeration
                // order, or null when there is none.
                if (!popupSeen.Value && gameDataService.GameData.rewardable_iso_inventory.HasItem(popupSeen.Key))
                {
                    return popupSeen.Key;
                }
            }
            return null;
        }
	}
}
