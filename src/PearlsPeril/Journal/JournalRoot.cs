/*
 * Shows the journal for one scene at a time: the first clue on the left page and the others on one
 * of three right-page layouts, built from a per-scene asset bundle. Start picks the scene and
 * fades the panel in, and LoadJournalRoutine handles every page change. Each page load fades the
 * pages out, waits for cached asset loading, rebuilds the pages and fades them back in. When a
 * journal puzzle is pending, the puzzle scene opens over the pages with navigation off, and
 * DisplayJournalPuzzleFinished later reloads the page. Two caches are shared by all loads and
 * released in OnDestroy.
 */
using DG.Tweening;
using PearlsPeril.GameState;
using PearlsPeril.Island;
using PearlsPeril.Localization;
using PearlsPeril.Puzzle;
using PearlsPeril.Shared;
using Shared.Audio;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Alsanor.Coroutines;
using Alsanor.Downloads;
using Alsanor.Lambda.Control.Concurrent;
using Alsanor.Signals;
using Alsanor.UnityFramework;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using Alsanor.MinMVC;

namespace PearlsPeril.Journal
{
	public class JournalRoot : ABaseSceneRoot
	{
		private const string LOCALE_FILE_NAME_PATTERN = "{0}.json";
		private const string CLUE_SPRITE_NAME_PATTERN = "clue_{0}.png";
		/// <summary>
		/// Dispatched by CloseRoutine after the fade-out and before the view closes.
		/// </summary>
		public readonly PPSignal closedSignal = new PPSignal();
		/// <summary>
		/// Callers may set this before Start, and an empty value lets Start choose; page turns
		/// overwrite it, so it names the page being shown.
		/// </summary>
		[HideInInspector]
		public string sceneIdToLoad;
		[HideInInspector]
		public bool foundNewClue;
		[HideInInspector]
		public int foundClueNumber;
		[SerializeField]
		private CanvasGroup journalPanelCanvas;
		[SerializeField]
		private TMP_Text sceneName;
		[SerializeField]
		private TMP_Text puzzleClueMissingText;
		[SerializeField]
		private SwipeTrigger swipeForward;
		[SerializeField]
		private SwipeTrigger swipeBack;
		[SerializeField]
		private Button clickForward;
		[SerializeField]
		private Button clickBack;
		[SerializeField]
		private CanvasGroup leftPageCanvas;
		[SerializeField]
		private CanvasGroup rightPageCanvas;
		[SerializeField]
		private TMP_Text chapterNumber;
		[SerializeField]
		private TMP_Text leftPageNumber;
		[SerializeField]
		private TMP_Text rightPageNumber;
		[SerializeField]
		private JournalPage leftPage;
		[SerializeField]
		private JournalPage rightPageRegular;
		[SerializeField]
		private JournalPage rightPageAdventure;
		[SerializeField]
		private JournalPage rightPageChapter0;
		[SerializeField]
		private Button buttonContinue;
		[SerializeField]
		private Button buttonClose;
		[Inject]
		public ILocalizationService localizationService;
		[Inject]
		public ISceneService sceneService;
		[Inject]
		public PPDownloadService ppDownloadService;
		[Inject]
		public TrackingService trackingService;
		[Inject]
		public SessionService sessionService;
		[HideInInspector]
		[Inject]
		public AudioController audioController;
		/// <summary>
		/// Keyed by bundle path; an entry is reused until its request reports it was unloaded.
		/// </summary>
		private readonly Dictionary<string, LoadRequest> requestsCache = new Dictionary<string, LoadRequest>();
		/// <summary>
		/// Keyed by scene id and stored while still running, so revisiting a page never starts a
		/// second load unless forceReload replaces the entry.
		/// </summary>
		private readonly Dictionary<string, Wooroutine<JournalSceneAssets>> assetsCache = new Dictionary<string, Wooroutine<JournalSceneAssets>>();
		[SerializeField]
		private float flippPageFadeTime = 0.25f;
		[SerializeField]
		private float openCloseFadeTime = 0.5f;
		private GameStateData gameData;
		private GameObject puzzle;
		/// <summary>
		/// Non-null means the next finished page load opens the journal puzzle; DisplayPuzzle
		/// clears it so the puzzle opens once.
		/// </summary>
		private string puzzleSceneId;
		private bool areButtonsActive;
		private bool canCloseJournal;

		/// <summary>
		/// Write-only; keeps the close button and the flag CloseJournal checks in step.
		/// </summary>
		public bool CanCloseJournal
		{
			set
			{
				this.buttonClose.interactable = value;
				canCloseJournal = value;
			}
		}

		public Button ButtonContinue
		{
			get
			{
				return buttonContinue;
			}
		}

		protected override void Awake()
		{
			clickBack.gameObject.SetActive(areButtonsActive);
			clickForward.gameObject.SetActive(areButtonsActive);
			this.journalPanelCanvas.alpha = 0f;
			base.Awake();
		}

		protected override void OnEnable()
		{
			SetIslandIsoUiActive(false);
			onBackButtonSignal.AddListener(CloseJournal);
			base.OnEnable();
		}

		protected override void OnDisable()
		{
			SetIslandIsoUiActive(true);
			onBackButtonSignal.RemoveListener(CloseJournal);
			base.OnDisable();
		}

		private void SetIslandIsoUiActive(bool active)
		{
			IslandIsoUIRoot islandIsoUIRoot = sceneManager.Get<IslandIsoUIRoot>();
			if (islandIsoUIRoot != null)
			{
				islandIsoUIRoot.gameObject.SetActive(active);
			}
		}

		/// <summary>
		/// With no requested scene, a pending puzzle in any chapter wins, then the furthest scene
		/// with found clues, else it throws. With a requested scene, a pending puzzle in its
		/// chapter redirects to that chapter's -06 scene. The panel fade runs alongside the first
		/// page load.
		/// </summary>
		private void Start()
		{
			SetButtonsInteractable(false);
			if (sceneIdToLoad.IsNullOrEmpty())
			{
				string text = GetOldestPendingPuzzleSceneId();
				if (!text.IsNullOrEmpty())
				{
					sceneIdToLoad = text;
					puzzleSceneId = text;
				}
				else
				{
					sceneIdToLoad = sceneService.FurthestSceneWithFoundClues;
					if (sceneIdToLoad.IsNullOrEmpty())
					{
						throw new Exception("No played scenes with clues found.");
					}
				}
			}
			else
			{
				string currentPendingPuzzleSceneId = GetCurrentPendingPuzzleSceneId();
				if (!currentPendingPuzzleSceneId.IsNullOrEmpty())
				{
					puzzleSceneId = currentPendingPuzzleSceneId;
					sceneIdToLoad = currentPendingPuzzleSceneId;
				}
			}
			string key = ((puzzleSceneId == null) ? "journal.not_found_yet" : "ios.journal.puzzle_needs_completion");
			puzzleClueMissingText.text = localizationService.GetText(key);
			swipeForward.onSwipeEnd += NextPage;
			swipeBack.onSwipeEnd += PreviousPage;
			clickForward.onClick.AddListener(GoToNextPage);
			clickBack.onClick.AddListener(GoToPreviousPage);
			buttonContinue.onClick.AddListener(CloseJournal);
			buttonClose.onClick.AddListener(CloseJournal);
			audioController.PlaySFX("journal_open.mp3", false);
			DOTween.To(UpdateJournalPanelCanvasGroup, 0f, 1f, openCloseFadeTime);
			LoadSceneJournal(sceneIdToLoad);
		}

		private void SetButtonsInteractable(bool interactable)
		{
			buttonClose.interactable = interactable;
			buttonContinue.interactable = interactable;
			ActivateNavigation(interactable);
		}

		private void SetNavigationInfo(string sceneId)
		{
			string text = localizationService.GetText("popup.ios.dailypuzzle.chapter").FirstCharToUpper();
			int chapterNumber = SceneService.GetChapterNumber(sceneId);
			this.chapterNumber.text = $"{text}: {chapterNumber}";
			int rightPageNumber = GetRightPageNumber(sceneId);
			this.rightPageNumber.text = rightPageNumber.ToString();
			leftPageNumber.text = (rightPageNumber - 1).ToString();
		}

		/// <summary>
		/// Each chapter spans 12 numbers and each scene 2; e.g. chapter 2, scene 3 gives 12 + 4 + 2
		/// = 18, and the left page reads 17.
		/// </summary>
		private int GetRightPageNumber(string sceneId)
		{
			int chapterNumber = SceneService.GetChapterNumber(sceneId);
			int sceneNumber = SceneService.GetSceneNumber(sceneId);
			int result = (chapterNumber - 1) * 6 * 2 + (sceneNumber - 1) * 2 + 2;
			return result;
		}

		private void LoadSceneJournal(string sceneId, bool forceReload = false)
		{
			StartCoroutine(LoadJournalRoutine(sceneId, forceReload));
		}

		/// <summary>
		/// Buttons stay off for the whole transition, so turns and closing cannot overlap a load;
		/// they come back at the end, or inside DisplayPuzzle when a puzzle is pending.
		/// </summary>
		private IEnumerator LoadJournalRoutine(string sceneId, bool forceReload)
		{
			SetButtonsInteractable(false);
			yield return DOTween.To(ChangeCanvasesAlpha, 1f, 0f, flippPageFadeTime).WaitForCompletion();
			SetNavigationInfo(sceneId);
			sceneName.text = localizationService.GetText($"scene.{sceneId}");
			Wooroutine<JournalSceneAssets> journalSceneAssets = GetOrCreateJournalAssets(sceneId, forceReload);
			if (!journalSceneAssets.Completed)
			{
				yield return journalSceneAssets;
			}
			leftPage.gameObject.SetActive(true);
			JournalPage activeRightSidePage = ActivateRightSidePage(sceneId);
			SetupPages(journalSceneAssets.ReturnValue.clueSprites, journalSceneAssets.ReturnValue.textConfig, leftPage, activeRightSidePage);
			yield return DOTween.To(ChangeCanvasesAlpha, 0f, 1f, flippPageFadeTime).WaitForCompletion();
			if (puzzleSceneId != null)
			{
				yield return DisplayPuzzle();
			}
			else
			{
				SetButtonsInteractable(true);
			}
			// Closing becomes possible only once a page load has fully finished.
			CanCloseJournal = true;
		}

		/// <summary>
		/// e.g. revisiting scene A returns its cached entry, while forceReload starts a fresh load
		/// that replaces it.
		/// </summary>
		private Wooroutine<JournalSceneAssets> GetOrCreateJournalAssets(string sceneId, bool forceReload)
		{
			Wooroutine<JournalSceneAssets> wooroutine = null;
			if (!forceReload)
			{
				wooroutine = assetsCache.GetValueOrDefault(sceneId);
			}
			if (wooroutine == null)
			{
				wooroutine = wooroutineRunner.StartWooroutine<JournalSceneAssets>(LoadJournalSceneAssetsRoutine(sceneId));
				assetsCache[sceneId] = wooroutine;
			}
			return wooroutine;
		}

		/// <summary>
		/// Loads clue_1.png upward one at a time, as many as the clue count saved for sceneIdToLoad
		/// (its game data is created if missing), then the caption JSON for the current language.
		/// </summary>
		private IEnumerator LoadJournalSceneAssetsRoutine(string sceneId)
		{
			string path = BundleRelativePath(sceneId);
			LoadRequest loadRequest = GetOrCreateLoadRequest(path);
			if (!loadRequest.IsFinished)
			{
				yield return loadRequest;
			}
			// On failure the first failure's exception is dispatched and the routine yields
			// forever, so the waiting page load never continues.
			if (loadRequest.IsFailed)
			{
				yield return (from x in loadRequest.Failures
				select x.wooroutine).First().DispatchExceptionAndYieldForever(delegate(Exception ex)
				{
					Async.DispatchException(ex);
				});
			}
			AssetBundle bundle = loadRequest.GetAssetBundle(path);
			int clueFoundCount = (sceneService.GetSceneGameDataFromSceneId(sceneIdToLoad) ?? sceneService.AddSceneGameData(sceneIdToLoad)).clues;
			Sprite[] clueSprites = new Sprite[clueFoundCount];
			for (int i = 0; i < clueFoundCount; i++)
			{
				AssetBundleRequest request = bundle.LoadAssetAsync<Sprite>(string.Format("clue_{0}.png", i + 1));
				yield return request;
				clueSprites[i] = (Sprite)request.asset;
			}
			string languageTwoLetterCode = localizationService.Language.ToTwoLetterIsoCode();
			string textJson = bundle.LoadAsset<TextAsset>(string.Format("{0}.json", languageTwoLetterCode)).text;
			JournalTextConfig journalText = PPAdapters.Json.ToObject<JournalTextConfig>(textJson);
			yield return new JournalSceneAssets
			{
				clueSprites = clueSprites,
				textConfig = journalText
			};
		}

		/// <summary>
		/// A missing or unloaded request starts a new download that replaces the cache entry.
		/// </summary>
		private LoadRequest GetOrCreateLoadRequest(string relativePath)
		{
			LoadRequest loadRequest = requestsCache.GetValueOrDefault(relativePath);
			if (loadRequest == null || loadRequest.IsUnloaded)
			{
				loadRequest = ppDownloadService.LoadAssets(relativePath.YieldOnItem(), true, false, AssetVersionMode.UseServerVersionPrimarily);
				requestsCache[relativePath] = loadRequest;
			}
			return loadRequest;
		}

		/// <summary>
		/// The id is cleared before yielding so a later reload won't reopen the puzzle; only the
		/// left page dims to 0.1, and close and continue are enabled while page navigation stays
		/// off.
		/// </summary>
		private IEnumerator DisplayPuzzle()
		{
			string puzzleSceneIdToLoad = puzzleSceneId;
			puzzleSceneId = null;
			yield return DOTween.To(delegate(float x)
			{
				this.leftPageCanvas.alpha = x;
			}, 1f, 0.1f, flippPageFadeTime).WaitForCompletion();
			Wooroutine<PuzzleRoot> rootWoo = sceneManager.LoadSceneAndAwaitInitialization<PuzzleRoot>(true, true);
			yield return rootWoo;
			PuzzleRoot root = rootWoo.ReturnValue;
			root.DisplayJournalPuzzle(puzzleSceneIdToLoad);
			puzzle = root.gameObject;
			SetButtonsInteractable(true);
			ActivateNavigation(false);
		}

		/// <summary>
		/// Arrows need a neighbouring scene; swipes skip that check because GoToNextPage and
		/// GoToPreviousPage do it.
		/// </summary>
		private void ActivateNavigation(bool active)
		{
			this.swipeBack.interactable = active;
			this.swipeForward.interactable = active;
			clickBack.interactable = active && sceneService.GetPreviousSceneGameData(sceneIdToLoad) != null;
			clickForward.interactable = active && sceneService.GetNextSceneGameData(sceneIdToLoad) != null;
		}

		private void ChangeCanvasesAlpha(float x)
		{
			leftPageCanvas.alpha = x;
			rightPageCanvas.alpha = x;
		}

		/// <summary>
		/// Exactly one right layout stays active; adventure is tested before tutorial, and any
		/// other scene gets the regular one.
		/// </summary>
		private JournalPage ActivateRightSidePage(string sceneId)
		{
			JournalPage result;
			if (SceneService.IsAdventureScene(sceneId))
			{
				rightPageRegular.gameObject.SetActive(false);
				rightPageAdventure.gameObject.SetActive(true);
				result = rightPageAdventure;
				rightPageChapter0.gameObject.SetActive(false);
			}
			else if (SceneService.IsTutorialScene(sceneId))
			{
				rightPageRegular.gameObject.SetActive(false);
				rightPageAdventure.gameObject.SetActive(false);
				rightPageChapter0.gameObject.SetActive(true);
				result = rightPageChapter0;
			}
			else
			{
				rightPageRegular.gameObject.SetActive(true);
				result = rightPageRegular;
				rightPageAdventure.gameObject.SetActive(false);
				rightPageChapter0.gameObject.SetActive(false);
			}
			return result;
		}

		/// <summary>
		/// e.g. 3 sprites give 1 clue on the left and 2 on the right, each with the caption at the
		/// same index; 0 sprites leave both pages empty.
		/// </summary>
		private void SetupPages(Sprite[] clueSprites, JournalTextConfig journalTextConfig, JournalPage leftSidePage, JournalPage rightSidePage)
		{
			List<ClueData> list = new List<ClueData>(1);
			List<ClueData> list2 = new List<ClueData>(2);
			for (int i = 0; i < clueSprites.Length; i++)
			{
				string caption = journalTextConfig.Captions[i];
				Sprite sprite = clueSprites[i];
				ClueData item = new ClueData(caption, sprite);
				if (i == 0)
				{
					list.Add(item);
				}
				else
				{
					list2.Add(item);
				}
			}
			leftSidePage.Init(list);
			rightSidePage.Init(list2);
		}

		/// <summary>
		/// Forward only for a leftward move; e.g. press x 500, release x 300 gives 200 &gt; 0, so
		/// the next page loads.
		/// </summary>
		private void NextPage(PointerEventData eventData)
		{
			if (!(eventData.pressPosition.x - eventData.position.x <= 0f))
			{
				GoToNextPage();
			}
		}

		private void GoToNextPage()
		{
			SceneGameData nextSceneGameData = sceneService.GetNextSceneGameData(sceneIdToLoad);
			if (nextSceneGameData != null)
			{
				sceneIdToLoad = nextSceneGameData.id;
				LoadSceneJournal(sceneIdToLoad);
				audioController.PlaySFX("journal_page_flip.mp3", false);
			}
		}

		/// <summary>
		/// Back only when press x minus release x is negative, a rightward move.
		/// </summary>
		private void PreviousPage(PointerEventData eventData)
		{
			if (!(eventData.pressPosition.x - eventData.position.x >= 0f))
			{
				GoToPreviousPage();
			}
		}

		private void GoToPreviousPage()
		{
			SceneGameData previousSceneGameData = sceneService.GetPreviousSceneGameData(sceneIdToLoad);
			if (previousSceneGameData != null)
			{
				sceneIdToLoad = previousSceneGameData.id;
				LoadSceneJournal(sceneIdToLoad);
				audioController.PlaySFX("journal_page_flip.mp3", false);
			}
		}

		/// <summary>
		/// The flag is cleared first so repeated back or button presses close once.
		/// </summary>
		private void CloseJournal()
		{
			if (canCloseJournal)
			{
				CanCloseJournal = false;
				SetButtonsInteractable(false);
				UnloadPuzzleScene();
				// e.g. a last played scene number of 2 tracks funnel__click_on_journal_continue_2.
				if (sessionService.IntroTutorialSecondHOSceneActive)
				{
					string sceneId = sceneService.LastPlayedSceneId;
					int sceneNumber = SceneService.GetSceneNumber(sceneId);
					string eventType = $"funnel__click_on_journal_continue_{sceneNumber}";
					trackingService.Track(eventType);
				}
				StartCoroutine(CloseRoutine());
			}
		}

		private IEnumerator CloseRoutine()
		{
			ActivateNavigation(false);
			yield return DOTween.To(UpdateJournalPanelCanvasGroup, 1f, 0f, openCloseFadeTime).WaitForCompletion();
			closedSignal.Dispatch();
			CloseView();
		}

		/// <summary>
		/// After this, any new load downloads the bundle again.
		/// </summary>
		private void Unload()
		{
			foreach (LoadRequest value in requestsCache.Values)
			{
				value.Unload(true);
			}
			requestsCache.Clear();
			assetsCache.Clear();
		}

		/// <summary>
		/// The panel scales with its alpha; at 0.5 it is half opaque and half size.
		/// </summary>
		private void UpdateJournalPanelCanvasGroup(float x)
		{
			journalPanelCanvas.alpha = x;
			journalPanelCanvas.transform.localScale = new Vector3(x, x, x);
		}

		/// <summary>
		/// Takes the first chapter the scene service lists and appends -06; null when the list is
		/// empty.
		/// </summary>
		private string GetOldestPendingPuzzleSceneId()
		{
			return (from chapterId in sceneService.ChapterIdListWithPendingJournalPuzzle
			select $"{chapterId}-06").FirstOrDefault();
		}

		/// <summary>
		/// Returns the -06 id only when the chapter of sceneIdToLoad has a pending puzzle,
		/// otherwise null.
		/// </summary>
		private string GetCurrentPendingPuzzleSceneId()
		{
			string currentChapterId = SceneService.GetChapterIdFromSceneId(sceneIdToLoad);
			string text = sceneService.ChapterIdListWithPendingJournalPuzzle.FirstOrDefault((string chapterId) => chapterId == currentChapterId);
			if (text != null)
			{
				text += "-06";
			}
			return text;
		}

		/// <summary>
		/// forceReload bypasses the cached assets, so the clue count is read again.
		/// </summary>
		public void DisplayJournalPuzzleFinished()
		{
			puzzleClueMissingText.text = string.Empty;
			UnloadPuzzleScene();
			LoadSceneJournal(sceneIdToLoad, true);
		}

		protected override void OnDestroy()
		{
			Unload();
			UnloadPuzzleScene();
			base.OnDestroy();
		}

		private void UnloadPuzzleScene()
		{
			if (puzzle)
			{
				CloseView<PuzzleRoot>();
			}
		}

		/// <summary>
		/// e.g. chapters/&lt;chapter string&gt;/journal/&lt;sceneId&gt;_journal.&lt;device
		/// resolution&gt;, the key requestsCache uses.
		/// </summary>
		public static string BundleRelativePath(string sceneId)
		{
			return $"chapters/{SceneService.GetChapterString(sceneId)}/journal/{sceneId}_journal.{PPAdapters.Device.Resolution}";
		}
	}
}
