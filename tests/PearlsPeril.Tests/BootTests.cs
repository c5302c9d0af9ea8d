/*
 * Boots a new player into the intro cliffhanger scene rather than the island, then marks the first
 * scene mastered in the server's save and restarts, expecting the island instead.
 */
using Xunit;

namespace PearlsPeril.Tests
{
	public class BootTests
	{
		[Fact]
		public void NewPlayerBootsThroughLoginToTheIntroTutorialAndARestartWithMasteryToTheIsland()
		{
			using (var game = new GameRun())
			{
				game.Boot();
				game.Press("playButton");
				Assert.True(game.RunUntil(() => game.SceneLoaded("AdvSceneCliffhanger")));
				Assert.False(game.SceneLoaded("Island"));

				game.Server.Player["scenes"][0]["mastery"] = 1;
				BootstrapRoot.Restart();
				Assert.True(game.RunUntil(() => game.SceneLoaded("Island")));
				Assert.False(game.SceneLoaded("AdvSceneCliffhanger"));
			}
		}
	}
}
