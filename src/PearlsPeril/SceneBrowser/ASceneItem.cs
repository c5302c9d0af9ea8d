/*
 * Shows one scene as a card in the scene browser and reports play requests through playSignal.
 * Init chooses one of three display states from the display data: playable, locked by progress, or
 * waiting for the previous scene. Each state sets texts, panels, padlock, thumbnail material and
 * button interactability. Awake caches the clue placeholder and the default thumbnail material so
 * a reused card can be reset on the next Init. Subclasses override the state methods to change
 * texts.
 */
namespace PearlsPeril.SceneBrowser {
    using DG.Tweening;
    using Journal;
    using Localization;
    using Logging;
    using Shared;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;
    using Alsanor.MinMVC;
    using Alsanor.Signals;
    using Alsanor.UnityFramework;

    public abstract class ASceneItem : ContextBehaviour {
        #region fields
        [Inject]
        public ILocalizationService localizationService;

        [Inject]
        public ISceneManager sceneManager;
		
		[Inject]
		public ILog log;

        [HideInInspector]
        public string sceneId;

		public Button playBtn = null;

		/// The main panel, showing the thumbnail of the scene
		[SerializeField]
		private Button thumbBtn;
		/// Name of the scene, e.g. 'Blue Sign Room'
		[SerializeField]
		private TextMeshProUGUI sceneName;
		/// Thumbnail of the scene
		[SerializeField]
		private Image thumbnail;
		/// Padlock, displayed when a scene cannot be played
		[SerializeField]
		private Image padLock;
		[SerializeField]
		private TextMeshProUGUI energyConsumptionLabel;
        /// Panel showing the unlock and play previous labels
        [SerializeField]
        private GameObject unlockPanel;
        /// Panel with a 'Next unlock' and a progress bar
        [SerializeField]
        private GameObject unlockProgressBarPanel;
        /// Number of badges necessary to unlock this scene
        [SerializeField]
        protected TextMeshProUGUI unlockText;
        /// `Play the previous scene first' text 
        [SerializeField]
        private TextMeshProUGUI playPreviousText;
		/// Pearl-Circle-Progress to unlock the chapter
        [SerializeField]
        private Image progressToUnlock;
		/// Panel showing the clues of each scene
		[SerializeField]
		private GameObject cluesPanel;
		[SerializeField]
		private Button journalButton;
		[SerializeField]
		private Image[] clues;
		[SerializeField]
		private Material grayscaleMaterial;

		private Material defaultSpriteMaterial;

		protected Sprite noClueSprite; 

        /// <summary>
        /// Carries the card itself; both the play button and the thumbnail dispatch it.
        /// </summary>
        public PPSignal<ASceneItem> playSignal = new PPSignal<ASceneItem>();
        #endregion

        #region Monobehaviours
        void Awake() {
			Context.Inject<ASceneItem>(this);
			// The sprite first assigned to the first clue image serves as placeholder for every
			// missing clue.
			noClueSprite = clues[0].sprite;

			playBtn.onClick.AddListener(() => playSignal.Dispatch(this));
			thumbBtn.onClick.AddListener(() => playSignal.Dispatch(this));

			energyConsumptionLabel.gameObject.SetActive(false);
			// Starts disabled; only SetIsPlayable turns it on, and only when at least one clue was
			// found.
			journalButton.interactable = false;
			defaultSpriteMaterial = thumbnail.material;
        }
        #endregion

		#region Public API
        public virtual void Init(SceneItemDisplayData displayData) {
            sceneId = displayData.id;
            // Reset here because the progress-locked state swaps in the grayscale material.
            thumbnail.material = defaultSpriteMaterial;
            thumbnail.SetSprite(displayData.thumbnail);
            
            // Checks run in this order, so a playable scene wins over the lock flags. A scene
            // matching none of them is logged and keeps its previous texts and panels.
            if (displayData.isPlayable) { SetIsPlayable(displayData); }
            else if (displayData.isProgressLocked) { SetIsProgressLocked(displayData); }
            else if (!displayData.playedPreviousScene) { SetNeedToPlayPreviousScene(displayData); }
            else log.Error("No State found for the scene item: ", sceneId);
        }

        protected virtual void SetIsPlayable(SceneItemDisplayData displayData) {
            sceneName.text = localizationService.GetText("scene." + displayData.id);
            unlockPanel.SetActive(false);

            cluesPanel.SetActive(true);
            SetupClues(displayData.clues);

            padLock.gameObject.SetActive(false);
            playBtn.interactable = true;
            thumbBtn.interactable = true;
            if (HasFoundClues(displayData)) {
                journalButton.interactable = true;
                // Removed first, so a reused item keeps one handler and a click opens the
                // journal once.
                journalButton.onClick.RemoveListener(HandleJournalButtonClicked);
                journalButton.onClick.AddListener(HandleJournalButtonClicked);
            }
        }

        protected virtual void SetIsProgressLocked(SceneItemDisplayData displayData) {
            sceneName.text = localizationService.GetText("popup.scene_browser.locked_chapter.locked.title");
            cluesPanel.SetActive(false);

            unlockPanel.SetActive(true);
            unlockProgressBarPanel.SetActive(true);
            // A fraction for the circular fill, from 0 for empty to 1 for full.
            progressToUnlock.fillAmount = displayData.progressToUnlock;
            unlockText.gameObject.SetActive(true);
            playPreviousText.gameObject.SetActive(false);

            padLock.gameObject.SetActive(true);
            thumbnail.material = grayscaleMaterial;
            // Locked cards cannot be played from either the play button or the thumbnail.
            playBtn.interactable = false;
            thumbBtn.interactable = false;
        }

        protected virtual void SetNeedToPlayPreviousScene(SceneItemDisplayData displayData) {
            sceneName.text = localizationService.GetText("scene." + displayData.id);
            cluesPanel.SetActive(false);

            unlockPanel.SetActive(true);
            unlockProgressBarPanel.SetActive(false);
            unlockText.gameObject.SetActive(false);
            playPreviousText.text = localizationService.GetText("popup.scene_browser.play_previous");
            playPreviousText.gameObject.SetActive(true);

            padLock.gameObject.SetActive(true);
            playBtn.interactable = false;
            thumbBtn.interactable = false;
        }

		protected void SetupClues(Sprite[] cluesSprites) {
			for (int i = 0; i < clues.Length; i++) {
				// Expects cluesSprites to hold at least one entry per clue image; null entries
				// show the placeholder, so {a, null, c} becomes a, placeholder, c.
				clues[i].SetSprite(cluesSprites[i] ?? noClueSprite);
            }
        }

		public void AnimateEnergyConsumptionLabel(bool unlimitedEnergyActive) {
			// With unlimited energy the label reads the localized energy text plus -0, otherwise
			// plus -1.
			energyConsumptionLabel.text = localizationService.GetText("energy") + (unlimitedEnergyActive ? "-0" : "-1");
			energyConsumptionLabel.gameObject.SetActive(true);

			// Moves the label 200 units up over one second and hides it when the tween completes.
			DOTween.To(
				() => energyConsumptionLabel.rectTransform.anchoredPosition,
				(pos) => energyConsumptionLabel.rectTransform.anchoredPosition = pos,
				energyConsumptionLabel.rectTransform.anchoredPosition.NewVectorWithYMovedBy(200),
				1
			).OnComplete(() => energyConsumptionLabel.gameObject.SetActive(false));
		}
		#endregion

		#region Private API
		private bool HasFoundClues (SceneItemDisplayData displayData) {
			foreach (Sprite sprite in displayData.clues) {
				// Any non-null sprite counts; an empty or all-null array gives false and keeps the
				// journal button off.
				if (sprite != null) return true;
			}
			return false;
		}

		private void HandleJournalButtonClicked() {
			// The callback reads sceneId at click time, so the journal opens the scene set by the
			// latest Init.
			sceneManager.LoadScene<JournalRoot> (true, root => root.sceneIdToLoad = sceneId, true);
        }
        #endregion
    }
}
