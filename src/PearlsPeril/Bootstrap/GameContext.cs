/*
 * Builds the single "game" dependency-injection context that the rest of the game resolves
 * services, models and commands from, then initialises the core services in a fixed order. Create
 * loads the environment config, registers adapters, a persistent lifecycle object, commands,
 * services, mediators, the scene's audio controller and platform-specific implementations, and
 * then calls Initialize. Several registration steps read from the context as they run, so their
 * order matters: mediator mapping needs IMediators registered first, and Initialize resolves
 * services registered earlier in Create. Purge undoes the static state, so a later Create starts
 * with a fresh lifecycle object and no contexts.
 */
using PearlsPeril.AdventureClubs;
using PearlsPeril.AdventureClubs.Chat;
using PearlsPeril.AdventureClubs.TLQ;
using PearlsPeril.BoosterTokens;
using PearlsPeril.Breadcrumbs;
using PearlsPeril.CustomBanner;
using PearlsPeril.DailyPuzzle;
using PearlsPeril.DailyDeals;
using PearlsPeril.Environment;
using PearlsPeril.GameScenes;
using PearlsPeril.Logging;
using PearlsPeril.Shared;
using PearlsPeril.GameState;
using PearlsPeril.Puzzle;
using PearlsPeril.GameStateServices;
using PearlsPeril.Island;
using PearlsPeril.Island.IsoItems;
using PearlsPeril.Localization;
using PearlsPeril.Shared.Matcher;
using PearlsPeril.Backend;
using PearlsPeril.Collections;
using PearlsPeril.GameService;
using PearlsPeril.MobileGifting;
using PearlsPeril.Events;
using PearlsPeril.Config;
using PearlsPeril.Interstitials;
using PearlsPeril.Leaderboard;
using PearlsPeril.Magic8Ball;
using PearlsPeril.MultiFriendSelector;
using PearlsPeril.RatingFilter;
using PearlsPeril.HelpShift;
using PearlsPeril.HOScene;
using PearlsPeril.SceneBrowser;
using PearlsPeril.Shop;
using PearlsPeril.Shop.Views;
using PearlsPeril.Tournament.Game;
using PearlsPeril.Tournament.Service;
using PearlsPeril.Tutorial;
using PearlsPeril.VideoAds;
using PearlsPeril.Cursor;
using PearlsPeril.Theme;
using PearlsPeril.EllaRix;
using PearlsPeril.XPromo;
using Shared.Audio;
using UnityEngine;
using Alsanor.MinMVC;
using MinMVC;
using Alsanor.UnityFramework;
using Alsanor.Core.DeviceInfo;
using Alsanor.Coroutines;
using Alsanor.UguiExtensions.SpriteLibrary;
using Alsanor.UguiExtensions.UnityResources;

namespace PearlsPeril.Bootstrap
{
	/// <summary>
	/// Static bootstrap for the "game" context; its only state is the lifecycle GameObject, which
	/// lives from the first Create until Purge.
	/// </summary>
	public static class GameContext
	{
		/// <summary>
		/// Kept across Create calls so a repeated Create reuses the same persistent object instead
		/// of spawning another; only Purge clears it.
		/// </summary>
		private static GameObject lifeCycleGameObject;
		
		/// <summary>
		/// Expects bootstrapRoot to have an AudioController somewhere in its children, because
		/// RegisterMonobehaviours registers whatever GetComponentInChildren returns.
		/// </summary>
		public static void Create( BootstrapRoot bootstrapRoot )
		{
			// The config is loaded through the static adapter because the context does not exist
			// yet; the same adapter is registered as IUnityResources later in RegisterAdapters.
			EnvironmentConfig environmentConfig = PPAdapters.Resources.Load<EnvironmentConfig>( "EnvironmentConfig" );
			
			// game context - main players driving the game 
			IContext gameContext = PPContext.Add( "game", ContextFlags.Exception );
			// The new context is handed over before any registration, so anything reading it
			// through ContextBehaviour sees the context that is being filled.
			ContextBehaviour.SetContext(gameContext);
			RegisterAdapters( gameContext );
			RegisterForLifeCycle( gameContext );
			RegisterIslandCommands( gameContext );
			RegisterPreloadCommands( gameContext );
			RegisterCommands( gameContext );
			RegisterClassesAndInstances( gameContext );
			RegisterSharedCommands( gameContext );
			// Must run after RegisterClassesAndInstances, because RegisterMediators resolves
			// IMediators from the context, and that mapping is only added there.
			RegisterMediators( gameContext );
			RegisterMonobehaviours( bootstrapRoot, gameContext );
			// Runs after the general registrations and passes the environment config on, because
			// the game service implementation is chosen from the config's IsCI value.
			RegisterPlatformImplementations( gameContext, environmentConfig );
			RegisterMatcher( gameContext );
			
			// Runs only after every registration, since Initialize resolves services that the
			// steps above registered.
			Initialize( gameContext, environmentConfig );
		}

		/// <summary>
		/// Tears down what Create set up: the persistent lifecycle object and every context added
		/// through PPContext.
		/// </summary>
		public static void Purge()
		{
			// Unity defers Object.Destroy to the end of the frame, so the reference is cleared
			// explicitly; otherwise a Create in the same frame would still see a live object and
			// reuse the one being destroyed.
			Object.Destroy( lifeCycleGameObject );
			lifeCycleGameObject = null;
			// Clears the whole PPContext dictionary, not just the "game" entry.
			PPContext.ClearContextDictionary();
		}

		/// <summary>
		/// Registers the one scene-bound object the context needs; if no AudioController is found,
		/// GetComponentInChildren returns null and null is what gets registered.
		/// </summary>
		private static void RegisterMonobehaviours( Component bootstrapRoot, IContextRegistry context )
		{
			var audioController = bootstrapRoot.GetComponentInChildren<AudioController>();
			context.RegisterInstance( audioController );
		}

		/// <summary>
		/// Provides a single ILifeCycle backed by a GameObject that survives scene loads, so
		/// lifecycle callbacks keep coming while scenes change.
		/// </summary>
		private static void RegisterForLifeCycle( IContextRegistry context )
		{
			// Only the first Create, or the first after Purge, makes the GameObject; later calls
			// reuse it.
			if( lifeCycleGameObject == null )
			{
				lifeCycleGameObject = new GameObject( "_UnityLifecycleBehaviour" );
				// Keeps the lifecycle object alive across scene loads; only Purge destroys it.
				Object.DontDestroyOnLoad( lifeCycleGameObject );
			}

			// Calling EnsureComponent on a reused GameObject means a second Create registers the
			// UnityLifecycleBehaviour already on it instead of stacking another.
			ILifeCycle lifeCycle = lifeCycleGameObject.EnsureComponent<UnityLifecycleBehaviour>();
			context.RegisterInstance( lifeCycle );
		}

		/// <summary>
		/// Startup order: logging comes first, then the environment, then the session device id,
		/// then player-prefs migration, then error, breadcrumb, notification and banner setup, and
		/// zoom restore last.
		/// </summary>
		private static void Initialize( IContextFactory context, EnvironmentConfig environmentConfig )
		{
			// Logging is configured from the config's sbsEnvironment before any other service's
			// Init runs, so those calls can already log.
			context.Create<InitializeLogging>().Execute( environmentConfig.sbsEnvironment );
			context.Get<IEnvironment>()
				.Init( environmentConfig );
			// The device id is put on the session before the error and breadcrumb services start.
			context.Get<ISessionService>()
				.DeviceUId = DeviceId.uniqueIdentifier;
			// Migration runs before InitZoom, so the zoom factor InitZoom reads comes from prefs
			// that have already been migrated.
			context.Get<MigratePlayerPrefs>()
				.MigrateOldData();
			context.Get<ErrorService>()
				.Init();
			// Sends breadcrumbs kept locally from earlier runs.
			context.Get<LocalBreadcrumbService>()
				.SendBreadcrumbsToSBSIfAvailable();
			context.Get<INotificationService>()
				.Init();
			context.Get<PPCustomBannerProvider>()
				.Init();
			InitZoom( context );
		}
		
		/// <summary>
		/// Restores the saved zoom: the zoomFactor stored in player prefs settings becomes
		/// ZoomModel.CurrentZoom.
		/// </summary>
		private static void InitZoom( IContextFactory context )
		{
			ZoomModel zoomModel = context.Get<ZoomModel>();
			IPlayerPrefsService playerPrefsService = context.Get<IPlayerPrefsService>();
			zoomModel.CurrentZoom = playerPrefsService.Data.settings.zoomFactor;
		}

		/// <summary>
		/// Main service registration; concrete-only RegisterClass entries make types resolvable by
		/// their own class, and interface pairs bind the implementation chosen here.
		/// </summary>
		private static void RegisterClassesAndInstances( IContext context )
		{
			// One BackendService object backs seven backend interfaces, so bootstrap, clubs,
			// collections, Facebook, iso and tournament code all share the same instance and
			// whatever state it holds.
			var backendService = new BackendService();
			context.RegisterInstance<IGeneralBackendService>( backendService );
			context.RegisterInstance<IBootstrapBackendService>( backendService );
			context.RegisterInstance<IAdventureClubsBackendService>( backendService );
			context.RegisterInstance<ICollectionsBackendService>( backendService );
			context.RegisterInstance<IFacebookBackendService>( backendService );
			context.RegisterInstance<IIsoBackendService>( backendService );
			context.RegisterInstance<ITournamentBackendService>( backendService );
			
			// Facebook, session and energy objects are registered both under their concrete type
			// and under their interface, so resolving either yields the same object.
			var facebookService = new FacebookService();
			context.RegisterInstance( facebookService );
			context.RegisterInstance<IFacebookService>( facebookService );
			context.RegisterClass<IResourceManager, ResourceManager>();

			var sessionService = new SessionService();
			context.RegisterInstance( sessionService );
			context.RegisterInstance<ISessionService>( sessionService );

			var energyManager = new EnergyManager();
			context.RegisterInstance( energyManager );
			context.RegisterInstance<IEnergyManager>( energyManager );

			context.RegisterClass<IIsoLoaderService, IsoLoaderService>();
			context.RegisterClass<IIsoItemSpriteRegistry, IsoItemSpriteRegistry>();
			context.RegisterClass<ICameraResolver, CameraResolver>();
			context.RegisterClass<Island.Tooltip.IPanelInfoBubbleFactory, Island.Tooltip.PanelInfoBubbleFactory>();
			context.RegisterClass<Island.Tooltip.IPanelInfoBubbleService, Island.Tooltip.PanelInfoBubbleService>();
			context.RegisterClass<IIsoItemViewControllerService, IsoItemViewControllerService>();
			context.RegisterClass<IScreenEventDispatcher, ScreenEventDispatcher>();
			context.RegisterClass<ILocalizationService, LocalizationService>();
			context.RegisterClass<IEnvironment, EnvironmentModel>();
			// IMediators is mapped here, and RegisterMediators later resolves it to map the root
			// mediator.
			context.RegisterClass<IMediators, Mediators>();
			context.RegisterClass<ISpriteLibraryService, SpriteLibraryService>();
			context.RegisterClass<IRequestSender, UnityRequestSender>();
			context.RegisterClass<IConfigService, ConfigService>();
			context.RegisterClass<IGameStateService, GameStateService>();
			context.RegisterClass<IBuyerSegmentationService, BuyerSegmentationService>();
			context.RegisterClass<IWhatsNewService, WhatsNewService>();
			context.RegisterClass<IHintsService, HintsService>();
			context.RegisterClass<ISceneService, SceneService>();
			context.RegisterClass<IMobileGiftingService, MobileGiftingService>();
			context.RegisterClass<ITargetedOffersService, TargetedOffersService>();
			context.RegisterClass<IAdventureClubsTLQService, AdventureClubsTLQService>();
			context.RegisterClass<IAchievementService, AchievementService>();
			context.RegisterClass<IXPromoService, XPromoService>();
			context.RegisterClass<IFacebookApiHelper, FacebookApiHelper>();
			context.RegisterClass<IBootstrapModel, BootstrapModel>();
			context.RegisterClass<INotificationOptions, NotificationOptions>();
			context.RegisterClass<IPlayerPrefsService, PlayerPrefsService>();
			context.RegisterClass<IRegionManager, RegionManager>();
			context.RegisterClass<IGridService, GridService>();
			context.RegisterClass<IGridMapService, GridMapService>();
			context.RegisterClass<IIsoItemManager, IsoItemManager>();
			context.RegisterClass<IIsoItemUpgradeTimerService, IsoItemUpgradeTimerService>();
			context.RegisterClass<IIsoItemContractTimerService, IsoItemContractTimerService>();
			context.RegisterClass<ISelectionMarkerViewController, SelectionMarkerViewController>();
			context.RegisterClass<Island.Tooltip.IIsoItemTooltipService, Island.Tooltip.IsoItemTooltipService>();
			context.RegisterClass<IIsoItemFactory, IsoItemFactory>();
			context.RegisterClass<IIsoItemViewFactory, IsoItemViewFactory>();
			context.RegisterClass<IIslandInteractionDelegator, IslandInteractionDelegator>();
			context.RegisterClass<IIslandModel, IslandModel>();
			context.RegisterClass<IFeaturesService, FeaturesService>();
			context.RegisterClass<IMasteryModifierConfigProvider, MasteryModifierConfigProvider>();
			context.RegisterClass<ITextureDownloadService, TextureDownloadService>();
			context.RegisterClass<IBuyerSegmentationModel, BuyerSegmentationModel>();
			context.RegisterClass<IDailyPuzzleModel, DailyPuzzleModel>();
			context.RegisterClass<IDailyPuzzleController, DailyPuzzleController>();
			context.RegisterClass<INotificationService, NotificationService>();
			context.RegisterClass<ISortingLayerService, SortingLayerService>();
			context.RegisterClass<ITournamentVideoAdsService, TournamentVideoAdsService>();
			context.RegisterClass<IBoosterTokenVideoAdsService, BoosterTokenVideoAdsService>();
			context.RegisterClass<IBoosterTokenService, BoosterTokenService>();
			context.RegisterClass<Island.Inventory.IRecentlyAddedRewardables, Island.Inventory.RecentlyAddedRewardables>();
			context.RegisterClass<Island.Inventory.IRewardablesInventory, Island.Inventory.RewardablesInventory>();
			context.RegisterClass<IAssetsPreloader, AssetsPreloader>();
			context.RegisterClass<IPopupConfiguration, PopupConfiguration>();
			context.RegisterClass<ISceneMastery, SceneMastery>();
			context.RegisterClass<FacebookPreferedUserLanguage>();
			context.RegisterClass<MFSService>();
			context.RegisterClass<CollectionsController>();
			context.RegisterClass<CollectionsItemController>();
			context.RegisterClass<CollectionsModel>();
			context.RegisterClass<CollectionsService>();
			context.RegisterClass<PPDownloadService>();
			context.RegisterClass<ErrorService>();
			context.RegisterClass<EventService>();
			context.RegisterClass<FacebookRequestService>();
			context.RegisterClass<FriendsService>();
			context.RegisterClass<MissionService>();
			context.RegisterClass<LocalNotificationService>();
			context.RegisterClass<NotificationService>();
			context.RegisterClass<SalesManager>();
			context.RegisterClass<ShopUnlockService>();
			context.RegisterClass<TournamentService>();
			// Adventure clubs registration is grouped in its own method but runs in the middle of
			// this list.
			RegisterAdventureClubs( context );
			context.RegisterClass<RewardService>();
			context.RegisterClass<DailyVideoAdsService>();
			context.RegisterClass<PPCustomBannerProvider>();
			context.RegisterClass<PPCustomBannerFactory>();
			context.RegisterClass<LocalBreadcrumbService>();
			context.RegisterClass<OutOfCurrencyFlow>();
			context.RegisterClass<ShopItemViewModelFactory>();
			context.RegisterClass<FontService>();
			context.RegisterClass<ExtraRewards>();
			context.RegisterClass<MigratePlayerPrefs>();
			context.RegisterClass<ZoomModel>();
			context.RegisterClass<LoadingWaitMessages>();
			context.RegisterClass<LoadingHintMessages>();
			context.RegisterClass<ThemeService>();
			context.RegisterClass<AppendTrackingParameters>();
			context.RegisterClass<PanelInfoBubbleStateRules>();
			context.RegisterClass<WhatsNewPopupConfigValidator>();
			context.RegisterClass<IsoItemSellPopupParamsFactory>();
			
			// These types are registered with RegisterFlags.NoCache, set apart from the default
			// registrations above.
			context.RegisterClass<HOLeaderboardService>(RegisterFlags.NoCache);
			context.RegisterClass<TournamentLeaderboardService>(RegisterFlags.NoCache);
			context.RegisterClass<IntroTutorial>(RegisterFlags.NoCache);
			context.RegisterClass<HOSceneModel>(RegisterFlags.NoCache);
			context.RegisterClass<TournamentHOSceneModel>(RegisterFlags.NoCache);
			context.RegisterClass<PuzzleLoader>(RegisterFlags.NoCache);
			context.RegisterClass<SceneBrowserLoader>(RegisterFlags.NoCache);
			context.RegisterClass<GameSceneLoader>(RegisterFlags.NoCache);
			
			// Purchase, IAP, daily deal and authentication registrations are split into helpers
			// and run last in this method.
			RegisterPurchaseDialogues( context );
			RegisterIAP( context );
			RegisterDailyDeals( context );
			RegisterAuthentication( context );
		}

		private static void RegisterAuthentication( IContext context )
		{
			context.RegisterClass<IAuthenticationService, AuthenticationService>();
			// User-sync and progression-reset types live in the Shared.User namespace and are
			// bound here with the authentication service.
			context.RegisterClass<Shared.User.IUserSyncSelectedGameState, Shared.User.UserSyncSelectedGameState>();
			context.RegisterClass<Shared.User.IUserResetProgression, Shared.User.UserResetProgression>();
		}
		
		private static void RegisterAdventureClubs( IContext context )
		{
			context.RegisterClass<AdventureClubsService>();
			context.RegisterClass<AdventureClubsRequestService>();
			context.RegisterClass<AdventureClubsChatService>();
			// The club request connector interface is bound to the websocket-based implementation.
			context.RegisterClass<IAdventureClubsRequestConnector, AdventureClubsRequestWebsocketConnector>();
		}
		
		private static void RegisterPurchaseDialogues( IContext context )
		{
			context.RegisterClass<IPurchaseDialogues, PurchaseDialogues>();
			context.RegisterClass<ShowDailyDealPurchaseAnimation>();
		}

		private static void RegisterIAP( IContext context )
		{
			context.RegisterClass<IIAPController, IAPController>();
			context.RegisterClass<IIAPModel, IAPModel>();
			context.RegisterClass<HandlePurchase>();
		}

		private static void RegisterDailyDeals( IContext context )
		{
			context.RegisterClass<IDailyDealController, DailyDealController>();
			context.RegisterClass<IDailyDealModel, DailyDealModel>();
			context.RegisterClass<ShowMysteryContentInfo>();
		}

		/// <summary>
		/// Registered before RegisterCommands and RegisterClassesAndInstances, as the second
		/// registration step after the lifecycle object.
		/// </summary>
		private static void RegisterPreloadCommands( IContext context )
		{
			context.RegisterClass<PreloadChapters>();
			context.RegisterClass<PreloadDailyPuzzle>();
			context.RegisterClass<PreloadJournalPuzzle>();
		}

		
		/// <summary>
		/// Island commands cover selection, dragging, moving, preview, contracts, upgrades,
		/// selling, storing and region updates of iso items.
		/// </summary>
		private static void RegisterIslandCommands( IContext context )
		{
			context.RegisterClass<CenterCamera>();
			context.RegisterClass<CollectContract>();
			context.RegisterClass<RestartContract>();
			context.RegisterClass<SetupContract>();
			context.RegisterClass<StopContract>();
			context.RegisterClass<BeginDragIsoItem>();
			context.RegisterClass<EndDragIsoItem>();
			context.RegisterClass<IsoItemUpgradeTimerFinished>();
			context.RegisterClass<SellIsoItem>();
			context.RegisterClass<StoreIsoItem>();
			context.RegisterClass<DeselectCurrentSelectedIsoItem>();
			context.RegisterClass<IslandTearDown>();
			context.RegisterClass<DeselectIsoItem>();
			context.RegisterClass<DestroyIsoItem>();
			context.RegisterClass<SelectIsoItem>();
			context.RegisterClass<CancelIsoItemMovement>();
			context.RegisterClass<ConfirmIsoItemMovement>();
			context.RegisterClass<CancelIsoItemPreview>();
			context.RegisterClass<ConfirmIsoItemPreview>();
			context.RegisterClass<EnterIsoItemPreviewMode>();
			context.RegisterClass<Island.Regions.UnlockRegion>();
			context.RegisterClass<UpdateConnectableNeighbours>();
			context.RegisterClass<Island.Regions.UpdateRegions>();
			context.RegisterClass<SpeedUpIsoItemUpgrade>();
			context.RegisterClass<StartIsoItemUpgrade>();
			context.RegisterClass<UpgradeIsoItem>();
			context.RegisterClass<IsoItemContractFinished>();
			context.RegisterClass<ShowUpgradeSpeedUpPopup>();
			context.RegisterClass<SimulateSelectIsoItemOnTouch>();
			context.RegisterClass<Island.Regions.UpdateCloudsRenderTexture>();
		}

		private static void RegisterCommands( IContext context )
		{
			context.RegisterClass<OpenInventory>();
		}

		/// <summary>
		/// Binds services whose implementation depends on the platform or the environment config;
		/// most bindings are fixed, and the Helpshift, interstitial and game service ones are
		/// chosen at runtime.
		/// </summary>
		private static void RegisterPlatformImplementations( IContext context, EnvironmentConfig envConfig )
		{
			RegisterTrackingServices( context );
			RegisterRatingFilter( context );
			RegisterAdjustService( context );
			RegisterVideoAdsService( context );
			RegisterInterstitialService( context );
			RegisterHelpshiftService( context );
			RegisterGameService( context, envConfig );
			RegisterEllaRixServices( context );
			RegisterMagic8BallService( context );
			RegisterAppLinksUtility( context );
			RegisterBootstrapper( context );
			RegisterCustomMouseCursorService( context );
			RegisterWebGLBackend( context );
			RegisterMouseHoverBehaviour( context );
		}

		/// <summary>
		/// Wraps the static PPAdapters members as context instances, so consumers get logs, screen,
		/// routines, resources, time, random, scene manager, device and JSON through injection.
		/// </summary>
		private static void RegisterAdapters( IContext context )
		{
			context.RegisterInstance<ILogs>( PPAdapters.Logs );
			context.RegisterInstance<IScreen>( PPAdapters.Screen );
			context.RegisterInstance<IWooroutineRunner>( PPAdapters.Routines );
			context.RegisterInstance<IUnityResources>( PPAdapters.Resources );
			context.RegisterInstance<IPPTime>( PPAdapters.Time );
			context.RegisterInstance<IRandom>( PPAdapters.Random );
			context.RegisterInstance<ISceneManager>( PPAdapters.SceneManager );
			context.RegisterInstance<IDevice>( PPAdapters.Device );
			context.RegisterInstance<IJsonParser>( PPAdapters.Json );
			// The build version singleton is registered under its own concrete type.
			context.RegisterInstance( BuildVersion.Instance );
		}

		/// <summary>
		/// Registered last among the registrations, just before Initialize.
		/// </summary>
		private static void RegisterMatcher( IContext context )
		{
			context.RegisterClass<IMatcher, Matcher>();
		}

		private static void RegisterMouseHoverBehaviour( IContext context )
		{
			// Hover is always bound to NullMouseHover here, with no platform check.
			context.RegisterClass<Island.Interaction.IMouseHover, Island.TouchInteraction.NullMouseHover>();
		}
		
		private static void RegisterWebGLBackend( IContext context )
		{
		}
		
		private static void RegisterCustomMouseCursorService( IContext context )
		{
			// Cursor handling is always bound to DummyCustomMouseCursorService, with no platform
			// check.
			context.RegisterClass<ICustomMouseCursorService, DummyCustomMouseCursorService>();
		}

		private static void RegisterTrackingServices( IContext context )
		{
			// One TrackingService object serves as the concrete type and as both energy-purchase
			// and daily-deal tracking interfaces, so all of them share its state.
			var trackingService = new TrackingService();
			context.RegisterInstance(trackingService);
			context.RegisterInstance<IEnergyPurchaseTracking>( trackingService );
			context.RegisterInstance<IDailyDealTracking>( trackingService );
			context.RegisterClass<IFacebookTrackingService, FacebookTrackingService>();
			context.RegisterClass<ISessionTracker, SessionTracker>();
		}

		private static void RegisterBootstrapper( IContext context )
		{
			// The bootstrapper is always MobileBootstrapper, whatever the platform.
			context.RegisterClass<IBootstrapper, MobileBootstrapper>();
		}

		private static void RegisterAppLinksUtility( IContext context )
		{
			context.RegisterClass<AppLinksUtility>();
		}

		private static void RegisterMagic8BallService( IContext context )
		{
			context.RegisterClass<IMagic8BallBackendService, Magic8BallBackendService>();
			context.RegisterClass<RetrieveMagic8BallPrediction>();
		}

		private static void RegisterRatingFilter( IContext context )
		{
			context.RegisterClass<IRatingFilterService, RatingFilterService>();
		}

		private static void RegisterAdjustService( IContext context )
		{	
			context.RegisterClass<IAdjustService, AdjustService>();
		}

		private static void RegisterVideoAdsService( IContext context )
		{
			context.RegisterClass<IVideoAdsService, VideoAdsService>();
		}
		
		private static void RegisterHelpshiftService( IContext context )
		{
			// On mobile the real Helpshift service is bound and UpdateHelpshiftSegmentation is
			// registered; elsewhere, the Unity editor on desktop included, the command is not
			// registered at all and only NullHelpshiftService is bound.
			if( Application.isMobilePlatform )
			{	
				context.RegisterClass<IHelpshiftService, MobileHelpshiftService>();
				context.RegisterClass<UpdateHelpshiftSegmentation>();
			}
			else
			{
				context.RegisterClass<IHelpshiftService, NullHelpshiftService>();
			}
		}

		private static void RegisterInterstitialService( IContext context )
		{
			// Same mobile switch as Helpshift: isMobilePlatform is false on desktop and in a
			// desktop editor, so NullInterstitialService is bound there.
			if( Application.isMobilePlatform )
			{
				context.RegisterClass<IInterstitialsService, InterstitialsService>();
			}
			else
			{
				context.RegisterClass<IInterstitialsService, NullInterstitialService>();
			}
		}

		private static void RegisterGameService( IContext context, EnvironmentConfig environmentConfig )
		{
			// In CI environments DummyGameService is bound; every other environment gets the real
			// GameService, written with its namespace because the class shares the namespace's
			// name.
			if( environmentConfig.IsCI )
			{
				context.RegisterClass<IGameService, DummyGameService>();
			}
			else
			{
				context.RegisterClass<IGameService, GameService.GameService>();
			}
		}

		private static void RegisterEllaRixServices( IContext context )
		{
			context.RegisterClass<IEllaRixInterstitialService, EllaRixInterstitialService>();
			context.RegisterClass<IEllaRixBannerService, EllaRixBannerService>();
		}

		private static void RegisterSharedCommands( IContext context )
		{
			context.RegisterClass<DownloadSprite>();
		}

		/// <summary>
		/// Must run after RegisterClassesAndInstances: IMediators is resolved from the context at
		/// this point, and mapping IMediating to RootMediator registers the root of the mediator
		/// tree.
		/// </summary>
		private static void RegisterMediators( IContext gameContext )
		{
			var mediators = gameContext.Get<IMediators>();
			mediators.Map<IMediating, RootMediator>();
		}
	}
}
