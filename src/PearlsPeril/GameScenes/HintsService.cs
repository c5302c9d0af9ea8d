/*
 * Drives the automated hint that appears after a stretch of player inactivity in a hidden-object
 * scene, and looks up hint cooldowns from HintsConfig. OnGameStart works out a delay from the game
 * type, chapter and filled mastery badges, stores it in a HintModel and starts the inactivity
 * timer. Each found item restarts that timer, and when it runs out ShowAutomatedHint is
 * dispatched. OnGameOver clears the model and cancels the timer.
 */
using PearlsPeril.Config;
using PearlsPeril.Environment;
using PearlsPeril.GameState;
using PearlsPeril.GameStateServices;
using PearlsPeril.HOScene;
using PearlsPeril.Logging;
using PearlsPeril.Shared;
using System;
using Alsanor.MinMVC;
using Alsanor.Services.ErrorAnalytics;

namespace PearlsPeril.GameScenes
{
	public class HintsService : IHintsService
    {
        public class HintModel
        {
            public HOSceneType gameType;
            public HOSceneModel sceneModel;
            public float automatedHintTime;
        }

        /// <summary>
        /// -1 is a sentinel. As a delay it means no automated hint, and as a chapter or badge bound
        /// in a config entry it leaves that side of the range open.
        /// </summary>
        private const float TIMER_DISABLED = -1f;
        private const int IGNORE_BADGES = -1;
        private const int IGNORE_CHAPTER = -1;

        [Inject]
        public IConfigService configService;

        [Inject]
        public IEnvironment environment;

        [Inject]
        public IPlayerPrefsService playerPrefsService;

        [Inject]
        public ISceneService sceneService;

        [Inject]
        public IGameStateService gameStateService;

        [Inject]
        public ILog log;

        [Inject]
        public ISceneMastery sceneMastery;

        public Alsanor.Signals.PPSignal ShowAutomatedHint { get; private set; }
        public UnityTimer AutomatedHintTimer { get { return inactivityTimer; } }
        public bool IsFeatureEnabled { get { return gameStateService.GameData.ab_tests.HasTest(ABTestsState.AUTOMATED_HINTS); } }
        public bool IsAutomatedHintsEnabled { get { return playerPrefsService.Data.settings.automatedHintsOn && IsFeatureEnabled; } }

        private HintsConfig hintsConfig;
        private readonly UnityTimer inactivityTimer = new UnityTimer(null, 0.1f);
        private HintModel model;
        
        [PostInjection]
        public void Init()
        {
            ShowAutomatedHint = new Alsanor.Signals.PPSignal();
            // Config is read only here, so GetCooldown depends on this post-injection step having
            // run.
            hintsConfig = configService.Get<HintsConfig>();
        }

        public void OnFoundItem(AssetBundleHOItem item)
        {
            RestartInactivityTimer();
        }

        private void RestartInactivityTimer()
        {
            ErrorAnalytics.AddBreadcrumb("-- [HintService] Restart inactivity timer");
            if(model == null)
            {
                Log.Warning("Model was null when tying to restart inactivity timer.");
                return;
            }

            // Any running countdown is cancelled first, so a restart always measures a full delay
            // from now.
            AutomatedHintTimer.Cancel(true);
            if (model.automatedHintTime != TIMER_DISABLED)
            {
                AutomatedHintTimer.OnFinished.AddListener(PlayerWentInactive);
                AutomatedHintTimer.Start(TimeSpan.FromSeconds(model.automatedHintTime), () => DateTime.UtcNow);
            }
        }

        public void OnGameStart(HOSceneType gameType, HOSceneModel hoSceneModel)
        {
            ErrorAnalytics.AddBreadcrumb("-- [HintService] OnGameStart called");
            var automatedHintTime = GetAutomatedHintTime(gameType, hoSceneModel);
            model = new HintModel()
            {
                gameType = gameType,
                sceneModel = hoSceneModel,
                automatedHintTime = automatedHintTime
            };

            RestartInactivityTimer();
        }

        public void OnGameOver()
        {
            // Clearing the model makes later RestartInactivityTimer calls log a warning and return
            // until the next OnGameStart.
            model = null;

            if(inactivityTimer != null)
                inactivityTimer.Cancel(true);
        }

        private float GetAutomatedHintTime(HOSceneType gameType, HOSceneModel hoSceneModel)
        {
            if (IsAutomatedHintsEnabled == false)
                return TIMER_DISABLED;

            // Tournament games and a missing scene model skip the chapter and badge lookup and
            // fall back to the two-argument GetCooldown.
            if (hoSceneModel != null && gameType != HOSceneType.Tournament)
            {
                var chapter = SceneService.GetChapterNumber(hoSceneModel.sceneId);
                var badges = GetBadgesForScene(hoSceneModel);
                return GetCooldown(gameType, HintType.Automated, chapter, badges);
            }

            return GetCooldown(gameType, HintType.Automated);
        }

        private int GetBadgesForScene(HOSceneModel hoSceneModel)
        {
            // Scene progress is created on demand when none exists yet, so the mastery lookup has
            // a data object to read.
            SceneGameData sceneGameDataFromSceneId = sceneService.GetSceneGameDataFromSceneId(hoSceneModel.sceneId) ?? sceneService.AddSceneGameData(hoSceneModel.sceneId);
            SceneConfigEntry sceneConfigFromSceneId = sceneService.GetSceneConfigFromSceneId(hoSceneModel.sceneId);
            int numberOfBadges = sceneMastery.GetFilledBadges(sceneConfigFromSceneId, sceneGameDataFromSceneId.mastery);
            return numberOfBadges;
        }

        public void EnableInactivityTimer(bool enable)
        {
            if (enable)
            {
                AutomatedHintTimer.Cancel(true);
            }
            else
            {
                RestartInactivityTimer();
            }
        }

        private void PlayerWentInactive()
        {
            ShowAutomatedHint.Dispatch();
        }

        public float GetCooldown(HOSceneType gameType, HintType hintType)
        {
            // Chapter 0 and badge count -1 are passed. With the range checks below, an entry with
            // minBadges 0 is skipped because 0 <= -1 is false, so only entries whose lower badge
            // bound is -1 match.
            return GetCooldown(gameType, hintType, 0, IGNORE_BADGES);
        }

        public float GetCooldown(HOSceneType gameType, HintType hintType, int chapterId)
        {
            return GetCooldown(gameType, hintType, chapterId, IGNORE_BADGES);
        }

        public float GetCooldown(HOSceneType gameType, HintType hintType, int chapterId, int badgeCount)
        {
            var hintsConfigEntry = hintsConfig.Get(gameType);

            var hints = hintType == HintType.Automated ? hintsConfigEntry.automatedHints : hintsConfigEntry.manualHints;
            if(hints != null)
            {
                // Entries are tested in config order and the first whose chapter and badge ranges
                // both fit wins, so an earlier broad rule hides later ones.
                foreach(var entry in hints)
                {
                    if (IsChapterInRange(entry, chapterId) && IsBadgesInRange(entry, badgeCount))
                        return entry.cooldown;
                }
            }

            var message = string.Format("Could not find a hint rule for {0} - {1}, Chapter {2}, Badges {3}", gameType, hintType, chapterId, badgeCount);
            log.Warn(message);
            // A null list or no matching entry logs a warning and returns -1, which
            // RestartInactivityTimer treats as no automated hint.
            return TIMER_DISABLED;
        }

        /// <summary>
        /// Both bounds are inclusive and -1 leaves a bound open. For example, with minChapter 3 and
        /// maxChapter -1, chapter 5 matches and chapter 2 does not.
        /// </summary>
        private bool IsChapterInRange(HintsConfigCooldownEntry entry, int chapterId)
        {
            return (entry.minChapter == IGNORE_CHAPTER || entry.minChapter <= chapterId) &&
                (entry.maxChapter == IGNORE_CHAPTER || entry.maxChapter >= chapterId);
        }

        /// <summary>
        /// The same inclusive rule applies to badges: minBadges 1 and maxBadges 2 accept 1 or 2
        /// filled badges and reject 0 or 3.
        /// </summary>
        private bool IsBadgesInRange(HintsConfigCooldownEntry entry, int badgeCount)
        {
            return (entry.minBadges == IGNORE_BADGES || entry.minBadges <= badgeCount) &&
                   (entry.maxBadges == IGNORE_BADGES || entry.maxBadges >= badgeCount);
        }
    }
}
