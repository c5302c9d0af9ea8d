using Xunit;

namespace PearlsPeril.Tests
{
	public class BootTests
	{
		[Fact]
		public void NewPlayerBootsThroughLoginToTheIntroTutorial()
		{
			using (var game = new GameRun())
			{
				game.Boot();
				Assert.True(game.RunUntil(() => game.SceneLoaded("Login")));
				game.Press("playButton");
				Assert.True(game.RunUntil(() => game.SceneLoaded("AdvSceneCliffhanger")));
				Assert.False(game.SceneLoaded("Island"));
			}
		}

		[Fact]
		public void ReturningPlayerWithMasteryBootsToTheIsland()
		{
			using (var game = new GameRun())
			{
				game.Server.Player["scenes"][0]["mastery"] = 1;
				game.Boot();
				Assert.True(game.RunUntil(() => game.SceneLoaded("Login")));
				game.Press("playButton");
				Assert.True(game.RunUntil(() => game.SceneLoaded("Island")));
				Assert.False(game.SceneLoaded("AdvSceneCliffhanger"));
			}
		}
	}
}
