using System.Collections.Generic;
using Xunit;

namespace PearlsPeril.Tests
{
	// A new player's game, booted once through login into the intro tutorial, which makes the player on the server
	// stand-in; each gameplay job test then hands the server its save and restarts the game onto the island.
	public sealed class BootedGame : System.IDisposable
	{
		public readonly GameRun Game = new GameRun();

		public BootedGame()
		{
			// A seasonal event runs, with its feature on; it counts for a player who has come to chapter 3. Each event item
			// found is worth 10 points, the first milestone 20.
			Game.Server.Config["features"]["standard"] = Newtonsoft.Json.Linq.JArray.FromObject(new[] { new { id = "events", enabled = true } });
			// An idle player of a hidden-object round gets the automated hint after a second.
			Game.Server.Config["hints"]["standard"]["standard"]["automatedHints"][0]["cooldown"] = 1;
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
			Game.LogIn();
		}

		public void Dispose()
		{
			Game.Dispose();
		}
	}
}
