/*
 * Base for scene hint controllers: it tracks a hint cooldown and an idle timer that prompts a hint
 * arrow, and it spawns hint effects. The owning scene calls SetHintCooldownDuration so the hint
 * starts out available, then calls UpdateHintTimers each frame. Pressing the hint button restarts
 * the cooldown and calls the subclass's ShowHint. Progress and the arrow are reported through
 * signals rather than direct UI calls.
 */
using PearlsPeril.Config;
using PearlsPeril.HOScene;
using UnityEngine;
using PearlsPeril.Environment;
using PearlsPeril.Logging;
using PearlsPeril.Shared;
using Alsanor.MinMVC;
using Alsanor.UnityFramework;
using Alsanor.Signals;

namespace PearlsPeril.GameScenes
{
    //Inherit from this class if the scene requires special hint behaviour (def. see HOHintController).
    public abstract class AGameSceneHintController : ContextBehaviour
    {
        [Inject] public IHintsService hintsService;

        [Inject] public ISceneManager sceneManager;
        [Inject] public IEnvironment env;
        [Inject] public ILog log;

        [SerializeField] protected HOEffectsPrefabs effectsPrefabs;

        public HintEffectsController effectsController;
        
        public readonly PPSignal<float, int> HintCooldownUpdated = new PPSignal<float, int>();
        public readonly PPSignal ShouldShowHintArrowSignal = new PPSignal();
        public readonly PPSignal ShouldHideHintArrowSignal = new PPSignal();

        public float HintCooldownDuration { get; protected set; }

        /// <summary>
        /// Counts up from 0 after a hint is used; the hint is on cooldown while this is below
        /// HintCooldownDuration.
        /// </summary>
        float hintCooldownTimer;
        public bool IsHintOnCooldown
        {
            get { return hintCooldownTimer < HintCooldownDuration; }
        }

        /// <summary>
        /// Returns 0 for a zero duration to avoid dividing by zero; e.g. 12 of 30 seconds gives
        /// 0.4.
        /// </summary>
        public float HintCooldownProgress {
            get
            {
                if (HintCooldownDuration > 0)
                {
                    return Mathf.Clamp01(hintCooldownTimer / HintCooldownDuration);
                }
                return 0;
            }
        }

        public virtual void OnGameStart(HOSceneType gameType, HOSceneModel sceneModel)
        {
            hintsService.OnGameStart(gameType, sceneModel);
        }

        public virtual void OnGameOver()
        {
            hintsService.OnGameOver();
        }
        
        public abstract void ShowHint();
        
        void Awake()
        {
            Context.Inject(this);
            // May be null on objects without a penalty screen; the arrow logic then treats the
            // scene as having no penalty.
            penaltyController = GetComponent<PenaltyScreenController>();
        }
        
        public void ResetCooldownTimer()
        {
            hintCooldownTimer = HintCooldownDuration;
        }

        /// <summary>
        /// The trail goes through effectsController only when the hints feature is on and a
        /// controller is set, but the spawned prefab is always returned.
        /// </summary>
        public GameObject ShowHintEffect(Transform target, HOHintEffect hintEffect)
        {
            const HOHintEffect Trail = HOHintEffect.Trail;

            if (hintsService.IsFeatureEnabled && effectsController != null)
            {
                bool showTrail = HasHintEffect(hintEffect, Trail);
                effectsController.ShowHintEffect(target, showTrail);
            }

            return SpawnHintEffectAtTransform(target, hintEffect);
        }

        /// <summary>
        /// HOHintEffect values are combined as bit flags, so any shared bit counts as a match.
        /// </summary>
        bool HasHintEffect(HOHintEffect effects, HOHintEffect check)
        {
            return (effects & check) != 0;
        }

        /// <summary>
        /// Falls back to the plain hint prefab when sparkles are not requested or no sparkle prefab
        /// is assigned. The effect is parented to the target, given the target's layer so the same
        /// cameras render it, and placed at local (0, 0, -1).
        /// </summary>
        protected GameObject SpawnHintEffectAtTransform(Transform target, HOHintEffect hintEffect)
        {
            bool sparkle = HasHintEffect(hintEffect, HOHintEffect.Sparkles);
            GameObject prefab = sparkle && effectsPrefabs.sparkleEffectPrefab != null ?
                effectsPrefabs.sparkleEffectPrefab : effectsPrefabs.hintEffectPrefab;

            GameObject effect = Instantiate(prefab);
            effect.transform.SetParent(target, false);
            effect.SetLayerRecursively(target.gameObject.layer);
            effect.transform.localPosition = Vector3.back;

            return effect;
        }

        const float HINT_ARROW_INACTIVITY_TIME = 10;
        protected const float ONE_SECOND = 1.0f;
        
        float hintArrowTimer;
        PenaltyScreenController penaltyController;

        public virtual void UpdateHintTimers(float deltaTime)
        {
            if (IsHintOnCooldown)
            {
                hintCooldownTimer += deltaTime;
                HintCooldownUpdated.Dispatch(HintCooldownProgress, HintCooldownTimeRemaining);
            }
            UpdateHintArrowTimers(deltaTime);
        }

        /// <summary>
        /// The idle timer advances only while no penalty is running and no cooldown is active.
        /// After 10 seconds it shows the arrow and starts the show timer, which hides the arrow
        /// again after 3 seconds. A show timer of -1 means no arrow is showing.
        /// </summary>
        void UpdateHintArrowTimers(float deltaTime)
        {
            if (!penaltyController || !penaltyController.HasRemainingPenalty)
            {
                if (!IsHintOnCooldown)
                {
                    hintArrowTimer += deltaTime;
                }
            }

            if (hintArrowTimer > HINT_ARROW_INACTIVITY_TIME)
            {
                hintArrowTimer = 0.0f;
                ShouldShowHintArrowSignal.Dispatch();
                hintArrowShowTimer = 0;
            }
            
            if (hintArrowShowTimer >= HINT_ARROW_SHOW_TIME)
            {
                ResetHintArrow();
            } else if (hintArrowShowTimer >= 0)
            {
                hintArrowShowTimer += deltaTime;
            }
        }

        const int HINT_ARROW_SHOW_TIME = 3;
        float hintArrowShowTimer = -1;
        
        public void ResetHintArrow()
        {
            hintArrowShowTimer = -1;
            hintArrowTimer = 0;
            ShouldHideHintArrowSignal.Dispatch();
        }

        public int HintCooldownTimeRemaining
        {
            // Rounds up, so 29.2 seconds left shows as 30, and the value reaches 0 only when the
            // cooldown is over.
            get { return (int)Mathf.Ceil(HintCooldownDuration - hintCooldownTimer); }
        }

        /// <summary>
        /// Pressing always hides the arrow and restarts the idle timer, even when the press is then
        /// ignored because of cooldown.
        /// </summary>
        public void HandleHintButtonPressed()
        {
            ResetHintArrow();

            if (IsHintOnCooldown)
            {
                return;
            }

            hintCooldownTimer = 0;
            HintCooldownUpdated.Dispatch(HintCooldownProgress, HintCooldownTimeRemaining);

            ShowHint();
            Context.Get<TrackingService>(null).Track("funnel__use_hint");
        }

		/// <summary>
		/// Sets the timer equal to the duration so the first hint in the scene is available at
		/// once.
		/// </summary>
		public void SetHintCooldownDuration(string sceneId) {
            int chapterNumber = SceneService.GetChapterNumber(sceneId);
            HintCooldownDuration = hintsService.GetCooldown(GameType, HintType.Manual, chapterNumber);
			hintCooldownTimer = HintCooldownDuration;
		}

        public abstract HOSceneType GameType { get; }
        
        public virtual void OnItemFound(AssetBundleHOItem item)
        {
        }
    }
}
