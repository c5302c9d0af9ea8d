/*
 * Runs the whole game against a local game server and checks its boot, login and early-session
 * behaviour end to end, one scenario per test. Each test makes a GameRun in a using block, edits
 * the served player or config JSON (game.Server.Player, game.Server.Config) before or between
 * boots, then drives the game with Boot, LogIn and Press and polls with RunUntil, which gives
 * false if its condition never holds within its wait. BootstrapRoot.Restart builds a new root
 * context, so tests read Context afresh after each restart and compare it with the old one to know
 * the restart is done. Static state shared across tests, such as the Facebook sign-in, served
 * assets, scene builders and the support inbox, is reset in finally blocks so one test's setup
 * cannot leak into the next.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using Alsanor.MinMVC;
using Newtonsoft.Json.Linq;
using PearlsPeril.Backend;
using PearlsPeril.GameState;
using PearlsPeril.GameStateServices;
using PearlsPeril.Island;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using UnityEngine;
using Xunit;

namespace PearlsPeril.Tests
{
	public class BootJobsTests
	{
		/// <summary>
		/// A property rather than a field, so every read returns the current root; a copy taken
		/// before a restart would go on pointing at the old context and its services.
		/// </summary>
		static IContext Context => PPContext.Root;

		/// The requests the server's stand-in answered, as "METHOD path status".
		static ConcurrentQueue<string> Requests(GameRun game)
		{
			var requests = new ConcurrentQueue<string>();
			// Only requests answered after this subscription are queued, so where it is called
			// matters: calling it after LogIn keeps the login traffic out of the count. Each entry
			// is "METHOD path status", which is why callers take Split(' ')[1] as the path.
			game.Server.Logged += requests.Enqueue;
			return requests;
		}

		/// Restarts the game as a player would, and waits until it has logged the same player in again.
		static void Restart(GameRun game)
		{
			var before = Context;
			BootstrapRoot.Restart();
			// Both conditions are needed: the context changes as soon as the restart begins, but
			// GameData is only set once the login has finished.
			Assert.True(game.RunUntil(() => Context != before && Context.Get<IGameStateService>().GameData != null));
		}

		[Fact]
		public void TheFacebookButtonLogsTheFacebookPlayerInThroughFbinitAndFbsetup()
		{
			try
			{
				using (var game = new GameRun())
				{
					var requests = Requests(game);
					game.Boot();
					Assert.True(game.RunUntil(() => UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Button>().Any(b => b.name == "facebookButton")));
					// The Facebook account must be signed in before the button is pressed, or the
					// button's login has no user to find.
					Facebook.Unity.FB.StandIn.SignIn("fb1", "Ann Lee", "token1", "[]");
					game.Press("facebookButton");
					Assert.True(game.RunUntil(() => game.SceneLoaded("AdvSceneCliffhanger")));
					// Only the /android/fb calls are kept, in the order they were answered, so
					// this checks that fbinit and fbsetup each ran once and in that order.
					Assert.Equal(new[] { "/android/fbinit", "/android/fbsetup" }, requests.Select(r => r.Split(' ')[1]).Where(r => r.StartsWith("/android/fb")));
					Assert.Equal("fb1", Context.Get<IPlayerPrefsService>().Auth.userId);
					Assert.False(Context.Get<IAuthenticationService>().HasMergebleState);
				}
			}
			finally
			{
				// The sign-in is static, so it is undone here even when an assertion above fails.
				Facebook.Unity.FB.StandIn.SignOut();
			}
		}

		[Theory]
		[InlineData(4, 3, true)]
		[InlineData(0, 3, false)]
		[InlineData(4, 0, false)]
		public void ADevicePlayerSignedInToFacebookIsOfferedAMergeOnlyWhenBothHaveProgress(int scenesPlayed, int devicePrestige, bool merge)
		{
			try
			{
				using (var game = new GameRun())
				{
					game.LogIn();
					game.Server.Player["scenes_played"] = scenesPlayed;
					game.Server.Player["prestige"] = devicePrestige;
					Facebook.Unity.FB.StandIn.SignIn("fb1", "Ann Lee", "token1", "[]");
					// The device player is logged in with progress on the server, and the restart
					// then finds a Facebook account signed in.
					BootstrapRoot.Restart();
					Assert.True(game.RunUntil(() => Context.Get<IPlayerPrefsService>().Auth.userId == "fb1" && Context.Get<IGameStateService>().GameData != null));
					Assert.Equal(merge, Context.Get<IAuthenticationService>().HasMergebleState);
					// The device prestige is kept in the prefs in all three cases, whether or not
					// a merge is offered.
					Assert.Equal(devicePrestige, Context.Get<IPlayerPrefsService>().Data.deviceUserPrestige);
				}
			}
			finally
			{
				Facebook.Unity.FB.StandIn.SignOut();
			}
		}

		[Fact]
		public void ADeviceAccountMergedElsewhereIsDroppedAndThePlayerLogsInAgain()
		{
			using (var game = new GameRun())
			{
				game.LogIn();
				string merged = Context.Get<IPlayerPrefsService>().Auth.userId;
				// From now on the server reports this device account as merged into another, so
				// the next login must drop it.
				game.Server.Merged.Add(merged);
				BootstrapRoot.Restart();
				// Pressing play after the restart starts a fresh device login, which must end with
				// a new user id.
				game.Press("playButton");
				Assert.True(game.RunUntil(() => game.SceneLoaded("AdvSceneCliffhanger") && Context.Get<IGameStateService>().GameData != null));
				Assert.NotEqual(merged, Context.Get<IPlayerPrefsService>().Auth.userId);
			}
		}

		[Fact]
		public void WhenEveryServedTournamentHasEndedTheStartStillRunsItsLaterSteps()
		{
			using (var game = new GameRun())
			{
				foreach (var tournament in game.Server.Config["tournament"]["standard"]["tournament_dates"])
					tournament["end_date"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 60;
				game.Server.Predictions["spender_segments"] = "whale";
				game.LogIn();
				// The predictions are asked for after the tournaments are set up.
				Assert.True(game.RunUntil(() => Context.Get<PearlsPeril.Magic8Ball.IBuyerSegmentationModel>().RawSegmentationData == "whale"));
			}
		}

		[Fact]
		public void AFailedFacebookSignInForgetsTheCachedFacebookAccountSoTheRestartOffersBothLogins()
		{
			try
			{
				using (var game = new GameRun())
				{
					// A cached Facebook account is already in the prefs before the game boots.
					PPrefs.SetObject("fb-cache", new FacebookAuthData { userId = "fb1", tokenId = "t1" });
					Facebook.Unity.FB.StandIn.SignIn("fb1", "Ann Lee", "token1", "[]");
					// The session's token stays, but Facebook no longer answers for its player.
					typeof(Facebook.Unity.FB.StandIn).GetField("Player", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
					game.Boot();
					// The alert is found by its text key, which is what the label shows here.
					Assert.True(game.RunUntil(() => UnityEngine.Object.FindObjectsOfType<TMPro.TextMeshProUGUI>().Any(t => t.text == "alert.general_facebook_error.desc")));
					// The cached entry still loads but with no user id, so the next start no
					// longer treats it as a known Facebook account.
					Assert.Null(PPrefs.GetObject<FacebookAuthData>("fb-cache").userId);
					// Dismissing the alert restarts the boot, which must then show both the
					// Facebook and the play button.
					game.Press("leftButton");
					Assert.True(game.RunUntil(() => UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Button>().Any(b => b.name == "facebookButton")));
					Assert.Contains(UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Button>(), b => b.name == "playButton");
				}
			}
			finally
			{
				Facebook.Unity.FB.StandIn.SignOut();
			}
		}

		[Fact]
		public void RequestsAreSignedAndSentOneAfterAnother()
		{
			using (var game = new GameRun())
			{
				game.LogIn();
				var requests = Requests(game);
				var backend = Context.Get<IGeneralBackendService>();
				// Both calls start before either finishes; waiting only for the second is enough
				// because they go out one after another, which the checks below confirm.
				var first = backend.FinishDailyPuzzle("s1", 1, "gold", "r");
				var second = backend.FinishDailyPuzzle("s2", 2, "gold", "r");
				Assert.True(game.RunUntil(() => second.Completed));
				Assert.True(first.ReturnValue && second.ReturnValue);
				var sent = requests.Where(r => r.Contains("/daily_puzzle/reward")).ToArray();
				Assert.Equal(2, sent.Length);
				Assert.All(sent, r => Assert.EndsWith(" 200", r));
				// The third '/'-separated piece of each logged line is a number, and the second
				// request's is exactly one more than the first's, so they were sent in that order
				// with consecutive values.
				Assert.Equal(int.Parse(sent[0].Split('/')[2]) + 1, int.Parse(sent[1].Split('/')[2]));
				// The server holds the later scene id, so the second call was applied after the
				// first.
				Assert.Equal("s2", (string)game.Server.Player["daily_puzzle"]["scene_id"]);
			}
		}

		[Fact]
		public void AMaintenanceReplyToTheFacebookSignInOpensTheMaintenancePage()
		{
			try
			{
				using (var game = new GameRun())
				{
					var requests = Requests(game);
					game.Boot();
					Assert.True(game.RunUntil(() => UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Button>().Any(b => b.name == "facebookButton")));
					// The server goes down for maintenance while the player signs in with Facebook.
					game.Server.Config["features"]["standard"] = JArray.Parse("""[ { "id": "maintenance", "enabled": true } ]""");
					Facebook.Unity.FB.StandIn.SignIn("fb1", "Ann Lee", "token1", "[]");
					game.Press("facebookButton");
					Assert.True(game.RunUntil(() => game.SceneLoaded("Maintenance")));
					// The sign-in asks for no retry of the reply's check: fbinit goes once, and fbsetup never.
					Assert.Equal(new[] { "/android/fbinit" }, requests.Select(r => r.Split(' ')[1]).Where(r => r.StartsWith("/android/fb")));
				}
			}
			finally
			{
				Facebook.Unity.FB.StandIn.SignOut();
			}
		}

		[Fact]
		public void InMaintenanceThePageShowsAndItsButtonRestartsTheGame()
		{
			using (var game = new GameRun())
			{
				// Here maintenance is on from the first boot, not switched on partway through a
				// login.
				game.Server.Config["features"]["standard"] = JArray.Parse("""[ { "id": "maintenance", "enabled": true } ]""");
				game.Boot();
				Assert.True(game.RunUntil(() => game.SceneLoaded("Maintenance")));
				// The page's texts load from the bundled copy: no not-connected alert covers the page, and the game runs.
				Assert.False(game.RunUntil(() => UnityEngine.Object.FindObjectsOfType<TMPro.TextMeshProUGUI>().Any(t => t.text == "alert.not_connected.desc"), 2f));
				// The game clock runs normally while the maintenance page shows.
				Assert.Equal(1f, Time.timeScale);
				var context = Context;
				game.Press("confirmButton");
				// The restart lands on the maintenance page again because the served config still
				// has maintenance on.
				Assert.True(game.RunUntil(() => Context != context && game.SceneLoaded("Maintenance")));
				Assert.Equal(1f, Time.timeScale);
			}
		}

		[Fact]
		public void AnABVariantChosenForThePlayerReplacesTheStandardSection()
		{
			using (var game = new GameRun())
			{
				// Only the "flight" section enables flight_crew, and no player is assigned to it
				// yet.
				game.Server.Config["features"]["flight"] = JArray.Parse("""[ { "id": "flight_crew", "enabled": true } ]""");
				game.LogIn();
				// Without an A/B assignment the standard section applies, so the feature is off.
				Assert.False(Context.Get<IFeaturesService>().IsFeatureEnabled(FeatureType.FLIGHT_CREW));
				// Records the player as being in the "flight" variant of "features"; the restart
				// then reads that section in place of the standard one.
				Context.Get<IPlayerPrefsService>().Save(data => data.debugInfo.abtests = new Dictionary<string, string> { { "features", "flight" } }, false);
				Restart(game);
				Assert.True(Context.Get<IFeaturesService>().IsFeatureEnabled(FeatureType.FLIGHT_CREW));
			}
		}

		[Fact]
		public void OldPrefsMigrateIntoTheSignedInUsersSave()
		{
			using (var game = new GameRun())
			{
				// Prefs in their old layout: the auth, a separate settings string, a per-user
				// PlayerData key and a loose prestige value.
				PPrefs.SetObject("auth", new DeviceAuthData { userId = "u1", tokenId = "t1" });
				PPrefs.SetValue("settings", "{\"zoomFactor\":400}");
				PPrefs.SetValue("u1|PlayerData", "{\"resetPopupSeen\":true}");
				PPrefs.SetValue("DEVICE_USER_PRESTIGE", 4);
				game.Boot();
				Assert.True(game.RunUntil(() => game.SceneLoaded("AdvSceneCliffhanger")));
				// The old zoom factor of 400 comes out as a current zoom of 0.5.
				Assert.Equal(0.5f, Context.Get<ZoomModel>().CurrentZoom);
				var saved = PPrefs.GetObject<PlayerPrefsData>("u1");
				// All old values end up in one save under the user id "u1", stamped with data
				// version 3.
				Assert.Equal((0.5f, true, 4, 3), (saved.settings.zoomFactor, saved.playerData.resetPopupSeen, saved.deviceUserPrestige, saved.dataVersion));
				// The old keys are removed once migrated, so a later boot does not migrate them a
				// second time.
				Assert.False(PPrefs.HasKey("settings") || PPrefs.HasKey("u1|PlayerData"));
			}
		}

		[Fact]
		public void RemoveUserAndClearCacheFlagsActOnceAndKeepTheDeviceAccount()
		{
			using (var game = new GameRun())
			{
				PPrefs.SetObject("auth", new DeviceAuthData { userId = "u1", tokenId = "t1" });
				PPrefs.SetObject("fb-cache", new FacebookAuthData { userId = "fb1", tokenId = "t2" });
				PPrefs.SetObject("fb1", new PlayerPrefsData());
				// Both flags are set together before the boot.
				PPrefs.SetValue(PlayerPrefsService.REMOVE_USER, 1);
				PPrefs.SetValue(PlayerPrefsService.CLEAR_CACHE, 1);
				game.Boot();
				Assert.True(game.RunUntil(() => game.SceneLoaded("AdvSceneCliffhanger")));
				// The flags are removed after use, so they act on one boot only; the Facebook
				// user's save is deleted with them.
				Assert.False(PPrefs.HasKey("fb1") || PPrefs.HasKey(PlayerPrefsService.REMOVE_USER) || PPrefs.HasKey(PlayerPrefsService.CLEAR_CACHE));
				Assert.Null(PPrefs.GetObject<FacebookAuthData>("fb-cache").userId);
				// The device account stays, and the boot logs it in.
				Assert.Equal("u1", Context.Get<IPlayerPrefsService>().Auth.userId);
			}
		}

		[Fact]
		public void PayingTakesCurrenciesAndTicketsButNeverBadgesAndACashShortfallOffersCurrency()
		{
			using (var game = new GameRun())
			{
				game.LogIn();
				// Badges and two units of material 25 are set on the server; the restart below is
				// what loads them into the game.
				game.Server.Player["badges"] = 7;
				game.Server.Player["inventory"] = JArray.Parse("""[ { "cat": "material", "id": 25, "amount": 2 } ]""");
				Restart(game);
				var resources = Context.Get<IResourceManager>();
				// The price mixes cash, badges, energy and one unit of material 25, and the
				// payment succeeds.
				Assert.True(resources.Pay(new Price(Resource.Cash(4), Resource.Badges(5), Resource.Energy(5), Resource.Material(25, 1)), null, null));
				// Worked from the starting values: cash 20 - 4 = 16, badges stay 7, energy 100 - 5
				// = 95, and material 25 (counted as Tickets) 2 - 1 = 1.
				Assert.Equal(new[] { 16, 7, 95, 1 }, new[] { resources.Cash, resources.Badges, resources.GetNumAvailableResources(Resource.Energy(0)), resources.Tickets });
				// 50 cash is more than the 16 left, so the payment fails and opens the
				// out-of-currency screen.
				Assert.False(resources.Pay(new Price(Resource.Cash(50)), null, null));
				Assert.True(game.RunUntil(() => game.SceneLoaded("OutOfCurrencyUI")));
				// A failed payment takes nothing.
				Assert.Equal(16, resources.Cash);
			}
		}

		[Fact]
		public void AnOverdueRefillGrantsOnePointPerElapsedPeriodAndFullEnergyClearsTheSchedule()
		{
			using (var game = new GameRun())
			{
				game.LogIn();
				// The next refill fell due 370 seconds ago.
				int due = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 370;
				game.Server.Player["energy"]["amount"] = 50;
				game.Server.Player["energy"]["next_refill_at"] = due;
				Restart(game);
				var energy = Context.Get<EnergyManager>();
				// With a period of 180 seconds, refills at due, due + 180 and due + 360 have all
				// passed within 370 seconds, so 3 points are granted: 50 becomes 53.
				Assert.True(game.RunUntil(() => energy.CurrentEnergy == 53));
				// The schedule moves on by the 3 granted periods, to the refill at due + 540,
				// still in the future.
				Assert.Equal(due + 3 * 180, Context.Get<IGameStateService>().GameData.energy.next_refill_at);
				// 53 + 47 = 100, full energy, after which the refill schedule is cleared to 0.
				energy.ModifyEnergyBy(47);
				Assert.True(game.RunUntil(() => Context.Get<IGameStateService>().GameData.energy.next_refill_at == 0));
			}
		}

		[Fact]
		public void ANewPlayerIsANonSpenderByTheServedSegmentsAndABuyerAfterAPurchaseAndARestart()
		{
			using (var game = new GameRun())
			{
				game.LogIn();
				// A freshly created player is tagged from the served segments as a non-spender.
				Assert.Equal("non_spender", Context.Get<IBuyerSegmentationService>().GetBuyerSegmentTag());
				// A pack paid in the store: the server keeps the money spent, which the next start hands back.
				UnityEngine.Purchasing.StandInStore.NextPurchaseSucceeds();
				Context.Get<PearlsPeril.Shop.IIAPController>().PurchaseProduct("com.game.standin.coins_1", null);
				// Waits for the purchase to be recorded in this session before restarting.
				Assert.True(game.RunUntil(() => Context.Get<IGameStateService>().GameData.UserBoughtDuringSession));
				Restart(game);
				// The tag changes only after the restart, when the server's record of the spend
				// comes back.
				Assert.Equal("buyer", Context.Get<IBuyerSegmentationService>().GetBuyerSegmentTag());
			}
		}

		[Fact]
		public void TheFirstActiveSeasonalThemeIsDownloadedOnlyAsAReturningPlayerBoots()
		{
			using (var game = new GameRun())
			{
				game.Server.Config["features"]["standard"] = JArray.Parse("[{\"id\":\"theme\",\"enabled\":true}]");
				var now = DateTime.UtcNow;
				// The first theme has ended, while winter and spring are both running; winter
				// comes first in the list, so it is the one chosen.
				game.Server.Config["theme"]["standard"] = JObject.FromObject(new { themes = new[]
				{
					new { id = "autumn", start = now.AddDays(-20), end = now.AddDays(-10) },
					new { id = "winter", start = now.AddDays(-1), end = now.AddDays(1) },
					new { id = "spring", start = now.AddDays(-2), end = now.AddDays(2) },
				} });
				// Serves a theme file for winter at this device's resolution so its download can
				// succeed; it is removed again in the finally block.
				GameServer.ServerData.Assets["themes/winter." + new MobileDevice().Resolution] = "";
				try
				{
					game.LogIn();
					// On the first login the player has no progress, so the default theme stays.
					Assert.Equal("default", Context.Get<PearlsPeril.Theme.ThemeService>().CurrentTheme);
					// Mastery on the first scene makes this a returning player for the next boot.
					game.Server.Player["scenes"][0]["mastery"] = 1;
					BootstrapRoot.Restart();
					Assert.True(game.RunUntil(() => game.SceneLoaded("Island")));
					Assert.Equal("winter", Context.Get<PearlsPeril.Theme.ThemeService>().CurrentTheme);
				}
				finally
				{
					GameServer.ServerData.Assets.Remove("themes/winter." + new MobileDevice().Resolution);
				}
			}
		}

		[Fact]
		public void ServedTextsFillTheirPlaceholdersAndIconsAndAMissingKeyShowsItself()
		{
			const string bundle = "locale/general.localization";
			string served = GameServer.ServerData.Assets[bundle];
			// Replaces the served localization bundle with one English file that holds a single
			// text with two placeholders and an icon tag.
			GameServer.ServerData.Assets[bundle] = new JObject { ["assets/locale/en.json"] = "{ \"hello\": \"Hi {name}, [[cash_icon]] {n}\" }" }.ToString();
			try
			{
				using (var game = new GameRun())
				{
					game.LogIn();
					var localization = Context.Get<ILocalizationService>();
					// Each placeholder takes its parameter's value and the icon tag becomes a
					// sprite tag: "{name}" takes the name, "[[cash_icon]]" becomes the cash sprite
					// and "{n}" becomes 3.
					Assert.Equal("Hi Ann, <sprite name=\"cash\"> 3", localization.GetText("hello", new LocaParam("name", "Ann"), new LocaParam("n", 3)));
					// A key with no text comes back as the key itself.
					Assert.Equal("missing.key", localization.GetText("missing.key"));
					Assert.Equal(AlsanorSystemLanguage.English, localization.Language);
				}
			}
			finally
			{
				// Puts back the served bundle so later tests see the usual texts.
				GameServer.ServerData.Assets[bundle] = served;
			}
		}

		[Fact]
		public void TheSessionStartCarriesTheSharedParametersAndTheEnvironment()
		{
			var listener = new HttpListener();
			// Opening a listener on port 0 lets the system pick a free port; the listener is
			// stopped at once so the HTTP listener can take that port.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
			probe.Stop();
			listener.Prefixes.Add(url);
			listener.Start();
			var calls = new ConcurrentQueue<string>();
			// Records each request's URL-decoded body and answers with an empty response until the
			// listener is closed.
			System.Threading.Tasks.Task.Run(() =>
			{
				while (listener.IsListening)
				{
					var context = listener.GetContext();
					calls.Enqueue(WebUtility.UrlDecode(new StreamReader(context.Request.InputStream).ReadToEnd()));
					context.Response.Close();
				}
			});
			try
			{
				using (var game = new GameRun())
				{
					string file = Path.Combine(Resources.Root, "EnvironmentConfig.json");
					var settings = JObject.Parse(File.ReadAllText(file));
					// Points the tracking URL at the local listener; "{0}" is where the game puts
					// the call's path.
					settings["trackingUrl"] = url + "{0}";
					File.WriteAllText(file, settings.ToString());
					game.LogIn();
					string start = null;
					// Waits for the session-start call, whose body begins with "call=pgr&".
					Assert.True(game.RunUntil(() => (start = calls.FirstOrDefault(c => c.StartsWith("call=pgr&"))) != null));
					// Parses the JSON that follows "data=", skipping those five characters.
					var data = JObject.Parse(start.Substring(start.IndexOf("data=") + 5));
					Assert.Equal((int)Alsanor.Services.Tracking.Parameters.Environment.Staging, (int)data["env"]);
					Assert.Equal(Context.Get<ISessionService>().DeviceUId, (string)data["native_device_id"]);
					// The shared parameters carry the player's current cash, 20 for a new player.
					Assert.Equal(20, (int)data["cashct"]);
				}
			}
			finally
			{
				listener.Close();
			}
		}

		[Fact]
		public void TheDebugMenuMovesTheGameClockAndTheDevOverlayStaysOverEveryScene()
		{
			using (var game = new GameRun())
			using (IslandJobsTests.IslandSceneFiles())
			{
				IslandJobsTests.Arrive(game, save => { });
				Assert.NotNull(UnityEngine.Object.FindObjectOfType<DevOverlayRoot>());
				var time = Context.Get<IPPTime>();
				// A staging build's settings open the debug menu.
				game.Press("settingsBtn");
				game.Press("debugButton");
				Assert.True(game.RunUntil(() => game.SceneLoaded("DebugMenu")));
				int before = time.UtcNowEpoch;
				game.Press("FwdOneHourButton");
				// One hour ahead, with up to 10 seconds allowed for real time passing during the
				// test.
				Assert.InRange(time.UtcNowEpoch - before, 3600, 3610);
				game.Press("BackOneMinButton");
				// One minute back from that, so 3600 - 60 = 3540 ahead of the start.
				Assert.InRange(time.UtcNowEpoch - before, 3540, 3550);
				// The clock override is switched on, then off, by its toggle.
				game.Press("OverrideToggle");
				// Switched on, the override holds the moved clock.
				Assert.InRange(DebugMiscView.OverrideTime - before, 3540, 3550);
				game.Press("OverrideToggle");
				// Switched off, the override goes back to 0.
				Assert.Equal(0, DebugMiscView.OverrideTime);
			}
		}

		[Fact]
		public void AStaleSessionShowsTheOtherDevicePopupWhoseButtonRestartsTheGame()
		{
			using (var game = new GameRun())
			using (IslandJobsTests.IslandSceneFiles())
			{
				// A bakery whose contract is due.
				IslandJobsTests.Arrive(game, save => ((JArray)save["iso_items"]).Add(JObject.Parse("""{ "type_id": 1, "x": 8, "y": 1, "level": 0, "finished_at": -1, "contract_finished_at": 5 }""")));
				var context = Context;
				var auth = context.Get<IPlayerPrefsService>().Auth;
				// The same account logs in on another device, which gives it a new session.
				using (var otherDevice = new HttpClient())
					otherDevice.PostAsync(game.Server.Url + "/android/setup", new FormUrlEncodedContent(new Dictionary<string, string>
					{
						["user_id"] = auth.userId, ["sig"] = SignatureProvider.GetMd5Hash(auth.userId + "gnine" + auth.tokenId),
					})).Wait();
				// The player collects the contract, which the server is told of.
				IslandJobsTests.Tap(game, 8, 1);
				Assert.True(game.RunUntil(() => UnityEngine.Object.FindObjectsOfType<TMPro.TextMeshProUGUI>().Any(t => t.text == "alert.android.other_device.desc")));
				// The game is paused while the popup shows.
				Assert.Equal(0f, Time.timeScale);
				game.Press("leftButton");
				// The popup's button restarts into a new context on the Login scene, and the clock
				// runs again.
				Assert.True(game.RunUntil(() => Context != context && game.SceneLoaded("Login")));
				Assert.Equal(1f, Time.timeScale);
			}
		}

		[Fact]
		public void ClaimingAMissionOnTheMissionsScreenTellsTheServerGivesItsRewardAndMovesToTheNext()
		{
			using (var game = new GameRun())
			using (IslandJobsTests.IslandSceneFiles())
			{
				// The sidebar's missions button shows the mission's progress.
				IslandJobsTests.Arrive(game, save => { }, config => config["missions_config"]["standard"] = JArray.Parse("""[ { "id": 1, "reward": { "coins": 50 }, "tasks": [] }, { "id": 2, "reward": { "cash": 5 }, "tasks": [] } ]"""),
					hud => hud.transform.root.GetComponent<IslandUIRoot>().islandLeftSidebar.missionsButton.gameObject.AddComponent<MissionsButton>());
				var requests = Requests(game);
				game.Press("missionsButton");
				Assert.True(game.RunUntil(() => UnityEngine.Object.FindObjectsOfType<TMPro.TextMeshProUGUI>().Any(t => t.text == "popup.ios.missions.claim")));
				game.Press("claimButton");
				// Waits for the server to accept the claim before checking the game and server
				// state.
				Assert.True(game.RunUntil(() => requests.Any(r => r.Contains("/mission/claim_reward 200"))));
				Assert.Equal(1, Context.Get<IGameStateService>().GameData.mission);
				Assert.Equal(2, Context.Get<MissionService>().CurrentMission.Id);
				// The first mission's reward of 50 coins on top of 1000 gives 1050.
				Assert.Equal(1050, Context.Get<IResourceManager>().Coins);
				Assert.Equal((1, 1050), ((int)game.Server.Player["mission"], (int)game.Server.Player["coins"]));
				// The last mission claimed, the sidebar's button goes.
				game.Press("claimButton");
				Assert.True(game.RunUntil(() => requests.Count(r => r.Contains("/mission/claim_reward 200")) == 2));
				Assert.False(UnityEngine.Object.FindObjectOfType<IslandUIRoot>().islandLeftSidebar.missionsButton.gameObject.activeSelf);
				// The second claim adds 5 cash to 20, giving 25, and moves the server to mission
				// 2.
				Assert.Equal((2, 25), ((int)game.Server.Player["mission"], (int)game.Server.Player["cash"]));
			}
		}

		[Fact]
		public void AFacebookPlayersFriendsLoadOnceAndUnknownIdsAreAskedOfTheGraph()
		{
			try
			{
				using (var game = new GameRun())
				{
					game.Boot();
					Assert.True(game.RunUntil(() => UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Button>().Any(b => b.name == "facebookButton")));
					// The signed-in account has two friends, f1 and f2.
					Facebook.Unity.FB.StandIn.SignIn("fb1", "Ann Lee", "token1", "[{\"id\":\"f1\",\"name\":\"Bo Ek\",\"picture\":{\"data\":{\"is_silhouette\":false,\"url\":\"p1\"}}},{\"id\":\"f2\",\"name\":\"Cy Lu\",\"picture\":{\"data\":{\"is_silhouette\":false,\"url\":\"p2\"}}}]");
					game.Press("facebookButton");
					Assert.True(game.RunUntil(() => Context.Get<IGameStateService>().GameData != null));
					var friends = Context.Get<FriendsService>();
					var first = friends.GetFacebookFriends();
					// Asked twice before the first answer arrives.
					var second = friends.GetFacebookFriends();
					Assert.True(game.RunUntil(() => second.Completed));
					Assert.Equal(new[] { "f1", "f2" }, first.ReturnValue.Select(f => f.id));
					// Both calls return the same list instance, so the friends were loaded once.
					Assert.Same(first.ReturnValue, second.ReturnValue);
					// "zz" is not among the friends and is asked of the graph, where it finds
					// nothing; only f2 comes back.
					var users = friends.GetFacebookUsersForIds(new List<string> { "zz", "f2" });
					Assert.True(game.RunUntil(() => users.Completed));
					Assert.Equal(new[] { "f2" }, users.ReturnValue.Select(f => f.id));
					var backendFriends = friends.GetBackendFriends();
					Assert.True(game.RunUntil(() => backendFriends.Completed));
					// The server knows no friends for this player.
					Assert.Empty(backendFriends.ReturnValue);
				}
			}
			finally
			{
				Facebook.Unity.FB.StandIn.SignOut();
			}
		}

		[Fact]
		public void EnergySentToAFriendFromTheFriendsBarStaysSentAfterARestart()
		{
			using (var social = new SocialIslandGame())
			{
				// The player sends energy to friend 200 from the friends bar: its button stays checked, also after a restart.
				var game = social.Game;
				// Prepares the Facebook side to accept the next request the game sends.
				Facebook.Unity.FB.StandIn.SendNextRequest();
				game.Press("sendEnergyBtn");
				// Once sent, no further energy request is available for friend "200".
				Assert.True(game.RunUntil(() => !Context.Get<FriendsService>().NextRequestAvailable("200", FacebookRequestService.RequestType.send_energy)));
				Restart(game);
				UnityEngine.UI.Button send = null;
				// After the restart the last send-energy button found must exist and be disabled,
				// showing the sent state was kept.
				Assert.True(game.RunUntil(() => (send = UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Button>().LastOrDefault(b => b.name == "sendEnergyBtn")) != null && !send.interactable));
			}
		}

		[Fact]
		public void ASupportMessageWithEmojiJustPastTheShortLengthShowsWholeInTheInbox()
		{
			Helpshift.HelpshiftInbox.StandIn.Clear();
			// The inbox tab as its scene holds it: a scroll view, and the message entry it clones.
			UnityEngine.SceneManagement.SceneManager.SceneContent["NotificationsInboxPopup"] = root =>
			{
				var popup = root.GetComponent<PearlsPeril.MultiFriendSelector.NotificationsInboxPopupRoot>();
				var inbox = (PearlsPeril.HelpShift.HelpshiftInboxView)typeof(PearlsPeril.MultiFriendSelector.NotificationsInboxPopupRoot).GetField("messagesView", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(popup);
				var fields = typeof(PearlsPeril.HelpShift.HelpshiftInboxView);
				var scroll = SceneFiles.Add(inbox.transform, "scrollRect", typeof(UnityEngine.UI.ScrollRect), 0);
				SceneFiles.Scrolling(scroll);
				fields.GetField("scrollRect", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(inbox, scroll);
				var assets = SceneFiles.Child(root, "Assets");
				// The template's parent is inactive so the template itself never shows as a
				// message.
				assets.SetActive(false);
				fields.GetField("messageListPrefab", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
					.SetValue(inbox, SceneFiles.Add(assets.transform, "message", typeof(PearlsPeril.HelpShift.HelpshiftInboxMessageListView), 2));
			};
			try
			{
				using (var game = new GameRun())
				{
					// 50 letters and three emoji: longer than the short text in UTF-16, shorter once the emoji are dropped.
					string body = new string('a', 50) + "\U0001F600\U0001F600\U0001F600";
					Helpshift.HelpshiftInbox.StandIn.Deliver("m1", "Welcome", body);
					game.LogIn();
					var opened = Context.Get<Alsanor.UnityFramework.ISceneManager>().LoadSceneAndAwaitInitialization<PearlsPeril.MultiFriendSelector.NotificationsInboxPopupRoot>(true);
					Assert.True(game.RunUntil(() => opened.Completed));
					opened.ReturnValue.Init(FacebookRequestService.RequestType.send_energy);
					Func<PearlsPeril.HelpShift.HelpshiftInboxMessageListView, string, string> text = (view, field) =>
						((UnityEngine.UI.Text)typeof(PearlsPeril.HelpShift.HelpshiftInboxMessageListView).GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(view)).text;
					var shown = UnityEngine.Object.FindObjectsOfType<PearlsPeril.HelpShift.HelpshiftInboxMessageListView>().Where(v => text(v, "title") == "Welcome").ToArray();
					// Exactly one message view shows the delivered message.
					Assert.Single(shown);
					// In UTF-16 the body is 50 + 3 × 2 = 56 units; the short text shows the 50
					// letters in full.
					Assert.Equal(new string('a', 50), text(shown[0], "bodyShort"));
				}
			}
			finally
			{
				// Removes the popup builder and empties the inbox so other tests get neither.
				UnityEngine.SceneManagement.SceneManager.SceneContent.Remove("NotificationsInboxPopup");
				Helpshift.HelpshiftInbox.StandIn.Clear();
			}
		}

		[Fact]
		public void TheOlderStartSceneSendsALoggedInDevicePlayerToTheIntro()
		{
			using (var game = new GameRun())
			{
				game.LogIn();
				// Loads the older start scene by hand after a device login.
				UnityEngine.SceneManagement.SceneManager.LoadScene("Start");
				Assert.True(game.RunUntil(() => game.SceneLoaded("Start")));
				// From there the logged-in player is sent on to the intro scene.
				Assert.True(game.RunUntil(() => game.SceneLoaded("AdvSceneCliffhanger")));
			}
		}
	}
}
