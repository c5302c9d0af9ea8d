/*
 * Base for achievements whose progress is counted by subclasses and judged against the configured
 * amount. Init stores the group and config, runs the subclass OnInit, then computes the initial
 * progress; Config, Id and Status all rely on Init having run. Progress changes raise
 * progressionChanged. Status combines the claimed ids in game data with the progress count.
 */
using System.Linq;
using PearlsPeril.Config;
using UnityEngine;
using Alsanor.Signals;
using Alsanor.MinMVC;
using PearlsPeril.GameState;
using PearlsPeril.GameStateServices;
using System;

namespace PearlsPeril.Shared
{
    public abstract class PPAchievement
    {
        private int _progressionAmount;

        protected abstract void OnInit();
        protected abstract void UpdateProgression(bool dispatcherSignal = true);

        [Inject]
        public IResourceManager resources;

        [Inject]
        public IGameStateService gameStateService;

        [Inject]
        public ISceneService scenes;

        [Inject]
        public IIsoItemManager isoItems;

        /*
         * Fired when the progression of this achievement has been finished.
         * Which means the amount defined on the achievements config has been reached.
         */
        public PPSignal<PPAchievement> achievementCompleted = new PPSignal<PPAchievement>();

        /*
         * Fired when the achievement progression is changed.
         */
		public PPSignal<PPAchievement> progressionChanged = new PPSignal<PPAchievement>();

        public int GroupId { get; private set; }
        public string Id { get { return Config.id; } }
        public AchievementConfigEntry Config { get; private set; }
        public string IconName { get { return Config.id; } }
        public PPAchievementStatus Status { get { return EvaluateStatus(); } }

		public int ProgressionAmount
		{
			get { return _progressionAmount; }
			protected set 
			{ 
				// Because of this guard, setting the same amount twice dispatches nothing the
				// second time.
				if (_progressionAmount != value)
				{
					_progressionAmount = value;
					progressionChanged.Dispatch(this);
				}
			}
		}

		public float ProgressionCompleted
		{
			// Progress 3 of amount 4 gives 0.75. Progress above the amount gives more than 1, and
			// an amount of zero yields infinity or NaN.
			get { return (float)ProgressionAmount / Config.amount; }
		}

		public float PercentageCompleted
		{
            // Clamped to 0..100, so progress 15 of amount 10 reports 100.
            get { return Mathf.Clamp(ProgressionCompleted * 100f, 0f, 100f); }
		}

        public virtual void Init(int groupId, AchievementConfigEntry config)
        {
            this.GroupId = groupId;
            this.Config = config;
            OnInit();
            UpdateProgression(false);
        }

        protected bool IsComplete()
        {
			return ProgressionAmount >= Config.amount;
        }

        protected PPAchievementStatus EvaluateStatus()
        {
            // Claimed takes precedence, so a claimed achievement reports CLAIMED regardless of its
            // progress.
            if (gameStateService.GameData.achievements.Contains(Id))
            {
                return PPAchievementStatus.CLAIMED;
            }
            else if (IsComplete())
            {
                return PPAchievementStatus.COMPLETE;
            }
            else
            { 
                return PPAchievementStatus.INCOMPLETE;
            }
        }
    }
}
