/*
 * Holds the payload objects that backend calls pass to CallRoutine, which turns them into JSON,
 * signs that string and sends it as the data form field, plus the reply shapes that
 * CheckResponseTyped parses responses into. Public fields use snake_case because field names
 * become the JSON keys, so renaming a field changes the request or breaks parsing. Iso-item
 * payloads share BaseIsoRequestData for grid coordinates and add per-action fields. A few reply
 * classes add small helpers that map null club ids to 0 or build a value on first use.
 */
using System;
using System.Collections.Generic;
using PearlsPeril.AdventureClubs;
using PearlsPeril.GameState;
using PearlsPeril.Island;
using PearlsPeril.Shared;
using static PearlsPeril.Shared.PPAdapters;

namespace PearlsPeril.Backend
{
	/// <summary>
	/// Simple dictionary for requests with three or less arguments
	/// </summary>
	public class SimpleRequestData : Dictionary<string, object>, IDataTemplate
	{
	}

	/// <summary>
	/// Used for Requests which contain data about an IsoItem
	/// </summary>
	public class IsoItemRequestData : BaseIsoRequestData
	{
		/// <summary>
		/// type_id sends the config id as a string, whereas the inventory placement payloads below
		/// send IdAsInt under id or item_id.
		/// </summary>
		public string type_id;
		public IsoItemRequestData(IsoItem item) : base(item)
		{
			type_id = item.Config.id;
		}
	}

	/// <summary>
	/// Sends x and y from the base plus discount, reward, secure and time; the constructor only
	/// copies its arguments.
	/// </summary>
	public class FinishRequestData : BaseIsoRequestData
	{
		public string secure;
		public bool discount;
		public int time;
		public string reward;

		public FinishRequestData(IsoItem item, bool discount, string reward, string secure, int time) : base(item)
		{
			this.discount = discount;
			this.reward = reward;
			this.secure = secure;
			this.time = time;
		}
	}

	/// <summary>
	/// Root of the grid-position payloads: either constructor fills x and y, one from an item's
	/// GridPosition and the other from a bare IntVector2.
	/// </summary>
	public class BaseIsoRequestData : IDataTemplate
	{
		public int x;
		public int y;

		public BaseIsoRequestData(IsoItem item)
		{
			x = item.GridPosition.x;
			y = item.GridPosition.y;
		}

		/// <summary>
		/// Lets payloads that have no IsoItem, such as moves, still send coordinates.
		/// </summary>
		public BaseIsoRequestData(IntVector2 pos)
		{
			x = pos.x;
			y = pos.y;
		}
	}

	public class UpgradeRequestData : BaseIsoRequestData
	{
		public bool purchase;

		public UpgradeRequestData(IsoItem item, bool purchase) : base(item)
		{
			this.purchase = purchase;
		}
	}

	public class MoveRequestData : BaseIsoRequestData
	{
		public int new_x;
		public int new_y;

		/// <summary>
		/// Passing the old position to the base makes x and y the item's old cell and new_x and
		/// new_y its target; moving from (3,4) to (5,6) sends x=3, y=4, new_x=5, new_y=6.
		/// </summary>
		public MoveRequestData(IntVector2 oldPosition, IntVector2 newPosition) : base(oldPosition)
		{
			new_x = newPosition.x;
			new_y = newPosition.y;
		}
	}

	/// <summary>
	/// Sends a single int under the key index.
	/// </summary>
	public class IndexRequestData : IDataTemplate
	{
		public int index;

		public IndexRequestData(int index)
		{
			this.index = index;
		}
	}

	/// <summary>
	/// Inherits type_id, x and y through IsoItemRequestData, so four fields are sent in total.
	/// </summary>
	public class PlaceRequestData : IsoItemRequestData
	{
		public int index;

		public PlaceRequestData(IsoItem item, int index) : base(item)
		{
			this.index = index;
		}
	}

	public class PlaceBuildingFromInventoryRequestData : BaseIsoRequestData
	{
		public int id;

		public PlaceBuildingFromInventoryRequestData(IsoItem item) : base(item)
		{
			this.id = item.Config.IdAsInt;
		}
	}

	public class PlaceRewardableFromInventoryRequestData : BaseIsoRequestData
	{
		public int item_id;

		public PlaceRewardableFromInventoryRequestData(IsoItem item) : base(item)
		{
			this.item_id = item.Config.IdAsInt;
		}
	}

	public class AddRewardableToInventoryRequestData : IDataTemplate
	{
		public string item_id;

		public AddRewardableToInventoryRequestData(string isoItemId)
		{
			this.item_id = isoItemId;
		}
	}

	/// <summary>
	/// Used to unlock rewardable inventory items for the player
	/// </summary>
	public class UnlockInventoryRequestData : IDataTemplate
	{
		// just a dummy request
	}


	/// <summary>
	/// The materialId argument goes out under the JSON key id.
	/// </summary>
	public class MaterialBuyData : IDataTemplate
	{
		public int id;
		public int amount;

		public MaterialBuyData(int materialId, int amount)
		{
			this.id = materialId;
			this.amount = amount;
		}
	}

	public class RewardUserData : IDataTemplate
	{
		public string reward;
		public int amount;

		public RewardUserData(string reward, int amount)
		{
			this.reward = reward;
			this.amount = amount;
		}
	}

	/// <summary>
	/// The constructor arguments map to set_id and collection_id in the same order.
	/// </summary>
	public class ClaimCollectionRewardData : IDataTemplate
	{
		public string set_id;
		public string collection_id;

		public ClaimCollectionRewardData(string setId, string collectionId)
		{
			this.set_id = setId;
			this.collection_id = collectionId;
		}
	}
	public class ScheduleCollectionItemDeliveryData : IDataTemplate
	{
		public string item_id;

		public ScheduleCollectionItemDeliveryData(string itemId)
		{
			this.item_id = itemId;
		}
	}


	/// <summary>
	/// Some requests do not need a payload. In this case we can use this class to create an empty data payload
	/// </summary>
	public class DefaultEmptyData : IDataTemplate
	{
	}

	public class ChapterData : IDataTemplate
	{
		public string chapter_id;

		public ChapterData(string chapterId)
		{
			this.chapter_id = chapterId;
		}
	}

	public class HOSceneHighscoreEntry
	{
		public long uid;
		public int hscore;
	}

	public class HOSceneStartResponse
	{
		public HOSceneHighscoreEntry[] highscores;
	}

	public class HOSceneHighscoreResponse : HOSceneStartResponse
	{
	}

	/// <summary>
	/// CreateForm recognises this type with an is-check and replaces every occurrence of
	/// __eventHack__ in the finished JSON text with event; the signature is computed after that
	/// replacement, so it covers the renamed text. A subclass would match the same check.
	/// </summary>
	public class HOSceneFinishData : IDataTemplate
	{
		public string scene_id;
		public int score;
		public int mastery;
		public List<ResourceEntry> ho_rewards;
		public string secure;

		// a field cannot be called "event", it is renamed when the request is sent
		public HOSceneEventData __eventHack__;
	}

	public class HOSceneEventData
	{
		public string event_id;
		public Dictionary<string, int> items;

		public HOSceneEventData(string event_id, Dictionary<string, int> items)
		{
			this.event_id = event_id;
			this.items = items;
		}
	}


	/// <summary>
	/// This data represents the day to be rewarded
	/// </summary>
	public class DailyPuzzleRewardData : IDataTemplate
	{
		/// <summary>
		/// There is no constructor, so the caller sets every field after creating the object.
		/// </summary>
		public int day;
		public string scene_id;
		public int time_zone;
		public string reward;

		/// <summary>
		/// Id of random reward calculated on frontend,
		/// reward parameter is for the premium (double reward) option.
		/// </summary>
		public string random_reward_id;
	}

	public class ReservationData : IDataTemplate
	{
		public string product_id;
		public List<ResourceEntry> reservations;
		public Dictionary<string, object> tracking_params;
		/// <summary>
		/// The caller fills all three fields; tracking_params values are written out as whatever
		/// object types they hold.
		/// </summary>
		public ReservationData() {}
	}

	public class ResourceEntry
	{
		public string type;
		public string subtype;
		public int amount;
	}

	public class UnlimitedEnergyPurchaseData : IDataTemplate
	{
		public string utc_offset;

		public UnlimitedEnergyPurchaseData(string utc_offset)
		{
			this.utc_offset = utc_offset;
		}
	}

	public class PackPurchaseData : IDataTemplate
	{
		public int id;

		public PackPurchaseData(int id)
		{
			this.id = id;
		}
	}

	/// <summary>
	/// The JSON type of id follows T, so the same class sends a number or a string depending on how
	/// it is instantiated.
	/// </summary>
	public class BuildingStoreRequestData<T> : IDataTemplate
	{
		public T id;

		public BuildingStoreRequestData(T id)
		{
			this.id = id;
		}
	}

	public class BoosterTokenPurchaseData : IDataTemplate
	{
		public string item;
		public string utc_offset;

		public BoosterTokenPurchaseData(string item, string utc_offset)
		{
			this.item = item;
			this.utc_offset = utc_offset;
		}
	}

	public class UnlockRewardableItemData : IDataTemplate
	{
		public string item_id;

		public UnlockRewardableItemData(string item_id)
		{
			this.item_id = item_id;
		}
	}

	public class EventData : IDataTemplate
	{
		public string event_id;

		public EventData(string event_id)
		{
			this.event_id = event_id;
		}
	}

	public class TournamentResultsRequestData : IDataTemplate
	{
		public int tournament_id;
		public List<string> friends;
		public int time;
	}

	public class TournamentResultsResponseData
	{
		public List<TournamentHighscoreEntry> highscores;
		public int position;
		public List<int> medals;
	}

	public class TournamentHighscoreEntry
	{
		/// <summary>
		/// Unlike HOSceneHighscoreEntry's plain long, uid is nullable here, so an entry whose uid
		/// is null in the reply can still be held.
		/// </summary>
		public long? uid;
		public int hscore;
	}

	public class BoosterTokenResponseData : IDataTemplate
	{
		public int status;
		public bool success;
		public BoosterTokenData active_tokens;
	}

	public class AdventureClubRequestsResponseData : IDataTemplate
	{
		public int? my_club_id;
		public bool success;
		public List<AdventureClubRequest> requests;
	}

	public class AdventureClubAcceptRequestsResponseData : IDataTemplate
	{
		public int? my_club_id;
		public bool success;
		public Dictionary<string, bool> results;
	}

	public class AdventureClubRejectRequestsResponseData : IDataTemplate
	{
		public int? my_club_id;
		public bool success;
		public Dictionary<string, bool> results;
	}

	public class AdventureClubsIndexResponseData : IDataTemplate
	{
		public int? my_club_id;
		public List<AdventureClubIndexResponseData> clubs;

		/// <summary>
		/// A null my_club_id reads as 0 through this property.
		/// </summary>
		public int MyClubId
		{
			get { return my_club_id ?? 0; }
		}
	}

	public class AdventureClubIndexResponseData : IDataTemplate
	{
		public int club_id;
		public string name;
		public string crest_id;
		public int activity;
		public int current_members;
		public int max_members;
		public string membership_mode;
		public int completed_challenges;
	}

	/// <summary>
	/// The caller decides which member to fill; WasSuccessful only looks at SuccessResponseData.
	/// </summary>
	public class AdventureClubsCreateClubResponseData
	{
		public AdventureClubsCreateErrorResponseData FailureResponseData;
		public AdventureClubsShowResponseData SuccessResponseData;

		public bool WasSuccessful()
		{
			// An error reply ({ status, error }) also parses as show data, but without a club.
			return SuccessResponseData != null && SuccessResponseData.club != null;
		}
	}

	public class AdventureClubsCreateErrorResponseData
	{
		public int status;
		/// <summary>
		/// error maps each key to an array of message strings.
		/// </summary>
		public Dictionary<string, string []> error;
	}

	public class AdventureClubsShowResponseData : IDataTemplate
	{
		public int? my_club_id;
		public bool success;

		public AdventureClubShowResponseData club;

		/// <summary>
		/// Same null-to-0 mapping as the club index response.
		/// </summary>
		public int MyClubId
		{
			get { return my_club_id ?? 0; }
		}
	}

	public class AdventureClubShowResponseData : IDataTemplate
	{
		public int club_id;
		public string name;
		public string description;
		public string membership_mode;
		public int current_members;
		public int max_members;
		public string crest_id;
		public string language;
		public string head_id;
		public int activity;
		public int current_challenge_score;
		public int completed_challenges;
		public int overall_contribution;
		public Dictionary<string, AdventureClubsMemberResponseData> members;
	}

	public class AdventureClubsMemberResponseData : IDataTemplate
	{
		public int created_at;
		public int badges;
		public Dictionary<string, int> fb_requests_sent;
	}

	public class AdventureClubsJoinRequestResponseData : IDataTemplate
	{
		public int? my_club_id;

		public string membership_mode;
		public string crest_id;
		public string name;
		public bool success;
		public string join_request_id;

		/// <summary>
		/// Same null-to-0 mapping as the club index response.
		/// </summary>
		public int MyClubId
		{
			get { return my_club_id ?? 0; }
		}
	}

	public class AdventureClubsInviteRequestResponseData : IDataTemplate
	{
		public int? my_club_id;
		public bool success;
	}

	public class AdventureClubsTlqResponseData : IDataTemplate
	{
		public int? my_club_id;
		public bool success;
		public bool can_skip;

		public Dictionary<string, int> available_progression_reward;
		public Dictionary<string, int> available_reward;
		public bool is_in_active_challenge;

		public int last_quest_started_at;
		public int completed_quests;
		public int completed_challenges;
		public int last_challenge_participation;
		public string crest_id;
		public string last_challenge_id;
		public bool pre_quest;
		public Dictionary<string, AdventureClubsTlqTask> tasks;
		public AdventureClubsTlqChallenge challenge;
	}

	public class AdventureClubsTlqTask
	{
		public string level;
		public string action;
		public int goal;
		public int active_at;
		public int created_at;
		public int current;
		public int score;
		public bool isPrequestTask;
		public bool isSkippable;

		public Dictionary<string, int> mystery_gift;

		/// <summary>
		/// Cache behind SpeedupCost; it stays null until the property is first read.
		/// </summary>
		Resource _speedupCost;

		public Dictionary<string, int> speedup_costs;

		/// <summary>
		/// Built once from speedup_costs["cash"] and then cached, so later changes to speedup_costs
		/// are not reflected. The dictionary indexer throws KeyNotFoundException when there is no
		/// cash entry.
		/// </summary>
		public Resource SpeedupCost
		{
			get
			{
				if (_speedupCost == null)
					_speedupCost = new Resource(ResourceType.Currency, 1, speedup_costs["cash"]);

				return _speedupCost;
			}
		}

		/// <summary>
		/// Returns false both when mystery_gift is null and when it is empty.
		/// </summary>
		public bool HasRewards()
		{
			return mystery_gift != null && mystery_gift.Count > 0;
		}
	}

	public class AdventureClubsTlqChallenge
	{
		public string theme;
		public string next_theme;
		public Dictionary<string, int> rewards;
		public bool show_rewards;
		public int active_at;
		public int ends_at;
		public int goal;
		public int overall_contribution;
		public List<AdventureClubsTlqProgressionReward> progression;
		public Dictionary<string, AdventureClubsTlqMember> members;

		/// <summary>
		/// Reads the iso_item reward and returns the int as its decimal string, so 42 becomes "42";
		/// it throws KeyNotFoundException when that key is missing.
		/// </summary>
		public string QuestRewardId
		{
			get { return rewards["iso_item"].ToString(); }
		}

		/// <summary>
		/// Seconds between ends_at and the current UTC epoch time. The result goes negative once
		/// ends_at has passed: ends_at 1000 read at time 1060 gives minus 60 seconds.
		/// </summary>
		public TimeSpan TimeLeft()
		{
			return TimeSpan.FromSeconds(ends_at - Time.UtcNowEpoch);
		}
	}

	public class AdventureClubsTlqProgressionReward
	{
		public enum State
		{
			Locked,
			Unlocked,
			Claimed,
			Missed
		}

		public int score;
		public State state;
		public Dictionary<string, int> rewards;
	}

	public class AdventureClubsTlqMember
	{
		public int contribution;
		public int created_at;
		public string MemberId { get; set; }
		public FBUser FBUser { get; set; }
	}

	public class AdventureClubsChatDeleteMessageResponse : IDataTemplate
	{
		public ChatMessageData chat_message;
		public int my_club_id;
		public bool is_head;
		public bool success;
	}

	public class AdventureClubsChatResponse : IDataTemplate
	{
		public string reason;
		public List<ChatMessageData> chat_messages;
		public int? my_club_id;
		public int limit;
		public bool is_head;
		public bool success;
	}

	public class ChatMessageData
	{
		public const string USER_MESSAGE = "user_message";
		public const string SERVICE_MESSAGE = "service_message";

		public int id;
		public bool is_deleted;
		public string body;
		public string sender_id;
		public string type;
		public int timestamp;
	}

	public class SystemMessageBody
	{
		public string action;
	}

	/// <summary>
	/// Keeps the raw body in the exception's Data under html-response, so it stays attached to the
	/// exception wherever the exception goes.
	/// </summary>
	public class HtmlRespsonseException : Exception
	{
		public HtmlRespsonseException(string response) : base("Received HTML response from backend.")
		{
			Data["html-response"] = response;
		}
	}

	public class MaintenanceException : Exception
	{
		/// <summary>
		/// CheckForMaintenance in AbstractBackendService throws this exception when a non-empty
		/// response contains this text in any letter case. That check runs before the response is
		/// parsed or validated.
		/// </summary>
		public const string SAFE_WORD = "theserverisdownandweareworkingonit";
	}

	/// <summary>
	/// The URL and form data are fixed at construction, while response is a settable field filled
	/// in afterwards. When the routine has no error of its own,
	/// DispatchExceptionAndYieldForeverRoutine copies all three into the dispatched exception's
	/// Data.
	/// </summary>
	public class RequestResponse
	{
		public readonly string requestUrl;
		public readonly string requestFormData;
		public string response;

		public RequestResponse(string requestUrl, string requestData)
		{
			this.requestUrl = requestUrl;
			this.requestFormData = requestData;
		}
	}
}
