/*
 * Runs the scene browser screen. It builds a swipeable strip of chapter items plus a trailing
 * thank-you item. When the strip snaps, it loads that chapter's assets and fills the scene items
 * and the adventure item, then slides the scene panel in. Chapter and scene numbers are 1-based,
 * while snap indices are 0-based, and the thank-you item takes chapter number count+1. Starting a
 * scene spends one energy, flies an energy icon to the play button, and loads the game root when
 * that tween ends. Selection state is shared between coroutines, so SelectChapter stops all
 * running coroutines before starting a new selection.
 */
using Shared.Audio;
using DG.Tweening;
using PearlsPeril.Config;
using PearlsPeril.Events;
using PearlsPeril.GameState;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.Signals;
using Alsanor.Lambda.Control.Concurrent;
using PearlsPeril.Island;
using PearlsPeril.BoosterTokens;
using PearlsPeril.Shop;
using PearlsPeril.Tracking;
using Alsanor.UnityFramework;

namespace PearlsPeril.SceneBrowser {
    public class SceneBrowserView : ContextBehaviour
    {
        /// <summary>
        /// Dispatched once a chapter's content is shown. For normal chapters it fires from
        /// PopulateScenes before the slide; for preview and thank-you it fires after the slide.
        /// </summary>
        public readonly PPSignal scenesPopulatedSignal = new PPSignal();

        public TMP_Text chapterName;
        public Button islandBtn;
        public ResourceHUDPanel resourcePanel;

        public Transform chapterBrowserItemContainer;
        public HorizontalScrollRectSnap chapterRectSnap;
        public GameObject chapterBrowserItemPrefab;

        public HorizontalScrollRectSnap sceneRectSnap;
        public CanvasGroup sceneDataPanel;
        public GameObject sceneItemsPanel;
        public ChapterPreview chapterPreview;

        public SceneItem[] sceneItems;
        public AdvSceneItem adventureItem;
        public GameObject thankYouPanel;
        public GameObject blockingPanel;

        public SceneBrowserTooltipView tooltipView;
        public ItemFlipperToggle itemFlipperToggle;
        public Image eventIcon;

        [Inject]
        public ILocalizationService localizationService;
        [Inject]
        public EventService eventService;
        [Inject]
        public SceneBrowserLoader loader;
        [Inject]
        public ISceneService sceneService;
        [Inject]
        public EnergyManager energyManager;
        [Inject]
        public ISceneManager sceneManager;
        [Inject]
        public IBoosterTokenService boosterTokenService;
        [Inject]
        [HideInInspector]
        public AudioController audioController;
        [Inject]
        public ISceneMastery sceneMastery;

        /// <summary>
        /// Holds only the real chapter items. The thank-you item is kept apart in
        /// thankYouChapterItem, so lookups by number never return it.
        /// </summary>
        private readonly List<ChapterItem> chapterItems = new List<ChapterItem>();

        private Animation animationComp;

        /// <summary>
        /// Set in ChapterSelectedRoutine before the display routines read it in their SlideRoutine
        /// calls.
        /// </summary>
        private bool slideFromLeft;
        /// <summary>
        /// Starts at 0, which no chapter uses, so the first snap always selects a chapter. It is
        /// written only after a selection's display routine completes.
        /// </summary>
        private int currSelectedChapterNumber;

        private RectTransform sceneDataPanelTrans;
        /// <summary>
        /// The chapter item whose strip event icon is hidden while the header eventIcon stands in
        /// for it.
        /// </summary>
        private ChapterItem selectedChapterItem;
        private GameObject thankYouChapterItem;

        private void Awake()
        {
            // Injection must come first, because eventService is read later in this method.
            Context.Inject(this);

            // Starts hidden. FadeOutSceneItemsPanel skips the fade while alpha is at or below 0.9,
            // and SlideRoutine raises it to 1.
            sceneDataPanel.alpha = 0f;
            sceneDataPanel.interactable = false;
            chapterName.text = string.Empty;

            resourcePanel.Setup();
            animationComp = GetComponent<Animation>();
            sceneDataPanelTrans = sceneDataPanel.GetRectTransform();

            if (eventService.HasActiveEvent)
            {
                eventIcon.SetSprite(eventService.ActiveEventBundle.GetSprite("ev-main-icon-small.png"));
            }
        }

        private void Start()
        {
            islandBtn.onClick.AddListener(HandleBackButton);

            foreach (SceneItem sceneItem in sceneItems)
            {
                sceneItem.playSignal.AddListener(HandlePlayHoScene);
            }

            adventureItem.playSignal.AddListener(HandlePlayAdvScene);
            chapterRectSnap.SnapFinishedSignal.AddListener(HandleChapterSelected);
        }

        private void OnEnable()
        {
            // Subscribed only while enabled, so a chapter unlock rebuilds the strip only when the
            // view is active.
            sceneService.ChapterUnlocked.AddListener(OnChapterUnlocked);
        }

        private void OnDisable()
        {
            sceneService.ChapterUnlocked.RemoveListener(OnChapterUnlocked);

        }

        /// <summary>
        /// Returns the coroutine that ends after InitSnapping, so callers can wait until both snap
        /// rects are initialised.
        /// </summary>
        public Coroutine Init()
        {
            audioController.PlayMusic("island1.mp3", 1.0f);

            return PopulateChapters();
        }

        public void SnapToScene(string sceneId)
        {
            // Scene number 3 becomes snap index 2.
            int sceneNumber = SceneService.GetSceneNumber(sceneId) - 1; //convert to index starting with 0
            sceneRectSnap.Snap(sceneNumber);
        }

        private void BlockInteraction()
        {
            // Never switched off here, because every caller goes on to load another scene. It also
            // parents the flying energy icon.
            blockingPanel.SetActive(true);
        }

        #region button handling

        public void HandleBackButton()
        {
            LoadIsland();
        }

        private void LoadIsland()
        {
            BlockInteraction();
            sceneManager.LoadScene<LoaderSceneUIRoot>(false);
            sceneManager.LoadScene<IslandRoot>(true);
        }

        private void HandlePlayHoScene(ASceneItem sceneItem)
        {
            // The local function captures sceneItem, so its id reaches the game root's
            // sceneIdToLoad only when the energy tween completes.
            TryDeductEnergyThenPlay(sceneItem, loadHoScene);

            void loadHoScene()
            {
                sceneManager.LoadScene<HOScene.HOSceneGameRoot>(false, (root) => root.sceneIdToLoad = sceneItem.sceneId);
            }
        }

        private void HandlePlayAdvScene(ASceneItem sceneItem)
        {
            TryDeductEnergyThenPlay(sceneItem, loadAdvScene);

            void loadAdvScene () {
                sceneManager.LoadScene<AdvScene.AdvSceneGameRoot>(false, (root) => root.sceneIdToLoad = sceneItem.sceneId);
            }
        }

        /// <summary>
        /// Without energy, it opens the purpose pack offer if one exists, otherwise the energy
        /// shop. Only the offer path retries, by rerunning this whole check when the offer is
        /// destroyed.
        /// </summary>
        private void TryDeductEnergyThenPlay(ASceneItem sceneItem, TweenCallback onComplete)
        {
            if (!energyManager.HasEnergy)
            {
                if (energyManager.EnergyPurposePackOffer != null)
                {
                    Action repeatAction = () => TryDeductEnergyThenPlay(sceneItem, onComplete);
                    sceneManager.LoadSceneAndAwaitInitialization<PurposePackUIRoot>(true, true)
                    .OnComplete += (root) =>
                    {
                        root.ReturnValue.Show(TrackingSource.FROM_SCENE_BROWSER);
                        root.ReturnValue.onDestroyedSignal.AddListener(repeatAction);
                    };
                }
                else
                {
                    sceneManager.LoadSceneAndAwaitInitialization<EnergyShopUIRoot>(true, true)
                    .OnComplete += (root) => root.ReturnValue.Show(TrackingSource.FROM_SCENE_BROWSER);
                }

                return;
            }

            // Energy is taken before the one-second flight. BlockInteraction then stops a second
            // tap from spending again.
            energyManager.ModifyEnergyBy(-1);
            BlockInteraction();
            AnimateFlyingEnergyIcon(sceneItem, onComplete);
            sceneItem.AnimateEnergyConsumptionLabel(boosterTokenService.HasUnlimitedEnergyRunning);
        }

        private void AnimateFlyingEnergyIcon(ASceneItem sceneItem, TweenCallback onComplete)
        {
            // A clone of the HUD energy image, placed at the original's world position after
            // reparenting under the blocking panel.
            Image flyingEnergyIcon = Instantiate(resourcePanel.DefaultEnergyImage) as Image;
            flyingEnergyIcon.gameObject.SetActive(true);
            flyingEnergyIcon.transform.SetParent(blockingPanel.transform, false);
            flyingEnergyIcon.transform.position = resourcePanel.DefaultEnergyImage.transform.position;

            // DOPath moves from the icon's current spot through these two points. The icon
            // therefore passes the blocking panel's position before reaching the play button.
            Vector3[] startAndDestinationPosition = {
                blockingPanel.transform.position,
                sceneItem.playBtn.transform.position
            };

            // Linear path with InSine easing over 1 second. onComplete loads the scene.
            flyingEnergyIcon.transform.DOPath(startAndDestinationPosition, 1.0f, PathType.Linear, PathMode.Full3D, 10).SetEase(Ease.InSine).OnComplete(onComplete);
        }

        #endregion

        #region chapter browsers

        /// <summary>
        /// Creates one chapter item per configured chapter, numbered 1 to count, then the thank-you
        /// item. With 5 chapters, the items are numbered 1 to 5 and the thank-you item is 6.
        /// </summary>
        private Coroutine PopulateChapters()
        {
            // scene config
            int chaptersCount = sceneService.ScenesConfigChaptersCount;
            // Declared outside the loop because its end value (the chapter count) gives the
            // thank-you number.
            int chapterNumber = 0;

            for (chapterNumber = 0; chapterNumber < chaptersCount; chapterNumber++)
            {
                int chapterInx = GetChapterNumber(chapterNumber);
                GameObject gameObj = Instantiate(chapterBrowserItemPrefab) as GameObject;
                gameObj.transform.SetParent(chapterBrowserItemContainer, false);
                ChapterItem item = gameObj.GetComponent<ChapterItem>();
                item.Init(this, GetChapterItemDisplayData(chapterInx));
                chapterItems.Add(item);

                // Marks strip items whose chapter has an event, using the same sprite as the
                // header icon.
                if (eventService.HasActiveEvent && eventService.HasEventForChapter(chapterInx))
                {
                    item.eventsIcon.SetSprite(eventService.ActiveEventBundle.GetSprite("ev-main-icon-small.png"));
                    item.eventsIcon.gameObject.SetActive(true);
                }
            }

            var thankYouItem = new ChapterItemDisplayData()
            {
                number = chapterNumber + 1,
                isThankYouItem = true,
                isSelectLocked = !sceneService.HasFinishedLastChapter 
            };

            // Not added to chapterItems, so ClearChapterItems destroys it separately.
            thankYouChapterItem = Instantiate(chapterBrowserItemPrefab) as GameObject;
            thankYouChapterItem.transform.SetParent(chapterBrowserItemContainer, false);
            thankYouChapterItem.GetComponent<ChapterItem>().Init(this, thankYouItem, true);

            // Snap setup runs a frame later through InitSnapping. The caller gets this coroutine
            // to wait on.
            return StartCoroutine(InitSnapping());
        }

        /// <summary>
        /// DestroyImmediate removes the old children at once, so the container holds only the new
        /// set when PopulateChapters adds items in the same frame.
        /// </summary>
        private void ClearChapterItems()
        {
            if (thankYouChapterItem != null)
            {
                DestroyImmediate(thankYouChapterItem);
            }

            thankYouChapterItem = null;

            foreach (ChapterItem chapterItem in chapterItems)
            {
                // Unity's null check skips items whose objects are already destroyed.
                if (chapterItem)
                {
                    DestroyImmediate(chapterItem.gameObject);
                }
            }

            chapterItems.Clear();
        }

        private IEnumerator InitSnapping()
        {
            // wait for layout to be resolved
            yield return new WaitForEndOfFrame();

            // Both snap rects measure their children here, after layout has placed them.
            chapterRectSnap.Init();
            sceneRectSnap.Init();
        }

        /// <summary>
        /// Takes a 1-based chapter number: chapter 3 snaps to index 2. Does nothing if that chapter
        /// is already selected.
        /// </summary>
        public void SnapChapter(int chapterNumber)
        {
            if (chapterNumber != currSelectedChapterNumber)
            {
                chapterRectSnap.Snap(chapterNumber - 1);
            }
        }

        #endregion

        #region chapter screen handling

        private void HandleChapterSelected(int snapIndex)
        {
            // Snap index 0 is chapter 1. Index equal to the chapter count is the thank-you item.
            int chapterNumber = GetChapterNumber(snapIndex);

            if(chapterNumber != currSelectedChapterNumber)
            {
                SelectChapter(chapterNumber);
            }
        }

        private void SelectChapter(int chapterNumber)
        {
            // Stopping the Animation and every coroutine cancels an earlier selection still
            // loading or waiting. That selection then never writes currSelectedChapterNumber.
            animationComp.Stop();
            StopAllCoroutines();
            // Both routines run side by side. ChapterSelectedRoutine waits while any clip plays,
            // which lets a started fade-out finish first.
            StartCoroutine(FadeOutSceneItemsPanel());
            StartCoroutine(ChapterSelectedRoutine(chapterNumber));

            if (eventService.HasActiveEvent)
            {
                bool hasEvent = eventService.HasEventForChapter(chapterNumber);
                // Shows the strip icon of the previously selected event chapter again before
                // another may hide it.
                if (selectedChapterItem)
                {
                    selectedChapterItem.eventsIcon.gameObject.SetActive(true);
                }

                if (hasEvent)
                {
                    // Only reached when the chapter has an event. The thank-you number has no
                    // entry in chapterItems.
                    selectedChapterItem = chapterItems.FirstOrDefault((c) => c.DisplayData.number == chapterNumber);
                    selectedChapterItem.eventsIcon.gameObject.SetActive(false);
                }

                // The header icon, whose sprite is set in Awake, is visible only for chapters with
                // an event.
                eventIcon.gameObject.SetActive(hasEvent);
            }
        }

        private IEnumerator ChapterSelectedRoutine(int chapterNumber)
        {
            while (animationComp.isPlaying)
            {
                yield return null;
            }

            // Compared before currSelectedChapterNumber changes. Moving from chapter 4 to 2 gives
            // true, and the panel enters from -2700.
            slideFromLeft = chapterNumber < currSelectedChapterNumber;

            // With 5 chapters, number 6 is the thank-you item.
            bool isThankYouItem = chapterNumber == sceneService.ScenesConfigChaptersCount + 1;
            if (isThankYouItem)
            {
                yield return StartCoroutine(DisplayThankyouPanel());
            } else
            {
                yield return StartCoroutine(DisplayChapterUnlockedRoutine(chapterNumber));
            }

            // Reached only if the display routine ran to the end.
            currSelectedChapterNumber = chapterNumber;
        }

        private IEnumerator DisplayChapterUnlockedRoutine(int chapterNumber)
        {
            chapterName.text = localizationService.GetText("chapter." + SceneService.GetChapterId(chapterNumber));

            bool isChapterPreview = sceneService.IsChapterPreview(chapterNumber);
            if (isChapterPreview)
            {
                DisplayChapterPreview(chapterNumber);
            } else
            {
                // On error the exception is dispatched and the routine yields forever. The panel
                // is then never populated or slid in.
                Wooroutine<SceneBrowserChapterAssets> wooChapter = loader.LoadChapter(chapterNumber);
                yield return wooChapter;

                if (wooChapter.HasError)
                {
                    yield return wooChapter.DispatchExceptionAndYieldForever(Async.DispatchException);
                }

                SceneBrowserChapterAssets chapterAssets = wooChapter.ReturnValue;

                // Fills the items before the panels switch, so the scene items panel appears
                // already populated.
                PopulateScenes(chapterNumber, chapterAssets);
                chapterPreview.gameObject.SetActive(false);
                thankYouPanel.SetActive(false);
                sceneItemsPanel.SetActive(true);
            }

            // Slides in whichever panel was just activated: preview or scene items.
            yield return StartCoroutine(SlideRoutine(slideFromLeft));

            // Preview chapters skip PopulateScenes, so they dispatch the signal here instead.
            if (isChapterPreview)
            {
                scenesPopulatedSignal.Dispatch();
            }
        }

        private void PopulateScenes(int chapterNumber, SceneBrowserChapterAssets chapterAssets)
        {
            // set scene items
            for (int i = 0; i < sceneItems.Length; i++)
            {
                // Item index i shows scene i+1. The adventure slot below is fixed at scene 6.
                int sceneNumber = GetSceneNumber(i);

                SceneItemDisplayData sceneItemDisplayData = GetSceneItemDisplayData(chapterNumber, sceneNumber, chapterAssets.GetSceneAsset(sceneNumber));

                sceneItems[i].Init(sceneItemDisplayData);
            }

            adventureItem.Init(GetSceneItemDisplayData(chapterNumber, 6, chapterAssets.GetSceneAsset(6)));

            // Scrolls the scene strip to the furthest scene in this chapter that has progress.
            SnapToScene(sceneService.FurthestSceneWithProgressInChapter(chapterNumber));
            scenesPopulatedSignal.Dispatch();
        }

        private void DisplayChapterPreview(int chapterNumber)
        {
            sceneItemsPanel.SetActive(false);
            thankYouPanel.SetActive(false);
            chapterPreview.gameObject.SetActive(true);
            chapterPreview.Init(chapterNumber);
        }

        private IEnumerator DisplayThankyouPanel()
        {
            sceneItemsPanel.SetActive(false);
            chapterPreview.gameObject.SetActive(false);
            thankYouPanel.SetActive(true);
            chapterName.text = localizationService.GetText("popup.scene_browser.last_chapter.header");
            yield return StartCoroutine(SlideRoutine(slideFromLeft));
            scenesPopulatedSignal.Dispatch();
        }

        #endregion

        #region getter methods

        private int GetChapterNumber(int itemIndex)
        {
            return itemIndex + 1;
        }

        private int GetSceneNumber(int itemIndex)
        {
            return itemIndex + 1;
        }

        private SceneItemDisplayData GetSceneItemDisplayData(int chapterNumber, int sceneNumber, SceneBrowserChapterAssets.SceneAssets sceneAssets)
        {
            // A null sceneGameData leaves masteries at their default zeros and clues at null.
            SceneConfigEntry sceneConfig = sceneService.GetSceneConfigFromChapterAndSceneNumber(chapterNumber, sceneNumber);
            SceneGameData sceneGameData = sceneService.GetSceneGameDataFromChapterAndSceneNumber(chapterNumber, sceneNumber);

            var displayData = new SceneItemDisplayData()
            {
                id = SceneService.GetSceneId(chapterNumber, sceneNumber),
                isAdventureScene = SceneService.IsAdventureScene(sceneNumber)
            };

            if (sceneGameData != null)
            {
                if (!displayData.isAdventureScene)
                {
                    // Adventure scenes keep the default zero masteries.
                    displayData.masteries = sceneMastery.GetBadgesProgress(sceneConfig, sceneGameData.mastery);
                }

                // The clue count must not exceed the three slots of clues or the length of
                // sceneAssets.clues.
                for (int i = 0; i < sceneGameData.clues; i++)
                {
                    displayData.clues[i] = sceneAssets.clues[i];
                }
            }

            displayData.thumbnail = sceneAssets.thumbnail;
            displayData.valueToUnlock = sceneService.CalculateValueToUnlockScene(chapterNumber, sceneNumber);
            displayData.progressToUnlock = sceneService.CalculateProgressToUnlockScene(chapterNumber, sceneNumber);
            // Any positive value still to unlock marks the scene as progress-locked.
            displayData.isProgressLocked = displayData.valueToUnlock > 0;

            // The previous scene can sit in the previous chapter, so both its chapter and scene
            // numbers are derived.
            int previousChapterNumber = SceneService.GetChapterNumberOfPreviousScene(chapterNumber, sceneNumber);
            int previousSceneNumber = SceneService.GetSceneNumberOfPreviousScene(chapterNumber, sceneNumber);
            displayData.playedPreviousScene = sceneService.HasPlayedScene(previousChapterNumber, previousSceneNumber, false);

            // Playable if saved data exists, or if nothing is left to unlock and the previous
            // scene was played. With valueToUnlock 3 and no saved data, the result is false.
            displayData.isPlayable = sceneGameData != null || (displayData.valueToUnlock <= 0 && displayData.playedPreviousScene);

            // Removing the id means the unlock animation plays only on the first display after the
            // unlock.
            if (sceneService.UnlockedSceneIds.Contains(displayData.id))
            {
                displayData.showUnlockAnimation = true;
                sceneService.UnlockedSceneIds.Remove(displayData.id);
            }

            return displayData;
        }

        private ChapterItemDisplayData GetChapterItemDisplayData(int chapterNumber)
        {
            // isLastChapterItem is true only for the chapter whose number equals the configured
            // count.
            return new ChapterItemDisplayData()
            {
                number = chapterNumber,
                isSelectLocked = sceneService.IsChapterToDisplayLocked(chapterNumber),
                progression = sceneService.GetChapterProgression(chapterNumber),
                isLastChapterItem = chapterNumber == sceneService.ScenesConfigChaptersCount,
                isPreview = sceneService.IsChapterPreview(chapterNumber)
            };
        }

        #endregion

        #region panel fading

        private IEnumerator FadeOutSceneItemsPanel()
        {
            // Cleared at once so the old chapter can't be clicked or titled during the switch.
            sceneDataPanel.interactable = false;
            chapterName.text = string.Empty;

            // if it is transparent (means it is the first run) skip the fading
            if (sceneDataPanel.alpha > 0.9f)
            {
                yield return TransitionRoutine("SceneBrowserFadeOut");
            }

            // TransitionRoutine returns right after starting the clip, so items reset while the
            // fade-out plays.
            itemFlipperToggle.ResetItems();
        }

        /// <summary>
        /// Waits for the current clip to end, then starts the next one without waiting for it to
        /// finish.
        /// </summary>
        private IEnumerator TransitionRoutine(string animationName)
        {
            while (animationComp.isPlaying)
            {
                yield return null;
            }

            animationComp.Play(animationName);
        }

        #endregion

        #region sliding

        /// <summary>
        /// Waits for the fade-out, then slides the panel from -2700 (left) or 3700 (right) to x=0
        /// over 1.5 seconds. Interaction returns only after the tween completes.
        /// </summary>
        private IEnumerator SlideRoutine(bool isLeft)
        {
            while (animationComp.isPlaying)
            {
                yield return null;
            }

            sceneDataPanel.alpha = 1f;

            if (isLeft)
            {
                // Placed at the start offset first, so the panel doesn't show at its old spot for
                // a frame.
                SetSceneDataPanelPosition(-2700f);

                yield return DOTween.To(SetSceneDataPanelPosition, -2700f, 0f, 1.5f).WaitForCompletion();
            } else
            {
                SetSceneDataPanelPosition(3700f);

                yield return DOTween.To(SetSceneDataPanelPosition, 3700f, 0f, 1.5f).WaitForCompletion();
            }

            sceneDataPanel.interactable = true;
        }

        private void SetSceneDataPanelPosition(float valueX)
        {
            // Only x moves; y is pinned to 0.
            sceneDataPanelTrans.anchoredPosition = new Vector2(valueX, 0);
        }

        #endregion

        #region tooltip

        public void DisplayTooptip(bool changePosition)
        {
            // The tooltip receives the current chapter number and the chapter count.
            tooltipView.DisplayToolTip(changePosition, currSelectedChapterNumber, sceneService.ScenesConfigChaptersCount);
        }

        #endregion

        #region internal handling

        private void OnChapterUnlocked(string chapterId)
        {
            // Rebuilds the whole strip, then selects the unlocked chapter, even if it was already
            // selected.
            int chapterNumber = SceneService.GetChapterNumber(chapterId);
            StartCoroutine(ReloadChaptersRoutine(chapterNumber));
        }

        private IEnumerator ReloadChaptersRoutine(int selectedChapterNumber)
        {
            ClearChapterItems();

            // wait for layout to be resolved
            yield return PopulateChapters();
            SelectChapter(selectedChapterNumber);
        }

        #endregion

        private void OnDestroy()
        {
            // Releases the assets loaded through loader.LoadChapter. The null-conditional skips
            // the call if injection never set the loader.
            loader?.Unload();
        }
    }
}
