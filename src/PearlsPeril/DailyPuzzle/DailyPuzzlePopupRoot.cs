/*
 * Runs the daily-puzzle popup. On start it adds the play button's listener and disables the
 * button. Init then refreshes the model and fills in the character art, the headline, the day
 * panels and the progress bar. Choosing a day panel updates the reward, the preview, the reward
 * label and the play button. Pressing play hides the popup, waits for the controller's Show
 * coroutine, then rebuilds the popup and shows it again. While the popup is enabled the back
 * signal hides it, and on destroy it refreshes the model and schedules notifications.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PearlsPeril.Config;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Alsanor.MinMVC;
using Alsanor.UguiExtensions.SpriteLibrary;
using Object = UnityEngine.Object;

namespace PearlsPeril.DailyPuzzle
{
	public class DailyPuzzlePopupRoot : ABaseSceneRoot
	{
		[Inject]
		public IDailyPuzzleModel dailyPuzzleModel;
		
		[Inject]
		public IDailyPuzzleController dailyPuzzleController;

		[Inject]
		public ILocalizationService localizationService;

		[Inject]
		public IConfigService configService;

		[Inject]
		public INotificationService notificationService;

		[Inject]
		public SessionService sessionService;

		[Inject]
		public TrackingService trackingService;

		[SerializeField]
		private TextMeshProUGUI headlinelabel;
		
		[SerializeField]
		private TextMeshProUGUI nextRewardLabel;
		
		[SerializeField]
		private Button playButton;

		[SerializeField]
		private DailyPuzzlePreviewController previewController;

		[SerializeField]
		private DailyPuzzleProgressBar progressBar;

		[SerializeField]
		private DailyPuzzleDayController[] dayControllers;

		[SerializeField]
		private DailyPuzzleRewardController rewardController;

		[SerializeField]
		private NamedSpriteLibrary charactersSpriteLibrary;

		[SerializeField]
		private Image characterImage;

		/// <summary>
		/// Together these hold the current selection. ShowPreview compares selectedData by
		/// reference and clears selectedController's highlight when the selection moves.
		/// </summary>
		private DailyPuzzleDayVO selectedData;
		private DailyPuzzleDayController selectedController;
		private string characterName;

		private void Start()
		{
			InitButton();
			// InitButton must run first. Init can preselect today's panel and enable play, and
			// calling InitButton afterwards would disable the button again.
			Init();
		}

		public void Init()
		{
			// The model is refreshed first so ActiveDay and DisplayDayVOs reflect the current
			// state. InitCharacter runs before InitLabels because the headline uses characterName.
			dailyPuzzleController.UpdateModel();
			InitCharacter();
			InitLabels();
			InitDayPanels();
			InitProgressBar();
		}
		
		public void Show()
		{
			sessionService.dailyPuzzlePopupSeen = true;
			gameObject.SetActive(true);
		}

		private void PlayClicked()
		{
			trackingService.Track("ui_usage__start_daily_puzzle");
			wooroutineRunner.StartCoroutine(ShowDailyPuzzle());
		}
		
		private IEnumerator ShowDailyPuzzle()
		{
			gameObject.SetActive(false);
			yield return dailyPuzzleController.Show();
			// Init runs again after the puzzle, so the panels, labels and progress bar show the
			// updated model before the popup reappears.
			Init();
			Show();
		}
		
		private void InitLabels()
		{
			var unitName = localizationService.GetText($"{characterName}.firstname");
			var headline = localizationService.GetText("popup.ios.dailypuzzle.title");
			headlinelabel.text = $"{unitName} - {headline}";
		}
		
		private void InitButton()
		{
			playButton.onClick.AddListener(PlayClicked);
			playButton.interactable = false;
		}

		private void InitCharacter()
		{
			var chaptersConfig = configService.Get<ChaptersConfig>();
			var sceneId = dailyPuzzleModel.ActiveDay().sceneId;
			var chapterId = SceneService.GetChapterIdFromSceneId(sceneId);
			var chapterConfig = chaptersConfig.GetConfig(chapterId);
			characterName = chapterConfig.character;
			// Looks up the "<character>_normal" sprite. If it is not found, the image keeps its
			// current sprite.
			var sprite = charactersSpriteLibrary.FindSprite(string.Format("{0}_normal", characterName));
			
			if (sprite != null)
				characterImage.SetSprite(sprite);
		}
		
		private void InitDayPanels()
		{
			var allDayVOs = dailyPuzzleModel.DisplayDayVOs();
			// Sorting by SlotId matches the i-th slot to the i-th VO. The VO list needs at least
			// as many entries as there are controllers, or the indexing fails.
			var controllers = dayControllers.OrderBy(item => item.SlotId).ToList();

			for (var i = 0; i < controllers.Count; i++)
			{
				var dailyPuzzleVo = allDayVOs[i];
				var controller = controllers[i];
				controller.Init(dailyPuzzleVo, localizationService.GetText("popup.ios.dailypuzzle.day") + " " + dailyPuzzleVo.day);
				// The old action is removed before a new one is added, because Init runs again
				// after each puzzle and repeated calls would otherwise stack actions.
				controller.RemoveButtonAction();

				if (dailyPuzzleVo.state != DailyPuzzleModel.DayState.LOCKED)
				{
					controller.AddButtonAction(() =>
					{	
						// The lambda captures the loop's own locals, so each button previews its
						// own day.
						ShowPreview(controller, dailyPuzzleVo);
					});
				}
				
				if (dailyPuzzleVo.state == DailyPuzzleModel.DayState.TODAY)
				{
					ShowPreview(controller, dailyPuzzleVo);
				}
			}
		}

		private void InitProgressBar()
		{
			progressBar.SetDay(dailyPuzzleModel.NormalizedDay(dailyPuzzleModel.ActiveDay().day), dailyPuzzleModel.RewardsCount());
		}

		private void ShowPreview(DailyPuzzleDayController controller, DailyPuzzleDayVO dailyPuzzleVO)
		{
			if (selectedData != null)
			{
				if (selectedData == dailyPuzzleVO)
				{
					// Selecting the day that is already selected does nothing.
					return;
				}
					
				selectedController.Selected = false;
			}
			
			controller.Selected = true;
			selectedData = dailyPuzzleVO;
			selectedController = controller;
			rewardController.SetData(dailyPuzzleVO);
			
			previewController.SetData(dailyPuzzleVO);
			// For example, a completed day shows "puzzlecompleted". Today shows "todaysreward"
			// when it is playable and "nextreward" when it is not.
			var labelKey = dailyPuzzleVO.state != DailyPuzzleModel.DayState.TODAY ? "popup.ios.dailypuzzle.puzzlecompleted" : dailyPuzzleModel.ActiveDayPlayable() ? "popup.ios.dailypuzzle.todaysreward" : "popup.ios.dailypuzzle.nextreward";
			nextRewardLabel.text = localizationService.GetText(labelKey);
			playButton.interactable = dailyPuzzleVO.state == DailyPuzzleModel.DayState.TODAY && dailyPuzzleModel.ActiveDayPlayable();
		}
		
		protected override void OnEnable()
		{
			// The listener is added on enable and removed on disable, so enable cycles never
			// register Deactivate twice.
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
			gameObject.SetActive(false);
		}
		
		protected override void OnDestroy()
		{
			dailyPuzzleController.UpdateModel();
			// Notifications are scheduled using whether the active day is playable after the model
			// has been refreshed.
			notificationService.AddDailyPuzzleNotifications(dailyPuzzleModel.ActiveDayPlayable());
			base.OnDestroy();
		}
	}
}
