/*
 * Gathers the game's configuration sections into one object, with one public field per section.
 * Each field maps string keys to a typed section, such as materials, regions, puzzle layouts, shop
 * products, ads or tournaments. The JsonIgnore attribute shows that Newtonsoft.Json fills the
 * object. It matches each field by name, ignoring case, so a field must keep the name of the JSON
 * property it reads. The class has no behaviour of its own; other code reads the dictionaries by
 * key.
 */
using System.Collections.Generic;

using UnityEngine;

using Alsanor.Core;
using Newtonsoft.Json;
using Alsanor.Coroutines;


namespace PearlsPeril.Config
{
	/// <summary>
	/// No field is initialised here, so a section missing from the loaded data stays null and
	/// callers must check it before indexing.
	/// </summary>
	public class Config
	{
		public Dictionary<string, MaterialsConfig>									definitions_materials;

		public Dictionary<string, RegionsConfig>									definitions_regions;

		public Dictionary<string, Island.IsoConfig> 								definitions_iso_config;

		public Dictionary<string, ChaptersConfig> 									definitions_chapters;
			
		public Dictionary<string, ScenesConfig> 									definitions_scenes;

		public Dictionary<string, Collections.CollectionsConfig>					collections;

		public Dictionary<string, MonumentRewardConfig>								monument_reward;

		public Dictionary<string, ScoringConfig>									scoring;

		public Dictionary<string, BoosterTokens.BoosterTokenConfig>					booster_tokens;

		public Dictionary<string, ExtraRewardsConfig>								extra_rewards_android;

		public Dictionary<string, EventConfig>										events_android;

		public Dictionary<string, MasteryModifierConfig> 							mastery_modifier;
		
		/// <summary>
		/// Unlike most sections here, each key maps to an array of item configs rather than to a
		/// single section object.
		/// </summary>
		public Dictionary<string, Island.IsoItemConfig[]>							definitions_iso_items;
		
		/// <summary>
		/// JsonIgnore keeps this field out of serialization in both directions, so loading never
		/// fills it and other code must assign it after the data is read.
		/// </summary>
		[JsonIgnore]
		public Dictionary<string, Island.IsoItemConfigDict>							isoItemConfigDict;
		
		public Dictionary<string, VisitRewardConfig> 								visit_reward;

		public Dictionary<string, DailyPuzzleRewardsConfig> 						daily_puzzle_rewards;
		
		public Dictionary<string, DailyPuzzleRandomRewardsConfig>					daily_puzzle_random_rewards;
		
		public Dictionary<string, PuzzlesConfig> 									journal_puzzle;

		public Dictionary<string, EnergyConfig> 									energy_config;
		
		public Dictionary<string, PacksConfig> 										packs;
		
		public Dictionary<string, FbObjectIdsConfig> 								fb_object_ids;

		public Dictionary<string, MissionsConfig> 									missions_config;
		
		public Dictionary<string, AdventureClubsConfig>								families; // NOTE: AN UNFORTUNATE NAMING MISTAKE HAPPENED HERE - families is actually the Adventure Clubs config. Changing it would require changes to all younameit configs and since it's not a frequently used config (it's rarely changed)...too difficult for the moment.

		public Dictionary<string, ConfiguredProducts> 								android_payment_bundles; // NOTE: SAME PROBLEM AS IN AD. CLUB CONFIG - this is actually the shop items config for all platforms and NOT just for Android!

		public Dictionary<string, ConfiguredProducts>								ios_payment_bundles; // NOTE: this could (and should) be unused
		/// <summary>
		/// The iPhone, Kindle and WebGL bundle fields reuse ConfiguredProducts, so each holds the
		/// same product-list shape as android_payment_bundles under its own JSON name.
		/// </summary>
		public Dictionary<string, ConfiguredProducts>								ios_payment_bundles_iphone;
		public Dictionary<string, ConfiguredProducts>								kindle_payment_bundles;
		public Dictionary<string, ConfiguredProducts>								webgl_payment_bundles;

		public Dictionary<string, TrackingConfig> 									tracking_config;

		/// <summary>
		/// iso_item_inventory and building_inventory share the IsoItemInventoryConfig type but are
		/// read from separate JSON properties.
		/// </summary>
		public Dictionary<string, PearlsPeril.Island.IsoItemInventoryConfig>		iso_item_inventory;

		public Dictionary<string, PearlsPeril.Island.IsoItemInventoryConfig> 		building_inventory;

		public Dictionary<string, AchievementsConfig> 								achievement_config;

		public Dictionary<string, SalesViewConfig> 									sales_view_config;

		public Dictionary<string, RatingFilterConfig> 								rating_filter;

		public Dictionary<string, VideoAdsRewardsConfig>							video_ads_rewards;

		public Dictionary<string, RewardsProbabilities> 							rewards_probabilities;

		public Dictionary<string, VideoAdsProviderConfig> 							video_ads_provider_config;

		public Dictionary<string, VideoAdsConfig> 									video_ads_config;

		public Dictionary<string, SegmentsConfig>									segments_config;

		public Dictionary<string, InterstitialsConfig>								interstitial;

		public Dictionary<string, AdjustConfig> 									adjust;
		
		public Dictionary<string, PopupsConfig>										popups_android;

		public Dictionary<string, FeaturesConfig> 									features;
		
		/// <summary>
		/// Each key holds a complete GameStateData object rather than a settings section.
		/// </summary>
		public Dictionary<string, GameState.GameStateData>							definitions_default_game_data_ios;
		
		/// <summary>
		/// The ten puzzle layouts all use PuzzlesConfig but are separate fields, so adding another
		/// layout needs a new field whose name matches its JSON property.
		/// </summary>
		public Dictionary<string, PuzzlesConfig>									dailypuzzle_12_v1;
		public Dictionary<string, PuzzlesConfig>									dailypuzzle_12_v2;
		public Dictionary<string, PuzzlesConfig>									dailypuzzle_12_v3;
		public Dictionary<string, PuzzlesConfig>									dailypuzzle_12_v4;
		public Dictionary<string, PuzzlesConfig>									dailypuzzle_12_v5;
		public Dictionary<string, PuzzlesConfig>									dailypuzzle_24_v1;
		public Dictionary<string, PuzzlesConfig>									dailypuzzle_24_v2;
		public Dictionary<string, PuzzlesConfig>									dailypuzzle_24_v3;
		public Dictionary<string, PuzzlesConfig>									dailypuzzle_24_v4;
		public Dictionary<string, PuzzlesConfig>									dailypuzzle_24_v5;

		public Dictionary<string, TeasersConfig>									teasers;
		
		public Dictionary<string, WhatsNewPopupConfig>								whats_new_popup;
		
		public Dictionary<string, HintsConfig>										hints;

		/// <summary>
		/// Tournament settings and tournament scoring are read as two independent sections, both
		/// typed from the Tournament.Config namespace.
		/// </summary>
		public Dictionary<string,Tournament.Config.TournamentConfig> 				tournament;
		public Dictionary<string,Tournament.Config.TournamentScoringConfig> 		tournament_scoring;
		
		public Dictionary<string, ThemeConfig>										theme;
		
		public Dictionary<string, ABTestsConfig>									abtests;

		public Dictionary<string, EllaRixConfig>								ellarix;
		public Dictionary<string, EllaRixBannerConfig>							ellarix_banner;

		public Dictionary<string, EnergyProductConfig>								energy_products;

		public Dictionary<string, Shop.TargettedOffers.ShopsConfig>					shops;

		public Dictionary<string, XPromo.XPromoConfig> 								xpromos;

		public Dictionary<string, DailyDeals.DailyDealsConfig> 						daily_deal_offers;

		public Dictionary<string, BuyerSegmentationConfig> 							buyer_segmentation;
	}
}
