/*
 * Plays the island-expansion cutscene once Trigger starts it: waits for the island and the iso
 * loader, zooms, hides the island UI, loads the dialogue overlay and runs five dialogue lines,
 * fades back to the island, pans the camera, records completion locally and on the backend, shows
 * a popup, then unloads the overlay. LoadingCompletedSignal fires once the first line is on
 * screen; TutorialCompletedSignal fires at the very end. HideUI and the load step store the UI
 * roots and overlay in fields that FadeOutScene and ShowDialogueItem read, so StartRoutine's order
 * must be kept.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.Signals;
using Alsanor.UnityFramework;

using PearlsPeril.GameStateServices;
using PearlsPeril.Backend;
using PearlsPeril.Localization;
using PearlsPeril.Island;
using PearlsPeril.Shared;

namespace PearlsPeril.Tutorial
{
    public class IslandExpansionTutorial
    {
        [Inject] public IIsoLoaderService isoLoaderService;
        [Inject] public ILocalizationService localizationService;
        [Inject] public IGameStateService gameStateService;
        [Inject] public IGeneralBackendService backendService;
        [Inject] public IWooroutineRunner wooroutineRunner;
        [Inject] public ISceneManager sceneManager;
        [Inject] public ZoomModel zoomModel;
        [Inject] public IContext context;

        /// <summary>
        /// Dispatched from OnDialogueShown, which is the callback of the first dialogue line only.
        /// </summary>
        public readonly AwaitSignal LoadingCompletedSignal = new AwaitSignal();
        public readonly AwaitSignal TutorialCompletedSignal = new AwaitSignal();
        private DialogueCutSceneRoot overlay;
        private IslandIsoUIRoot isoUiRoot;
        private IslandUIRoot islandUiRoot;

        /// <summary>
        /// Target handed to CenterCamera once the cutscene has faded out.
        /// </summary>
        private static readonly IntVector2 CameraPanTargetPosition = new IntVector2(31, 10);

        private IEnumerator StartRoutine()
        {
            var root = sceneManager.Get<IslandRoot>();
            // Waits for the island's initialised signal, then polls the loader once per frame
            // until it reports ready.
            yield return root.onInitialisedSignal.Await();
            
            while (!isoLoaderService.IsReady) yield return null;
            
            zoomModel.ZoomTo(1);
            yield return HideUI();
            
            // The overlay is fetched right after loading and must be set before
            // ShowExpansionCutScene and FadeOutScene use it.
            yield return sceneManager.LoadScene<DialogueCutSceneRoot>(true, null, true);
            overlay = sceneManager.Get<DialogueCutSceneRoot>();
            yield return ShowExpansionCutScene();
            yield return FadeOutScene();

            yield return context.Get<CenterCamera>().Execute(CameraPanTargetPosition, 800);
            // Completion is recorded before the popup opens, so it does not wait on the player
            // closing the popup.
            gameStateService.GameData.MarkIslandExpansionTutorialCompleted();
            backendService.CompleteIslandExpansionTutorial();

            yield return new WaitForSeconds(1);
            yield return ShowIslandExpansionPopup();

            // The overlay is unloaded only after the popup has been destroyed, just before the
            // completion signal.
            sceneManager.Unload<DialogueCutSceneRoot>();
            TutorialCompletedSignal.Dispatch();
        }

        private void OnDialogueShown()
        {
            LoadingCompletedSignal.Dispatch();
        }

        private IEnumerator HideUI()
        {
            Wooroutine<IslandIsoUIRoot> awaitIsoUiRoutine = sceneManager.Await<IslandIsoUIRoot>();
            yield return awaitIsoUiRoutine;
            isoUiRoot = awaitIsoUiRoutine.ReturnValue;
            isoUiRoot.WorldCanvasGroup.alpha = 0f;

            Wooroutine<IslandUIRoot> awaitIslandUiRoutine = sceneManager.Await<IslandUIRoot>();
            yield return awaitIslandUiRoutine;
            islandUiRoot = awaitIslandUiRoutine.ReturnValue;
            islandUiRoot.islandUIView.mainCanvasGroup.alpha = 0f;
        }

        /// <summary>
        /// Five lines alternate between pearl on the left and vincent on the right; left lines use
        /// a Left bubble alignment and right lines a Right one, and each waits for a tap before the
        /// next starts.
        /// </summary>
        private IEnumerator ShowExpansionCutScene()
        {
            yield return ShowDialogueItem(new DialogueCutSceneInstruction(
                AnimatedCharacter.Name.pearl,
                AnimatedCharacter.Mood.shocked,
                AnimatedCharacter.ScreenPosition.left,
                localizationService.GetText("i152_tut_line1"),
                new Vector2(768, 902),
                true,
                BubbleLayout.BubbleGeneralAlignment.Left,
                BubbleLayout.BubbleEdgeAlignment.Center
            ), OnDialogueShown);
            
            yield return ShowDialogueItem(new DialogueCutSceneInstruction(
                AnimatedCharacter.Name.vincent,
                AnimatedCharacter.Mood.concerned,
                AnimatedCharacter.ScreenPosition.right,
                localizationService.GetText("i152_tut_line2"),
                new Vector2(1435, 842),
                true,
                BubbleLayout.BubbleGeneralAlignment.Right,
                BubbleLayout.BubbleEdgeAlignment.Center
            ));
            
            yield return ShowDialogueItem(new DialogueCutSceneInstruction(
                AnimatedCharacter.Name.pearl,
                AnimatedCharacter.Mood.angry,
                AnimatedCharacter.ScreenPosition.left,
                localizationService.GetText("i152_tut_line3"),
                new Vector2(709, 887),
                true,
                BubbleLayout.BubbleGeneralAlignment.Left,
                BubbleLayout.BubbleEdgeAlignment.Left
            ));
            
            yield return ShowDialogueItem(new DialogueCutSceneInstruction(
                AnimatedCharacter.Name.vincent,
                AnimatedCharacter.Mood.normal,
                AnimatedCharacter.ScreenPosition.right,
                localizationService.GetText("i152_tut_line4"),
                new Vector2(1536, 868),
                true,
                BubbleLayout.BubbleGeneralAlignment.Right,
                BubbleLayout.BubbleEdgeAlignment.Center
            ));
            
            yield return ShowDialogueItem(new DialogueCutSceneInstruction(
                AnimatedCharacter.Name.pearl,
                AnimatedCharacter.Mood.happy,
                AnimatedCharacter.ScreenPosition.left,
                localizationService.GetText("i152_tut_line5"),
                new Vector2(720, 892),
                true,
                BubbleLayout.BubbleGeneralAlignment.Left,
                BubbleLayout.BubbleEdgeAlignment.Center
            ));
            
            // Deactivates both characters after the last tap, before the overlay fades.
            overlay.HideDialogue();
        }

        private IEnumerator FadeOutScene()
        {
            // The foreground fade is not awaited; it runs alongside the awaited main fade of the
            // same 1.5 seconds, then the island UI fades back in over 0.2 seconds.
            overlay.ForegroundCanvasGroup.DOFade(0, 1.5f).SetEase(Ease.InCubic);
            
            yield return overlay.MainCanvasGroup.DOFade(0, 1.5f).SetEase(Ease.InCubic).WaitForCompletion();

            isoUiRoot.WorldCanvasGroup.DOFade(1, 0.2f);
            islandUiRoot.islandUIView.mainCanvasGroup.DOFade(1, 0.2f);
        }

        /// <summary>
        /// Shows one line, then waits for the next blocker tap; ShowDialogue resets the skip signal
        /// first, so a tap from the previous line does not carry over.
        /// </summary>
        private IEnumerator ShowDialogueItem(DialogueCutSceneInstruction instruction, System.Action onCompleteCallback = null)
        {
            yield return overlay.ShowDialogue(instruction, onCompleteCallback);
            yield return overlay.skipNextDialogueSignal.Await();
        }

        /// <summary>
        /// Loads the popup, waits for it to initialize, then waits for its onDestroyedSignal, that
        /// is until the player closes it.
        /// </summary>
        public IEnumerator ShowIslandExpansionPopup()
        {
            Wooroutine<IslandExpansionPopupUIRoot> popupRoutine = sceneManager.LoadSceneAndAwaitInitialization<IslandExpansionPopupUIRoot>(true);
            yield return popupRoutine;
            yield return popupRoutine.ReturnValue.onDestroyedSignal.Await();
        }

        /// <summary>
        /// Starts the whole cutscene on the injected runner; callers can wait on
        /// TutorialCompletedSignal.
        /// </summary>
        public void Trigger()
        {
            wooroutineRunner.StartCoroutine(StartRoutine());
        }
    }
}
