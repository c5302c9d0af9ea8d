/*
 * Presents an unlimited-energy progression reward and lets the player either activate it now or
 * store it. Show looks up the reward and its booster token config to fill the duration text. It
 * enables the activate button only when activation is allowed and wires both buttons. A click
 * reports the choice through onProgressionRewardButtonClicked, true for activate and false for
 * store, and locks both buttons. PlayActivateUnlimitedEnergyAnimation uses the timer view handed
 * to Show, so it has to come after Show.
 */
using System.Collections;
using DG.Tweening;
using PearlsPeril.AdventureClubs.TLQ.Components;
using PearlsPeril.Backend;
using PearlsPeril.BoosterTokens;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;
using Alsanor.Signals;

namespace PearlsPeril.AdventureClubs.TLQ
{
	public class AdventureClubsProgressionRewardUIRoot : ABaseSceneRoot
	{
		[Inject]
		public RewardService rewardService;

		[Inject]
		public ILocalizationService localizationService;

		[Inject]
		public IBoosterTokenService boosterTokenService;

		[HideInInspector]
		[Inject]
		public global::Shared.Audio.AudioController audioController;

		[SerializeField]
		private AnimateTowardsTarget animateTowardsTarget;

		[SerializeField]
		private AdventureClubsTLQUnlimitedEnergyView unlimitedEnergyView;

		[SerializeField]
		private TMP_Text descriptionField;

		[SerializeField]
		private Animation activateUnlimitedEnergyAnimation;

		[SerializeField]
		private GameObject storeUnlimitedEnergyAnimation;

		[SerializeField]
		private DOTweenAnimation canvasFadeAnimation;

		[SerializeField]
		private Transform unlimitedEnergyIcon;

		[SerializeField]
		private Button activateButton;

		[SerializeField]
		private Button storeButton;

		public PPSignal<bool> onProgressionRewardButtonClicked = new PPSignal<bool>();

		/// <summary>
		/// Saved by Show; its EnergySpritePivot is where the activate animation sends the icon.
		/// </summary>
		private AdventureClubsTLQUnlimitedEnergyTimerView unlimitedEnergyTimer;

		protected override void OnEnable()
		{
			base.OnEnable();
			// The description stays hidden until Show has filled in its text.
			descriptionField.gameObject.SetActive(false);
		}

		public void Show(AdventureClubsTlqProgressionReward progressionReward, AdventureClubsTLQUnlimitedEnergyTimerView unlimitedEnergyTimer)
		{
			this.unlimitedEnergyTimer = unlimitedEnergyTimer;
			Reward<PearlsPeril.GameState.Resource> adventureClubTlqProgressionReward = rewardService.GetAdventureClubTlqProgressionReward(progressionReward);
			BoosterTokenConfigEntry boosterTokenConfigEntry = boosterTokenService.GetBoosterTokenConfigEntry(adventureClubTlqProgressionReward.Item.Name);
			// The duration comes from the booster token config entry matched by the reward item's
			// name and becomes the "duration" localization parameter.
			int duration = boosterTokenConfigEntry.duration;
			LocaParam param = new LocaParam("duration", duration);
			activateButton.interactable = IsActivationPossible();
			activateButton.onClick.AddListener(HandleOnActivateClicked);
			storeButton.interactable = true;
			storeButton.onClick.AddListener(HandleOnStoreClicked);
			unlimitedEnergyView.Show(progressionReward);
			descriptionField.gameObject.SetActive(true);
			descriptionField.text = localizationService.GetText("popup.families.challenges.milestone.reward_amount", param);
		}

		private bool IsActivationPossible()
		{
			// Activation is allowed when the booster token feature is inactive, or when it is
			// active but no token is running; it is blocked only when the feature is active and a
			// token already is.
			bool num = !boosterTokenService.IsFeatureActive;
			bool flag = !boosterTokenService.HasActiveToken;
			if (num)
			{
				return true;
			}
			return flag;
		}

		private void HandleOnActivateClicked()
		{
			OnButtonClicked(true);
		}

		private void HandleOnStoreClicked()
		{
			OnButtonClicked(false);
		}

		private void OnButtonClicked(bool value)
		{
			audioController.PlaySFX("ho_badgesall_acquired.mp3");
			onProgressionRewardButtonClicked.Dispatch(value);
			// Both buttons are disabled after one click, so each popup reports a single choice.
			activateButton.interactable = false;
			storeButton.interactable = false;
		}

		public IEnumerator PlayActivateUnlimitedEnergyAnimation()
		{
			animateTowardsTarget.TransformToAnimate = unlimitedEnergyIcon;
			animateTowardsTarget.Target = unlimitedEnergyTimer.EnergySpritePivot.transform;
			// Reparenting with worldPositionStays keeps the icon where it is on screen while it
			// becomes a child of the animating object.
			unlimitedEnergyIcon.transform.SetParent(animateTowardsTarget.transform, worldPositionStays: true);
			yield return activateUnlimitedEnergyAnimation.PlayAnimationRoutine();
		}

		public IEnumerator PlayStoreUnlimitedEnergyAnimation()
		{
			unlimitedEnergyView.HideIcon();
			yield return new WaitForSeconds(1f);
			storeUnlimitedEnergyAnimation.SetActive(true);
			Animator component = storeUnlimitedEnergyAnimation.GetComponent<Animator>();
			component.Play("Play");
			// Waits the clip length plus the normalized time of layer 0; a 2-second clip at
			// normalized time 0 gives a 2-second wait.
			yield return new WaitForSeconds(component.GetCurrentAnimatorStateInfo(0).length + component.GetCurrentAnimatorStateInfo(0).normalizedTime);
			// Starts the canvas fade, then allows one more second before the coroutine ends.
			canvasFadeAnimation.DOPlay();
			yield return new WaitForSeconds(1f);
		}

		public void Close()
		{
			CloseView();
		}
	}
}
