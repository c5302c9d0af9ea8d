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
			// A seasonal event runs, with its feature on; it counts for a player who has come to chapter 3. Each event item
			// found is worth 10 points, the first milestone 20.
			Game.Server.Config["features"]["standard"] = Newtonsoft.Json.Linq.JArray.FromObject(new[] { new { id = "events", enabled = true } });
			Game.Server.Config["events_android"]["standard"] = Newtonsoft.Json.Linq.JObject.FromObject(new
			{
				events = new[]
				{
					new
					{
						id = "ev1", theme = "summer", start = System.DateTime.UtcNow.AddDays(-1), end = System.DateTime.UtcNow.AddDays(6), max_rewards = 4,
						items = new[] { new { type = "item1", probability = 100, points = 10 } },
						milestones = new[] { new { points = 20, points_trade = 0, rewards = new Dictionary<string, int> { ["coins"] = 100 } }, new { points = 100, points_trade = 0, rewards = new Dictionary<string, int> { ["cash"] = 5 } } },
					},
				},
			});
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
	}
}
