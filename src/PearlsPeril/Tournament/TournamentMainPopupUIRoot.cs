/*
 * Runs the tournament main popup. Awake resets the labels to placeholders and wires up the
 * buttons. Go then reads the tournament data from the injected service and fills in the medals,
 * the scene name and thumbnail, the countdown, the round-reward plaques and the leaderboard.
 * Update counts down once InitializeTimer has moved secondsLeft away from its -1 sentinel. The
 * buttons lead back to the island, to the ticket shop, or into the tournament game, depending on
 * the ticket count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MinMVC;
using PearlsPeril.Backend;
using PearlsPeril.GameState;
using PearlsPeril.Island;
using PearlsPeril.Localization;
using PearlsPeril.SceneBrowser;
using PearlsPeril.Shared;
using PearlsPeril.Tournament.Config;
using PearlsPeril.Tournament.Game;
using PearlsPeril.Tournament.Service;
using PearlsPeril.Tournament.Shop;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Alsanor.Coroutines;
using Alsanor.Lambda.Control.Concurrent;
using Alsanor.UnityFramework;

namespace PearlsPeril.Tournament
{
	public class TournamentMainPopupUIRoot : ASceneRoot, IPointerDownHandler
	{
		[SerializeField] private Button backToIslandButton;
		[SerializeField] private Button playSceneButton;

		[SerializeField] private Image firstDotIndicator;
		[SerializeField] private Image secondDotIndicator;
		[SerializeField] private Image thirdDotIndicator;

		[SerializeField] private TextMeshProUGUI medalGoldLabel;
		[SerializeField] private TextMeshProUGUI medalSilverLabel;
		[SerializeField] private TextMeshProUGUI medalBronzeLabel;

		[SerializeField] private Button medalGoldButton;
		[SerializeField] private Button medalSilverButton;
		[SerializeField] private Button medalBronzeButton;
		[SerializeField] private GameObject medalTooltip;

		[SerializeField] private TextMeshProUGUI secondsLabel;
		[SerializeField] private TextMeshProUGUI minutesLabel;
		[SerializeField] private TextMeshProUGUI hoursLabel;
		[SerializeField] private TextMeshProUGUI daysLabel;

		[SerializeField] private Image scenePreviewImage;
		[SerializeField] private TextMeshProUGUI sceneNameLabel;

		[SerializeField] private GameObject milestonePrefab;
		[SerializeField] private GameObject milestonesContainer;

		[SerializeField] private HorizontalScrollRectSnap horizontalScrollSnap;

		[SerializeField] private TournamentLeaderboardPanel leaderboard;

		[Inject] public TournamentService tournamentService;
		[Inject] public LocalizationService localizationService;
		[Inject] public BackendService backendService;
		[Inject] public ResourceManager resourceManager;

		private TournamentData tournamentData;

		private SceneBrowserLoader loader;

		/// <summary>
		/// The value -1 means the timer has not been set yet. Update leaves the labels alone until
		/// InitializeTimer stores a value of 0 or more.
		/// </summary>
		private double secondsLeft = -1;

		protected override void Awake()
		{
			base.Awake();

			secondsLabel.text = "00";
			minutesLabel.text = "00";
			hoursLabel.text = "00";
			daysLabel.text = "00";

			medalGoldLabel.text = "0";
			medalSilverLabel.text = "0";
			medalBronzeLabel.text = "0";

			sceneNameLabel.text = string.Empty;
			// The preview stays invisible until LoadAndShowPreviewRoutine sets the sprite and
			// fades it in.
			scenePreviewImage.SetAlpha(0);

			backToIslandButton.onClick.AddListener(HandleBackToIslandClick);
			playSceneButton.onClick.AddListener(HandlePlayButtonClick);

			// The tooltip starts hidden. The medal buttons show it and OnPointerDown hides it.
			DeactivateTooltip();

			medalGoldButton.onClick.AddListener(() => ShowMedalTooltip(medalGoldButton));
			medalSilverButton.onClick.AddListener(() => ShowMedalTooltip(medalSilverButton));
			medalBronzeButton.onClick.AddListener(() => ShowMedalTooltip(medalBronzeButton));
		}

		protected override void Go()
		{
			// This must be assigned before the Initialize calls, because InitializeMedals and
			// InitializeRoundRewards read it.
			this.tournamentData = tournamentService.TournamentData;

			InitializeMedals();
			InitializeScene();
			InitializeTimer();
			InitializeRoundRewards();
			InitializeLeaderboard();
		}

		private void InitializeMedals()
		{
			// Index 0 is gold, 1 is silver and 2 is bronze, so the array needs at least three
			// entries.
			this.medalGoldLabel.text = this.tournamentData.medals[0].ToString();
			this.medalSilverLabel.text = this.tournamentData.medals[1].ToString();
			this.medalBronzeLabel.text = this.tournamentData.medals[2].ToString();
		}

		private void InitializeScene()
		{
			TournamentDefinition currentTournament = tournamentService.CurrentTournament;

			sceneNameLabel.text = this.localizationService.GetText("scene." + currentTournament.scene_id);

			StartCoroutine(LoadAndShowPreviewRoutine(currentTournament.scene_id));
		}

		private void InitializeRoundRewards()
		{
			List<TournamentRoundReward> tournamentRoundRewards = tournamentService.TournamentRoundReward;

			// UI indices run in reverse of list order. With 3 rewards, startIndex is 2, the first
			// reward gets uiIndex 2 and the last gets 0.
			int startIndex = tournamentRoundRewards.Count - 1;
			int snapIndex = startIndex;

			foreach (TournamentRoundReward roundRewardMilestone in tournamentRoundRewards)
			{
				GameObject obj = Instantiate(milestonePrefab);

				int uiIndex = startIndex - tournamentRoundRewards.IndexOf(roundRewardMilestone);

				TournamentRoundRewardUIPlaque component = obj.GetComponent<TournamentRoundRewardUIPlaque>();
				obj.transform.SetParent(this.milestonesContainer.transform);
				obj.transform.localScale = Vector3.one;

				component.Initialize(roundRewardMilestone, this.tournamentData.rounds, uiIndex);

				obj.SetActive(true);

				// A reward whose round is already past is marked completed, and the snap target
				// becomes its uiIndex minus 1. Example: with rewards for rounds 1, 2 and 3 and
				// rounds = 2, the first reward (uiIndex 2) is completed, so snapIndex becomes 1.
				if (this.tournamentData.rounds > roundRewardMilestone.round)
				{
					snapIndex = uiIndex = uiIndex - 1;
					component.SetRewardCompletedState();
				}
				else if (this.tournamentData.rounds == roundRewardMilestone.round)
				{
					// For the current round's reward, the plaque's SnapToReward signal later snaps
					// to its index minus 1, clamped at 0.
					component.SnapToReward.AddListener(
						index => horizontalScrollSnap.Snap(Math.Max((index = index - 1), 0), true));

					component.ShowRewardCompleted();
				}
			}

			// Snap to next reward
			horizontalScrollSnap.Init(true);

			// The listener is added before the initial Snap, so that first snap also updates the
			// dot indicators.
			horizontalScrollSnap.SnapFinishedSignal.AddListener(UpdateIndicator);

			horizontalScrollSnap.Snap(snapIndex, true);
		}

		private void UpdateIndicator(int index)
		{
			// Index 2 lights the first dot, 1 the second and 0 the third, matching the reversed UI
			// indices. Any other index leaves the dots unchanged.
			Color activeDotColor = new Color32(53, 3, 3, 255);
			Color passiveDotColor = new Color32(171, 145, 100, 255);

			switch (index)
			{
				case 2:
					this.firstDotIndicator.color = activeDotColor;
					this.secondDotIndicator.color = passiveDotColor;
					this.thirdDotIndicator.color = passiveDotColor;
					break;
				case 1:
					this.firstDotIndicator.color = passiveDotColor;
					this.secondDotIndicator.color = activeDotColor;
					this.thirdDotIndicator.color = passiveDotColor;
					break;
				case 0:
					this.firstDotIndicator.color = passiveDotColor;
					this.secondDotIndicator.color = passiveDotColor;
					this.thirdDotIndicator.color = activeDotColor;
					break;
				default:
					break;
			}
		}

		private void InitializeTimer()
		{
			var tournamentDefinition = tournamentService.CurrentTournament;

			var endOfTournament = tournamentDefinition.EndTime;

			var now = PPTime.UtcNow;

			// The value is clamped to 0, so a tournament that has ended shows zeros instead of a
			// negative time, and the timer also leaves the -1 sentinel.
			secondsLeft = Math.Max(0, (endOfTournament - now).TotalSeconds);
		}

		private void InitializeLeaderboard()
		{
			leaderboard.Init(tournamentService.CurrentTournament.id.ToString(), null);
		}

		private void Update()
		{
			// Because of the clamp at 0, secondsLeft never returns to -1 once counting has
			// started.
			if (Math.Abs(secondsLeft - (-1)) > double.Epsilon)
			{
				secondsLeft = Math.Max(0, secondsLeft - Time.deltaTime);
				// Rounded to whole seconds. Example: 90061 gives days 1, hours 1, minutes 1 and
				// seconds 1, since 90061 = 86400 + 3600 + 60 + 1.
				int seconds = (int) Math.Round(secondsLeft);


				// PadLeft never truncates, so 100 days or more shows three digits.
				this.daysLabel.text = (seconds / 86400).ToString().PadLeft(2, '0');
				this.hoursLabel.text = (seconds % 86400 / 3600).ToString()
					.PadLeft(2, '0');
				this.minutesLabel.text = (seconds % 86400 % 3600 /
				                          60)
					.ToString().PadLeft(2, '0');
				this.secondsLabel.text = (seconds % 86400 % 3600 %
				                          60).ToString().PadLeft(2, '0');
			}
		}

		protected override void OnDestroy()
		{
			// loader is created only when the preview routine has run.
			if (loader != null)
			{
				loader.Unload();
			}

			backToIslandButton.onClick.RemoveListener(HandleBackToIslandClick);

			base.OnDestroy();
		}

		private IEnumerator LoadAndShowPreviewRoutine(string sceneId)
		{
			if (loader == null)
			{
				loader = new SceneBrowserLoader();
			}

			Wooroutine<Sprite> wooSprite = loader.LoadSceneThumbnail(sceneId);
			yield return wooSprite;

			if (wooSprite.HasError)
			{
				// On a failed load, the exception is dispatched and the routine yields forever, so
				// the sprite is never set.
				yield return wooSprite.DispatchExceptionAndYieldForever(exception =>
				{
					Async.DispatchException(exception);
				});
			}

			scenePreviewImage.SetSprite(wooSprite.ReturnValue);
			// Fades from the alpha 0 set in Awake up to fully opaque over 0.2 seconds.
			scenePreviewImage.DOFade(1, 0.2f);
		}

		private void HandleBackToIslandClick()
		{
			// Loads DownloadStoryUIRoot with false and IslandRoot with true. The returned handles
			// are not awaited here.
			var woo = SceneManager.LoadScene<DownloadStoryUIRoot>(false);
			var woo2 = SceneManager.LoadScene<IslandRoot>(true);
		}

		private void HandlePlayButtonClick()
		{
			// With fewer than one ticket, the ticket shop opens instead of the tournament game.
			if (resourceManager.Tickets < 1)
			{
				var woo = SceneManager.LoadScene<TicketShopUIRoot>(true);
			}
			else
			{
				// Init runs on the tournament scene root only after that scene has finished
				// initializing.
				SceneManager
					.LoadSceneAndAwaitInitialization<TournamentHOSceneRoot>(true)
					.OnComplete += rootWoo => { rootWoo.ReturnValue.Init(tournamentService.CurrentTournament, null, false); };
			}
		}

		private void ShowMedalTooltip(Button target)
		{
			// The tooltip is placed 50 units below the medal button that was clicked.
			medalTooltip.transform.position = target.transform.position.NewVectorWithYMovedBy(-50);
			medalTooltip.SetActive(true);
		}

		public void OnPointerDown(PointerEventData eventData)
		{
			GameObject currentlyPressed = eventData.rawPointerPress;
			// The tooltip is closed only when the event reports no pressed object.
			if (currentlyPressed == null)
			{
				DeactivateTooltip();
			}
		}

		private void DeactivateTooltip()
		{
			medalTooltip.SetActive(false);
		}
	}
}
