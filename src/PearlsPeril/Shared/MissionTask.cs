/*
 * Base for every mission task: it stores the task's index and config, compares progress with the
 * configured amount and notifies through taskProgressionChanged. Subclasses supply OnInit, which
 * assigns Command and subscribes to game events, and UpdateProgression, which recomputes
 * ProgressionAmount. Injection must happen before Init.
 */
using PearlsPeril.Config;
using PearlsPeril.GameState;
using PearlsPeril.Island;
using PearlsPeril.Localization;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.Signals;

namespace PearlsPeril.Shared
{
    public abstract class MissionTask
    {
        [Inject] public ISceneService sceneService;
        [Inject] public ILocalizationService localizationService;
        [Inject] public IIsoItemManager isoItemManager;
        [Inject] public IResourceManager resourceManager;
        [Inject] public FriendsService friendsService;
        [Inject] public FacebookService facebooService;
        [Inject] public IContext context;
        [Inject] public IWooroutineRunner wooroutineRunner;

        protected abstract void OnInit();
        protected abstract void UpdateProgression();

        public readonly PPSignal<MissionTask> taskProgressionChanged = new PPSignal<MissionTask>();

        public int Id { get; private set; }
        public MissionTaskConfigEntry Config { get; private set; }
        /// <summary>
        /// With amount 3, progress of 3 or more counts as complete.
        /// </summary>
        public bool IsComplete { get { return ProgressionAmount >= Config.amount; } }
        public virtual string RequirementInfo { get { return string.Empty; } }
        public virtual string IconName { get { return string.Empty; } }

        private MissionTaskCommand command;
        public MissionTaskCommand Command
        {
            get { return command; }
            protected set
            {
                command = value;
                // Each assigned command is injected at once, so context must be set before OnInit
                // runs.
                context.Inject(command);
            }
        }

        private int _progressionAmount;
        public int ProgressionAmount
        {
            get
            {
                return _progressionAmount;
            }

            protected set
            {
                // Assigning the same value dispatches nothing, so repeated recounts only notify on
                // real change.
                if (value != _progressionAmount)
                {
                    _progressionAmount = value;
                    taskProgressionChanged.Dispatch(this);
                }
            }
        }

        public void Init(int id, MissionTaskConfigEntry config)
        {
            Id = id;
            Config = config;
            // OnInit runs first so subscriptions and Command exist; UpdateProgression then sets
            // the starting progress.
            OnInit();
            UpdateProgression();
        }
    }
}
