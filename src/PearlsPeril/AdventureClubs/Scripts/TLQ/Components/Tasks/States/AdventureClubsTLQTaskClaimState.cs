/*
 * State for a task whose reward can be claimed. On entry it plays the claim animation trigger and
 * enables the claim button. On exit it removes its click listener, so repeated entries do not
 * stack handlers.
 */
using UnityEngine;
using Shared.Audio;
using PearlsPeril.Shared;
using PearlsPeril.AdventureClubs.Scripts.TLQ.Components.Tasks;
using PearlsPeril.AdventureClubs.TLQ;
using PearlsPeril.AdventureClubs.Scripts.TLQ.Components;
using PearlsPeril.AdventureClubs.Scripts;
using PearlsPeril.Backend;
using PearlsPeril.Localization;
using Alsanor.Signals;
using Alsanor.UnityFramework;

namespace PearlsPeril.AdventureClubs.Scripts.TLQ.Components.Tasks.States
{
	public class AdventureClubsTLQTaskClaimState : ATLQTaskBaseState, ITLQState<AdventureClubsTlqTask>
	{
		[Alsanor.MinMVC.Inject] public global::Shared.Audio.AudioController audioController;

		public void OnEntry(AdventureClubsTlqTask task)
		{
			view.TaskAnimator.SetTrigger("ShowTaskClaimTrigger");
			view.ClaimButton.interactable = true;
			view.ClaimButton.onClick.AddListener(HandleOnClickClaim);

		}

		public override void OnExit(bool isReentry)
		{
			view.ClaimButton.onClick.RemoveListener(HandleOnClickClaim);

			base.OnExit(isReentry);
		} 

		/// <summary>
		/// Plays a sound and disables the button. This blocks further clicks until the state is
		/// entered again.
		/// </summary>
		private void HandleOnClickClaim()
		{
			audioController.PlaySFX("iso_area_explore.mp3", true, 1f, 1f);
			view.ClaimButton.interactable = false;
		}
	}
}
