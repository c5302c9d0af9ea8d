/*
 * Starts the game and restarts it from scratch. On Awake the root object creates the game context,
 * builds a persistent input event system and registers itself with the scene manager; Start keeps
 * the object alive across scene loads and opens the login scene, which runs the Bootstrap
 * coroutine. Bootstrap first runs Preboot (backend bootstrap, service-status popup, config,
 * localization, maintenance and forced-update checks), then logs in, initializes services from the
 * start response, and finally loads either the island or the intro tutorial, reporting progress
 * through signals. Restart tears the context down, destroys the persistent scenes, unloads assets
 * and reloads build scene 0.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using PearlsPeril.Bootstrap;
using PearlsPeril.Collections;
using PearlsPeril.Config;
using PearlsPeril.DailyDeals;
using PearlsPeril.DailyPuzzle;
using PearlsPeril.EventSystems;
using PearlsPeril.Events;
using PearlsPeril.GameService;
using PearlsPeril.GameState;
using PearlsPeril.GameStateServices;
using PearlsPeril.HelpShift;
using PearlsPeril.Interstitials;
using PearlsPeril.HOScene;
using PearlsPeril.Island;
using PearlsPeril.Localization;
using PearlsPeril.Logging;
using PearlsPeril.Shared;
using PearlsPeril.Shop;
using PearlsPeril.Theme;
using PearlsPeril.Tournament.Service;
using PearlsPeril.Tutorial;
using PearlsPeril.AdventureClubs;
using PearlsPeril.Login;
using PearlsPeril.VideoAds;
using PearlsPeril.EllaRix;
using PearlsPeril.Maintenance;
using PearlsPeril.Magic8Ball;

using Shared.Audio;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using UnityEngine.UI;

using Alsanor.Coroutines;
using Alsanor.Services.ErrorAnalytics;
using Alsanor.Services.ErrorAnalytics.Internal;
using Alsanor.Services.Tracking;
using Alsanor.Signals;
using Alsanor.UnityFramework;

using SceneBrowserRoot = PearlsPeril.SceneBrowser.SceneBrowserRoot;

public class BootstrapRoot : ABaseSceneRoot {

	public new const string NAME = "Bootstrap";
	const float DRAG_THRESHOLD_INCHES = 0.1f;
	const int DEFAULT_DPI = 240;
	/// <summary>
	/// Guards Restart against re-entry; it is set when a restart begins and cleared in Awake, so
	/// only the fresh root allows the next restart.
	/// </summary>
	static bool isRestarting = false;
	/// <summary>
	/// Set by Preboot when the maintenance page is opened, so Bootstrap stops before login.
	/// </summary>
	bool maintenanceShown;
	/// <summary>
	/// Carries loading progress from 0 to 1, dispatched at fixed milestones in Bootstrap.
	/// </summary>
	public PPSignal<float> onProgressChange = new PPSignal<float>();
	public PPSignal onContextReady = new PPSignal();
	public PPSignal onFinished = new PPSignal();

	/// <summary>
	/// The order matters: the context must exist before the event system injects into it and before
	/// the social plugin reads the environment from it.
	/// </summary>
	protected override void Awake() {
		isRestarting = false;

		if(ErrorAnalytics.isInitialized) {
			ErrorAnalytics.AddBreadcrumb("[BootstrapRoot] Awake --- Starting Game ---");
		}
		InitUnity();
		InitGameContext();
		InitEventSystem();
		InitSocialGameServicesPlugin();
		InitUnityForReproBuild();
		PPAdapters.SceneManager.Register(this);
	}

	private void Start() {
		// The root and its child event system must outlive the scene loads that follow, and
		// Restart destroys them explicitly later.
		UnityEngine.Object.DontDestroyOnLoad(gameObject);
		// The login screen shows the progress and starts Bootstrap().
		PPAdapters.SceneManager.LoadScene<LoginRoot>(true);
	}

	void InitUnity() {
		PPAdapters.Time.Init(-1);
		Alsanor.Common.Framerate.Reset();
		Shader.EnableKeyword("ETC1_EXTERNAL_ALPHA");
	}

	void InitGameContext() {
		GameContext.Create(this);
	}

	void InitEventSystem() {
		var eventSystemGO = new GameObject("MainEventSystem");
		// Parenting under the bootstrap object lets the event system share its DontDestroyOnLoad
		// lifetime.
		eventSystemGO.transform.SetParent(gameObject.transform);
		var eventSystem = eventSystemGO.AddComponent<EventSystem>();
		InitEventSystemProperties(eventSystem);
		eventSystemGO.AddComponent<MultiTouchInputModule>();
		var eset = eventSystemGO.AddComponent<EventSystemController>();
		Context.Inject(eset);
	}

	void InitEventSystemProperties(EventSystem eventSystem) {
		// Screen.dpi is 0 when the platform cannot report it, so the default is used; the
		// threshold is a tenth of an inch, e.g. 0 dpi gives 240 and 24 pixels, 326 dpi gives 32.6
		// truncated to 32 pixels.
		var dpi = (Screen.dpi != 0) ? Screen.dpi : DEFAULT_DPI;
		eventSystem.pixelDragThreshold = (int)(DRAG_THRESHOLD_INCHES * dpi);
	}

	void InitSocialGameServicesPlugin()
	{
		var environment = Context.Get<PearlsPeril.Environment.IEnvironment>();
		// The Google Play Games platform is activated only outside CI builds.
		if(!environment.Config.IsCI)
		{
			GooglePlayGames.PlayGamesPlatform.Activate();
		}
	}
	
	/// <summary>
	/// Shows the server's service-status message in the user's language, or in English when that
	/// language has no entry. If English is missing too, or title or description is empty, nothing
	/// is shown. Otherwise the coroutine waits until the popup is destroyed, so Preboot pauses
	/// until the player dismisses it.
	/// </summary>
	private IEnumerator ShowServiceStatusPopup(IBootstrapModel bootstrapModel, IPlayerPrefsService playerPrefsService)
	{
		AlsanorSystemLanguage userSelectedLanguage = LocalizationService.GetUserLanguage(bootstrapModel, playerPrefsService);
		string language = userSelectedLanguage.ToTwoLetterIsoCode();
		if(!bootstrapModel.ServiceStatus.ContainsKey(language))
		{
			language = AlsanorSystemLanguage.English.ToTwoLetterIsoCode();
		}
		bootstrapModel.ServiceStatus.TryGetValue(language, out var localizedServiceStatus);
		if (localizedServiceStatus != null)
		{
			localizedServiceStatus.TryGetValue("title", out var title);
			localizedServiceStatus.TryGetValue("description", out var description);
			if (!title.IsNullOrEmpty() && !description.IsNullOrEmpty())
			{
				var parameters = new GenericNotificationPopupParameters(
					title,
					description,
					"OK",
					null,
					GenericNotificationPopupParameters.WindowMode.Dialog
				);
				var showNotificationPopupRoutine =
					PPAdapters.SceneManager.LoadSceneAndAwaitInitialization<GenericNotificationPopupRoot>(true, true);
				yield return showNotificationPopupRoutine;
				showNotificationPopupRoutine.ReturnValue.Show(parameters);
				yield return showNotificationPopupRoutine.ReturnValue.onDestroyedSignal.Await();
			}
		}
	}

    public static void ShowMaintenancePage()
	{
		// Runs on the shared routine runner instead of this object, so it can be called statically
		// without a BootstrapRoot.
		PPAdapters.Routines.StartCoroutine(ShowMaintenancePageRoutine());
    }

	private static IEnumerator ShowMaintenancePageRoutine()
	{
		var localization = Context.Get<ILocalizationService>();
		// The maintenance page needs localized text, so localization is loaded first if it is not
		// yet initialized.
		if(!localization.IsInitialized)
		{
			yield return localization.Load(true);
		}
		PPAdapters.SceneManager.LoadScene<MaintenanceRoot>(false);
    }

	/// <summary>
	/// Reloads the game from build scene 0. If any teardown step throws, the warning is logged and
	/// the context is purged instead, so the reload still goes ahead. Persistent scenes are
	/// destroyed by hand because a normal scene load does not remove DontDestroyOnLoad objects;
	/// bundles and unused assets are unloaded and a collection is forced before the reload.
	/// </summary>
	public static void Restart() {
		if(isRestarting) { return; }
		isRestarting = true;

		var logger = PPAdapters.Logs.Get<BootstrapRoot>();
		logger.Info("Restarting...");
		try {
			var trackingService = Context.Get<TrackingService>();
			trackingService.TrackSessionEnd();
			Context.Get<ILifeCycle>().WillBecomeInactiveSignal.RemoveListener(Context.Get<IPlayerPrefsService>().WillBecomeInactive);
			PPAdapters.Routines.PrepareForReset();
			CoroutineRunner.Shutdown();
			Context.CleanUp();
		} catch (Exception ex) {
			Log.Warning(ex, "Exception found while trying to restart the game");
			GameContext.Purge();
		}


		DestroyScene<BootstrapRoot>();
		DestroyScene<ErrorUIRoot>();
		DestroyScene<DevOverlayRoot>();
		PPAdapters.SceneManager.UnregisterAll();
		AssetBundle.UnloadAllAssetBundles(true);
		Resources.UnloadUnusedAssets();
		RunGarbageCollector();
		UnityEngine.SceneManagement.SceneManager.LoadScene(0);
    }

	private static void RunGarbageCollector() {
		System.GC.Collect();
	}

	/// <summary>
	/// The Unity object boolean test is false for both null and destroyed roots, so absent scenes
	/// are skipped.
	/// </summary>
	static void DestroyScene<T>() where T : ABaseSceneRoot {
		var scene = PPAdapters.SceneManager.Get<T>();
		if (scene) {
			GameObject.Destroy(scene.gameObject);
			PPAdapters.SceneManager.Unload<T>();
		}
	}

	/// <summary>
	/// The tutorial is skipped only when the first scene has mastery above zero; an empty scene
	/// list means the tutorial plays.
	/// </summary>
	static bool ShouldSkipTutorial(GameStateData gameData) {
		return (gameData.scenes.Count > 0 && gameData.scenes[0].mastery > 0);
	}

	/// <summary>
	/// Progress runs 0.15, 0.4 after Preboot, 0.6 after services, then 0.7 and 0.75 on the island
	/// path or 0.8 on the tutorial path, and 1 at the end. The start response is read from the
	/// enumerator's Current after it has been yielded, which relies on its last yield being the
	/// login result.
	/// </summary>
	public IEnumerator Bootstrap() {
		TrackingCall("funnel__boostrap_start");
		DispatchProgress(0.15f);
		// Preboot ends early when maintenance is on; bootstrap then stops at the maintenance page.
		yield return Preboot();
		if (maintenanceShown) { yield break; }
		onContextReady.Dispatch();
		DispatchProgress(0.4f);
		var startResponseData = FetchUserGameState();
		yield return startResponseData;
		yield return InitializeServicesWith(startResponseData.Current);
		DispatchProgress(0.6f);
		TrackingCall("funnel__bootstrap_done");
		var gameData = startResponseData.Current.user;
		if (ShouldSkipTutorial(gameData)) {
			DispatchProgress(0.7f);
			yield return LoadTheme();
			DispatchProgress(0.75f);
			yield return AddIslandScene();
		} else {
			DispatchProgress(0.8f);
			LoadTutorial(gameData);
		}
		DispatchProgress(1f);
		onFinished.Dispatch();
	}

	void DispatchProgress(float progress) {
		onProgressChange.Dispatch(progress);
	}

	/// <summary>
	/// The inactive listener is added here and removed again in Restart. The backend bootstrapper
	/// must finish first, because the manifest URLs, config backend URL, service status and
	/// forced-update flag all come from its model. Localization is loaded before the maintenance
	/// check, which ends Preboot early and sets maintenanceShown.
	/// </summary>
	IEnumerator Preboot() {
		if(!Context.Get<PearlsPeril.Environment.IEnvironment>().Config.IsProduction)
		{
			PPAdapters.SceneManager.LoadScene<DevOverlayRoot>(true);
		}
		Context.Get<FacebookService>().Init();

		Context.Get<IGameService>().Authenticate(null);
		var lifecycleBehaviour = Context.Get<ILifeCycle>();
		var playerPrefs = Context.Get<IPlayerPrefsService>();
		lifecycleBehaviour.WillBecomeInactiveSignal.AddListener(playerPrefs.WillBecomeInactive);
		yield return StartCoroutine(Context.Get<IBootstrapper>().Bootstrap());
		var bootstrapModel = Context.Get<IBootstrapModel>();
		if(bootstrapModel.HasServiceStatusMessage)
		{
			yield return ShowServiceStatusPopup(bootstrapModel, playerPrefs);
		}
		Context.Get<PPDownloadService>().SetupManifestUrls(bootstrapModel.SbsManifestPrimaryUrl, bootstrapModel.SbsManifestFallbackUrl);
		var configService = Context.Get<IConfigService>();
		yield return configService.Load(bootstrapModel.ConfigBackendUrl);
		Context.Get<IAdjustService>().Init();
		yield return Context.Get<ILocalizationService>().Load();
		if(CheckForMaintainance())
		{
			maintenanceShown = true;
			yield break;
		}
		yield return CheckForForceUpdate(bootstrapModel.NeedsForcedUpdate);
	}

	/// <summary>
	/// Opens the maintenance page as a side effect when the feature flag is on, and returns the
	/// flag.
	/// </summary>
	static bool CheckForMaintainance()
	{
		var featuresService = Context.Get<IFeaturesService>();
		var maintenanceNeeded = featuresService.IsFeatureEnabled(FeatureType.MAINTENANCE);
		if(maintenanceNeeded)
		{
			ShowMaintenancePage();
		}
		return maintenanceNeeded;
	}

	/// <summary>
	/// Waits for the forced-update scene load when it is needed; with no update it yields nothing.
	/// </summary>
	static IEnumerator CheckForForceUpdate(bool needsForcedUpdate)
	{
		if (needsForcedUpdate)
		{
			yield return PPAdapters.SceneManager.LoadScene<ForceUpdateUIRoot>(true);
		}
	}

	/// <summary>
	/// Polls the login call once per frame until it completes, then yields its result as the last
	/// value, which Bootstrap reads as Current.
	/// </summary>
	static IEnumerator<StartResponseData> FetchUserGameState() {
		var authService = Context.Get<IAuthenticationService>();
		var startResponseData = authService.Login();
		while (!startResponseData.Completed) {
			yield return null;
		}
		yield return startResponseData.ReturnValue;
	}

	/// <summary>
	/// Server time is set first and the game state is initialized before anything reads GameData.
	/// A/B tests are applied before any typed config is read below. The event service starts only
	/// when the EVENTS feature is on. The session service gets Restart as its callback. The method
	/// yields once at the end, so callers resume on the next frame.
	/// </summary>
	static IEnumerator InitializeServicesWith(StartResponseData startResponseData) {
		var serverTime = startResponseData.user.server_time;
		var time = Context.Get<IPPTime>();
		time.Init(serverTime);
		var gameStateService = Context.Get<IGameStateService>();
		gameStateService.Init(startResponseData);
		var gameData = gameStateService.GameData;

		var configService = Context.Get<IConfigService>();
		configService.ApplyABTests(gameData.ab_tests.ActiveTests());
		Resource.MaterialsConfig = configService.Get<MaterialsConfig>();
		Context.Get<AudioController>().Init();

		Context.Get<EnergyManager>().Init();
		Context.Get<IAchievementService>().Init();
		// The stored Unix timestamp of the last daily-deal purchase is converted before it is
		// handed to the model.
		var lastPurchaseAt = gameData.daily_deals.last_purchased_at.FromUnixTimeStamp();
		Context.Get<IDailyDealModel>().LastPurchaseAt = lastPurchaseAt;

		var featureService = Context.Get<IFeaturesService>();
		if (featureService.IsFeatureEnabled(FeatureType.EVENTS)) {
			Context.Get<EventService>().Init(configService.Get<EventConfig>());
		}

		Context.Get<TournamentService>().Init();
		Context.Get<AdventureClubsService>().Init();

		var sessionService = Context.Get<SessionService>();
		sessionService.Init(() => Restart());
		Context.Get<PearlsPeril.Island.ShopUnlockService>().Init();

		InitIAP(configService);

		RetrieveMagic8BallPredictions();

		Context.Get<SalesManager>().Init(startResponseData.auto_sales);

		Context.Get<CollectionsModel>().Init(configService.Get<CollectionsConfig>(), gameData.collection_inventory);

		Context.Get<AdventureClubsRequestService>().Init();
		Context.Get<IHelpshiftService>().Init(startResponseData);
		Context.Get<IInterstitialsService>().Init(startResponseData);

		Context.Get<IVideoAdsService>().Init();
		Context.Get<IEllaRixBannerService>().Init();
		Context.Get<ExtraRewards>().Init();

		InitDailyPuzzleModel(configService);

		Context.Get<AppLinksUtility>().Init();
		Context.Get<TrackingService>().Init(configService.Get<TrackingConfig>().CallConfigs());

		Context.Get<ISessionTracker>().Init();

		// The preference works as a one-shot marker: both tracking calls are marked as sent and
		// the key is deleted, so this runs once.
		if(PPrefs.HasKey("prevent_apa_call"))
		{
			Tracking.MarkAsSent("apa");
			Tracking.MarkAsSent("macd");
			PPrefs.DeleteKey("prevent_apa_call");
		}
		Context.Get<IBuyerSegmentationModel>();
		yield return null;
	}

	static void InitIAP(IConfigService configService)
	{
		var configuredProducts = configService.Get<ConfiguredProducts>(ConfiguredProducts.ConfigName);
		Context.Get<IIAPController>().Init(configuredProducts);
	}

	static void RetrieveMagic8BallPredictions()
	{
		var prediction = Context.Get<RetrieveMagic8BallPrediction>();
		// Each call requests a named prediction for the model or service given as the type
		// argument.
		prediction.Execute<IBuyerSegmentationModel>("spender_segments");
		prediction.Execute<ITargetedOffersService>("energy_conversion");
	}

	static void InitDailyPuzzleModel(IConfigService configService) {
		var dailyPuzzleRewardsConfig = configService.Get<DailyPuzzleRewardsConfig>();
		var dailyPuzzleRandomRewardsConfig = configService.Get<DailyPuzzleRandomRewardsConfig>();
		Context.Get<IDailyPuzzleModel>().Init(dailyPuzzleRewardsConfig, dailyPuzzleRandomRewardsConfig);
	}

	/// <summary>
	/// The tutorial starts playing and bundled content is unpacked alongside it. Neither call is
	/// awaited, so Bootstrap reports completion right after.
	/// </summary>
	static void LoadTutorial(GameStateData gameData) {
		var tutorial = Context.Get<IntroTutorial> ();
		tutorial.Play ();

		var config = Context.Get<IConfigService> ().Get<IsoItemConfigDict> ();
		BundledContentUnpacker.Run(Context.Get<PPDownloadService> (), config, gameData);
	}

	IEnumerator LoadTheme()
	{
		var themeService = Context.Get<ThemeService>();
		// Yields null for one frame when no theme applies, otherwise waits for the theme routine.
		yield return !themeService.ShouldApplyTheme ? null : themeService.ApplyTheme();
	}

	/// <summary>
	/// The loader scene is fully loaded before the island scene, and the funnel step is tracked
	/// only after the island load finishes.
	/// </summary>
	IEnumerator AddIslandScene()
	{
		var loaderScene = PPAdapters.SceneManager.LoadScene<LoaderSceneUIRoot>(true);
		yield return loaderScene;

		var islandScene = PPAdapters.SceneManager.LoadScene<IslandRoot>(true);
		yield return islandScene;
		TrackingCall("funnel__island_loading_done");
	}

	#region ReproHelpers

	static IEnumerator RunReproForDebugging()
	{
		if(ShouldRunRepro())
		{
			PPAdapters.Routines.StartCoroutine(UnityReproBuilPlayRoutine());

			ErrorAnalytics.SetExceptionCallback(pex =>
			{
				Restart();
			});
			yield return null;
		}
	}

	/// <summary>
	/// Resolves the tracking service from the context on each call, so it only works once the
	/// context has been created.
	/// </summary>
	private static void TrackingCall(string message)
	{
		Context.Get<TrackingService>().Track(message);
	}
	#endregion

	#region Repro

	static bool ShouldRunRepro()
	{
		return false;
	}

	/// <summary>
	/// Replaces the device auth credentials and deletes the Facebook auth so the next login uses
	/// the given account.
	/// </summary>
	static void InitUnityForReproBuild()
	{
		if(!ShouldRunRepro()) return;
		var ppPrefs = Context.Get<IPlayerPrefsService>();
		ppPrefs.UpdateAuth(ppPrefs.DeviceAuth, "<REPRO_USER_ID>", "<REPRO_USER_SECRET>");
		ppPrefs.DeleteAuth(ppPrefs.FacebookAuth);
	}

	/// <summary>
	/// Plays one round per loop: waits for the loader to clear, presses play, picks a random scene,
	/// taps to start, auto-finishes the hidden-object scene, handles clues and event popups until
	/// the score screen shows, then returns to the island.
	/// </summary>
	static IEnumerator UnityReproBuilPlayRoutine()
	{
		var sceneManager = PPAdapters.SceneManager;
		var shouldRun = ShouldRunRepro();
		while (shouldRun)
		{
			yield return sceneManager.Await<LoaderSceneUIRoot>();
			while (sceneManager.Get<LoaderSceneUIRoot>() != null)
			{
				yield return null;
			}
			yield return new WaitForSeconds(2.0f);

			var islandUIRoot = sceneManager.Get<IslandUIRoot>();
			islandUIRoot.islandUIView.playBtn.onClick.Invoke();

			var sceneService = Context.Get<ISceneService>();
			sceneService.LastPlayedSceneId = "01-90-01";

			var sceneBrowser = sceneManager.Await<SceneBrowserRoot>();
			yield return sceneBrowser;
			yield return sceneBrowser.ReturnValue.onInitialisedSignal.Await();

			yield return new WaitForSeconds(2.0f);
			// Scene items fill in asynchronously; clicking waits until none has an empty scene id.
			while (sceneBrowser.ReturnValue.SceneBrowserView.sceneItems.Any(i => string.IsNullOrEmpty(i.sceneId)))
			{
				yield return null;
			}

			var playBtns = sceneBrowser.ReturnValue.SceneBrowserView.sceneItems.Select(s => s.playBtn);
			playBtns.RandomElementAt().onClick.Invoke();

			while (sceneManager.Get<LoaderSceneUIRoot>() != null)
			{
				yield return null;
			}

			var tapToStart = sceneManager.Await<TapToStartPopupRoot>();
			yield return tapToStart;

			while (!tapToStart.ReturnValue.gameObject.activeInHierarchy)
			{
				yield return null;
			}

			yield return new WaitForSeconds(0.5f);
			tapToStart.ReturnValue.screenTappedSignal.Dispatch();
			tapToStart.ReturnValue.gameObject.SetActive(false);
			
			yield return new WaitForSeconds(1f);

			var hoSceneController = sceneManager.Get<HOSceneGameRoot>().GetComponent<HOSceneController>();
			hoSceneController.AutoFinish();

			// The flag is set by the clue listener and handled inside the loop; listeners are
			// cleared first so only this handler reacts.
			var hasToFindClue = false;
			hoSceneController.findClueSignal.RemoveAllListeners();
			hoSceneController.findClueSignal.AddListener(clueName => { hasToFindClue = true; });
			// Keeps the event-found popup from being closed more than once per round while the
			// loop keeps polling.
			bool closingEventsRoot = false;
			var scoreUiRoot = sceneManager.Get<HOSceneScoreUIRoot>();
			var scoreUiCanvas = scoreUiRoot.transform.GetChild(0).gameObject;
			// The score UI's first child becomes active when the scene ends, which ends the
			// polling loop.
			while (!scoreUiCanvas.activeInHierarchy)
			{
				if (hasToFindClue)
				{
					hasToFindClue = false;
					hoSceneController.findClueSignal.RemoveAllListeners();
					yield return new WaitForSeconds(0.5f);
					hoSceneController.HandleClueFound();

					var journal = sceneManager.Await<PearlsPeril.Journal.JournalRoot>();
					yield return journal;

					yield return journal.ReturnValue.onInitialisedSignal.Await();
					yield return new WaitForSeconds(1.0f);
					journal.ReturnValue.ButtonContinue.onClick.Invoke();
				}
				var eventFoundRoot = sceneManager.Get<HOSceneEventFoundUIRoot>();
				if(eventFoundRoot && !closingEventsRoot)
				{
					closingEventsRoot = true;
					yield return new WaitForSeconds(2.0f);
					eventFoundRoot.HandleBackButton();
				}
				yield return null;
			}

			yield return new WaitForSeconds(1.0f);
			scoreUiRoot.islandButton.onClick.Invoke();
		}
	}
	#endregion
}
