/*
 * Loads the progression bar tooltip scene, shows the ISO reward tooltip at the given world
 * position and waits for the popup to be destroyed before firing UserActionContinue. If the state
 * is left earlier, OnExit stops that coroutine and unloads the tooltip scene even while it is
 * still loading, so no tooltip stays on screen.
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
	public class AdventureClubsTLQQuestRunningShowIsoTooltipState : ATLQBaseState, ITLQState<Vector3>
	{
		private Coroutine tooltipCoroutine;

		public void OnEntry(Vector3 progressBarIsoRewardWorldPosition)
		{
			tooltipCoroutine = view.StartCoroutine(ShowTooltip(progressBarIsoRewardWorldPosition));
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

		private IEnumerator ShowTooltip(Vector3 progressBarIsoRewardWorldPosition)
		{
			var popupWooroutine = sceneManager.LoadSceneAndAwaitInitialization<AdventureClubsProgressionBarTooltipsUIRoot>();
			yield return popupWooroutine;

			AdventureClubsProgressionBarTooltipsUIRoot popup = popupWooroutine.ReturnValue;
			popup.ShowIsoTooltip(progressBarIsoRewardWorldPosition);
			
			yield return popup.onDestroyedSignal.Await();

			fsm.Fire(Trigger.UserActionContinue);
		}
	}
}
