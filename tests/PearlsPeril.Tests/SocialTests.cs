using System.Collections.Generic;
using System.Linq;
using Alsanor.MinMVC;
using Facebook.Unity;
using Newtonsoft.Json.Linq;
using PearlsPeril.AdventureClubs;
using PearlsPeril.Config;
using PearlsPeril.GameStateServices;
using PearlsPeril.Shared;
using Xunit;

namespace PearlsPeril.Tests
{
	public class SocialTests
	{
		/// The game booted as far as a logged-in player with the given features on, the player signed in to Facebook.
		static GameRun LoggedIn(params FeatureType[] features)
		{
			var game = new GameRun();
			UnityEngine.Engine.Logged += (t, m) => System.IO.File.AppendAllText("/tmp/soc/log.txt", t + " " + m + "\n");
			game.Server.Logged += m => System.IO.File.AppendAllText("/tmp/soc/log.txt", m + "\n");
			game.Boot();
			Assert.True(game.RunUntil(() => UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Button>().Any(b => b.name == "playButton")));
			game.Press("playButton");
			Assert.True(game.RunUntil(() => Get<IGameStateService>().GameData != null));
			var featureConfig = Get<IConfigService>().Get<FeaturesConfig>();
			featureConfig.AddRange(features.Select(f => new FeatureConfigEntry { id = f.FeatureId, enabled = true }));
			FB.StandIn.SignIn("fb1", "Ann Lee", "token1", "[]");
			var setup = Get<FacebookService>().FacebookUserSetup();
			Assert.True(game.RunUntil(() => setup.Completed));
			return game;
		}

		static T Get<T>() => PPContext.Root.Get<T>();

		[Fact]
		public void ClubLiveUpdatesDropOtherClubsNoticesAndReconnectAfterANormalClose()
		{
			using (var game = LoggedIn(FeatureType.ADVENTURE_CLUBS))
			{
				var acks = new List<string>();
				game.Server.SocketReceived += acks.Add;
				game.Server.ClubRequests.Add(JObject.Parse("{ request_id: 'r1', club_id: 7, type: 'club_invite' }"));
				game.Server.ClubRequests.Add(JObject.Parse("{ request_id: 'r2', club_id: 7, type: 'club_invite' }"));
				Get<AdventureClubsService>().Init();
				var requests = Get<AdventureClubsRequestService>();
				requests.Init();
				Assert.True(game.RunUntil(() => game.Server.SocketOpens == 1));

				game.Server.Push("{ user: 'changed', notifications: { n1: { family_id: 7, type: 'family_new_challenge' } } }");
				Assert.True(game.RunUntil(() => acks.Count == 1));
				Assert.True(game.RunUntil(() => requests.AdventureClubRequests.Count == 1));
				Assert.Empty(requests.AdventureClubNotifications);
				Assert.Equal("n1", (string)JObject.Parse(acks[0])["request_ids"][0]);

				game.Server.CloseSockets();
				Assert.True(game.RunUntil(() => game.Server.SocketOpens == 2));
			}
		}
	}
}
