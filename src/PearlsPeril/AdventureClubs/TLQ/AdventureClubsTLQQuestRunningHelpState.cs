/*
 * Shows the quest running help overlay using the view's tutorial prefab and fires
 * UserActionContinue once that flow completes, letting the state machine move on.
 */
using System.Collections;
using PearlsPeril.AdventureClubs.TLQ.Flows;
using UnityEngine;
using Alsanor.Coroutines;
using Alsanor.MinMVC;

namespace PearlsPeril.AdventureClubs.TLQ
{
	public class AdventureClubsTLQQuestRunningHelpState : ATLQBaseState, ITLQState
	{
		public void OnEntry()
		{
			view.StartCoroutine(ShowTooltip());
		}

		private IEnumerator ShowTooltip()
		{
			yield return new AdventureClubsTLQShowQuestRunningHelpFlow(view.TutorialOverlayPrefab, tlqService).Execute();
			
			fsm.Fire(Trigger.UserActionContinue);
		}
	}
}
