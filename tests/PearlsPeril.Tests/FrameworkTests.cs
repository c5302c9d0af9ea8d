/*
 * Tests for the game's framework parts: coroutines that return values, signals, timers, the
 * service context, scene loading, downloads, popup triggers, notifications, rewards, app links and
 * audio. Each test starts and ends with Engine.Reset. The simpler tests drive the engine by hand
 * through StepUntil. The rest boot the whole game inside a GameRun held in a using block and wait
 * on its RunUntil. Tests that change process-wide state (screen width, culture, served assets,
 * scene content hooks, log handlers) put it back in finally blocks so that later tests see the
 * defaults.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using Alsanor.Coroutines;
using Alsanor.Downloads;
using Alsanor.MinMVC;
using Alsanor.Signals;
using Alsanor.UnityFramework;
using GameServer;
using Newtonsoft.Json.Linq;
using PearlsPeril.Config;
using PearlsPeril.GameState;
using PearlsPeril.GameStateServices;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace PearlsPeril.Tests
{
	/// <summary>
	/// Records only the path of each tracked event and drops the parameters, so a test can compare
	/// the exact sequence of events.
	/// </summary>
	public class FwRecordingTracking : TrackingService
	{
		public readonly List<string> Tracked = new List<string>();

		public override void Track(string path, Dictionary<string, object> parameters = null)
		{
			Tracked.Add(path);
		}
	}

	public class FrameworkTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each test and disposes it afterwards, so the reset runs
		/// both before and after every test.
		/// </summary>
		public FrameworkTests()
		{
			Engine.Reset();
		}

		public void Dispose()
		{
			Engine.Reset();
		}

		/// <summary>
		/// Steps the engine one frame at a time until done holds or the frame budget runs out, then
		/// returns done's final answer. With the default 600 frames, a condition that is still
		/// false after the loop gives false, and the caller's Assert.True fails.
		/// </summary>
		static bool StepUntil(Func<bool> done, int frames = 600)
		{
			for (int i = 0; i < frames && !done(); i++)
			{
				Engine.Step();
				// Gives work on other threads time to progress between frames.
				Thread.Sleep(1);
			}
			return done();
		}

		/// <summary>
		/// Yields each value in turn; as a nested routine, its last value is what the outer
		/// routine's result should be.
		/// </summary>
		static IEnumerator Yields(params object[] values)
		{
			foreach (object value in values)
				yield return value;
		}

		static IEnumerator Nested()
		{
			yield return null;
			// A whole enumerator is yielded here, not a value; the test expects the result to come
			// from inside it.
			yield return Yields("inner", "last");
		}

		static IEnumerator Failing()
		{
			yield return "before";
			// The throw follows one yielded value, so the routine is already running when it
			// fails.
			throw new InvalidOperationException("broken");
		}

		[Fact]
		public void WooroutineResultIsTheLastValueYieldedThroughNestedRoutines()
		{
			Wooroutine<string> routine = PPAdapters.Routines.StartWooroutine<string>(Nested());
			Assert.True(StepUntil(() => routine.Completed));
			Assert.False(routine.HasError);
			// "inner" was also yielded, so only the final value counts as the result, not the
			// enumerator object.
			Assert.Equal("last", routine.ReturnValue);
		}

		[Fact]
		public void WooroutineErrorEndsItAndRethrowsOnReadingTheResult()
		{
			Wooroutine<string> completedWith = null;
			Wooroutine<string> routine = PPAdapters.Routines.StartWooroutine<string>(Failing(), r => completedWith = r);
			Assert.True(StepUntil(() => routine.Completed));
			// The completion callback receives the routine itself even though it ended with an
			// error.
			Assert.Same(routine, completedWith);
			Assert.IsType<InvalidOperationException>(routine.Exception);
			// Reading ReturnValue rethrows the stored exception type instead of returning a
			// default.
			Assert.Throws<InvalidOperationException>(() => routine.ReturnValue);
		}

		[Fact]
		public void AwaitSignalRunsLateListenersAtOnceUntilReset()
		{
			var signal = new AwaitSignal();
			int calls = 0;
			signal.AddListener(() => calls++);
			signal.Dispatch();
			// Once dispatched, the signal stays fired, so this late listener runs at once and
			// calls goes from 1 to 2.
			signal.AddListener(() => calls++);
			Assert.Equal(2, calls);
			signal.Reset();
			signal.AddListener(() => calls++);
			// After Reset a new listener waits for the next Dispatch.
			Assert.Equal(2, calls);
			signal.Dispatch();
			// calls rises only from 2 to 3, so this Dispatch runs just the listener added after
			// Reset and not the two earlier ones.
			Assert.Equal(3, calls);
		}

		[Fact]
		public void PPSignalOnceAndDisposableListenersLeaveAfterTheirTurn()
		{
			var signal = new PPSignal<int>();
			var heard = new List<string>();
			signal.AddListenerOnce(v => heard.Add("once" + v));
			IDisposable subscription = signal.AddDisposableListener(v => heard.Add("kept" + v));
			signal.Dispatch(1);
			subscription.Dispose();
			signal.Dispatch(2);
			// The once listener left after the first dispatch and the disposed one after Dispose,
			// so the second dispatch reaches no one.
			Assert.Equal(new[] { "once1", "kept1" }, heard);
		}

		[Fact]
		public void AListenerAddedAgainAfterTheFirstOneLeftIsCalledOncePerDispatch()
		{
			var pair = new Signal<int, int>();
			var plain = new Signal();
			var heard = new List<string>();
			Action<int, int> firstPair = (x, y) => heard.Add("first"), secondPair = (x, y) => heard.Add("pair" + x + y);
			Action first = () => heard.Add("first"), second = () => heard.Add("plain");
			pair.AddListener(firstPair);
			pair.AddListener(secondPair);
			pair.RemoveListener(firstPair);
			// secondPair is added a second time after firstPair was removed; the expected list
			// holds it once, so the repeated add must not cause a second call.
			pair.AddListener(secondPair);
			plain.AddListener(first);
			plain.AddListener(second);
			plain.RemoveListener(first);
			plain.AddListener(second);
			pair.Dispatch(1, 2);
			plain.Dispatch();
			Assert.Equal(new[] { "pair12", "plain" }, heard);
		}

		[Fact]
		public void ATimerFinishedEarlyCountsDownAndFinishesAgainWhenStartedAgain()
		{
			var timer = new UnityTimer(null, 0.01f);
			DateTime now = DateTime.UtcNow;
			int finished = 0, ticks = 0;
			timer.Finished += () => finished++;
			// The clock is a closure over now, so the test moves time by changing the local
			// instead of waiting.
			timer.Start(TimeSpan.FromSeconds(10), () => now);
			// Ends the 10 s countdown at once; this is the first of the two expected finishes.
			timer.Finish();
			Assert.True(StepUntil(() => !timer.IsRunning));
			timer.Updated += left => ticks++;
			timer.Start(TimeSpan.FromSeconds(10), () => now);
			Assert.True(StepUntil(() => ticks > 0));
			// Moving the clock 11 s past the start passes the 10 s span, so the restarted timer
			// must finish a second time.
			now = now.AddSeconds(11);
			Assert.True(StepUntil(() => finished == 2));
		}

		[Fact]
		public void TheScreenEventDispatcherSignalsTheNewSizeWhenTheWindowIsResized()
		{
			// Screen.width is shared by the whole process, so its old value is put back in
			// finally.
			int width = Screen.width;
			try
			{
				using (var game = new GameRun())
				{
					game.Boot();
					Assert.True(game.RunUntil(() => UnityEngine.Object.FindObjectsOfType<Button>().Any(b => b.name == "playButton")));
					var heard = new List<(int, int)>();
					PPContext.Root.Get<IScreenEventDispatcher>().OnResize.AddListener((w, h) => heard.Add((w, h)));
					Screen.width = 1280;
					Assert.True(game.RunUntil(() => heard.Count > 0, 3f));
					// Exactly one resize event, carrying the new width and the unchanged height.
					Assert.Equal((1280, Screen.height), heard.Single());
				}
			}
			finally
			{
				Screen.width = width;
			}
		}

		[Fact]
		public void TheGameContextKeepsOneInjectedInstancePerServiceUnlessRegisteredWithoutCache()
		{
			using (var game = new GameRun())
			{
				game.LogIn();
				IContext context = PPContext.Root;
				// A cached service gives the same instance on each Get, and the download service
				// holds that same injected environment; the leaderboard service gives a new
				// instance on every Get.
				Assert.Same(context.Get<IConfigService>(), context.Get<IConfigService>());
				Assert.Same(context.Get<PearlsPeril.Environment.IEnvironment>(), context.Get<PPDownloadService>().environment);
				Assert.NotSame(context.Get<PearlsPeril.Leaderboard.HOLeaderboardService>(), context.Get<PearlsPeril.Leaderboard.HOLeaderboardService>());
			}
		}

		[Fact]
		public void ConcurrentLoadsOfAScreenShareOneRootWhichTheBackButtonCloses()
		{
			using (var game = new GameRun())
			{
				game.LogIn();
				var sceneManager = PPContext.Root.Get<ISceneManager>();
				DebugMenuRoot calledBack = null;
				var first = sceneManager.LoadScene<DebugMenuRoot>(true);
				// Both loads start before either completes, and the second passes a callback; the
				// asserts expect one shared root that is handed to the callback, registered with
				// the scene manager and present only once.
				var second = sceneManager.LoadScene<DebugMenuRoot>(true, root => calledBack = root);
				Assert.True(sceneManager.IsLoading<DebugMenuRoot>());
				Assert.True(game.RunUntil(() => first.Completed && second.Completed));
				Assert.Same(first.ReturnValue, second.ReturnValue);
				Assert.Same(first.ReturnValue, calledBack);
				Assert.Same(first.ReturnValue, sceneManager.Get<DebugMenuRoot>());
				Assert.Single(UnityEngine.Object.FindObjectsOfType<DebugMenuRoot>());
				// Cancel works as the back button here; the debug menu scene must then unload.
				Input.PressButton("Cancel");
				Assert.True(game.RunUntil(() => !game.SceneLoaded("DebugMenu")));
			}
		}

		[Fact]
		public void AMissingFileFailsWithItsOwnErrorOnceTheConnectionChecksReachTheAddressTheSettingsName()
		{
			using (var game = new GameRun())
			{
				game.Boot();
				Assert.True(game.RunUntil(() => UnityEngine.Object.FindObjectsOfType<Button>().Any(b => b.name == "playButton")));
				int attempts = 0;
				// The counter is raised with Interlocked because the server's log handler may run
				// off the test thread.
				game.Server.Logged += line => { if (line.Contains("missing.json")) Interlocked.Increment(ref attempts); };
				var request = PPContext.Root.Get<PPDownloadService>().LoadAssets(new[] { new LoadUrl("missing.json", game.Server.Url + "/assets/missing.json") });
				Assert.True(game.RunUntil(() => request.IsFinished));
				Assert.IsType<WWWErrorException>(request.Failures.Single().wooroutine.Exception);
				// Three requests for the missing file reach the server before the load fails with
				// its own error type.
				Assert.Equal(3, attempts);
			}
		}

		[Fact]
		public void TheIslandsTriggerManagerRunsUnconfiguredTriggersFirstThenConfiguredOnesUpToTheCap()
		{
			var content = UnityEngine.SceneManagement.SceneManager.SceneContent;
			// The bundle name and the file paths both carry the device's resolution, so they agree
			// with each other for this device.
			string bundle = "whats_new/castle." + new MobileDevice().Resolution, files = "assets/content/whats_new/" + new MobileDevice().Resolution + "/";
			// A bundle whose bytes are a JSON object of file name and content, which the
			// AssetBundle stub loads as text assets: an empty text table and a one-page config.
			GameServer.ServerData.Assets[bundle] = new JObject { [files + "texts-en.json"] = "{}", [files + "whats_new-config.json"] = """{ "popupTitleKey": "title", "pages": [ { "titleKey": "castle", "descKey": "castle.desc" } ] }""" }.ToString();
			try
			{
				using (var game = new GameRun())
				{
					// One start trigger names no popup (priority 1) and the other the decoration
					// tutorial (priority 2), with a cap of one popup at start and on return.
					game.Server.Config["popups_android"]["standard"] = JObject.Parse("""{ "max_popups_start": 1, "max_popups_return": 1, "triggers": { "x": { "id": "no_such_popup", "priority": 1, "at_app_start": true }, "d": { "id": "decoration_video_tutorial", "priority": 2, "at_app_start": true } } }""");
					game.Server.Config["whats_new_popup"]["standard"] = JObject.Parse("""{ "castle": { "enabled": true, "maxShownCount": 1, "featureFilter": [] } }""");
					// The island HUD's scene holds the popup triggers on its trigger manager; the popup's read-more button its press handler.
					content["IslandUI"] = root =>
					{
						var triggers = root.GetComponent<PearlsPeril.Island.IslandUIRoot>().triggerManager.gameObject;
						triggers.AddComponent<PearlsPeril.Island.WhatsNewVideoPopup.DecorationTutorialPopupTrigger>();
						triggers.AddComponent<PearlsPeril.Island.WhatsNewPopupTrigger>();
					};
					content["WhatsNewPopup"] = root => root.Find("readMoreButton").gameObject.AddComponent<PressHandler>();
					game.LogIn();
					game.Server.Player["scenes"][0]["mastery"] = 1;
					// Restarts so that the start triggers run with the config and scene hooks set
					// above.
					BootstrapRoot.Restart();
					Assert.True(game.RunUntil(() => game.SceneLoaded("WhatsNewPopup")));
					var manager = UnityEngine.Object.FindObjectOfType<PearlsPeril.Island.IslandUIRoot>().triggerManager;
					game.Press("continueButton");
					Assert.True(game.RunUntil(() => !manager.IsExecuting));
					Assert.False(game.SceneLoaded("WhatsNewPopup") || game.SceneLoaded("TutorialOverlay"));
					// Once the popup closes, neither it nor the tutorial overlay is open and the
					// tutorial is not marked complete, so the cap held back the second configured
					// trigger.
					Assert.False(PPContext.Root.Get<IGameStateService>().GameData.IsDecorationTutorialCompleted);
				}
			}
			finally
			{
				// The content hooks and served assets are static, so they are removed even when
				// the test fails, or later tests would see them.
				content.Remove("IslandUI");
				content.Remove("WhatsNewPopup");
				GameServer.ServerData.Assets.Remove(bundle);
			}
		}

		[Fact]
		public void NotificationClickIsTrackedInAnotherCultureThanTheOneItWasWrittenIn()
		{
			CultureInfo culture = CultureInfo.CurrentCulture;
			try
			{
				var fireAt = new DateTime(2024, 3, 20, 10, 0, 0, DateTimeKind.Utc);
				// The fire date is written with the invariant culture and then read under German
				// culture, whose date order and separators differ.
				var userInfo = "{\"ID_KEY\":\"daily_puzzle\",\"FIREDATE_KEY\":\"" + fireAt.ToString(CultureInfo.InvariantCulture) + "\"}";
				CultureInfo.CurrentCulture = new CultureInfo("de-DE");
				var tracking = new FwRecordingTracking();
				var service = new LocalNotificationService
				{
					sessionService = new SessionService(),
					trackingService = tracking,
					playerPrefsService = new PlayerPrefsService(),
					ppTime = new PPTime(),
				};
				// Sets the clock to two minutes after the fire date, in Unix seconds.
				PPTime.Init((int)(fireAt.AddMinutes(2) - DateTime.UnixEpoch).TotalSeconds);
				service.HandleLaunchFromNotification(userInfo);
				Assert.Equal(new[] { "notifications__clicked" }, tracking.Tracked);
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
				PPTime.Init();
			}
		}

		[Fact]
		public void ExampleScheduleButtonSchedulesThroughTheNotificationService()
		{
			var logged = new List<string>();
			Action<string, LogType> log = (message, type) => logged.Add(message);
			Engine.Logged += log;
			try
			{
				var go = new GameObject("Example");
				// The fields are filled while the object is inactive and it is activated only
				// afterwards, so Example's start-up code runs with them set.
				go.SetActive(false);
				var example = go.AddComponent<Example>();
				foreach (FieldInfo field in typeof(Example).GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					field.SetValue(example, new GameObject(field.Name).AddComponent(field.FieldType));
				go.SetActive(true);
				Button schedule = (Button)typeof(Example).GetField("scheduleButton", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(example);
				InputField Field(string name) => (InputField)typeof(Example).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(example);
				Field("bodyField").text = "Come back";
				Field("secondsField").text = "60";
				Field("idField").text = "7";
				schedule.onClick.Invoke();
				// The fire time between the two fixed parts is not checked.
				Assert.Contains(logged, line => line.StartsWith("Should fire notification at") && line.EndsWith("with body Come back (Id:7)"));
			}
			finally
			{
				Engine.Logged -= log;
			}
		}

		[Fact]
		public void RewardsMapToTheirResourcesAndAnUnknownTypeThrows()
		{
			using (var game = new GameRun())
			{
				game.LogIn();
				var rewards = PPContext.Root.Get<RewardService>();
				Resource ticket = rewards.GetCollectionReward("tickets", 2).Item;
				// "tickets" maps to material 25 and "unlimited_energy_10" to booster token 3, and
				// the amount 2 passes through unchanged.
				Assert.Equal((ResourceType.Material, 25, 2), (ticket.Type, ticket.Id, ticket.Amount));
				Resource token = rewards.GetCollectionReward("unlimited_energy_10", 2).Item;
				Assert.Equal((ResourceType.BoosterToken, 3, 2), (token.Type, token.Id, token.Amount));
				// Assert.Throws needs the exact type, so an unknown reward must throw a plain
				// Exception, not a subclass.
				Assert.Throws<Exception>(() => rewards.GetCollectionReward("pearls", 1));
			}
		}

		[Fact]
		public void AGiftLinkAfterTheIntroHasLoadedReachesTheGiftingService()
		{
			using (var game = new GameRun())
			{
				game.LogIn();
				// Delivers the link the way the platform side would: as a message to the listener
				// object's OnReceiveData.
				GameObject.Find("AppLinksListener").SendMessage("OnReceiveData", "pearlsperil://gift?gift_link=abc123");
				Assert.Equal("abc123", ((MobileGifting.MobileGiftingService)PPContext.Root.Get<MobileGifting.IMobileGiftingService>()).ActiveGiftLink);
				// The session is also marked as launched from an app link.
				Assert.Equal(Tracking.AppLaunchSource.APPLINK, PPContext.Root.Get<ISessionService>().SessionLaunchSource);
			}
		}

		/// Boots the game and logs a new player in on this device, on the server's config with these scenes.
		static GameRun LoggedIn(string scenes = null)
		{
			var game = new GameRun();
			// Replaces the server's standard scene list before boot, so the game reads this list
			// when it logs in.
			if (scenes != null)
				game.Server.Config["definitions_scenes"]["standard"]["scenes"] = Newtonsoft.Json.Linq.JArray.Parse(scenes);
			game.Boot();
			game.Press("playButton");
			// Returns only after the cliffhanger scene has loaded; the caller owns the run and
			// disposes it.
			Assert.True(game.RunUntil(() => game.SceneLoaded("AdvSceneCliffhanger")));
			return game;
		}

		[Fact]
		public void IntroMusicFromTheServerLoopsOnTheMusicGroupAndSavedSettingsMuteIt()
		{
			using (var game = LoggedIn())
			{
				var audio = PPContext.Root.Get<global::Shared.Audio.AudioController>();
				Assert.True(game.RunUntil(() => UnityEngine.Object.FindObjectsOfType<AudioSource>().Any(s => s.isPlaying && s.clip.name == "epic_cinematic_intro.mp3" && s.outputAudioMixerGroup == audio.musicGroup)));

				PPContext.Root.Get<IPlayerPrefsService>().Save(data => data.settings.musicOn = false);
				audio.Init();
				// The condition is never true, so this just runs the game for 0.2 s and lets
				// Init's changes apply.
				game.RunUntil(() => false, 0.2f);
				audio.mixer.GetFloat("Music", out float music);
				audio.mixer.GetFloat("SFX", out float effects);
				Assert.Equal(-80f, music);
				// The mixer stub keeps set values and gives 0 for a parameter never set, so SFX
				// reads 0 whether or not it was set, while muted music reads -80.
				Assert.Equal(0f, effects);
			}
		}

		[Fact]
		public void IslandPrestigeProgressRunsToTheNextHiddenObjectSceneAndIsFullPastTheLast()
		{
			using (var game = LoggedIn("""[ { "id": "01-01-01", "unlock": 0 }, { "id": "01-01-06", "unlock": 10, "type": "adventure" }, { "id": "01-02-01", "unlock": 40 } ]"""))
			{
				var scenes = PPContext.Root.Get<ISceneService>();
				var data = PPContext.Root.Get<IGameStateService>().GameData;
				data.prestige = 10;
				// Scenes unlock at 0, 10 (an adventure) and 40; the adventure is skipped, so the
				// next hidden-object scene is at 40, and 10 / 40 = 0.25.
				Assert.Equal(0.25f, scenes.IslandPrestigeProgress);

				data.max_prestige = data.prestige = 40;
				// With prestige and max prestige at 40, the last scene's unlock, the progress is
				// full.
				Assert.Equal(1f, scenes.IslandPrestigeProgress);
			}
		}
}
}
