/*
 * Final trigger that stays pending while the authentication service reports a mergeable state,
 * then loads the game-state selection popup and reports completion once the popup scene has
 * loaded, not once the player has chosen.
 */
using System.Collections;
using Alsanor.Coroutines;
using Alsanor.UnityFramework;
using Alsanor.MinMVC;
using System.Collections.Generic;
using Alsanor.TriggerManager;

namespace PearlsPeril.Island
{
    using Shared;


    public class SelectGameStatePopupTrigger : ATrigger
	{
		[Inject] public IAuthenticationService authService;
		public override bool IsFinal
		{
			get
			{
				return true;
			}
		}

		public override bool IsPending
		{
			get
			{
				// Read live from the service on each query rather than cached.
				return authService.HasMergebleState;
			}
		}

		public override void Trigger()
		{			
			StartCoroutine(ShowSelectGameStatePopupRoutine());
		}

		IEnumerator ShowSelectGameStatePopupRoutine()
		{
			Wooroutine<SelectGameStatePopupRoot> rootWoo = sceneManager.LoadScene<SelectGameStatePopupRoot>(true, null, true);

			yield return rootWoo;
			CompletedSignal.Dispatch();
		}
	}

}
