/*
 * Drives the booted game through its social features (adventure clubs with their team quest, chat,
 * inbox and invites; the tournament with its rounds, leaderboard and ticket shop; the collections
 * album; the friend picker; an interstitial fly-in) and checks both the device's models and the
 * JSON the server keeps. SocialIslandGame is an xUnit class fixture, so one booted, signed-in game
 * on the home island serves every test of SocialJobsTests. Before booting, it edits the served
 * config and player and registers builders that add what the island's scene files hold. The test
 * class's constructor runs again for each test and registers builders for the screens the tests
 * open, and Fill, Prefab and Screen fill those screens' serialized fields by reflection. Each test
 * sets up device and server state, presses buttons or invokes signals, waits with RunUntil and
 * asserts; most end by going back to the island and undoing the state they changed, so the next
 * test starts from there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Alsanor.MinMVC;
using Newtonsoft.Json.Linq;
using PearlsPeril.AdventureClubs;
using PearlsPeril.AdventureClubs.TLQ;
using PearlsPeril.Backend;
using PearlsPeril.GameState;
using PearlsPeril.GameStateServices;
using PearlsPeril.Shared;
using UnityEngine;
using Xunit;

namespace PearlsPeril.Tests
{
	// One Facebook player's game as it starts: the served config has the social features on, the
	// player has played the first scene, so the Facebook login on the login screen goes straight to the home island, where
	// the bootstrap has started the club services and their socket. Friend 200 plays too.
	public sealed class SocialIslandGame : IDisposable
	{
		/// <summary>
		/// The friend entry handed to the Facebook sign-in, wrapped in a one-element JSON array;
		/// its id 200 matches the friend the constructor adds on the server and the user the tests
		/// later look for in pickers, leaderboards and member lists.
		/// </summary>
		const string Friend = "{ id: '200', name: 'Bo Li', first_name: 'Bo', picture: { data: { url: 'http://pic/200', is_silhouette: false } } }";

		/// <summary>
		/// The running game and its server, shared by every test through the fixture; tests reach
		/// it as social.Game.
		/// </summary>
		public readonly GameRun Game = new GameRun();

		// The host's scene content, which goes back as it was once these tests have handed in theirs.
		readonly Dictionary<string, Action<Transform>> sceneContent = new Dictionary<string, Action<Transform>>(UnityEngine.SceneManagement.SceneManager.SceneContent);

		/// <summary>
		/// All config, player and scene-content changes come before Game.Boot, so the booted game
		/// starts from them; after booting, the constructor only signs in and waits.
		/// </summary>
		public SocialIslandGame()
		{
			// The served feature list lives under features.standard; each of the four features is
			// appended as an enabled entry keyed by its FeatureId.
			var features = (JArray)Game.Server.Config["features"]["standard"];
			foreach (var feature in new[] { FeatureType.ADVENTURE_CLUBS, FeatureType.TOURNAMENT, FeatureType.COLLECTIONS, FeatureType.ELLARIX })
				features.Add(new JObject { ["id"] = feature.FeatureId, ["enabled"] = true });
			// The album's first set, a collection of a shell, a coral and a pearl; its mastery earns the bench.
			Game.Server.Config["collections"]["standard"]["rewards"] = JArray.Parse("[ { mastery: 3, iso_item: 2 } ]");
			// The reef collection needs one shell, one coral and one pearl and pays 100 coins. The
			// mastery reward at 3 grants iso item 2, which is why the claim test expects coins +
			// 100 and one more item "2" in rewardable_iso_inventory after the third completion.
			Game.Server.Config["collections"]["standard"]["sets"] = JArray.Parse("[ { id: 'sea', theme: 'sea', min_mastery: 0, collections: [ { id: 'reef', mastery: 0, rewards: { coins: 100 }, collection_items: [ { id: 'shell', type: 'normal', quantity: 1 }, { id: 'coral', type: 'normal', quantity: 1 }, { id: 'pearl', type: 'normal', quantity: 1 } ] } ] } ]");
			// Index 0 of the player's scene list is the first scene; setting its mastery to 1
			// marks it played.
			Game.Server.Player["scenes"][0]["mastery"] = 1;
			// The scene config holds the first three chapters, which the tests have the player play.
			Game.Server.Config["definitions_scenes"]["standard"]["scenes"] = JArray.FromObject(Enumerable.Range(0, 18).Select(i => new { id = SceneService.GetSceneId(i / 6 + 1, i % 6 + 1), unlock = 0, clues = new[] { 1, 2, 3 }, mastery = new[] { 1, 2, 3 } }));
			// Friend 200 exists on the server with 3 badges; tests that need his tournament or
			// club membership add those fields and remove them again.
			Game.Server.Friends["200"] = new JObject { ["badges"] = 3 };
			// What the island's scene files hold: the iso items' prefabs sort their sprites in a group, the info bubble is a
			// button of the HUD's canvas, the friends bar's table scrolls its content and its cell, laid out in the bar, has a send
			// energy button; the island holds the collections feature's button, whose tooltip prefab is a button with its icon.
			var content = UnityEngine.SceneManagement.SceneManager.SceneContent;
			// Each builder receives the loaded scene's root transform and adds the components the
			// real scene file would hold; GetComponentsInChildren(true) also reaches inactive iso
			// item prefabs.
			content["IslandIso"] = root =>
			{
				foreach (var prefab in root.GetComponentsInChildren<PearlsPeril.Island.IsoItems.IsoItemView>(true))
					prefab.gameObject.AddComponent<UnityEngine.Rendering.SortingGroup>();
				// SceneFiles.Child looks up or makes the named child; the collections button gets
				// the feature tag and the iso button component the collections feature expects.
				var collections = SceneFiles.Child(root, "collectionsButton");
				collections.tag = "feature - iso - collections";
				collections.AddComponent<PearlsPeril.Shared.Iso.FeatureIsoButton>();
				// The tooltip template sits under a "prefabs" child of the iso root, not under the
				// button itself.
				var tooltip = SceneFiles.Child(SceneFiles.Child(root, "prefabs").transform, "tooltipPrefab");
				// Deactivating the template's holder keeps the template from showing on the
				// island; only copies made from it are meant to be seen.
				tooltip.transform.parent.gameObject.SetActive(false);
				tooltip.AddComponent<UnityEngine.UI.Button>();
				SceneFiles.Child(tooltip.transform, "Icon").AddComponent<UnityEngine.UI.Image>();
				// The tooltipPrefab field is non-public, so reflection sets it on the
				// CollectionsIsoTooltipConfig added to the button. The config is added before
				// FeatureIsoTooltip, so the tooltip component finds it on the same object.
				typeof(PearlsPeril.Shared.Iso.FeatureIsoTooltipConfig).GetField("tooltipPrefab", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(collections.AddComponent<PearlsPeril.Collections.CollectionsIsoTooltipConfig>(), tooltip);
				collections.AddComponent<PearlsPeril.Shared.Iso.FeatureIsoTooltip>();
			};
			// The info bubble prefab needs a RectTransform and a Button to act as a clickable HUD
			// element.
			content["IslandIsoUI"] = root =>
			{
				// Looks the controller up among inactive children as well, since the HUD may still
				// be hidden when its scene loads.
				var bubble = root.GetComponentInChildren<PearlsPeril.Island.IslandIsoUIController>(true).PrefabInfoBubble.gameObject;
				bubble.AddComponent<RectTransform>();
				bubble.AddComponent<UnityEngine.UI.Button>();
			};
			// Gives every table view on the HUD its scrolling parts and makes the friends bar's
			// row prefab a layout-able cell with a working send energy button.
			content["IslandUI"] = root =>
			{
				// Passing true includes inactive tables, such as a hidden friends panel's table.
				foreach (var table in root.GetComponentsInChildren<Alsanor.UI.TableView>(true))
					SceneFiles.Scrolling(table);
				// The row template is reached through the HUD root's view and friends panel fields
				// rather than searched for, since it is a prefab reference.
				var cell = root.GetComponent<PearlsPeril.Island.IslandUIRoot>().islandUIView.panelFriends.islandFriendItemPrefab;
				cell.gameObject.AddComponent<RectTransform>();
				// SceneFiles.Fill fills the new SendEnergyButton's fields one level deep.
				SceneFiles.Fill(cell.sendEnergyBtn.gameObject.AddComponent<PearlsPeril.Shared.SendEnergyButton>(), 1);
			};
			// Boot starts the game with everything set above.
			Game.Boot();
			// Waits until the login screen shows a button named facebookButton, which means login
			// is ready for input.
			Assert.True(Game.RunUntil(() => UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Button>().Any(b => b.name == "facebookButton")));
			// Signs in as user 100 with a token and a one-friend list before the press, so the
			// login the press starts completes at once.
			Facebook.Unity.FB.StandIn.SignIn("100", "Ann Lee", "token1", "[" + Friend + "]");
			// Presses the button by its object name.
			Game.Press("facebookButton");
			PearlsPeril.Island.IslandRoot island = null;
			// The assignment inside the predicate keeps the found IslandRoot, and the wait holds
			// until its onFinishedLoading signal has fired, not just until it exists.
			Assert.True(Game.RunUntil(() => (island = UnityEngine.Object.FindObjectOfType<PearlsPeril.Island.IslandRoot>()) != null && island.onFinishedLoading.WasDispatched));
			// Exactly one socket has opened; the push test later counts opens from this value to
			// detect a reconnect.
			Assert.True(Game.RunUntil(() => Game.Server.SocketOpens == 1));
		}

		/// <summary>
		/// Runs once after all tests of the class, since the fixture is created once for them.
		/// </summary>
		public void Dispose()
		{
			Facebook.Unity.FB.StandIn.SignOut();
			// The snapshot field was initialised before the constructor body added its builders,
			// so clearing and copying it back removes every builder the fixture and the tests
			// registered and restores the host's.
			UnityEngine.SceneManagement.SceneManager.SceneContent.Clear();
			foreach (var content in sceneContent)
				UnityEngine.SceneManagement.SceneManager.SceneContent[content.Key] = content.Value;
			// The game is disposed last, after sign-out and the scene content are restored.
			Game.Dispose();
		}
	}

	/// <summary>
	/// xUnit makes a new instance for each test, so the constructor re-registers its builders
	/// before every test, overwriting by scene name, while the fixture's game stays the same.
	/// </summary>
	public class SocialJobsTests : IClassFixture<SocialIslandGame>
	{
		/// <summary>
		/// The fixture's game, reached by each test through this field.
		/// </summary>
		readonly GameRun game;

		/// <summary>
		/// Registers the plain scenes' builder (fill the root's first MonoBehaviour at depth 0) and
		/// builders for the tournament, album, rewards and tutorial overlays.
		/// </summary>
		public SocialJobsTests(SocialIslandGame social)
		{
			// Only a reference to the shared game; the fixture owns and disposes it.
			game = social.Game;
			// What these scenes' files hold under their roots.
			foreach (string scene in PlainScenes)
				UnityEngine.SceneManagement.SceneManager.SceneContent[scene] = root => Fill(root.GetComponents<MonoBehaviour>().First(), 0);
			// The tournament screen's builder: the root's fields are filled first, then every snap
			// strip and table gets its scrolling parts, then the fields Fill cannot guess are
			// wired by name.
			UnityEngine.SceneManagement.SceneManager.SceneContent["TournamentUI"] = root =>
			{
				var tournament = root.GetComponent<PearlsPeril.Tournament.TournamentUIRoot>();
				Fill(tournament, 0);
				// Includes inactive children and picks both snapping strips and table views for
				// SceneFiles.Scrolling.
				foreach (var scrolled in root.GetComponentsInChildren<Component>(true).Where(c => c is HorizontalScrollRectSnap || c is Alsanor.UI.TableView))
					SceneFiles.Scrolling(scrolled);
				// The round rewards' plaques snap in the milestones strip, whose content holds them.
				var snap = (HorizontalScrollRectSnap)Field(tournament, "horizontalScrollSnap");
				// The milestones strip snaps over its scroll view's content, which is also where
				// the plaques are placed.
				snap.scrollablePanel = snap.GetComponent<UnityEngine.UI.ScrollRect>().content;
				// The milestones container is the same object as the strip's content, so plaques
				// made from the prefab become snap items of the strip.
				Set(tournament, "milestonesContainer", snap.scrollablePanel.gameObject);
				Set(tournament, "milestonePrefab", PlaquePrefab());
				// Fills the leaderboard panel's scroll rect and cell prefab.
				Leaderboard((PearlsPeril.Tournament.TournamentLeaderboardPanel)Field(tournament, "leaderboard"));
				// The play button gets a LayoutElement so layout code can size it.
				var play = (UnityEngine.UI.Button)Field(tournament, "playSceneButton");
				play.gameObject.AddComponent<UnityEngine.UI.LayoutElement>();
				// The tutorial's play button is the screen's own play button, so pressing
				// playSceneButton in the tutorial test both starts a round and completes the
				// tutorial.
				Set(tournament.TournamentTutorial, "playButton", play);
				((GameObject)Field(tournament.TournamentTutorial, "darkLayer")).AddComponent<UnityEngine.UI.Button>();
				// The ticket button is a child named ticketsButton with a BuyTicketsButton filled
				// one level deep; the ticket shop test clicks its inner button.
				SceneFiles.Fill(SceneFiles.Child(root, "ticketsButton").AddComponent<PearlsPeril.Tournament.BuyTicketsButton>(), 1);
			};
			// The album's builder: after the root is filled, the set browser's strip, its tab
			// prefab and the collection and item prefabs are wired.
			UnityEngine.SceneManagement.SceneManager.SceneContent["CollectionsUI"] = root =>
			{
				var album = root.GetComponent<PearlsPeril.Collections.CollectionsUIRoot>();
				Fill(album, 0);
				// The set browser's tabs, buttons made from the tab prefab, snap in its strip, whose content holds them.
				var browser = Field(album, "browser");
				// The browser's snapper is its own field, reached through the browser object that
				// Field returned.
				var snap = (HorizontalScrollRectSnap)Field(browser, "browserSnapper");
				SceneFiles.Scrolling(snap);
				// The tabs snap over the scroll view's content, which is also set as the browser's
				// content holder so new tabs land in the strip.
				snap.scrollablePanel = snap.GetComponent<UnityEngine.UI.ScrollRect>().content;
				Set(browser, "setBrowserContent", snap.scrollablePanel.gameObject);
				// Each set tab is made from a prefab with a SetBrowserItemView and a Button.
				var tab = Prefab<PearlsPeril.Collections.SetBrowserItemView>();
				tab.gameObject.AddComponent<UnityEngine.UI.Button>();
				Set(browser, "setBrowserItemPrefab", tab.gameObject);
				// A set's collections are made from the collection prefab, whose items are buttons made from the item prefab.
				var collection = Prefab<PearlsPeril.Collections.CollectionView>();
				// The collection prefab carries its claim animation controller, filled at depth 0
				// so its own fields get objects.
				Fill(collection.gameObject.AddComponent<PearlsPeril.Collections.CollectionsClaimAnimationController>(), 0);
				Set(collection, "collectionItemPrefab", Prefab<PearlsPeril.Collections.CollectionItemView>().gameObject);
				// The set view makes its collections from this prefab, which in turn makes its
				// items from the item prefab.
				Set(Field(album, "collectionsSetView"), "collectionPrefab", collection.gameObject);
			};
			// The tournament results screen's builder: three reward slots and a scrolling
			// leaderboard.
			UnityEngine.SceneManagement.SceneManager.SceneContent["TournamentRewardsUI"] = root =>
			{
				var results = root.GetComponent<PearlsPeril.Tournament.TournamentRewardsUIRoot>();
				Fill(results, 0);
				// Each slot name is both a child object's name and a field of the rewards root.
				foreach (string slot in new[] { "cashReward", "energyReward", "ticketReward" })
				{
					var reward = SceneFiles.Child(root, slot);
					// A TournamentRewardUiComponent pairs the slot's object with a TextMeshProUGUI
					// amount; the ship test reads cashReward's amount and whether the ticket slot
					// is shown.
					Set(results, slot, new PearlsPeril.Tournament.TournamentRewardUiComponent { gameObject = reward, amount = reward.AddComponent<TMPro.TextMeshProUGUI>() });
				}
				// The results screen has its own leaderboard panel, which gets the same scroll
				// rect and cell prefab as the tournament screen's.
				var leaderboard = (PearlsPeril.Tournament.TournamentLeaderboardPanel)Field(results, "leaderboardPanel");
				SceneFiles.Scrolling(leaderboard.tableView);
				Leaderboard(leaderboard);
			};
			// The full tutorial overlay's builder: a canvas holding the collections button and the
			// bubble layout, and an arrow manager on the root.
			UnityEngine.SceneManagement.SceneManager.SceneContent["TutorialOverlay"] = root =>
			{
				var overlay = root.GetComponent<TutorialOverlayRoot>();
				// The canvas gets a RectTransform before the Canvas is added and is parented
				// without keeping world position (false).
				var canvas = new GameObject("canvas", typeof(RectTransform)).AddComponent<Canvas>();
				canvas.transform.SetParent(root, false);
				Set(overlay, "canvas", canvas);
				// The collections tutorial test picks an overlay button whose name begins with
				// "collectionsButton(", not this object, which is named exactly
				// "collectionsButton".
				var button = new GameObject("collectionsButton", typeof(RectTransform));
				button.transform.SetParent(canvas.transform, false);
				button.AddComponent<UnityEngine.UI.Button>();
				// The overlay's public collectionsButton field is set directly; the other overlay
				// fields are non-public and go through Set.
				overlay.collectionsButton = button;
				var bubble = new GameObject("bubbleLayout", typeof(RectTransform));
				bubble.transform.SetParent(canvas.transform, false);
				// The bubble layout's type is read from the non-public field, so the component
				// added is exactly the field's type.
				var field = typeof(TutorialOverlayRoot).GetField("bubbleLayout", BindingFlags.Instance | BindingFlags.NonPublic);
				// The component is added on the bubble object under the canvas and filled one
				// level deep before being stored.
				var bubbleLayout = bubble.AddComponent(field.FieldType);
				Fill(bubbleLayout, 1);
				field.SetValue(overlay, bubbleLayout);
				// The arrow manager is set before Fill(overlay, 0), so Fill sees the field as set
				// and leaves it alone; it sits on the root, not in a child, so Fill does not
				// recurse into it and it is filled separately at depth 1.
				var arrows = root.gameObject.AddComponent<PearlsPeril.Tutorial.ArrowManager>();
				Set(overlay, "arrowManager", arrows);
				// Fill recurses into the canvas, a direct child set in a field, while the bubble
				// layout, parented under the canvas rather than the root, is left as it is.
				Fill(overlay, 0);
				Fill(arrows, 1);
			};
			// The simple overlay is filled first; its FeatureButton then gets a Button, whose
			// onClick the unlock and tournament tutorial tests invoke after comparing its position
			// with the building's.
			UnityEngine.SceneManagement.SceneManager.SceneContent["SimpleTutorialOverlay"] = root =>
			{
				var overlay = root.GetComponent<PearlsPeril.Tutorial.SimpleTutorialOverlayRoot>();
				Fill(overlay, 0);
				// FeatureButton is a GameObject field, so Fill has already given it an object;
				// only the Button is added here.
				overlay.FeatureButton.AddComponent<UnityEngine.UI.Button>();
			};
		}

		/// <summary>
		/// The collections album reconciles, on opening, the items friends sent against this
		/// device's request list and takes in the due delivery, on the device and on the server.
		/// </summary>
		[Fact]
		public void OpeningTheAlbumTakesInTheItemsFriendsSentOfThoseAskedForAndTheDueDeliveryAndSendsItToTheServer()
		{
			// Three chapters played so the collections feature is open for the player.
			PlayChapters(3);
			var model = Get<PearlsPeril.Collections.CollectionsModel>();
			var items = Get<PearlsPeril.Collections.CollectionsItemController>();
			// Earlier the player asked friends for a shell and a coral, as this device keeps, of which a friend sent the shell
			// (the coral, collected before, is at none since its collection was claimed), and had a pearl and a coral
			// delivered, of which one delivery, the pearl's, is due.
			Get<IPlayerPrefsService>().Save(data => data.collectionsInfo.requestedItems.AddRange(new[] { "shell", "coral" }));
			Get<IGameStateService>().GameData.collection_inventory.items["shell"] = 1;
			Get<IGameStateService>().GameData.collection_inventory.items["coral"] = 0;
			// Two deliveries are scheduled; only one of them is the pending delivery the model
			// reports.
			items.ScheduleCollectionItemDelivery("pearl", "sea");
			items.ScheduleCollectionItemDelivery("coral", "sea");
			// Moves the pending delivery's time one second earlier, the step the test takes to
			// make it due by the time the album opens.
			model.GetPendingDelivery().delivery_at -= 1;
			// Waits for the island to be up before the album button is pressed.
			Island();

			game.Press("collectionsButton");
			var album = Shown<PearlsPeril.Collections.CollectionsUIRoot>();
			// Its set shows the shell and the pearl as new.
			PearlsPeril.Collections.CollectionItemView[] shown = null;
			// Waits until the set view has laid out all three reef items.
			Assert.True(game.RunUntil(() => (shown = album.GetComponentsInChildren<PearlsPeril.Collections.CollectionItemView>()).Length == 3));
			// Items come in the config's order shell, coral, pearl: the shell arrived from a
			// friend and the pearl from the delivery, while the coral, at count 0, shows no new
			// marker.
			Assert.Equal(new[] { true, false, true }, shown.Select(item => ((GameObject)Field(item, "newMarker")).activeSelf));
			// The shell, now received, leaves the request list; the coral stays requested.
			Assert.Equal(new[] { "coral" }, Get<IPlayerPrefsService>().Data.collectionsInfo.requestedItems);
			// The delivery is used up and the pearl's device count is 1.
			Assert.Equal((false, 1), (model.HasPendingDelivery, Get<IGameStateService>().GameData.collection_inventory.items["pearl"]));
			// The server's inventory gets the pearl too, some frames later, hence the wait.
			Assert.True(game.RunUntil(() => (int?)game.Server.Player["collection_inventory"]["items"]["pearl"] == 1));
			// Closing through the album's back signal returns to the island, and the test waits
			// for the HUD to take input before cleaning up.
			album.onBackButtonSignal.Dispatch();
			HudTakesInput();
			// Clears the request list and the new-item markers so later album tests start without
			// them.
			Get<IPlayerPrefsService>().Save(data => data.collectionsInfo.requestedItems.Clear());
			model.ClearNewItems();
		}

		/// <summary>
		/// A watched ad pays for a free tournament round: one ad transaction is recorded, no ticket
		/// is taken and the tournament screen stays blocked while the round loads.
		/// </summary>
		[Fact]
		public void TheTournamentsWatchedAdStartsAFreeRoundWithTheScreenBlockedWhileItLoads()
		{
			ServeTournament();
			// Registers the round's scenes so the round can actually load.
			HandInTournamentRound();
			PlayChapters(3);
			var gameData = Get<IGameStateService>().GameData;
			// The device flags are saved and restored at the end, since marking the tutorial
			// completed changes them.
			int flags = gameData.flags;
			gameData.MarkTournamentTutorialCompleted();
			// Done on the server too, whose first round would grant the tutorial's tickets instead of taking one.
			int serverFlags = (int)game.Server.Player["flags"];
			// Bit 1 of the server's flags is the one the tournament tutorial test reads back as
			// done, so setting it keeps the server from treating this round as the tutorial's.
			game.Server.Player["flags"] = serverFlags | 1;
			// The player is in the tournament ads test, video ads are on and the server offers one ad a day for a free round.
			var config = Get<PearlsPeril.Config.IConfigService>();
			// Video ads are switched on in the loaded config itself, not on the server, and the
			// entry is removed again at the end.
			var videoAds = new PearlsPeril.Config.FeatureConfigEntry { id = FeatureType.VIDEO_ADS.FeatureId, enabled = true };
			config.Get<PearlsPeril.Config.FeaturesConfig>().Add(videoAds);
			config.Get<PearlsPeril.Config.VideoAdsRewardsConfig>().maxTournamentVideos = 1;
			// Both the A/B group and the player's tournament_video_ads flag are set, and both are
			// reset at the end.
			gameData.ab_tests["tournament_ads"] = "on";
			gameData.tournament_video_ads = true;
			// Ticket count and ad transaction count before the ad, to compare against afterwards.
			int tickets = Get<IResourceManager>().Tickets, watched = gameData.tournament_ad_transactions.Count;
			// IslandBuilding first arrives on the island, then the ship's iso button is clicked
			// through its featureIsoButton field.
			Click((Component)Field(IslandBuilding<PearlsPeril.Tournament.Iso.TournamentIsoButton>(), "featureIsoButton"));
			var screen = Shown<PearlsPeril.Tournament.TournamentUIRoot>();
			var watch = (UnityEngine.UI.Button)Field(screen, "watchAdButton");
			// The watch ad button must be both shown and enabled before it is pressed.
			Assert.True(watch.gameObject.activeSelf && watch.interactable);

			// The ad plays to its end and the round it pays for starts loading, the screen still blocked.
			FyberPlugin.Fyber.StandIn.FillNextRequest();
			// The ad request queued just before this call is filled, so the ad runs to its end.
			watch.onClick.Invoke();
			// One more ad transaction means the ad was counted as watched.
			Assert.True(game.RunUntil(() => gameData.tournament_ad_transactions.Count == watched + 1));
			// The blocking panel is still up while the round loads.
			Assert.True(((GameObject)Field(screen, "blockingPanel")).activeSelf);
			var sceneManager = Get<Alsanor.UnityFramework.ISceneManager>();
			PearlsPeril.HOScene.TapToStartPopupRoot tapToStart = null;
			// The round is loaded once its tap-to-start popup exists in the scene manager and is
			// active.
			Assert.True(game.RunUntil(() => (tapToStart = sceneManager.Get<PearlsPeril.HOScene.TapToStartPopupRoot>()) != null && tapToStart.gameObject.activeSelf));
			// A free round leaves the ticket count as it was.
			Assert.Equal(tickets, Get<IResourceManager>().Tickets);

			// Starts the round, pauses it and quits, the quickest way back to the tournament
			// screen.
			Click(((GameObject)Field(tapToStart, "standardPanel")).GetComponent<UnityEngine.UI.Button>());
			Click(sceneManager.Get<PearlsPeril.Tournament.Game.TournamentHOSceneUIRoot>().pauseButton);
			Click((Component)Field(Shown<PearlsPeril.HOScene.HOScenePauseUIRoot>(), "quitButton"));
			// Waits for the round's game scene to unload before the tournament screen is looked up
			// again.
			Assert.True(game.RunUntil(() => !game.SceneLoaded("TournamentHOSceneGame")));
			// Shown waits for the tournament screen to come back, then its back button returns to
			// the island.
			BackToIsland(Shown<PearlsPeril.Tournament.TournamentUIRoot>());
			HudTakesInput();
			// Undoes every config, A/B and flag change this test made, on the device and on the
			// server.
			config.Get<PearlsPeril.Config.FeaturesConfig>().Remove(videoAds);
			gameData.ab_tests.Remove("tournament_ads");
			gameData.tournament_video_ads = false;
			gameData.flags = flags;
			game.Server.Player["flags"] = serverFlags;
		}

		/// <summary>
		/// A full reef claimed on its third completion grants its 100 coins and the mastery bench,
		/// and the server keeps the new completion count and the spent items.
		/// </summary>
		[Fact]
		public void ClaimingAFullCollectionAndTheMasteryItsThirdCompletionReachesIsKeptOnTheServer()
		{
			PlayChapters(3);
			// The player holds the reef's shell, coral and pearl and has completed it twice, on the device as on the server.
			var inventory = Get<IGameStateService>().GameData.collection_inventory;
			var kept = game.Server.Player["collection_inventory"];
			// Each JSON assignment yields the token assigned, so casting it to int stores the same
			// 1 on the device.
			foreach (string item in new[] { "shell", "coral", "pearl" })
				inventory.items[item] = (int)(kept["items"][item] = 1);
			// Two earlier completions, so this claim is the third, matching the mastery reward at
			// 3.
			inventory.completions["reef"] = (int)(kept["completions"]["reef"] = 2);
			// A player without any item "2" yet has no entry, so the nullable read falls back to
			// 0.
			int coins = (int)game.Server.Player["coins"], benches = (int?)game.Server.Player["rewardable_iso_inventory"]["items"]["2"] ?? 0;
			Island();
			game.Press("collectionsButton");
			var album = Shown<PearlsPeril.Collections.CollectionsUIRoot>();
			PearlsPeril.Collections.CollectionView card = null;
			// Waits until the collection card exists and its claim button is shown, meaning all
			// three items are counted.
			Assert.True(game.RunUntil(() => (card = album.GetComponentInChildren<PearlsPeril.Collections.CollectionView>()) != null && card.claimButton.gameObject.activeSelf));
			// A predicate that never holds, so the call only lets the game run for the span its
			// second argument gives; its result is ignored.
			game.RunUntil(() => false, 0.2f);
			Click(card.claimButton);
			// The mastery popup is a field of the album, shown after the collection claim.
			var popup = (Component)Field(album, "masteryRewardPopup");
			Assert.True(game.RunUntil(() => popup.gameObject.activeSelf));
			Click((Component)Field(popup, "claimButton"));
			// The bench reaches the server only after the popup's claim, hence the wait.
			Assert.True(game.RunUntil(() => (int?)game.Server.Player["rewardable_iso_inventory"]["items"]["2"] == benches + 1));
			// Coins rise by the collection's 100, the completion count goes from 2 to 3, the shell
			// is spent down to 0, and one bench is added.
			Assert.Equal((coins + 100, 3, 0, benches + 1), ((int)game.Server.Player["coins"], (int)kept["completions"]["reef"], (int)kept["items"]["shell"], (int)game.Server.Player["rewardable_iso_inventory"]["items"]["2"]));
			album.onBackButtonSignal.Dispatch();
			HudTakesInput();
			inventory.items.Clear();
			inventory.completions.Clear();
			inventory.rewards_claimed.Clear();
			// Resets the server's collection inventory to an empty shape with every key the game
			// reads.
			game.Server.Player["collection_inventory"] = JObject.Parse("{ items: {}, completions: {}, rewards_claimed: [], pending_delivery: null, requested_collection_items: {} }");
			// Removes the bench on the device and on the server so later tests count benches from
			// none.
			Get<IGameStateService>().GameData.rewardable_iso_inventory.Remove("2");
			((JObject)game.Server.Player["rewardable_iso_inventory"]["items"]).Remove("2");
		}

		// A friend picker's grid scrolls its table, whose rows are made from the row prefab with its toggle.
		static void FriendGrid(PearlsPeril.MultiFriendSelector.MFSSendGrid grid)
		{
			// The grid's table view gets its scrolling parts, and its rows are made from a cell
			// prefab whose toggle selects the friend.
			SceneFiles.Scrolling((Component)Field(grid, "tableView"));
			var cell = Prefab<PearlsPeril.MultiFriendSelector.MFSSendGridCell>();
			// The toggle field is public, so it is set directly.
			cell.toggle = cell.gameObject.AddComponent<UnityEngine.UI.Toggle>();
			Set(grid, "cellPrefab", cell);
		}

		/// <summary>
		/// The HUD inbox opens the friend picker; its send tab lists friend 200 until he has been
		/// sent the request, after which reopening lists no one.
		/// </summary>
		[Fact]
		public void TheHudsInboxOpensTheFriendPickerWhoseSendTabListsTheFriendWhoPlaysUntilHeIsSentItsRequest()
		{
			// Uses this class's Fill (not SceneFiles.Fill) at depth 0, then wires the send and
			// inbox grids and the tabs.
			Screen("NotificationsInboxPopup", 0, fill: Fill, after: root =>
			{
				var popup = root.GetComponent<PearlsPeril.MultiFriendSelector.NotificationsInboxPopupRoot>();
				FriendGrid((PearlsPeril.MultiFriendSelector.MFSSendGrid)Field(popup, "sendGrid"));
				var inbox = (Component)Field(popup, "inboxGrid");
				SceneFiles.Scrolling((Component)Field(inbox, "tableView"));
				Set(inbox, "cellPrefab", Prefab<PearlsPeril.MultiFriendSelector.MFSInboxGridCell>());
				// The tabs are toggles of the tab group, named after the content they show.
				var group = (UnityEngine.UI.ToggleGroup)Field(popup, "tabsGroup");
				// Tab objects are named Send and Inbox and moved under the toggle group, matching
				// the content each shows.
				foreach (var (field, name) in new[] { ("sendTab", "Send"), ("inboxTab", "Inbox") })
				{
					var tab = (Component)Field(popup, field);
					tab.name = name;
					tab.transform.SetParent(group.transform, false);
				}
			});
			// Waits until the island has finished loading before the HUD is used.
			Island();
			var hud = PPAdapters.SceneManager.Get<PearlsPeril.Island.IslandUIRoot>();
			// The inbox button is a field of the HUD's view.
			Click(hud.islandUIView.notificationInboxBtn);
			var picker = Shown<PearlsPeril.MultiFriendSelector.NotificationsInboxPopupRoot>();
			Click((Component)Field(picker, "sendTab"));
			// Selecting the send tab shows its content panel.
			Assert.True(game.RunUntil(() => ((GameObject)Field(picker, "contentSend")).activeSelf));
			var grid = (Component)Field(picker, "sendGrid");
			PearlsPeril.MultiFriendSelector.MFSSendGridCell[] rows = null;
			// Exactly one row: friend 200 is the only friend.
			Assert.True(game.RunUntil(() => (rows = grid.GetComponentsInChildren<PearlsPeril.MultiFriendSelector.MFSSendGridCell>()).Length == 1));
			// The row's name label shows the friend's first name from the sign-in friend entry.
			Assert.Equal("Bo", ((UnityEngine.UI.Text)Field(rows[0], "nameLabel")).text);
			// The player sends him the request, whose Facebook object the served config names; the picker then offers him no more.
			Facebook.Unity.FB.StandIn.SendNextRequest();
			((PearlsPeril.MultiFriendSelector.MFSSendGrid)grid).selectAllToggle.isOn = true;
			// The next Facebook request is set to succeed, select all ticks the only row, and the
			// send button sends it.
			Click(picker.SendButton);
			// Once sent, FriendsService reports no next request available for friend 200 and this
			// grid's request type.
			Assert.True(game.RunUntil(() => !Get<FriendsService>().NextRequestAvailable("200", ((PearlsPeril.MultiFriendSelector.MFSFacebookSendGrid)grid).RequestType)));
			picker.CloseView();
			// Waits for the popup's scene to unload before reopening it, so Shown finds the new
			// one.
			Assert.True(game.RunUntil(() => !game.SceneLoaded("NotificationsInboxPopup")));
			Click(hud.islandUIView.notificationInboxBtn);
			picker = Shown<PearlsPeril.MultiFriendSelector.NotificationsInboxPopupRoot>();
			Click((Component)Field(picker, "sendTab"));
			// Gives the reopened picker a second to fill its grid, so an empty grid is not just an
			// unfinished one.
			game.RunUntil(() => false, 1f);
			// The friend already sent the request is no longer offered.
			Assert.Empty(((Component)Field(picker, "sendGrid")).GetComponentsInChildren<PearlsPeril.MultiFriendSelector.MFSSendGridCell>());
			picker.CloseView();
			Assert.True(game.RunUntil(() => !game.SceneLoaded("NotificationsInboxPopup")));
		}

		// The leaderboard scrolls its table, whose rows are made from the leaderboard cell prefab.
		static void Leaderboard(PearlsPeril.Tournament.TournamentLeaderboardPanel leaderboard)
		{
			// The panel's scroll rect is the one on its table view, and its rows come from the
			// prepared leaderboard cell.
			leaderboard.scrollRect = leaderboard.tableView.GetComponent<UnityEngine.UI.ScrollRect>();
			leaderboard.cellPrefab = LeaderboardCellPrefab();
		}

		/// <summary>
		/// With last tournament's scores served, the ship opens the results screen with the player
		/// third; claiming pays its cash on both sides, clears the tournament and opens the
		/// tournament screen.
		/// </summary>
		[Fact]
		public void TheShipShowsTheLastTournamentsPlaceAmongFriendAndRivalsAndClaimingGrantsItsRewardAndOpensTheTournament()
		{
			PlayChapters(3);
			var gameData = Get<IGameStateService>().GameData;
			int flags = gameData.flags;
			gameData.MarkTournamentTutorialCompleted();
			// The player played two rounds of the tournament that ended, as did friend 200, who scored higher.
			game.Server.Player["tournament"] = JObject.Parse("{ id: 1, hscore: 1300, rounds: 2, medals: [ 0, 1, 0 ] }");
			game.Server.Friends["200"]["tournament"] = JObject.Parse("{ id: 1, hscore: 1400, rounds: 3 }");
			// The device's tournament data is set to match the server's.
			gameData.tournament.id = 1;
			gameData.tournament.hscore = 1300;
			gameData.tournament.rounds = 2;
			// Cash on the device and on the server before the claim.
			int cash = gameData.cash, serverCash = (int)game.Server.Player["cash"];

			Click((Component)Field(IslandBuilding<PearlsPeril.Tournament.Iso.TournamentIsoButton>(), "featureIsoButton"));
			// With an ended tournament held, the ship opens the results screen instead of the
			// tournament screen.
			var results = Shown<PearlsPeril.Tournament.TournamentRewardsUIRoot>();
			var claim = (UnityEngine.UI.Button)Field(results, "claimButton");
			// The claim button is enabled once the results have loaded.
			Assert.True(game.RunUntil(() => claim.enabled));
			// Behind the friend's 1400 and rival Thomas's 1500: third, the bronze reward.
			Assert.Equal("3", ((TMPro.TMP_Text)Field(results, "positionNumberLabel")).text);
			var cashReward = (PearlsPeril.Tournament.TournamentRewardUiComponent)Field(results, "cashReward");
			// Third place pays 3 cash, and the cash slot is shown.
			Assert.Equal(("3", true), (cashReward.amount.text, cashReward.gameObject.activeSelf));
			// No tickets for third place, so that slot stays hidden.
			Assert.False(((PearlsPeril.Tournament.TournamentRewardUiComponent)Field(results, "ticketReward")).gameObject.activeSelf);
			// The medals are still those served before the claim.
			Assert.Equal(new[] { 0, 1, 0 }, gameData.tournament.medals);

			// The claim adds the 3 cash on the device and clears the tournament id there.
			Click(claim);
			Assert.Equal(cash + 3, gameData.cash);
			// A null id means the device no longer holds an unclaimed tournament.
			Assert.Null(gameData.tournament.id);
			// The server keeps the claim, so a restart neither loses the reward nor offers it again.
			Assert.Equal((serverCash + 3, null), ((int)game.Server.Player["cash"], (int?)game.Server.Player["tournament"]["id"]));
			// After the claim the tournament screen opens and the results scene is gone.
			var screen = Shown<PearlsPeril.Tournament.TournamentUIRoot>();
			Assert.False(game.SceneLoaded("TournamentRewardsUI"));
			// Returns to the island and undoes the flag and the friend's tournament.
			BackToIsland(screen);
			gameData.flags = flags;
			game.Server.Friends["200"].Remove("tournament");
		}

		/// <summary>
		/// The ticket button opens the shop; buying its first pack, 5 tickets for 3 cash, changes
		/// both on the device and on the server.
		/// </summary>
		[Fact]
		public void TheTournamentsTicketButtonOpensTheTicketShopWhereAPackBoughtWithCashAddsItsTicketsOnTheDeviceAndTheServer()
		{
			// The shop's list scrolls its one card, which it copies for each pack.
			Screen("TicketShopUI", 2, after: root =>
			{
				// The shop's content view gets scrolling parts, then a "card" under its content
				// gets a TicketShopItemView filled one level deep.
				var list = (Component)Field(root.GetComponent<PearlsPeril.Tournament.Shop.TicketShopUIRoot>(), "shopContentView");
				SceneFiles.Scrolling(list);
				// One card is in the scene; the shop copies it for each pack it lists.
				SceneFiles.Fill(SceneFiles.Child(list.GetComponent<UnityEngine.UI.ScrollRect>().content, "card").AddComponent<PearlsPeril.Tournament.Shop.TicketShopItemView>(), 1);
			});
			PlayChapters(3);
			var gameData = Get<IGameStateService>().GameData;
			int flags = gameData.flags;
			gameData.MarkTournamentTutorialCompleted();
			Click((Component)Field(IslandBuilding<PearlsPeril.Tournament.Iso.TournamentIsoButton>(), "featureIsoButton"));
			var screen = Shown<PearlsPeril.Tournament.TournamentUIRoot>();
			// Tickets, cash and the server's tickets and cash before buying.
			int tickets = Get<IResourceManager>().Tickets, cash = gameData.cash, serverTickets = ServerTickets(), serverCash = (int)game.Server.Player["cash"];

			// The BuyTicketsButton is found inside the tournament screen and clicked through its
			// own button field.
			Click((Component)Field(screen.GetComponentInChildren<PearlsPeril.Tournament.BuyTicketsButton>(), "button"));
			var cards = Shown<PearlsPeril.Tournament.Shop.TicketShopUIRoot>().GetComponentsInChildren<PearlsPeril.Tournament.Shop.TicketShopItemView>();
			// The second space-separated word of each card's amount label is its ticket count: 5
			// for the first pack, 12 for the second.
			Assert.Equal(new[] { "5", "12" }, cards.Select(card => card.transform.Find("amount").GetComponent<TMPro.TMP_Text>().text.Split(' ')[1]));
			Click(cards[0].GetComponentInChildren<UnityEngine.UI.Button>());
			// The first pack adds 5 tickets and costs 3 cash on the device.
			Assert.Equal((tickets + 5, cash - 3), (Get<IResourceManager>().Tickets, gameData.cash));
			// The server keeps the tickets and takes their price, so a restart neither loses them nor refunds it.
			Assert.True(game.RunUntil(() => ServerTickets() == serverTickets + 5));
			// The server takes the same 3 cash.
			Assert.Equal(serverCash - 3, (int)game.Server.Player["cash"]);
			Click((Component)Field(Shown<PearlsPeril.Shop.PurchaseSuccessUIRoot>(), "continueButton"));
			// Continuing closes both the purchase success screen and the shop.
			Assert.True(game.RunUntil(() => !game.SceneLoaded("TicketShopUI") && !game.SceneLoaded("PurchaseSuccessUI")));
			BackToIsland(screen);
			// Flags and cash are restored on the device, and cash on the server.
			gameData.flags = flags;
			gameData.cash = cash;
			game.Server.Player["cash"] = serverCash;
		}

		/// <summary>
		/// Each arrival on the island counts a visit; from the second, a player with 1 energy gets
		/// the sidebar's fly-in, whose click shows the interstitial and hands control back with the
		/// trigger no longer pending.
		/// </summary>
		[Fact]
		public void EachArrivalCountsAVisitAndFromTheSecondALowEnergyPlayerGetsTheEllaRixFlyInOnTheSidebarWhichHandsControlBack()
		{
			PlayChapters(3);
			var energy = Get<IGameStateService>().GameData.energy;
			int amount = energy.amount;
			// Energy drops to 1 so the player counts as low on energy; it is restored at the end.
			energy.amount = 1;
			var session = Get<SessionService>();
			int visits = session.IslandVisits;
			// The fixture's boot already arrived on the island at least once.
			Assert.True(visits >= 1);
			var ellaRix = Get<PearlsPeril.EllaRix.IEllaRixInterstitialService>();
			// The next ad request is queued to be filled, so the interstitial can show.
			MoPub.StandIn.FillNextRequest();
			// The arrival adds the fly-in's trigger to the HUD's trigger manager.
			var hud = ArriveOnIsland(typeof(PearlsPeril.EllaRix.EllaRixTrigger));
			// The arrival counts exactly one visit.
			Assert.Equal(visits + 1, session.IslandVisits);

			var flyIn = hud.islandLeftSidebar.ellaRixButton;
			Assert.True(game.RunUntil(() => flyIn.gameObject.activeSelf));
			// The HUD's blocking panel must be gone before the fly-in can be clicked.
			Assert.True(game.RunUntil(() => !hud.islandUIView.blockingPanel.activeSelf));
			Click(flyIn);
			// The interstitial reports itself dismissed, which hands control back.
			Assert.True(game.RunUntil(() => ellaRix.IsDismissed));
			Assert.False(flyIn.gameObject.activeSelf);
			// The trigger sits on the trigger manager's object and is no longer pending after the
			// fly-in was used.
			Assert.False(hud.triggerManager.GetComponent<PearlsPeril.EllaRix.EllaRixTrigger>().IsPending);
			// Puts the player's energy back.
			energy.amount = amount;
		}

		// A tournament leaderboard row as its prefab holds it: a send-tickets button and no send-energy button, the medal
		// sprites, and the row's size.
		static PearlsPeril.Tournament.TournamentLeaderboardItemCell LeaderboardCellPrefab()
		{
			// Prefab gives the cell its fields, including a send energy button that the tournament
			// row does not have.
			var cell = Prefab<PearlsPeril.Tournament.TournamentLeaderboardItemCell>();
			// The reuse id under which the table pools this kind of row.
			cell.reusableId = "TournamentLeaderboardCell";
			// Destroys the send energy button at once and nulls the field, so the row behaves as
			// one without it.
			UnityEngine.Object.DestroyImmediate(cell.sendEnergyBtn.gameObject);
			cell.sendEnergyBtn = null;
			// The send tickets button gets its component, filled one level deep.
			Fill(((Component)Field(cell, "sendTicketsBtn")).gameObject.AddComponent<PearlsPeril.Tournament.SendTicketsButton>(), 1);
			// The medals are sprites looked up from a library on the cell.
			cell.medalsLibrary = cell.gameObject.AddComponent<Alsanor.UguiExtensions.SpriteLibrary.SpriteLibrary>();
			cell.gameObject.AddComponent<UnityEngine.UI.LayoutElement>();
			return cell;
		}

		// A round reward's plaque as its prefab holds it: a snap item with its progress bar's mask, and a reward icon prefab
		// with its amount and picture.
		static GameObject PlaquePrefab()
		{
			// Prefab fills the plaque's fields; then the parts that need specific components are
			// added.
			var plaque = Prefab<PearlsPeril.Tournament.TournamentRoundRewardUIPlaque>();
			plaque.gameObject.AddComponent<SnapItem>();
			var mask = new GameObject("mask", typeof(RectTransform));
			// The mask sits under the progress bar object.
			mask.transform.SetParent(((GameObject)Field(plaque, "progressBar")).transform, false);
			mask.AddComponent<UnityEngine.UI.Mask>();
			// The reward icon prefab needs both an image and a text for its picture and amount.
			var icon = (GameObject)Field(plaque, "tournamentRewardPrefab");
			icon.AddComponent<UnityEngine.UI.Image>();
			icon.AddComponent<TMPro.TextMeshProUGUI>();
			((GameObject)Field(plaque, "rewardsContainer")).AddComponent<CanvasGroup>();
			((GameObject)Field(plaque, "progressBarGroup")).AddComponent<CanvasGroup>();
			((GameObject)Field(plaque, "checkmark")).AddComponent<UnityEngine.UI.Image>();
			// The plaque's object is returned, since the tournament screen's milestonePrefab field
			// holds a GameObject.
			return plaque.gameObject;
		}

		// The scenes whose content only needs their scene fields filled.
		static readonly string[] PlainScenes = { "LoaderSceneUI", "AdventureClubsMysteryGiftUI", "AdventureClubsUnlockUI", "AdventureClubsWelcomeUI", "CollectionsUnlockUI", "CollectionsIntro" };

		/// <summary>
		/// Resolves a service from the game's root context.
		/// </summary>
		static T Get<T>() => PPContext.Root.Get<T>();

		/// <summary>
		/// Current Unix time in whole seconds, cast to int for the server's JSON times, such as Now
		/// + 3600 for a task starting in an hour.
		/// </summary>
		static int Now => (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();

		/// <summary>
		/// Starts the routine on the game's wooroutine runner, steps the game until it completes
		/// and returns its result; the caller names the result type.
		/// </summary>
		T Run<T>(System.Collections.IEnumerator routine)
		{
			var woo = Get<Alsanor.Coroutines.IWooroutineRunner>().StartWooroutine<T>(routine);
			// The wait fails the test if the routine never completes.
			Assert.True(game.RunUntil(() => woo.Completed));
			return woo.ReturnValue;
		}

		/// <summary>
		/// Waits for an object of the type to exist, names the type if it never appears, and for
		/// scene roots also waits for their initialised signal.
		/// </summary>
		T Shown<T>() where T : UnityEngine.Object
		{
			T shown = null;
			// The failure message names the type that never showed.
			Assert.True(game.RunUntil(() => (shown = UnityEngine.Object.FindObjectOfType<T>()) != null), typeof(T).Name + " never showed");
			// A scene's root counts as shown once its scene is initialised and whoever opened it has taken it over.
			if (shown is Alsanor.UnityFramework.ASceneRoot root)
				Assert.True(game.RunUntil(() => root.onInitialisedSignal.WasDispatched));
			// Three more polls after the object appears, giving the code that opened it a few
			// steps to take it over before the test acts on it.
			int frames = 0;
			game.RunUntil(() => ++frames == 3);
			return shown;
		}

		// A prefab as its file would hold it: the component with each empty scene field given an object of its own (prefab
		// fields a prefab kept out of the scene), a few levels deep.
		static T Prefab<T>() where T : Component
		{
			// The holder is inactive, so the prefab's object and whatever it holds sit outside any
			// active hierarchy.
			var holder = new GameObject("Prefabs");
			// Deactivated before the child is added, so the child never sits in an active parent.
			holder.SetActive(false);
			// DontDestroyOnLoad keeps the holder when the scenes the tests open and close are
			// unloaded.
			UnityEngine.Object.DontDestroyOnLoad(holder);
			var go = new GameObject(typeof(T).Name, typeof(RectTransform));
			go.transform.SetParent(holder.transform, false);
			// The prefab's object has a RectTransform, as UI prefabs do.
			var component = go.AddComponent<T>();
			// Fill at depth 0 gives each empty scene field an object, up to six levels below.
			Fill(component, 0);
			return component;
		}

		/// <summary>
		/// Fills a component's serialized fields for a screen: walks its own and base types up to
		/// MonoBehaviour, keeps any field already set to a child object (filling that child one
		/// level deeper), gives empty arrays and lists, asset placeholders for asset types, and
		/// makes a child object per GameObject or component field. Prefab-named fields get their
		/// object under an inactive holder. depth counts how many levels down the call is; past 6
		/// no objects are made.
		/// </summary>
		internal static void Fill(Component component, int depth)
		{
			// A component not deriving from MonoBehaviour ends when BaseType turns null;
			// DeclaredOnly makes each class's own fields come up once, at their declaring level.
			for (Type t = component.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					// Only fields Unity would serialize, public or marked SerializeField, are
					// filled, and readonly fields are skipped since they cannot be reassigned.
					if (!(field.IsPublic || field.IsDefined(typeof(SerializeField), false)) || field.IsInitOnly)
						continue;
					// A prefab of the screen's own is a screen object, not the blank object of the scene loader, nor a view of the scene.
					if (field.Name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0 && field.GetValue(component) is Component view && view && view.transform.parent == component.transform && !(view is Transform))
					{
						// A prefab-named field pointing at a component that is a direct child of
						// this one is destroyed and nulled, so the code below makes it again under
						// an inactive holder.
						UnityEngine.Object.DestroyImmediate(view.gameObject);
						field.SetValue(component, null);
					}
					// A field already holding a live child component is filled one level deeper,
					// as long as depth is 6 or less; Transforms are skipped, since their fields
					// are not scene fields.
					if (field.GetValue(component) is Component existing && existing && existing.transform.parent == component.transform && depth <= 6 && !(existing is Transform))
						Fill(existing, depth + 1);
					// A prefab-named field holding a GameObject without a RectTransform is nulled
					// so a UI object is made for it below.
					if (field.Name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0 && field.GetValue(component) is GameObject blank && !blank.GetComponent<RectTransform>())
						field.SetValue(component, null);
					// Anything still set after the checks above is kept.
					if (field.GetValue(component) != null)
						continue;
					Type type = field.FieldType;
					// Arrays get an empty array of their element type and List<> fields a new
					// empty list, so code that loops over them finds nothing instead of null.
					if (type.IsArray || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
					{
						field.SetValue(component, type.IsArray ? Array.CreateInstance(type.GetElementType(), 0) : Activator.CreateInstance(type));
						continue;
					}
					// Assets such as sprites, materials or text assets that are neither components
					// nor GameObjects get Placeholders.Asset, keyed by the field's name; abstract
					// asset types are left null.
					if (typeof(UnityEngine.Object).IsAssignableFrom(type) && !typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject) && !type.IsAbstract)
					{
						field.SetValue(component, Placeholders.Asset(type, field.Name));
						continue;
					}
					// TMP_Text is abstract, so its UI subclass is made instead.
					if (type == typeof(TMPro.TMP_Text))
						type = typeof(TMPro.TextMeshProUGUI);
					// Past depth 6, and for abstract, open generic or non-UI-object types, the
					// field stays null. For example Fill(x, 5) makes a child and fills it at 6,
					// whose children are filled at 7, where only arrays, lists and assets are set.
					if (depth > 6 || type.IsAbstract || type.ContainsGenericParameters || !(type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)))
						continue;
					// The new object is named after the field and gets a RectTransform, so any
					// field can be found by name in the hierarchy.
					var child = new GameObject(field.Name, typeof(RectTransform));
					// A prefab-named field gets its object under an inactive holder named after
					// the field plus "Holder", so the template is not shown, while other fields'
					// objects are direct children.
					if (field.Name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0)
					{
						var kept = new GameObject(field.Name + "Holder");
						kept.SetActive(false);
						kept.transform.SetParent(component.transform, false);
						child.transform.SetParent(kept.transform, false);
					}
					else
						child.transform.SetParent(component.transform, false);
					// A GameObject field takes the object itself; the crest prefab also gets a
					// filled crest view, since club screens copy it as a crest.
					if (type == typeof(GameObject))
					{
						field.SetValue(component, child);
						// Only the field named crestPrefab gets this extra component.
						if (field.Name == "crestPrefab")
							Fill(child.AddComponent<PearlsPeril.AdventureClubs.Components.AdventureClubsCrestView>(), depth + 1);
					}
					else if (typeof(Transform).IsAssignableFrom(type))
						field.SetValue(component, child.transform);
					else
					{
						// The component is filled one level deeper before the field is set, so the
						// field never holds a half-filled component.
						var added = child.AddComponent(type);
						// Recursion is what the depth limit stops, six levels below the first
						// call.
						Fill(added, depth + 1);
						field.SetValue(component, added);
						// A member's picture holds the user's picture.
						if (added is PearlsPeril.AdventureClubs.Components.AdventureClubsMemberItemPictureView)
							Fill(SceneFiles.Child(child.transform, "picture").AddComponent<FacebookUserPicture>(), depth + 2);
					}
				}
		}

		/// <summary>
		/// Reads a field by name, public or not, on the object's runtime type; private fields
		/// declared on a base class are not found by this lookup.
		/// </summary>
		static object Field(object owner, string name) => owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);

		/// <summary>
		/// Creates an open club with the given name and crest_1 through the clubs service, leaving
		/// any club first, and returns the new club's id.
		/// </summary>
		int CreateClub(string name)
		{
			var clubs = Get<AdventureClubsService>();
			// A player can hold only one club, so an existing one is left first.
			if (clubs.HasClub)
				LeaveClub();
			Run<object>(clubs.CreateClub(name, "We quest", MembershipType.Open, "crest_1"));
			// The service's MyClubId holds the club just created.
			return clubs.MyClubId;
		}

		/// <summary>
		/// Leaves the player's current club: the club's detail is fetched first, since leaving
		/// needs both the club model and the player's member model in it.
		/// </summary>
		void LeaveClub()
		{
			var clubs = Get<AdventureClubsService>();
			// Run steps the game until the detail request's routine completes.
			var club = Run<AdventureClubModel>(clubs.GetClubDetail(clubs.MyClubId));
			Run<object>(clubs.LeaveClub(club, clubs.GetPlayerMemberModelOrNull(club)));
		}

		/// <summary>
		/// With a club, the quest tab starts the week's quest after its unlock popup and lists its
		/// three tasks; once the goal is reached, the tab offers the final reward first and
		/// claiming it grants decoration 2.
		/// </summary>
		[Fact]
		public void TheQuestTabStartsTheWeeksQuestAfterItsUnlockPopupShowsItsTasksAndOnceTheGoalIsReachedOffersTheFinalRewardFirst()
		{
			// A fresh club, so the weekly quest has not started yet.
			CreateClub("Questers");
			var clubsScreen = OpenClubsScreen();
			Assert.True(game.RunUntil(() => clubsScreen.TabNavigation.IsVisible));
			// activeTab is a non-public field of the tab navigation.
			Assert.Equal(PearlsPeril.AdventureClubs.Components.AdventureClubTabType.Quest, Field(clubsScreen.TabNavigation, "activeTab"));
			// The unlock popup shows first and must be closed before the quest runs.
			Shown<AdventureClubsWeeklyQuestUnlockedPopupRoot>().CloseView();
			var cards = RunningQuest(clubsScreen);
			// The server's quest tasks and the cards share the same order of actions.
			Assert.Equal(new[] { "play_scenes", "earn_coins", "find_collection_item" }, game.Server.Quest["tasks"].Values().Select(t => (string)t["action"]));
			Assert.Equal(new[] { "play_scenes", "earn_coins", "find_collection_item" }, cards.Select(c => c.View.Task.action));
			// The server marks the player in an active challenge and the quest unlocked.
			Assert.True((bool)game.Server.Quest["is_in_active_challenge"]);
			Assert.True((bool)game.Server.Player["adventure_clubs"]["tlq_unlocked"]);

			// The club reaches the week's goal: back on the quest tab its final reward comes before the running quest, and
			// claiming it takes the player to the island with the decoration in the inventory.
			game.Server.Challenge["overall_contribution"] = 100;
			// Puts iso item 2 as the quest's available reward on the server; the club's overall
			// contribution has just been set to 100.
			game.Server.Quest["available_reward"] = new JObject { ["iso_item"] = 2 };
			// Switching away and back reloads the quest tab, which then reads the changed server
			// state.
			Tab(clubsScreen, PearlsPeril.AdventureClubs.Components.AdventureClubTabType.MyClub);
			Tab(clubsScreen, PearlsPeril.AdventureClubs.Components.AdventureClubTabType.Quest);
			var reward = Shown<AdventureClubsISORewardUIRoot>();
			Click((Component)Field(reward, "claimButton"));
			// Claiming leaves the clubs screen for the island.
			Assert.True(game.RunUntil(() => !game.SceneLoaded("AdventureClubsUI")));
			Island();
			// The decoration reaches the server's rewardable inventory.
			Assert.True(game.RunUntil(() => (int?)game.Server.Player["rewardable_iso_inventory"]["items"]["2"] == 1));
			// The challenge is counted completed and the available reward is emptied.
			Assert.Equal((1, false), ((int)game.Server.Quest["completed_challenges"], game.Server.Quest["available_reward"].HasValues));
			LeaveClub();
		}

		// The quest tab's team quest once its state machine runs the quest, with its task cards.
		List<PearlsPeril.AdventureClubs.Scripts.TLQ.Components.Tasks.AdventureClubsTLQTaskContainerView> RunningQuest(AdventureClubsUIRoot clubsScreen)
		{
			// Polled inside the wait so the view is re-read each step until it exists.
			AdventureClubsTLQView quest = null;
			// The state machine field may still be null while the view starts, hence the
			// null-conditional read.
			Assert.True(game.RunUntil(() => (quest = clubsScreen.GetComponentInChildren<AdventureClubsTLQView>()) && ((AdventureClubsTLQStateMachine)Field(quest, "stateMachine"))?.State == State.QuestRunningIdle));
			// Reads tasksView.taskViews by reflection and casts each entry to a task card.
			return ((System.Collections.IEnumerable)Field(Field(quest, "tasksView"), "taskViews")).Cast<PearlsPeril.AdventureClubs.Scripts.TLQ.Components.Tasks.AdventureClubsTLQTaskContainerView>().ToList();
		}

		// The team quest screen as its prefab holds it: its panels scroll in a snapping scroll view.
		static AdventureClubsTLQView OpenQuestScreenPrefab()
		{
			// Prefab fills the quest screen's fields; its snapping scroll view then gets scrolling
			// parts.
			var prefab = Prefab<AdventureClubsTLQView>();
			SceneFiles.Scrolling((Component)Field(prefab, "snappableScrollRect"));
			// A task card's animator sits on the card, whose controller's out and loading states play the clips it waits for.
			var card = (Component)Field(Field(Field(prefab, "tasksView"), "taskContainerPrefab"), "taskPrefab");
			var animator = card.gameObject.AddComponent<Animator>();
			// The controller maps each trigger to the clip it plays, so the card's waiting out,
			// loading and active out steps have clips to wait for.
			animator.runtimeAnimatorController = new RuntimeAnimatorController(new Dictionary<string, string> { ["ShowTaskWaitOutTrigger"] = "AdventureClubsTLQTaskWaitOutAnimation", ["ShowLoadTaskTrigger"] = "AdventureClubsTLQTaskLoadingAnimation", ["ShowTaskActiveOutTrigger"] = "AdventureClubsTLQTaskActiveOutAnimation" });
			Set(card, "taskAnimator", animator);
			return prefab;
		}

		/// <summary>
		/// A finished task's claim shows its mystery gift, grants 50 coins and counts 20 points;
		/// the first tier's reward is activated from the quest tab; the waiting task is sped up and
		/// skipped; the third task's play opens the album.
		/// </summary>
		[Fact]
		public void AFinishedTasksClaimShowsItsGiftGrantsItCountsItsScoreTheReachedTierIsClaimedOnTheQuestTabAndPlayOpensTheTasksScreen()
		{
			CreateClub("Claimers");
			var clubsScreen = OpenClubsScreen();
			Shown<AdventureClubsWeeklyQuestUnlockedPopupRoot>().CloseView();
			RunningQuest(clubsScreen);
			// The club has 10 points, the player has played the first task's three scenes and the second task waits.
			game.Server.Challenge["overall_contribution"] = 10;
			// The first task (play_scenes) has its three scenes played, so it can be claimed.
			game.Server.Quest["tasks"]["1"]["current"] = 3;
			// An hour from now: the second task waits.
			game.Server.Quest["tasks"]["2"]["active_at"] = Now + 3600;
			// Ten seconds ago: the third task is active.
			game.Server.Quest["tasks"]["3"]["active_at"] = Now - 10;
			// Switching tabs away and back reloads the quest with the changed server state.
			Tab(clubsScreen, PearlsPeril.AdventureClubs.Components.AdventureClubTabType.MyClub);
			Tab(clubsScreen, PearlsPeril.AdventureClubs.Components.AdventureClubTabType.Quest);
			var cards = RunningQuest(clubsScreen);
			var claim = PearlsPeril.AdventureClubs.Scripts.TLQ.Components.Tasks.State.TaskClaim;
			// Waits until the first card shows its claim state.
			Assert.True(game.RunUntil(() => cards[0].View.FSM.State == claim));
			// Claim, wait and normal, in card order.
			Assert.Equal(new[] { claim, PearlsPeril.AdventureClubs.Scripts.TLQ.Components.Tasks.State.TaskWait, PearlsPeril.AdventureClubs.Scripts.TLQ.Components.Tasks.State.TaskNormal }, cards.Select(c => c.View.FSM.State));

			var gameData = Get<IGameStateService>().GameData;
			int coins = gameData.coins, serverCoins = (int)game.Server.Player["coins"];
			Click(cards[0].View.ClaimButton);
			// The gift popup shows after the claim and is closed.
			Shown<AdventureClubsMysteryGiftUIRoot>().CloseView();
			// 10 + 20 = 30: the task's points raise the club's total.
			Assert.True(game.RunUntil(() => (int)game.Server.Challenge["overall_contribution"] == 30));
			// The task pays 50 coins on the device and on the server.
			Assert.Equal((coins + 50, serverCoins + 50), (gameData.coins, (int)game.Server.Player["coins"]));
			// The player's own contribution is the task's 20, kept under the player's user id.
			Assert.Equal(20, (int)game.Server.Challenge["members"][Get<IPlayerPrefsService>().Auth.userId]["contribution"]);
			// The claimed task gets a next activation in the future.
			Assert.True((int)game.Server.Quest["tasks"]["1"]["active_at"] > Now);

			// The first tier's 30 points are reached: the quest tab offers its unlimited energy, activated at once.
			Tab(clubsScreen, PearlsPeril.AdventureClubs.Components.AdventureClubTabType.MyClub);
			Tab(clubsScreen, PearlsPeril.AdventureClubs.Components.AdventureClubTabType.Quest);
			// At 30 points the first tier's reward popup shows on the quest tab.
			var tier = Shown<AdventureClubsProgressionRewardUIRoot>();
			Click((Component)Field(tier, "activateButton"));
			// Activating the reward starts unlimited energy at once.
			Assert.True(game.RunUntil(() => Get<PearlsPeril.BoosterTokens.IBoosterTokenService>().HasUnlimitedEnergyRunning));
			// The first progression tier's state on the server becomes 2.
			Assert.Equal(2, (int)game.Server.Challenge["progression"][0]["state"]);
			// The quest is re-read, since the tab has rebuilt its cards.
			cards = RunningQuest(clubsScreen);

			// The waiting second task, sped up for its served cost paid on the device and on the server, can be played; skipped,
			// it gives way to the quest's spare task.
			var normal = PearlsPeril.AdventureClubs.Scripts.TLQ.Components.Tasks.State.TaskNormal;
			Assert.True(game.RunUntil(() => cards[1].View.FSM.State == PearlsPeril.AdventureClubs.Scripts.TLQ.Components.Tasks.State.TaskWait));
			int cash = gameData.cash, serverCash = (int)game.Server.Player["cash"];
			// Speeding up the waiting task makes it playable.
			Click(cards[1].View.SpeedUpButton);
			// Waits until the second card is normal and its play button is enabled.
			Assert.True(game.RunUntil(() => cards[1].View.FSM.State == normal && cards[1].View.PlayButton.interactable));
			// The speed-up costs 3 cash on the device and on the server.
			Assert.Equal((cash - 3, serverCash - 3), (gameData.cash, (int)game.Server.Player["cash"]));
			// Skipping asks for confirmation in a generic popup, whose right button confirms.
			Click(cards[1].View.SkipButtonTrigger);
			Click((Component)Field(Shown<GenericNotificationPopupRoot>(), "rightButton"));
			// The skipped task is replaced by master_scenes, in normal state.
			Assert.True(game.RunUntil(() => cards[1].View.Task.action == "master_scenes" && cards[1].View.FSM.State == normal));
			// The server's task 2 is replaced and its skip count reads 0.
			Assert.Equal(("master_scenes", 0), ((string)game.Server.Quest["tasks"]["2"]["action"], (int)game.Server.Quest["skips"]));

			// The third task, finding a collection item, plays in the collections album, which takes the clubs screen's place.
			Click(cards[2].View.PlayButton);
			var album = Shown<PearlsPeril.Collections.CollectionsUIRoot>();
			// The album replaces the clubs screen rather than opening over it.
			Assert.False(game.SceneLoaded("AdventureClubsUI"));
			// Back once the album has loaded and closed the loading screen, as a player sees it.
			Assert.True(game.RunUntil(() => !game.SceneLoaded("LoaderSceneUI")));
			album.onBackButtonSignal.Dispatch();
			HudTakesInput();
			LeaveClub();
		}

		/// <summary>
		/// Writes a field by name, public or not, on the object's runtime type.
		/// </summary>
		static void Set(object owner, string name, object value) => owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(owner, value);

		// The clubs screen as its scene holds it: a tab per kind in the tab bar's toggle group, each with the content it shows (the quest
		// tab the team quest screen, the club's tab its profile with its member list, the community its list of clubs, the
		// chat its view, the new club its form), and the landing page with its view.
		void HandInClubsScreen()
		{
			// One content prefab per tab kind; JoinClub and Community get separate community
			// prefabs.
			var contents = new Dictionary<PearlsPeril.AdventureClubs.Components.AdventureClubTabType, GameObject>
			{
				[PearlsPeril.AdventureClubs.Components.AdventureClubTabType.Quest] = OpenQuestScreenPrefab().gameObject,
				[PearlsPeril.AdventureClubs.Components.AdventureClubTabType.MyClub] = ClubProfilePrefab().gameObject,
				[PearlsPeril.AdventureClubs.Components.AdventureClubTabType.NewClub] = ClubCreationPrefab().gameObject,
				[PearlsPeril.AdventureClubs.Components.AdventureClubTabType.Chat] = ChatPrefab().gameObject,
				[PearlsPeril.AdventureClubs.Components.AdventureClubTabType.JoinClub] = CommunityPrefab().gameObject,
				[PearlsPeril.AdventureClubs.Components.AdventureClubTabType.Community] = CommunityPrefab().gameObject,
			};
			// The club invite picker's grid is set up like the inbox picker's.
			Screen("AdventureClubsMFSUI", 0, fill: Fill, after: root => FriendGrid((PearlsPeril.MultiFriendSelector.MFSSendGrid)Field(root.GetComponent<AdventureClubsMFSUIRoot>(), "inviteSendGrid")));
			// These popups only need their root fields filled.
			foreach (string popup in new[] { "GenericNotificationPopup", "AdventureClubsGenericDialoguePopupUI", "AdventureClubsClubStartedPopupUnlockUI" })
				Screen(popup, 0, fill: Fill);
			// The profile popup holds either a club's profile or a member's, each from its own
			// prefab.
			Screen("AdventureClubsProfilePopupUI", 0, fill: Fill, after: root =>
			{
				var popup = root.GetComponent<PearlsPeril.AdventureClubs.Profile.AdventureClubsProfilePopupUIRoot>();
				Set(popup, "clubProfilePrefab", ClubProfilePrefab());
				Set(popup, "memberProfilePrefab", Prefab<AdventureClubsMemberProfileView>());
			});
			// Builds the clubs screen: the root is filled, then a tab is made for every tab kind,
			// and the landing page and inbox button are filled.
			UnityEngine.SceneManagement.SceneManager.SceneContent["AdventureClubsUI"] = root =>
			{
				var clubsRoot = root.GetComponent<AdventureClubsUIRoot>();
				Fill(clubsRoot, 0);
				var navigation = clubsRoot.TabNavigation;
				// The tab navigation is filled one level deeper than the root.
				Fill(navigation, 1);
				var group = (UnityEngine.UI.ToggleGroup)Field(navigation, "toggleGroup");
				// One tab per value of the enum, each named after its kind plus "Tab".
				foreach (PearlsPeril.AdventureClubs.Components.AdventureClubTabType type in Enum.GetValues(typeof(PearlsPeril.AdventureClubs.Components.AdventureClubTabType)))
				{
					var tabObject = new GameObject(type + "Tab", typeof(RectTransform));
					tabObject.transform.SetParent(group.transform, false);
					var tab = tabObject.AddComponent<PearlsPeril.AdventureClubs.Components.AdventureClubsTab>();
					// The toggle is set before Fill(tab, 2), so Fill keeps it; tabType is set
					// after Fill.
					Set(tab, "toggle", tabObject.AddComponent<UnityEngine.UI.Toggle>());
					Fill(tab, 2);
					// The tab's kind is set after Fill so Fill does not overwrite it.
					Set(tab, "tabType", type);
					((UnityEngine.UI.Toggle)Field(tab, "toggle")).group = group;
					// Kinds without a prepared content prefab get an empty RectTransform object.
					Set(tab, "contentPrefab", contents.TryGetValue(type, out var content) ? content : Prefab<RectTransform>().gameObject);
				}
				// The landing page is a GameObject field; its view is added on it and filled.
				var landing = (GameObject)Field(clubsRoot, "landingPage");
				Fill(landing.AddComponent<PearlsPeril.AdventureClubs.Scripts.LandingPage.AdventureClubsLandingPageView>(), 1);
				// The inbox button's fields are filled one level deep.
				Fill((Component)Field(clubsRoot, "inboxButton"), 1);
			};
		}

		// A club's profile as its prefab holds it: its member table with the member row prefab.
		static PearlsPeril.AdventureClubs.Profile.AdventureClubsClubProfileView ClubProfilePrefab()
		{
			// The profile's member table gets scrolling parts.
			var profile = Prefab<PearlsPeril.AdventureClubs.Profile.AdventureClubsClubProfileView>();
			SceneFiles.Scrolling((Component)Field(profile, "tableView"));
			return profile;
		}

		// The club creation form as its prefab holds it: the crest strip with a crest per allowed crest, snapping, each sized by
		// its curve as it scrolls.
		static PearlsPeril.AdventureClubs.ClubCreation.AdventureClubsClubCreationView ClubCreationPrefab()
		{
			// Prefab fills the form; its crest table and snapper each get scrolling parts.
			var form = Prefab<PearlsPeril.AdventureClubs.ClubCreation.AdventureClubsClubCreationView>();
			var crests = (Alsanor.UI.TableView)Field(form, "crestTableView");
			SceneFiles.Scrolling(crests);
			var snap = (HorizontalScrollRectSnap)Field(form, "horizontalScrollRectSnap");
			SceneFiles.Scrolling(snap);
			// The snapper moves the crest table's scroll content.
			snap.scrollablePanel = crests.GetComponent<UnityEngine.UI.ScrollRect>().content;
			var crest = Prefab<PearlsPeril.AdventureClubs.ClubCreation.AdventureClubsClubCreatorCrestContainerView>();
			crest.gameObject.AddComponent<UnityEngine.UI.LayoutElement>();
			crest.gameObject.AddComponent<SnapItem>();
			// A flat curve at 1: crests keep their size as they scroll.
			Set(crest, "sizeChangeWhileScrollingCurve", new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1)));
			Set(form, "crestContainerPrefab", crest);
			return form;
		}

		// The club chat as its prefab holds it: its scrolled content, an entry's container that fades, and the entries of
		// each kind of message.
		static PearlsPeril.AdventureClubs.Chat.AdventureClubsChatView ChatPrefab()
		{
			// Prefab fills the chat view; the scroll view then gets its content and a snapping
			// scroll rect.
			var chat = Prefab<PearlsPeril.AdventureClubs.Chat.AdventureClubsChatView>();
			var scroll = (UnityEngine.UI.ScrollRect)Field(chat, "scrollRect");
			// The chat's content field is a Transform, cast to RectTransform for the scroll rect.
			scroll.content = (RectTransform)((Transform)Field(chat, "content"));
			// The snappable scroll rect is added on the scroll view's object.
			Set(chat, "snappableScrollRect", scroll.gameObject.AddComponent<SnappableScrollRect>());
			// The message container fades, hence its CanvasGroup.
			var container = Prefab<PearlsPeril.AdventureClubs.Chat.ChatEntryContainer>();
			container.gameObject.AddComponent<CanvasGroup>();
			Set(chat, "messageContainerPrefab", container.gameObject);
			Set(chat, "memberMessagePrefab", Prefab<PearlsPeril.AdventureClubs.Chat.MemberChatEntry>().gameObject);
			Set(chat, "myMessagePrefab", Prefab<PearlsPeril.AdventureClubs.Chat.MemberChatEntry>().gameObject);
			Set(chat, "systemMessagePrefab", Prefab<PearlsPeril.AdventureClubs.Chat.SystemChatEntry>().gameObject);
			Set(chat, "welcomeMessagePrefab", Prefab<PearlsPeril.AdventureClubs.Chat.WelcomeChatEntry>().gameObject);
			return chat;
		}

		/// <summary>
		/// Two typed messages are sent one after the other, kept on the server in order, and shown
		/// after the welcome as the player's own deletable entries.
		/// </summary>
		[Fact]
		public void TheChatTabSendsTheTypedMessagesAndShowsThemAfterTheWelcomeAsTheOwnDeletableOnes()
		{
			CreateClub("Chatters");
			var clubsScreen = OpenClubsScreen();
			Assert.True(game.RunUntil(() => clubsScreen.TabNavigation.IsVisible));
			Tab(clubsScreen, PearlsPeril.AdventureClubs.Components.AdventureClubTabType.Chat);
			var chat = clubsScreen.GetComponentInChildren<PearlsPeril.AdventureClubs.Chat.AdventureClubsChatView>();
			var input = (UnityEngine.UI.InputField)Field(chat, "inputField");
			var send = (UnityEngine.UI.Button)Field(chat, "sendButton");
			// With empty input the send button is disabled.
			Assert.False(send.interactable);
			foreach (string message in new[] { "Hello club", "Anyone here?" })
			{
				input.text = message;
				Click(send);
				// Each send waits until the input is cleared and enabled again, so the second
				// message starts after the first has finished.
				Assert.True(game.RunUntil(() => input.interactable && input.text == ""));
			}

			// The server keeps the two messages in sending order.
			Assert.Equal(new[] { "Hello club", "Anyone here?" }, game.Server.PlayersClub["chat_messages"].Select(m => (string)m["body"]));
			PearlsPeril.AdventureClubs.Chat.MemberChatEntry[] own = null;
			Assert.True(game.RunUntil(() => (own = chat.GetComponentsInChildren<PearlsPeril.AdventureClubs.Chat.MemberChatEntry>()).Length == 2));
			Assert.Equal(new[] { "Hello club", "Anyone here?" }, own.Select(e => ((UnityEngine.UI.Text)Field(e, "content")).text));
			// Each own message shows its options button.
			Assert.All(own, e => Assert.True(((UnityEngine.UI.Button)Field(e, "optionsButton")).gameObject.activeSelf));
			// Exactly one welcome entry.
			Assert.Single(chat.GetComponentsInChildren<PearlsPeril.AdventureClubs.Chat.WelcomeChatEntry>());
			// The welcome's container is the first child in the chat content.
			Assert.Equal(0, chat.GetComponentsInChildren<PearlsPeril.AdventureClubs.Chat.ChatEntryContainer>().Single(c => c.GetComponentInChildren<PearlsPeril.AdventureClubs.Chat.WelcomeChatEntry>()).transform.GetSiblingIndex());

			// Back to the island, then the club is left.
			BackToIsland(clubsScreen);
			LeaveClub();
		}

		// The clubs list as its prefab holds it: its scrolled table, which its snapper snaps, and the club row prefab, which
		// scrolls its mutual friends.
		static PearlsPeril.AdventureClubs.Community.AdventureClubsCommunityView CommunityPrefab()
		{
			// Prefab fills the community view; its table gets scrolling parts and a snapper on its
			// object.
			var community = Prefab<PearlsPeril.AdventureClubs.Community.AdventureClubsCommunityView>();
			var table = (Component)Field(community, "tableView");
			SceneFiles.Scrolling(table);
			// The snapper is added to the table's object.
			Set(community, "snapper", table.gameObject.AddComponent<EasySnapper>());
			var row = Prefab<PearlsPeril.AdventureClubs.Community.AdventureClubsCommunityItemView>();
			// Each club row scrolls its mutual friends in its own table.
			SceneFiles.Scrolling((Component)Field(row, "tableView"));
			Set(community, "clubItemPrefab", row);
			return community;
		}

		/// <summary>
		/// Finds the clubs list row whose club model has the given id, then lets the game run 0.2
		/// more so the row finishes showing.
		/// </summary>
		PearlsPeril.AdventureClubs.Community.AdventureClubsCommunityItemView ClubRow(AdventureClubsUIRoot clubsScreen, int club)
		{
			PearlsPeril.AdventureClubs.Community.AdventureClubsCommunityItemView row = null;
			// The row's club model may still be null while it fills, hence the null-conditional
			// read.
			Assert.True(game.RunUntil(() => (row = clubsScreen.GetComponentsInChildren<PearlsPeril.AdventureClubs.Community.AdventureClubsCommunityItemView>().FirstOrDefault(r => ((AdventureClubModel)Field(r, "club"))?.ClubId == club)) != null));
			// A predicate that never holds, so the call only lets the game run for the span its
			// second argument gives.
			game.RunUntil(() => false, 0.2f);
			return row;
		}

		/// <summary>
		/// A player without a club opens the clubs list, joins an open club from its profile, and
		/// lands on the quest tab.
		/// </summary>
		[Fact]
		public void APlayerWithoutAClubJoinsAnOpenClubFromTheClubsListThroughItsProfileAndLandsOnItsQuest()
		{
			int club = CreateClub("Open Doors");
			// The club exists on the server, but the player is not in it on either side.
			game.Server.Player["adventure_clubs"]["club_id"] = null;
			// The device also forgets the club.
			Get<AdventureClubsService>().MyClubId = 0;
			// Saves the join-club popup as seen now in the player's prefs.
			Get<IPlayerPrefsService>().Save(data => data.adventureClubsInfo.lastSeenJoinClubPopup = Now);
			var clubsScreen = OpenClubsScreenPastLanding();
			// Without a club the screen opens on the JoinClub tab.
			Assert.Equal(PearlsPeril.AdventureClubs.Components.AdventureClubTabType.JoinClub, Field(clubsScreen.TabNavigation, "activeTab"));
			var row = ClubRow(clubsScreen, club);
			Assert.Equal("Open Doors", ((UnityEngine.UI.Text)Field(row, "clubNameLabel")).text);
			Click((Component)Field(row, "itemButton"));
			// The profile popup holds the club profile view.
			var profile = Shown<PearlsPeril.AdventureClubs.Profile.AdventureClubsProfilePopupUIRoot>().GetComponentInChildren<PearlsPeril.AdventureClubs.Profile.AdventureClubsClubProfileView>();
			var join = (UnityEngine.UI.Button)Field(profile, "joinButton");
			// The profile is ready when the join button is shown and enabled and its content is
			// fully visible.
			Assert.True(game.RunUntil(() => join.gameObject.activeSelf && join.interactable && ((CanvasGroup)Field(profile, "content")).alpha == 1f));
			Click(join);
			var done = Shown<PearlsPeril.AdventureClubs.Shared.AdventureClubsGenericDialoguePopupUIRoot>();
			Assert.True(game.RunUntil(() => ((UnityEngine.UI.Button)Field(done, "confirmationButton")).gameObject.activeSelf));
			// The device and the server both hold the joined club.
			Assert.Equal((club, club), (Get<AdventureClubsService>().MyClubId, (int)game.Server.Player["adventure_clubs"]["club_id"]));
			done.CloseView();
			Assert.True(game.RunUntil(() => !game.SceneLoaded("AdventureClubsProfilePopupUI")));
			// Once the profile popup has unloaded, the screen shows the quest tab.
			Assert.Equal(PearlsPeril.AdventureClubs.Components.AdventureClubTabType.Quest, Field(clubsScreen.TabNavigation, "activeTab"));

			BackToIsland(clubsScreen);
			LeaveClub();
		}

		/// <summary>
		/// The clubs list shows the player's own club, opens its tab, and its invite sends friend
		/// 200 an invite.
		/// </summary>
		[Fact]
		public void TheClubsListShowsTheOwnClubFirstOpensItsTabAndItsInviteSendsTheChosenFriendAnInvite()
		{
			int club = CreateClub("Browsers");
			// Clears earlier sent invites so the count starts at zero.
			game.Server.SentInvites.Clear();
			var clubsScreen = OpenClubsScreen();
			Assert.True(game.RunUntil(() => clubsScreen.TabNavigation.IsVisible));
			Tab(clubsScreen, PearlsPeril.AdventureClubs.Components.AdventureClubTabType.Community);
			var row = ClubRow(clubsScreen, club);
			// The player's own club row shows its own-club state.
			Assert.True(((Component)Field(row, "myClubState")).gameObject.activeSelf);
			Click((Component)Field(row, "myClubItemButton"));
			// The own row's button switches to the MyClub tab.
			Assert.True(game.RunUntil(() => PearlsPeril.AdventureClubs.Components.AdventureClubTabType.MyClub.Equals(Field(clubsScreen.TabNavigation, "activeTab"))));
			PearlsPeril.AdventureClubs.Profile.AdventureClubsClubProfileView profile = null;
			// The profile is ready once its content is fully visible.
			Assert.True(game.RunUntil(() => (profile = clubsScreen.GetComponentInChildren<PearlsPeril.AdventureClubs.Profile.AdventureClubsClubProfileView>()) && ((CanvasGroup)Field(profile, "content")).alpha == 1f));
			Assert.Equal("Browsers", ((UnityEngine.UI.Text)Field(profile, "clubNameLabel")).text);

			Click((Component)Field(profile, "inviteButton"));
			var invite = Shown<AdventureClubsMFSUIRoot>();
			PearlsPeril.MultiFriendSelector.MFSSendGridCell bo = null;
			// The invite picker lists exactly one friend, the only one not in the club.
			Assert.True(game.RunUntil(() => (bo = invite.GetComponentsInChildren<PearlsPeril.MultiFriendSelector.MFSSendGridCell>().SingleOrDefault()) != null));
			// The whole list chosen: the friend not yet in the club.
			Click(((PearlsPeril.MultiFriendSelector.MFSSendGrid)Field(invite, "inviteSendGrid")).selectAllToggle);
			Click((Component)Field(invite, "sendButton"));
			// One invite reaches the server.
			Assert.True(game.RunUntil(() => game.Server.SentInvites.Count == 1));
			Assert.Equal(("200", club), ((string)game.Server.SentInvites[0]["user_id"], (int)game.Server.SentInvites[0]["club_id"]));
			invite.CloseView();

			BackToIsland(clubsScreen);
			LeaveClub();
		}

		/// <summary>
		/// Finds the tab of the given kind, including inactive ones, clicks its toggle and waits
		/// until it is the active tab.
		/// </summary>
		void Tab(AdventureClubsUIRoot clubsScreen, PearlsPeril.AdventureClubs.Components.AdventureClubTabType type)
		{
			// Single fails the test if the kind has no tab or more than one.
			var tab = clubsScreen.TabNavigation.GetComponentsInChildren<PearlsPeril.AdventureClubs.Components.AdventureClubsTab>(true).Single(t => t.TabType == type);
			Click((Component)Field(tab, "toggle"));
			// activeTab is compared through Equals, since Field returns the value boxed.
			Assert.True(game.RunUntil(() => type.Equals(Field(clubsScreen.TabNavigation, "activeTab"))));
		}

		// The clubs screen past its landing page, for a player without a club.
		AdventureClubsUIRoot OpenClubsScreenPastLanding()
		{
			// Opens the screen and presses the landing page's OK, waiting for the tab bar each
			// time.
			var clubsScreen = OpenClubsScreen();
			var landing = (GameObject)Field(clubsScreen, "landingPage");
			Assert.True(game.RunUntil(() => landing.activeSelf));
			((UnityEngine.UI.Button)Field(landing.GetComponent<PearlsPeril.AdventureClubs.Scripts.LandingPage.AdventureClubsLandingPageView>(), "okButton")).onClick.Invoke();
			// The tab bar shows once the landing page is dismissed.
			Assert.True(game.RunUntil(() => clubsScreen.TabNavigation.IsVisible));
			return clubsScreen;
		}

		/// <summary>
		/// The new club form creates the club on the server, takes its 100 coins once the club is
		/// made, and opens its quest.
		/// </summary>
		[Fact]
		public void TheNewClubFormCreatesTheClubOnTheServerChargesItsCostAfterwardsAndOpensItsQuest()
		{
			// A player with a club first leaves it, so the form is offered.
			if (Get<AdventureClubsService>().HasClub)
				LeaveClub();
			var clubsScreen = OpenClubsScreenPastLanding();
			Tab(clubsScreen, PearlsPeril.AdventureClubs.Components.AdventureClubTabType.NewClub);
			var form = clubsScreen.GetComponentInChildren<PearlsPeril.AdventureClubs.ClubCreation.AdventureClubsClubCreationView>();
			((UnityEngine.UI.InputField)Field(form, "clubNameInputField")).text = "Pearl Divers";
			((UnityEngine.UI.InputField)Field(form, "clubDescriptionInputField")).text = "We dive";
			// Clicks the right-hand membership type button before creating; the server then keeps
			// the club as open.
			Click((Component)Field(form, "membershipTypeButtonRight"));
			var gameData = Get<IGameStateService>().GameData;
			int coins = gameData.coins;
			// Creating shows the club started popup.
			Click((Component)Field(form, "createClubButton"));

			var started = Shown<PearlsPeril.AdventureClubs.Community.AdventureClubsClubStartedPopupUnlockUIRoot>();
			Assert.Equal("Pearl Divers", ((UnityEngine.UI.Text)Field(started, "clubNameTextField")).text);
			// The club costs 100 coins.
			Assert.Equal(coins - 100, gameData.coins);
			var kept = game.Server.PlayersClub;
			// The server keeps name, description, membership mode and crest.
			Assert.Equal(("Pearl Divers", "We dive", "open", "crest_1"), ((string)kept["name"], (string)kept["description"], (string)kept["membership_mode"], (string)kept["crest_id"]));
			started.CloseView();
			// Closing the popup switches to the quest tab.
			Assert.True(game.RunUntil(() => PearlsPeril.AdventureClubs.Components.AdventureClubTabType.Quest.Equals(Field(clubsScreen.TabNavigation, "activeTab"))));

			BackToIsland(clubsScreen);
			LeaveClub();
		}

		/// <summary>
		/// An expel the server refuses, because maintenance is on, shows no success and keeps the
		/// member on the device and on the server.
		/// </summary>
		[Fact]
		public void AnExpelTheServerDoesNotTakeShowsNoSuccessAndKeepsTheMember()
		{
			int club = CreateClub("Keepers");
			((JObject)game.Server.PlayersClub["members"])["200"] = new JObject { ["created_at"] = Now - 86400, ["badges"] = 3 };
			// Friend 200 added as a second member on the server.
			game.Server.PlayersClub["current_members"] = 2;
			var clubsScreen = OpenClubsScreen();
			Assert.True(game.RunUntil(() => clubsScreen.TabNavigation.IsVisible));
			Tab(clubsScreen, PearlsPeril.AdventureClubs.Components.AdventureClubTabType.MyClub);
			PearlsPeril.AdventureClubs.Components.AdventureClubsMemberItemView bo = null;
			Assert.True(game.RunUntil(() => (bo = clubsScreen.GetComponentsInChildren<PearlsPeril.AdventureClubs.Components.AdventureClubsMemberItemView>().FirstOrDefault(m => m.Member?.UID == "200")) != null));
			((UnityEngine.UI.Button)Field(bo, "button")).onClick.Invoke();
			Click((Component)Field(Shown<PearlsPeril.AdventureClubs.Profile.AdventureClubsProfilePopupUIRoot>().GetComponentInChildren<AdventureClubsMemberProfileView>(), "expelButton"));
			// The expel confirmation is sent while the server is down.
			ConfirmWhileTheServerIsDown(() => Get<AdventureClubsService>().GetClub(club).Members.Any(m => m.UID == "200") && game.Server.PlayersClub["members"]["200"] != null);
			LeaveClub();
		}

		/// <summary>
		/// Leaving a club while maintenance is on shows no success and keeps the club on the device
		/// and on the server.
		/// </summary>
		[Fact]
		public void LeavingAClubTheServerDoesNotTakeShowsNoSuccessAndKeepsTheClub()
		{
			int club = CreateClub("Stayers");
			var clubsScreen = OpenClubsScreen();
			Assert.True(game.RunUntil(() => clubsScreen.TabNavigation.IsVisible));
			Tab(clubsScreen, PearlsPeril.AdventureClubs.Components.AdventureClubTabType.MyClub);
			PearlsPeril.AdventureClubs.Profile.AdventureClubsClubProfileView profile = null;
			Assert.True(game.RunUntil(() => (profile = clubsScreen.GetComponentInChildren<PearlsPeril.AdventureClubs.Profile.AdventureClubsClubProfileView>()) && ((CanvasGroup)Field(profile, "content")).alpha == 1f));
			// The leave button shows a confirmation popup.
			Click((Component)Field(profile, "leaveClubButton"));
			// The club is still the player's on both sides.
			ConfirmWhileTheServerIsDown(() => Get<AdventureClubsService>().MyClubId == club && (int?)game.Server.Player["adventure_clubs"]["club_id"] == club);
			LeaveClub();
		}

		// The server goes down for maintenance as the player confirms the shown dialog: the game shows its page instead of
		// the success, and the page's button restarts the game (which takes from the server the quest's unlock this device
		// has not shown yet).
		void ConfirmWhileTheServerIsDown(Func<bool> kept)
		{
			// The confirmation popup shown by the action being tested.
			var confirm = Shown<GenericNotificationPopupRoot>();
			// Maintenance is turned on in the served features before confirming.
			var maintenance = new JObject { ["id"] = "maintenance", ["enabled"] = true };
			((JArray)game.Server.Config["features"]["standard"]).Add(maintenance);
			// The right button confirms the action.
			Click((Component)Field(confirm, "rightButton"));
			Assert.True(game.RunUntil(() => game.SceneLoaded("Maintenance")));
			// The check the test passed in is made while the maintenance page is up.
			Assert.True(kept());
			// The unlock flag is saved before the restart.
			bool unlocked = Get<IGameStateService>().GameData.adventure_clubs.tlq_unlocked;
			// Removed before the confirm press, so the restart reads a config without maintenance.
			maintenance.Remove();
			// The maintenance page's confirm button restarts the game.
			game.Press("confirmButton");
			HudTakesInput();
			// The saved flag is put back on the device after the restart.
			Get<IGameStateService>().GameData.adventure_clubs.tlq_unlocked = unlocked;
		}

		/// <summary>
		/// The club's head expels friend 200, then leaves the club, ending on the JoinClub tab.
		/// </summary>
		[Fact]
		public void TheHeadExpelsAMemberFromTheClubsMemberListAndThenLeavesTheClub()
		{
			CreateClub("Expellers");
			((JObject)game.Server.PlayersClub["members"])["200"] = new JObject { ["created_at"] = Now - 86400, ["badges"] = 3 };
			// Two members on the server: the head and friend 200.
			game.Server.PlayersClub["current_members"] = 2;
			var clubsScreen = OpenClubsScreen();
			Assert.True(game.RunUntil(() => clubsScreen.TabNavigation.IsVisible));
			Tab(clubsScreen, PearlsPeril.AdventureClubs.Components.AdventureClubTabType.MyClub);
			var profile = clubsScreen.GetComponentInChildren<PearlsPeril.AdventureClubs.Profile.AdventureClubsClubProfileView>();
			PearlsPeril.AdventureClubs.Components.AdventureClubsMemberItemView bo = null;
			Assert.True(game.RunUntil(() => (bo = profile.GetComponentsInChildren<PearlsPeril.AdventureClubs.Components.AdventureClubsMemberItemView>().FirstOrDefault(m => m.Member?.UID == "200")) != null));
			((UnityEngine.UI.Button)Field(bo, "button")).onClick.Invoke();
			var memberProfile = Shown<PearlsPeril.AdventureClubs.Profile.AdventureClubsProfilePopupUIRoot>().GetComponentInChildren<AdventureClubsMemberProfileView>();
			Click((Component)Field(memberProfile, "expelButton"));
			var confirm = Shown<GenericNotificationPopupRoot>();
			Click((Component)Field(confirm, "rightButton"));
			var done = Shown<PearlsPeril.AdventureClubs.Shared.AdventureClubsGenericDialoguePopupUIRoot>();
			Assert.True(game.RunUntil(() => ((UnityEngine.UI.Button)Field(done, "confirmationButton")).gameObject.activeSelf));
			// The server drops friend 200 from the members.
			Assert.Null(game.Server.PlayersClub["members"]["200"]);
			// One member is left on the server.
			Assert.Equal(1, (int)game.Server.PlayersClub["current_members"]);
			done.CloseView();
			Assert.True(game.RunUntil(() => !game.SceneLoaded("AdventureClubsProfilePopupUI") && !game.SceneLoaded("GenericNotificationPopup")));

			// The club's tab reloads its profile, which shows once the club's detail has come.
			var expelled = profile;
			// The profile is a new one, not the one before the expel, and is fully visible.
			Assert.True(game.RunUntil(() => (profile = clubsScreen.GetComponentInChildren<PearlsPeril.AdventureClubs.Profile.AdventureClubsClubProfileView>()) != expelled && profile && ((CanvasGroup)Field(profile, "content")).alpha == 1f));
			Click((Component)Field(profile, "leaveClubButton"));
			confirm = Shown<GenericNotificationPopupRoot>();
			Click((Component)Field(confirm, "rightButton"));
			done = Shown<PearlsPeril.AdventureClubs.Shared.AdventureClubsGenericDialoguePopupUIRoot>();
			Assert.True(game.RunUntil(() => ((UnityEngine.UI.Button)Field(done, "confirmationButton")).gameObject.activeSelf));
			// Leaving clears the club on the device.
			Assert.False(Get<AdventureClubsService>().HasClub);
			// The server's club id turns null.
			Assert.Null(game.Server.Player["adventure_clubs"]["club_id"].ToObject<int?>());
			done.CloseView();
			// Without a club the screen switches to JoinClub.
			Assert.True(game.RunUntil(() => PearlsPeril.AdventureClubs.Components.AdventureClubTabType.JoinClub.Equals(Field(clubsScreen.TabNavigation, "activeTab"))));
			BackToIsland(clubsScreen);
		}

		/// <summary>
		/// Pushes for other clubs are acknowledged, those for the player's club are kept, and the
		/// unread chat notice marks the Chat tab; a normally closed socket reconnects.
		/// </summary>
		[Fact]
		public void PushesOnTheIslandKeepTheOwnClubsNoticesAckTheOthersAndMarkTheUnreadChatOnTheClubsScreen()
		{
			int club = CreateClub("Pushers");
			// Collects every message the server receives on the socket.
			var acks = new List<string>();
			// The handler is removed right after the ack arrives.
			game.Server.SocketReceived += acks.Add;
			// n1 belongs to club 99, not the player's; n2 and n3 belong to the player's club.
			game.Server.Push("{ notifications: { n1: { family_id: 99, type: 'family_new_challenge' }, n2: { family_id: " + club + ", type: 'family_unread_chat_messages' }, n3: { family_id: " + club + ", type: 'family_task_completed' } } }");
			// Waits for exactly one message from the game.
			Assert.True(game.RunUntil(() => acks.Count == 1));
			game.Server.SocketReceived -= acks.Add;
			// The ack lists n1 only.
			Assert.Equal(new[] { "n1" }, JObject.Parse(acks[0])["request_ids"].Values<string>());
			// The player's club's notices are kept by the request service, in order.
			Assert.Equal(new[] { "n2", "n3" }, Get<AdventureClubsRequestService>().AdventureClubNotifications.Select(n => n.notificationId));
			// A planned restart of the server closes the socket normally: the game connects again, so later pushes still come.
			int opens = game.Server.SocketOpens;
			// Closes every socket normally.
			game.Server.CloseSockets();
			Assert.True(game.RunUntil(() => game.Server.SocketOpens == opens + 1));

			// The tutorials are marked done so the screen opens straight to its tabs.
			Get<IGameStateService>().GameData.adventure_clubs.unlock_tutorial_completed_at = 1;
			Get<IPlayerPrefsService>().Save(data => data.adventureClubsInfo.tlqTutorialCompletedAt = 1);
			HandInClubsScreen();
			PlayFirstChapter();
			Click((Component)Field(ClubsBuilding(), "featureIsoButton"));
			var clubsScreen = Shown<AdventureClubsUIRoot>();
			Assert.True(game.RunUntil(() => clubsScreen.TabNavigation.IsVisible));
			Assert.Equal(PearlsPeril.AdventureClubs.Components.AdventureClubTabType.Quest, Field(clubsScreen.TabNavigation, "activeTab"));
			var tabs = clubsScreen.TabNavigation.GetComponentsInChildren<PearlsPeril.AdventureClubs.Components.AdventureClubsTab>(true);
			// Only the Chat tab shows its notification marker.
			Assert.Equal(new[] { "Chat" }, tabs.Where(t => ((GameObject)Field(t, "notification")).activeSelf).Select(t => t.TabType.ToString()));

			((UnityEngine.UI.Button)Field(clubsScreen, "backToIslandButton")).onClick.Invoke();
			// The back button unloads the clubs screen while the loader scene is up.
			Assert.True(game.RunUntil(() => !game.SceneLoaded("AdventureClubsUI") && game.SceneLoaded("LoaderSceneUI")));
			LeaveClub();
		}

		// The clubs screen opened from its building on the island, with the unlock tutorial seen and the team quest introduced.
		AdventureClubsUIRoot OpenClubsScreen()
		{
			// Marks the unlock tutorial done on the device and the team quest tutorial in prefs,
			// so neither interrupts.
			Get<IGameStateService>().GameData.adventure_clubs.unlock_tutorial_completed_at = 1;
			Get<IPlayerPrefsService>().Save(data => data.adventureClubsInfo.tlqTutorialCompletedAt = 1);
			HandInClubsScreen();
			// The clubs open from the second chapter.
			PlayFirstChapter();
			// Clicks the clubs building's iso button.
			Click((Component)Field(ClubsBuilding(), "featureIsoButton"));
			return Shown<AdventureClubsUIRoot>();
		}

		void BackToIsland(Component screen)
		{
			// The scene's name is read before the click, since the screen goes away with it.
			string scene = screen.gameObject.scene.name;
			((UnityEngine.UI.Button)Field(screen, "backToIslandButton")).onClick.Invoke();
			PearlsPeril.Island.IslandRoot island = null;
			// Waits until the scene has unloaded and the island has finished loading.
			Assert.True(game.RunUntil(() => !game.SceneLoaded(scene) && (island = UnityEngine.Object.FindObjectOfType<PearlsPeril.Island.IslandRoot>()) != null && island.onFinishedLoading.WasDispatched));
		}

		/// <summary>
		/// Invites pushed while on the island show in the inbox once per club; accepting one makes
		/// it the player's club and switches to MyClub.
		/// </summary>
		[Fact]
		public void InvitesPushedOnTheIslandShowInTheInboxOncePerClubAndAcceptingOneMakesItThePlayersClub()
		{
			if (Get<AdventureClubsService>().HasClub)
				LeaveClub();
			// Three invites: two for club 7 and one for club 5.
			foreach (var (id, club) in new[] { ("i1", 7), ("i2", 7), ("i3", 5) })
				game.Server.ClubRequests.Add(JObject.Parse($"{{ request_id: '{id}', club_id: {club}, club_name: 'Club {club}', sender_id: '200', type: 'club_invite' }}"));
			// A push about the user makes the game fetch the requests again.
			game.Server.Push("{ user: 'changed' }");
			// The three requests become two, one per club.
			Assert.True(game.RunUntil(() => Get<AdventureClubsRequestService>().AdventureClubRequests.Count == 2));

			var clubsScreen = OpenClubsScreen();
			var landing = (GameObject)Field(clubsScreen, "landingPage");
			Assert.True(game.RunUntil(() => landing.activeSelf));
			((UnityEngine.UI.Button)Field(landing.GetComponent<PearlsPeril.AdventureClubs.Scripts.LandingPage.AdventureClubsLandingPageView>(), "okButton")).onClick.Invoke();
			var inboxButton = (PearlsPeril.AdventureClubs.Inbox.AdventureClubsInboxButton)Field(clubsScreen, "inboxButton");
			Assert.True(game.RunUntil(() => inboxButton.gameObject.activeSelf));
			// The inbox counter shows 2.
			Assert.Equal("2", ((TMPro.TextMeshProUGUI)Field(inboxButton, "counterLabel")).text);
			var rows = InboxRows(clubsScreen, 2);
			// The rows list club 7, then club 5.
			Assert.Equal(new[] { "Club 7", "Club 5" }, rows.Select(r => ((UnityEngine.UI.Text)Field(r, "headlineLabel")).text));

			// Accepts club 7's invite.
			var dialogue = Accept(rows[0]);
			Assert.Equal(7, Get<AdventureClubsService>().MyClubId);
			Assert.Equal(7, (int)game.Server.Player["adventure_clubs"]["club_id"]);
			dialogue.CloseView();
			Assert.True(game.RunUntil(() => !game.SceneLoaded("AdventureClubsInboxUI")));
			// Once the inbox has unloaded, the screen shows MyClub.
			Assert.Equal(PearlsPeril.AdventureClubs.Components.AdventureClubTabType.MyClub, Field(clubsScreen.TabNavigation, "activeTab"));

			BackToIsland(clubsScreen);
			// Clears the requests and the club on the server and the device.
			game.Server.ClubRequests.Clear();
			game.Server.Player["adventure_clubs"]["club_id"] = null;
			Get<AdventureClubsService>().MyClubId = 0;
		}

		// The inbox the clubs screen's button opens, its screens as their files hold them, once it lists the given number of requests.
		PearlsPeril.AdventureClubs.Scripts.Inbox.AdventureClubsInboxRequestCell[] InboxRows(AdventureClubsUIRoot clubsScreen, int requests)
		{
			// The inbox rows are made from the request cell prefab.
			Screen("AdventureClubsInboxUI", 0, fill: Fill, after: root => Set(root.GetComponent<AdventureClubsInboxUIRoot>(), "requestCellPrefab", Prefab<PearlsPeril.AdventureClubs.Scripts.Inbox.AdventureClubsInboxRequestCell>()));
			// The request dialogue's spinner is an empty RectTransform object.
			Screen("AdventureClubsRequestDialoguePopupUI", 0, fill: Fill, after: root => Set(root.GetComponent<PearlsPeril.AdventureClubs.Scripts.Inbox.AdventureClubsRequestDialoguePopupUIRoot>(), "prefabSpinner", Prefab<RectTransform>().gameObject));
			var inboxButton = (PearlsPeril.AdventureClubs.Inbox.AdventureClubsInboxButton)Field(clubsScreen, "inboxButton");
			Assert.True(game.RunUntil(() => inboxButton.gameObject.activeSelf));
			((UnityEngine.UI.Button)Field(inboxButton, "button")).onClick.Invoke();
			// The inbox's table view holds the request rows.
			var table = (Alsanor.UI.TableView)Field(Shown<AdventureClubsInboxUIRoot>(), "tableView");
			PearlsPeril.AdventureClubs.Scripts.Inbox.AdventureClubsInboxRequestCell[] rows = null;
			// Waits until the table holds the given number of rows.
			Assert.True(game.RunUntil(() => (rows = table.GetComponentsInChildren<PearlsPeril.AdventureClubs.Scripts.Inbox.AdventureClubsInboxRequestCell>()).Length == requests));
			return rows;
		}

		// A request's accept, whose dialogue shows once the server has answered.
		PearlsPeril.AdventureClubs.Scripts.Inbox.AdventureClubsRequestDialoguePopupUIRoot Accept(PearlsPeril.AdventureClubs.Scripts.Inbox.AdventureClubsInboxRequestCell row)
		{
			((UnityEngine.UI.Button)Field(row, "acceptButton")).onClick.Invoke();
			// The request dialogue shows after the accept.
			var dialogue = Shown<PearlsPeril.AdventureClubs.Scripts.Inbox.AdventureClubsRequestDialoguePopupUIRoot>();
			// The dialogue's confirmation shows once the server has answered.
			Assert.True(game.RunUntil(() => ((UnityEngine.UI.Button)Field(dialogue, "confirmationButton")).gameObject.activeSelf));
			return dialogue;
		}

		/// <summary>
		/// The club's head accepts friend 200's join request in the inbox, and the MyClub tab then
		/// lists him.
		/// </summary>
		[Fact]
		public void TheHeadAcceptsAFriendsJoinRequestInTheInboxAndTheClubsTabThenListsHimAsAMember()
		{
			int club = CreateClub("Heads");
			// A join request for the player's own club.
			game.Server.ClubRequests.Add(JObject.Parse($"{{ request_id: 'j1', club_id: {club}, club_name: 'Heads', sender_id: '200', type: 'club_join' }}"));
			// The push makes the game fetch the requests again.
			game.Server.Push("{ user: 'changed' }");
			Assert.True(game.RunUntil(() => Get<AdventureClubsRequestService>().AdventureClubRequests.Count == 1));
			var clubsScreen = OpenClubsScreen();
			Assert.True(game.RunUntil(() => clubsScreen.TabNavigation.IsVisible));
			// Accepts the only row and closes its dialogue.
			Accept(InboxRows(clubsScreen, 1)[0]).CloseView();
			// The inbox is closed too.
			Shown<AdventureClubsInboxUIRoot>().CloseView();
			Assert.True(game.RunUntil(() => !game.SceneLoaded("AdventureClubsInboxUI")));
			Tab(clubsScreen, PearlsPeril.AdventureClubs.Components.AdventureClubTabType.MyClub);
			// Friend 200 appears among the member rows.
			Assert.True(game.RunUntil(() => clubsScreen.GetComponentsInChildren<PearlsPeril.AdventureClubs.Components.AdventureClubsMemberItemView>().Any(m => m.Member?.UID == "200")));
			BackToIsland(clubsScreen);
			LeaveClub();
		}

		/// <summary>
		/// The clubs building opens the screen on JoinClub without a club, past its landing page,
		/// and on the quest with one; the visible tabs differ between the two.
		/// </summary>
		[Fact]
		public void TheClubsBuildingOpensTheClubsScreenOnJoiningWithoutAClubAndOnTheQuestWithOne()
		{
			if (Get<AdventureClubsService>().HasClub)
				LeaveClub();
			Get<IGameStateService>().GameData.adventure_clubs.unlock_tutorial_completed_at = 1;
			Get<IPlayerPrefsService>().Save(data => data.adventureClubsInfo.tlqTutorialCompletedAt = 1);
			HandInClubsScreen();
			// The building is looked up before the chapter is played.
			var building = ClubsBuilding();
			PlayFirstChapter();
			// After the first chapter the clubs feature is unlocked.
			Assert.True(Get<AdventureClubsService>().IsFeatureUnlocked);

			Click((Component)Field(building, "featureIsoButton"));
			var clubsScreen = Shown<AdventureClubsUIRoot>();
			var landing = (GameObject)Field(clubsScreen, "landingPage");
			Assert.True(game.RunUntil(() => landing.activeSelf));
			// While the landing page shows, the tab bar is hidden.
			Assert.False(clubsScreen.TabNavigation.IsVisible);
			((UnityEngine.UI.Button)Field(landing.GetComponent<PearlsPeril.AdventureClubs.Scripts.LandingPage.AdventureClubsLandingPageView>(), "okButton")).onClick.Invoke();
			Assert.True(game.RunUntil(() => clubsScreen.TabNavigation.IsVisible));
			Assert.False(landing.activeSelf);
			Assert.Equal(PearlsPeril.AdventureClubs.Components.AdventureClubTabType.JoinClub, Field(clubsScreen.TabNavigation, "activeTab"));
			var tabs = clubsScreen.TabNavigation.GetComponentsInChildren<PearlsPeril.AdventureClubs.Components.AdventureClubsTab>(true);
			// Without a club only the JoinClub and NewClub tabs show.
			Assert.Equal(new[] { "JoinClub", "NewClub" }, tabs.Where(t => t.IsVisible).Select(t => t.TabType.ToString()));

			// With a club, the building opens the screen again on the club's quest.
			CreateClub("Screeners");
			// Back to the island so the building reopens the screen.
			BackToIsland(clubsScreen);
			Click((Component)Field(ClubsBuilding(), "featureIsoButton"));
			clubsScreen = Shown<AdventureClubsUIRoot>();
			Assert.True(game.RunUntil(() => clubsScreen.TabNavigation.IsVisible));
			Assert.Equal(PearlsPeril.AdventureClubs.Components.AdventureClubTabType.Quest, Field(clubsScreen.TabNavigation, "activeTab"));
			tabs = clubsScreen.TabNavigation.GetComponentsInChildren<PearlsPeril.AdventureClubs.Components.AdventureClubsTab>(true);
			// With a club four tabs show, in this order.
			Assert.Equal(new[] { "Community", "MyClub", "Quest", "Chat" }, tabs.Where(t => t.IsVisible).Select(t => t.TabType.ToString()));
			var quest = clubsScreen.GetComponentInChildren<AdventureClubsTLQView>();
			Assert.NotNull(quest);
			Shown<AdventureClubsWeeklyQuestUnlockedPopupRoot>().CloseView();
			// Once its popup is closed the quest runs.
			Assert.True(game.RunUntil(() => ((AdventureClubsTLQStateMachine)Field(quest, "stateMachine")).State == State.QuestRunningIdle));

			((UnityEngine.UI.Button)Field(clubsScreen, "backToIslandButton")).onClick.Invoke();
			// The back button unloads the clubs screen while the loader scene is up.
			Assert.True(game.RunUntil(() => !game.SceneLoaded("AdventureClubsUI") && game.SceneLoaded("LoaderSceneUI")));
			LeaveClub();
		}

		// The first chapter's six scenes played (the clubs open from the second chapter).
		static void PlayFirstChapter()
		{
			// Adds the first chapter's six scenes.
			PlayChapters(1);
		}

		static void PlayChapters(int chapters)
		{
			// Counts up from the scenes already played, so played scenes are kept.
			var scenes = Get<IGameStateService>().GameData.scenes;
			// With one scene played and chapters = 3, indices 1 to 17 are added, ids "01-01-02" to
			// "01-03-06"; index 7 gives "01-02-02". With more already played nothing is added.
			for (int index = scenes.Count; index < chapters * 6; index++)
				scenes.Add(new SceneGameData { id = $"01-{index / 6 + 1:00}-{index % 6 + 1:00}", mastery = 1 });
		}

		// The clubs building on the island, as the island's iso scene holds it.
		PearlsPeril.AdventureClubs.Iso.AdventureClubsIsoButton ClubsBuilding() => IslandBuilding<PearlsPeril.AdventureClubs.Iso.AdventureClubsIsoButton>();

		// The island a screen's back button went to, up once it has finished loading and its loading screen (whose scene
		// a new object would otherwise go to) has closed.
		PearlsPeril.Island.IslandRoot Island()
		{
			// The island is up once its root has fired onFinishedLoading.
			PearlsPeril.Island.IslandRoot root = null;
			Assert.True(game.RunUntil(() => (root = UnityEngine.Object.FindObjectOfType<PearlsPeril.Island.IslandRoot>()) != null && root.onFinishedLoading.WasDispatched));
			return root;
		}

		// A feature's building on the island the player comes back to, whose scene files hold it.
		T IslandBuilding<T>() where T : Component
		{
			// Arrives on the island with its buildings, then finds the building of the given type,
			// including inactive ones.
			ArriveOnIsland();
			// The buildings are in the island's iso scene.
			return PPAdapters.SceneManager.Get<PearlsPeril.Island.IslandIsoRoot>().GetComponentInChildren<T>(true);
		}

		// The island the player comes back to by the HUD's play button and the scene browser's island button, its scene files
		// holding the clubs building and the tournament ship, a camera and the given popup triggers on the HUD's trigger
		// manager; up once its loading screen has closed.
		PearlsPeril.Island.IslandUIRoot ArriveOnIsland(params Type[] triggers)
		{
			// Waits for the HUD to take input before the arrival.
			HudTakesInput();
			var content = UnityEngine.SceneManagement.SceneManager.SceneContent;
			// The builders registered before this call are wrapped, not replaced.
			content.TryGetValue("IslandIso", out var iso);
			content.TryGetValue("IslandUI", out var hud);
			// The wrapped iso builder adds a main camera and, for the clubs building and the
			// tournament ship, a child named after the type.
			content["IslandIso"] = root =>
			{
				iso?.Invoke(root);
				// The camera is tagged MainCamera.
				SceneFiles.Child(root, "IslandCamera").AddComponent<Camera>().tag = "MainCamera";
				// One building per type.
				foreach (var type in new[] { typeof(PearlsPeril.AdventureClubs.Iso.AdventureClubsIsoButton), typeof(PearlsPeril.Tournament.Iso.TournamentIsoButton) })
				{
					var building = SceneFiles.Child(root, type.Name);
					// Inactive while its component is added and filled, active only once its
					// fields are set.
					building.SetActive(false);
					Fill(building.AddComponent(type), 0);
					// Activated only after its fields are filled.
					building.SetActive(true);
				}
			};
			// The wrapped HUD builder adds each given trigger to the HUD's trigger manager.
			content["IslandUI"] = root =>
			{
				hud?.Invoke(root);
				// Each trigger is a Type added as a component.
				foreach (var trigger in triggers)
					root.GetComponent<PearlsPeril.Island.IslandUIRoot>().triggerManager.gameObject.AddComponent(trigger);
			};
			// The island is reached again by the HUD's play button and the scene browser's island
			// button.
			IslandPopupsTests.ReturnToIsland(game);
			// The builders are put back, so a later arrival does not add the buildings twice.
			Restore(content, "IslandIso", iso);
			Restore(content, "IslandUI", hud);
			// The HUD root of the island arrived on.
			return PPAdapters.SceneManager.Get<PearlsPeril.Island.IslandUIRoot>();
		}

		static void Restore(Dictionary<string, Action<Transform>> content, string scene, Action<Transform> was)
		{
			// A scene that had no builder gets none again.
			if (was == null)
				content.Remove(scene);
			else
				content[scene] = was;
		}

		// Back on the island the HUD takes input once its popup triggers have run.
		void HudTakesInput()
		{
			// Polls until the island has finished loading, the HUD exists, its triggers are not
			// running and its blocking panel is hidden.
			PearlsPeril.Island.IslandRoot island = null;
			PearlsPeril.Island.IslandUIRoot hud = null;
			// All four checks hold at once.
			Assert.True(game.RunUntil(() => (island = UnityEngine.Object.FindObjectOfType<PearlsPeril.Island.IslandRoot>()) != null && island.onFinishedLoading.WasDispatched
				&& (hud = PPAdapters.SceneManager.Get<PearlsPeril.Island.IslandUIRoot>()) != null && !hud.triggerManager.IsExecuting && !hud.islandUIView.blockingPanel.activeSelf));
		}

		/// <summary>
		/// On arrival the clubs unlock tutorial shows its popup, points at the building and opens
		/// the clubs screen; once this is done it counts as seen and the HUD takes input.
		/// </summary>
		[Fact]
		public void OnArrivalTheClubsUnlockTutorialShowsItsPopupPointsAtTheBuildingOpensTheClubsScreenAndLeavesTheHudUsable()
		{
			if (Get<AdventureClubsService>().HasClub)
				LeaveClub();
			// A null completion time means the unlock tutorial is not yet done.
			Get<IGameStateService>().GameData.adventure_clubs.unlock_tutorial_completed_at = null;
			HandInClubsScreen();
			PlayFirstChapter();
			// The arrival adds the unlock tutorial's trigger.
			ArriveOnIsland(typeof(PearlsPeril.AdventureClubs.Tutorial.AdventureClubsUnlockTutorialTrigger));

			// Closing the unlock popup starts the overlay.
			Shown<PearlsPeril.AdventureClubs.Tutorial.AdventureClubsUnlockUIRoot>().CloseView();
			var overlay = Shown<PearlsPeril.Tutorial.SimpleTutorialOverlayRoot>();
			var building = PPAdapters.SceneManager.Get<PearlsPeril.Island.IslandIsoRoot>().GetComponentInChildren<PearlsPeril.AdventureClubs.Iso.AdventureClubsIsoButton>();
			Assert.True(game.RunUntil(() => overlay.FeatureButton.activeSelf));
			// The overlay's button sits on the building.
			Assert.Equal(building.transform.position, overlay.FeatureButton.transform.position);
			overlay.FeatureButton.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
			var welcome = Shown<PearlsPeril.AdventureClubs.Tutorial.AdventureClubsWelcomeUIRoot>();
			Assert.False(game.SceneLoaded("SimpleTutorialOverlay"));
			// Not seen until the welcome is closed.
			Assert.False(Get<AdventureClubsService>().HasSeenUnlockTutorial);
			welcome.CloseView();
			var clubsScreen = Shown<AdventureClubsUIRoot>();
			Assert.True(game.RunUntil(() => clubsScreen.TabNavigation.IsVisible));
			// Closing the welcome marks it seen.
			Assert.True(Get<AdventureClubsService>().HasSeenUnlockTutorial);
			Assert.Equal(PearlsPeril.AdventureClubs.Components.AdventureClubTabType.JoinClub, Field(clubsScreen.TabNavigation, "activeTab"));
			// Exactly one clubs screen.
			Assert.Single(UnityEngine.Object.FindObjectsOfType<AdventureClubsUIRoot>());

			BackToIsland(clubsScreen);
			HudTakesInput();
		}

		/// <summary>
		/// Sends a pointer click to the object's click handlers through the current event system.
		/// </summary>
		static void Click(Component button) => UnityEngine.EventSystems.ExecuteEvents.Execute(button.gameObject, new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current), UnityEngine.EventSystems.ExecuteEvents.pointerClickHandler);

		/// <summary>
		/// On arrival the tournament tutorial grants tickets and leads to the ship; the tutorial
		/// completes only on play, which takes a ticket, and the HUD takes input once back.
		/// </summary>
		[Fact]
		public void OnArrivalTheTournamentTutorialGrantsTicketsLeadsToTheShipAndTheScreenCompletesOnlyOnPlayAndLeavesTheHudUsable()
		{
			// The tournament's config is served and its round's scenes handed in.
			ServeTournament();
			HandInTournamentRound();
			PlayChapters(3);
			var tournaments = Get<PearlsPeril.Tournament.Service.TournamentService>();
			var resources = Get<IResourceManager>();
			// Tickets before the tutorial.
			int tickets = resources.Tickets;
			ArriveOnIsland(typeof(PearlsPeril.Tournament.Tutorial.TournamentTutorialTrigger));

			Shown<PearlsPeril.Tournament.TournamentUnlockUIRoot>().CloseView();
			// Closing the unlock popup grants 5 tickets.
			Assert.Equal(tickets + 5, resources.Tickets);
			var overlay = Shown<PearlsPeril.Tutorial.SimpleTutorialOverlayRoot>();
			var ship = PPAdapters.SceneManager.Get<PearlsPeril.Island.IslandIsoRoot>().GetComponentInChildren<PearlsPeril.Tournament.Iso.TournamentIsoButton>();
			Assert.True(ship.gameObject.activeSelf);
			// The overlay's button sits on the ship.
			Assert.Equal(ship.transform.position, overlay.FeatureButton.transform.position);
			overlay.FeatureButton.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
			var screen = Shown<PearlsPeril.Tournament.TournamentUIRoot>();
			var tutorial = screen.TournamentTutorial;
			// The dark layer's button advances the tutorial's steps.
			var darkLayer = ((GameObject)Field(tutorial, "darkLayer")).GetComponent<UnityEngine.UI.Button>();
			// Each step must show before the next.
			foreach (string step in new[] { "characterStep1", "characterStep2", "characterStep3" })
			{
				Assert.True(game.RunUntil(() => ((GameObject)Field(tutorial, step)).activeSelf), step);
				// The third step is left for the play button.
				if (step != "characterStep3")
					darkLayer.onClick.Invoke();
			}
			// Not completed before play.
			Assert.False(tournaments.IsTournamentTutorialCompleted);

			((UnityEngine.UI.Button)Field(screen, "playSceneButton")).onClick.Invoke();
			// Pressing play completes the tutorial.
			Assert.True(tournaments.IsTournamentTutorialCompleted);
			// Five granted, one taken: 4 more than before.
			Assert.Equal(tickets + 4, resources.Tickets);

			// The round takes the island's place; quitting it leads back to the tournament screen and from there to the island.
			var sceneManager = Get<Alsanor.UnityFramework.ISceneManager>();
			PearlsPeril.HOScene.TapToStartPopupRoot tapToStart = null;
			Assert.True(game.RunUntil(() => (tapToStart = sceneManager.Get<PearlsPeril.HOScene.TapToStartPopupRoot>()) != null && tapToStart.gameObject.activeSelf));
			// The island's iso scene unloads for the round.
			Assert.False(game.SceneLoaded("IslandIso"));
			Click(((GameObject)Field(tapToStart, "standardPanel")).GetComponent<UnityEngine.UI.Button>());
			Click(sceneManager.Get<PearlsPeril.Tournament.Game.TournamentHOSceneUIRoot>().pauseButton);
			Click((Component)Field(Shown<PearlsPeril.HOScene.HOScenePauseUIRoot>(), "quitButton"));
			Assert.True(game.RunUntil(() => !game.SceneLoaded("TournamentHOSceneGame")));
			// The server keeps the tutorial done and its tickets, which a restart reads back.
			Assert.Equal((1, tickets + 4), ((int)game.Server.Player["flags"] & 1, (int)game.Server.Player["inventory"].First(e => (int)e["id"] == 25)["amount"]));
			BackToIsland(Shown<PearlsPeril.Tournament.TournamentUIRoot>());
			HudTakesInput();
		}

		// The album's introduction: Edwin's and Pearl's scenes, each holding the character in its normal mood with its animation
		// and sprite, and the dialogue screen, whose two speech bubbles, coloured in turn, are images laid out on its canvas.
		static void HandInIntroduction()
		{
			// The two characters' scenes each hold a normal mood with an animation and a sprite.
			foreach (string character in new[] { "edwin", "pearl" })
				UnityEngine.SceneManagement.SceneManager.SceneContent[character] = holder =>
				{
					// The mood is a child named normal.
					var mood = SceneFiles.Child(holder, "normal");
					mood.AddComponent<Animation>();
					SceneFiles.Child(mood.transform, "sprite").AddComponent<SpriteRenderer>();
				};
			// The prologue dialogue screen's builder.
			Screen("PrologueUI", 3, after: root =>
			{
				var dialogue = root.GetComponent<PearlsPeril.Prologue.PrologueUIRoot>();
				// Bubble colours alternate between white and grey.
				dialogue.balloonColors = new[] { Color.white, Color.gray };
				// The shown bubble is one of the two, none before the first line.
				UnityEngine.Object.DestroyImmediate(dialogue.activeBubble.gameObject);
				dialogue.activeBubble = null;
				foreach (var bubble in new[] { dialogue.leftBubble, dialogue.rightBubble })
				{
					// Each bubble gets a RectTransform and a CanvasGroup, and its inner container
					// and arrow get images.
					bubble.gameObject.AddComponent<RectTransform>();
					bubble.gameObject.AddComponent<CanvasGroup>();
					foreach (string part in new[] { "innerContainer", "arrow" })
						((Component)Field(bubble, part)).gameObject.AddComponent<UnityEngine.UI.Image>();
				}
			});
		}

		/// <summary>
		/// On arrival the collections tutorial shows its popup and points at the collections
		/// button; pressing it opens the album with its introduction and marks the tutorial seen.
		/// </summary>
		[Fact]
		public void OnArrivalTheCollectionsTutorialShowsItsPopupPointsAtTheCollectionsButtonAndOpensTheAlbumWithItsIntroduction()
		{
			HandInIntroduction();
			PlayChapters(3);
			// The arrival adds the collections tutorial's trigger.
			ArriveOnIsland(typeof(PearlsPeril.Collections.CollectionsTutorialTrigger));

			Shown<PearlsPeril.Collections.CollectionsUnlockUIRoot>().CloseView();
			var overlay = Shown<TutorialOverlayRoot>();
			// Picks the overlay's highlighted collections button.
			var highlighted = overlay.GetComponentsInChildren<UnityEngine.UI.Button>().Single(b => b.name.StartsWith("collectionsButton("));
			// Not seen before the press.
			Assert.False(Get<PearlsPeril.Collections.CollectionsController>().HasSeenTutorial);
			highlighted.onClick.Invoke();
			var album = Shown<PearlsPeril.Collections.CollectionsUIRoot>();
			Assert.True(game.RunUntil(() => album.introductionView.gameObject.activeSelf && game.SceneLoaded("CollectionsIntro")));
			// Seen once the album shows its introduction.
			Assert.True(Get<PearlsPeril.Collections.CollectionsController>().HasSeenTutorial);
			// The overlay unloads once the album opens.
			Assert.False(game.SceneLoaded("TutorialOverlay"));
			album.onBackButtonSignal.Dispatch();
			HudTakesInput();
		}

		// A screen's scene: its root with the scene fields filled to the given depth.
		static void Screen(string scene, int depth, Action<Transform> more = null, Action<Transform> after = null, Action<Component, int> fill = null)
		{
			// Registers the scene's builder: the given step runs first, then the root's first
			// MonoBehaviour is filled to the given depth, with SceneFiles.Fill unless a fill is
			// given, then tables without scroll content get scrolling parts, then the after step
			// runs.
			UnityEngine.SceneManagement.SceneManager.SceneContent[scene] = root =>
			{
				// The builder's first step; for example, Screen("HOScenePauseUI", 3) only fills
				// the root's component to depth 3.
				more?.Invoke(root);
				(fill ?? ((c, d) => SceneFiles.Fill(c, d)))(root.GetComponents<MonoBehaviour>()[0], depth);
				// Tables whose scroll rect has no content, or that have no scroll rect, get
				// scrolling parts.
				foreach (var table in root.GetComponentsInChildren<Alsanor.UI.TableView>(true).Where(t => !t.GetComponent<UnityEngine.UI.ScrollRect>()?.content))
					SceneFiles.Scrolling(table);
				// The after step runs last, on filled fields.
				after?.Invoke(root);
			};
		}

		// The tournament's hidden-object scene 01-01-01 as its bundle holds it: four items of difficulty 0 and 1 apart from
		// each other, each with its sprite, and the scene's three clues.
		static void HiddenObjectScene(Transform holder)
		{
			// The root of a 1000 by 800 scene holding four items and three clues.
			var scene = new GameObject("HO_SCENE_ROOT").AddComponent<PearlsPeril.HOScene.AssetBundleHOScene>();
			scene.transform.SetParent(holder, false);
			// The scene's width.
			scene.width = 1000;
			scene.height = 800;
			string[] names = { "compass", "lantern", "anchor", "shell", "clue1", "clue2", "clue3" };
			// Items are placed in a row, 120 apart.
			for (int i = 0; i < names.Length; i++)
			{
				var item = new GameObject(names[i]).AddComponent<PearlsPeril.HOScene.AssetBundleHOItem>();
				item.transform.SetParent(scene.transform, false);
				// At x = 100 + 120 * i: compass at 100, clue3 at 820.
				item.transform.localPosition = new Vector3(100 + 120 * i, -400, 0);
				item.itemName = names[i];
				// Items 4 to 6 are the clues.
				item.clue = i >= 4;
				// Clues are ordered 1 to 3: clue1 is 1 and clue3 is 3.
				item.clueOrder = i >= 4 ? i - 3 : 0;
				// The four items alternate difficulty 0 and 1, and clues get -1: compass 0,
				// lantern 1, anchor 0, shell 1.
				item.difficulty = i >= 4 ? -1 : i % 2;
				item.itemSprite = new GameObject(names[i] + "_sprite").AddComponent<SpriteRenderer>();
				item.itemSprite.transform.SetParent(item.transform, false);
				// Each sprite is the placeholder asset keyed by the item's name.
				item.itemSprite.sprite = (Sprite)Placeholders.Asset(typeof(Sprite), names[i]);
				scene.items.Add(item);
			}
		}

		// The screens and the scenes a tournament round opens, as their files hold them.
		static void HandInTournamentRound()
		{
			// The round's game scene: a scene controller, effects, hint and penalty controllers,
			// and the scenes' general config.
			Screen("TournamentHOSceneGame", 2, root =>
			{
				var game = root.GetComponent<PearlsPeril.Tournament.Game.TournamentHOSceneGameRoot>();
				// The scene controller is added on the root.
				var controller = root.gameObject.AddComponent<PearlsPeril.Tournament.Game.TournamentHOSceneController>();
				// The effects are a child with HOEffectsPrefabs, filled one level deep.
				var effects = SceneFiles.Fill(SceneFiles.Child(root, "effects").AddComponent<HOEffectsPrefabs>(), 1);
				effects.itemPickup.AddComponent<SpriteRenderer>();
				effects.itemPickup.AddComponent<PearlsPeril.Shared.DestroyOnAnimationEvent>();
				effects.itemFoundParticleEffect.AddComponent<ParticleSystemRenderer>();
				effects.scoreParticles.AddComponent<MeshRenderer>();
				effects.scoreParticles.AddComponent<PearlsPeril.HOScene.FloatingPoints>();
				Set(controller, "effectsPrefabs", effects);
				// The hint controller is added on the root, filled two levels deep.
				var hints = SceneFiles.Fill(root.gameObject.AddComponent<PearlsPeril.Tournament.Game.TournamentHOSceneHintController>(), 2);
				Set(game, "hoSceneHintController", hints);
				Set(game, "penaltyScreenController", SceneFiles.Fill(root.gameObject.AddComponent<PearlsPeril.GameScenes.PenaltyScreenController>(), 1));
				// The general config is a TextAsset of JSON serialized by Json.NET.
				Set(game, "scenesGeneralConfigAsset", new TextAsset(Newtonsoft.Json.JsonConvert.SerializeObject(new
				{
					scene_reward = new { compare = new { } },
					objects_list = new[] { new { mastery = "0", items_for_difficulty = new[] { 2, 2, 0, 0, 0 } } },
				})));
			});
			// The scene's content is built by HiddenObjectScene.
			UnityEngine.SceneManagement.SceneManager.SceneContent["01-01-01"] = HiddenObjectScene;
			// The round's UI: each item to find gets a CanvasGroup, and each panel its two hint
			// buttons.
			Screen("TournamentHOSceneUI", 4, after: root =>
			{
				// Includes inactive items.
				foreach (var element in root.GetComponentsInChildren<PearlsPeril.HOScene.HiddenObjectToFindElement>(true))
					element.gameObject.AddComponent<CanvasGroup>();
				// The hint buttons are buttons of the screen's canvas.
				foreach (var panel in root.GetComponentsInChildren<PearlsPeril.HOScene.HiddenObjectsToFindPanel>(true))
					foreach (string hint in new[] { "hintButton", "oldHintButton" })
						Set(panel, hint, SceneFiles.Add(panel.transform, hint, typeof(PearlsPeril.HOScene.HOHintButton), 1));
			});
			// These screens are filled to the given depth only.
			Screen("HOSceneLoading", 3);
			// The tap-to-start popup's two panels are buttons.
			Screen("TapToStartPopup", 2, root =>
			{
				var popup = root.GetComponent<PearlsPeril.HOScene.TapToStartPopupRoot>();
				foreach (string panel in new[] { "standardPanel", "boosterTokenPanel" })
					Set(popup, panel, SceneFiles.Add(root, panel, typeof(UnityEngine.UI.Button), 1).gameObject);
			});
			Screen("HOScenePauseUI", 3);
			Screen("HOSceneScoreUI", 3);
			// The end score screen's animator gets a controller.
			Screen("HOSceneEndScoreUI", 3, root => root.GetComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController());
		}

		// The tournament's config as the server serves it: the scoring of a round with its difficulty patterns by
		// highscore, the hint cooldowns of a tournament round, and the rewards for the rounds played; the scene config of
		// its scene and the extra rewards' slots.
		static void ServeTournament()
		{
			// Writes the tournament's scoring config on the service directly.
			var scoring = Get<PearlsPeril.Tournament.Service.TournamentService>().TournamentScoringConfig;
			// Below 500 the hard pattern does not apply: 0 gives easy and 700 gives hard, as the
			// round test checks.
			scoring.difficulty_patterns = new List<PearlsPeril.Tournament.Config.TournamentDifficultyPattern>
			{
				new PearlsPeril.Tournament.Config.TournamentDifficultyPattern { id = "hard", min_score = 500, max_score = 1000, values = new List<int> { 3, 4 } },
				new PearlsPeril.Tournament.Config.TournamentDifficultyPattern { id = "easy", min_score = 0, max_score = 499, values = new List<int> { 0, 1 } },
			};
			// A difficulty's item score: 10 for difficulty 0, 20 for difficulty 1.
			scoring.difficulty_item_score = new List<int> { 10, 20, 30, 40, 50 };
			// The chain's times for the ios key.
			scoring.chain = new Dictionary<string, List<int>> { ["times_ios"] = new List<int> { 3000, 2000 } };
			// Completion score and time bonus.
			scoring.completion = new PearlsPeril.Tournament.Config.TournamentCompletionConfig { score = 100, time_bonus = 1 };
			scoring.time = new PearlsPeril.Tournament.Config.TournamentTimeConfig { start_score = 100, update_interval = 1000, decrease_score = 5, minimum_score = 0 };
			scoring.accuracy = new PearlsPeril.Tournament.Config.TournamentAccuracyConfig { start_accuracy = 70, decrease_accuracy = 10, minimum_accuracy = 0 };
			scoring.hints = new PearlsPeril.Tournament.Config.TournamentHintsConfig { start_hint = 50, decrease_hint = 10, minimum_hint = 0 };
			var config = Get<PearlsPeril.Config.IConfigService>();
			config.Get<PearlsPeril.Config.HintsConfig>()["tournament"] = new PearlsPeril.Config.HintsConfigEntry
			{
				manualHints = new List<PearlsPeril.Config.HintsConfigCooldownEntry> { new PearlsPeril.Config.HintsConfigCooldownEntry { cooldown = 10 } },
				automatedHints = new List<PearlsPeril.Config.HintsConfigCooldownEntry> { new PearlsPeril.Config.HintsConfigCooldownEntry { cooldown = 20 } },
			};
			// The rounds' rewards are replaced: 100 coins for the first round, 2 cash for the
			// third.
			var roundRewards = Get<PearlsPeril.Tournament.Service.TournamentService>().TournamentRoundReward;
			// Earlier rewards are cleared first.
			roundRewards.Clear();
			roundRewards.Add(new PearlsPeril.Tournament.Config.TournamentRoundReward { round = 1, rewards = new Dictionary<string, int> { ["coins"] = 100 } });
			roundRewards.Add(new PearlsPeril.Tournament.Config.TournamentRoundReward { round = 3, rewards = new Dictionary<string, int> { ["cash"] = 2 } });
			// The scene config of 01-01-01.
			var scene = config.Get<PearlsPeril.Config.ScenesConfig>().scenes.Single(c => c.id == "01-01-01");
			scene.mastery = new[] { 100, 200, 300, 400, 500 };
			scene.clues = new[] { 0, 50, 100 };
			// One slot combination of extra rewards, which hides none.
			var extraRewards = config.Get<PearlsPeril.Config.ExtraRewardsConfig>();
			// Adds one empty slot only if none exists.
			if (extraRewards.slots.Count == 0)
				extraRewards.slots.Add(new Dictionary<string, int>());
		}

		/// <summary>
		/// The leaderboard ranks friend 200 among the rivals with a cell per row; scrolled away and
		/// back, the rows reuse their cells and no new cell is made.
		/// </summary>
		[Fact]
		public void TheTournamentLeaderboardRanksTheFriendsScoreAmongTheRivalsWithACellPerRowReusedWhenTheyScrollBackIntoView()
		{
			// Friend 200 has played the running tournament.
			game.Server.Friends["200"]["tournament"] = JObject.Parse("{ id: 2, hscore: 1250, rounds: 1 }");
			// The tournament's config is served.
			ServeTournament();
			PlayChapters(3);
			var gameData = Get<IGameStateService>().GameData;
			int flags = gameData.flags;
			gameData.MarkTournamentTutorialCompleted();
			var ship = IslandBuilding<PearlsPeril.Tournament.Iso.TournamentIsoButton>();
			Click((Component)Field(ship, "featureIsoButton"));
			var screen = Shown<PearlsPeril.Tournament.TournamentUIRoot>();
			// The tournament screen's leaderboard panel.
			var leaderboard = (PearlsPeril.Tournament.TournamentLeaderboardPanel)Field(screen, "leaderboard");
			var table = leaderboard.tableView;

			// The player, the friend and the tournament's two rivals, highest score first: a cell for each, showing its row.
			Assert.True(game.RunUntil(() => table.virtualCells.Count(c => c.IsActive) == 4));
			// Four virtual cells in all.
			Assert.Equal(4, table.virtualCells.Count);
			var entries = (List<PearlsPeril.Leaderboard.LeaderboardEntry>)Field(leaderboard, "entries");
			// The highest score first; the friend's 1250 is second.
			Assert.Equal(new[] { 1500, 1250, 1200, 0 }, entries.Select(e => e.highscore));
			Assert.Equal("Bo", entries[1].user.first_name);
			// The data cells in virtual cell order.
			var cells = table.virtualCells.Select(c => c.DataCell).ToList();
			Assert.Equal(entries, cells.Select(c => (PearlsPeril.Leaderboard.LeaderboardEntry)Field(c, "entry")));
			// Each data cell sits in its virtual cell.
			Assert.All(cells.Zip(table.virtualCells), pair => Assert.Same(pair.Second.transform, pair.First.transform.parent));

			// Scrolled far away, the rows leave the view and their cells go to the pool; springing back, the rows take
			// their cells from the pool again and no new cell is made.
			var scroll = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) { scrollDelta = new Vector2(0, -1000) };
			// One step before the scroll.
			game.RunUntil(() => true);
			// A scroll of -1000 sends the rows out of view.
			UnityEngine.EventSystems.ExecuteEvents.Execute(table.gameObject, scroll, UnityEngine.EventSystems.ExecuteEvents.scrollHandler);
			// All cells are released.
			Assert.True(game.RunUntil(() => table.virtualCells.All(c => !c.IsActive && c.DataCell == null)));
			// Springing back, all cells are active again.
			Assert.True(game.RunUntil(() => table.virtualCells.All(c => c.IsActive)));
			// The same cells as before the scroll.
			Assert.Equal(cells.ToHashSet(), table.virtualCells.Select(c => c.DataCell).ToHashSet());
			Assert.Equal(entries, table.virtualCells.Select(c => (PearlsPeril.Leaderboard.LeaderboardEntry)Field(c.DataCell, "entry")));
			// Four cells created, none more.
			Assert.Equal(4, (int)Field(leaderboard, "numInstancesCreated"));

			((UnityEngine.UI.Button)Field(screen, "backToIslandButton")).onClick.Invoke();
			Assert.True(game.RunUntil(() => !game.SceneLoaded("TournamentUI")));
			// Removes the friend's tournament and restores the flags.
			game.Server.Friends["200"].Remove("tournament");
			gameData.flags = flags;
		}

		/// <summary>
		/// The server's ticket count is the amount of inventory entry 25, or 0 without an entry.
		/// </summary>
		int ServerTickets() => (int?)game.Server.Player["inventory"].FirstOrDefault(e => (int)e["id"] == 25)?["amount"] ?? 0;

		/// <summary>
		/// The ship opens the tournament; a round costs a ticket, is played by the easy pattern and
		/// its score is kept on the server with the first round's reward.
		/// </summary>
		[Fact]
		public void TheTournamentShipOpensTheTournamentWhereARoundCostsATicketIsPlayedByItsPatternAndCountsItsScoreOnTheServer()
		{
			ServeTournament();
			HandInTournamentRound();
			PlayChapters(3);
			var gameData = Get<IGameStateService>().GameData;
			int flags = gameData.flags;
			gameData.MarkTournamentTutorialCompleted();
			// Done on the server too, whose first round would grant the tutorial's tickets instead of taking one.
			int serverFlags = (int)game.Server.Player["flags"];
			// Bit 1 is set on the server.
			game.Server.Player["flags"] = serverFlags | 1;
			var tournaments = Get<PearlsPeril.Tournament.Service.TournamentService>();
			// 0 gives easy; 700 and 5000 give hard.
			Assert.Equal(new[] { "easy", "hard", "hard" }, new[] { 0, 700, 5000 }.Select(hscore =>
			{
				tournaments.TournamentData.hscore = hscore;
				return tournaments.TournamentDifficultyPattern.id;
			}));
			// Back to 0 for the easy pattern.
			tournaments.TournamentData.hscore = 0;

			var ship = IslandBuilding<PearlsPeril.Tournament.Iso.TournamentIsoButton>();
			Assert.True(ship.gameObject.activeSelf);
			// Two tickets, on the device and on the server.
			Get<IResourceManager>().AddResources(new[] { PearlsPeril.GameState.Resource.Material(25, 2) });
			// The server's inventory.
			var inventory = (Newtonsoft.Json.Linq.JArray)game.Server.Player["inventory"];
			// Adds entry 25 at 0 if missing.
			if (!inventory.Any(e => (int)e["id"] == 25))
				inventory.Add(new Newtonsoft.Json.Linq.JObject { ["cat"] = "material", ["id"] = 25, ["amount"] = 0 });
			var serverEntry = inventory.First(e => (int)e["id"] == 25);
			// Two tickets added on the server.
			serverEntry["amount"] = (int)serverEntry["amount"] + 2;
			// Tickets, server tickets and server coins before the round.
			int tickets = Get<IResourceManager>().Tickets, serverTickets = ServerTickets(), serverCoins = (int)game.Server.Player["coins"];
			Click((Component)Field(ship, "featureIsoButton"));
			var screen = Shown<PearlsPeril.Tournament.TournamentUIRoot>();
			Assert.False(game.SceneLoaded("IslandIso"));
			((UnityEngine.UI.Button)Field(screen, "playSceneButton")).onClick.Invoke();
			// Play takes a ticket on the device.
			Assert.Equal(tickets - 1, Get<IResourceManager>().Tickets);
			// The screen is blocked while the round loads.
			Assert.True(((GameObject)Field(screen, "blockingPanel")).activeSelf);

			// The round opens on its tap to start, once the server has taken the ticket for it.
			var sceneManager = Get<Alsanor.UnityFramework.ISceneManager>();
			PearlsPeril.HOScene.TapToStartPopupRoot tapToStart = null;
			// The tap-to-start popup shows.
			Assert.True(game.RunUntil(() => (tapToStart = sceneManager.Get<PearlsPeril.HOScene.TapToStartPopupRoot>()) != null && tapToStart.gameObject.activeSelf));
			// The server takes the ticket too.
			Assert.True(game.RunUntil(() => ServerTickets() == serverTickets - 1));
			// Starts the round.
			Click(((GameObject)Field(tapToStart, "standardPanel")).GetComponent<UnityEngine.UI.Button>());
			var round = sceneManager.Get<PearlsPeril.Tournament.Game.TournamentHOSceneGameRoot>();
			var controller = round.GetComponent<PearlsPeril.Tournament.Game.TournamentHOSceneController>();
			// The round's model.
			var model = (PearlsPeril.Tournament.Game.TournamentHOSceneModel)Field(round, "tournamentSceneModel");
			// The easy pattern: one item of difficulty 0, then one of difficulty 1; each is found by a tap on it.
			Assert.Equal(new[] { 0, 1 }, model.allFindableItems.Select(item => item.difficulty));
			// Taps until no item is left.
			while (model.allFindableItems.Count > 0)
			{
				// The first findable item.
				var item = model.GetCurrentlyFindableItems()[0];
				// The tap lands at the screen point of the sprite's centre.
				var tap = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) { position = controller.sceneCamera.WorldToScreenPoint(item.itemSprite.bounds.center) };
				UnityEngine.EventSystems.ExecuteEvents.Execute(controller.gameObject, tap, UnityEngine.EventSystems.ExecuteEvents.pointerClickHandler);
				// A found item is deactivated.
				Assert.False(item.gameObject.activeSelf);
				// One step between taps.
				game.RunUntil(() => true);
			}

			// All found: the score shows, and the server keeps it as the highscore with the round counted.
			var endScore = sceneManager.Get<PearlsPeril.HOScene.HOSceneEndScoreUIRoot>();
			// The end score shows.
			Assert.True(game.RunUntil(() => endScore.isActiveAndEnabled));
			int score = model.TotalScore;
			// More than the found items' 10 + 20.
			Assert.True(score > 10 + 20);
			// The server keeps the score as the highscore with one round.
			Assert.True(game.RunUntil(() => ((int)game.Server.Player["tournament"]["hscore"], (int)game.Server.Player["tournament"]["rounds"]) == (score, 1)));
			Assert.Equal((score, 1), (tournaments.TournamentData.hscore, tournaments.TournamentData.rounds));
			int coins = gameData.coins;
			Click((Component)Field(endScore, "continueButton"));
			// Back on the tournament screen the first round's reward is granted, on the server too.
			Assert.True(game.RunUntil(() => game.SceneLoaded("TournamentUI") && !game.SceneLoaded("TournamentHOSceneGame")));
			// The first round's 100 coins.
			Assert.True(game.RunUntil(() => gameData.coins == coins + 100));
			Assert.Equal(serverCoins + 100, (int)game.Server.Player["coins"]);
			screen = Shown<PearlsPeril.Tournament.TournamentUIRoot>();
			// Its plaque opens its chest and gets its checkmark.
			var plaque = ((GameObject)Field(screen, "milestonesContainer")).GetComponentsInChildren<PearlsPeril.Tournament.TournamentRoundRewardUIPlaque>().Single(p => p.Reward.round == 1);
			// The plaque's checkmark and opened chest show.
			Assert.True(game.RunUntil(() => ((GameObject)Field(plaque, "checkmark")).activeSelf && ((UnityEngine.UI.Image)Field(plaque, "progressBarChestOpened")).gameObject.activeSelf));
			((UnityEngine.UI.Button)Field(screen, "backToIslandButton")).onClick.Invoke();
			Assert.True(game.RunUntil(() => !game.SceneLoaded("TournamentUI")));
			// Restores flags on both sides.
			gameData.flags = flags;
			game.Server.Player["flags"] = serverFlags;
		}

		/// <summary>
		/// A new club the server refuses gives the create button back without charging.
		/// </summary>
		[Fact]
		public void ANewClubTheServerRefusesGivesTheFormsCreateButtonBackWithoutChargingItsCost()
		{
			if (Get<AdventureClubsService>().HasClub)
				LeaveClub();
			var clubsScreen = OpenClubsScreenPastLanding();
			Tab(clubsScreen, PearlsPeril.AdventureClubs.Components.AdventureClubTabType.NewClub);
			var form = clubsScreen.GetComponentInChildren<PearlsPeril.AdventureClubs.ClubCreation.AdventureClubsClubCreationView>();
			((UnityEngine.UI.InputField)Field(form, "clubNameInputField")).text = "Late Divers";
			((UnityEngine.UI.InputField)Field(form, "clubDescriptionInputField")).text = "We dive";
			// Meanwhile the player has joined a club on another device, so the server refuses the new one.
			game.Server.Player["adventure_clubs"]["club_id"] = 7;
			int coins = Get<IGameStateService>().GameData.coins;
			var create = (UnityEngine.UI.Button)Field(form, "createClubButton");
			var preloader = (GameObject)Field(form, "createClubPreloader");
			Click(create);
			// The preloader shows at once.
			Assert.True(preloader.activeSelf);
			// The button comes back and the preloader hides.
			Assert.True(game.RunUntil(() => create.gameObject.activeSelf && !preloader.activeSelf));
			// No coins taken.
			Assert.Equal(coins, Get<IGameStateService>().GameData.coins);
			// The server's club is cleared.
			game.Server.Player["adventure_clubs"]["club_id"] = null;
			BackToIsland(clubsScreen);
		}

		/// <summary>
		/// The member rows scrolled away and back show exactly one panel in each cell.
		/// </summary>
		[Fact]
		public void TheClubsMemberRowsScrolledAwayAndBackShowOnePanelInEachCell()
		{
			CreateClub("Scrollers");
			((JObject)game.Server.PlayersClub["members"])["200"] = new JObject { ["created_at"] = Now - 86400, ["badges"] = 3 };
			// Two members on the server.
			game.Server.PlayersClub["current_members"] = 2;
			var clubsScreen = OpenClubsScreen();
			Assert.True(game.RunUntil(() => clubsScreen.TabNavigation.IsVisible));
			// The member row prefab as its file holds it: its reuse id, and its panels hidden until a row shows one.
			var clubTab = clubsScreen.TabNavigation.GetComponentsInChildren<PearlsPeril.AdventureClubs.Components.AdventureClubsTab>(true).Single(t => t.TabType == PearlsPeril.AdventureClubs.Components.AdventureClubTabType.MyClub);
			// The MyClub tab's profile prefab's member row.
			var rowPrefab = (PearlsPeril.AdventureClubs.Components.AdventureClubsMemberItemView)Field(((GameObject)Field(clubTab, "contentPrefab")).GetComponent<PearlsPeril.AdventureClubs.Profile.AdventureClubsClubProfileView>(), "memberPrefab");
			// The reuse id of member rows.
			rowPrefab.reusableId = "member_item";
			string[] panels = { "memberPanel", "memberHeadPanel", "memberMePanel", "memberMeHeadPanel", "memberEmptyPanel" };
			// All panels hidden.
			foreach (string panel in panels)
				((Component)Field(rowPrefab, panel)).gameObject.SetActive(false);
			Tab(clubsScreen, PearlsPeril.AdventureClubs.Components.AdventureClubTabType.MyClub);
			var profile = clubsScreen.GetComponentInChildren<PearlsPeril.AdventureClubs.Profile.AdventureClubsClubProfileView>();
			var table = (Alsanor.UI.TableView)Field(profile, "tableView");
			// The rows shown in active cells.
			Func<List<PearlsPeril.AdventureClubs.Components.AdventureClubsMemberItemView>> rows = () => table.virtualCells.Where(c => c.IsActive && c.DataCell).Select(c => (PearlsPeril.AdventureClubs.Components.AdventureClubsMemberItemView)c.DataCell).ToList();
			// Panels shown in a row.
			Func<PearlsPeril.AdventureClubs.Components.AdventureClubsMemberItemView, int> panelsShown = row => panels.Count(panel => ((Component)Field(row, panel)).gameObject.activeSelf);
			// Two member rows, each showing a panel.
			Assert.True(game.RunUntil(() => rows().Count(r => r.Member != null) == 2 && rows().All(r => panelsShown(r) > 0)));
			int shown = rows().Count;
			// More rows than members.
			Assert.True(shown > 2);
			// One panel per row.
			Assert.All(rows(), row => Assert.Equal(1, panelsShown(row)));

			// Scrolled far away, the rows give their cells to the pool; springing back, each row takes a cell that showed another.
			var scroll = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) { scrollDelta = new Vector2(0, -1000) };
			game.RunUntil(() => true);
			// A scroll of -1000 sends the rows out of view.
			UnityEngine.EventSystems.ExecuteEvents.Execute(table.gameObject, scroll, UnityEngine.EventSystems.ExecuteEvents.scrollHandler);
			// All cells released.
			Assert.True(game.RunUntil(() => table.virtualCells.All(c => !c.IsActive && c.DataCell == null)));
			// As many rows as before.
			Assert.True(game.RunUntil(() => rows().Count == shown));
			// 30 cells created.
			Assert.Equal(30, (int)Field(profile, "numInstancesCreated"));
			Assert.All(rows(), row => Assert.Equal(1, panelsShown(row)));
			// Still two member rows.
			Assert.Equal(2, rows().Count(r => r.Member != null));

			BackToIsland(clubsScreen);
			LeaveClub();
		}
	}
}
