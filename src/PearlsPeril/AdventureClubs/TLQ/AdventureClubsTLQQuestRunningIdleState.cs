/*
 * Idle state while a quest runs. On entry it fires HelpRequested if the TLQ tutorial has not been
 * seen. Only in CI configurations does it also start a loop that shows a cat picture after random
 * waits. OnExit stops the loop so it does not outlive the state.
 */
using System.Collections;
using PearlsPeril.Shared;
using UnityEngine;
using Alsanor.MinMVC;
using PearlsPeril.Environment;

namespace PearlsPeril.AdventureClubs.TLQ
{
	public class AdventureClubsTLQQuestRunningIdleState : ATLQBaseState, ITLQState
	{
		[Inject]
		public IEnvironment environment;

		[Inject]
		public IRandom random;

		private const int SHOW_CAT_AFTER_MIN_SECONDS = 120;
		private const int SHOW_CAT_AFTER_MAX_SECONDS = 300;

		private Coroutine showCatRoutine;

		public void OnEntry()
		{
			if (environment.Config.IsCI)
			{
				Show();
			}

			if (!tlqService.HasSeenTLQTutorial)
			{
				fsm.Fire(Trigger.HelpRequested);
			}
		}

		public override void OnExit(bool isReentry)
		{
			base.OnExit(isReentry);

			StopShowCatRoutine();
		}

		private void Show()
		{
			StopShowCatRoutine();
			StartShowCatRoutine();
		}

		private void StartShowCatRoutine()
		{
			showCatRoutine = view.StartCoroutine(CheckAndShowACatPicture());
		}

		private void StopShowCatRoutine()
		{
			if(showCatRoutine != null)
			{
				view.StopCoroutine(showCatRoutine);
				showCatRoutine = null;
			}
		}

		private IEnumerator CheckAndShowACatPicture()
		{
			while (true)
			{
				// Each wait is drawn anew from random with 120 and 300 seconds as its bounds, so
				// pictures keep appearing until the routine is stopped.
				int secondsTillCatPictureIsShown = random.Next(SHOW_CAT_AFTER_MIN_SECONDS,SHOW_CAT_AFTER_MAX_SECONDS);
				yield return new WaitForSeconds(secondsTillCatPictureIsShown);

				view.ShowCatPicture();
			}
		}
	}
}
