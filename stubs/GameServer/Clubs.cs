// Stand-in for the game's server: the adventure club routes, for the one club the player may create.
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class GameServerStandIn
	{
		JObject club;
		int lastMessageId;

		/// The invites and join requests waiting for the player; a test's own call may add some.
		public readonly JArray ClubRequests = new JArray();

		/// The invites the player sent to other players, each with the club it invites to.
		public readonly JArray SentInvites = new JArray();

		/// The player's club as kept here (its members by id); a test's own call may change it.
		public JObject PlayersClub => club;

		object Club(string route, JObject d)
		{
			var membership = (JObject)Player["adventure_clubs"];
			int? myClub = (int?)membership["club_id"];
			var messages = (JArray)club?["chat_messages"];
			switch (route)
			{
				case "adventure_clubs/index":
					return new { my_club_id = myClub, clubs = club == null ? new object[0] : new object[] { Summary() } };
				case "adventure_clubs/show":
					return club != null && (int)d["club_id"] == (int)club["club_id"] ? Show(myClub) : new { my_club_id = myClub, success = false };
				case "adventure_clubs/create":
					if (myClub != null) return new { status = 409, error = new { club = new[] { "already in a club" } } };
					club = new JObject
					{
						["club_id"] = 1, ["current_members"] = 1, ["max_members"] = 30, ["head_id"] = playerId, ["activity"] = 0,
						["current_challenge_score"] = 0, ["completed_challenges"] = 0, ["overall_contribution"] = 0,
						["members"] = new JObject { [playerId] = new JObject { ["created_at"] = Now, ["badges"] = Player["badges"] } },
						["chat_messages"] = new JArray(),
					};
					club.Merge(d["club"]);
					challenge = quest = null;
					membership["club_id"] = 1;
					membership["club_created_at"] = Now;
					return Show(1);
				case "adventure_clubs/update":
					if (club == null || myClub == null) return new { status = 404, error = new { club = new[] { "no such club" } } };
					club.Merge(d["club"]);
					return Show(myClub);
				case "adventure_clubs/remove_member":
					if ((string)d["user_id"] == playerId && myClub != null)
					{
						club = challenge = quest = null;
						membership["club_id"] = null;
					}
					else if (club != null && myClub != null && (string)club["head_id"] == playerId && ((JObject)club["members"]).Remove((string)d["user_id"]))
						club["current_members"] = (int)club["current_members"] - 1;
					return Ok;
				case "adventure_clubs/join":
					if (club == null || myClub != null || (int)d["club_id"] != (int)club["club_id"]) return new { success = false, my_club_id = myClub };
					bool auto = (string)club["membership_mode"] == "auto_open";
					if (auto) membership["club_id"] = club["club_id"];
					return new { success = true, my_club_id = (int?)membership["club_id"], join_request_id = auto ? null : "join_1", name = club["name"], crest_id = club["crest_id"], membership_mode = club["membership_mode"] };
				case "adventure_clubs_chat/get_messages":
				case "adventure_clubs_chat/post_message":
					if (messages == null) return new { success = false, reason = "not in a club", my_club_id = myClub };
					int posted = 0;
					if (route.EndsWith("post_message"))
					{
						messages.Add(new JObject { ["id"] = ++lastMessageId, ["is_deleted"] = false, ["body"] = d["body"], ["sender_id"] = playerId, ["type"] = "user_message", ["timestamp"] = Now });
						posted = lastMessageId;
					}
					var shown = d["before"] != null
						? messages.Where(m => (int)m["timestamp"] < (int)d["before"])
						: messages.Where(m => (int)m["timestamp"] > ((int?)d["after"] ?? 0) || (int)m["id"] == posted);
					return new { success = true, chat_messages = shown.ToList(), my_club_id = myClub, limit = 50, is_head = true };
				case "adventure_clubs_chat/delete_message":
					var message = messages?.FirstOrDefault(m => (int)m["id"] == (int)d["id"]);
					if (message == null) return new { success = false, my_club_id = myClub ?? 0 };
					message["is_deleted"] = true;
					return new { success = true, chat_message = message, my_club_id = myClub ?? 0, is_head = true };
				case "adventure_clubs_requests/index":
					return new { success = true, my_club_id = myClub, requests = ClubRequests };
				case "adventure_clubs_requests/accept":
				case "adventure_clubs_requests/reject":
					var results = new JObject();
					foreach (var id in d["request_ids"] ?? new JArray())
					{
						var request = ClubRequests.FirstOrDefault(r => (string)r["request_id"] == (string)id);
						results[(string)id] = request != null;
						request?.Remove();
						if (request != null && route.EndsWith("accept") && (string)request["type"] == "club_invite") membership["club_id"] = request["club_id"];
						// An accepted join request makes its sender a member of the player's club.
						if (request != null && route.EndsWith("accept") && (string)request["type"] == "club_join" && club != null)
						{
							club["members"][(string)request["sender_id"]] = new JObject { ["created_at"] = Now, ["badges"] = Friends.TryGetValue((string)request["sender_id"], out var joiner) ? joiner["badges"] : 0 };
							club["current_members"] = ((JObject)club["members"]).Count;
						}
					}
					return new { success = true, my_club_id = (int?)membership["club_id"], results };
				case "adventure_clubs_requests/send_invites":
					if (myClub == null) return new { success = false, my_club_id = myClub };
					foreach (var invited in d["invited_user_ids"] ?? new JArray()) SentInvites.Add(new JObject { ["user_id"] = invited, ["club_id"] = myClub });
					return new { success = true, my_club_id = myClub };
			}
			return route.StartsWith("adventure_clubs_quest") ? ClubQuest(route, d) : Ok;
		}

		object Summary()
		{
			return new
			{
				club_id = club["club_id"], name = club["name"], crest_id = club["crest_id"], activity = club["activity"], current_members = club["current_members"],
				max_members = club["max_members"], membership_mode = club["membership_mode"], completed_challenges = club["completed_challenges"],
			};
		}

		object Show(int? myClub)
		{
			var shown = (JObject)club.DeepClone();
			shown.Remove("chat_messages");
			return new { my_club_id = myClub, success = true, club = shown };
		}
	}
}
