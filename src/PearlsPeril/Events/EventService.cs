/*
 * Decides which event is active, which is upcoming, and which was left unfinished from earlier,
 * and loads the asset bundles they need. Init starts InitRoutine as a coroutine, so properties
 * that depend on bundles stay false until the downloads finish. The routine first finds the most
 * recently introduced played event; if it is unfinished and not the active one, its bundle and
 * config are kept as the expired event. It then matches or creates the save state for the active
 * event, loads its bundle, and either marks it finished or schedules notifications. Finally it
 * schedules notifications for any upcoming event.
 */
using System.Collections;
using System.Linq;
using PearlsPeril.Backend;
using PearlsPeril.Config;
using PearlsPeril.GameState;
using PearlsPeril.GameStateServices;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using UnityEngine;
using Alsanor.Coroutines;
using Alsanor.Downloads;
using Alsanor.MinMVC;
using Alsanor.UguiExtensions.UnityResources;
using Alsanor.UnityFramework;
using Alsanor.Services.ErrorAnalytics;

namespace PearlsPeril.Events
{
    public class EventService
    {
        [Inject]
        public IContext context;

        [Inject]
        public PPDownloadService ppDownloadService;

        [Inject]
        public IGameStateService gameDataService;

        [Inject]
        public ILocalizationService localization;

        [Inject]
        public IGeneralBackendService backendService;

        [Inject]
        public ISceneService sceneService;

        [Inject]
        public INotificationService notificationService;

        [Inject]
        public IUnityResources resources;

        [Inject]
        public IWooroutineRunner wooroutineRunner;

        [Inject]
        public IPPTime ppTime;

        public EventBundle ActiveEventBundle { get; private set; }
        public EventConfigEntry ActiveEventConfig { get; private set; }
        public EventState ActiveEventState { get; private set; }

        public EventBundle ExpiredEventBundle { get; private set; }
        public EventConfigEntry ExpiredEventConfig { get; private set; }

        public EventConfigEntry UpcomingEventConfig { get; private set; }

        EventConfig config;

        public void Init(EventConfig conf)
        {
            config = conf;
            wooroutineRunner.StartCoroutine(InitRoutine());
        }

        IEnumerator InitRoutine()
        {
            string language = localization.Language.ToTwoLetterIsoCode();

            ActiveEventConfig = config.GetActiveEventConfig();

            var eventStates = gameDataService.GameData.events;
            // Only events in which items were found count as played; the latest is chosen by when
            // its intro was shown.
            var eventStatesPlayed = eventStates.Where(e => e.HasFoundItems()).ToList();
            if (eventStatesPlayed.Count > 0)
            {
                EventState lastPlayedEvent = eventStatesPlayed.OrderByDescending(e => e.intro_shown_at).First();
                // An expired event is kept only while it is unfinished and differs from the active
                // one, and only if its config is still listed.
                if (lastPlayedEvent.finished_at == 0)
                {
                    if (ActiveEventConfig == null || ActiveEventConfig.id != lastPlayedEvent.id)
                    {
                        var lastPlayedEventConfig = config.Entries.FirstOrDefault(e => e.id == lastPlayedEvent.id);
                        if (lastPlayedEventConfig != null)
                        {
                            var bundleLoader = Load(lastPlayedEventConfig.theme, language);
                            yield return bundleLoader;
                            ExpiredEventBundle = bundleLoader.ReturnValue;
                            ExpiredEventConfig = lastPlayedEventConfig;
                        }
                    }
                }
            }

            if (ActiveEventConfig != null)
            {
                foreach (var es in eventStates)
                {
                    if (es.id == ActiveEventConfig.id)
                    {
                        ActiveEventState = es;
                        break;
                    }
                }
                // No saved state means the player has not started this event yet, so a fresh one
                // is built from the config.
                if (ActiveEventState == null)
                {
                    ActiveEventState = EventState.CreateFromConfig(ActiveEventConfig);
                }
                if (ActiveEventState.finished_at == 0)
                {
                    //Ensure that new items in config are added in the event state
                    ActiveEventState.InitializeMissingItemsFromConfig(ActiveEventConfig);
                    
                    var bundleLoader = Load(ActiveEventConfig.theme, language);
                    yield return bundleLoader;
                    ActiveEventBundle = bundleLoader.ReturnValue;

                    // Checked after the bundle load, so an event whose last milestone is already
                    // reached is marked finished instead of getting notifications.
                    if (HasReachedMaximumPointsForActiveEvent())
                    {
                        ActiveEventState.SetFinished();
                    }
                    else
                    {
                        notificationService.AddActiveEventNotifications(ActiveEventConfig);
                    }
                }
                else
                {
                    // A finished active event is dropped entirely, so HasActiveEvent and
                    // GetCurrentPoints treat it as absent.
                    ActiveEventConfig = null;
                    ActiveEventState = null;
                }
            }

            UpcomingEventConfig = config.GetUpcomingEventConfig();
            if (UpcomingEventConfig != null)
            {
                notificationService.AddUpcomingEventNotifications(UpcomingEventConfig);
            }
        }

        Wooroutine<EventBundle> Load(string theme, string language)
        {
            return wooroutineRunner.StartWooroutine<EventBundle>(LoadRoutine(theme, language));
        }

        /// <summary>
        /// Downloads the bundle at "events/&lt;theme&gt;.&lt;resolution&gt;" and builds an injected
        /// EventBundle from it. It then unloads the bundle with Unload(false), which keeps the
        /// assets already loaded into the cache. The final yield hands back the bundle, which
        /// InitRoutine reads as ReturnValue.
        /// </summary>
        IEnumerator LoadRoutine(string theme, string language)
        {
            string url = string.Format("events/{0}.{1}", theme, PPAdapters.Device.Resolution);
            LoadRequest request = ppDownloadService.LoadAssets(new[] { url }, true, false, AssetVersionMode.UseServerVersionPrimarily);
            yield return request;

            AssetBundle loadedAssetBundle = request.GetAssetBundle(url);
            var spriteAsset = resources.Load<TMPro.TMP_SpriteAsset>(EventBundle.TMP_EVENT_SPRITE_ASSET);
            EventBundle eventBundle = new EventBundle();
            context.Inject(eventBundle);
            eventBundle.Init(theme, loadedAssetBundle, language, spriteAsset);
            loadedAssetBundle.Unload(false);
            yield return eventBundle;
        }


        /// <summary>
        /// Sums each item's points times how many of that type the state holds; e.g. items worth 10
        /// and 25 with counts 3 and 2 give 30 + 50 = 80. Every config item type needs a count in
        /// the state.
        /// </summary>
        public int GetCurrentPoints()
        {
            int points = 0;
            if (ActiveEventConfig != null && ActiveEventState != null)
            {
                var items = ActiveEventConfig.items;
                points = items.Sum(i => i.points * ActiveEventState.items[i.type]);
            }
            return points;
        }

        public enum MilestoneState
        {
            REACHED,
            CURRENT,
            NEXT
        }

        /// <summary>
        /// Needs an active config and a valid index. A milestone is REACHED when the points meet
        /// it, CURRENT when it is unmet but the one before it in the list is met (or it is the
        /// first), and NEXT otherwise. With milestones 100, 250 and 500 and 180 points, they are
        /// REACHED, CURRENT and NEXT.
        /// </summary>
        public MilestoneState CurrentStateForMilestone(int index)
        {
            int currentPoints = GetCurrentPoints();
            if (currentPoints >= ActiveEventConfig.milestones[index].points)
            {
                return MilestoneState.REACHED;
            }
            if (currentPoints < ActiveEventConfig.milestones[index].points)
            {
                if (index == 0)
                {
                    return MilestoneState.CURRENT;
                }
                if (currentPoints >= ActiveEventConfig.milestones[index - 1].points)
                {
                    return MilestoneState.CURRENT;
                }
            }
            return MilestoneState.NEXT;
        }

        /// <summary>
        /// Takes the highest milestone regardless of list order. With no active config or no
        /// milestones the result is 0, so HasReachedMaximumPointsForActiveEvent is then true for
        /// any points.
        /// </summary>
        public int GetLastMilestonePoints()
        {
            int points = 0;
            if (ActiveEventConfig != null && ActiveEventConfig.milestones.Count > 0)
            {
                var milestone = ActiveEventConfig.milestones.OrderByDescending(e => e.points).First();
                points = milestone.points;
            }
            return points;
        }

        /// <summary>
        /// Allows the last unlocked chapter and the one after it, or every chapter once 90 is
        /// unlocked, and never anything above 90. For example, with 12 unlocked, chapters 12 and 13
        /// pass and 14 does not.
        /// </summary>
        public bool HasEventForChapter(int chapterNumber)
        {
			int lastUnlocked = sceneService.LastUnlockedChapterNumber;
            bool isInRange = chapterNumber == lastUnlocked || chapterNumber == lastUnlocked + 1;
            return (isInRange || lastUnlocked == 90) &&
                   chapterNumber <= 90;
        }

        public bool HasReachedMaximumPointsForActiveEvent()
        {
            return GetCurrentPoints() >= GetLastMilestonePoints();
        }

        /// <summary>
        /// Reports the expired event as finished to the backend and frees its bundle; does nothing
        /// when there is no expired event.
        /// </summary>
        public void FinishExpiredEvent()
        {
            if (ExpiredEventConfig != null)
            {
                backendService.EventFinish(ExpiredEventConfig.id);
                ExpiredEventBundle?.Destroy();
                ExpiredEventBundle = null;
                ExpiredEventConfig = null;
            }
        }

        public void FinishActiveEvent()
        {
            if (ActiveEventConfig != null)
            {
                backendService.EventFinish(ActiveEventConfig.id);
                Cleanup();
                ActiveEventConfig = null;
                ActiveEventState = null;
            }
        }

        /// <summary>
        /// Also false until InitRoutine has loaded the bundle, and hidden until chapter 3 is
        /// unlocked unless progression was reset.
        /// </summary>
        public bool HasActiveEvent
        {
            get
            {
                return
                    ActiveEventConfig != null
                    && ActiveEventState != null
                    && ActiveEventBundle != null
                    && !HasFinishedActiveEvent
                    && (gameDataService.GameData.HasResetProgression || sceneService.LastUnlockedChapterNumber >= 3);
            }
        }

        /// <summary>
        /// True once the state is marked finished or, by the ppTime clock, the config's end has
        /// passed.
        /// </summary>
        public bool HasFinishedActiveEvent
        {
            get
            {
                return (ActiveEventState != null && ActiveEventState.finished_at > 0) || (ActiveEventConfig != null && ppTime.UtcNow > ActiveEventConfig.end);
            }
        }

        public bool NeedsToShowTutorial
        {
            get
            {
                return HasActiveEvent
                       && ActiveEventState.intro_shown_at == 0;
            }
        }

        public bool HasExpiredEvent
        {
            get { return ExpiredEventConfig != null && ExpiredEventBundle != null; }
        }

        [Cleanup]
        public void Cleanup()
        {
            if (ActiveEventBundle != null)
            {
                ActiveEventBundle.Destroy();
                ActiveEventBundle = null;
            }
        }
    }
}
