/*
 * Runs a one-time tutorial step that points the player at the video ads button. It is pending only
 * while DailyVideoAdsService reports that the intro has not been seen and that daily ads may be
 * shown. Trigger starts a coroutine that loads the tutorial overlay, shows a copy of the button
 * with a dialogue bubble and an arrow, and waits for input. It then marks the intro as seen,
 * unloads the overlay and dispatches CompletedSignal.
 */
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using PearlsPeril.Tutorial;
using PearlsPeril.VideoAds;
using System.Collections;
using UnityEngine;
using Alsanor.MinMVC;
using Alsanor.TriggerManager;

namespace PearlsPeril.Island
{
    public class VideoAdsIntroTrigger : ATrigger
    {
        [SerializeField]
        private GameObject videoAdsButton;

        [Inject]
        public DailyVideoAdsService videoAdsService;

        [Inject]
        public ILocalizationService localizationService;

        public override void Trigger()
        {
            StartCoroutine(VideoAdsIntroRoutine());
        }

        /// <summary>
        /// Both conditions must hold, so the intro is not offered while the feature is off, a cap
        /// is reached or no ad provider is available.
        /// </summary>
        public override bool IsPending => videoAdsService.IsNewToAds && videoAdsService.ShouldSeeDailyAds;

        private IEnumerator VideoAdsIntroRoutine()
        {
            yield return sceneManager.LoadSceneAndAwaitInitialization<TutorialOverlayRoot>(true, true);
            
            // Dialog Instructions
            string text = localizationService.GetText("ios.video_ads_intro.leon");
            TutorialDialogueInstruction dialogue = new TutorialDialogueInstruction(text, IslandTutorialTrigger.bubblePosHigh, new Vector2(450, 0), width: 750, generalAlignment: BubbleLayout.BubbleGeneralAlignment.Left, edgeAlignment: BubbleLayout.BubbleEdgeAlignment.Center, character: AnimatedCharacter.Name.leon, characterMood: AnimatedCharacter.Mood.normal);

            // Arrow Instructions
            TutorialArrowInstruction arrow = new TutorialArrowInstruction(true, ArrowManager.ArrowOrientation.RightToLeft, false);

            // Show overlay element
            var overlay = sceneManager.Get<TutorialOverlayRoot>();
            overlay.ShowElement(videoAdsButton, dialogue, arrow, true);

            // Polled once per frame, this loop ends on any Fire1 release anywhere on screen, not
            // only on the highlighted button.
            while (!Input.GetButtonUp("Fire1"))
            {
                yield return null;
            }

            // Saved before the overlay closes, so IsPending is false from now on and the intro
            // does not repeat.
            videoAdsService.IsNewToAds = false;

            // Close overlay
            sceneManager.Unload<TutorialOverlayRoot>();
            // Dispatched last, after the overlay unload has been requested.
            CompletedSignal.Dispatch();
        }
    }
}
