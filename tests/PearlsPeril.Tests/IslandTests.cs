using System.Linq;
using Alsanor.MinMVC;
using Newtonsoft.Json.Linq;
using PearlsPeril.GameState;
using PearlsPeril.GameStateServices;
using PearlsPeril.Island;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace PearlsPeril.Tests
{
	public class IslandTests
	{
		const string Items = """
		[
			{ "id": "1", "name": "bakery", "category": "buildings", "width": 2, "height": 2, "coins": 100, "sales_revenue": 40, "sellable": 1,
			  "complete_timer": 60000, "complete_cost": 20, "discount": 20,
			  "level": [ { "prestige": 10, "costs": [ { "1": 2 } ] }, { "prestige": 25, "costs": [ { "1": 3 } ] } ], "contract": { "coins": 30, "time": 60000 } },
			{ "id": "2", "name": "bench", "category": "decorations", "width": 1, "height": 1, "coins": 50, "sales_revenue": 20, "prestige": 5, "sellable": 1 },
			{ "id": "3", "name": "statue", "category": "decorations", "width": 1, "height": 1, "cash": 5, "prestige": 8, "sellable": 0 },
			{ "id": "25", "name": "town hall", "category": "buildings", "width": 2, "height": 2, "level": [ { "prestige": 1, "costs": [] } ] }
		]
		""";

		/// Boots the game with island items in the served config and logs a new player in on this device.
		static IContext LogIn(GameRun game)
		{
			game.Server.Config["definitions_iso_items"]["standard"] = JArray.Parse(Items);
			game.Server.Config["definitions_regions"]["standard"]["regions"] = JArray.Parse("""[ { "x": 1, "y": 0, "unlock": 0, "coins": 100, "materials": 0 }, { "x": 2, "y": 2, "unlock": 50, "coins": 100, "materials": 0 } ]""");
			game.Server.Config["definitions_materials"]["standard"] = JArray.Parse("""[ { "id": 1, "name": "wood", "rarity": "common", "cash": 2, "max": 99 } ]""");
			game.Boot();
			Assert.True(game.RunUntil(() => Object.FindObjectsOfType<Button>().Any(b => b.name == "playButton")));
			game.Press("playButton");
			Assert.True(game.RunUntil(() => game.SceneLoaded("AdvSceneCliffhanger") || game.SceneLoaded("Island")));
			return PPContext.Root;
		}

		/// Opens the home island on the logged-in game and waits until its iso scene is up.
		static IContext OpenIsland(GameRun game)
		{
			var context = LogIn(game);
			PPAdapters.SceneManager.LoadScene<IslandRoot>(false);
			Assert.True(game.RunUntil(() => game.SceneLoaded("IslandIso") && game.SceneLoaded("IslandUI")));
			if (!context.Has<global::Shared.Audio.AudioController>())
			{
				context.RegisterInstance(new GameObject("AudioController").AddComponent<global::Shared.Audio.AudioController>());
			}
			return context;
		}

		/// A saved item on both sides, put on the grid the way InitGridBehaviour does from the save.
		static IsoItem Saved(GameRun game, IContext context, int typeId, int x, int y, int level, int finishedAt = -1, int contractFinishedAt = -1)
		{
			var saved = new IsoItemSaveData { type_id = typeId, x = x, y = y, level = level, finished_at = finishedAt, contract_finished_at = contractFinishedAt };
			context.Get<IGameStateService>().GameData.iso_items.Add(saved);
			((JArray)game.Server.Player["iso_items"]).Add(JObject.FromObject(saved));
			return context.Get<IIsoItemFactory>().CreateIsoItemFromSave(saved);
		}

		static int Now => (int)System.DateTimeOffset.UtcNow.ToUnixTimeSeconds();

		static JToken ServerItem(GameRun game, int x, int y) => game.Server.Player["iso_items"].FirstOrDefault(i => (int)i["x"] == x && (int)i["y"] == y);

		[Fact]
		public void BoughtItemIsSavedOnBothSidesAndPaidInCoinsOrCash()
		{
			using (var game = new GameRun())
			{
				var context = OpenIsland(game);
				var config = context.Get<PearlsPeril.Config.IConfigService>().Get<IsoItemConfigDict>();
				Assert.Equal(new Price(Resource.Coins(50), Resource.Badges(0)).ToString(), config["2"].GetPrice().ToString());
				Assert.Equal(new Price(Resource.Cash(5), Resource.Badges(0)).ToString(), config["3"].GetPrice().ToString());

				var bench = context.Get<IIsoItemFactory>().CreateIsoItemPreview(config["2"], new IntVector2(6, 6));
				bench.Level = bench.MaxLevel;
				Assert.True(context.Get<IResourceManager>().Pay(bench.Config.GetPrice(), null, PearlsPeril.Tracking.TrackingSource.FROM_ISLAND, bench.Config));
				context.Get<IIsoItemManager>().Create(bench, bench.Prestige);
				context.Get<PearlsPeril.Backend.IIsoBackendService>().Create(bench);

				var data = context.Get<IGameStateService>().GameData;
				Assert.Equal(950, data.coins);
				Assert.Equal(5, data.prestige);
				Assert.Contains(data.iso_items, i => i.type_id == 2 && i.x == 6 && i.y == 6);
				Assert.True(game.RunUntil(() => ServerItem(game, 6, 6) != null));
				Assert.Equal(950, (int)game.Server.Player["coins"]);
			}
		}

		[Fact]
		public void UpgradeRunsOnTheCompleteTimerAndFinishesAtTheNextLevel()
		{
			using (var game = new GameRun())
			{
				var context = OpenIsland(game);
				var manager = context.Get<IIsoItemManager>();
				var bakery = Saved(game, context, 1, 4, 4, IsoItem.UNDER_CONSTRUCTION_LEVEL);
				var saved = context.Get<IGameStateService>().GameData.iso_items.Single();

				manager.StartUpgrade(bakery, false);
				Assert.InRange(saved.finished_at - Now, 59, 60);
				Assert.Equal(IsoItemState.UnderConstruction, IsoItemManager.CalcStateForItem(bakery, saved));
				Assert.True(game.RunUntil(() => (int)ServerItem(game, 4, 4)["finished_at"] > 0));

				saved.finished_at = Now - 1;
				Assert.Equal(IsoItemState.ConstructionComplete, IsoItemManager.CalcStateForItem(bakery, saved));
				bakery.Level = 0;
				manager.FinishUpgrade(bakery, null);
				context.Get<PearlsPeril.Backend.IIsoBackendService>().Finish(bakery, false, null, null);
				Assert.Equal(0, saved.level);
				Assert.Equal(-1, saved.finished_at);
				Assert.True(game.RunUntil(() => (int)ServerItem(game, 4, 4)["level"] == 0));

				bakery.Level = 0;
				saved.finished_at = Now + 30;
				Assert.Equal(IsoItemState.Upgrading, IsoItemManager.CalcStateForItem(bakery, saved));
			}
		}

		[Fact]
		public void SpeedUpCostsLessTheLessTimeIsLeft()
		{
			using (var game = new GameRun())
			{
				var bakery = LogIn(game).Get<PearlsPeril.Config.IConfigService>().Get<IsoItemConfigDict>()["1"];
				var cashByProgress = new[] { (0.0f, 20), (0.3f, 18), (0.6f, 14), (0.8f, 12), (0.95f, 5) };
				Assert.Equal(cashByProgress.Select(c => c.Item2), cashByProgress.Select(c => bakery.GetCompletionPrice(c.Item1).Resources.Single().Amount));
			}
		}

		[Fact]
		public void ContractFinishesOnItsTimeAndCollectingRestartsIt()
		{
			using (var game = new GameRun())
			{
				var context = OpenIsland(game);
				var setup = context.Get<PearlsPeril.Island.IsoItems.SetupContract>();
				var due = Saved(game, context, 1, 4, 4, 0, contractFinishedAt: Now - 5);
				var running = Saved(game, context, 1, 10, 4, 0, contractFinishedAt: Now + 100);
				var data = context.Get<IGameStateService>().GameData;
				setup.Execute(due, data.iso_items[0]);
				setup.Execute(running, data.iso_items[1]);
				Assert.True(due.IsContractFinished);
				Assert.False(running.IsContractFinished);
				Assert.True(context.Get<IIsoItemContractTimerService>().HasTimer(running));

				context.Get<IIsoItemManager>().FinishContract(due);
				context.Get<PearlsPeril.Backend.IIsoBackendService>().FinishContract(due);
				Assert.InRange(data.iso_items[0].contract_finished_at - Now, 59, 60);
				Assert.True(game.RunUntil(() => (int)ServerItem(game, 4, 4)["contract_finished_at"] > Now));
			}
		}

		[Fact]
		public void SellingRefundsTheSalesRevenueAndTakesThePrestige()
		{
			using (var game = new GameRun())
			{
				var context = OpenIsland(game);
				var data = context.Get<IGameStateService>().GameData;
				var bench = Saved(game, context, 2, 3, 3, 0);
				data.prestige = 5;
				game.Server.Player["prestige"] = 5;

				context.Get<IIsoItemManager>().Delete(bench);
				Assert.Equal(1020, data.coins);
				Assert.Equal(0, data.prestige);
				Assert.Empty(data.iso_items);
				Assert.Null(context.Get<IGridMapService>().GetItemAt(3, 3));
				Assert.True(game.RunUntil(() => ServerItem(game, 3, 3) == null));
				Assert.Equal(1020, (int)game.Server.Player["coins"]);
			}
		}

		[Fact]
		public void StoredItemKeepsItsPrestigeAndIsPlacedBackFromTheInventory()
		{
			using (var game = new GameRun())
			{
				var context = OpenIsland(game);
				var manager = context.Get<IIsoItemManager>();
				var data = context.Get<IGameStateService>().GameData;
				manager.UnlockIsoItemInventory();
				var bench = Saved(game, context, 2, 3, 3, 0);
				data.prestige = 5;

				manager.AddToInventory(bench);
				Assert.Empty(data.iso_items);
				Assert.Equal(2, data.iso_item_inventory.items.Single().type_id);
				Assert.Equal(5, data.prestige);
				Assert.True(game.RunUntil(() => game.Server.Player["iso_item_inventory"]["items"].Any()));

				bench.GridPosition = new IntVector2(8, 8);
				manager.PlaceFromInventory(bench, 0);
				Assert.Empty(data.iso_item_inventory.items);
				Assert.Contains(data.iso_items, i => i.type_id == 2 && i.x == 8 && i.y == 8);
				Assert.Equal(5, data.prestige);
				Assert.True(game.RunUntil(() => ServerItem(game, 8, 8) != null));
			}
		}

		[Fact]
		public void RewardedItemWaitsInItsInventoryUntilPlaced()
		{
			using (var game = new GameRun())
			{
				var context = OpenIsland(game);
				var data = context.Get<IGameStateService>().GameData;
				context.Get<PearlsPeril.Island.Inventory.IRewardablesInventory>().Add("2", true);
				Assert.Equal(1, data.rewardable_iso_inventory.items["2"]);
				Assert.True(game.RunUntil(() => (int?)game.Server.Player["rewardable_iso_inventory"]["items"]["2"] == 1));

				var bench = context.Get<IIsoItemFactory>().CreateIsoItemPreview(context.Get<PearlsPeril.Config.IConfigService>().Get<IsoItemConfigDict>()["2"], new IntVector2(7, 7));
				bench.Level = bench.MaxLevel;
				context.Get<IIsoItemManager>().PlaceFromRewardableInventory(bench);
				Assert.False(data.rewardable_iso_inventory.items.ContainsKey("2"));
				Assert.Contains(data.iso_items, i => i.type_id == 2 && i.x == 7 && i.y == 7);
				Assert.Equal(5, data.prestige);
				Assert.True(game.RunUntil(() => ServerItem(game, 7, 7) != null));
				Assert.Equal(5, (int)game.Server.Player["prestige"]);
			}
		}

		[Fact]
		public void NextSlotCostsTheRequirementAtThePurchasedCount()
		{
			using (var game = new GameRun())
			{
				game.Server.Config["iso_item_inventory"]["standard"]["requirements"] = JArray.Parse("""[ { "unlock_badges": 0 }, { "unlock_badges": 100 }, { "unlock_badges": 200 } ]""");
				var context = LogIn(game);
				var data = context.Get<IGameStateService>().GameData;
				var manager = context.Get<IIsoItemManager>();
				data.badges = 150;
				foreach (var (purchased, canAdd, badgesLeft) in new[] { (1, true, -50), (2, false, 50), (3, false, 0) })
				{
					data.iso_item_inventory.purchased = purchased;
					Assert.Equal(badgesLeft, manager.BadgesLeftToUnlockNextSlot);
					Assert.Equal(canAdd, manager.CanAddIsoItemSlot);
				}
			}
		}

		[Fact]
		public void RegionsAreFiveTilesAndSelectableOnlyNextToAnUnlockedOne()
		{
			using (var game = new GameRun())
			{
				var context = LogIn(game);
				var regions = (RegionManager)context.Get<IRegionManager>();
				Assert.Equal(new IntVector2(1, 2), regions.GridPositionToRegion(new IntVector2(12, 7)));
				Assert.Equal(new IntVector2(10, 5), regions.RegionToGridPosition(new IntVector2(1, 2)));
				Assert.True(regions.IsRegionSelectable(0, 1));
				Assert.True(regions.IsRegionSelectable(1, 0));
				Assert.False(regions.IsRegionSelectable(1, 1));
				Assert.False(regions.IsRegionSelectable(0, 0) && regions.IsRegionSelectable(2, 2));
			}
		}

		[Fact]
		public void UnlockingARegionPaysItsPriceAndOpensItOnBothSides()
		{
			using (var game = new GameRun())
			{
				var context = OpenIsland(game);
				var regions = context.Get<IRegionManager>();
				var region = new IntVector2(0, 1);
				Assert.True(regions.CanUnlockRegion(region));
				Assert.False(regions.CanUnlockRegion(new IntVector2(2, 2)));
				var cloud = context.Get<IIsoItemFactory>().CreateIsoItemCloud(regions.RegionToGridPosition(region));
				Assert.True(regions.IsUnlockableForUser(cloud));

				Assert.True(context.Get<IResourceManager>().Pay(regions.GetUnlockPrice(region), null, PearlsPeril.Tracking.TrackingSource.FROM_ISLAND, null));
				context.Get<PearlsPeril.Island.Regions.UnlockRegion>().Execute(region);
				var data = context.Get<IGameStateService>().GameData;
				Assert.Equal(1, data.regions[0][1]);
				Assert.Equal(900, data.coins);
				Assert.Null(context.Get<IGridMapService>().GetItemAt(5, 0, IsoCategory.CategoryNameToInt("clouds")));
				Assert.True(game.RunUntil(() => (int)game.Server.Player["regions"][0][1] == 1));
				Assert.Equal(900, (int)game.Server.Player["coins"]);
			}
		}

		[Fact]
		public void ZoomStaysBetweenNearAndFar()
		{
			using (var game = new GameRun())
			{
				var zoom = LogIn(game).Get<ZoomModel>();
				float dispatched = -1;
				zoom.OnZoom.AddListener(value => dispatched = value);
				zoom.ZoomBy(-2f);
				Assert.Equal(1f, dispatched);
				zoom.ZoomTo(-0.5f);
				Assert.Equal(0f, zoom.CurrentZoom);
			}
		}
	}
}
