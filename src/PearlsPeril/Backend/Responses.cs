/*
 * Reply shapes that backend JSON is parsed into, with public snake_case fields matching the keys,
 * plus a few helpers that derive state from the parsed values. GiftRedeemResponse turns its error
 * text into an enum, FBBackendUser judges recent activity from last_active, and FbAppRequest
 * lazily parses its embedded data string and uses the result for type and expiry checks.
 */
using System;
using System.Collections.Generic;
using PearlsPeril.Logging;
using PearlsPeril.AdventureClubs;
using PearlsPeril.GameState;
using PearlsPeril.Island;
using PearlsPeril.Shared;
using static PearlsPeril.Shared.PPAdapters;

namespace PearlsPeril.Backend
{
	public class EnergyPurchaseResponse : IDataTemplate
	{
		public int status;
		public bool success;
		public string error;
	}

	public class InitResponse
	{
		public string user_id;
		public string token;
	}

	public class FacebookCache
	{
		public string facebookId;
		public string alsanorToken;
	}

	public class FacebookInitResponse
	{
		public string token;
		public int dev_user_prestige;
	}

	public class GiftRedeemResponse
	{
		public const string EXPIRED_ERROR_MESSAGE = "expired";
		public const string ALREADY_REDEEMED_ERROR_MESSAGE = "already redeemed";
		public const string GIFT_CODE_EMPTY_ERROR_MESSAGE = "gift code empty";

		public enum InvalidationReason
		{
			None,
			Expired,
			AlreadyRedeemed,
			InvalidCode,
			EmptyGiftCode
		}

		public Dictionary<string, int> changes;
		public InvalidationReason invalidationReason;
		public string error;

		/// <summary>
		/// A receipt counts as valid exactly when error is null or empty.
		/// </summary>
		public bool IsReceiptValid
		{
			get
			{
				return string.IsNullOrEmpty(error);
			}
		}


		/// <summary>
		/// invalidationReason keeps its default None until this method is called. Validity is
		/// checked first, so Equals is never called on a null error. Matching is exact and
		/// case-sensitive: "expired" gives Expired, while "Expired" or any unknown text gives
		/// InvalidCode.
		/// </summary>
		public void UpdateInvalidationReason()
		{
			if (IsReceiptValid)
				this.invalidationReason = InvalidationReason.None;

			else if (error.Equals(GiftRedeemResponse.EXPIRED_ERROR_MESSAGE))
				this.invalidationReason = InvalidationReason.Expired;

			else if (error.Equals(GiftRedeemResponse.ALREADY_REDEEMED_ERROR_MESSAGE))
				this.invalidationReason = InvalidationReason.AlreadyRedeemed;

			else if (error.Equals(GiftRedeemResponse.GIFT_CODE_EMPTY_ERROR_MESSAGE))
				this.invalidationReason = InvalidationReason.EmptyGiftCode;

			else
				this.invalidationReason = InvalidationReason.InvalidCode;
		}
	}

	public class FBBackEndUsersResponse
	{
		public List<FBBackendUser> friends;
	}

	public class FBBackendUser
	{
		public string uid;

		public int badges;
		public int last_active;

		public int energy_sent;
		public int energy_ask;
		public int send_gift;
		public int chapter_unlock;
		public int send_ticket;
		public int ask_ticket;
		public int tournament_unlocked;
		public int ask_collection_item;
		public int send_invite;
		public int adventure_club_invite;

		public AdventureClubsFriendData adventure_club;

		/// <summary>
		/// TimeSpan.Days truncates, so a user last active 6 days 23 hours ago counts as active, but
		/// one last active exactly 7 days ago does not. A last_active in the future gives negative
		/// days and also counts as active.
		/// </summary>
		public bool IsActivePlayer
		{
			get
			{
				return TimeSpan.FromSeconds(Time.UtcNowEpoch - this.last_active).Days < 7;
			}
		}
	}

	public class AdventureClubsFriendData
	{
		public int id;
		public string membership_mode;
		public string crest_id;
		public int max_members;
		public int current_members;
	}

	public class FBRequestPrepareResponse
	{
		public FBRequestPrepareDataResponse data;
	}

	public class FbAppRequestsResult
	{
		/// <summary>
		/// Starts as an empty array rather than null.
		/// </summary>
		public FbAppRequest[] data = new FbAppRequest[0];
	}

	public class FbAppRequest
	{
		public string created_time;
		public string data;
		public string id;
		public string message;
		public FBAppRequestFriend from;
		public FBAppRequestFriend to;

		private FBRequestPrepareDataResponse _parsedData;

		/// <summary>
		/// Parses the data string on first read and caches the result; if the parse yields null,
		/// the next read tries again.
		/// </summary>
		public FBRequestPrepareDataResponse Data
		{
			get
			{
				if (_parsedData == null)
					this._parsedData = Json.ToObject<FBRequestPrepareDataResponse>(this.data);

				return _parsedData;
			}
		}

		/// <summary>
		/// Parses the enum name from Data.type on every read; Enum.Parse is case-sensitive here and
		/// throws ArgumentException for a name the enum lacks.
		/// </summary>
		public FacebookRequestService.RequestType Type
		{
			get
			{
				return (FacebookRequestService.RequestType)Enum.Parse(typeof(FacebookRequestService.RequestType), this.Data.type);
			}
		}

		/// <summary>
		/// IsValid is checked first, so a request with no data string counts as expired without any
		/// parsing. Otherwise expire_at acts as an offset from created_at: with created_at 1000 and
		/// expire_at 3600, the request is expired at time 4601 but not at 4600.
		/// </summary>
		public bool IsExpired(int time)
		{
			return !IsValid || Data.created_at+Data.expire_at < time;
		}

		public bool IsValid
		{
			get
			{
				return this.data != null;
			}
		}
	}

	public class FBAppRequestFriend
	{
		public string name;
		public string id;
	}

	public class FBRequestPrepareDataResponse
	{
		public int created_at;
		public int expire_at;
		public string sender;
		public string type;
		public string spec;
		public string sig;
	}

	public class StatusResponse
	{
		public string status;
	}

	public class BootstrapResponse
	{
		public string min_version;
		public string patched_config_url;
		public string polly_url;
		public string magic_8_ball_host;
		public string sbs_assets_fallback_host;
		public string sbs_manifest_primary_url;
		public string sbs_manifest_secondary_url;
		public bool use_old_authentication;
		public Dictionary<string, Dictionary<string, string>> service_status;
	}

	public class AcceptAllRequestsResponse
	{
		public AcceptAllRequestsResponseChanges changes;
	}

	public class AcceptAllRequestsResponseChanges
	{
		public int coins;
		public int energy;
		public int ticket;
	}

	public class VerifyReceiptResponse
	{
		public bool success;
		public bool old_receipt;
		public string reason;
		public List<ResourceEntry> reservations;
	}

	public class RewardUserResponse
	{
		public bool available;
	}
}
