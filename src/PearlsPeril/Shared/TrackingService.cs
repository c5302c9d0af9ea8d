/*
 * Turns game events into tracking calls and sends them through the tracking SDK. Each Track*
 * method builds a string-keyed parameter dictionary and passes it to Track. Track stamps a
 * creation time and enqueues the call. The queue is flushed in order once Init has stored the
 * per-path call configurations, so events raised before Init are held rather than lost. During
 * flushing, each call's path is looked up in that map to find its table and extra parameters, and
 * paths without a table are dropped with a warning. The SDK's session-start callback is also
 * handled here to add to the session parameters.
 */
namespace PearlsPeril.Shared
{
	using Config;
	using DailyDeals;
	using GameState;
	using GameStateServices;
	using Island;
	using Localization;
	using Logging;
	using Environment;
	using Tracking = Alsanor.Services.Tracking.Tracking;
	using SessionTracker = Alsanor.Services.Tracking.SessionTracker.SessionTracker;
	using Parameters = Alsanor.Services.Tracking.Parameters;
	using Alsanor.Services.ErrorAnalytics;
	using Alsanor.Core;
	using Alsanor.Core.DeviceInfo;
	using Alsanor.Services.Tracking.Calls;
	using PearlsPeril.Tracking;
	using PearlsPeril.Backend;
	using System.Collections.Generic;
	using PearlsPeril.AdventureClubs;
	using Alsanor.Core.Utilities;
	using Alsanor.MinMVC;
	using PearlsPeril.Tournament.Game;
	using PearlsPeril.BoosterTokens;
	using PearlsPeril.Shop;
	using System;
	using System.Linq;
	using Alsanor.Foundation.Json;

	public class TrackingService: IEnergyPurchaseTracking, IDailyDealTracking
	{
		/// <summary>
		/// Value written into every field of the config that OnSessionStart builds before
		/// FromConfig expands it.
		/// </summary>
		public const string ACTIVE_SIGN = "x";

		/// <summary>
		/// Fields marked [Inject] are not set by the empty constructor; Init and the Track methods
		/// read them, so they must be assigned before any of those run.
		/// </summary>
		[Inject]
		public SessionService sessionService;

		[Inject]
		public IGameStateService gameDataService;

		[Inject]
		public IPlayerPrefsService playerPrefsService;

		[Inject]
		public PearlsPeril.Environment.IEnvironment environment;

		[Inject]
		public IConfigService configService;

		[Inject]
		public IGridMapService gridMapService;

		[Inject]
		public ILocalizationService localizationService;

		[Inject]
		public AdventureClubsService adventureClubsService;

		[Inject]
		public IIAPController iapController;

		[Inject]
		public IResourceManager resources;

		[Inject]
		public IPPTime ppTime;

		[Inject]
		public AppendTrackingParameters appendTrackingParameters;

		[Inject]
		public ISessionTracker sessionTracker;

		[Inject]
		public ILog log;

		/// <summary>
		/// Path-to-config map supplied by Init; it is null before then, and GetCallConfig then
		/// yields default configs.
		/// </summary>
		private Dictionary<string, TrackingCallConfig> trackingCallConfigs;
		/// <summary>
		/// Stays false until Init runs; before that, Track only enqueues and nothing is sent.
		/// </summary>
		private bool instanceInitialized;
		/// <summary>
		/// Filled on the first TrackVideoAds call and reused on every later call.
		/// </summary>
		private VideoAdsProviderConfig.PlatformSpecificConfig adRewardsConfig;
		/// <summary>
		/// Holds calls in creation order; Track fills it and ProcessCallQueue drains it.
		/// </summary>
		private readonly Queue<TrackingCall> trackingCallQueue = new Queue<TrackingCall>();

		public TrackingService()
		{
		}

		/// <summary>
		/// Reads environment and log, so it must run after injection. The SDK is set up first, then
		/// the map is stored and the flag raised before the queue is flushed. Calls made before
		/// Init are therefore sent now with their configs available, and any Track made during or
		/// after the flush is sent at once.
		/// </summary>
		public void Init(Dictionary<string, TrackingCallConfig> trackingCallConfigMap)
		{
			InitTrackingSdk();
			trackingCallConfigs = trackingCallConfigMap;
			instanceInitialized = true;
			DeviceInformation.Track();
			ProcessCallQueue();
			log.Info("Tracking instanceInitialized");
		}

		private void InitTrackingSdk()
		{
			var envConfig = environment.Config;
			// The {0} slot of the URL template receives the platform name, e.g. a template ending
			// in /{0} with platform ios yields a URL ending in /ios.
			var formattedUrl = string.Format(envConfig.trackingUrl, envConfig.trackingPlatform);
			Tracking.Init(formattedUrl, SDKHostUtil.CreateHost("TrackingHost"));
			Tracking.onSessionStart = OnSessionStart;
			Tracking.onSessionEnd = OnSessionEnd;
			// Maps the environment name onto the SDK's enum; any value other than the three
			// listed, null included, falls through to NotSet.
			switch (envConfig.sbsEnvironment)
			{
				case "ci":
					Tracking.Environment = Parameters.Environment.CI;
					break;
				case "staging":
					Tracking.Environment = Parameters.Environment.Staging;
					break;
				case "production":
					Tracking.Environment = Parameters.Environment.Release;
					break;
				default:
					Tracking.Environment = Parameters.Environment.NotSet;
					break;
			}
		}

		/// <summary>
		/// The SDK invokes this callback at session start and passes its parameter dictionary,
		/// which is changed in place; it always returns true.
		/// </summary>
		private bool OnSessionStart(Dictionary<string, object> sessionStartParameters)
		{
			log.Info("OnSessionStart");
			var activeConfig = new TrackingCallConfig
			{
				ag = ACTIVE_SIGN,
				ppd = ACTIVE_SIGN,
				sc = ACTIVE_SIGN,
				s = ACTIVE_SIGN,
				version = ACTIVE_SIGN,
				game_lng = ACTIVE_SIGN,
				gcs = ACTIVE_SIGN,
				guid = ACTIVE_SIGN,
				pc = ACTIVE_SIGN,
				e = ACTIVE_SIGN,
				cashct = ACTIVE_SIGN
			};
			// Expanded config entries are copied in and overwrite any key the SDK already set.
			var sessionStartConfig = appendTrackingParameters.FromConfig(activeConfig);
			foreach (var parameter in sessionStartConfig)
			{
				sessionStartParameters[parameter.Key] = parameter.Value;
			}
			// The native id is read from player prefs; the SDK id is always sent as the literal
			// none.
			var nativeDeviceId = PPrefs.GetValue<string>("Alsanor unique device id string");
			var sdkDeviceId = "none";
			sessionStartParameters["native_device_id"] = nativeDeviceId;
			sessionStartParameters["sdk_device_id"] = sdkDeviceId;
			log.Info("native_device_id", sessionStartParameters["native_device_id"]);
			log.Info("sdk_device_id", sessionStartParameters["sdk_device_id"]);
			// Runs last so that, for a player with a linked Facebook account, the user id replaces
			// whatever the s key got from the config.
			AppendFacebookUserId(sessionStartParameters);

			return true;
		}

		private void AppendFacebookUserId(Dictionary<string, object> parameters)
		{
			if (playerPrefsService.FacebookAuth.hasAccount)
			{
				parameters["s"] = playerPrefsService.FacebookAuth.userId;
			}
		}

		private void OnSessionEnd(Dictionary<string, object> data)
		{
			log.Info("OnSessionEnd");
		}

		/// <summary>
		/// Builds the parameter set for validating a store purchase but does not send it.
		/// Parameters are added in this order: the pay__ config's parameters, then the SDK base
		/// parameters, then the session parameters, then the purchase fields. Each later write wins
		/// on a shared key.
		/// </summary>
		public Dictionary<string, object> CreatePaymentValidationTrackingData(ConfiguredProduct product, string orderId)
		{
			var trackingCallConfig = GetCallConfig("pay__");
			var trackingParams = appendTrackingParameters.FromConfig(trackingCallConfig);

			Tracking.baseParameters.AddParametersTo(trackingParams);
			sessionTracker.SessionParameterProvider.AddParametersTo(trackingParams);

			var isJailbroken = Platform.isJailbroken();
			// Jailbreak state is sent as the string 1 or 0.
			trackingParams["jb"] = isJailbroken ? "1" : "0";
			trackingParams["s1"] = product.storeProduct.productId;
			trackingParams["currency"] = product.storeProduct.currencyCode;
			// Price is rounded to two decimals, e.g. 4.994 becomes 4.99.
			trackingParams["price"] = Math.Round((double)product.storeProduct.priceAmount, 2);
			trackingParams["order_id"] = orderId;
			// A single-entry bundle is reported by its resource type and amount. Bundles with zero
			// or several entries report only the product id, and no quantity key.
			if (product.bundle.Length == 1)
			{
				var amount = product.bundle[0];
				trackingParams["quantity"] = amount.amount;
				trackingParams["item"] = amount.type;
			}
			else
			{
				trackingParams["item"] = product.id;
			}
			return trackingParams;
		}

		public void TrackRegionUnlock(IntVector2 unlockedRegionPosition)
		{
			// Region id has the form x_y, e.g. position (3, 5) gives 3_5.
			var parameters = new Dictionary<string, object> {
				{"rid", string.Format("{0}_{1}", unlockedRegionPosition.x, unlockedRegionPosition.y)}
			};
			Track("region_unlock__", parameters);
		}

		public void TrackUpgradedIsoItem(IsoItem isoItem)
		{
			var parameters = new Dictionary<string,object> {
				{ TrackingParameters.BUILDING_STEP, isoItem.Level },
				{ TrackingParameters.BUILDING_ID, isoItem.Config.id },
				{ TrackingParameters.BUILDING_CATEGORY, isoItem.Config.category }
			};
			Track("building_step__", parameters);
		}

		public void TrackAppRating(string path, string decision)
		{
			// With a null or empty decision the call is sent with no parameters of its own.
			if (!string.IsNullOrEmpty(decision))
			{
				var parameters = new Dictionary<string, object>
				{
					{"decision", decision}
				};
				Track(path, parameters);
			}
			else
			{
				Track(path);
			}
		}

		public void TrackUiUsage(string trackingCallKey)
		{
			Track(trackingCallKey);
		}

		public void TrackPurchasedIsoItem(IsoItem isoItem)
		{
			// Anything without a positive cash cost counts as a coins purchase, e.g. cash 0 gives
			// coins and cash 25 gives cash.
			var currency = isoItem.Config.cash <= 0 ? "coins" : "cash";
			var price = isoItem.Config.GetPrice();
			// Only the first resource of the price is reported, so the price needs at least one
			// resource.
			string priceAmount = price.Resources[0].Amount.ToString();

			// Puts the item id in type2, its category in type3 and its prestige in the prestige
			// slot; type and discount stay empty.
			TrackPurchase("initial_purchase", currency, null, isoItem.Config.id, isoItem.Config.category, priceAmount, null, isoItem.Config.prestige.ToString());
		}

		public void TrackSellIsoItem(string id)
		{
			var parameters = new Dictionary<string, object>
			{
				{TrackingParameters.ITEM_ID, id}
			};
			Track("ui_usage__sell", parameters);
		}

		public void TrackPurchasePack(string type, string amount, string price, string discount)
		{
			// The pack type goes into type and the amount into type2.
			TrackPurchase("ppp", "cash", type, amount, null, price, discount);
		}

		public void TrackPurchaseUnlimitedEnergy(string price)
		{
			// A null category is sent as an empty string; type2 is fixed at 60 and type3 at
			// unlimited.
			TrackPurchase(null, "cash", "energy", "60", "unlimited", price);
		}

		public void TrackPurchaseTickets(string ticketAmount, string price)
		{
			TrackPurchase(null, "cash", "ticket", ticketAmount, "tournament", price);
		}

		public void TrackPurchaseSpeedup(string category, string currency, string isoItemId, string isoItemCategory, string price, string discount, string timerValue)
		{
			TrackPurchase(category, currency, "timer", isoItemId, isoItemCategory, price, discount, null, timerValue);
		}

		public void TrackPurchaseRegionMaterial(IntVector2 region, Resource resource, int cashPrice)
		{
			const string category = "region_material";
			const string currency = "cash";
			string type = "region"; //region selected
			string type2 = String.Format("{0}_{1}", region.x, region.y); //regionId
			string type3 = resource.Id.ToString(); //resourceId
			string price = cashPrice.ToString();

			TrackPurchase(category, currency, type, type2, type3, price);
		}

		public void TrackPurchaseRegionUnlock(IntVector2 region)
		{
			const string category = "region_unlock";
			const string currency = "cash";
			const string type = "region"; //region selected
			string type2 = String.Format("{0}_{1}", region.x, region.y); //regionId

			TrackPurchase(category, currency, type, type2);
		}

		public void TrackEnergyPurchase(string category, string currency, string rewardCurrency, string rewardAmount, string teoIdentifier, string price)
		{
			TrackPurchase(category, currency, rewardCurrency, rewardAmount, teoIdentifier, price);
		}

		public virtual void TrackFlightCrewPurchase(string chapterId, string price)
		{
			const string category = "travel_gate";
			const string currency = "cash";
			const string type = "travel";

			TrackPurchase(category, currency, type, chapterId, null, price);
		}

		/// <summary>
		/// Combines the round's score breakdown from the model with the tournament's high score and
		/// round count; the chapter id is derived from the scene id.
		/// </summary>
		public void TrackTournamentSceneEnd(TournamentHOSceneModel model, TournamentData tournamentData)
		{
			var parameters = new Dictionary<string, object>
			{
				{TrackingParameters.TOURNAMENT_ID, model.tournamentId},
				{TrackingParameters.TOURNAMENT_CHAPTER_ID, SceneService.GetChapterIdFromSceneId(model.sceneId)},
				{TrackingParameters.TOURNAMENT_HIGHSCORE, tournamentData.hscore},
				{TrackingParameters.TOURNAMENT_SCORE, model.TotalScore},
				{TrackingParameters.TOURNAMENT_ACCURACY_SCORE, model.AccuracyScore},
				{TrackingParameters.TOURNAMENT_HINT_SCORE, model.HintScore},
				{TrackingParameters.TOURNAMENT_ITEM_SCORE, model.score},
				{TrackingParameters.TOURNAMENT_COMPLETION_SCORE, model.CompletionScore},
				{TrackingParameters.TOURNAMENT_TIME_SCORE, model.TimeScore},
				{TrackingParameters.TOURNAMENT_FOUND_ITEMS_COUNT, model.foundItems.Count},
				{TrackingParameters.TOURNAMENT_HINTS_USED_COUNT, model.numHintsUsed},
				{TrackingParameters.TOURNAMENT_PLAYED_ROUNDS, tournamentData.rounds},
				{TrackingParameters.TOURNAMENT_SCORING_DIFFICULTY_ID, model.tournamentDifficultyPattern.id},
			};
			Track("tournament_scene_end__", parameters);
		}

		/// <summary>
		/// All nine slots are always present in the sent data, and a null argument becomes an empty
		/// string, so null and an explicit empty value look the same. Callers fill the slots by
		/// position, and the same slot means different things per caller, e.g. type2 is a region id
		/// for region purchases and a ticket count for tickets.
		/// </summary>
		public void TrackPurchase(string category, string currency, string type = null, string type2=null, string type3 = null, string price = null, string discount=null, string prestige = null, string timerValue = null)
		{
			var parameters = new Dictionary<string, object> {
				{TrackingParameters.CATEGORY,  category ?? string.Empty},
				{TrackingParameters.CURRENCY, currency ?? string.Empty},
				{TrackingParameters.TYPE, type ?? string.Empty},
				{TrackingParameters.TYPE2, type2 ?? string.Empty},
				{TrackingParameters.TYPE3, type3 ?? string.Empty},
				{TrackingParameters.PRICE, price ?? string.Empty},
				{TrackingParameters.DISCOUNT, discount ?? string.Empty},
				{TrackingParameters.ITEM_PRESTIGE, prestige ?? string.Empty},
				{TrackingParameters.TIMER_VALUE, timerValue ?? string.Empty}
			};
			Track("purchases__", parameters);
		}

		/// <summary>
		/// A null or empty dictionary is replaced by a new one. A non-empty dictionary is changed
		/// in place and gains scid and the chapter id derived from the scene id.
		/// </summary>
		public void TrackWithSceneId(string path, string sceneId, Dictionary<string, object> parameters = null)
		{
			if (parameters.IsNullOrEmptyCollection())
			{
				parameters = new Dictionary<string, object>();
			}
			
			parameters["scid"] = sceneId;
			parameters[TrackingParameters.CHAPTER_ID] = SceneService.GetChapterIdFromSceneId(sceneId);
			Track(path, parameters);
		}

		public void TrackError(string origin, string textKey)
		{
			var parameters = new Dictionary<string, object> {
				{ TrackingParameters.ST1, origin },
				{ TrackingParameters.ST2, textKey }
			};
			Track("err__", parameters);
		}

		public void TrackSessionStart()
		{
			TrackSession("sessions__session_start");
		}

		public void TrackSessionEnd()
		{
			TrackSession("sessions__session_end");
		}

		/// <summary>
		/// Shared by session start and end. Fixed keys are written first, so a material whose
		/// configured name matches one of them would overwrite it. The hints flag is written last
		/// and wins over any material name.
		/// </summary>
		void TrackSession(string action)
		{
			var trackingParams = new Dictionary<string, object>
			{
				{ "timezone", ppTime.GetUtcOffset().ToHourAndMinuteAndSecondsString() },
				{ "lsl", playerPrefsService.Data.lastSessionDuration },
				{ "source", sessionService.SessionLaunchSource.ToString() }
			};
			AddMaterialsInfo(trackingParams);
			AddTilesInfo(trackingParams);
			AddBoosterTokenInfo(trackingParams);
			trackingParams[TrackingParameters.AUTOMATED_HINTS_ENABLED] = playerPrefsService.Data.settings.automatedHintsOn;

			Track(action, trackingParams);
		}

		void AddBoosterTokenInfo(Dictionary<string, object> trackingParams)
		{
			// Adds nothing without loaded game data; otherwise each line writes the available
			// count of one booster token id under a fixed key.
			if (gameDataService.GameData == null)
			{
				return;
			}
			AddTokenEntry(trackingParams, "ue_5m", 2);
			AddTokenEntry(trackingParams, "ue_10m", 3);
			AddTokenEntry(trackingParams, "ue_15m", 4);
			AddTokenEntry(trackingParams, "ue_1h", 1);
			AddTokenEntry(trackingParams, "tk_coins_10", 5);
			AddTokenEntry(trackingParams, "tk_coins_20", 6);
			AddTokenEntry(trackingParams, "tk_coins_30", 7);
			AddTokenEntry(trackingParams, "tk_mastery_10", 11);
			AddTokenEntry(trackingParams, "tk_mastery_20", 12);
			AddTokenEntry(trackingParams, "tk_mastery_30", 13);
			AddTokenEntry(trackingParams, "tk_treasure_10", 8);
			AddTokenEntry(trackingParams, "tk_treasure_20", 9);
			AddTokenEntry(trackingParams, "tk_treasure_30", 10);
		}

		void AddTokenEntry(Dictionary<string, object> trackingParams, string paramName, int tokenId)
		{
			trackingParams[paramName] = resources.GetNumAvailableResources(Resource.BoosterToken(tokenId, 0));
		}

		void AddMaterialsInfo(Dictionary<string, object> trackingParams)
		{
			// Skipped entirely when the materials config, the game data or the inventory is
			// missing.
			if (!configService.HasConfig<MaterialsConfig>() || gameDataService.GameData == null || gameDataService.GameData.inventory == null)
			{
				return;
			}

			MaterialsConfig materials = configService.Get<MaterialsConfig>();
			// Adds one key per inventory entry, named by the material's configured name and valued
			// by its amount. Entries with no config or no name are skipped, and if two entries
			// share a name the later one wins.
			foreach (var item in gameDataService.GameData.inventory)
			{
				MaterialsConfigEntry config = materials.GetConfig(item.idAsInt);
				if (config == null || string.IsNullOrEmpty(config.name))
				{
					continue;
				}
				trackingParams[config.name] = item.amount;
			}
		}

		void AddTilesInfo(Dictionary<string, object> parameters)
		{
			// Nothing is added when no grid exists.
			if (!gridMapService.HasGrid)
			{
				return;
			}
		
			// Blocked tiles are the used cells and unlocked tiles are used plus free, e.g. 30 used
			// and 70 free give blocked 30 and unlocked 100.
			var numberOfBlockedTiles = gridMapService.UsedCells; 
			var numberOfUnlockedTiles = gridMapService.FreeCells + numberOfBlockedTiles;

			parameters[TrackingParameters.TILES_BLOCKED] = numberOfBlockedTiles;
			parameters[TrackingParameters.TILES_UNLOCKED] = numberOfUnlockedTiles;
		}

		public void TrackAdventureClubCreate()
		{
			TrackAdventureClub("families__create");
		}

		public void TrackAdventureClubJoin(bool wasJoiningSuccessfull, MembershipType membershipType)
		{
			// A successful join with a membership type other than Open or ApprovalNeeded sends
			// nothing; a failure is sent whatever the type.
			if (wasJoiningSuccessfull)
			{
				if (membershipType == MembershipType.Open)
				{
					TrackAdventureClub("families__join_success");
				}
				else if (membershipType == MembershipType.ApprovalNeeded)
				{
					TrackAdventureClub("families__join_request");
				}
			}
			else
			{
				TrackAdventureClub("families__join_failure");
			}
		}

		public void TrackAdventureClubRequestAccepted(AdventureClubRequest request)
		{
			var parameters = new Dictionary<string, object>();
			// Invite requests send the request and sender ids; join requests send the sender as
			// mmid; any other request type sends nothing.
			if (request.RequestType == AdventureClubRequestType.INVITE_REQUEST)
			{
				parameters["req"] = request.request_id;
				parameters["r"] = request.sender_id;
				TrackAdventureClub("families__joins", parameters);
			}
			else if (request.RequestType == AdventureClubRequestType.JOIN_REQUEST)
			{
				parameters["mmid"] = request.sender_id;
				TrackAdventureClub("families__head_accepts", parameters);
				
			}
		}

		public void TrackAdventureClubRequestRejected(AdventureClubRequest request)
		{
			var parameters = new Dictionary<string, object>();
			// Splits by request type the same way as acceptance, but uses the reject paths.
			if (request.RequestType == AdventureClubRequestType.INVITE_REQUEST)
			{
				parameters["req"] = request.request_id;
				parameters["r"] = request.sender_id;
				TrackAdventureClub("families__invite_reject", parameters);
			}
			else if (request.RequestType == AdventureClubRequestType.JOIN_REQUEST)
			{
				parameters["mmid"] = request.sender_id;
				TrackAdventureClub("families__join_reject", parameters);
			}
		}

		public void TrackAdventureClubExpelMember(string affectedMemberUserId)
		{
			var parameters = new Dictionary<string, object>();
			parameters["mmid"] = affectedMemberUserId;
			TrackAdventureClub("families__disowned", parameters);
		}

		public void TrackAdventureClubInvite(string[] receivers, TrackingSource trackingSource, bool isSelectAllUsed)
		{
			// Sent with Track directly, so it lacks the club fields that TrackAdventureClub adds.
			var parameters = new Dictionary<string, object>();
			parameters["os"] = trackingSource.ToString();
			// Receivers are joined with commas, e.g. a and b give a,b with rc 2; sa is 1 when
			// select-all was used.
			parameters["r"] = String.Join(",", receivers);
			parameters["rc"] = receivers.Count();
			parameters["sa"] = isSelectAllUsed ? 1 : 0;
			parameters[TrackingParameters.ST2] = "family_invite";
			Track("ins__", parameters);
		}

		public void TrackAdventureClubUserLeaves(bool isUserHeadOfClub)
		{
			var path = isUserHeadOfClub ? "families__leave_head" : "families__leave_member";
			TrackAdventureClub(path);
		}

		public void TrackAdventureClubTlqContributeTask(string challengeId, string taskAction, int taskGoal, int taskScore, List<Reward<Resource>> rewards)
		{
			var parameters = new Dictionary<string, object>();
			parameters["chid"] = challengeId;
			parameters["task"] = taskAction;
			parameters["task_ct"] = taskGoal;
			parameters["pts"] = taskScore;
			// Rewards are numbered from 1 in list order: the first gives r1 and ra1, the second r2
			// and ra2.
			var index = 1;
			rewards.ForEach((Reward<Resource> reward) => {
				parameters["r"+index] = reward.Item.Name;
				parameters["ra"+index] = reward.Item.Amount;
				index++;
			});

			TrackAdventureClub("task_complete__", parameters);
		}

		public void TrackAdventureClubTlqTaskSpeedup(AdventureClubsTlqTask task)
		{

			// Remaining time is the task's activation time minus now, in the same epoch units; it
			// is negative once that time has passed.
			int leftTime = task.active_at  - ppTime.UtcNowEpoch;
			// The task level fills type2 and the speedup cost fills the price slot.
			TrackPurchase("family", "cash", "timer", task.level, null, task.SpeedupCost.Amount.ToString(), null, null, leftTime.ToString());
		}

		public void TrackAdventureClubStartQuest()
		{
			TrackAdventureClub("families__new_quest");
		}

		public void TrackAdventureClubClaimProgressionReward(string challengeId, Reward<Resource> reward, BoosterTokenConfigEntry tokenConfigEntry)
		{
			var parameters = new Dictionary<string, object>();
			parameters["chid"] = challengeId;
			parameters["r1"] = "energy";
			parameters["ra1"] = reward.Item.Amount;

			TrackAdventureClub("challenge_complete__", parameters);
		}

		public void TrackAdventureClubClaimFinalReward(string challengeId, Reward<Resource> reward)
		{
			var parameters = new Dictionary<string, object>();
			parameters["chid"] = challengeId;
			parameters["r1"] = "iso_item";
			parameters["ra1"] = reward.Item.Id;

			TrackAdventureClub("challenge_complete__", parameters);
		}

		/// <summary>
		/// Adds membership mode, member count and activity of the player's own club when the player
		/// has one and its model is found; otherwise the parameters pass through unchanged. A null
		/// membership mode is sent as an empty string.
		/// </summary>
		void TrackAdventureClub(string trackingPath, Dictionary<string, object> parameters = null) {
			parameters = parameters ?? new Dictionary<string, object>();

			if (adventureClubsService.HasClub)
			{
				var model = adventureClubsService.GetClub(adventureClubsService.MyClubId);
				if (model != null)
				{
					parameters["mbr"] = model.MembershipMode == null ? string.Empty : model.MembershipMode.ToString();
					parameters["mct"] = model.CurrentMembers;
					parameters["sct"] = model.Activity;
				}
			}
			
			Track(trackingPath, parameters);
		}

		public void TrackAd(string path, TrackingSource source, Dictionary<string, object> parameters = null)
		{
			// A dictionary supplied by the caller is changed in place, and its ads-origin key is
			// overwritten.
			parameters = parameters ?? new Dictionary<string, object>();
			parameters[TrackingParameters.ADS_ORIGIN] = source.ToString();
			Track(path, parameters);
		}

		/// <summary>
		/// Every event goes through here. The breadcrumb is written before null is replaced, so it
		/// records the parameters as passed. The dictionary itself, not a copy, becomes the call's
		/// data, so the caller's dictionary also gains tscreated. Calls are always queued first and
		/// flushed here only after Init, which keeps calls in order while earlier ones still wait.
		/// </summary>
		public virtual void Track(string path, Dictionary<string, object> parameters = null)
		{
			ErrorAnalytics.AddBreadcrumb(string.Format("[Tracking] {0} sessionStartParameters: {1}", path, JSON.Serialize(parameters, false, 1)));
			parameters = parameters ?? new Dictionary<string, object>();
			var trackingCall = new TrackingCall {
				path = path,
				data = parameters
			};

			AddCreationTimestamp(trackingCall.data);

			trackingCallQueue.Enqueue(trackingCall);
			if (instanceInitialized)
			{
				ProcessCallQueue();
			}
		}

		void AddCreationTimestamp(IDictionary<string, object> data)
		{
			long epochTime = (long)Alsanor.ThreadSafe.Time.EpochTime();
			// Recorded when Track runs, not when the call is sent, so calls held until Init carry
			// the time they were raised.
			data["tscreated"] = epochTime;
		}

		/// <summary>
		/// Drains the queue one call per recursion step until it is empty, so stack depth grows
		/// with queue length. Each call is dequeued before sending, so a call whose path has no
		/// table is dropped for good after a warning. Otherwise the config's parameters are merged
		/// with the call's data and sent to the config's table.
		/// </summary>
		void ProcessCallQueue()
		{
			if (trackingCallQueue.Count > 0)
			{
				var trackingCall = trackingCallQueue.Dequeue();
				var callConfig = GetCallConfig(trackingCall.path);
				if (!callConfig.table.IsNullOrEmpty())
				{
					log.Trace("Tracking ProcessCallQueue " + trackingCall.path);
					var trackingParams = appendTrackingParameters.FromConfigWith(callConfig, trackingCall.data);
					Tracking.Track(callConfig.table, trackingParams);
				}
				else
				{
					log.Warn("Missing tracking trackingCallConfigMap table entry for call: " + trackingCall.path);
				}
				ProcessCallQueue();
			}
		}

		public void TrackPaymentDetails(string path, TrackingSource source, Dictionary<string, object> parameters = null) {
			// A null source is reported as FROM_UNKOWN; a dictionary supplied by the caller is
			// changed in place.
			source = source ?? TrackingSource.FROM_UNKOWN;
			parameters = parameters ?? new Dictionary<string, object>();

			parameters[TrackingParameters.SOURCE] = source.ToString();
			Track(path, parameters);
		}

		public void TrackPaymentDetails(string trackingPath, TrackingSource source, string item, string bundleId, float price, string currency, string reason = null) {
			source = source ?? TrackingSource.FROM_UNKOWN;
			var parameters = new Dictionary<string, object>();

			parameters[TrackingParameters.SOURCE] = source.ToString();
			parameters[TrackingParameters.ITEM] = item;
			parameters[TrackingParameters.BUNDLE_ID] = bundleId;
			parameters[TrackingParameters.PRICE] = price;
			parameters[TrackingParameters.CURRENCY] = currency;
			// Reason is added only when non-empty; otherwise the key is absent.
			if (!reason.IsNullOrEmpty()) {
				parameters[TrackingParameters.REASON] = reason;
			}

			Track(trackingPath, parameters);
		}

		public TrackingCallConfig GetCallConfig(string id)
		{
			// Returns a new default config instead of throwing when the map is not loaded yet or
			// lacks the id.
			if (trackingCallConfigs == null || !trackingCallConfigs.ContainsKey(id))
			{
				return new TrackingCallConfig();
			}
			return trackingCallConfigs[id];
		}

		public void TrackHelpshiftCampaignMessage(int messageCount)
		{
			var parameters = new Dictionary<string, object>
			{
				{"newsct", messageCount}
			};

			Track("inbox__push_message", parameters);
		}

		public void TrackVideoAds(string trackingCallKey, TrackingSource source)
		{
			// The platform's ad config is fetched once and cached; later changes in the config
			// service are not picked up.
			if(adRewardsConfig == null)
				adRewardsConfig = configService.Get<VideoAdsProviderConfig>().GetConfigForCurrentPlatformOrEmptyConfig(environment.Config);
			
			var parameters = new Dictionary<string, object>
			{
				{TrackingParameters.TYPE, adRewardsConfig.adPartner}
			};
			TrackAd(trackingCallKey, source, parameters);
		}

		public void TrackDailyDealUIUsage(string key, DailyDealData dailyDeal)
		{
			// Available sends the offer id, e.g. offer 17 gives 17; SoldOut sends 0, Disabled -1,
			// NotAvailable -2 and any other status -99.
			var status = dailyDeal.OfferId;
			var parameters = new Dictionary<string, object>();
			switch (dailyDeal.Status)
			{
				case DailyDealStatus.Available:
					break;
				case DailyDealStatus.SoldOut:
					status = 0;
					break;
				case DailyDealStatus.Disabled:
					status = -1;
					break;
				case DailyDealStatus.NotAvailable:
					status = -2;
					break;
				default:
					status = -99;
					break;
			}
			parameters[TrackingParameters.ST1] = status.ToString();
			Track(key, parameters);
		}

		public void TrackTokenActivation(BoosterTokenType type, int duration)
		{
			// The token type is stored as the enum value itself, not as a string.
			var parameters = new Dictionary<string, object> {
				{ "boosty", type },
				{ "boostu", duration }
			};
			Track("booster_activation__", parameters);
		}
	}
}
