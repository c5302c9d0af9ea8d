/*
 * Init reads the achievement groups from config. For each entry it instantiates the concrete class
 * mapped to that entry's type, injects it, initialises it and wires it up. Completion signals are
 * forwarded to Completed, and progression changes are reported to the game service. The group
 * lookups and counters read the groups dictionary. ClaimAchievement records a claim on the server
 * and in game data, grants the cash reward and then dispatches Claimed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PearlsPeril.Backend;
using PearlsPeril.Config;
using PearlsPeril.Environment;
using PearlsPeril.GameService;
using PearlsPeril.GameStateServices;
using Alsanor.MinMVC;
using Alsanor.Signals;

namespace PearlsPeril.Shared
{
	/// <summary>
	/// Builds the achievements of achievement_config by group, reports their progression to the
	/// platform game service and claims them (cash reward, server call, claimed list).
	/// </summary>
	public class AchievementService : IAchievementService
	{
		[Inject] public IConfigService configService;
		[Inject] public IGameStateService gameStateService;
		[Inject] public IGeneralBackendService backendService;
		[Inject] public IGameService gameService;
		[Inject] public IEnvironment environment;
		[Inject] public RewardService rewardService;
		[Inject] public IContext context;

		/// <summary>
		/// Every AchievementType used in config needs an entry here; an unmapped type throws
		/// KeyNotFoundException in Create.
		/// </summary>
		private readonly Dictionary<AchievementType, Type> achievementTypes = new Dictionary<AchievementType, Type>
		{
			{ AchievementType.HaveDecorations, typeof(HaveDecorationsAchievement) },
			{ AchievementType.HaveBuildings, typeof(HaveBuildingsAchievement) },
			{ AchievementType.UpgradeBuildings, typeof(UpgradeBuildingsAchievement) },
			{ AchievementType.HaveBadges, typeof(HaveBadgesAchievement) },
			{ AchievementType.UnlockScenes, typeof(UnlockScenesAchievement) },
			{ AchievementType.PlayChapters, typeof(PlayChaptersAchievement) },
			{ AchievementType.FindClues, typeof(FindCluesAchievement) },
			{ AchievementType.Highscore, typeof(HighscoreAchievement) }
		};

		/// <summary>
		/// Achievements are keyed by group id and kept in config order; the lookups that use an
		/// index rely on this order.
		/// </summary>
		private readonly Dictionary<int, List<PPAchievement>> groups = new Dictionary<int, List<PPAchievement>>();

		public PPSignal<PPAchievement> Completed { get; } = new PPSignal<PPAchievement>();
		public PPSignal<PPAchievement> Claimed { get; } = new PPSignal<PPAchievement>();

		/// <summary>
		/// Recomputed on each use, so every counter walks all groups.
		/// </summary>
		private IEnumerable<PPAchievement> All => groups.Values.SelectMany(group => group);

		public void Init()
		{
			// Clearing first lets a second Init rebuild from config. If config repeats a group id,
			// the later group replaces the earlier one.
			groups.Clear();
			foreach (var groupConfig in configService.Get<AchievementsConfig>())
			{
				groups[groupConfig.id] = groupConfig.achievements.Select(config => Create(groupConfig.id, config)).ToList();
			}
		}

		private PPAchievement Create(int groupId, AchievementConfigEntry config)
		{
			var achievement = (PPAchievement)Activator.CreateInstance(achievementTypes[config.type]);
			context.Inject(achievement);
			achievement.Init(groupId, config);
			// Create wires these signals before returning, so every achievement's completion
			// reaches Completed and every progression change is reported.
			achievement.achievementCompleted.AddListener(Completed.Dispatch);
			achievement.progressionChanged.AddListener(ReportProgress);
			return achievement;
		}

		/// <summary>
		/// Only achievements that the environment maps to a game service id are reported.
		/// </summary>
		private void ReportProgress(PPAchievement achievement)
		{
			// The match uses the achievement Id against globalId, and the first mapping found
			// wins.
			var envAchievement = environment.Config.achievements.FirstOrDefault(e => e.globalId == achievement.Id);
			if (envAchievement != null)
			{
				gameService.ReportProgressWithGameServiceId(envAchievement.gameServiceId, achievement.PercentageCompleted, null);
			}
		}

		public List<PPAchievement> GetAchievementsFromGroup(int groupId)
		{
			// An unknown group id throws KeyNotFoundException, and the returned list is the live
			// one.
			return groups[groupId];
		}

		public int GetCompletedAchievementsCount()
		{
			return All.Count(a => a.Status == PPAchievementStatus.COMPLETE);
		}

		public int GetClaimedAchievementsCount()
		{
			return All.Count(a => a.Status == PPAchievementStatus.CLAIMED);
		}

		public int GetAchievementsCount()
		{
			return All.Count();
		}

		public PPAchievement GetFirstCompletedAchievementFromGroup(int groupId)
		{
			return groups[groupId].FirstOrDefault(a => a.Status == PPAchievementStatus.COMPLETE);
		}

		public PPAchievement GetFirstUnclaimedAchievementFromGroup(int groupId)
		{
			// This returns the first achievement that is not claimed, including one that is still
			// in progress.
			return groups[groupId].FirstOrDefault(a => a.Status != PPAchievementStatus.CLAIMED);
		}

		public PPAchievement GetPreviousAchievement(int groupId, string achievementId)
		{
			var group = groups[groupId];
			int index = group.FindIndex(a => a.Id == achievementId);
			// Returns null both for the first achievement (index 0) and for an id that is not
			// found (-1). For example, an id at index 2 returns the achievement at index 1.
			return index > 0 ? group[index - 1] : null;
		}

		public void ClaimAchievement(PPAchievement achievement)
		{
			backendService.AchievementClaim(achievement.Id);
			// The id is recorded in game data before the reward and the Claimed signal, so
			// listeners already see it as claimed.
			gameStateService.GameData.achievements.Add(achievement.Id);
			rewardService.GiveRewardLocally(rewardService.GetAchievementReward(achievement.Config.cash));
			Claimed.Dispatch(achievement);
		}
	}
}
