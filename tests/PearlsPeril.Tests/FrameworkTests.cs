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
using Alsanor.TriggerManager;
using Alsanor.UnityFramework;
using GameServer;
using PearlsPeril.Config;
using PearlsPeril.GameState;
using PearlsPeril.GameStateServices;
using PearlsPeril.HelpShift;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace PearlsPeril.Tests
{
	public class FwProbeRoot : ASceneRoot
	{
	}

	public class FwOtherProbeRoot : ASceneRoot
	{
	}

	public class FwProbeTrigger : ATrigger
	{
		public static readonly List<ATrigger> Triggered = new List<ATrigger>();

		public override void Trigger()
		{
			Triggered.Add(this);
			CompletedSignal.Dispatch();
		}
	}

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
		public FrameworkTests()
		{
			Engine.Reset();
		}

		public void Dispose()
		{
			Engine.Reset();
		}

		static bool StepUntil(Func<bool> done, int frames = 600)
		{
			for (int i = 0; i < frames && !done(); i++)
			{
				Engine.Step();
				Thread.Sleep(1);
			}
			return done();
		}

		static IEnumerator Yields(params object[] values)
		{
			foreach (object value in values)
				yield return value;
		}

		static IEnumerator Nested()
		{
			yield return null;
			yield return Yields("inner", "last");
		}

		static IEnumerator Failing()
		{
			yield return "before";
			throw new InvalidOperationException("broken");
		}

		static IContext SceneContext()
		{
			IContext context = PPContext.Add("game", ContextFlags.Exception);
			ContextBehaviour.SetContext(context);
			context.RegisterInstance<IWooroutineRunner>(PPAdapters.Routines);
			context.RegisterInstance<ISceneManager>(new WooSceneManager());
			return context;
		}

		[Fact]
		public void WooroutineResultIsTheLastValueYieldedThroughNestedRoutines()
		{
			Wooroutine<string> routine = PPAdapters.Routines.StartWooroutine<string>(Nested());
			Assert.True(StepUntil(() => routine.Completed));
			Assert.False(routine.HasError);
			Assert.Equal("last", routine.ReturnValue);
		}

		[Fact]
		public void WooroutineErrorEndsItAndRethrowsOnReadingTheResult()
		{
			Wooroutine<string> completedWith = null;
			Wooroutine<string> routine = PPAdapters.Routines.StartWooroutine<string>(Failing(), r => completedWith = r);
			Assert.True(StepUntil(() => routine.Completed));
			Assert.Same(routine, completedWith);
			Assert.IsType<InvalidOperationException>(routine.Exception);
			Assert.Throws<InvalidOperationException>(() => routine.ReturnValue);
		}

		[Fact]
		public void AwaitSignalRunsLateListenersAtOnceUntilReset()
		{
			var signal = new AwaitSignal();
			int calls = 0;
			signal.AddListener(() => calls++);
			signal.Dispatch();
			signal.AddListener(() => calls++);
			Assert.Equal(2, calls);
			signal.Reset();
			signal.AddListener(() => calls++);
			Assert.Equal(2, calls);
			signal.Dispatch();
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
			Assert.Equal(new[] { "once1", "kept1" }, heard);
		}

		public interface IFwService
		{
		}

		public class FwService : IFwService
		{
			public bool injectedBeforePostInjection;

			[Inject]
			public IWooroutineRunner runner;

			[PostInjection]
			public void Init()
			{
				injectedBeforePostInjection = runner != null;
			}
		}

		[Fact]
		public void ContextBuildsOneInjectedInstancePerClassUnlessNoCache()
		{
			IContext context = PPContext.Add("fw", ContextFlags.Exception);
			context.RegisterInstance<IWooroutineRunner>(PPAdapters.Routines);
			context.RegisterClass<IFwService, FwService>();
			var service = (FwService)context.Get<IFwService>();
			Assert.True(service.injectedBeforePostInjection);
			Assert.Same(service, context.Get<IFwService>());
			context.RegisterClass<IFwService, FwService>(RegisterFlags.NoCache);
			Assert.NotSame(context.Get<IFwService>(), context.Get<IFwService>());
			Assert.Throws<InvalidOperationException>(() => context.Get<IRandom>());
		}

		[Fact]
		public void SceneLoadRegistersTheRootAndSharesOneLoadBetweenConcurrentCallers()
		{
			IContext context = SceneContext();
			var sceneManager = context.Get<ISceneManager>();
			FwProbeRoot calledBack = null;
			var first = sceneManager.LoadScene<FwProbeRoot>(true);
			var second = sceneManager.LoadScene<FwProbeRoot>(true, root => calledBack = root);
			Assert.True(sceneManager.IsLoading<FwProbeRoot>());
			Assert.True(StepUntil(() => first.Completed && second.Completed));
			Assert.NotNull(first.ReturnValue);
			Assert.Same(first.ReturnValue, second.ReturnValue);
			Assert.Same(first.ReturnValue, calledBack);
			Assert.Same(first.ReturnValue, sceneManager.Get<FwProbeRoot>());
			Assert.True(first.ReturnValue.onInitialisedSignal.WasDispatched);
			Assert.Single(UnityEngine.Object.FindObjectsOfType<FwProbeRoot>());
		}

		[Fact]
		public void BackButtonGoesToTheRootEnabledLast()
		{
			IContext context = SceneContext();
			var sceneManager = context.Get<ISceneManager>();
			var first = sceneManager.LoadScene<FwProbeRoot>(true);
			Assert.True(StepUntil(() => first.Completed));
			var second = sceneManager.LoadScene<FwOtherProbeRoot>(true);
			Assert.True(StepUntil(() => second.Completed));
			var heard = new List<string>();
			first.ReturnValue.onBackButtonSignal.AddListener(() => heard.Add("first"));
			second.ReturnValue.onBackButtonSignal.AddListener(() => heard.Add("second"));
			Input.PressButton("Cancel");
			Engine.Step();
			sceneManager.Unload<FwOtherProbeRoot>();
			Engine.Step();
			Input.PressButton("Cancel");
			Engine.Step();
			Assert.Equal(new[] { "second", "first" }, heard);
		}

		[Fact]
		public void DownloadRetriesOnTheFallbackHostFromTheSecondAttempt()
		{
			var server = new GameServerStandIn();
			var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
			probe.Start();
			int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			server.Start("http://127.0.0.1:" + port);
			try
			{
				var url = new LoadUrl("config/config_patched.json", "http://cdn-sbs.invalid:" + port + "/config/config_patched.json");
				var entry = new PPFileLoadEntry(url, "127.0.0.1", 10, 2);
				entry.Load();
				Assert.True(StepUntil(() => entry.IsFinished, 20000));
				Assert.False(entry.IsFailed);
				Assert.StartsWith("{", System.Text.Encoding.UTF8.GetString(entry.Bytes).TrimStart());
			}
			finally
			{
				server.Stop();
			}
		}

		static PPTriggerManager TriggerManager(bool islandSeen, params Type[] triggerTypes)
		{
			var configService = new ConfigService();
			configService.Init("{\"popups_android\":{\"standard\":{\"max_popups_start\":2,\"max_popups_return\":1,\"triggers\":{"
				+ "\"b\":{\"id\":\"helpshift_conversation\",\"priority\":2,\"at_app_start\":true,\"on_return_to_island\":true},"
				+ "\"a\":{\"id\":\"unknown_trigger\",\"priority\":1,\"at_app_start\":true,\"on_return_to_island\":true}}}}}");
			var sessionService = new SessionService { islandSeen = islandSeen, displayHelpShiftConversation = true };
			var go = new GameObject("triggers");
			var manager = go.AddComponent<PPTriggerManager>();
			manager.configService = configService;
			manager.sessionService = sessionService;
			foreach (Type type in triggerTypes)
			{
				var trigger = go.AddComponent(type);
				if (trigger is HelpShiftConversationTrigger helpshift)
				{
					helpshift.sessionService = sessionService;
					helpshift.helpshiftService = new NullHelpshiftService();
				}
			}
			FwProbeTrigger.Triggered.Clear();
			return manager;
		}

		[Fact]
		public void TriggersRunUnconfiguredFirstThenConfiguredInConfigOrder()
		{
			var manager = TriggerManager(false, typeof(HelpShiftConversationTrigger), typeof(FwProbeTrigger));
			var helpshift = manager.GetComponent<HelpShiftConversationTrigger>();
			var sessionService = helpshift.sessionService;
			bool finished = false;
			manager.triggersFinished.AddListener(() => finished = true);
			manager.StartCoroutine(manager.Run());
			Assert.True(StepUntil(() => finished));
			Assert.Single(FwProbeTrigger.Triggered);
			Assert.False(sessionService.displayHelpShiftConversation);
		}

		[Theory]
		[InlineData(false, 2)]
		[InlineData(true, 1)]
		public void PopupCapDependsOnWhetherTheIslandWasSeen(bool islandSeen, int shown)
		{
			var manager = TriggerManager(islandSeen, typeof(FwProbeTrigger), typeof(FwProbeTrigger), typeof(FwProbeTrigger));
			bool finished = false;
			manager.triggersFinished.AddListener(() => finished = true);
			manager.StartCoroutine(manager.Run());
			Assert.True(StepUntil(() => finished));
			Assert.Equal(shown, FwProbeTrigger.Triggered.Count);
		}

		[Fact]
		public void NotificationClickIsTrackedInAnotherCultureThanTheOneItWasWrittenIn()
		{
			CultureInfo culture = CultureInfo.CurrentCulture;
			try
			{
				var fireAt = new DateTime(2024, 3, 20, 10, 0, 0, DateTimeKind.Utc);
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
				Assert.Contains(logged, line => line.StartsWith("Should fire notification at") && line.EndsWith("with body Come back (Id:7)"));
			}
			finally
			{
				Engine.Logged -= log;
			}
		}

		[Fact]
		public void GiftLinkReachesTheGiftingServiceThroughTheAppLinksListener()
		{
			var gifting = new MobileGifting.MobileGiftingService { playerPrefsService = new PlayerPrefsService(), sceneManager = new WooSceneManager() };
			var sessionService = new SessionService();
			new AppLinksUtility { mobileGiftingService = gifting, sessionService = sessionService }.Init();
			try
			{
				GameObject.Find("AppLinksListener").SendMessage("OnReceiveData", "pearlsperil://gift?gift_link=abc123");
				Assert.Equal("abc123", gifting.ActiveGiftLink);
				Assert.Equal(Tracking.AppLaunchSource.APPLINK, sessionService.SessionLaunchSource);
			}
			finally
			{
				gifting.ActiveGiftLink = null;
			}
		}

		[Theory]
		[InlineData("ticket", 3, ResourceType.Material, 25, 3)]
		[InlineData("tickets", 2, ResourceType.Material, 25, 2)]
		[InlineData("unlimited_energy", 1, ResourceType.BoosterToken, 1, 1)]
		[InlineData("unlimited_energy_5", 1, ResourceType.BoosterToken, 2, 1)]
		[InlineData("unlimited_energy_10", 2, ResourceType.BoosterToken, 3, 2)]
		[InlineData("unlimited_energy_15", 1, ResourceType.BoosterToken, 4, 1)]
		[InlineData("unlimited_energy_60", 1, ResourceType.BoosterToken, 1, 1)]
		public void RewardTypesMapToTheirResource(string type, int amount, ResourceType resourceType, int id, int resourceAmount)
		{
			Resource item = new RewardService().GetCollectionReward(type, amount).Item;
			Assert.Equal(resourceType, item.Type);
			Assert.Equal(id, item.Id);
			Assert.Equal(resourceAmount, item.Amount);
		}

		[Fact]
		public void UnknownRewardTypeThrows()
		{
			Assert.Throws<Exception>(() => new RewardService().GetCollectionReward("pearls", 1));
		}
	
		/// Boots the game and logs a new player in on this device, on the server's config with these scenes.
		static GameRun LoggedIn(string scenes = null)
		{
			var game = new GameRun();
			if (scenes != null)
				game.Server.Config["definitions_scenes"]["standard"]["scenes"] = Newtonsoft.Json.Linq.JArray.Parse(scenes);
			game.Boot();
			game.Press("playButton");
			Assert.True(game.RunUntil(() => game.SceneLoaded("AdvSceneCliffhanger")));
			return game;
		}

		[Fact]
		public void F12_IntroMusicFromTheServerLoopsOnTheMusicGroupAndSavedSettingsMuteIt()
		{
			using (var game = LoggedIn())
			{
				var audio = PPContext.Root.Get<global::Shared.Audio.AudioController>();
				Assert.True(game.RunUntil(() => UnityEngine.Object.FindObjectsOfType<AudioSource>().Any(s => s.isPlaying && s.clip.name == "epic_cinematic_intro.mp3" && s.outputAudioMixerGroup == audio.musicGroup)));

				PPContext.Root.Get<IPlayerPrefsService>().Save(data => data.settings.musicOn = false);
				audio.Init();
				game.RunUntil(() => false, 0.2f);
				audio.mixer.GetFloat("Music", out float music);
				audio.mixer.GetFloat("SFX", out float effects);
				Assert.Equal(-80f, music);
				Assert.Equal(0f, effects);
			}
		}

		[Fact]
		public void F14_IslandPrestigeProgressRunsToTheNextHiddenObjectSceneAndIsFullPastTheLast()
		{
			using (var game = LoggedIn("""[ { "id": "01-01-01", "unlock": 0 }, { "id": "01-01-06", "unlock": 10, "type": "adventure" }, { "id": "01-02-01", "unlock": 40 } ]"""))
			{
				var scenes = PPContext.Root.Get<ISceneService>();
				var data = PPContext.Root.Get<IGameStateService>().GameData;
				data.prestige = 10;
				Assert.Equal(0.25f, scenes.IslandPrestigeProgress);

				data.max_prestige = data.prestige = 40;
				Assert.Equal(1f, scenes.IslandPrestigeProgress);
			}
		}
}
}
