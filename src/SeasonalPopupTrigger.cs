/*
 * Popup trigger for the active season's items. It is pending only outside the first session, while
 * a season is set, when some featured item is unlocked by the player's badges, and while the
 * seasonal info is pending before the end date. Showing the popup first waits for the island UI to
 * finish loading, then waits for the seasonal popup to close. The trigger marks itself final if
 * the island shop is open by then.
 */
using System.Collections;
using System.Linq;
using PearlsPeril.Config;
using PearlsPeril.GameState;
using PearlsPeril.GameStateServices;
using PearlsPeril.Island;
using JetBrains.Annotations;
using PearlsPeril.Shared;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.Signals;
using Alsanor.TriggerManager;

public class SeasonalPopupTrigger : ATrigger
{
	[Inject, UsedImplicitly]
	public IPlayerPrefsService playerPrefs;

	[Inject, UsedImplicitly]
	public IConfigService configs;

	[Inject, UsedImplicitly]
	public IGameStateService gameState;

	[Inject, UsedImplicitly]
	public SessionService session;

	[Inject, UsedImplicitly]
	public IPPTime ppTime;

	bool isFinal = false;

	public override bool IsPending
	{
		get 
		{
			var seasonalItems = playerPrefs.Data.seasonalItemsInfo;

			IsoConfig isoConfig = configs.Get<IsoConfig>();
			IsoItemConfigDict isoItems = configs.Get<IsoItemConfigDict>();

			bool isNewSession = session.IsFirstSession;
			string sku = isoConfig.active_season;
			bool hasSeasonalItem = !sku.IsNullOrEmpty();

			// A featured item counts as available when its badge_lock is at or below the player's
			// badge count.
			bool hasFeaturedItemAvailable = isoItems.Any(c => c.Value.shop_category == "featured" && c.Value.badge_lock <= gameState.GameData.badges);

			if(!isNewSession && hasSeasonalItem && hasFeaturedItemAvailable)
			{
				int seasonalEndDate = isoConfig.seasonal_items_end_date;
				// The end date is inclusive: with an end epoch of 500, a current time of 500 is
				// pending and 501 is not.
				return seasonalItems.IsPending && ppTime.UtcNowEpoch <= seasonalEndDate;
			}

			return false;
		}
	}

	public override bool IsFinal
	{
		get
		{
			return isFinal;
		}
	}

	public override void Trigger()
	{
		StartCoroutine(ShowPopupRoutine());
	}

	IEnumerator ShowPopupRoutine()
	{
		var awaitIslandRoutine = sceneManager.Await<IslandUIRoot>();
		yield return awaitIslandRoutine;

		var islandUiLoader = awaitIslandRoutine.ReturnValue.islandUiLoader;
		if(!islandUiLoader.IsFinished)
		{
			var awaitSignal = new AwaitSignal();
			// The routine waits only while loading is still in progress; otherwise it continues at
			// once.
			islandUiLoader.Finished += awaitSignal.Dispatch;
			yield return awaitSignal.Await();
		}

		var seasonalUi = sceneManager.LoadScene<SeasonalItemsUIRoot>(true, null, true);
		yield return seasonalUi;
		yield return seasonalUi.ReturnValue.onDestroyedSignal.Await();

		var islandShop = sceneManager.Get<IslandShopRoot>();
		if(islandShop != null && islandShop.gameObject.activeInHierarchy)
		{
			isFinal = true;
		}

		CompletedSignal.Dispatch();
	}
}
