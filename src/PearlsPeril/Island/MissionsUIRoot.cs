/*
 * Drives the island missions panel, which shows the service's current mission as task rows and a
 * claim button that is enabled only when the mission is complete. Show activates the panel and
 * subscribes to the mission's change event, which redraws the rows and button as progress changes.
 * Claiming plays a currency animation, then tells the service to claim. After that it either binds
 * the next mission or loads the tutorial overlay for a closing dialogue and hides. While the panel
 * is enabled, the back button signal hides it.
 */
using System.Collections;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using static PearlsPeril.Shared.AnimatedCharacter;
using static PearlsPeril.Shared.BubbleLayout;
using PearlsPeril.Tutorial;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;
using Alsanor.UguiExtensions.SpriteLibrary;

namespace PearlsPeril.Island
{
	public class MissionsUIRoot : ABaseSceneRoot
	{
		/// <summary>
		/// Pooled task rows. A mission must not have more tasks than this array holds, or InitTasks
		/// indexes past its end.
		/// </summary>
		[SerializeField]
		private MissionTaskItem[] missionTasks;
		[SerializeField]
		private Button         	  claimButton;
		[SerializeField]
		private Image		      claimButtonRewardIcon;
		[SerializeField]
		private TMPro.TextMeshProUGUI claimButtonText;
		[SerializeField]
		private SpriteLibrary         spriteLibrary;
		[SerializeField]
		private CanvasGroup           canvasGroup;

		#region Injected

		[Inject]
		public MissionService missionService;

		[Inject]
		public ILocalizationService localizationService;

		#endregion
		
		private const string SPRITE_NAME_BASE = "icon_{0}";
		
		/// <summary>
		/// The mission whose change event this panel is subscribed to. It is compared with the
		/// service's current mission so the same mission is not subscribed twice.
		/// </summary>
		private Mission      currentMission;

		void Start()
		{
			claimButton.onClick.AddListener(HandleClaimButtonClicked);
		}

		public void Show()
		{
			// With no current mission the panel is not activated, and only the alpha cleared by
			// OnEnable is restored.
			if (missionService.CurrentMission != null)
			{
				gameObject.SetActive(true);
				InitMission();
			}
			canvasGroup.alpha = 1;
		}

		private void InitMission()
		{
			if (currentMission != missionService.CurrentMission)
			{
				currentMission = missionService.CurrentMission;
				currentMission.missionDataChanged.AddListener(HandleMissionProgressionChanged);
			}

			InitTasks(currentMission);
			InitClaimButton(currentMission);
		}

		private void InitTasks(Mission mission)
		{
			// Hide every row first so slots left over from a mission with more tasks do not stay
			// visible.
			foreach (MissionTaskItem item in missionTasks) item.gameObject.SetActive(false);
			for (var i = 0; i < mission.Tasks.Count; i++)
			{
				MissionTask missionTask = mission.Tasks[i];
				missionTasks[i].gameObject.SetActive(true);
				missionTasks[i].Init(mission.Id, missionTask);
			}
		}

		private void InitClaimButton(Mission mission)
		{
			// ClaimRoutine disables the button at once, so a second click cannot start another
			// claim while the animation runs.
			claimButton.interactable = mission.Status == MissionStatus.COMPLETE;
			int amount = mission.Config.reward.Amount;
			claimButtonText.text = localizationService.GetText("popup.ios.missions.claim", new LocaParam("amount", amount));
			claimButtonRewardIcon.SetSprite(GetRewardIcon(mission.Config.reward.Name));

		}

		private Sprite GetRewardIcon(string type)
		{
			// For example, a reward named "Gems" looks up the sprite "icon_gems".
			string spriteName = string.Format(SPRITE_NAME_BASE, type.ToLower());
			return spriteLibrary[spriteName];
		}

		private void HandleMissionProgressionChanged(Mission mission)
		{
			InitTasks(mission);
			InitClaimButton(mission);
		}
		
		private void HandleClaimButtonClicked()
		{
			StartCoroutine(ClaimRoutine());
		}

		private IEnumerator ClaimRoutine()
		{
			claimButton.interactable = false;

			// Unsubscribe before claiming so the claimed mission's updates no longer reach the
			// panel. InitMission subscribes again only if the service's current mission has
			// changed.
			currentMission.missionDataChanged.RemoveListener(HandleMissionProgressionChanged);
			Mission newCurrentMission = missionService.CurrentMission;

			PanelResources panelResources = sceneManager.Get<IslandUIRoot>().islandUIView.panelResources;
			// Number of animated pieces: an amount of 10 gives 3, and an amount of 0 gives 1.
			var piecesNumber = Mathf.Clamp(newCurrentMission.Config.reward.Amount, 1, 3);
			// The claim is recorded only after the animation finishes.
			yield return StartCoroutine(panelResources.GiveCurrencyAnimation(newCurrentMission.Config.reward.Name, claimButtonRewardIcon, null, piecesNumber, 1.5f, null));
			
			missionService.ClaimCurrentMission();

			if (missionService.HasMoreMissions)
			{
				InitMission();
			}
			else
			{
				StartCoroutine(DisplayCongratulations());
			}
		}

		private IEnumerator DisplayCongratulations()
		{
			var tutorialRootWoo = sceneManager.LoadSceneAndAwaitInitialization<TutorialOverlayRoot>(true, true);
			// Wait until the overlay scene is loaded and initialized before using its root.
			yield return tutorialRootWoo;
			var tutInstruction = new TutorialDialogueInstruction(localizationService.GetText("ios.tutorial.missions.thomas.end"),
				new Vector2(600, 715), BubbleGeneralAlignment.Left, BubbleEdgeAlignment.Center, Name.thomas, Mood.normal, true);
			tutorialRootWoo.ReturnValue.ShowDialogue(tutInstruction);
			
			this.gameObject.SetActive(false);
		}
		
		protected override void OnDestroy()
		{
			if (currentMission != null)
			{
				currentMission.missionDataChanged.RemoveListener(HandleMissionProgressionChanged);
			}
			
			base.OnDestroy();
		}

		protected override void OnEnable()
		{
			// Start transparent; Show makes the panel visible.
			canvasGroup.alpha = 0;
			onBackButtonSignal.AddListener(Deactivate);
			
			base.OnEnable();
		}
		
		protected override void OnDisable()
		{
			onBackButtonSignal.RemoveListener(Deactivate);
			
			base.OnDisable();
		}

		private void Deactivate()
		{
			this.gameObject.SetActive(false);
		}
	}
}
