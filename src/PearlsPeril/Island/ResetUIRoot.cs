/*
 * Reset popup with two panels. The first asks whether to reset; the second asks the player to type
 * back a random four-digit code before progression is reset. Showing the popup marks it as seen in
 * player prefs. Button and back presses close it, and a tracking event records which panel was
 * open when it was destroyed.
 */
using JetBrains.Annotations;
using TMPro;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using PearlsPeril.Shared.User;
using UnityEngine;
using UnityEngine.UI;
using PearlsPeril.GameState;
using Alsanor.MinMVC;

namespace PearlsPeril.Island
{
	public class ResetUIRoot : ABaseSceneRoot
	{
		[SerializeField]
		Transform resetPanel;

		[SerializeField]
		Transform confirmPanel;

		[SerializeField]
		Button resetYesButton;

		[SerializeField]
		Button resetNoButton;

		[SerializeField]
		InputField codeInput;

		[SerializeField]
		Image codeInputBackground;

		[SerializeField]
		TMP_Text mainLabel;

		[SerializeField]
		Button resetConfirmButton;

		[SerializeField]
		Button resetRefuseButton;

		[Inject, UsedImplicitly]
		public IContext context;

		[Inject, UsedImplicitly]
		public ILocalizationService localizationService;

		[Inject, UsedImplicitly]
		public TrackingService trackingService;

		[Inject, UsedImplicitly]
		public IPlayerPrefsService playerPrefsService;

		[Inject, UsedImplicitly]
		public IRandom random;

		int code;

		protected override void Awake()
		{
			base.Awake();
			// The confirm panel starts hidden, and OnDestroy later uses its active state to choose
			// which close event to track.
			confirmPanel.gameObject.SetActive(false);
		}

		void Start()
		{
			resetYesButton.onClick.AddListener(ResetYesButtonClicked);
			resetNoButton.onClick.AddListener(CloseView);

			playerPrefsService.Save(data => data.playerData.resetPopupSeen = true);

			// The code is shown in the main label through the code_number parameter, and the
			// player must type it back exactly.
			code = random.Next(1000, 9999);
			mainLabel.text = localizationService.GetText("popup.reset.story.confrim.body", new LocaParam("code_number", code.ToString()));
		}

		void ResetYesButtonClicked()
		{
			trackingService.Track("ui_usage__reset_main_reset");

			resetPanel.gameObject.SetActive(false);
			confirmPanel.gameObject.SetActive(true);

			// The confirm panel's listeners are attached only here, when that panel is opened.
			resetConfirmButton.onClick.AddListener(ResetConfirmClicked);
			resetRefuseButton.onClick.AddListener(CloseView);
			codeInput.onValueChanged.AddListener(InputChanged);
		}

		void ResetConfirmClicked()
		{
			// The check compares strings, so for code 4721 only the text "4721" passes; added
			// spaces or a leading zero fail.
			if (codeInput.text.Equals(code.ToString()))
			{
				trackingService.Track("ui_usage__reset_conf_reset");

				context.Get<IUserResetProgression>().Execute();

				// The seen flag is cleared after the reset, so ResetPopupTrigger can offer the
				// popup again once its conditions hold again.
				playerPrefsService.Save(data => data.playerData.resetPopupSeen = false);
			}
			else
			{
				codeInputBackground.color = Color.red;
			}
		}

		void InputChanged(string input)
		{
			// Any edit removes the red colour that a wrong code set.
			codeInputBackground.color = Color.white;
		}

		protected override void OnDestroy()
		{
			if (confirmPanel.gameObject.activeSelf)
			{
				trackingService.Track("ui_usage__reset_conf_close");
			}
			else
			{
				trackingService.Track("ui_usage__reset_main_close");
			}

			base.OnDestroy();
		}

		protected override void OnEnable()
		{
			onBackButtonSignal.AddListener(CloseView);
			base.OnEnable();
		}

		protected override void OnDisable()
		{
			onBackButtonSignal.RemoveListener(CloseView);
			base.OnDisable();
		}
	}
}
