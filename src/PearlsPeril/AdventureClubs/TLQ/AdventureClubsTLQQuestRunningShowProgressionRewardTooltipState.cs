/*
 * Works like the ISO tooltip state but for one progression reward. It loads the tooltip scene,
 * passes the reward and the world position to it, and fires UserActionContinue once the popup is
 * destroyed. OnExit stops the coroutine and unloads the scene if it is loaded or still loading.
 */
using System.Collections;
using PearlsPeril.AdventureClubs.TLQ.Flows;
using PearlsPeril.Backend;
using UnityEngine;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.Signals;

namespace PearlsPeril.AdventureClubs.TLQ
{
	public class AdventureClubsTLQQuestRunningShowProgressionRewardTooltipState : ATLQBaseState, ITLQState<AdventureClubsTlqProgressionReward, Vector3>
	{
		private Coroutine tooltipCoroutine;

		public void OnEntry(AdventureClubsTlqProgressionReward reward, Vector3 pivotWorldPosition)
		{
			tooltipCoroutine = view.StartCoroutine(ShowTooltip(reward, pivotWorldPosition));
		}

		public override void OnExit(bool isReentry)
		{
			base.OnExit(isReentry);

			view.StopCoroutine(tooltipCoroutine);

			if(sceneManager.IsLoadedOrCurrentlyLoading<AdventureClubsProgressionBarTooltipsUIRoot>())
			{
				sceneManager.Unload<AdventureClubsProgressionBarTooltipsUIRoot>();
			}
		}

		private IEnumerator ShowTooltip(AdventureClubsTlqProgressionReward reward, Vector3 pivotWorldPosition)
		{
			// The loading wooroutine carries the initialized root as its ReturnValue, which is
			// read only after the wooroutine has been awaited.
			var popupWooroutine = sceneManager.LoadSceneAndAwaitInitialization<AdventureClubsProgressionBarTooltipsUIRoot>();
			yield return popupWooroutine;

			AdventureClubsProgressionBarTooltipsUIRoot popup = popupWooroutine.ReturnValue;
			popup.ShowProgressionRewardTooptip(reward, pivotWorldPosition);
			
			yield return popup.onDestroyedSignal.Await();

			fsm.Fire(Trigger.UserActionContinue);
		}
	}
}
