/*
 * Runs the first-session flow as one coroutine: intro movie, chapter-zero adventure scene, phone
 * call, chapter-zero movie, then two hidden-object scenes, with tracking events between steps.
 * Each step loads a scene and returns an AwaitSignal dispatched by that scene's completion signal,
 * so the routine moves on only when the player finishes it. Both hidden-object scenes spend one
 * energy, hide the pause button and count found items for tracking; the second also sets up the
 * score screen to point the player at the island button. Play starts the routine on the injected
 * runner.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using PearlsPeril.AdvScene;
using PearlsPeril.HOScene;
using PearlsPeril.Island;
using PearlsPeril.GameState;
using PearlsPeril.Localization;
using PearlsPeril.Proloque;
using PearlsPeril.Shared;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.Signals;
using Alsanor.UnityFramework;

namespace PearlsPeril.Tutorial
{
    public class IntroTutorial
    {
        /// <summary>
        /// INTRO_SCENE plays first in PlayIntroMovie; TUTORIAL_SCENE_ID plays after the phone call
        /// in PlayChapterZeroMovie.
        /// </summary>
        public const string INTRO_SCENE = "00-00-00";
        public const string TUTORIAL_SCENE_ID = "00-00-06";

        [Inject] public TrackingService trackingService;
        [Inject] public IAdjustService adjustService;
        [Inject] public EnergyManager energyManager;
        [Inject] public ILocalizationService localizationService;
        [Inject] public IWooroutineRunner wooroutineRunner;
        [Inject] public ISceneManager sceneManager;
        [Inject] public PPDownloadService downloadService;
        
        /// <summary>
        /// One counter shared by both hidden-object scenes; ItemFound resets it to 0 only on the
        /// eighth item, so the second scene's events restart at 1 only if the first scene reached
        /// eight.
        /// </summary>
        private int currentItemCount;

        public void Play()
        {
            wooroutineRunner.StartCoroutine(TutorialRoutine());
        }

        private IEnumerator TutorialRoutine() {
            trackingService.Track("funnel__preloading_done");
            // The preload is started and not waited on; the routine goes straight to the intro
            // movie.
            PreloadIsoItems();

            yield return PlayIntroMovie().Await();
            trackingService.Track("funnel__chapter_zero_intro_end");

            yield return PlayChapterZeroAdventureScene().Await();
            yield return ShowPhoneCall().Await();
            trackingService.Track("funnel__Start_Southport_Dialog");
            
            yield return PlayChapterZeroMovie().Await();
            trackingService.Track("funnel__end_movie");

            yield return PlayFirstHoScene().Await();
            trackingService.Track("funnel__beach_journal_continue_clicked");
            trackingService.Track("funnel__beach_scene_complete");
            
            // Not awaited: the routine ends once the second scene starts loading, and its
            // completion is tracked through continueWith instead.
            PlaySecondHoScene();
        }

        private void PreloadIsoItems()
        {
            downloadService.LoadAssets(new List<string> {
                IsoLoaderService.GetBundleName("1"),
                IsoLoaderService.GetBundleName("2")
            });
        }

        private AwaitSignal PlayIntroMovie()
        {
            AwaitSignal signal = new AwaitSignal();
            // The listener is attached inside the load callback before playback starts, and
            // AddListenerOnce means only the first completion dispatches the signal.
            sceneManager.LoadScene<AdvSceneCliffhangerRoot>(false, (root) => {
                trackingService.Track("funnel__chapter_zero_intro_start");
                root.playbackCompleteSignal.AddListenerOnce(signal.Dispatch);
                root.LoadCliffhangerAndPlay(INTRO_SCENE);
            });
            return signal;
        }
        
        private AwaitSignal PlayChapterZeroAdventureScene()
        {
            AwaitSignal signal = new AwaitSignal();
            // The signal waits for the scene's onCompletedSignal, which is hooked up once
            // initialization finishes, not merely for loading.
            sceneManager.LoadSceneAndAwaitInitialization<ChapterZeroSceneRoot>(false, true).OnComplete += (rootWoo) => {
                rootWoo.ReturnValue.onCompletedSignal.AddListenerOnce(signal.Dispatch);
            };

            return signal;
        }

        private AwaitSignal ShowPhoneCall()
        {
            AwaitSignal signal = new AwaitSignal();
            sceneManager.LoadScene<TelephoneDialogUIRoot>(true, (root) => {
                root.completedSignal.AddListenerOnce(signal.Dispatch);
            });

            return signal;
        }

        private AwaitSignal PlayChapterZeroMovie()
        {
            AwaitSignal signal = new AwaitSignal();
            sceneManager.LoadScene<AdvSceneCliffhangerRoot>(false, (root) => {
                root.playbackCompleteSignal.AddListenerOnce(signal.Dispatch);
                root.LoadCliffhangerAndPlay(TUTORIAL_SCENE_ID);
            });

            return signal;
        }

        private AwaitSignal PlayFirstHoScene()
        {
            AwaitSignal signal = new AwaitSignal();
            sceneManager.LoadScene<HOSceneGameRoot>(false, (root) => {
                // One energy is taken as soon as the scene loads, before the player taps to start.
                energyManager.ModifyEnergyBy(-1);
                root.sceneIdToLoad = "01-01-01";
                // Assigning with = makes the scene's continue action resume TutorialRoutine; the
                // second scene uses += instead.
                root.continueWith = signal.Dispatch;
                root.tapToStartPressedSignal.AddListenerOnce(() => {
                    root.HighlightFindableItems();
                    trackingService.Track("funnel__play_the_beach");
                });
                // AddListener, not AddListenerOnce, so ItemFound runs for every found item until
                // it clears the listeners after the eighth.
                root.foundItemSignal.AddListener(
                    (item) => ItemFound(root, "funnel__beach_item_found")
                );
                root.foundClueSignal.AddListenerOnce(
                    () => trackingService.Track("funnel__beach_clue_found")
                );
                wooroutineRunner.StartCoroutine(DeactivatePauseButtonRoutine());
            });
            return signal;
        }

        private void PlaySecondHoScene()
        {
            sceneManager.LoadScene<HOSceneGameRoot>(false, (root) => {
                energyManager.ModifyEnergyBy(-1);
                root.sceneIdToLoad = "01-01-02";
                // += appends the tracking to whatever continueWith already holds instead of
                // replacing it, and nothing waits on it.
                root.continueWith += () => {
                    TrackSecondHoSceneComplete();
                };
                root.tapToStartPressedSignal.AddListenerOnce(() => {
                    trackingService.Track("funnel__play_the_entrance");
                    adjustService.Track(adjustService.AdjustAppConfig.funnelPlayEntranceScene);
                });
                root.foundItemSignal.AddListener(
                    (item) => ItemFound(root, "funnel__ent_item_found")
                );
                root.foundClueSignal.AddListenerOnce(
                    () => trackingService.Track("funnel__entrance_clue_found")
                );
                root.highscoreCloseSignal.AddListenerOnce(
                    () => trackingService.Track("funnel__close_highscore_screen2")
                );
                wooroutineRunner.StartCoroutine(DeactivatePauseButtonRoutine());
                wooroutineRunner.StartCoroutine(ConfigureScoreUiSceneRoutine(root));
            }, false);
        }

        private void TrackSecondHoSceneComplete()
        {
            trackingService.Track("funnel__entrance_journal_continue_clicked");
            trackingService.Track("funnel__entrance_scene_complete");
        }

        /// <summary>
        /// Example: the first beach item tracks "funnel__beach_item_found_1"; the eighth tracks
        /// "..._8", resets the counter to 0 and removes every foundItemSignal listener, so later
        /// finds in that scene are not tracked.
        /// </summary>
        private void ItemFound(HOSceneGameRoot root, string key)
        {
            trackingService.Track(string.Format("{0}_{1}", key, ++currentItemCount));
            if (currentItemCount == 8) {
                currentItemCount = 0;
                root.foundItemSignal.RemoveAllListeners();
            }
        }

        /// <summary>
        /// Waits until the hidden-object UI scene is available, then hides its pause button.
        /// </summary>
        private IEnumerator DeactivatePauseButtonRoutine()
        {
            Wooroutine<HOSceneUIRoot> wo = sceneManager.Await<HOSceneUIRoot>();
            yield return wo;
            wo.ReturnValue.pauseButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// Waits for the score UI, loads the tutorial overlay, hides the replay and scene browser
        /// buttons, and once the score count-up finishes shows the overlay pointing at the island
        /// button with a localized bubble; it tracks the popup close after the overlay releases
        /// that element.
        /// </summary>
        private IEnumerator ConfigureScoreUiSceneRoutine(HOSceneGameRoot gameRoot)
        {
            Wooroutine<HOSceneScoreUIRoot> wo = sceneManager.Await<HOSceneScoreUIRoot>();
            yield return wo;
            HOSceneScoreUIRoot scoreUi = wo.ReturnValue;

            yield return sceneManager.LoadScene<TutorialOverlayRoot>(true, null, true);
            TutorialOverlayRoot tutorialOverlay = sceneManager.Get<TutorialOverlayRoot>();
            
            // The overlay stays inactive until the count-up finishes, so none of it shows during
            // the score animation.
            tutorialOverlay.gameObject.SetActive(false);
            scoreUi.replaySceneButton.gameObject.SetActive(false);
            scoreUi.sceneBrowserButton.gameObject.SetActive(false);

            scoreUi.countUpFinishedSignal.AddListenerOnce(() => {
                string text = localizationService.GetText("tutorial.return_to_island2.ios");
                tutorialOverlay.gameObject.SetActive(true);
                var instruction = new TutorialDialogueInstruction(
                    text, IslandTutorialTrigger.bubblePosHigh,
                    BubbleLayout.BubbleGeneralAlignment.Left, BubbleLayout.BubbleEdgeAlignment.Center,
                    AnimatedCharacter.Name.leon, AnimatedCharacter.Mood.normal, false
                );
                tutorialOverlay.ShowElement(
                    scoreUi.islandButton.gameObject, instruction, null, false
                );
                // Hides the "Notification New" child of the first Button found under the overlay.
                tutorialOverlay.GetComponentInChildren<Button>().transform.Find("Notification New").gameObject.SetActive(false);
            });
            // The wait begins right after the listener is registered, so it spans the count-up and
            // the player's tap on the island button.
            yield return AwaitSignal.WaitFor(tutorialOverlay.elementReleasedSignal);
            trackingService.Track("funnel__unlock_scene_popup_close");
        }
    }
}
