using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Alsanor.Coroutines;
using Alsanor.UnityFramework;
using MinMVC;
using PearlsPeril.AdvScene;
using PearlsPeril.BoosterTokens;
using PearlsPeril.Config;
using PearlsPeril.DailyPuzzle;
using PearlsPeril.GameScenes;
using PearlsPeril.GameState;
using PearlsPeril.GameStateServices;
using PearlsPeril.HOScene;
using PearlsPeril.Puzzle;
using PearlsPeril.SceneFramework;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace PearlsPeril.Tests
{
	// A new player's game, booted once through login into the intro tutorial: the game's context with its
	// services, the config and the player's state from the server stand-in. (A second boot in one process
	// does not reach login yet, so the tests share this one.)
	public sealed class BootedGame : System.IDisposable
	{
		public readonly GameRun Game = new GameRun();

		public BootedGame()
		{
			Game.Boot();
			Assert.True(Game.RunUntil(() => Object.FindObjectsOfType<Button>().Any(b => b.name == "playButton")));
			Game.Press("playButton");
			Assert.True(Game.RunUntil(() => Game.SceneLoaded("AdvSceneCliffhanger") && Context.Root.Get<IGameStateService>().GameData != null));
		}

		public void Dispose()
		{
			Game.Dispose();
		}
	}

	public class GameplayTests : IClassFixture<BootedGame>
	{
		readonly GameRun game;

		public GameplayTests(BootedGame booted)
		{
			game = booted.Game;
		}

		static T Config<T>() where T : class
		{
			return Context.Root.Get<IConfigService>().Get<T>();
		}

		// The scoring config as the server would serve it: item score per difficulty, and per badge count
		// the time, combo chain, hint and accuracy rules.
		static void ServeScoring()
		{
			var scoring = Config<ScoringConfig>();
			scoring.difficulty_item_score = new[] { 10, 20, 30, 40, 50 };
			scoring.mastery = Enumerable.Range(0, 6).Select(i => new ScoringConfigEntry
			{
				time = new ScoringConfigEntryTime { start_score = 100, update_interval = 1000, decrease_score = 5, minimum_score = 0 },
				chain = new ScoringConfigEntryChain { start_time = 5000, decrease_time = 1000, minimum_time = 2000 },
				hints = new ScoringConfigEntryHints { start_hint = 50, decrease_hint = 10, minimum_hint = 0 },
				accuracy = new ScoringConfigEntryAccuracy { start_accuracy = 70, decrease_accuracy = 10, minimum_accuracy = 0 },
			}).ToArray();
		}

		// A hidden-object scene as its bundle holds it: items of difficulty 0 and clues 1..3.
		static AssetBundleHOScene Scene(int items)
		{
			var scene = new GameObject("HO_SCENE_ROOT").AddComponent<AssetBundleHOScene>();
			for (int i = 0; i < items + 3; i++)
			{
				var item = new GameObject("item" + i).AddComponent<AssetBundleHOItem>();
				item.difficulty = i < items ? 0 : -1;
				item.clue = i >= items;
				item.clueOrder = i >= items ? i - items + 1 : 0;
				scene.items.Add(item);
			}
			return scene;
		}

		// The round's model as HOSceneGameRoot.InitModel builds it.
		static HOSceneModel Round(int mastery, int cluesFound, BoosterTokenType booster = null)
		{
			ServeScoring();
			var data = new SceneGameData { id = "01-01-01", mastery = mastery, clues = cluesFound };
			var sceneConfig = new SceneConfigEntry { id = "01-01-01", mastery = new[] { 10, 20, 30, 40, 100 }, clues = new[] { 0, 50, 101 } };
			var general = new ScenesGeneralConfig
			{
				scene_reward = new SceneRewardConfigEntry { compare = new SceneRewardCompareConfigEntry() },
				objects_list = new List<MasteryConfigEntry>
				{
					new MasteryConfigEntry { mastery = "0", items_for_difficulty = new[] { 4, 0, 0, 0, 0 } },
					new MasteryConfigEntry { mastery = "4", items_for_difficulty = new[] { 3, 0, 0, 0, 0 } },
				}
			};
			var model = Context.Root.Get<HOSceneModel>();
			model.Init(Scene(4), 3, data, sceneConfig, general, Config<ScoringConfig>(), 1, 1, booster);
			return model;
		}

		[Fact]
		public void HiddenObjectRoundScoresCombosAndBonuses()
		{
			var model = Round(0, 3, BoosterTokenType.MASTERY);
			Assert.Equal(4, model.allFindableItems.Count);
			Assert.Equal(3, model.GetCurrentlyFindableItems().Count);
			model.FindItem(model.GetCurrentlyFindableItems()[0]);
			model.UpdateModel(1f);
			model.FindItem(model.GetCurrentlyFindableItems()[0]);
			model.UpdateModel(1f);
			model.FindItem(model.GetCurrentlyFindableItems()[0]);
			Assert.Equal(3, model.bonusMultiplier);
			// The window after a x3 find is 5 - 3 = 2 s; past it the combo falls back to x1.
			model.UpdateModel(2.5f);
			Assert.Equal(1, model.bonusMultiplier);
			model.FindItem(model.GetCurrentlyFindableItems()[0]);
			model.RegisterHintUsed();
			Assert.Equal(10 + 20 + 30 + 10, model.score);
			Assert.Empty(model.allFindableItems);
			Assert.False(model.hasToFindClue);
			// Time: 4.5 s to the last find gives 4 steps of 5 below 100; one hint costs 10 of 50.
			Assert.Equal(70 + 80 + 70 + 40, model.TotalScore);
			Assert.Equal(2 * model.TotalScore, model.MasteryScore);
			Assert.True(model.IsHighScore);
		}

		[Theory]
		[InlineData(0, 0, 1, 4)]
		[InlineData(40, 1, 0, 3)]
		[InlineData(60, 1, 2, 3)]
		[InlineData(100, 3, 0, 4)]
		public void CluesFollowMasteryAndBadgesChooseTheItems(int mastery, int cluesFound, int clueOrder, int findable)
		{
			var model = Round(mastery, cluesFound);
			Assert.Equal(clueOrder, model.clueItem == null ? 0 : model.clueItem.clueOrder);
			Assert.Equal(findable, model.allFindableItems.Count);
			foreach (var item in model.allFindableItems.ToList())
				model.FindItem(item);
			Assert.Equal(clueOrder > 0, model.hasToFindClue);
			Assert.Throws<UnityException>(() => model.FindItem(model.foundItems[0]));
		}

		[Fact]
		public void SevenMissesInARowTripThePenaltyAndEveryMissCostsAccuracy()
		{
			var model = Round(0, 3);
			var penalty = new GameObject("penalty").AddComponent<PenaltyScreenController>();
			var shown = new List<int>();
			penalty.updatePenaltyScreenSignal.AddListener(shown.Add);
			for (int i = 0; i < HOSceneModel.NUM_MISSED_TAPS_BEFORE_PENALTY - 1; i++)
				penalty.RegisterMissedTap(model);
			Assert.Empty(shown);
			penalty.RegisterMissedTap(model);
			Assert.Equal(new[] { PenaltyScreenController.PENALTY_SECONDS }, shown);
			Assert.True(penalty.HasRemainingPenalty);
			// The streak starts again after the penalty, but the round's accuracy counts all seven misses.
			Assert.Equal(0, model.numMissedTaps);
			Assert.Equal(0, model.AccuracyScore);
		}

		static HintsConfigEntry ServeHints()
		{
			var entry = new HintsConfigEntry
			{
				manualHints = new List<HintsConfigCooldownEntry>
				{
					new HintsConfigCooldownEntry { cooldown = 30, minChapter = 1, maxChapter = 3 },
					new HintsConfigCooldownEntry { cooldown = 45, minBadges = 2 },
					new HintsConfigCooldownEntry { cooldown = 60 },
				},
				automatedHints = new List<HintsConfigCooldownEntry> { new HintsConfigCooldownEntry { cooldown = 1 } },
			};
			Config<HintsConfig>()["standard"] = entry;
			return entry;
		}

		[Theory]
		[InlineData(2, -1, 30)]
		[InlineData(5, 2, 45)]
		[InlineData(5, 1, 60)]
		public void HintCooldownIsTheFirstMatchingRule(int chapter, int badges, float cooldown)
		{
			ServeHints();
			var hints = Context.Root.Get<IHintsService>();
			Assert.Equal(cooldown, hints.GetCooldown(HOSceneType.Default, HintType.Manual, chapter, badges));
		}

		[Theory]
		[InlineData(true, true)]
		[InlineData(false, false)]
		public void AutomatedHintComesAfterInactivityOnlyWithItsTest(bool inTest, bool shown)
		{
			ServeHints();
			// An error popup raised by the blank scene content pauses the game; the hint timer runs on game time.
			UnityEngine.Time.timeScale = 1f;
			if (inTest)
				Context.Root.Get<IGameStateService>().GameData.ab_tests[ABTestsState.AUTOMATED_HINTS] = "on";
			var hints = Context.Root.Get<IHintsService>();
			bool fired = false;
			hints.ShowAutomatedHint.AddListener(() => fired = true);
			hints.OnGameStart(HOSceneType.Default, Round(0, 3));
			Assert.Equal(shown, game.RunUntil(() => fired, shown ? 15 : 3));
		}

		// The daily puzzle rewards as the server would serve them; day 1 draws a random special reward.
		static void ServeDailyPuzzleRewards()
		{
			var rewards = Config<DailyPuzzleRewardsConfig>();
			rewards.Clear();
			for (int day = 1; day <= 7; day++)
				rewards.Add(new DailyPuzzleRewardEntry { day = day, type = day == 1 ? DailyPuzzleRewardEntry.TYPE_SMALL_RANDOM : "coins", amount = 10 * day });
			var random = Config<DailyPuzzleRandomRewardsConfig>();
			random.small_random = Enumerable.Range(1, 20).ToDictionary(i => "reward" + i, i => new DailyPuzzleRandomRewardEntry { type = "coins", amount = i, weight = 1 });
			Context.Root.Get<IDailyPuzzleModel>().Init(rewards, random);
		}

		[Fact]
		public void DailyPuzzleGrantsTheSpecialRewardItPreviewed()
		{
			ServeDailyPuzzleRewards();
			var controller = Context.Root.Get<IDailyPuzzleController>();
			var model = Context.Root.Get<IDailyPuzzleModel>();
			controller.UpdateModel();
			var previewed = model.ActiveDay().reward.specialReward;
			Assert.NotNull(previewed);
			for (int i = 0; i < 5; i++)
			{
				controller.UpdateModel();
				Assert.Same(previewed, model.ActiveDay().reward.specialReward);
			}
		}

		[Theory]
		[InlineData(0, null, 1, "01-06-01")]
		[InlineData(7, "01-06-03", 8, "01-06-02")]
		public void DailyPuzzlePagesFiveDaysFromTheLastPuzzleScene(int day, string lastScene, int today, string firstScene)
		{
			ServeDailyPuzzleRewards();
			var state = Context.Root.Get<IGameStateService>().GameData.daily_puzzle;
			state.day = day;
			state.scene_id = lastScene;
			Context.Root.Get<IDailyPuzzleController>().UpdateModel();
			var days = Context.Root.Get<IDailyPuzzleModel>().DisplayDayVOs();
			Assert.Equal(day / 5 * 5 + 1, days[0].day);
			Assert.Equal(firstScene, days[0].sceneId);
			Assert.Equal(today, Context.Root.Get<IDailyPuzzleModel>().ActiveDay().day);
			Assert.All(days, d => Assert.Equal(d.day < today ? DailyPuzzleModel.DayState.PLAYED : d.day == today ? DailyPuzzleModel.DayState.TODAY : DailyPuzzleModel.DayState.LOCKED, d.state));
		}

		[Fact]
		public void JigsawVariationDrawReachesTheLastVariation()
		{
			var drawn = new HashSet<int>();
			for (int i = 0; i < 40 && drawn.Count < 3; i++)
			{
				Wooroutine<int> variation = Context.Root.Get<PuzzleLoader>().DetermineVariation("01-01-01", 3);
				Assert.True(game.RunUntil(() => variation.Completed));
				drawn.Add(variation.ReturnValue);
			}
			Assert.Equal(new[] { 1, 2, 3 }, drawn.OrderBy(v => v));
		}

		[Fact]
		public void NextChapterUnlocksAfterSixPlayedScenesAndEnoughPrestige()
		{
			var config = Config<ScenesConfig>();
			var data = Context.Root.Get<IGameStateService>().GameData;
			var configScenes = config.scenes;
			var playerScenes = data.scenes;
			try
			{
				config.scenes = Enumerable.Range(0, 18).Select(i => new SceneConfigEntry { id = SceneService.GetSceneId(i / 6 + 1, i % 6 + 1), unlock = i == 6 ? 500 : 0, clues = new[] { 0 }, mastery = new[] { 1 } }).ToList();
				data.scenes = config.scenes.Take(6).Select(c => new SceneGameData { id = c.id, mastery = 1 }).ToList();
				data.prestige = 499;
				var sceneService = Context.Root.Get<ISceneService>();
				Assert.False(sceneService.CanTravel());
				data.prestige = 500;
				Assert.True(sceneService.CanTravel());
				sceneService.UnlockChapter(2);
				Assert.Equal("01-02-01", data.scenes.Last().id);
				Assert.False(sceneService.CanTravel());
			}
			finally
			{
				config.scenes = configScenes;
				data.scenes = playerScenes;
			}
		}

		[Fact]
		public void IntroTutorialGoesFromTheIntroMovieToChapterZero()
		{
			// The movie may already have ended while other tests ran frames; else its end is signalled here.
			var cliffhanger = Context.Root.Get<ISceneManager>().Get<AdvSceneCliffhangerRoot>();
			if (cliffhanger != null)
				cliffhanger.playbackCompleteSignal.Dispatch();
			Assert.True(game.RunUntil(() => game.SceneLoaded("ChapterZeroScene")));
			Assert.False(game.SceneLoaded("AdvSceneCliffhanger"));
		}

		[Fact]
		public void TypedSceneLoadsWithItsParamsAndUnloads()
		{
			Context.Root.RegisterClass<IPearlSceneManager, PearlSceneManager>();
			var scenes = (PearlSceneManager)Context.Root.Get<IPearlSceneManager>();
			var parameters = new GameplayProbeParams { sceneId = "01-01-01" };
			var load = scenes.LoadScene<GameplayProbeRoot, GameplayProbeParams>(true, parameters);
			Assert.Throws<SceneLoadingException>(() => scenes.LoadScene<GameplayProbeRoot, GameplayProbeParams>(true, parameters));
			Assert.True(game.RunUntil(() => load.Completed));
			Assert.Same(parameters, load.ReturnValue.given);
			Assert.True(load.ReturnValue.initialized);
			Assert.Same(load.ReturnValue, scenes.Get<GameplayProbeRoot, GameplayProbeParams>());
			var reload = scenes.ReloadScene<GameplayProbeRoot, GameplayProbeParams>(true, new GameplayProbeParams());
			Assert.True(game.RunUntil(() => reload.Completed));
			Assert.NotSame(load.ReturnValue, reload.ReturnValue);
			reload.ReturnValue.UnloadScene();
			Assert.True(game.RunUntil(() => !game.SceneLoaded("GameplayProbe")));
			Assert.False(scenes.IsLoadedOrCurrentlyLoading<GameplayProbeRoot, GameplayProbeParams>());
		}
	}

	public class GameplayProbeParams : AParam
	{
		public string sceneId;
	}

	// A typed scene for the scene framework: nothing in the game derives from AParamSceneRoot yet.
	public class GameplayProbeRoot : AParamSceneRoot<GameplayProbeParams>
	{
		public GameplayProbeParams given;
		public bool initialized;

		public override void SetupData(GameplayProbeParams parameters)
		{
			given = parameters;
		}

		public override IEnumerator InitSceneRoutine()
		{
			yield return null;
			initialized = given != null;
		}
	}
}
