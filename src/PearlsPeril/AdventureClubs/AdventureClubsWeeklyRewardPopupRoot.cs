/*
 * Shows a weekly reward popup whose look depends on a theme string. On tap it fades the background
 * and plays an animation that flies the reward icon toward a progress bar, then closes. Show must
 * run first: it points the scale-copy and move-towards components at the given icon container,
 * hides every theme group, and turns on the group and description that match the theme. Tapping
 * either the background or the main panel starts the exit coroutine. The animatingIsoReward flag
 * stops repeated taps from starting that coroutine again.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;

namespace PearlsPeril.AdventureClubs
{
	public class AdventureClubsWeeklyRewardPopupRoot : ABaseSceneRoot
	{
		[Inject]
		public ILocalizationService localizationService;

		[SerializeField]
		private TextMeshProUGUI DescriptionLabel;

		[SerializeField]
		private GameObject[] DefaultTheme;

		[SerializeField]
		private GameObject[] CoinsTheme;

		[SerializeField]
		private GameObject[] CashTheme;

		[SerializeField]
		private GameObject[] DoubleMysteryGiftTheme;

		[SerializeField]
		private GameObject[] EnergyTheme;

		[Header("Flying iso reward towards progress bar")]
		[SerializeField]
		private Animation flyIsoTowardsProgressBarAnimation;

		[SerializeField]
		private CopyScaleToTarget copyScaleToTarget;

		[SerializeField]
		private AnimateTowardsTarget animateTowardsTarget;

		[SerializeField]
		private Button backgroundButton;

		[SerializeField]
		private Button mainPannelButton;

		[SerializeField]
		private Image background;

		/// <summary>
		/// True from the start of the fade until just before CloseView, covering both the fade and
		/// the fly animation.
		/// </summary>
		private bool animatingIsoReward;

		private void Start()
		{
			backgroundButton.onClick.AddListener(HandleOnContinueClicked);
			mainPannelButton.onClick.AddListener(HandleOnContinueClicked);
		}

		public void Show(string theme, RectTransform isoRewardIconContainer)
		{
			// The same container serves as both the scale source target and the movement target of
			// the fly animation.
			SetupAnimateIsoRewardTowardsProgressBar(isoRewardIconContainer, isoRewardIconContainer);
			// Every group is cleared first so only the chosen theme ends up visible, even when
			// Show is called more than once.
			DisableAll();
			if (theme != null)
			{
				switch (theme)
				{
				// "default" and "coins" show different object groups but the same coins
				// description text.
				case "default":
					SetVisibility(DefaultTheme, visibility: true);
					DescriptionLabel.text = localizationService.GetText("popup.famillies.events.label_coins");
					return;
				case "coins":
					SetVisibility(CoinsTheme, visibility: true);
					DescriptionLabel.text = localizationService.GetText("popup.famillies.events.label_coins");
					return;
				case "cash":
					SetVisibility(CashTheme, visibility: true);
					DescriptionLabel.text = localizationService.GetText("popup.famillies.events.label_cash");
					return;
				case "double":
					SetVisibility(DoubleMysteryGiftTheme, visibility: true);
					DescriptionLabel.text = localizationService.GetText("popup.famillies.events.label_double");
					return;
				case "energy":
					SetVisibility(EnergyTheme, visibility: true);
					DescriptionLabel.text = localizationService.GetText("popup.famillies.events.label_energy");
					return;
				}
			}
			// Reached for a null or unrecognised theme: the theme value is logged with the error
			// and the default objects are shown, and DescriptionLabel is not set on this path.
			Alsanor.Services.ErrorAnalytics.Log.Error("TLQ theme not supported", "The tlq theme is not supported. Showing the default theme", new Dictionary<string, object> { { "theme", theme } });
			SetVisibility(DefaultTheme, visibility: true);
		}

		private void DisableAll()
		{
			SetVisibility(DefaultTheme, visibility: false);
			SetVisibility(CoinsTheme, visibility: false);
			SetVisibility(CashTheme, visibility: false);
			SetVisibility(DoubleMysteryGiftTheme, visibility: false);
			SetVisibility(EnergyTheme, visibility: false);
		}

		private void SetVisibility(GameObject[] gameObjects, bool visibility)
		{
			// An empty array does nothing.
			GameObject[] array = gameObjects;
			for (int i = 0; i < array.Length; i++)
			{
				array[i].SetActive(visibility);
			}
		}

		private void SetupAnimateIsoRewardTowardsProgressBar(RectTransform progressBarIsoRewardSprite, Transform progressBarIsoRewardPivot)
		{
			copyScaleToTarget.Target = progressBarIsoRewardSprite;
			animateTowardsTarget.Target = progressBarIsoRewardPivot;
		}

		private void HandleOnContinueClicked()
		{
			if (!animatingIsoReward)
			{
				StartCoroutine(AnimateIsoRewardTowardsProgressBar());
			}
		}

		/// <summary>
		/// Steps run in order: fade the background to transparent over 0.4 seconds, wait for the
		/// legacy Animation clip that flies the icon, then clear the flag and close the view.
		/// </summary>
		private IEnumerator AnimateIsoRewardTowardsProgressBar()
		{
			animatingIsoReward = true;
			yield return background.DOFade(0f, 0.4f).WaitForCompletion();
			yield return flyIsoTowardsProgressBarAnimation.PlayAnimationRoutine();
			animatingIsoReward = false;
			CloseView();
		}
	}
}
