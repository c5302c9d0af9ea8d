/*
 * Collects backend request paths as string constants. Paths that open with the session and
 * transaction tokens belong to a session, while the five setup-stage paths carry no tokens. Each
 * path is written out in full rather than built from the private prefix constants, so editing a
 * prefix or token here changes none of the full paths. Because the members are const, their values
 * are copied into calling code when that code is compiled.
 */
using UnityEngine;
using Alsanor.Coroutines;

namespace PearlsPeril.Backend
{
	public static class Endpoints
	{
		/// <summary>
		/// This token text appears literally as the first segment of every tokened path below;
		/// changing this value leaves those paths unchanged.
		/// </summary>
		public const string SESSION_ID_PLACEHOLDER = "[SESSION_ID_PLACEHOLDER]";

		/// <summary>
		/// The constant's name differs from its value: the text is [TRANSACTION_ID], and it follows
		/// the session token, as in /[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/game/start.
		/// </summary>
		public const string TRANSACTION_ID_PLACEHOLDER = "[TRANSACTION_ID]";

		/// <summary>
		/// Shared prefix of the tokened paths, with the session token first and the transaction
		/// token second, each in its own segment.
		/// </summary>
		private const string patternBase = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/";

		/// <summary>
		/// The five paths from here through FACEBOOK_SETUP carry no session or transaction token
		/// and begin directly with the android segment.
		/// </summary>
		public const string INIT = "/android/init";

		public const string SETUP = "/android/setup";

		public const string BOOTSTRAP = "/android/bootstrap";

		public const string FACEBOOK_INIT = "/android/fbinit";

		public const string FACEBOOK_SETUP = "/android/fbsetup";
		/// <summary>
		/// This is the first path that carries both tokens; it sits under the game segment, as do
		/// FACEBOOK_FRIENDS, VISIT_FRIEND and REWARD_VISIT further down.
		/// </summary>
		public const string START = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/game/start";

		/// <summary>
		/// Sits under the scene segment, apart from the other scene paths grouped near
		/// SceneEndpoint.
		/// </summary>
		public const string RESET_PROGRESSION = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/scene/reset_progression";

		/// <summary>
		/// Carries both tokens yet keeps the android segment of the token-free setup paths, as
		/// IAP_VERIFY_RECEIPT also does.
		/// </summary>
		public const string SYNC = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/android/sync";
		/// <summary>
		/// Prefix of the iso group that follows; each iso path repeats this text literally, so MOVE
		/// equals this prefix followed by move.
		/// </summary>
		private const string IsoEndpoint = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/iso/";

		public const string MOVE = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/iso/move";

		public const string CREATE = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/iso/create";

		public const string DELETE = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/iso/delete";

		public const string UNLOCK_REGION = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/iso/unlock_region";

		public const string UPGRADE = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/iso/upgrade";

		public const string INSTANT_FINISH = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/iso/instant_finish";

		public const string CONTRACT_FINISH = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/iso/contract_finish";

		public const string FINISH = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/iso/finish";

		public const string UNLOCK_INVENTORY = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/iso/unlock_inventory";

		public const string STORE = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/iso/store";

		public const string PLACE = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/iso/place";

		public const string SELL = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/iso/sell";

		public const string PURCHASE = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/iso/purchase";

		/// <summary>
		/// These two use the rewardable_iso_item segment, not the iso prefix above, although they
		/// are declared inside the iso group.
		/// </summary>
		public const string PLACE_REWARDABLE_ITEM = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/rewardable_iso_item/place";

		public const string ADD_REWARDABLE_ITEM = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/rewardable_iso_item/reward";

		public const string DECORATION_LITE_TUTORIAL_DONE = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/iso/deco_lite_tutorial_done";

		/// <summary>
		/// The path tail new_island_regions_done does not echo the constant's name, so look this
		/// path up by its literal text.
		/// </summary>
		public const string COMPLETE_ISLAND_EXPANSION_TUTORIAL = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/iso/new_island_regions_done";
		/// <summary>
		/// Prefix of the four building paths that follow; each is written out as this text plus its
		/// own tail.
		/// </summary>
		private const string BuidingEndpoint = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/building/";

		public const string STORE_BUILDING = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/building/store";

		public const string PLACE_BUILDING = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/building/place";

		public const string PURCHASE_BUILDING = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/building/purchase";

		public const string UNLOCK_BUILDING_INVENTORY = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/building/unlock_inventory";
		/// <summary>
		/// Prefix of the scene group; the group below also holds paths under daily_puzzle, material
		/// and video_ad, which do not share it.
		/// </summary>
		private const string SceneEndpoint = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/scene/";

		public const string CHAPTER_UNLOCK = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/scene/unlock_chapter";

		/// <summary>
		/// The tails purchase_chapter_friend here and start_chapter_timer on the next constant use
		/// chapter wording, not the flight crew wording of the names.
		/// </summary>
		public const string PURCHASE_FLIGHT_CREW = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/scene/purchase_chapter_friend";

		public const string START_FLIGHT_CREW_TIMER = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/scene/start_chapter_timer";

		public const string FINISH_JOURNAL_PUZZLE = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/scene/finish_puzzle";

		public const string DAILY_PUZZLE_REWARD = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/daily_puzzle/reward";

		/// <summary>
		/// HO_START, HO_FINISH and HO_HIGHSCORES use the plain scene segment; the tournament
		/// versions further down use start_scene, finish_scene and highscores under tournament.
		/// </summary>
		public const string HO_START = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/scene/start";

		public const string HO_FINISH = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/scene/finish";

		public const string HO_HIGHSCORES = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/scene/highscores";

		public const string BUY = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/material/buy";

		public const string VIDEO_ADS_REWARD_USER = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/video_ad/reward_user";
		/// <summary>
		/// Prefix of the four collection paths that follow.
		/// </summary>
		private const string CollectionEndpoint = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/collection/";

		public const string CLAIM_COLLECTION_REWARD = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/collection/claim_reward";

		public const string CLAIM_MASTERY_REWARD = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/collection/claim_mastery_reward";

		public const string SCHEDULE_DELIVERY = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/collection/schedule_delivery";

		public const string DELIVER = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/collection/deliver";

		/// <summary>
		/// From here to REWARD_VISIT the paths fall under the game and fb_request segments, and
		/// neither segment has a private prefix constant.
		/// </summary>
		public const string FACEBOOK_FRIENDS = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/game/friends";

		public const string FACEBOOK_PREPARE_REQUEST = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/fb_request/prepare";

		public const string FACEBOOK_CREATE_REQUEST = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/fb_request/create";

		public const string FACEBOOK_ACCEPT_ALL_REQUESTS = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/fb_request/accept_all";

		public const string VISIT_FRIEND = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/game/visit_friend";

		public const string REWARD_VISIT = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/game/reward_visit";

		/// <summary>
		/// Declared before EnergyPurchaseEndpoint but shares its purchase prefix, as
		/// PURCHASE_BOOSTER_TOKEN further down also does.
		/// </summary>
		public const string PURCHASE_ENERGY = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/purchase/energy";
		private const string EnergyPurchaseEndpoint = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/purchase/";

		/// <summary>
		/// Holds the same text as PURCHASE_TICKET, /purchase/add after the tokens, so the two
		/// constants produce identical paths.
		/// </summary>
		public const string PURCHASE_ENERGY_LEGACY = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/purchase/add";

		public const string PURCHASE_UNLIMITED_ENERGY_LEGACY = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/purchase/unlimited_energy";

		public const string PURCHASE_TICKET = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/purchase/add";

		/// <summary>
		/// Sits under the tournament segment and is declared before TournamentHOSceneEndpoint,
		/// which has the same prefix.
		/// </summary>
		public const string TOURNAMENT_RESULTS = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/tournament/reward";

		public const string MAKE_RESERVATION = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/order_reservations/create";

		public const string IAP_VERIFY_RECEIPT = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/android/verify_receipt";

		public const string MISSION_CLAIM = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/mission/claim_reward";

		public const string ACHIEVEMENT_CLAIM = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/achievement/claim";
		/// <summary>
		/// Prefix of the two event paths that follow.
		/// </summary>
		private const string EventEndpoint = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/event/";

		public const string EVENT_INTRO_SHOWN = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/event/intro_shown";

		public const string EVENT_FINISH = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/event/finish";
		/// <summary>
		/// Prefix of the three tournament scene paths and, as text, of TOURNAMENT_RESULTS above.
		/// </summary>
		private const string TournamentHOSceneEndpoint = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/tournament/";

		public const string TOURNAMENT_HO_SCENE_START = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/tournament/start_scene";

		public const string TOURNAMENT_HO_SCENE_FINISH = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/tournament/finish_scene";

		public const string TOURNAMENT_HO_HIGHSCORES = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/tournament/highscores";

		public const string REDEEM_GIFT = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/gifts/claim";

		/// <summary>
		/// The activate path uses a booster_tokens segment, while the purchase path on the next
		/// constant sits under purchase.
		/// </summary>
		public const string ACTIVATE_BOOSTER_TOKEN = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/booster_tokens/activate";

		public const string PURCHASE_BOOSTER_TOKEN = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/purchase/booster_token";
		/// <summary>
		/// Base of the club paths, with no trailing slash; each club path repeats it followed by a
		/// slash and its action, as in /adventure_clubs/index.
		/// </summary>
		private const string ADVENTURE_CLUBS_BASE = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/adventure_clubs";

		/// <summary>
		/// Separate base for the club request paths; its text begins with the adventure_clubs text,
		/// so a string prefix test against ADVENTURE_CLUBS_BASE also matches these paths.
		/// </summary>
		private const string ADVENTURE_CLUBS_REQUESTS = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/adventure_clubs_requests";

		public const string ADVENTURE_CLUBS_INDEX = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/adventure_clubs/index";

		public const string ADVENTURE_CLUBS_SHOW = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/adventure_clubs/show";

		public const string ADVENTURE_CLUBS_JOIN = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/adventure_clubs/join";

		public const string ADVENTURE_CLUBS_CREATE = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/adventure_clubs/create";

		public const string ADVENTURE_CLUBS_UPDATE = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/adventure_clubs/update";

		/// <summary>
		/// Sending invites uses the requests base rather than the club base, unlike the other club
		/// actions around it.
		/// </summary>
		public const string ADVENTURE_CLUBS_SEND_INVITES = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/adventure_clubs_requests/send_invites";

		/// <summary>
		/// Holds the same text as ADVENTURE_CLUBS_LEAVE_CLUB, so expelling another member and
		/// leaving both use remove_member.
		/// </summary>
		public const string ADVENTURE_CLUBS_EXPEL = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/adventure_clubs/remove_member";

		public const string ADVENTURE_CLUBS_LEAVE_CLUB = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/adventure_clubs/remove_member";

		public const string ADVENTURE_CLUBS_REMOVE_INVALID_FB_USER = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/adventure_clubs/remove_invalid_fb_user";

		/// <summary>
		/// The three request paths here use the requests base with the tails index, accept and
		/// reject.
		/// </summary>
		public const string ADVENTURE_CLUBS_REQUESTS_INDEX = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/adventure_clubs_requests/index";

		public const string ADVENTURE_CLUBS_ACCEPT_REQUESTS = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/adventure_clubs_requests/accept";

		public const string ADVENTURE_CLUBS_REJECT_REQUESTS = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/adventure_clubs_requests/reject";
		/// <summary>
		/// Base of the quest paths below, under adventure_clubs_quest; its text also begins with
		/// the adventure_clubs text.
		/// </summary>
		private const string ADVENTURE_CLUBS_TLQ_BASE = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/adventure_clubs_quest";

		public const string ADVENTURE_CLUBS_TLQ_SHOW = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/adventure_clubs_quest/show";

		public const string ADVENTURE_CLUBS_TLQ_START = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/adventure_clubs_quest/start";

		/// <summary>
		/// The tail is contribute_task, not the shorter contribute of the constant's name.
		/// </summary>
		public const string ADVENTURE_CLUBS_TLQ_CONTRIBUTE = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/adventure_clubs_quest/contribute_task";

		public const string ADVENTURE_CLUBS_TLQ_SKIP_TASK = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/adventure_clubs_quest/skip_task";

		public const string ADVENTURE_CLUBS_TLQ_SPEEDUP_TASK = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/adventure_clubs_quest/speedup_task";

		public const string ADVENTURE_CLUBS_TLQ_CLAIM_PROGRESSION_REWARDS = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/adventure_clubs_quest/claim_progression_rewards";

		public const string ADVENTURE_CLUBS_TLQ_CLAIM_FINAL_REWARDS = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/adventure_clubs_quest/claim_final_rewards";
		/// <summary>
		/// Base of the three chat paths that close the class, under adventure_clubs_chat.
		/// </summary>
		private const string ADVENTURE_CLUBS_CHAT_BASE = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/adventure_clubs_chat";

		public const string ADVENTURE_CLUBS_GET_MESSAGES = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/adventure_clubs_chat/get_messages";

		public const string ADVENTURE_CLUBS_POST_MESSAGE = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/adventure_clubs_chat/post_message";

		public const string ADVENTURE_CLUBS_DELETE_MESSAGE = "/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/adventure_clubs_chat/delete_message";
	}
}
