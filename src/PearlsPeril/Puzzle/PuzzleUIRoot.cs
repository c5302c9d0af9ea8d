/*
 * Scene root for the puzzle overlay. On start it hides the panel and makes it non-interactable,
 * hooks the close and pause buttons, loads the PuzzleRoot scene and then the pause UI scene in
 * turn, and only after both have loaded wires the pause UI's resume and quit events. Init writes a
 * localized chapter label, the chapter number and the scene name into the header.
 * DisplayInteractablePanel fades the panel in before accepting input. While enabled, the
 * back-button signal opens the pause UI, and destroying this root closes both loaded scenes.
 */
using System.Collections;
using TMPro;
using Alsanor.UnityFramework;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;
using PearlsPeril.HOScene;
using PearlsPeril.Localization;
using PearlsPeril.Shared;

namespace PearlsPeril.Puzzle
{
    public class PuzzleUIRoot : ABaseSceneRoot
    {
        [SerializeField]
        private CanvasGroup puzzlePanelCanvasGroup;
        [SerializeField]
        private TMP_Text headerText;
        [SerializeField]
        private Button closeButton;
        [SerializeField]
        private Button pauseButton;

        [Inject]
        public ILocalizationService localizationService;

        /// <summary>
        /// Looked up through sceneManager on every access, so it only resolves once
        /// LoadRequiredScenes has loaded the pause scene.
        /// </summary>
        private HOScenePauseUIRoot PauseUi
        {
            get { return sceneManager.Get<HOScenePauseUIRoot>(); }
        }

        private IEnumerator Start()
        {
            puzzlePanelCanvasGroup.alpha = 0;
            puzzlePanelCanvasGroup.interactable = false;
            closeButton.onClick.AddListener(HandleFinishedButtonClicked);
            pauseButton.onClick.AddListener(HandlePauseButtonClicked);
            // InitPauseUi has to wait for this yield, because PauseUi cannot be resolved before
            // its scene is loaded.
            yield return LoadRequiredScenes();
            InitPauseUi();
        }

        private IEnumerator LoadRequiredScenes()
        {
            // The scenes load one after the other, so the pause UI is initialized only after
            // PuzzleRoot is ready.
            yield return sceneManager.LoadSceneAndAwaitInitialization<PuzzleRoot>(true, true);
            yield return sceneManager.LoadSceneAndAwaitInitialization<HOScenePauseUIRoot>(true, true);
        }

        private void InitPauseUi()
        {
            PauseUi.OnResumeButtonPressed += () => PauseUi.Hide();
            // Quitting first reports the abort to PuzzleRoot and then closes this view. Resuming
            // only hides the pause UI.
            PauseUi.OnQuitButtonPressed += () =>
            {
                sceneManager.Get<PuzzleRoot>().TrackPuzzleAborted();
                CloseView();
            };
        }
        
        public void Init(string sceneId)
        {
            var pre = localizationService.GetText("popup.ios.dailypuzzle.chapter");
            var chapter = SceneService.GetChapterNumber(sceneId);
            var scene = localizationService.GetText("scene." + sceneId);
            // With a chapter number of 3 this yields "<label> 3 - <scene name>", where both texts
            // come from the localization service.
            headerText.text = string.Format("{0} {1} - {2}", pre, chapter, scene);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Removed again in OnDisable, so repeated enable cycles never stack more than one
            // back-button handler.
            onBackButtonSignal.AddListener(HandlePauseButtonClicked);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            onBackButtonSignal.RemoveListener(HandlePauseButtonClicked);
        }

        private void HandleFinishedButtonClicked()
        {
            CloseView();
        }

        private void HandlePauseButtonClicked()
        {
            PauseUi.Show();
        }

        /// <summary>
        /// Displays the assembled puzzle, waits for the animation to stop and enables the panel for interactions
        /// </summary>
        public void DisplayInteractablePanel()
        {
            StartCoroutine(DisplayPannelRoutine());
        }

        private IEnumerator DisplayPannelRoutine()
        {
            yield return DOTween.To(x => { puzzlePanelCanvasGroup.alpha = x; }, 0f, 1f, 0.5f).Play()
                .WaitForCompletion();
            // Input is enabled only after the fade completes, so clicks during the half-second
            // fade have no effect.
            puzzlePanelCanvasGroup.interactable = true;
        }

        protected override void OnDestroy()
        {
            // Closes the two scenes loaded in LoadRequiredScenes before the base teardown runs.
            this.CloseView<PuzzleRoot>();
            this.CloseView<HOScenePauseUIRoot>();
            base.OnDestroy();
        }
    }
}
