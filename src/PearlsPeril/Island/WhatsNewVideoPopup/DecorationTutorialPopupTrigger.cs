/*
 * Runs the decoration tutorial while the game data marks it as not completed. First a blocking
 * overlay highlights the island's decoration-tutorial button until the player releases the
 * element; then a looping video popup plays until closed. Finally the tutorial is marked completed
 * locally and on the backend, and only then is completion signalled. Each step leaves an
 * error-analytics breadcrumb with the seconds since startup, and usage tracking records both the
 * showing and the closing of the video.
 */
using System.Collections;
using PearlsPeril.Backend;
using PearlsPeril.GameStateServices;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using PearlsPeril.Tutorial;
using UnityEngine;
using Alsanor.MinMVC;
using Alsanor.Services.ErrorAnalytics;
using Alsanor.Signals;
using Alsanor.TriggerManager;

namespace PearlsPeril.Island.WhatsNewVideoPopup
{
    public class DecorationTutorialPopupTrigger : ATrigger
    {
        [Inject]
        public ILocalizationService localizationService;

        [Inject]
        public IGameStateService gameStateService;

        [Inject]
        public TrackingService trackingService;

        [Inject]
        public IIsoBackendService backendService;

        [Inject]
        public PearlsPeril.Shared.IPPTime ppTime;

        public override bool IsPending
        {
            get { return !gameStateService.GameData.IsDecorationTutorialCompleted; }
        }

        public override void Trigger()
        {
            StartCoroutine(ShowTutorial());
        }

        IEnumerator ShowTutorial() {
            yield return ShowTutorialIntroSequence();
            yield return ShowTutorialVideoPopup();
            MarkTutorialCompleted();
            CompletedSignal.Dispatch();
        }

        IEnumerator ShowTutorialVideoPopup() {
            AddBreadcrumb("ShowDecorationTutorialVideoPopup");

            trackingService.TrackUiUsage("ui_usage__show_deco_tutorial");

            yield return sceneManager.LoadScene<DecorationTutorialVideoPopupRoot>(true, null, true);
            var videoPopup = sceneManager.Get<DecorationTutorialVideoPopupRoot>();

            // The popup dispatches closeSignal when either its confirm button or its background is
            // clicked.
            yield return AwaitSignal.WaitFor(videoPopup.closeSignal);
        }

        IEnumerator ShowTutorialIntroSequence()
        {
            AddBreadcrumb("ShowDecorationTutorialIntro");

            yield return sceneManager.LoadScene<TutorialOverlayRoot>(true, null, true);
            var overlay = sceneManager.Get<TutorialOverlayRoot>();
            // Blocking is set before the element is shown.
            overlay.IsBlocking = true;
            ShowTutorialOverlay(overlay);

            yield return AwaitSignal.WaitFor(overlay.elementReleasedSignal);

            // Unloaded only after the highlighted element is released, so the video popup never
            // opens over the overlay.
            sceneManager.Unload<TutorialOverlayRoot>();
        }

        private void MarkTutorialCompleted()
        {
            AddBreadcrumb("MarkDecorationTutorialCompleted");

            // The guard avoids marking the tutorial twice if it was already completed in the
            // meantime; the close tracking below runs either way.
            if (!gameStateService.GameData.IsDecorationTutorialCompleted)
            {
                gameStateService.GameData.MarkDecorationTutorialCompleted();
                backendService.MarkDecorationTutorialCompleted();
            }
            trackingService.TrackUiUsage("ui_usage__close_deco_tutorial");
        }

        private void AddBreadcrumb(string action)
        {
            // For example: "[DecorationTutorial] do ShowDecorationTutorialIntro after 12.5
            // seconds".
            var breadcrumb = $"[DecorationTutorial] do {action} after {ppTime.RealtimeSinceStartup} seconds";
            ErrorAnalytics.AddBreadcrumb(breadcrumb);
        }

        private void ShowTutorialOverlay(TutorialOverlayRoot overlay)
        {
            // Localized call-to-action text, spoken by the leon character in normal mood, in a
            // left-aligned bubble.
            var instructionForDoneButton = new TutorialDialogueInstruction(
                localizationService.GetText("webGL.move_tutorial.CTA"),
                new Vector2(500f, 801f),
                new Vector2(-50f, 0f),
                -1, //forever
                BubbleLayout.BubbleGeneralAlignment.Left,
                BubbleLayout.BubbleEdgeAlignment.Left,
                AnimatedCharacter.Name.leon,
                AnimatedCharacter.Mood.normal,
                false);

            // The overlay's collections button is moved and resized onto the island's
            // decoration-tutorial button, so the highlight and its hit area sit over that island
            // button.
            var hitButton = PlaceHitButton(overlay.collectionsButton);

            overlay.ShowElement(hitButton, instructionForDoneButton, new TutorialArrowInstruction(true, ArrowManager.ArrowOrientation.TopToBottom), false);
        }

        private GameObject PlaceHitButton(GameObject hitButton)
        {
            var island = sceneManager.Get<IslandUIRoot>();
            var islandBtn = island.islandUIView.decoTutorialButton;
            // Copies the world position, so the two objects line up even under different parents.
            hitButton.transform.position = islandBtn.transform.position;
            var islandBtnSize = islandBtn.GetComponent<RectTransform>().sizeDelta;
            hitButton.GetComponent<RectTransform>().sizeDelta = islandBtnSize;

            return hitButton;
        }
    }
}
