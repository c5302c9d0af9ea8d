// Stand-in for the game's server: the weekly team quest of the one club (the adventure_clubs_quest routes).
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class GameServerStandIn
	{
		/// What the server draws a club's week from: themes, length, goal, final reward, progression tiers, the tasks of a
		/// quest, the wait before a claimed task's next one and the skips a quest allows; a test's own call may change it.
		public readonly JObject QuestPlan = JObject.Parse(ServerData.QuestPlan);

		JObject challenge;
		JObject quest;
		int lastChallengeId;

		/// The player's running quest (tasks with their progress) and the club's challenge; a test's own call may change them.
		public JObject Quest => quest;

		public JObject Challenge => challenge;

		object ClubQuest(string route, JObject d)
		{
			int? myClub = (int?)Player["adventure_clubs"]["club_id"];
			if (club == null || myClub == null) return new { success = false, my_club_id = myClub };
			if (challenge == null || (int)challenge["ends_at"] < Now) NewChallenge();
			var task = (JObject)quest["tasks"]?[(string)d["level"] ?? ""];
			switch (route)
			{
				case "adventure_clubs_quest/show":
					break;
				case "adventure_clubs_quest/start":
					quest["tasks"] = new JObject();
					int level = 0;
					foreach (var planned in QuestPlan["tasks"]) quest["tasks"][(++level).ToString()] = NewTask(planned, Now);
					quest["last_quest_started_at"] = Now;
					quest["is_in_active_challenge"] = true;
					quest["skips"] = QuestPlan["skips"];
					Player["adventure_clubs"]["tlq_unlocked"] = true;
					((JObject)challenge["members"])[playerId] ??= new JObject { ["contribution"] = 0, ["created_at"] = Now };
					break;
				case "adventure_clubs_quest/contribute_task":
					if (!IsTask(task, d) || (int)task["current"] < (int)task["goal"] || (int)task["active_at"] > Now) return new { success = false, my_club_id = myClub };
					Grant((JObject)task["mystery_gift"]);
					int score = (int)task["score"];
					challenge["overall_contribution"] = (int)challenge["overall_contribution"] + score;
					var member = challenge["members"][playerId];
					member["contribution"] = (int)member["contribution"] + score;
					quest["completed_quests"] = (int)quest["completed_quests"] + 1;
					quest["tasks"][(string)d["level"]] = NewTask(task, Now + (int)QuestPlan["task_wait"]);
					foreach (var tier in challenge["progression"].Where(t => (int)t["state"] == 0 && (int)t["score"] <= (int)challenge["overall_contribution"]))
					{
						tier["state"] = 1;
						if (!(quest["available_progression_reward"] is JObject)) quest["available_progression_reward"] = new JObject();
						((JObject)quest["available_progression_reward"]).Merge(tier["rewards"]);
					}
					if ((int)challenge["overall_contribution"] >= (int)challenge["goal"] && !(bool)quest["final_reward_given"])
					{
						quest["available_reward"] = challenge["rewards"].DeepClone();
						quest["final_reward_given"] = true;
					}
					break;
				case "adventure_clubs_quest/skip_task":
					if (!IsTask(task, d) || (int)quest["skips"] <= 0) return new { success = false, my_club_id = myClub };
					quest["skips"] = (int)quest["skips"] - 1;
					var kinds = QuestPlan["tasks"].Concat(QuestPlan["spare_tasks"]).ToList();
					var other = kinds.FirstOrDefault(k => (string)k["action"] != (string)task["action"] && !quest["tasks"].Values().Any(t => (string)t["action"] == (string)k["action"])) ?? task;
					quest["tasks"][(string)d["level"]] = NewTask(other, Now);
					break;
				case "adventure_clubs_quest/speedup_task":
					int cost = (int?)task?["speedup_costs"]?["cash"] ?? 0;
					if (!IsTask(task, d) || (int)Player["cash"] < cost) return new { success = false, my_club_id = myClub };
					Add("cash", -cost);
					task["active_at"] = Now;
					break;
				case "adventure_clubs_quest/claim_progression_rewards":
					if (quest["available_progression_reward"] is JObject progressionReward) Grant(progressionReward);
					quest["available_progression_reward"] = null;
					foreach (var tier in challenge["progression"].Where(t => (int)t["state"] == 1)) tier["state"] = 2;
					break;
				case "adventure_clubs_quest/claim_final_rewards":
					if (quest["available_reward"] is JObject finalReward) Grant(finalReward);
					quest["available_reward"] = null;
					quest["completed_challenges"] = (int)quest["completed_challenges"] + 1;
					break;
				default:
					return new { success = false, my_club_id = myClub };
			}
			return QuestReply(myClub);
		}

		void NewChallenge()
		{
			var plan = QuestPlan;
			bool first = challenge == null;
			challenge = new JObject
			{
				["theme"] = first ? plan["theme"] : challenge["next_theme"], ["next_theme"] = plan["next_theme"], ["rewards"] = plan["rewards"].DeepClone(),
				["show_rewards"] = true, ["active_at"] = Now, ["ends_at"] = Now + (int)plan["days"] * 86400, ["goal"] = plan["goal"], ["overall_contribution"] = 0,
				["progression"] = new JArray(plan["progression"].Select(t => new JObject { ["score"] = t["score"], ["state"] = 0, ["rewards"] = t["rewards"].DeepClone() })),
				["members"] = new JObject(),
			};
			int completed = (int?)quest?["completed_challenges"] ?? 0;
			quest = new JObject
			{
				["tasks"] = new JObject(), ["last_quest_started_at"] = 0, ["is_in_active_challenge"] = false, ["skips"] = 0, ["completed_quests"] = 0,
				["completed_challenges"] = completed, ["available_reward"] = null, ["available_progression_reward"] = null, ["final_reward_given"] = false,
				["challenge_id"] = (++lastChallengeId).ToString(),
			};
		}

		static JObject NewTask(JToken planned, int activeAt)
		{
			return new JObject
			{
				["action"] = planned["action"], ["goal"] = planned["goal"], ["score"] = planned["score"], ["current"] = 0, ["created_at"] = Now, ["active_at"] = activeAt,
				["mystery_gift"] = planned["mystery_gift"]?.DeepClone(), ["speedup_costs"] = planned["speedup_costs"]?.DeepClone(),
			};
		}

		static bool IsTask(JObject task, JObject d) => task != null && (int)task["created_at"] == (int?)d["created_at"];

		// What a reward names: currencies, booster tokens and an iso item (by id), added where the player's state keeps them.
		void Grant(JObject rewards)
		{
			foreach (var reward in rewards?.Properties() ?? Enumerable.Empty<JProperty>())
			{
				string type = reward.Name;
				int amount = (int)reward.Value;
				if (type == "iso_item") Count((JObject)Player["rewardable_iso_inventory"]["items"], amount.ToString(), 1);
				else if (type == "ticket" || type == "tickets") AddMaterial(25, amount);
				else if (type.StartsWith("unlimited_energy")) Count((JObject)Player["booster_token_inventory"], type == "unlimited_energy" ? "unlimited_energy_60" : type, amount);
				else Add(type, amount);
			}
		}

		object QuestReply(int? myClub)
		{
			return new JObject
			{
				["my_club_id"] = myClub, ["success"] = true, ["can_skip"] = (int)quest["skips"] > 0, ["available_progression_reward"] = quest["available_progression_reward"],
				["available_reward"] = quest["available_reward"], ["is_in_active_challenge"] = quest["is_in_active_challenge"],
				["last_quest_started_at"] = quest["last_quest_started_at"], ["completed_quests"] = quest["completed_quests"],
				["completed_challenges"] = quest["completed_challenges"], ["last_challenge_participation"] = challenge["members"][playerId]?["contribution"] ?? 0,
				["crest_id"] = club["crest_id"], ["last_challenge_id"] = quest["challenge_id"], ["pre_quest"] = false, ["tasks"] = quest["tasks"], ["challenge"] = challenge,
			};
		}
	}
}
