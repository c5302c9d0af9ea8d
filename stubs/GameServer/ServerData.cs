// Stand-in for the game's server: the config it serves and the state of a new player.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public static class ServerData
	{
		/// The files the game downloads besides the config: blank asset bundles, since art is not shipped.
		public static readonly Dictionary<string, string> Assets = new Dictionary<string, string>
		{
			["locale/general.localization"] = "",
			// The Japanese font, which the font map (Resources/FontMap) gives the default font as its fallback.
			["locale/japanese.fonts"] = "notosansjp.asset",
			// The tournament's hidden-object scene and its item names, and the chapter's scene browser art with its preview.
			["chapters/01/sbrowser/sbrowser_01.hd"] = "",
			["chapters/01/scenes/01-01-01.hd"] = "",
			["chapters/01/scenes/01-01-01.localization"] = "{ \"assets/content/01-01-01/locale/en.json\": \"{ \\\"items\\\": { \\\"compass\\\": \\\"Compass\\\", \\\"lantern\\\": \\\"Lantern\\\", \\\"anchor\\\": \\\"Anchor\\\", \\\"shell\\\": \\\"Shell\\\" }, \\\"prologue\\\": { \\\"p1\\\": \\\"The beach!\\\" } }\" }",
			["chapters/00/scenes/00-00-00_cliffhanger.mp4"] = "",
			["chapters/00/scenes/00-00-00_cliffhanger_texts.json"] = "[]",
			["chapters/00/scenes/00-00-06_cliffhanger.mp4"] = "",
			["audio/music/salon_ingame.mp3"] = "",
			["chapters/01/prologue/01-01-01_prologue.hd"] = "{ \"map.json\": \"{ \\\"chars\\\": [ \\\"pearl\\\", \\\"\\\", \\\"\\\", \\\"\\\" ], \\\"parts\\\": [ [ { \\\"character\\\": \\\"pearl\\\", \\\"animation\\\": \\\"normal\\\", \\\"action\\\": \\\"speech\\\", \\\"speech\\\": \\\"p1\\\" } ] ] }\" }",
			["chapters/01/prologue/01-01-02_prologue.hd"] = "",
			["chapters/01/prologue/01-01-03_prologue.hd"] = "",
			["iso_items/iso_1.hd"] = "",
			["iso_items/iso_2.hd"] = "",
			["audio/music/epic_cinematic_intro.mp3"] = "",
			// A seasonal event's bundle holds its texts, and names the icon sheet of its text sprites and its art.
			["events/summer.hd"] = "{ \"assets/content/events/hd/texts-en.json\": \"{ \\\"events.summer.title\\\": \\\"Summer\\\" }\", \"assets/content/events/hd/tmp_fonticon.png\": \"\", \"assets/content/events/hd/ev-main-icon.png\": \"\", \"assets/content/events/hd/ev-main-icon-small.png\": \"\", \"assets/content/events/hd/ev-popup-frame.png\": \"\", \"assets/content/events/hd/ev-item-icon-shell.png\": \"\", \"assets/content/events/hd/ev-item-icon-star.png\": \"\", \"assets/content/events/hd/ev-item-icon-1.png\": \"\", \"assets/content/events/hd/ev-item-icon-2.png\": \"\", \"assets/content/events/hd/ev-item-icon-3.png\": \"\", \"assets/content/events/hd/ev-item-icon-4.png\": \"\", \"assets/content/events/hd/ev-main-icon-scene-start.png\": \"\" }",
			["tutorials/island_decoration_tutorial.mp4"] = "",
			["seasonal_ui/seasonal_ui.hd"] = "seasonal_icon.png\nseasonal_teaser.png",
			// The art of a sale of the spring theme: its icon and its character.
			["sales/spring.hd"] = "spring_icon.png\nspring_character.png",
			// The art of a collections set of the sea theme.
			["collections/sea.hd"] = "",
			["chapters/01/scenes/01-01-06.hd"] = "",
			["chapters/01/scenes/01-01-06.localization"] = "{ \"assets/content/01-01-06/locale/en.json\": \"{ \\\"items\\\": { \\\"tutorial.pearlnew1\\\": \\\"Take a picture!\\\", \\\"tutorial.pearlnew2\\\": \\\"Make a juice.\\\" }, \\\"prologue\\\": { \\\"npc_1\\\": \\\"Who goes there?\\\" } }\" }",
			["chapters/01/scenes/01-01-06_cliffhanger.mp4"] = "",
			["chapters/01/scenes/01-01-06_cliffhanger_texts.json"] = "[ { \"name\": \"left_npc_1\", \"x\": 100, \"y\": 100, \"duration\": 60, \"bubbleName\": \"shared.BubbleUp\", \"time\": 0 } ]",
			["chapters/01/prologue/01-01-04_prologue.hd"] = "{ \"map.json\": \"{ \\\"chars\\\": [ \\\"pearl\\\", \\\"\\\", \\\"\\\", \\\"jack\\\" ], \\\"parts\\\": [ [ { \\\"character\\\": \\\"pearl\\\", \\\"animation\\\": \\\"normal\\\", \\\"action\\\": \\\"speech\\\", \\\"speech\\\": \\\"p1\\\" } ], [ { \\\"character\\\": \\\"jack\\\", \\\"animation\\\": \\\"angry\\\", \\\"action\\\": \\\"appear\\\" }, { \\\"character\\\": \\\"jack\\\", \\\"animation\\\": \\\"angry\\\", \\\"action\\\": \\\"speech\\\", \\\"speech\\\": \\\"p2\\\" }, { \\\"character\\\": \\\"pearl\\\", \\\"action\\\": \\\"disappear\\\" } ] ] }\" }",
			["chapters/01/scenes/01-01-04.hd"] = "",
			["chapters/01/scenes/01-01-04.localization"] = "{ \"assets/content/01-01-04/locale/en.json\": \"{ \\\"items\\\": {}, \\\"prologue\\\": { \\\"p1\\\": \\\"Where is the map?\\\", \\\"p2\\\": \\\"Gone!\\\" } }\" }",
			["characters/pearl.hd"] = "",
			["characters/jack.hd"] = "",
			["characters/edwin.hd"] = "",
			["chapters/01/journal/01-01-01_journal.hd"] = "{ \"en.json\": \"{ \\\"caption_1\\\": \\\"A torn map\\\", \\\"caption_2\\\": \\\"A brass key\\\", \\\"caption_3\\\": \\\"A letter\\\" }\" }",
			["chapters/01/journal/01-01-02_journal.hd"] = "{ \"en.json\": \"{ \\\"caption_1\\\": \\\"A compass\\\", \\\"caption_2\\\": \\\"A feather\\\", \\\"caption_3\\\": \\\"A coin\\\" }\" }",
			// Chapter 1's journal jigsaw and the journal page of the adventure scene it belongs to.
			["puzzle_journal/01-01-06_puzzle_journal.hd"] = "",
			["chapters/01/journal/01-01-06_journal.hd"] = "{ \"en.json\": \"{ \\\"caption_1\\\": \\\"A ship's log\\\", \\\"caption_2\\\": \\\"A wax seal\\\" }\" }",
			// Chapter 3's scene browser art and its first scene, with its items' names and clues.
			["chapters/03/sbrowser/sbrowser_03.hd"] = "",
			["chapters/06/sbrowser/sbrowser_06.hd"] = "",
			["chapters/03/scenes/01-03-01.hd"] = "",
			["chapters/03/scenes/01-03-01.localization"] = "{ \"assets/content/01-03-01/locale/en.json\": \"{ \\\"items\\\": {} }\" }",
			["chapters/03/journal/01-03-01_journal.hd"] = "{ \"en.json\": \"{ \\\"caption_1\\\": \\\"A compass\\\", \\\"caption_2\\\": \\\"A feather\\\", \\\"caption_3\\\": \\\"A coin\\\" }\" }",
		};

		/// Each scene's files that the list above lacks, the plainest of their kind: its chapter's scene browser art, its
		/// bundle, its items' names, its journal page and jigsaw, and the daily jigsaws (scenes 1 to 5 of the puzzle loop's
		/// 86 chapters) in each variation.
		static ServerData()
		{
			for (int chapter = 1; chapter <= 86; chapter++)
				for (int scene = 1; scene <= 6; scene++)
				{
					string c = chapter.ToString("D2"), id = $"01-{c}-{scene:D2}";
					foreach (string blank in new[] { $"chapters/{c}/sbrowser/sbrowser_{c}.hd", $"chapters/{c}/scenes/{id}.hd", $"puzzle_journal/{id}_puzzle_journal.hd" })
						Assets.TryAdd(blank, "");
					Assets.TryAdd($"chapters/{c}/scenes/{id}.localization", $$"""{ "assets/content/{{id}}/locale/en.json": "{ \"items\": {} }" }""");
					Assets.TryAdd($"chapters/{c}/journal/{id}_journal.hd", """{ "en.json": "{}" }""");
					for (int v = 0; v < 10 && scene < 6; v++)
						Assets.TryAdd($"puzzle_daily/{id}/{id}-puzzle_daily_{12 + v / 5 * 12}_{v % 5 + 1}.hd", "");
				}
		}

		public const string Config = """
		{
			"definitions_materials": { "standard": [] },
			"definitions_regions": { "standard": { "regions": [ { "x": 0, "y": 0, "unlock": 0, "coins": 100, "materials": 0 }, { "x": 0, "y": 1, "unlock": 0, "coins": 100, "materials": 0 }, { "x": 0, "y": 2, "unlock": 0, "coins": 100, "materials": 0 }, { "x": 1, "y": 0, "unlock": 0, "coins": 100, "materials": 0 }, { "x": 1, "y": 1, "unlock": 0, "coins": 100, "materials": 0 }, { "x": 1, "y": 2, "unlock": 0, "coins": 100, "materials": 0 }, { "x": 2, "y": 0, "unlock": 0, "coins": 100, "materials": 0 }, { "x": 2, "y": 1, "unlock": 0, "coins": 100, "materials": 0 }, { "x": 2, "y": 2, "unlock": 0, "coins": 100, "materials": 0 } ] } },
			"definitions_iso_config": { "standard": { "iso_items": [] } },
			"definitions_chapters": { "standard": { "chapters": [ { "id": "01-01", "cliffhanger_music": "epic_cinematic_intro.mp3" }, { "id": "01-06", "character": "pearl" } ] } },
			"definitions_scenes": { "standard": { "default_values": {}, "scenes": [ { "id": "01-01-01", "unlock": 0, "clues": [ 1, 2, 3 ], "mastery": [ 1, 2, 3, 4, 5 ] } ] } },
			"collections": { "standard": { "rewards": [], "sets": [] } },
			"monument_reward": { "standard": [ { "type": "coins", "amount": 50, "prob": 100 } ] },
			"scoring": { "standard": { "difficulty_item_score": [ 10, 20, 30, 40, 50 ], "mastery": [ { "time": { "start_score": 100, "update_interval": 1000, "decrease_score": 5, "minimum_score": 0 }, "chain": { "start_time": 5000, "decrease_time": 1000, "minimum_time": 2000 }, "hints": { "start_hint": 50, "decrease_hint": 10, "minimum_hint": 0 }, "accuracy": { "start_accuracy": 70, "decrease_accuracy": 10, "minimum_accuracy": 0 } }, { "time": { "start_score": 100, "update_interval": 1000, "decrease_score": 5, "minimum_score": 0 }, "chain": { "start_time": 5000, "decrease_time": 1000, "minimum_time": 2000 }, "hints": { "start_hint": 50, "decrease_hint": 10, "minimum_hint": 0 }, "accuracy": { "start_accuracy": 70, "decrease_accuracy": 10, "minimum_accuracy": 0 } }, { "time": { "start_score": 100, "update_interval": 1000, "decrease_score": 5, "minimum_score": 0 }, "chain": { "start_time": 5000, "decrease_time": 1000, "minimum_time": 2000 }, "hints": { "start_hint": 50, "decrease_hint": 10, "minimum_hint": 0 }, "accuracy": { "start_accuracy": 70, "decrease_accuracy": 10, "minimum_accuracy": 0 } }, { "time": { "start_score": 100, "update_interval": 1000, "decrease_score": 5, "minimum_score": 0 }, "chain": { "start_time": 5000, "decrease_time": 1000, "minimum_time": 2000 }, "hints": { "start_hint": 50, "decrease_hint": 10, "minimum_hint": 0 }, "accuracy": { "start_accuracy": 70, "decrease_accuracy": 10, "minimum_accuracy": 0 } }, { "time": { "start_score": 100, "update_interval": 1000, "decrease_score": 5, "minimum_score": 0 }, "chain": { "start_time": 5000, "decrease_time": 1000, "minimum_time": 2000 }, "hints": { "start_hint": 50, "decrease_hint": 10, "minimum_hint": 0 }, "accuracy": { "start_accuracy": 70, "decrease_accuracy": 10, "minimum_accuracy": 0 } }, { "time": { "start_score": 100, "update_interval": 1000, "decrease_score": 5, "minimum_score": 0 }, "chain": { "start_time": 5000, "decrease_time": 1000, "minimum_time": 2000 }, "hints": { "start_hint": 50, "decrease_hint": 10, "minimum_hint": 0 }, "accuracy": { "start_accuracy": 70, "decrease_accuracy": 10, "minimum_accuracy": 0 } } ] } },
			"booster_tokens": { "standard": { "unlimited_energy_5": { "duration": 300, "type": "unlimited_energy" }, "unlimited_energy_10": { "duration": 600, "type": "unlimited_energy" }, "unlimited_energy_15": { "duration": 900, "type": "unlimited_energy" }, "unlimited_energy_60": { "duration": 3600, "type": "unlimited_energy" } } },
			"extra_rewards_android": { "standard": { "slots": [ {} ], "probabilities": {} } },
			"events_android": { "standard": {} },
			"mastery_modifier": { "standard": {} },
			"definitions_iso_items": { "standard": [ { "id": "2", "name": "bench", "category": "decorations", "width": 1, "height": 1, "coins": 50, "sales_revenue": 20, "prestige": 5, "sellable": 1 } ] },
			"visit_reward": { "standard": [] },
			"daily_puzzle_rewards": { "standard": [ { "day": 1, "type": "coins", "amount": 10 }, { "day": 2, "type": "coins", "amount": 20 }, { "day": 3, "type": "coins", "amount": 30 }, { "day": 4, "type": "coins", "amount": 40 }, { "day": 5, "type": "coins", "amount": 50 } ] },
			"daily_puzzle_random_rewards": { "standard": { "small_random": {}, "big_random": {} } },
			"journal_puzzle": { "standard": {} },
			"energy_config": { "standard": { "default_energy_refill": 180, "max_energy": 100, "viral_cap": 150 } },
			"packs": { "standard": { "packs": { "ticket": [ { "id": "6", "amount": 5, "costs": 3 }, { "id": "7", "amount": 12, "costs": 6 } ], "unlimited_energy": [ { "id": "unlimited_energy_60", "duration": 3600, "costs": 10, "wday": 0 } ] }, "packs_frequency": {}, "building_timer_packs_frequency": {} } },
			"fb_object_ids": { "standard": { "ci": { "energy": 101, "ticket": 102, "gift": 103, "collection_item": 104 }, "staging": { "energy": 101, "ticket": 102, "gift": 103, "collection_item": 104 }, "production": { "energy": 101, "ticket": 102, "gift": 103, "collection_item": 104 } } },
			"missions_config": { "standard": [] },
			"families": { "standard": { "family_creation_cost": 100, "family_creation_allowed_crests": [ "crest_1", "crest_2", "crest_3" ], "min_chapter": 2, "name_max_chars": 20, "description_max_chars": 100, "family_creation_badges_needed": 0, "max_members": 30 } },
			"android_payment_bundles": { "standard": [ { "id": "com.game.standin.coins_1", "currency_shop": "coins", "visible": true, "size": 1, "bundle": [ { "type": "coins", "amount": 500 } ] }, { "id": "com.game.standin.cash_1", "currency_shop": "cash", "visible": true, "size": 1, "bundle": [ { "type": "cash", "amount": 10 } ] }, { "id": "com.game.standin.bundle1a", "currency_shop": "", "visible": true, "size": 1, "bundle": [ { "type": "cash", "amount": 20 }, { "type": "energy", "amount": 50 }, { "type": "coins", "amount": 1000 } ] } ] },
			"tracking_config": { "standard": [] },
			"iso_item_inventory": { "standard": { "requirements": [] } },
			"building_inventory": { "standard": { "requirements": [] } },
			"achievement_config": { "standard": [] },
			"sales_view_config": { "standard": { "standard": { "localization": { "title": "popup.sale.title", "button": "button.buy_for" } }, "sales": [] } },
			"rating_filter": { "standard": {} },
			"video_ads_rewards": { "standard": {} },
			"rewards_probabilities": { "standard": {} },
			"video_ads_provider_config": { "standard": {} },
			"video_ads_config": { "standard": {} },
			"segments_config": { "standard": {} },
			"interstitial": { "standard": { "platformSpecificConfig": { "android": { "timeBetweenInterstitialsInHours": 0, "maxInterstitialsPerDay": 2, "daysSinceLastPurchase": 0, "enableUpToBuyerSegment": 5, "unlockedChapter": 0, "adUnitPhone": "interstitial_phone", "adUnitTablet": "interstitial_tablet" } } } },
			"adjust": { "standard": { "platformSpecificConfig": { "android": {} } } },
			"popups_android": { "standard": { "triggers": {}, "max_popups_start": 2, "max_popups_return": 1 } },
			"features": { "standard": [] },
			"teasers": { "standard": {} },
			"whats_new_popup": { "standard": {} },
			"hints": { "standard": { "standard": { "manualHints": [ { "cooldown": 30 } ], "automatedHints": [ { "cooldown": 60 } ] }, "adventure": { "manualHints": [ { "cooldown": 30 } ], "automatedHints": [ { "cooldown": 60 } ] } } },
			"tournament": { "standard": { "tournament_dates": [], "tournament_rewards": [ { "cash": 10, "ticket": 3 }, { "cash": 5, "ticket": 2 }, { "cash": 3 }, { "energy": 10 } ], "tournament_round_rewards": [ { "round": 1, "rewards": { "coins": 100 } }, { "round": 3, "rewards": { "cash": 2 } } ], "tournament_rewards_nofb": [ { "cash": 5 }, { "cash": 3 }, { "cash": 1 }, { "energy": 5 } ], "tournament_round_rewards_nofb": [ { "round": 1, "rewards": { "coins": 50 } } ] } },
			"tournament_scoring": { "standard": {} },
			"theme": { "standard": {} },
			"abtests": { "standard": {} },
			"ellarix": { "standard": [ { "entryPoint": "flyin", "platformSpecificConfig": { "android": { "enabled": true, "adUnitIdsPhone": { "staging": "ellarix_flyin" }, "adUnitIdsTablet": { "staging": "ellarix_flyin" } } } } ] },
			"ellarix_banner": { "standard": {} },
			"energy_products": { "standard": { "regular": [ { "id": 2, "cost": { "currency": "cash", "amount": 5 }, "reward": { "currency": "energy", "amount": 50 } }, { "id": 3, "cost": { "currency": "cash", "amount": 9 }, "reward": { "currency": "energy", "amount": 100 } }, { "id": 4, "cost": { "currency": "cash", "amount": 20 }, "reward": { "currency": "energy", "amount": 250 } }, { "id": 9, "cost": { "currency": "cash", "amount": 4 }, "reward": { "currency": "energy", "amount": 50 } }, { "id": 10, "cost": { "currency": "cash", "amount": 8 }, "reward": { "currency": "energy", "amount": 100 } } ], "two_for_one": [], "free": [], "unlimited": [ { "id": 2, "cost": { "currency": "cash", "amount": 3 }, "duration": 300 } ], "video": [] } },
			"shops": { "standard": { "energy": { "standard_offer": [ { "product": "regular", "id": 2 }, { "product": "unlimited", "id": 2 } ] } } },
			"xpromos": { "standard": {} },
			"daily_deal_offers": { "standard": [ { "offer_id": 1, "bundle_id": "coins_1", "bonus_type": "cash", "bonus_subtype": "cash", "bonus_amount": 5 } ] },
			"buyer_segmentation": { "standard": { "big_spender": { "min_money_spent": 50 }, "vip": { "min_money_spent": 200 } } }
		}
		""";

		/// The config with the dated parts set around today: the tournament that ended, the running one and the next, each
		/// with two rivals of the game on its leaderboard; and the island's access map.
		public static JObject CurrentConfig()
		{
			var config = JObject.Parse(Config);
			long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
			var dates = new JArray();
			for (int i = 0; i < 3; i++)
				dates.Add(new JObject { ["id"] = i + 1, ["scene_id"] = "01-01-01", ["end_date"] = now + (i - 1) * 7 * 86400 + 3 * 86400, ["npcs"] = new JObject { ["thomas"] = 1500, ["molly"] = 1200 } });
			config["tournament"]["standard"]["tournament_dates"] = dates;
			// The island's 40 rows, each tile open (bit x of row y set).
			config["definitions_iso_config"]["standard"]["access_map"] = new JArray(System.Linq.Enumerable.Repeat(((1L << 40) - 1).ToString(), 40));
			// The daily jigsaw's five variations for phones (12 pieces, 4 x 3) and tablets (24, 6 x 4): pieces 100 apart,
			// each joined to the ones beside it.
			foreach (var (pieces, columns) in new[] { (12, 4), (24, 6) })
				for (int v = 1; v <= 5; v++)
				{
					var puzzle = new JObject { ["pieces"] = new JArray(), ["neighbors"] = new JObject() };
					for (int id = 1; id <= pieces; id++)
					{
						int column = (id - 1) % columns, row = (id - 1) / columns;
						((JArray)puzzle["pieces"]).Add(new JObject { ["id"] = id, ["x"] = column * 100, ["y"] = row * 100 });
						puzzle["neighbors"][id.ToString()] = new JArray(System.Linq.Enumerable.Where(new[] { id - columns, column > 0 ? id - 1 : 0, column < columns - 1 ? id + 1 : 0, id + columns }, n => n >= 1 && n <= pieces));
					}
					config[$"dailypuzzle_{pieces}_v{v}"] = new JObject { ["standard"] = puzzle };
				}
			// The journal's jigsaw, laid out as the daily one of 24 pieces.
			config["journal_puzzle"]["standard"] = config["dailypuzzle_24_v1"]["standard"].DeepClone();
			return config;
		}

		/// The weekly team quest a club is given: a quest of three tasks, one week to reach the goal.
		public const string QuestPlan = """
		{
			"theme": "jungle", "next_theme": "desert", "days": 7, "goal": 100, "rewards": { "iso_item": 2 }, "task_wait": 3600, "skips": 1,
			"progression": [ { "score": 30, "rewards": { "unlimited_energy_5": 1 } }, { "score": 60, "rewards": { "unlimited_energy_10": 1 } } ],
			"tasks": [
				{ "action": "play_scenes", "goal": 3, "score": 20, "mystery_gift": { "coins": 50 }, "speedup_costs": { "cash": 2 } },
				{ "action": "earn_coins", "goal": 500, "score": 30, "mystery_gift": { "energy": 10 }, "speedup_costs": { "cash": 3 } },
				{ "action": "find_collection_item", "goal": 1, "score": 40, "mystery_gift": { "cash": 1 }, "speedup_costs": { "cash": 4 } }
			],
			"spare_tasks": [ { "action": "master_scenes", "goal": 1, "score": 25, "mystery_gift": { "coins": 80 }, "speedup_costs": { "cash": 2 } } ]
		}
		""";

		public const string NewPlayer = """
		{
			"viral_gate": [], "badges": 0, "coins": 1000, "cash": 20, "prestige": 0, "max_prestige": 0,
			"ad_transactions": [], "tournament_ad_transactions": [], "booster_ad_transactions": [],
			"flags": 0, "achievements": [], "mission": 0, "unlock_chapter_at": null, "session_count": 0,
			"badges_at_progression_reset": 0, "scenes_played": 0, "chapters_unlocked": 0,
			"energy": { "amount": 100, "next_refill_at": 0, "unlimited_to": 0, "last_token_purchased_at": 0 },
			"inventory": [], "booster_token_inventory": {},
			"scenes": [ { "id": "01-01-01", "hscore": 0, "mastery": 0, "clues": 0 } ],
			"iso_item_inventory": { "items": [], "purchased": 0, "unlocked": false },
			"building_inventory": { "items": [], "purchased": 0, "unlocked": false },
			"progression_reset_at": null, "server_time": 0, "days_since_install": 0,
			"collection_inventory": { "items": {}, "completions": {}, "rewards_claimed": [], "pending_delivery": null, "requested_collection_items": {} },
			"rewardable_iso_inventory": { "items": {} },
			"adventure_clubs": { "club_id": null, "prequest": false, "club_created_at": 0, "quest_rewards": {}, "tlq_unlocked": false },
			"daily_puzzle": { "scene_id": null, "day": 0, "last_completion": 0 },
			"tournament": { "hscore": 0, "id": null, "medals": [ 0, 0, 0 ], "rounds": 0 },
			"events": [], "ab_tests": {}, "video_ads": false, "tournament_video_ads": false, "booster_video_ads": false,
			"active_tokens": {}, "daily_deals": { "last_purchased_at": 0 },
			"regions": [ [ 1, 0, 0 ], [ 0, 0, 0 ], [ 0, 0, 0 ] ], "iso_items": []
		}
		""";
	}
}
