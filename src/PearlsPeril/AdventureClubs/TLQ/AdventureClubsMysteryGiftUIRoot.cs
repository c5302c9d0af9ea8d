/*
 * Plays the mystery gift reveal. Show fills one or two reward views and chooses an animator
 * trigger from the theme and the reward count. A tap on the background either fast-forwards the
 * animation or closes and destroys the popup.
 */
using System.Collections.Generic;
using PearlsPeril.AdventureClubs.TLQ.Components;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;
using Shared.Audio;
using Alsanor.MinMVC;

namespace PearlsPeril.AdventureClubs.TLQ
{
	public class AdventureClubsMysteryGiftUIRoot : ABaseSceneRoot
	{
		[HideInInspector]
		[Inject]
		public AudioController audioController;

		[SerializeField]
		private Button bgButton;

		[SerializeField]
		private Animator animator;

		[SerializeField]
		private AdventureClubTLQMysteryGiftRewardView resourceRewardView;
		
		[SerializeField]
		private AdventureClubTLQMysteryGiftRewardView mysteryGiftRewardView1;
		
		[SerializeField]
		private AdventureClubTLQMysteryGiftRewardView mysteryGiftRewardView2;

		void Start()
		{
			bgButton.onClick.AddListener (OnClick);
		}

		public void Show(string theme, List<Reward<PearlsPeril.GameState.Resource>> rewards)
		{
			audioController.PlaySFX("iso_popup_unlock_scene.mp3");
			
			mysteryGiftRewardView1.Show (rewards[0]);
			
			
			// rewards must hold at least one entry. A single reward or the "default" theme plays
			// the regular animation, "double" shows a second mystery gift, and any other theme
			// shows the second reward as a resource.
			if (theme == "default" || rewards.Count == 1)
			{
				animator.SetTrigger ("RegularMysteryGiftReward");
			}
			else if(theme == "double")
			{
				mysteryGiftRewardView2.Show (rewards[1]);
				animator.SetTrigger("DoubleMysteryGiftReward");

			}
			else
			{
				resourceRewardView.Show (rewards[1]);
				animator.SetTrigger("CurrencyPlusMysteryGiftReward");
			}
			animator.speed = 1;
		}

		private void OnClick()
		{
			// While the layer 0 state's normalizedTime is below 1, a tap only speeds playback to
			// 10x. A tap after the animation has finished closes the view.
			if (animator.GetCurrentAnimatorStateInfo (0).normalizedTime < 1) {
				animator.speed = 10;
				return;
			}

			CloseView ();
			Destroy (gameObject);
		}
	}
}
