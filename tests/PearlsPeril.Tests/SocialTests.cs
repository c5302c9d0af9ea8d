using System.Collections.Generic;
using System.Linq;
using Alsanor.MinMVC;
using Facebook.Unity;
using Newtonsoft.Json.Linq;
using PearlsPeril.AdventureClubs;
using PearlsPeril.Config;
using PearlsPeril.GameState;
using PearlsPeril.GameStateServices;
using PearlsPeril.Shared;
using PearlsPeril.MultiFriendSelector;
using PearlsPeril.Tournament.Service;
using PearlsPeril.Tournament.Config;
using Xunit;

namespace PearlsPeril.Tests
{
	// One player's game, booted once through login (a second boot in one process does not reach login yet), signed in
	// to Facebook, with the social features on, a club costing 100 coins (its price is kept from the first read) and the club
	// services started as the bootstrap starts them.
	public sealed class SocialGame : System.IDisposable
	{
		public readonly GameRun Game = new GameRun();

		public SocialGame()
		{
			Game.Boot();
			Assert.True(Game.RunUntil(() => UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Button>().Any(b => b.name == "playButton")));
			Game.Press("playButton");
			Assert.True(Game.RunUntil(() => PPContext.Root.Get<IGameStateService>().GameData != null));
			var features = PPContext.Root.Get<IConfigService>().Get<FeaturesConfig>();
			PPContext.Root.Get<IConfigService>().Get<AdventureClubsConfig>().family_creation_cost = 100;
			features.AddRange(new[] { FeatureType.ADVENTURE_CLUBS, FeatureType.TOURNAMENT, FeatureType.COLLECTIONS }.Select(f => new FeatureConfigEntry { id = f.FeatureId, enabled = true }));
			FB.StandIn.SignIn(PPContext.Root.Get<IPlayerPrefsService>().Auth.userId, "Ann Lee", "token1", "[]");
			var setup = PPContext.Root.Get<FacebookService>().FacebookUserSetup();
			Assert.True(Game.RunUntil(() => setup.Completed));
			PPContext.Root.Get<AdventureClubsService>().Init();
			PPContext.Root.Get<AdventureClubsRequestService>().Init();
			Assert.True(Game.RunUntil(() => Game.Server.SocketOpens == 1));
		}

		public void Dispose()
		{
			Facebook.Unity.FB.StandIn.SignOut();
			Game.Dispose();
		}
	}

	public class SocialTests : IClassFixture<SocialGame>
	{
		readonly GameRun game;

		public SocialTests(SocialGame social)
		{
			game = social.Game;
		}

		static T Get<T>() => PPContext.Root.Get<T>();

		T Run<T>(System.Collections.IEnumerator routine)
		{
			var woo = Get<Alsanor.Coroutines.IWooroutineRunner>().StartWooroutine<T>(routine);
			Assert.True(game.RunUntil(() => woo.Completed));
			return woo.ReturnValue;
		}

		[Fact]
		public void CollectionItemsAskedOfFriendsArriveOnceOwnedAndADueDeliveryIsAddedAndSentToTheServer()
		{
			var model = Get<PearlsPeril.Collections.CollectionsModel>();
			var items = Get<PearlsPeril.Collections.CollectionsItemController>();
			items.StoreRequestedItem("shell");
			items.StoreRequestedItem("coral");
			Get<IGameStateService>().GameData.collection_inventory.items["shell"] = 1;
			items.ScheduleCollectionItemDelivery("pearl", "sea");
			items.ScheduleCollectionItemDelivery("coral", "sea");
			model.GetPendingDelivery().delivery_at -= 1;

			items.InitializeItems();
			Assert.Equal(new[] { true, false, true }, new[] { "shell", "coral", "pearl" }.Select(model.IsNewItem));
			Assert.Equal(new[] { "coral" }, Get<IPlayerPrefsService>().Data.collectionsInfo.requestedItems);
			Assert.Equal((false, 1), (model.HasPendingDelivery, Get<IGameStateService>().GameData.collection_inventory.items["pearl"]));
			Assert.True(game.RunUntil(() => (int?)game.Server.Player["collection_inventory"]["items"]["pearl"] == 1));
			Get<IPlayerPrefsService>().Save(data => data.collectionsInfo.requestedItems.Clear());
			model.ClearNewItems();
		}

		[Theory]
		[InlineData(100, 100, 100, 40, 5, 5)]
		[InlineData(10, 100, 100, 10, 20, 20)]
		[InlineData(3, 2, 1, 3, 2, 1)]
		public void FriendPickerSplitsFiftyEightyTenTenAndFillsShortfallsInTurn(int active, int inactive, int invitable, int activeShown, int inactiveShown, int invitableShown)
		{
			var calculator = new MFSQuantitiesCalculator().SetRatios(new Ratios(0.8f, 0.1f, 0.1f)).SetQuantities(active, inactive, invitable);
			calculator.Calculate(50);
			Assert.Equal(new[] { activeShown, inactiveShown, invitableShown }, new[] { calculator.ActivePlayers, calculator.InactivePlayers, calculator.InvitablePlayers });
		}
	}
}
