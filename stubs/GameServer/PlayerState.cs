// Stand-in for the game's server: the session routes, which read the player's state and apply the writes to it.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class GameServerStandIn
	{
		const string Ok = "true";

		/// The gift codes it knows, each with the currencies it grants once; a test's own call may add them.
		public readonly Dictionary<string, Dictionary<string, int>> Gifts = new Dictionary<string, Dictionary<string, int>>();
		readonly HashSet<string> claimedGifts = new HashSet<string>();

		/// Other players by Facebook id, each with their badges, regions, iso items, scenes and tournament (as the player's
		/// state keeps them); a test's own call may add them.
		/// A visit reward collected there is kept on the friend, as the item ids the player collected and the visitors.
		public readonly Dictionary<string, JObject> Friends = new Dictionary<string, JObject>();

		object Session(string route, JObject d, NameValueCollection form)
		{
			var p = Player;
			var items = (JArray)p["iso_items"];
			var isoInventory = (JObject)p["iso_item_inventory"];
			var buildingInventory = (JObject)p["building_inventory"];
			switch (route)
			{
				case "game/start":
					p["session_count"] = (int)p["session_count"] + 1;
					Energy(Now);
					return StartReply(form);
				case "android/sync":
					Merged.Add((string)d["dev_user_id"]);
					return StartReply(form);
				case "scene/reset_progression":
					p["badges_at_progression_reset"] = p["badges"];
					p["progression_reset_at"] = Now;
					return Ok;

				case "iso/create":
					var createdConfig = ItemConfig(d["type_id"]);
					Pay(createdConfig);
					// A bought plant is credited its prestige at once, as the game does.
					if ((string)createdConfig?["category"] == "plants") Add("prestige", PrestigeAt(createdConfig, MaxLevel(createdConfig)));
					items.Add(NewItem(d, d["type_id"]));
					return Ok;
				case "iso/move":
					var moved = ItemAt(d);
					moved["x"] = d["new_x"];
					moved["y"] = d["new_y"];
					return Ok;
				case "iso/delete":
					var deleted = ItemAt(d);
					var deletedConfig = ItemConfig(deleted["type_id"]);
					Add("coins", (int?)deletedConfig?["sales_revenue"] ?? 0);
					Add("prestige", -PrestigeAt(deletedConfig, (int)deleted["level"]));
					deleted.Remove();
					return Ok;
				case "iso/store":
					Stash(ItemAt(d), isoInventory);
					return Ok;
				case "building/store":
					Stash(items.First(item => (string)item["type_id"] == (string)d["id"]), buildingInventory);
					return Ok;
				case "iso/place":
					return Place(Unstash(isoInventory, (int)d["index"]), d);
				case "building/place":
					var stored = (JArray)buildingInventory["items"];
					return Place(Unstash(buildingInventory, stored.IndexOf(stored.First(item => (string)item["type_id"] == (string)d["id"]))), d);
				case "rewardable_iso_item/place":
					Count((JObject)p["rewardable_iso_inventory"]["items"], (string)d["item_id"], -1);
					var rewarded = NewItem(d, d["item_id"]);
					Add("prestige", PrestigeAt(ItemConfig(d["item_id"]), (int)rewarded["level"]));
					items.Add(rewarded);
					return Ok;
				case "rewardable_iso_item/reward":
					Count((JObject)p["rewardable_iso_inventory"]["items"], (string)d["item_id"], 1);
					return Ok;
				case "iso/sell":
					var sold = Unstash(isoInventory, (int)d["index"]);
					Add("prestige", -((int?)ItemConfig(sold["type_id"])?["prestige"] ?? 0));
					return Ok;
				case "iso/purchase":
					isoInventory["purchased"] = (int)isoInventory["purchased"] + 1;
					return Ok;
				case "building/purchase":
					buildingInventory["purchased"] = (int)buildingInventory["purchased"] + 1;
					return Ok;
				case "iso/unlock_inventory":
					isoInventory["unlocked"] = true;
					isoInventory["purchased"] = System.Math.Max((int)isoInventory["purchased"], 3);
					return Ok;
				case "building/unlock_inventory":
					buildingInventory["unlocked"] = true;
					return Ok;
				case "iso/upgrade":
					var upgrading = ItemAt(d);
					var upgradingConfig = ItemConfig(upgrading["type_id"]);
					upgrading["finished_at"] = Now + ((int?)upgradingConfig?["complete_timer"] ?? 0) / 1000;
					// The game pays the next level's materials (those it was short of, it bought first).
					foreach (JObject cost in upgradingConfig?["level"]?.ElementAtOrDefault(System.Math.Max((int)upgrading["level"] + 1, 0))?["costs"] ?? new JArray())
						foreach (var material in cost.Properties()) AddMaterial(int.Parse(material.Name), -(int)material.Value);
					return Ok;
				case "iso/finish":
				case "iso/instant_finish":
					var finished = ItemAt(d);
					var finishedConfig = ItemConfig(finished["type_id"]);
					if (route == "iso/instant_finish") Add("cash", -SpeedUpCash(finishedConfig, (int)finished["finished_at"], d));
					// The next level, up to the top one; the game credits that level's prestige over the one below it.
					int level = System.Math.Min((int)finished["level"] + 1, MaxLevel(finishedConfig));
					finished["level"] = level;
					Add("prestige", PrestigeAt(finishedConfig, level) - PrestigeAt(finishedConfig, level - 1));
					finished["finished_at"] = -1;
					// A building's contract starts again with its new level, as the game restarts it.
					if (finishedConfig?["contract"] != null) finished["contract_finished_at"] = Now + (int)finishedConfig["contract"]["time"] / 1000;
					// A finished monument's reward, which the game names as it grants it.
					Add((string)d["reward"], (int?)(Section("monument_reward") as JArray)?.FirstOrDefault(r => (string)r["type"] == (string)d["reward"])?["amount"] ?? 0);
					return Ok;
				case "iso/contract_finish":
					var contracted = ItemAt(d);
					var contract = ItemConfig(contracted["type_id"])?["contract"];
					Add("coins", (int?)contract?["coins"] ?? 0);
					contracted["contract_finished_at"] = Now + ((int?)contract?["time"] ?? 0) / 1000;
					return Ok;
				case "iso/unlock_region":
					var regions = (JArray)p["regions"];
					int rx = (int)d["y"], ry = (int)d["x"];
					while (regions.Count <= rx) regions.Add(new JArray());
					var column = (JArray)regions[rx];
					while (column.Count <= ry) column.Add(0);
					column[ry] = 1;
					var region = Section("definitions_regions")["regions"]?.FirstOrDefault(r => (int)r["x"] == (int)d["x"] && (int)r["y"] == (int)d["y"]);
					Add("coins", -((int?)region?["coins"] ?? 0));
					AddMaterial(1, -((int?)region?["materials"] ?? 0));
					// A served monument of the region (its tiles 5 by 5, as the request names it) is kept unbuilt, as the game saves it.
					foreach (JObject monument in Section("definitions_iso_config")["iso_items"] ?? new JArray())
						if ((int)monument["x"] / 5 == (int)d["x"] && (int)monument["y"] / 5 == (int)d["y"]) items.Add(NewItem(monument, monument["type_id"]));
					return Ok;
				case "iso/deco_lite_tutorial_done":
					SetFlag(12);
					return Ok;
				case "iso/new_island_regions_done":
					SetFlag(10);
					return Ok;

				case "scene/start":
					// The round's energy, as the game spends it: one point, none while unlimited energy runs.
					Energy((int)d["time"], (int?)p["active_tokens"]["unlimited_energy"] > (int)d["time"] ? 0 : 1);
					return new { highscores = new object[0] };
				case "scene/highscores":
					return new { highscores = FriendScores(d["friends"], f => f["scenes"]?.FirstOrDefault(s => (string)s["id"] == (string)d["scene_id"])) };
				case "tournament/highscores":
					return new { highscores = FriendScores(d["friends"], f => (int?)f["tournament"]?["id"] == (int?)d["tournament_id"] ? f["tournament"] : null) };
				case "scene/finish":
					var scenes = (JArray)p["scenes"];
					var scene = scenes.FirstOrDefault(s => (string)s["id"] == (string)d["scene_id"]);
					if (scene == null) scenes.Add(scene = new JObject { ["id"] = d["scene_id"], ["hscore"] = 0, ["mastery"] = 0, ["clues"] = 0 });
					scene["hscore"] = System.Math.Max((int)scene["hscore"], (int?)d["score"] ?? 0);
					// As the game keeps a found clue: an adventure scene holds at least one; a hidden-object round offers the next
					// clue while the mastery before it, in percent of the scene's fifth mastery, has reached the clue's served
					// threshold, and a round that ends has found it.
					int clues = (int)scene["clues"];
					var sceneConfig = Section("definitions_scenes")["scenes"]?.FirstOrDefault(s => (string)s["id"] == (string)d["scene_id"]);
					if (((string)d["scene_id"]).EndsWith("6")) scene["clues"] = System.Math.Max(1, clues);
					else if (clues < sceneConfig["clues"].Count() && (int)sceneConfig["clues"][clues] <= 100 * (int)scene["mastery"] / (int)sceneConfig["mastery"][4]) scene["clues"] = clues + 1;
					// As the game keeps it: an adventure scene (its id ends in 6) is mastered once, a hidden-object scene adds the gain.
					scene["mastery"] = ((string)d["scene_id"]).EndsWith("6") ? 1 : (int)scene["mastery"] + ((int?)d["mastery"] ?? 0);
					p["scenes_played"] = (int)p["scenes_played"] + 1;
					foreach (var reward in d["ho_rewards"] ?? new JArray()) Reward((string)reward["type"], (string)reward["subtype"], (int)reward["amount"]);
					// The round's event items count for the event; the first milestone they reach grants its currencies, as the score screen shows it.
					if (d["event"] is JObject roundEvent)
					{
						var eventConfig = Section("events_android")["events"].First(e => (string)e["id"] == (string)roundEvent["event_id"]);
						var eventItems = (JObject)EventEntry((string)roundEvent["event_id"])["items"];
						System.Func<int> points = () => eventConfig["items"].Sum(i => (int)i["points"] * ((int?)eventItems[(string)i["type"]] ?? 0));
						int pointsBefore = points();
						foreach (var found in ((JObject)roundEvent["items"]).Properties()) Count(eventItems, found.Name, (int)found.Value);
						var milestone = eventConfig["milestones"].FirstOrDefault(m => pointsBefore < (int)m["points"]);
						if (milestone != null && points() >= (int)milestone["points"]) foreach (var reward in ((JObject)milestone["rewards"]).Properties()) Add(reward.Name, (int)reward.Value);
					}
					return Ok;
				case "scene/unlock_chapter":
					p["chapters_unlocked"] = (int)p["chapters_unlocked"] + 1;
					p["unlock_chapter_at"] = null;
					((JArray)p["viral_gate"]).Clear();
					return Ok;
				case "scene/purchase_chapter_friend":
					// As the game buys the chapter's missing flight crew: the served price of each in cash, an NPC member (id "0") in each place.
					var crewChapter = Section("definitions_chapters")["chapters"]?.FirstOrDefault(c => (string)c["id"] == (string)d["chapter_id"]);
					var crew = (JArray)p["viral_gate"];
					for (int missing = ((int?)crewChapter?["friends_required_mobile"] ?? 0) - crew.Count; missing > 0; missing--)
					{
						Add("cash", -(int)crewChapter["friend_price"]);
						crew.Add("0");
					}
					return Ok;
				case "scene/start_chapter_timer":
					var chapter = Section("definitions_chapters")["chapters"]?.FirstOrDefault(c => (string)c["id"] == (string)d["chapter_id"]);
					p["unlock_chapter_at"] = (int)d["time"] + 3600 * ((int?)chapter?["unlock_wait_time_nofb"] ?? 0);
					return Ok;
				case "scene/finish_puzzle":
					// As the game grants the chapter's journal jigsaw: its adventure scene (scene 6) holds both its clues, and 2 cash.
					var puzzleScene = ((JArray)p["scenes"]).FirstOrDefault(s => (string)s["id"] == (string)d["chapter_id"] + "-06");
					if (puzzleScene == null) ((JArray)p["scenes"]).Add(puzzleScene = new JObject { ["id"] = (string)d["chapter_id"] + "-06", ["hscore"] = 0, ["mastery"] = 0, ["clues"] = 0 });
					puzzleScene["clues"] = 2;
					Add("cash", 2);
					return Ok;
				case "daily_puzzle/reward":
					p["daily_puzzle"] = new JObject { ["scene_id"] = d["scene_id"], ["day"] = d["day"], ["last_completion"] = Now };
					// The day's served reward (days go round the list), as the game grants it: the material it names, else the day's currency.
					var dayRewards = (JArray)Section("daily_puzzle_rewards");
					var dayReward = dayRewards.First(r => (int)r["day"] == ((int)d["day"] - 1) % dayRewards.Count + 1);
					Reward(d["reward"]?.Type == JTokenType.String ? "material" : "currency", (string)d["reward"] ?? (string)dayReward["type"], (int)dayReward["amount"]);
					return Ok;
				case "material/buy":
					// Bought for the material's cash each, as the game pays it.
					Add("cash", -(int)d["amount"] * ((int?)((JArray)Section("definitions_materials")).FirstOrDefault(m => (int)m["id"] == (int)d["id"])?["cash"] ?? 0));
					AddMaterial((int)d["id"], (int)d["amount"]);
					return Ok;
				case "collection/schedule_delivery":
					p["collection_inventory"]["pending_delivery"] = new JObject { ["item_id"] = d["item_id"], ["delivery_at"] = Now + ((int?)Section("collections")["delivery_timer"] ?? 0) };
					return Ok;
				case "collection/deliver":
					var collections = (JObject)p["collection_inventory"];
					if (collections["pending_delivery"] is JObject pending) Count((JObject)collections["items"], (string)pending["item_id"], 1);
					collections["pending_delivery"] = null;
					return Ok;
				case "collection/claim_reward":
					// As the game claims a full collection: one more completion, its items spent, its first reward granted.
					var claimed = Section("collections")["sets"]?.FirstOrDefault(set => (string)set["id"] == (string)d["set_id"])?["collections"]?.FirstOrDefault(c => (string)c["id"] == (string)d["collection_id"]);
					if (claimed == null) throw new Refusal(400, "no such collection");
					Count((JObject)p["collection_inventory"]["completions"], (string)claimed["id"], 1);
					foreach (var item in claimed["collection_items"]) p["collection_inventory"]["items"][(string)item["id"]] = 0;
					Grant(new JObject(((JObject)claimed["rewards"]).Properties().First()));
					return Ok;
				case "collection/claim_mastery_reward":
					// The first mastery reward not yet claimed that the completions (each counting up to three) reach.
					int mastery = ((JObject)p["collection_inventory"]["completions"]).Properties().Sum(n => System.Math.Min(3, (int)n.Value));
					var masteryReward = Section("collections")["rewards"]?.FirstOrDefault(r => (int)r["mastery"] <= mastery && !p["collection_inventory"]["rewards_claimed"].Any(c => (int?)c["iso_item"] == (int)r["iso_item"]));
					if (masteryReward == null) throw new Refusal(400, "no mastery reward to claim");
					((JArray)p["collection_inventory"]["rewards_claimed"]).Add(new JObject { ["iso_item"] = masteryReward["iso_item"] });
					Grant(new JObject { ["iso_item"] = masteryReward["iso_item"] });
					return Ok;
				case "event/intro_shown":
					EventEntry((string)d["event_id"])["intro_shown_at"] = Now;
					return Ok;
				case "event/finish":
					EventEntry((string)d["event_id"])["finished_at"] = Now;
					return Ok;
				case "mission/claim_reward":
					// The last claimed mission, and its reward of one kind as the game reads it: energy, else coins, else cash.
					p["mission"] = (int)d["mission_id"];
					var missionReward = (Section("missions_config") as JArray)?.FirstOrDefault(m => (int)m["id"] == (int)d["mission_id"])?["reward"];
					string kind = new[] { "energy", "coins", "cash" }.FirstOrDefault(k => ((int?)missionReward?[k] ?? 0) > 0);
					if (kind != null) Add(kind, (int)missionReward[kind]);
					return Ok;
				case "achievement/claim":
					if (p["achievements"].Any(a => (string)a == (string)d["achievement_id"])) throw new Refusal(400, "achievement already claimed");
					((JArray)p["achievements"]).Add(d["achievement_id"]);
					var achievement = (Section("achievement_config") as JArray)?.SelectMany(g => g["achievements"]).FirstOrDefault(a => (string)a["id"] == (string)d["achievement_id"]);
					Add("cash", (int?)achievement?["cash"] ?? 0);
					return Ok;
				case "video_ad/reward_user":
					// The watched video counts toward the player's daily cap, which the game reads back at its start.
					((JArray)p["ad_transactions"]).Add(Now);
					Add((string)d["reward"], (int)d["amount"]);
					return new { available = true };

				case "purchase/add":
					// A pack bought with cash: an energy pack (the purpose pack) or a ticket pack, whose tickets are material 25.
					// Both send only the pack's id, so their ids are kept apart (the game names its energy packs 2-4, 9 and 10).
					var pack = (Section("energy_products")["regular"] as JArray)?.FirstOrDefault(e => (int)e["id"] == (int)d["id"]);
					if (pack != null)
					{
						Add((string)pack["cost"]["currency"], -(int)pack["cost"]["amount"]);
						Add((string)pack["reward"]["currency"], (int)pack["reward"]["amount"]);
					}
					var tickets = Section("packs")["packs"]?["ticket"]?.FirstOrDefault(e => (string)e["id"] == (string)d["id"]);
					Add("cash", -((int?)tickets?["costs"] ?? 0));
					AddMaterial(25, (int?)tickets?["amount"] ?? 0);
					return Ok;
				case "purchase/booster_token":
					Count((JObject)p["booster_token_inventory"], (string)d["item"], 1);
					return Ok;
				case "booster_tokens/activate":
					if (!(bool)d["watched_ad"]) Count((JObject)p["booster_token_inventory"], (string)d["item"], -1);
					var token = Section("booster_tokens")[(string)d["item"]];
					var tokenType = (string)token?["type"] ?? (string)d["item"];
					p["active_tokens"] = new JObject { [tokenType] = System.Math.Max((int?)p["active_tokens"][tokenType] ?? 0, Now) + ((int?)token?["duration"] ?? 0) };
					return new { status = 200, success = true, active_tokens = p["active_tokens"] };
				case "order_reservations/create":
					reservations[(string)d["product_id"]] = (JArray)d["reservations"];
					return Ok;
				case "android/verify_receipt":
					return VerifyReceipt(d);
				case "gifts/claim":
					if (!Gifts.TryGetValue((string)d["code"] ?? "", out var gift)) return new { changes = new object(), error = "unknown code" };
					if (!claimedGifts.Add((string)d["code"])) return new { changes = new object(), error = "already redeemed" };
					foreach (var change in gift) Add(change.Key, change.Value);
					return new { changes = gift };
				case "tournament/start_scene":
					// The first round is the tournament tutorial's: the tutorial is done and its five tickets are the player's, as the game grants them.
					if (((int)p["flags"] & 1) == 0)
					{
						SetFlag(1);
						AddMaterial(25, 5);
					}
					var medals = ((JArray)p["inventory"]).FirstOrDefault(e => (int)e["id"] == 25);
					if (!((bool?)d["skip_ticket"] ?? false) && (int?)medals?["amount"] > 0) AddMaterial(25, -1);
					return Ok;
				case "tournament/finish_scene":
					var tournament = p["tournament"];
					if ((int?)tournament["id"] != (int?)d["tournament_id"])
					{
						tournament["id"] = (int?)d["tournament_id"];
						tournament["hscore"] = 0;
						tournament["rounds"] = 0;
					}
					tournament["hscore"] = System.Math.Max((int)tournament["hscore"], (int?)d["score"] ?? 0);
					tournament["rounds"] = (int)tournament["rounds"] + 1;
					// The reward of the round reached, as the game grants it on its way back to the tournament.
					var roundReward = Section("tournament")[facebookPlayer ? "tournament_round_rewards" : "tournament_round_rewards_nofb"]?.FirstOrDefault(r => (int)r["round"] == (int)tournament["rounds"]);
					Grant((JObject)roundReward?["rewards"]);
					return new { video_ads_available = false };
				case "tournament/reward":
					var played = (int?)p["tournament"]["id"] == (int?)d["tournament_id"] ? (int)p["tournament"]["hscore"] : 0;
					var rivals = ((JArray)config["tournament"]["standard"]["tournament_dates"]).FirstOrDefault(t => (int)t["id"] == (int)d["tournament_id"])?["npcs"]?.Children<JProperty>().Select(npc => (int)npc.Value) ?? new int[0];
					var friendScores = FriendScores(d["friends"], f => (int?)f["tournament"]?["id"] == (int?)d["tournament_id"] ? f["tournament"] : null);
					int place = friendScores.Count(s => (int)s["hscore"] > played) + rivals.Count(score => score > played);
					// The place's reward (the first three places, else the fourth tier) is the player's, as the game grants it
					// and clears the tournament it was for.
					if ((int?)p["tournament"]["id"] == (int?)d["tournament_id"])
					{
						Grant((JObject)Section("tournament")[facebookPlayer ? "tournament_rewards" : "tournament_rewards_nofb"][System.Math.Min(place, 3)]);
						p["tournament"] = new JObject { ["hscore"] = 0, ["id"] = null, ["medals"] = p["tournament"]["medals"], ["rounds"] = 0 };
					}
					return new { highscores = friendScores, position = place, medals = p["tournament"]["medals"] };

				case "game/friends":
					// Each with the times the player last sent it a request of a kind (energy_sent...), by which the game blocks a repeat.
					return new { friends = (d["players"] ?? new JArray()).Select(id => (string)id).Where(Friends.ContainsKey).Select(id => new JObject(new JProperty("uid", id), new JProperty("badges", (int?)Friends[id]["badges"] ?? 0), new JProperty("last_active", Now), ((JObject)p["requests_sent"]?[id])?.Properties() ?? new JProperty[0])).ToArray() };
				case "game/visit_friend":
					if (!Friends.TryGetValue((string)d["friend_id"] ?? "", out var visited)) throw new Refusal(404, "unknown friend");
					return new { regions = visited["regions"], iso_items = visited["iso_items"], friend_actions = visited["friend_actions"] ?? new JArray(), object_actions = visited["object_actions"] ?? new JObject() };
				case "game/reward_visit":
					if (!Friends.TryGetValue((string)d["friend_id"] ?? "", out var rewarding)) throw new Refusal(404, "unknown friend");
					var actions = (JObject)(rewarding["object_actions"] ??= new JObject());
					if (actions[(string)d["id"]] != null) throw new Refusal(400, "reward already collected");
					actions[(string)d["id"]] = Now;
					var visitors = (JArray)(rewarding["friend_actions"] ??= new JArray());
					if (!visitors.Any(v => (string)v == playerId)) visitors.Add(playerId);
					var visitReward = (Section("visit_reward") as JArray)?.FirstOrDefault(r => (string)r["type"] == (string)d["reward"]);
					Reward(visitReward == null ? "material" : "currency", (string)d["reward"], (int?)visitReward?["amount"] ?? 0);
					return Ok;
				case "fb_request/prepare":
					return new { data = new { created_at = Now, expire_at = 7 * 86400, sender = playerId, type = form["type"], spec = form["spec"], sig = Md5(form["type"] + form["spec"] + Now) } };
				case "fb_request/create":
					// The time the player sent each receiver a request of its type, under the friend list's name for it.
					foreach (var receiver in (form["receivers"] ?? "").Split(',', System.StringSplitOptions.RemoveEmptyEntries))
						((JObject)(((JObject)(p["requests_sent"] ??= new JObject()))[receiver] ??= new JObject()))[form["type"] switch { "send_energy" => "energy_sent", "ask_energy" => "energy_ask", "tournament_unlock" => "tournament_unlocked", var type => type }] = Now;
					return new { status = "ok" };
				case "fb_request/accept_all":
					return new { changes = new { coins = 0, energy = 0, ticket = 0 } };
			}
			if (route.StartsWith("purchase/energy/")) return PurchaseEnergy(route.Split('/'));
			if (route.StartsWith("adventure_clubs")) return Club(route, d);
			return Ok;
		}

		// The highscores the named friends keep where the picker finds one (an entry with its hscore).
		JObject[] FriendScores(JToken friendIds, System.Func<JObject, JToken> pick)
		{
			return (friendIds ?? new JArray()).Select(id => (string)id).Where(Friends.ContainsKey).Select(id => (id, score: pick(Friends[id])))
				.Where(f => f.score != null).Select(f => new JObject { ["uid"] = long.Parse(f.id), ["hscore"] = f.score["hscore"] }).ToArray();
		}

		readonly HashSet<string> verifiedOrders = new HashSet<string>();
		readonly Dictionary<string, JArray> reservations = new Dictionary<string, JArray>();

		/// A Google Play receipt counts when the store's signature of its purchase data holds; its bundle is then added
		/// once, with the bonus reserved for its product (the daily deal's, which it marks bought), the sale it was bought in
		/// is no longer offered, and a repeat of its order is an old receipt.
		object VerifyReceipt(JObject d)
		{
			var key = System.Security.Cryptography.RSA.Create();
			key.ImportSubjectPublicKeyInfo(UnityEngine.Purchasing.StandInStore.PublicKey, out _);
			string data = (string)d["receipt_data"] ?? "";
			var signature = new byte[512];
			if (!System.Convert.TryFromBase64String((string)d["signature"] ?? "", signature, out int length)
				|| !key.VerifyData(System.Text.Encoding.UTF8.GetBytes(data), new System.ReadOnlySpan<byte>(signature, 0, length), System.Security.Cryptography.HashAlgorithmName.SHA1, System.Security.Cryptography.RSASignaturePadding.Pkcs1))
				return new { success = false, old_receipt = false, reason = "receipt not verified", reservations = new object[0] };
			if (!verifiedOrders.Add((string)JObject.Parse(data)["orderId"]))
				return new { success = true, old_receipt = true, reservations = new object[0] };
			var bundle = (Section("android_payment_bundles") as JArray)?.FirstOrDefault(b => (string)b["id"] == (string)d["product_id"]);
			foreach (var entry in bundle?["bundle"] ?? new JArray())
				Add((string)entry["type"], (int)entry["amount"]);
			// The money the player spent and when, which the start reply hands the game.
			Player["money_spent_total"] = ((float?)Player["money_spent_total"] ?? 0) + float.Parse((string)d["price"] ?? "0", System.Globalization.CultureInfo.InvariantCulture);
			Player["last_purchase"] = Now;
			Sales.FirstOrDefault(sale => (string)sale["sale_id"] == (string)d["sale_id"])?.Remove();
			if (!reservations.Remove((string)d["product_id"], out var reserved))
				return new { success = true, old_receipt = false, reservations = new JArray() };
			// As the game grants a reservation: a material, a booster token or a "currency" entry by its subtype, another type is the currency it names.
			foreach (var entry in reserved.Select(r => (type: (string)r["type"], subtype: (string)r["subtype"], amount: (int)r["amount"])))
				Reward(entry.type is "material" or "booster_token" ? entry.type : "currency", entry.type is "currency" or "material" or "booster_token" ? entry.subtype : entry.type, entry.amount);
			Player["daily_deals"]["last_purchased_at"] = Now;
			return new { success = true, old_receipt = false, reservations = reserved };
		}

		object PurchaseEnergy(string[] parts)
		{
			var product = (Section("energy_products")[parts[2]] as JArray)?.FirstOrDefault(e => (string)e["id"] == parts[3]);
			if (product == null) return new { status = 404, success = false, error = "unknown product" };
			if (product["cost"] is JObject cost) Add((string)cost["currency"], -(int)cost["amount"]);
			if (product["reward"] is JObject reward) Add((string)reward["currency"], (int)reward["amount"]);
			// Unlimited energy comes as the booster token of its duration, which the player activates later.
			if (product["duration"] != null) Count((JObject)Player["booster_token_inventory"], ((JObject)Section("booster_tokens")).Properties().First(t => (string)t.Value["type"] == "unlimited_energy" && (int)t.Value["duration"] == (int)product["duration"]).Name, 1);
			return new { status = 200, success = true };
		}

		JObject EventEntry(string id)
		{
			var events = (JArray)Player["events"];
			var entry = (JObject)events.FirstOrDefault(e => (string)e["id"] == id);
			if (entry == null) events.Add(entry = new JObject { ["id"] = id, ["milestone"] = 0, ["intro_shown_at"] = 0, ["finished_at"] = 0, ["items"] = new JObject() });
			return entry;
		}

		JObject NewItem(JObject d, JToken typeId)
		{
			var itemConfig = ItemConfig(typeId);
			bool upgradeable = IsUpgradeable(itemConfig);
			int timer = (int?)itemConfig?["complete_timer"] ?? 0;
			return new JObject
			{
				["x"] = d["x"], ["y"] = d["y"], ["type_id"] = (int)typeId, ["level"] = upgradeable ? -1 : MaxLevel(itemConfig),
				["finished_at"] = timer > 0 && !upgradeable ? Now + timer / 1000 : -1, ["contract_finished_at"] = -1,
			};
		}

		JObject ItemAt(JObject d)
		{
			var item = Player["iso_items"].FirstOrDefault(i => (int)i["x"] == (int)d["x"] && (int)i["y"] == (int)d["y"]);
			return (JObject)item ?? throw new Refusal(400, $"no item at {d["x"]},{d["y"]}");
		}

		void Stash(JToken item, JObject inventory)
		{
			item.Remove();
			((JArray)inventory["items"]).Add(item);
		}

		JObject Unstash(JObject inventory, int index)
		{
			var stored = (JArray)inventory["items"];
			if (index < 0 || index >= stored.Count) throw new Refusal(400, $"no stored item {index}");
			var item = (JObject)stored[index];
			item.Remove();
			return item;
		}

		string Place(JObject item, JObject d)
		{
			item["x"] = d["x"];
			item["y"] = d["y"];
			((JArray)Player["iso_items"]).Add(item);
			return Ok;
		}

		void Pay(JToken itemConfig)
		{
			int cash = (int?)itemConfig?["cash"] ?? 0;
			if (cash > 0) Add("cash", -cash);
			else Add("coins", -((int?)itemConfig?["coins"] ?? 0));
		}

		/// The cash a speed-up takes: the offer's discount on the full cost (20% for a player who spent money, else 33%, as
		/// the game offers it), else the full cost less a saving by the share of the timer left at the request's time.
		int SpeedUpCash(JToken itemConfig, int finishedAt, JObject d)
		{
			int cost = (int?)itemConfig?["complete_cost"] ?? 0;
			if ((bool?)d["discount"] == true) return (int)System.Math.Floor(cost - cost * (((float?)Player["money_spent_total"] ?? 0) > 0 ? 20f : 33f) / 100);
			float left = (float)System.Math.Round((finishedAt - (int)d["time"]) * 1000f / ((int?)itemConfig?["complete_timer"] ?? 1), 2);
			float saved = left <= 0.1f ? 0.75f : left <= 0.25f ? 0.4f : left <= 0.5f ? 0.3f : left <= 0.75f ? 0.1f : 0f;
			return (int)System.Math.Ceiling(cost - cost * saved);
		}

		void Reward(string type, string subtype, int amount)
		{
			var p = Player;
			if (type == "currency") Add(subtype, amount);
			else if (type == "material") AddMaterial((int?)((JArray)Section("definitions_materials")).FirstOrDefault(m => (string)m["name"] == subtype)?["id"] ?? 0, amount);
			else if (type == "collection_item") Count((JObject)p["collection_inventory"]["items"], subtype.Substring("item_".Length), amount);
			else if (type == "booster_token") Count((JObject)p["booster_token_inventory"], subtype, amount);
		}

		void Add(string currency, int amount)
		{
			var p = Player;
			if (currency == "energy") p["energy"]["amount"] = (int)p["energy"]["amount"] + amount;
			else if (currency != null && p[currency]?.Type == JTokenType.Integer) p[currency] = (int)p[currency] + amount;
			if (currency == "prestige") p["max_prestige"] = System.Math.Max((int)p["max_prestige"], (int)p["prestige"]);
		}

		/// The player's energy by the given time, less what is spent then, as EnergyManager keeps it on the device: each refill
		/// period ended brings a point up to the maximum; below it a period runs (a new one from then when none did), at it none.
		void Energy(int time, int spent = 0)
		{
			var energy = Player["energy"];
			var energyConfig = Section("energy_config");
			int max = (int)energyConfig["max_energy"], period = (int)energyConfig["default_energy_refill"];
			int amount = (int)energy["amount"], next = (int)energy["next_refill_at"];
			for (; amount < max && next != 0 && next <= time; next += period) amount++;
			if (amount >= max) next = 0;
			energy["amount"] = amount -= spent;
			energy["next_refill_at"] = amount >= max ? 0 : next == 0 ? time + period : next;
		}

		void AddMaterial(int id, int amount)
		{
			if (id == 0 || amount == 0) return;
			var inventory = (JArray)Player["inventory"];
			var entry = inventory.FirstOrDefault(e => (int)e["id"] == id);
			if (entry == null) inventory.Add(entry = new JObject { ["cat"] = "material", ["id"] = id, ["amount"] = 0 });
			entry["amount"] = (int)entry["amount"] + amount;
		}

		static void Count(JObject counts, string key, int amount)
		{
			int count = ((int?)counts[key] ?? 0) + amount;
			if (count > 0) counts[key] = count;
			else counts.Remove(key);
		}

		void SetFlag(int position) => Player["flags"] = (int)Player["flags"] | 1 << position - 1;

		JToken Section(string name) => config[name]?["standard"] ?? new JObject();

		JToken ItemConfig(JToken typeId) => (Section("definitions_iso_items") as JArray)?.FirstOrDefault(i => (string)i["id"] == (string)typeId);

		static bool IsUpgradeable(JToken itemConfig) => (string)itemConfig?["category"] is "buildings" or "monuments";

		static int MaxLevel(JToken itemConfig) => itemConfig?["level"] is JArray levels ? levels.Count - 1 : 0;

		static int PrestigeAt(JToken itemConfig, int level)
		{
			if (level < 0 || itemConfig == null) return 0;
			return itemConfig["level"] is JArray levels && level < levels.Count ? (int)levels[level]["prestige"] : (int?)itemConfig["prestige"] ?? 0;
		}
	}
}
