using System;
using System.Collections;
using Alsanor.Coroutines;
using PearlsPeril.Config;
using PearlsPeril.Localization;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Alsanor.Downloads;
using Alsanor.MinMVC;
using PearlsPeril.Backend;
using PearlsPeril.Bootstrap;
using PearlsPeril.Environment;
using PearlsPeril.GameService;
using PearlsPeril.GameState;
using PearlsPeril.GameStateServices;
using PearlsPeril.Island;
using PearlsPeril.Shared;
using UnityEngine;
using Xunit;

namespace PearlsPeril.Tests
{
	public class BootJobsTests
	{
		// The game's context as scene 0's Awake builds it, with the boot flow itself held back.
		static IContext CreateContext()
		{
			var bootstrap = new GameObject("Bootstrap");
			bootstrap.SetActive(false);
			GameContext.Create(bootstrap.AddComponent<BootstrapRoot>());
			return PPContext.Root;
		}

		// A backend that answers each request with the next reply given, and keeps what it was sent.
		sealed class Backend : IDisposable
		{
			readonly HttpListener listener = new HttpListener();
			public readonly string Url;
			public readonly ConcurrentQueue<(int status, string body)> Replies = new ConcurrentQueue<(int, string)>();
			public readonly ConcurrentQueue<(string path, Dictionary<string, string> form, string version)> Requests = new ConcurrentQueue<(string, Dictionary<string, string>, string)>();

			public Backend()
			{
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
				listener.Prefixes.Add(Url + "/");
				listener.Start();
				listener.BeginGetContext(Answer, null);
			}

			void Answer(IAsyncResult result)
			{
				if (!listener.IsListening)
					return;
				var context = listener.EndGetContext(result);
				listener.BeginGetContext(Answer, null);
				string body = new StreamReader(context.Request.InputStream).ReadToEnd();
				var form = body.Split('&').Select(pair => pair.Split('=')).ToDictionary(p => WebUtility.UrlDecode(p[0]), p => WebUtility.UrlDecode(p[1]));
				Requests.Enqueue((context.Request.Url.AbsolutePath, form, context.Request.Headers["X-PP-Version"]));
				(int status, string body) reply = Replies.TryDequeue(out var next) ? next : (200, "true");
				context.Response.StatusCode = reply.status;
				byte[] bytes = Encoding.UTF8.GetBytes(reply.body);
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
			}

			public void Dispose()
			{
				listener.Stop();
			}
		}

		// The class of each exception the game dispatches, as the error service reads it from the log.
		static List<string> DispatchedExceptions()
		{
			var classes = new List<string>();
			Engine.Logged += (message, type) =>
			{
				if (type == LogType.Exception)
					classes.Add(message.Split(new[] { ": ", "\n" }, StringSplitOptions.None)[0]);
			};
			return classes;
		}

		// Preboot's own steps: the bootstrap request, the manifests, the config and the texts.
		static IContext BootstrappedContext(GameRun game)
		{
			var context = CreateContext();
			bool done = false;
			context.Get<IWooroutineRunner>().StartCoroutine(Preboot(context), () => done = true);
			Assert.True(game.RunUntil(() => done));
			return context;
		}

		static IEnumerator Preboot(IContext context)
		{
			yield return context.Get<IWooroutineRunner>().StartCoroutine(context.Get<IBootstrapper>().Bootstrap());
			var bootstrapModel = context.Get<IBootstrapModel>();
			context.Get<PPDownloadService>().SetupManifestUrls(bootstrapModel.SbsManifestPrimaryUrl, bootstrapModel.SbsManifestFallbackUrl);
			yield return context.Get<IConfigService>().Load(bootstrapModel.ConfigBackendUrl);
			yield return context.Get<ILocalizationService>().Load();
		}

		static IContext ContextOn(Backend backend, IContext context = null)
		{
			context = context ?? CreateContext();
			context.Get<IEnvironment>().Config.backendUrl = backend.Url;
			context.Get<ISessionService>().SessionId = "sid";
			return context;
		}

		[Fact]
		public void B2_TheFacebookButtonLogsTheFacebookPlayerInThroughFbinitAndFbsetup()
		{
			try
			{
				using (var game = new GameRun())
				{
					var requests = new ConcurrentQueue<string>();
					game.Server.Logged += requests.Enqueue;
					game.Boot();
					Assert.True(game.RunUntil(() => UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Button>().Any(b => b.name == "facebookButton")));
					Facebook.Unity.FB.StandIn.SignIn("fb1", "Ann Lee", "token1", "[]");
					game.Press("facebookButton");
					Assert.True(game.RunUntil(() => game.SceneLoaded("AdvSceneCliffhanger")));
					Assert.Equal(new[] { "/android/fbinit", "/android/fbsetup" }, requests.Select(r => r.Split(' ')[1]).Where(r => r.StartsWith("/android/fb")));
					Assert.Equal("fb1", PPContext.Root.Get<IPlayerPrefsService>().Auth.userId);
					Assert.False(PPContext.Root.Get<IAuthenticationService>().HasMergebleState);
				}
			}
			finally
			{
				Facebook.Unity.FB.StandIn.SignOut();
			}
		}

		[Theory]
		[InlineData(4, 3, true)]
		[InlineData(0, 3, false)]
		[InlineData(4, 0, false)]
		public void B2_ADevicePlayerSignedInToFacebookIsOfferedAMergeOnlyWhenBothHaveProgress(int scenesPlayed, int devicePrestige, bool merge)
		{
			try
			{
				using (var game = new GameRun())
				{
					game.Boot();
					game.Press("playButton");
					Assert.True(game.RunUntil(() => game.SceneLoaded("AdvSceneCliffhanger")));
					game.Server.Player["scenes_played"] = scenesPlayed;
					game.Server.Player["prestige"] = devicePrestige;
					Facebook.Unity.FB.StandIn.SignIn("fb1", "Ann Lee", "token1", "[]");
					BootstrapRoot.Restart();
					Assert.True(game.RunUntil(() => PPContext.Root.Get<IPlayerPrefsService>().Auth.userId == "fb1" && PPContext.Root.Get<IGameStateService>().GameData != null));
					Assert.Equal(merge, PPContext.Root.Get<IAuthenticationService>().HasMergebleState);
					Assert.Equal(devicePrestige, PPContext.Root.Get<IPlayerPrefsService>().Data.deviceUserPrestige);
				}
			}
			finally
			{
				Facebook.Unity.FB.StandIn.SignOut();
			}
		}

		[Fact]
		public void B3_RequestsAreSignedSerializedAndCarryTheVersion()
		{
			using (var game = new GameRun())
			using (var backend = new Backend())
			{
				var service = ContextOn(backend).Get<IGeneralBackendService>();
				var first = service.FinishDailyPuzzle("s1", 1, "gold", "r");
				var second = service.FinishDailyPuzzle("s2", 2, "gold", "r");
				Assert.True(game.RunUntil(() => second.Completed));
				Assert.True(first.ReturnValue && second.ReturnValue);
				var requests = backend.Requests.ToArray();
				Assert.Equal(new[] { "/sid/1/daily_puzzle/reward", "/sid/2/daily_puzzle/reward" }, requests.Select(r => r.path));
				var form = requests[0].form;
				Assert.Contains("\"s1\"", form["data"]);
				Assert.Equal(SignatureProvider.GetMd5Hash(form["data"] + "sid"), form["sig"]);
				Assert.Equal("sid", form["session_id"]);
				Assert.StartsWith("ppandroid-v", requests[0].version);
			}
		}
	
		[Theory]
		[InlineData(200, "true", null)]
		[InlineData(200, "{\"success\":true}", null)]
		[InlineData(201, "", null)]
		[InlineData(200, "{\"success\":false}", "System.Exception")]
		[InlineData(503, "", "PearlsPeril.Backend.MaintenanceException")]
		[InlineData(200, "TheServerIsDownAndWeAreWorkingOnIt", "PearlsPeril.Backend.MaintenanceException")]
		[InlineData(400, "not enough gold", "Alsanor.Downloads.WWWDailyPuzzleResultException")]
		[InlineData(400, "invalid session token", "Alsanor.Downloads.WWWUnauthorizedResultException")]
		[InlineData(400, "invalid session token, invalid transaction id", "Alsanor.Downloads.WWWOutOfOrderResultException")]
		public void B3_WriteRepliesAreAcceptedOrMappedToExceptions(int status, string body, string exception)
		{
			using (var game = new GameRun())
			using (var backend = new Backend())
			{
				var service = ContextOn(backend).Get<IGeneralBackendService>();
				var dispatched = DispatchedExceptions();
				backend.Replies.Enqueue((status, body));
				var write = service.FinishDailyPuzzle("s1", 1, "gold", "r");
				game.RunUntil(() => write.Completed || dispatched.Count > 0, 5f);
				Assert.Equal(exception, dispatched.FirstOrDefault());
				Assert.Equal(exception == null, write.Completed);
			}
		}

		[Fact]
		public void B4_B5_MaintenanceReplyShowsThePageWhoseButtonRestartsTheGame()
		{
			using (var game = new GameRun())
			using (var backend = new Backend())
			{
				var service = ContextOn(backend, BootstrappedContext(game)).Get<IGeneralBackendService>();
				backend.Replies.Enqueue((503, ""));
				service.FinishDailyPuzzle("s1", 1, "gold", "r");
				Assert.True(game.RunUntil(() => game.SceneLoaded("Maintenance")));
				var context = PPContext.Root;
				game.Press("confirmButton");
				Assert.True(game.RunUntil(() => game.SceneLoaded("Login")));
				Assert.NotSame(context, PPContext.Root);
				Assert.False(game.SceneLoaded("Maintenance"));
			}
		}
	
		[Fact]
		public void B6_ABVariantsApplyToSectionsAlreadyRead()
		{
			using (var game = new GameRun())
			{
				var context = CreateContext();
				var config = context.Get<IConfigService>();
				config.Init("{\"features\":{\"default\":[{\"id\":\"maintenance\",\"enabled\":false}],\"on\":[{\"id\":\"maintenance\",\"enabled\":true}]},"
					+ "\"definitions_iso_items\":{\"default\":[{\"id\":\"hut\",\"lock\":3}]}}");
				var features = context.Get<IFeaturesService>();
				Assert.False(features.IsFeatureEnabled(FeatureType.MAINTENANCE));
				config.ApplyABTests(new Dictionary<string, string> { { "features", "on" }, { "isoItemConfigDict", "default" } });
				Assert.True(features.IsFeatureEnabled(FeatureType.MAINTENANCE));
				Assert.Equal(3, config.Get<IsoItemConfigDict>()["hut"].badge_lock);
			}
		}

		[Fact]
		public void B7_OldPrefsMigrateIntoTheSignedInUsersSave()
		{
			using (var game = new GameRun())
			{
				PPrefs.SetObject("auth", new DeviceAuthData { userId = "u1", tokenId = "t1" });
				PPrefs.SetValue("settings", "{\"zoomFactor\":400}");
				PPrefs.SetValue("u1|PlayerData", "{\"resetPopupSeen\":true}");
				PPrefs.SetValue("DEVICE_USER_PRESTIGE", 4);
				var context = CreateContext();
				Assert.Equal(0.5f, context.Get<ZoomModel>().CurrentZoom);
				var saved = PPrefs.GetObject<PlayerPrefsData>("u1");
				Assert.Equal(0.5f, saved.settings.zoomFactor);
				Assert.True(saved.playerData.resetPopupSeen);
				Assert.Equal(4, saved.deviceUserPrestige);
				Assert.Equal(3, saved.dataVersion);
				Assert.False(PPrefs.HasKey("settings") || PPrefs.HasKey("u1|PlayerData"));
			}
		}

		[Fact]
		public void B7_RemoveUserAndClearCacheFlagsActOnceAndKeepTheDeviceAccount()
		{
			using (var game = new GameRun())
			{
				PPrefs.SetObject("auth", new DeviceAuthData { userId = "u1", tokenId = "t1" });
				PPrefs.SetObject("fb-cache", new FacebookAuthData { userId = "fb1", tokenId = "t2" });
				PPrefs.SetObject("fb1", new PlayerPrefsData());
				PPrefs.SetValue(PlayerPrefsService.REMOVE_USER, 1);
				PPrefs.SetValue(PlayerPrefsService.CLEAR_CACHE, 1);
				var prefs = CreateContext().Get<IPlayerPrefsService>();
				Assert.Equal("u1", prefs.Auth.userId);
				Assert.False(PPrefs.HasKey("fb1"));
				Assert.Equal("u1", PPrefs.GetObject<DeviceAuthData>("auth").userId);
				Assert.Null(PPrefs.GetObject<FacebookAuthData>("fb-cache").userId);
				Assert.Equal("u1", new PlayerPrefsService().Auth.userId);
			}
		}
	
		const string EnergyConfigJson = "{\"energy_config\":{\"default\":{\"default_energy_refill\":180,\"max_energy\":100}},"
			+ "\"packs\":{\"default\":{\"packs\":{\"ticket\":[],\"unlimited_energy\":[]}}},"
			+ "\"energy_products\":{\"default\":{\"regular\":[],\"two_for_one\":[],\"free\":[],\"unlimited\":[],\"video\":[]}}}";

		// The game's context with a player holding the given state and the energy config read.
		static IContext PlayerContext(int cash, int badges, int energy, int tickets, int nextRefillAt = 0)
		{
			var context = CreateContext();
			context.Get<IConfigService>().Init(EnergyConfigJson);
			var inventory = new Inventory();
			inventory.AddAmount(25, tickets);
			context.Get<IGameStateService>().Init(new StartResponseData
			{
				ab_tests = new ABTestsState(),
				user = new GameStateData
				{
					cash = cash, badges = badges, inventory = inventory, booster_token_inventory = new BoosterTokenInventory(),
					energy = new Energy { amount = energy, next_refill_at = nextRefillAt }
				}
			});
			context.Get<EnergyManager>().Init();
			return context;
		}

		[Fact]
		public void B8_PayingTakesCurrenciesEnergyAndTicketsButNeverBadges()
		{
			using (var game = new GameRun())
			{
				var resources = PlayerContext(cash: 10, badges: 7, energy: 20, tickets: 2).Get<IResourceManager>();
				Assert.True(resources.Pay(new Price(Resource.Cash(4), Resource.Badges(5), Resource.Energy(5), Resource.Material(25, 1)), null, null));
				Assert.Equal(new[] { 6, 7, 15, 1 }, new[] { resources.Cash, resources.Badges, resources.GetNumAvailableResources(Resource.Energy(0)), resources.Tickets });
			}
		}

		[Theory]
		[InlineData(1, 5, "OutOfCurrencyUI")]
		[InlineData(10, 3, "PaymentError")]
		public void B8_AShortfallOpensTheOutOfCurrencyFlowForCashElseThePaymentError(int cash, int tickets, string scene)
		{
			using (var game = new GameRun())
			{
				var resources = PlayerContext(cash: cash, badges: 0, energy: 0, tickets: 2).Get<IResourceManager>();
				Assert.False(resources.Pay(new Price(Resource.Cash(5), Resource.Material(25, tickets)), null, null));
				Assert.True(game.RunUntil(() => game.SceneLoaded(scene), 5f));
				Assert.Equal(new[] { cash, 2 }, new[] { resources.Cash, resources.Tickets });
			}
		}

		[Fact]
		public void B9_AnOverdueScheduleGrantsOnePointPerElapsedPeriod()
		{
			using (var game = new GameRun())
			{
				int due = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 370;
				var energy = PlayerContext(0, 0, energy: 50, tickets: 0, nextRefillAt: due).Get<EnergyManager>();
				game.RunUntil(() => energy.CurrentEnergy > 53, 2f);
				Assert.Equal(53, energy.CurrentEnergy);
				Assert.Equal(due + 3 * 180, energy.gameStateService.GameData.energy.next_refill_at);
			}
		}

		[Fact]
		public void B9_FullEnergyClearsTheScheduleAndASpendStartsAFreshOne()
		{
			using (var game = new GameRun())
			{
				int now = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
				var energy = PlayerContext(0, 0, energy: 99, tickets: 0, nextRefillAt: now + 1).Get<EnergyManager>();
				var state = energy.gameStateService.GameData.energy;
				Assert.True(game.RunUntil(() => energy.CurrentEnergy == 100, 5f));
				Assert.Equal(0, state.next_refill_at);
				energy.ModifyEnergyBy(-1);
				Assert.InRange(state.next_refill_at - now, 180, 183);
				state.next_refill_at = now + 1;
				energy.ModifyEnergyBy(0);
				Assert.True(game.RunUntil(() => energy.CurrentEnergy == 100, 5f));
			}
		}
	
		[Theory]
		[InlineData(0f, "non_spender")]
		[InlineData(10f, "buyer")]
		[InlineData(60f, "big_spender")]
		[InlineData(250f, "vip")]
		public void B10_TheBuyerSegmentComesFromTheStartResponsesSpending(float spent, string segment)
		{
			using (var game = new GameRun())
			{
				var context = CreateContext();
				context.Get<IConfigService>().Init("{\"buyer_segmentation\":{\"default\":{\"big_spender\":{\"min_money_spent\":50},\"vip\":{\"min_money_spent\":200}}}}");
				context.Get<IGameStateService>().Init(new StartResponseData { money_spent_total = spent, user = new GameStateData() });
				Assert.Equal(segment, context.Get<IBuyerSegmentationService>().GetBuyerSegmentTag());
			}
		}

		[Fact]
		public void B10_TheIsoItemObserverPersistsMovesOfPlacedItems()
		{
			using (var game = new GameRun())
			using (var backend = new Backend())
			{
				var context = ContextOn(backend, PlayerContext(0, 0, 0, 0));
				var saved = new IsoItemSaveData { x = 1, y = 2 };
				context.Get<IGameStateService>().GameData.iso_items = new List<IsoItemSaveData> { saved };
				var observer = context.Create<IsoItemObserver>();
				var item = new IsoItem(new IsoItemConfig { id = "hut" }) { GridPosition = new IntVector2(3, 4) };
				item.PreviewConfig = new PreviewIsoItemConfig(PreviewType.Shop);
				observer.HandleGridPositionChanged(item, new IntVector2(1, 2));
				item.ResetPreviewConfig();
				observer.HandleGridPositionChanged(item, new IntVector2(1, 2));
				Assert.True(game.RunUntil(() => backend.Requests.Count > 0));
				game.RunUntil(() => false, 0.3f);
				Assert.Equal("/sid/1/iso/move", backend.Requests.Single().path);
				Assert.Equal((3, 4), (saved.x, saved.y));
			}
		}
	
		[Fact]
		public void B11_TheFirstActiveSeasonalThemeIsDownloadedOnlyAsAReturningPlayerBoots()
		{
			using (var game = new GameRun())
			{
				game.Server.Config["features"]["standard"] = Newtonsoft.Json.Linq.JArray.Parse("[{\"id\":\"theme\",\"enabled\":true}]");
				var now = DateTime.UtcNow;
				game.Server.Config["theme"]["standard"] = Newtonsoft.Json.Linq.JObject.FromObject(new { themes = new[]
				{
					new { id = "autumn", start = now.AddDays(-20), end = now.AddDays(-10) },
					new { id = "winter", start = now.AddDays(-1), end = now.AddDays(1) },
					new { id = "spring", start = now.AddDays(-2), end = now.AddDays(2) },
				} });
				GameServer.ServerData.Assets["themes/winter." + new MobileDevice().Resolution] = "";
				try
				{
					game.Boot();
					game.Press("playButton");
					Assert.True(game.RunUntil(() => game.SceneLoaded("AdvSceneCliffhanger")));
					Assert.Equal("default", PPContext.Root.Get<PearlsPeril.Theme.ThemeService>().CurrentTheme);
					game.Server.Player["scenes"][0]["mastery"] = 1;
					BootstrapRoot.Restart();
					Assert.True(game.RunUntil(() => game.SceneLoaded("Island")));
					Assert.Equal("winter", PPContext.Root.Get<PearlsPeril.Theme.ThemeService>().CurrentTheme);
				}
				finally
				{
					GameServer.ServerData.Assets.Remove("themes/winter." + new MobileDevice().Resolution);
				}
			}
		}

		[Fact]
		public void B15_TheDebugMenuMovesTheGameClockAndTheDevOverlayStaysOverEveryScene()
		{
			using (var game = new GameRun())
			{
				game.Boot();
				game.Press("playButton");
				Assert.True(game.RunUntil(() => game.SceneLoaded("AdvSceneCliffhanger")));
				Assert.NotNull(UnityEngine.Object.FindObjectOfType<DevOverlayRoot>());
				var time = PPContext.Root.Get<IPPTime>();
				PPAdapters.SceneManager.LoadScene<DebugMenuRoot>(true);
				Assert.True(game.RunUntil(() => game.SceneLoaded("DebugMenu")));
				int before = time.UtcNowEpoch;
				game.Press("FwdOneHourButton");
				Assert.InRange(time.UtcNowEpoch - before, 3600, 3610);
				game.Press("BackOneMinButton");
				Assert.InRange(time.UtcNowEpoch - before, 3540, 3550);
			}
		}

		[Fact]
		public void B12_TextsFillTheirPlaceholdersAndIconsAndAMissingKeyShowsItself()
		{
			using (var game = new GameRun())
			{
				var localization = CreateContext().Get<ILocalizationService>();
				localization.Init(new Dictionary<string, string> { { "hello", "Hi {name}, [[cash_icon]] {n}" } });
				Assert.Equal("Hi Ann, <sprite name=\"cash\"> 3", localization.GetText("hello", new LocaParam("name", "Ann"), new LocaParam("n", 3)));
				Assert.Equal("missing.key", localization.GetText("missing.key"));
				Assert.Equal(AlsanorSystemLanguage.English, localization.Language);
			}
		}

		[Fact]
		public void B16_AnUnexpectedServerErrorShowsThePopupWhoseButtonRestartsTheGame()
		{
			using (var game = new GameRun())
			using (var backend = new Backend())
			{
				var service = ContextOn(backend, BootstrappedContext(game)).Get<IGeneralBackendService>();
				var context = PPContext.Root;
				backend.Replies.Enqueue((400, "no such scene"));
				service.FinishDailyPuzzle("s1", 1, "gold", "r");
				Assert.True(game.RunUntil(() => UnityEngine.Object.FindObjectsOfType<TMPro.TextMeshProUGUI>().Any(t => t.text == "popup.android.exception.description")));
				Assert.Equal(0f, Time.timeScale);
				game.Press("leftButton");
				Assert.True(game.RunUntil(() => game.SceneLoaded("Login")));
				Assert.NotSame(context, PPContext.Root);
				Assert.Equal(1f, Time.timeScale);
			}
		}

		[Fact]
		public void F9_ClaimingAMissionTellsTheServerGivesItsRewardAndMovesToTheNext()
		{
			using (var game = new GameRun())
			using (var backend = new Backend())
			{
				var context = ContextOn(backend, PlayerContext(0, 0, 0, 0));
				context.Get<IConfigService>().Init(EnergyConfigJson.Substring(0, EnergyConfigJson.Length - 1) + ",\"missions_config\":{\"default\":[{\"id\":1,\"reward\":{\"coins\":50},\"tasks\":[]},{\"id\":2,\"reward\":{\"cash\":5},\"tasks\":[]}]}}");
				var missions = context.Get<MissionService>();
				Mission claimed = null, next = null;
				missions.missionClaimed.AddListener((c, n) => { claimed = c; next = n; });
				Assert.Equal(1, missions.CurrentMission.Id);
				missions.ClaimCurrentMission();
				Assert.True(game.RunUntil(() => backend.Requests.Count > 0));
				Assert.Equal("/sid/1/mission/claim_reward", backend.Requests.Single().path);
				Assert.Contains("1", backend.Requests.Single().form["data"]);
				Assert.Equal((1, 2, 1), (context.Get<IGameStateService>().GameData.mission, next.Id, claimed.Id));
				Assert.Equal(50, context.Get<IResourceManager>().Coins);
				missions.ClaimCurrentMission();
				Assert.False(missions.HasMoreMissions);
				Assert.Null(missions.CurrentMission);
			}
		}

		[Fact]
		public void F11_AFacebookPlayersFriendsLoadOnceAndUnknownIdsAreAskedOfTheGraph()
		{
			try
			{
				using (var game = new GameRun())
				{
					game.Boot();
					Assert.True(game.RunUntil(() => UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Button>().Any(b => b.name == "facebookButton")));
					Facebook.Unity.FB.StandIn.SignIn("fb1", "Ann Lee", "token1", "[{\"id\":\"f1\",\"name\":\"Bo Ek\",\"picture\":{\"data\":{\"is_silhouette\":false,\"url\":\"p1\"}}},{\"id\":\"f2\",\"name\":\"Cy Lu\",\"picture\":{\"data\":{\"is_silhouette\":false,\"url\":\"p2\"}}}]");
					game.Press("facebookButton");
					Assert.True(game.RunUntil(() => PPContext.Root.Get<IGameStateService>().GameData != null));
					var friends = PPContext.Root.Get<FriendsService>();
					var first = friends.GetFacebookFriends();
					var second = friends.GetFacebookFriends();
					Assert.True(game.RunUntil(() => second.Completed));
					Assert.Equal(new[] { "f1", "f2" }, first.ReturnValue.Select(f => f.id));
					Assert.Same(first.ReturnValue, second.ReturnValue);
					var users = friends.GetFacebookUsersForIds(new List<string> { "zz", "f2" });
					Assert.True(game.RunUntil(() => users.Completed));
					Assert.Equal(new[] { "f2" }, users.ReturnValue.Select(f => f.id));
					var backendFriends = friends.GetBackendFriends();
					Assert.True(game.RunUntil(() => backendFriends.Completed));
					Assert.Empty(backendFriends.ReturnValue);
				}
			}
			finally
			{
				Facebook.Unity.FB.StandIn.SignOut();
			}
		}

		[Fact]
		public void B13_B14_WithoutASignedInGameServiceTrackingLeavesItsIdOut()
		{
			using (var game = new GameRun())
			{
				var context = PlayerContext(cash: 10, badges: 0, energy: 20, tickets: 0);
				bool? signedIn = null;
				context.Get<IGameService>().Authenticate(success => signedIn = success);
				Assert.True(game.RunUntil(() => signedIn.HasValue, 2f));
				Assert.False(signedIn.Value);
				var parameters = context.Get<AppendTrackingParameters>().FromConfig(new TrackingCallConfig { gcs = "x", guid = "x", e = "x", cashct = "x", b = "x", pc = "" });
				Assert.Equal(new Dictionary<string, object> { { "e", 20 }, { "cashct", 10 }, { "b", "0" } }, parameters);
			}
		}

		[Fact]
		public void B17_TheOlderStartSceneSendsALoggedInDevicePlayerToTheIntro()
		{
			using (var game = new GameRun())
			{
				var context = BootstrappedContext(game);
				var account = context.Get<IBootstrapBackendService>().Init();
				Assert.True(game.RunUntil(() => account.Completed));
				var prefs = context.Get<IPlayerPrefsService>();
				prefs.UpdateAuth(prefs.DeviceAuth, account.ReturnValue.user_id, account.ReturnValue.token);
				var login = context.Get<IAuthenticationService>().Login();
				Assert.True(game.RunUntil(() => login.Completed));
				UnityEngine.SceneManagement.SceneManager.LoadScene("Start");
				Assert.True(game.RunUntil(() => game.SceneLoaded("AdvSceneCliffhanger")));
			}
		}
	}
}
