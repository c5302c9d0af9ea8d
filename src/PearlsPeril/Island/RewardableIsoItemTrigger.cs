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
                // An item with an unseen popup that is no longer in the rewardable inventory is
                // not pending. Because it stays unseen, it keeps blocking later entries in the
                // dictionary.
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
                // Returns the first unseen key in dictionary enumeration order, or null when every
                // item has been seen or the dictionary is empty.
                if (!popupSeen.Value)
                {
                    return popupSeen.Key;
                }
            }
            return null;
        }
	}
}
