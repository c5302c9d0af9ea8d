/*
 * Turns game actions into backend requests: each public method packs its arguments into a request
 * body (SimpleRequestData, a plain dictionary or a dedicated request-data object), or into a
 * separate string dictionary passed as CallRoutine's fourth argument, and hands it to CallRoutine
 * with an endpoint path and a BackendRequestAction. Most paths start with
 * /[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/, while bootstrap, setup, fbsetup, init and fbinit go
 * to bare /android/ paths. Results come back in one of four shapes: a typed Wooroutine from
 * CheckResponseTyped, a Wooroutine<bool> from CheckResponse, a CheckResponse whose routine is
 * discarded by void methods, or a custom iterator (club create/update, gift redeem) started on
 * wooroutineRunner. Apart from constants the class declares no fields; it reads playerPrefsService
 * for signing ids, ppTime for timestamps and UTC offset, and wooroutineRunner to start routines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PearlsPeril.AdventureClubs;
using PearlsPeril.GameState;
using PearlsPeril.Shared;
using UnityEngine;
using Alsanor.Coroutines;
using PearlsPeril.EnergyShop;
using PearlsPeril.Shop;
using PearlsPeril.Config;
using PearlsPeril.Island;
using PearlsPeril.MultiFriendSelector;

namespace PearlsPeril.Backend
{
	/// <summary>
	/// One instance serves all of these feature interfaces; the methods below group by path prefix
	/// (adventure_clubs, android, collection, fb_request, game, scene, daily_puzzle, purchase, iso,
	/// building, tournament and others), and the BackendRequestAction chosen per call is
	/// independent of whether a typed result is returned.
	/// </summary>
	public class BackendService : AbstractBackendService, IAdventureClubsBackendService, IBootstrapBackendService, ICollectionsBackendService, IFacebookBackendService, IGeneralBackendService, IIsoBackendService, ITournamentBackendService, IBackendService
	{
		/// <summary>
		/// AFTER has the same text as the key AdventureClubsChatPostMessage sends its timestamp
		/// under; AdventureClubsChatGetMessages takes its key from the caller, so either AFTER or
		/// BEFORE fits there.
		/// </summary>
		public const string AFTER = "after";

		public const string BEFORE = "before";

		/// <summary>
		/// The request methods below write their key strings as literals rather than through these
		/// constants, so renaming a constant does not change what is sent; a key change has to be
		/// made at each literal.
		/// </summary>
		private const string REQUEST_IDS = "request_ids";

		private const string LANGUAGE = "language";

		private const string CLUBS_TO_INCLUDE = "clubs_to_include";

		private const string CLUB_ID = "club_id";

		private const string FORCE = "force";

		private const string CLUB = "club";

		private const string NAME = "name";

		private const string DESCRIPTION = "description";

		private const string MEMBERSHIP_MODE = "membership_mode";

		private const string CREST_ID = "crest_id";

		/// <summary>
		/// Same value as the literal 10 passed as the last CallRoutine argument by Bootstrap,
		/// Setup, FacebookSetup, Init and Start; those calls use the literal, not this constant.
		/// </summary>
		public const int TIMEOUT_FOR_REQUESTS_THAT_CAN_TIME_OUT = 10;

		private const string INVITED_USER_IDS = "invited_user_ids";

		private const string BROKEN_USER_ID = "broken_user_id";

		private const string BODY = "body";

		private const string CREATED_AT = "created_at";

		public const string USER_ID = "user_id";

		public const string FACEBOOK_ID = "facebook_id";

		public const string ACCESS_TOKEN = "access_token";

		/// <summary>
		/// The dev_sig and dev_user_id keys used by FacebookInit and Sync begin with this prefix,
		/// written out in full at each use.
		/// </summary>
		public const string DEVICE_PREFIX = "dev_";

		public const string ID = "id";

		public const string PLAYERS = "players";

		public const string RECEIVERS = "receivers";

		public const string SPEC = "spec";

		public const string TYPE = "type";

		private const string ACCOUNT = "account";

		private const string CODE = "code";

		private const string FRIENDS = "friends";

		private const string ACHIEVEMENT_ID = "achievement_id";

		private const string MISSION_ID = "mission_id";

		private const string SCENE_ID = "scene_id";

		private const string CHAPTER_ID = "chapter_id";

		private const string TIME = "time";

		private const string ITEM = "item";

		private const string WATCHED_AD = "watched_ad";

		private const string PRICE = "price";

		private const string CURRENCY = "currency";

		private const string PRODUCT_ID = "product_id";

		private const string TRANSACTION_ID = "transaction_id";

		private const string SIGNATURE = "signature";

		private const string TRACKING_PARAMS = "tracking_params";

		private const string RECEIPT = "receipt";

		private const string RECEIPT_DATA = "receipt_data";

		private const string SALE_ID = "sale_id";

		public const string TOURNAMENT_ID = "tournament_id";

		public const string SCORE = "score";

		public const string SKIP_TICKET = "skip_ticket";

		/// <summary>
		/// Sends no body (null data) as ReadAndWrite; CheckResponseTyped turns the response into
		/// AdventureClubRequestsResponseData.
		/// </summary>
		public Wooroutine<AdventureClubRequestsResponseData> AdventureClubRequests()
		{
			Wooroutine<RequestResponse> value = CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/adventure_clubs_requests/index", BackendRequestAction.ReadAndWrite, null);
			return CheckResponseTyped<AdventureClubRequestsResponseData>(value);
		}

		/// <summary>
		/// Only each entry's request_id is sent, as an array in list order; an empty list sends an
		/// empty array, and a null list makes Select throw ArgumentNullException before any request
		/// is built.
		/// </summary>
		public Wooroutine<AdventureClubAcceptRequestsResponseData> AcceptAdventureClubRequests(List<AdventureClubRequest> requests)
		{
			SimpleRequestData simpleRequestData = new SimpleRequestData();
			simpleRequestData.Add("request_ids", requests.Select((AdventureClubRequest request) => request.request_id).ToArray());
			SimpleRequestData data = simpleRequestData;
			Wooroutine<RequestResponse> value = CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/adventure_clubs_requests/accept", BackendRequestAction.ReadAndWrite, data);
			return CheckResponseTyped<AdventureClubAcceptRequestsResponseData>(value);
		}

		/// <summary>
		/// Same body shape and rules as AcceptAdventureClubRequests; only the path and the response
		/// type differ.
		/// </summary>
		public Wooroutine<AdventureClubRejectRequestsResponseData> RejectAdventureClubRequests(List<AdventureClubRequest> requests)
		{
			SimpleRequestData simpleRequestData = new SimpleRequestData();
			simpleRequestData.Add("request_ids", requests.Select((AdventureClubRequest request) => request.request_id).ToArray());
			SimpleRequestData data = simpleRequestData;
			Wooroutine<RequestResponse> value = CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/adventure_clubs_requests/reject", BackendRequestAction.ReadAndWrite, data);
			return CheckResponseTyped<AdventureClubRejectRequestsResponseData>(value);
		}

		/// <summary>
		/// language goes as its ISO code via ToIsoCode, and friendAdventureClubIds is added
		/// unchanged under clubs_to_include.
		/// </summary>
		public Wooroutine<AdventureClubsIndexResponseData> AdventureClubsIndex(AlsanorSystemLanguage language, List<int> friendAdventureClubIds)
		{
			SimpleRequestData simpleRequestData = new SimpleRequestData();
			simpleRequestData.Add("language", language.ToIsoCode());
			simpleRequestData.Add("clubs_to_include", friendAdventureClubIds);
			SimpleRequestData data = simpleRequestData;
			Wooroutine<RequestResponse> value = CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/adventure_clubs/index", BackendRequestAction.Read, data);
			return CheckResponseTyped<AdventureClubsIndexResponseData>(value);
		}

		public Wooroutine<AdventureClubsShowResponseData> AdventureClubsShow(int clubId)
		{
			SimpleRequestData simpleRequestData = new SimpleRequestData();
			simpleRequestData.Add("club_id", clubId);
			SimpleRequestData data = simpleRequestData;
			Wooroutine<RequestResponse> value = CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/adventure_clubs/show", BackendRequestAction.Read, data);
			return CheckResponseTyped<AdventureClubsShowResponseData>(value);
		}

		/// <summary>
		/// force defaults to false but is always added, so the body always holds both club_id and
		/// force; sent as Read, while remove_member and update use ReadAndWrite.
		/// </summary>
		public Wooroutine<AdventureClubsJoinRequestResponseData> AdventureClubsJoin(int clubId, bool force = false)
		{
			SimpleRequestData simpleRequestData = new SimpleRequestData();
			simpleRequestData.Add("club_id", clubId);
			simpleRequestData.Add("force", force);
			SimpleRequestData data = simpleRequestData;
			Wooroutine<RequestResponse> value = CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/adventure_clubs/join", BackendRequestAction.Read, data);
			return CheckResponseTyped<AdventureClubsJoinRequestResponseData>(value);
		}

		/// <summary>
		/// Sends the same remove_member request as AdventureClubsLeaveClub. The two differ only in
		/// whose user id the caller passes. A failed answer is reported as an error and the call
		/// never finishes, so the caller goes on only after the removal is confirmed.
		/// </summary>
		public IEnumerator AdventureClubsExpel(int clubId, string userId)
		{
			SimpleRequestData data = new SimpleRequestData
			{
				{
					"club_id",
					clubId
				},
				{ "user_id", userId }
			};
			Wooroutine<RequestResponse> routine = CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/adventure_clubs/remove_member", BackendRequestAction.ReadAndWrite, data);
			yield return CheckResponse(routine);
		}

		/// <summary>
		/// The club fields go nested under one club key, giving a body of the form {club: {name,
		/// description, language, membership_mode, crest_id}}, with the membership type sent as its
		/// BackendCallValue. The answer goes through CheckCreateAdventureClubResponse instead of
		/// CheckResponseTyped, so a response that parses only as the error type comes back with
		/// FailureResponseData set.
		/// </summary>
		public Wooroutine<AdventureClubsCreateClubResponseData> CreateAdventureClub(string name, string description, AlsanorSystemLanguage language, MembershipType membershipType, string crestId)
		{
			SimpleRequestData simpleRequestData = new SimpleRequestData();
			SimpleRequestData simpleRequestData2 = simpleRequestData;
			string key = "club";
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary.Add("name", name);
			dictionary.Add("description", description);
			dictionary.Add("language", language.ToIsoCode());
			dictionary.Add("membership_mode", membershipType.BackendCallValue);
			dictionary.Add("crest_id", crestId);
			// simpleRequestData2 refers to the same object as simpleRequestData, so this adds the
			// nested club dictionary to the body sent below.
			simpleRequestData2.Add(key, dictionary);
			SimpleRequestData data = simpleRequestData;
			Wooroutine<RequestResponse> routine = CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/adventure_clubs/create", BackendRequestAction.Read, data);
			IEnumerator enumerator = CheckCreateAdventureClubResponse(routine);
			return wooroutineRunner.StartWooroutine<AdventureClubsCreateClubResponseData>(enumerator);
		}

		/// <summary>
		/// Same nested club shape as CreateAdventureClub but without name, and club_id sits beside
		/// club at the top level; it reuses the create parser and result type, so success is read
		/// as a club show and failure as a create error, and it is sent as ReadAndWrite where
		/// create uses Read.
		/// </summary>
		public Wooroutine<AdventureClubsCreateClubResponseData> UpdateAdventureClub(int clubId, string description, AlsanorSystemLanguage language, MembershipType membershipType, string crestId)
		{
			SimpleRequestData simpleRequestData = new SimpleRequestData();
			simpleRequestData.Add("club_id", clubId);
			SimpleRequestData simpleRequestData2 = simpleRequestData;
			string key = "club";
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary.Add("description", description);
			dictionary.Add("language", language.ToIsoCode());
			dictionary.Add("membership_mode", membershipType.BackendCallValue);
			dictionary.Add("crest_id", crestId);
			simpleRequestData2.Add(key, dictionary);
			SimpleRequestData data = simpleRequestData;
			Wooroutine<RequestResponse> routine = CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/adventure_clubs/update", BackendRequestAction.ReadAndWrite, data);
			IEnumerator enumerator = CheckCreateAdventureClubResponse(routine);
			return wooroutineRunner.StartWooroutine<AdventureClubsCreateClubResponseData>(enumerator);
		}

		/// <summary>
		/// Builds the same body and path as AdventureClubsExpel and likewise yields CheckResponse's
		/// routine, so a caller iterating this finishes only when that routine does.
		/// </summary>
		public IEnumerator AdventureClubsLeaveClub(int clubId, string userId)
		{
			SimpleRequestData data = new SimpleRequestData
			{
				{
					"club_id",
					clubId
				},
				{ "user_id", userId }
			};
			Wooroutine<RequestResponse> routine = CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/adventure_clubs/remove_member", BackendRequestAction.ReadAndWrite, data);
			yield return CheckResponse(routine);
		}

		/// <summary>
		/// ids go unchanged under invited_user_ids, as Read, to the adventure_clubs_requests
		/// send_invites path.
		/// </summary>
		public Wooroutine<AdventureClubsInviteRequestResponseData> AdventureClubsInviteMembers(string[] ids)
		{
			SimpleRequestData simpleRequestData = new SimpleRequestData();
			simpleRequestData.Add("invited_user_ids", ids);
			SimpleRequestData data = simpleRequestData;
			Wooroutine<RequestResponse> value = CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/adventure_clubs_requests/send_invites", BackendRequestAction.Read, data);
			return CheckResponseTyped<AdventureClubsInviteRequestResponseData>(value);
		}

		/// <summary>
		/// Starts the raw request routine on wooroutineRunner without CheckResponse or
		/// CheckResponseTyped, so no parsed result or failure reaches the caller and nothing is
		/// returned to wait on.
		/// </summary>
		public void AdventureClubsRemoveInvalidFbUserFromClub(string brokenUserId)
		{
			SimpleRequestData simpleRequestData = new SimpleRequestData();
			simpleRequestData.Add("broken_user_id", brokenUserId);
			SimpleRequestData data = simpleRequestData;
			Wooroutine<RequestResponse> value = CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/adventure_clubs/remove_invalid_fb_user", BackendRequestAction.Read, data);
			wooroutineRunner.StartCoroutine(value);
		}

		/// <summary>
		/// Tries the success shape first: text that parses as AdventureClubsShowResponseData
		/// becomes SuccessResponseData. Otherwise the text is parsed as
		/// AdventureClubsCreateErrorResponseData into FailureResponseData, and text that fits
		/// neither shape rethrows inside the callback given to
		/// GetRoutineResponseAndHandleExceptionsThrownInCallbackAction together with retries. The
		/// final yield hands the response object out of the iterator.
		/// </summary>
		private IEnumerator CheckCreateAdventureClubResponse(Wooroutine<RequestResponse> routine, int retries = 0)
		{
			AdventureClubsCreateClubResponseData response = new AdventureClubsCreateClubResponseData();
			yield return GetRoutineResponseAndHandleExceptionsThrownInCallbackAction(routine, delegate
			{
				// The callback captures the response variable itself, so the reassignment in the
				// catch below is what the final yield returns.
				string responseText = routine.ReturnValue.response;
				try
				{
					response.SuccessResponseData = PPAdapters.Json.ToObject<AdventureClubsShowResponseData>(responseText);
				}
				catch
				{
					// If the success parse threw, SuccessResponseData was never assigned; the
					// fresh object leaves only FailureResponseData to be filled.
					response = new AdventureClubsCreateClubResponseData();
					try
					{
						response.FailureResponseData = PPAdapters.Json.ToObject<AdventureClubsCreateErrorResponseData>(responseText);
					}
					catch (Exception ex)
					{
						throw ex;
					}
				}
			}, retries);
			yield return response;
		}

		/// <summary>
		/// The timestamp goes under the key the caller supplies, so the same path serves any query
		/// key the backend accepts, such as the texts in AFTER or BEFORE.
		/// </summary>
		public Wooroutine<AdventureClubsChatResponse> AdventureClubsChatGetMessages(int timestamp, string paramName)
		{
			SimpleRequestData simpleRequestData = new SimpleRequestData();
			simpleRequestData.Add(paramName, timestamp);
			SimpleRequestData data = simpleRequestData;
			Wooroutine<RequestResponse> value = CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/adventure_clubs_chat/get_messages", BackendRequestAction.Read, data);
			return CheckResponseTyped<AdventureClubsChatResponse>(value);
		}

		/// <summary>
		/// The timestamp is always sent under after, and the answer has the same
		/// AdventureClubsChatResponse type that AdventureClubsChatGetMessages returns.
		/// </summary>
		public Wooroutine<AdventureClubsChatResponse> AdventureClubsChatPostMessage(string message, int timestamp)
		{
			SimpleRequestData simpleRequestData = new SimpleRequestData();
			simpleRequestData.Add("body", message);
			simpleRequestData.Add("after", timestamp);
			SimpleRequestData data = simpleRequestData;
			Wooroutine<RequestResponse> value = CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/adventure_clubs_chat/post_message", BackendRequestAction.ReadAndWrite, data);
			return CheckResponseTyped<AdventureClubsChatResponse>(value);
		}

		/// <summary>
		/// Deletes by numeric message id and returns the delete-specific response type rather than
		/// the chat list type.
		/// </summary>
		public Wooroutine<AdventureClubsChatDeleteMessageResponse> AdventureClubsChatDeleteMessage(int id)
		{
			SimpleRequestData simpleRequestData = new SimpleRequestData();
			simpleRequestData.Add("id", id);
			SimpleRequestData data = simpleRequestData;
			Wooroutine<RequestResponse> value = CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/adventure_clubs_chat/delete_message", BackendRequestAction.ReadAndWrite, data);
			return CheckResponseTyped<AdventureClubsChatDeleteMessageResponse>(value);
		}

		/// <summary>
		/// Carries no body yet is sent as ReadAndWrite, like each of the seven
		/// adventure_clubs_quest calls here; all seven return AdventureClubsTlqResponseData.
		/// </summary>
		public Wooroutine<AdventureClubsTlqResponseData> AdventureClubsTlqShow()
		{
			Wooroutine<RequestResponse> value = CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/adventure_clubs_quest/show", BackendRequestAction.ReadAndWrite, null);
			return CheckResponseTyped<AdventureClubsTlqResponseData>(value);
		}

		public Wooroutine<AdventureClubsTlqResponseData> AdventureClubsTlqStart()
		{
			Wooroutine<RequestResponse> value = CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/adventure_clubs_quest/start", BackendRequestAction.ReadAndWrite, null);
			return CheckResponseTyped<AdventureClubsTlqResponseData>(value);
		}

		/// <summary>
		/// level goes under the key held in LEVEL and createdAt under created_at;
		/// AdventureClubsTlqSkipTask and AdventureClubsTlqSpeedupTask send the same two keys and
		/// differ only in path.
		/// </summary>
		public Wooroutine<AdventureClubsTlqResponseData> AdventureClubsTlqContribute(string level, int createdAt)
		{
			SimpleRequestData simpleRequestData = new SimpleRequestData();
			simpleRequestData.Add(LEVEL, level);
			simpleRequestData.Add("created_at", createdAt);
			SimpleRequestData data = simpleRequestData;
			Wooroutine<RequestResponse> value = CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/adventure_clubs_quest/contribute_task", BackendRequestAction.ReadAndWrite, data);
			return CheckResponseTyped<AdventureClubsTlqResponseData>(value);
		}

		public Wooroutine<AdventureClubsTlqResponseData> AdventureClubsTlqSkipTask(string level, int createdAt)
		{
			SimpleRequestData simpleRequestData = new SimpleRequestData();
			simpleRequestData.Add(LEVEL, level);
			simpleRequestData.Add("created_at", createdAt);
			SimpleRequestData data = simpleRequestData;
			Wooroutine<RequestResponse> value = CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/adventure_clubs_quest/skip_task", BackendRequestAction.ReadAndWrite, data);
			return CheckResponseTyped<AdventureClubsTlqResponseData>(value);
		}

		public Wooroutine<AdventureClubsTlqResponseData> AdventureClubsTlqSpeedupTask(string level, int createdAt)
		{
			SimpleRequestData simpleRequestData = new SimpleRequestData();
			simpleRequestData.Add(LEVEL, level);
			simpleRequestData.Add("created_at", createdAt);
			SimpleRequestData data = simpleRequestData;
			Wooroutine<RequestResponse> value = CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/adventure_clubs_quest/speedup_task", BackendRequestAction.ReadAndWrite, data);
			return CheckResponseTyped<AdventureClubsTlqResponseData>(value);
		}

		public Wooroutine<AdventureClubsTlqResponseData> AdventureClubsTlqClaimProgressionReward()
		{
			Wooroutine<RequestResponse> value = CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/adventure_clubs_quest/claim_progression_rewards", BackendRequestAction.ReadAndWrite, null);
			return CheckResponseTyped<AdventureClubsTlqResponseData>(value);
		}

		public Wooroutine<AdventureClubsTlqResponseData> AdventureClubsTlqClaimFinalReward()
		{
			Wooroutine<RequestResponse> value = CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/adventure_clubs_quest/claim_final_rewards", BackendRequestAction.ReadAndWrite, null);
			return CheckResponseTyped<AdventureClubsTlqResponseData>(value);
		}

		/// <summary>
		/// The path has no session or transaction segments; the fourth argument is null and the
		/// trailing 10 matches TIMEOUT_FOR_REQUESTS_THAT_CAN_TIME_OUT.
		/// </summary>
		public Wooroutine<BootstrapResponse> Bootstrap()
		{
			Wooroutine<RequestResponse> value = CallRoutine("/android/bootstrap", BackendRequestAction.Read, null, null, 10);
			return CheckResponseTyped<BootstrapResponse>(value);
		}

		/// <summary>
		/// Its parameters go in the fourth CallRoutine argument, a string dictionary, with the body
		/// left null. The SIG entry comes from GetUserSig, which signs the stored Auth user and
		/// token ids, not the userId argument.
		/// </summary>
		public Wooroutine<SetupResponseData> Setup(string userId)
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			dictionary["user_id"] = userId;
			dictionary[SIG] = GetUserSig();
			Dictionary<string, string> value = dictionary;
			Wooroutine<RequestResponse> value2 = CallRoutine("/android/setup", BackendRequestAction.Read, null, value, 10);
			return CheckResponseTyped<SetupResponseData>(value2);
		}

		/// <summary>
		/// Same as Setup except that the id is sent as facebook_id to the fbsetup path.
		/// </summary>
		public Wooroutine<SetupResponseData> FacebookSetup(string facebookId)
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			dictionary["facebook_id"] = facebookId;
			dictionary[SIG] = GetUserSig();
			Dictionary<string, string> value = dictionary;
			Wooroutine<RequestResponse> value2 = CallRoutine("/android/fbsetup", BackendRequestAction.Read, null, value, 10);
			return CheckResponseTyped<SetupResponseData>(value2);
		}

		public Wooroutine<InitResponse> Init()
		{
			Wooroutine<RequestResponse> value = CallRoutine("/android/init", BackendRequestAction.Read, null, null, 10);
			return CheckResponseTyped<InitResponse>(value);
		}

		/// <summary>
		/// dev_user_id is added only when deviceUserId is neither null nor empty, so otherwise the
		/// key is absent, while dev_sig is always sent. This call passes no timeout to CallRoutine
		/// but hands retries to CheckResponseTyped.
		/// </summary>
		public Wooroutine<FacebookInitResponse> FacebookInit(string facebookId, string facebookToken, string deviceUserId, int retries)
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			dictionary["facebook_id"] = facebookId;
			dictionary["access_token"] = facebookToken;
			dictionary["dev_sig"] = GetUserSig();
			if (!string.IsNullOrEmpty(deviceUserId))
			{
				dictionary["dev_user_id"] = deviceUserId;
			}
			Dictionary<string, string> value = dictionary;
			Wooroutine<RequestResponse> value2 = CallRoutine("/android/fbinit", BackendRequestAction.Read, null, value);
			return CheckResponseTyped<FacebookInitResponse>(value2, retries);
		}

		/// <summary>
		/// Session-scoped, yet it passes the same 10 as the bare android calls, and it returns the
		/// StartResponseData type that Sync also returns.
		/// </summary>
		public Wooroutine<StartResponseData> Start()
		{
			Wooroutine<RequestResponse> value = CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/game/start", BackendRequestAction.Read, null, null, 10);
			return CheckResponseTyped<StartResponseData>(value);
		}

		/// <summary>
		/// Throws before any request is built when DeviceAuth has no account. dev_sig is signed
		/// from the DeviceAuth user and token ids, whereas GetUserSig signs from Auth, so the
		/// signature comes from the device account rather than the current login.
		/// </summary>
		public Wooroutine<StartResponseData> Sync(string accountType, string deviceUserId)
		{
			IAuthData deviceAuth = playerPrefsService.DeviceAuth;
			if (!deviceAuth.hasAccount)
			{
				throw new Exception("no local device account found!");
			}
			SimpleRequestData data = new SimpleRequestData
			{
				{ "account", accountType },
				{ "dev_user_id", deviceUserId },
				{
					"dev_sig",
					SignatureProvider.GetSetupSignature(deviceAuth.userId, deviceAuth.tokenId)
				}
			};
			Wooroutine<RequestResponse> value = CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/android/sync", BackendRequestAction.Read, data);
			return CheckResponseTyped<StartResponseData>(value);
		}

		/// <summary>
		/// Returns the raw RequestResponse routine with no CheckResponse step, so the caller gets
		/// the unparsed response and any failure handling is left to it.
		/// </summary>
		public Wooroutine<RequestResponse> ResetProgression()
		{
			return CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/scene/reset_progression", BackendRequestAction.Write, null);
		}

		/// <summary>
		/// Signs playerPrefsService.Auth's user and token ids; Setup, FacebookSetup and
		/// FacebookInit call it each time, so the signature follows whatever Auth holds at call
		/// time.
		/// </summary>
		private string GetUserSig()
		{
			IAuthData auth = playerPrefsService.Auth;
			string setupSignature = SignatureProvider.GetSetupSignature(auth.userId, auth.tokenId);
			return setupSignature;
		}

		/// <summary>
		/// Like the other void Write methods below, the routine CheckResponse returns is discarded,
		/// so the caller gets no result to wait on or inspect.
		/// </summary>
		public void ClaimCollectionReward(string setId, string collectionId)
		{
			ClaimCollectionRewardData requestData = new ClaimCollectionRewardData(setId, collectionId);
			CheckResponse(CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/collection/claim_reward", BackendRequestAction.Write, requestData));
		}

		/// <summary>
		/// Sends an explicit DefaultEmptyData body instead of null, unlike
		/// MarkDecorationTutorialCompleted and CompleteIslandExpansionTutorial, which pass null.
		/// </summary>
		public void ClaimMasteryReward()
		{
			DefaultEmptyData requestData = new DefaultEmptyData();
			CheckResponse(CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/collection/claim_mastery_reward", BackendRequestAction.Write, requestData));
		}

		public void ScheduleDelivery(string itemId)
		{
			ScheduleCollectionItemDeliveryData requestData = new ScheduleCollectionItemDeliveryData(itemId);
			CheckResponse(CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/collection/schedule_delivery", BackendRequestAction.Write, requestData));
		}

		public void DeliverCollectionItem()
		{
			DefaultEmptyData requestData = new DefaultEmptyData();
			CheckResponse(CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/collection/deliver", BackendRequestAction.Write, requestData));
		}

		/// <summary>
		/// Facebook ids go under players, and the answer is parsed as FBBackEndUsersResponse.
		/// </summary>
		public Wooroutine<FBBackEndUsersResponse> GetBackendFacebookFriends(List<string> friendsFbIds)
		{
			SimpleRequestData simpleRequestData = new SimpleRequestData();
			simpleRequestData.Add("players", friendsFbIds);
			SimpleRequestData data = simpleRequestData;
			Wooroutine<RequestResponse> value = CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/game/friends", BackendRequestAction.Read, data);
			return CheckResponseTyped<FBBackEndUsersResponse>(value);
		}

		/// <summary>
		/// spec is added only when IsNullOrEmpty reports false, so the key is absent for a null or
		/// empty spec; parameters travel in the fourth CallRoutine argument with a null body.
		/// </summary>
		public Wooroutine<FBRequestPrepareResponse> PrepareAppRequest(string requestType, string spec = null)
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			dictionary["type"] = requestType;
			if (!spec.IsNullOrEmpty())
			{
				dictionary["spec"] = spec;
			}
			Dictionary<string, string> send = dictionary;
			Wooroutine<RequestResponse> value = CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/fb_request/prepare", BackendRequestAction.Read, null, send);
			return CheckResponseTyped<FBRequestPrepareResponse>(value);
		}

		/// <summary>
		/// receivers are joined with commas into one string, for example u1 and u2 become "u1,u2"
		/// and an empty array becomes an empty string; a null array makes string.Join throw
		/// ArgumentNullException. spec follows the same rule as in PrepareAppRequest.
		/// </summary>
		public Wooroutine<StatusResponse> CreateAppRequest(string requestType, string[] receivers, string spec = null)
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			dictionary["type"] = requestType;
			dictionary["receivers"] = string.Join(",", receivers);
			if (!spec.IsNullOrEmpty())
			{
				dictionary["spec"] = spec;
			}
			Dictionary<string, string> send = dictionary;
			Wooroutine<RequestResponse> value = CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/fb_request/create", BackendRequestAction.Read, null, send);
			return CheckResponseTyped<StatusResponse>(value);
		}

		/// <summary>
		/// Collects each inbox entry's request.data in order into a payload list inside a plain
		/// Dictionary rather than SimpleRequestData; an empty inbox sends an empty list.
		/// </summary>
		public Wooroutine<AcceptAllRequestsResponse> AcceptAllRequestsRoutine(InboxRequests requests)
		{
			List<string> list = new List<string>();
			foreach (InboxRequest request in requests.requests)
			{
				list.Add(request.request.data);
			}
			Dictionary<string, List<string>> data = new Dictionary<string, List<string>>
			{
				{ "payload", list }
			};
			Wooroutine<RequestResponse> value = CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/fb_request/accept_all", BackendRequestAction.Read, data);
			return CheckResponseTyped<AcceptAllRequestsResponse>(value);
		}

		public Wooroutine<FriendGameData> VisitFriend(string friendId)
		{
			SimpleRequestData simpleRequestData = new SimpleRequestData();
			simpleRequestData.Add("friend_id", friendId);
			SimpleRequestData data = simpleRequestData;
			return CheckResponseTyped<FriendGameData>(CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/game/visit_friend", BackendRequestAction.Read, data));
		}

		/// <summary>
		/// Returns CheckResponse's bool routine, so the caller can wait for the write to be
		/// confirmed; the keys are reward, friend_id and id.
		/// </summary>
		public Wooroutine<bool> RewardVisit(string rewardType, string friendId, string itemId)
		{
			SimpleRequestData simpleRequestData = new SimpleRequestData();
			simpleRequestData.Add("reward", rewardType);
			simpleRequestData.Add("friend_id", friendId);
			simpleRequestData.Add("id", itemId);
			SimpleRequestData data = simpleRequestData;
			return CheckResponse(CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/game/reward_visit", BackendRequestAction.Write, data));
		}

		/// <summary>
		/// ppTime.UtcNowEpoch is read when the body is built, so the time sent is the moment of
		/// this call.
		/// </summary>
		public Wooroutine<HOSceneStartResponse> HOSceneStart(string sceneId)
		{
			SimpleRequestData simpleRequestData = new SimpleRequestData();
			simpleRequestData.Add("scene_id", sceneId);
			simpleRequestData.Add("time", ppTime.UtcNowEpoch);
			SimpleRequestData data = simpleRequestData;
			Wooroutine<RequestResponse> value = CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/scene/start", BackendRequestAction.ReadAndWrite, data);
			return CheckResponseTyped<HOSceneStartResponse>(value);
		}

		/// <summary>
		/// rewards pass through ParseHOSceneRewards before sending, so a null list throws there;
		/// eventData defaults to null and travels in the __eventHack__ field.
		/// </summary>
		public void HOSceneFinish(string sceneId, int score, int masteryScore, List<Resource> rewards, HOSceneEventData eventData = null)
		{
			HOSceneFinishData requestData = new HOSceneFinishData
			{
				scene_id = sceneId,
				score = score,
				mastery = masteryScore,
				ho_rewards = ParseHOSceneRewards(rewards),
				__eventHack__ = eventData
			};
			CheckResponse(CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/scene/finish", BackendRequestAction.Write, requestData));
		}

		/// <summary>
		/// Produces one ResourceEntry per reward in input order. type is the ResourceType name
		/// split by SplitCamelCase, with spaces turned into underscores and lowercased; if
		/// SplitCamelCase yields "Collection Item", the type becomes "collection_item". subtype is
		/// the lowercased Name, except collection items, whose subtype is item_ plus Id, so Id 42
		/// gives "item_42"; Amount is copied as is.
		/// </summary>
		private List<ResourceEntry> ParseHOSceneRewards(List<Resource> rewards)
		{
			List<ResourceEntry> list = new List<ResourceEntry>();
			foreach (Resource reward in rewards)
			{
				// Name is lowercased before the type check, so a reward whose Name is null throws
				// here even when it is a collection item.
				string text = reward.Name.ToLower();
				if (reward.Type == ResourceType.CollectionItem)
				{
					text = $"item_{reward.Id}";
				}
				ResourceEntry item = new ResourceEntry
				{
					type = reward.Type.ToString().SplitCamelCase()
						.Replace(' ', '_')
						.ToLower(),
					subtype = text,
					amount = reward.Amount
				};
				list.Add(item);
			}
			return list;
		}

		/// <summary>
		/// Sends the friend ids under friends beside scene_id; TournamentHOSceneHighscores mirrors
		/// this with tournament_id and the same response type.
		/// </summary>
		public Wooroutine<HOSceneHighscoreResponse> HOSceneHighscores(string sceneId, List<string> friendsFbIds)
		{
			SimpleRequestData simpleRequestData = new SimpleRequestData();
			simpleRequestData.Add("friends", friendsFbIds);
			simpleRequestData.Add("scene_id", sceneId);
			SimpleRequestData data = simpleRequestData;
			Wooroutine<RequestResponse> value = CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/scene/highscores", BackendRequestAction.Read, data);
			return CheckResponseTyped<HOSceneHighscoreResponse>(value);
		}

		/// <summary>
		/// PurchaseFlightCrew and FinishJournalPuzzle send the same ChapterData body and differ
		/// only in path.
		/// </summary>
		public void UnlockChapter(string chapterId)
		{
			ChapterData requestData = new ChapterData(chapterId);
			CheckResponse(CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/scene/unlock_chapter", BackendRequestAction.Write, requestData));
		}

		public void PurchaseFlightCrew(string chapterId)
		{
			ChapterData requestData = new ChapterData(chapterId);
			CheckResponse(CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/scene/purchase_chapter_friend", BackendRequestAction.Write, requestData));
		}

		/// <summary>
		/// Uses SimpleRequestData instead of ChapterData so the client time from ppTime.UtcNowEpoch
		/// can go with chapter_id.
		/// </summary>
		public void StartFlightCrewTimer(string chapterId)
		{
			SimpleRequestData simpleRequestData = new SimpleRequestData();
			simpleRequestData.Add("chapter_id", chapterId);
			simpleRequestData.Add("time", ppTime.UtcNowEpoch);
			SimpleRequestData requestData = simpleRequestData;
			CheckResponse(CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/scene/start_chapter_timer", BackendRequestAction.Write, requestData));
		}

		public void FinishJournalPuzzle(string chapterId)
		{
			ChapterData requestData = new ChapterData(chapterId);
			CheckResponse(CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/scene/finish_puzzle", BackendRequestAction.Write, requestData));
		}

		/// <summary>
		/// ppTime.GetUtcOffsetInSeconds is read when the call is made and sent as time_zone beside
		/// day; the bool routine lets the caller wait for the reward to be confirmed.
		/// </summary>
		public Wooroutine<bool> FinishDailyPuzzle(string sceneId, int day, string materialRewardName, string randomRewardId)
		{
			int utcOffsetInSeconds = ppTime.GetUtcOffsetInSeconds();
			DailyPuzzleRewardData requestData = new DailyPuzzleRewardData
			{
				scene_id = sceneId,
				day = day,
				time_zone = utcOffsetInSeconds,
				reward = materialRewardName,
				random_reward_id = randomRewardId
			};
			return CheckResponse(CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/daily_puzzle/reward", BackendRequestAction.Write, requestData));
		}

		public void Buy(int materialId, int amount)
		{
			MaterialBuyData requestData = new MaterialBuyData(materialId, amount);
			CheckResponse(CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/material/buy", BackendRequestAction.Write, requestData));
		}

		/// <summary>
		/// A Read-and-write call that parses RewardUserResponse, unlike most grant-style calls
		/// here, which return only bool or nothing.
		/// </summary>
		public Wooroutine<RewardUserResponse> VideoAdsRewardUser(string reward, int amount)
		{
			RewardUserData data = new RewardUserData(reward, amount);
			Wooroutine<RequestResponse> value = CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/video_ad/reward_user", BackendRequestAction.ReadAndWrite, data);
			return CheckResponseTyped<RewardUserResponse>(value);
		}

		/// <summary>
		/// The mission id is an int here, while AchievementClaim sends a string id.
		/// </summary>
		public void MissionClaim(int missionId)
		{
			SimpleRequestData simpleRequestData = new SimpleRequestData();
			simpleRequestData.Add("mission_id", missionId);
			SimpleRequestData requestData = simpleRequestData;
			CheckResponse(CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/mission/claim_reward", BackendRequestAction.Write, requestData));
		}

		public void AchievementClaim(string achievementId)
		{
			SimpleRequestData simpleRequestData = new SimpleRequestData();
			simpleRequestData.Add("achievement_id", achievementId);
			SimpleRequestData requestData = simpleRequestData;
			CheckResponse(CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/achievement/claim", BackendRequestAction.Write, requestData));
		}

		/// <summary>
		/// EventFinish sends the same EventData body and differs only in path.
		/// </summary>
		public void EventIntroShown(string eventId)
		{
			EventData requestData = new EventData(eventId);
			CheckResponse(CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/event/intro_shown", BackendRequestAction.Write, requestData));
		}

		public void EventFinish(string eventId)
		{
			EventData requestData = new EventData(eventId);
			CheckResponse(CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/event/finish", BackendRequestAction.Write, requestData));
		}

		/// <summary>
		/// giftId is sent under code. The answer goes through CheckGiftResponseRoutine, which calls
		/// UpdateInvalidationReason on it before the caller sees it.
		/// </summary>
		public Wooroutine<GiftRedeemResponse> RedeemGift(string giftId)
		{
			SimpleRequestData simpleRequestData = new SimpleRequestData();
			simpleRequestData.Add("code", giftId);
			SimpleRequestData data = simpleRequestData;
			Wooroutine<RequestResponse> routine = CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/gifts/claim", BackendRequestAction.Read, data);
			IEnumerator enumerator = CheckGiftResponseRoutine(routine);
			return wooroutineRunner.StartWooroutine<GiftRedeemResponse>(enumerator);
		}

		/// <summary>
		/// Waits for the typed parse, calls UpdateInvalidationReason on its ReturnValue, then
		/// yields that same object as the iterator's last value.
		/// </summary>
		private IEnumerator CheckGiftResponseRoutine(Wooroutine<RequestResponse> routine, int retries = 0)
		{
			Wooroutine<GiftRedeemResponse> responseRoutine = CheckResponseTyped<GiftRedeemResponse>(routine, retries);
			yield return responseRoutine;
			GiftRedeemResponse response = responseRoutine.ReturnValue;
			response.UpdateInvalidationReason();
			yield return response;
		}

		/// <summary>
		/// price is formatted with N2 in the current culture, so 4.99 gives "4.99" and 1234.5 gives
		/// "1,234.50" where the culture groups with commas. transaction_id falls back to productId
		/// only when transactionId is null, and sale_id is added only when the configured product
		/// has a salesConfig.
		/// </summary>
		public Wooroutine<VerifyReceiptResponse> VerifyReceipt(Transaction transaction, Product product, ConfiguredProduct configuredProduct)
		{
			SimpleRequestData simpleRequestData = new SimpleRequestData();
			simpleRequestData.Add("price", product.priceAmount.ToString("N2"));
			simpleRequestData.Add("currency", product.currencyCode);
			simpleRequestData.Add("product_id", transaction.productId);
			simpleRequestData.Add("transaction_id", transaction.transactionId ?? transaction.productId);
			simpleRequestData.Add("signature", transaction.signature);
			simpleRequestData.Add("tracking_params", transaction.trackingData);
			simpleRequestData.Add("receipt_data", transaction.receiptInBase64);
			SimpleRequestData data = simpleRequestData;
			if (configuredProduct.salesConfig != null)
			{
				// data refers to the same object as simpleRequestData, so this key joins the body
				// already built.
				data.Add("sale_id", configuredProduct.salesConfig.sale_id);
			}
			Wooroutine<RequestResponse> value = CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/android/verify_receipt", BackendRequestAction.Read, data);
			return CheckResponseTyped<VerifyReceiptResponse>(value);
		}

		/// <summary>
		/// The card type and uid go into the path, not a body: uid 3 gives a path ending in
		/// /purchase/energy/ followed by type's ToString text and /3.
		/// </summary>
		public Wooroutine<EnergyPurchaseResponse> PurchaseEnergy(EnergyProductCardType type, int uid)
		{
			string text = $"/{type}/{uid}";
			return CheckResponseTyped<EnergyPurchaseResponse>(CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/purchase/energy" + text, BackendRequestAction.ReadAndWrite, null));
		}

		/// <summary>
		/// PurchaseTicket posts the same PackPurchaseData body to the same purchase/add path.
		/// </summary>
		public Wooroutine<bool> PurchasePurposePack(int configId)
		{
			PackPurchaseData requestData = new PackPurchaseData(configId);
			return CheckResponse(CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/purchase/add", BackendRequestAction.Write, requestData));
		}

		/// <summary>
		/// utc_offset goes to the request data as its decimal string, so -3600 becomes "-3600".
		/// </summary>
		public Wooroutine<bool> PurchaseBoosterToken(string boosterTokenId, int utc_offset)
		{
			BoosterTokenPurchaseData requestData = new BoosterTokenPurchaseData(boosterTokenId, utc_offset.ToString());
			return CheckResponse(CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/purchase/booster_token", BackendRequestAction.Write, requestData));
		}

		/// <summary>
		/// A Write call that still parses a typed BoosterTokenResponseData; didWatchAd goes under
		/// watched_ad.
		/// </summary>
		public Wooroutine<BoosterTokenResponseData> ActivateBoosterToken(string boosterTokenId, bool didWatchAd)
		{
			SimpleRequestData simpleRequestData = new SimpleRequestData();
			simpleRequestData.Add("item", boosterTokenId);
			simpleRequestData.Add("watched_ad", didWatchAd);
			SimpleRequestData data = simpleRequestData;
			return CheckResponseTyped<BoosterTokenResponseData>(CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/booster_tokens/activate", BackendRequestAction.Write, data));
		}

		public void CompleteIslandExpansionTutorial()
		{
			CheckResponse(CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/iso/new_island_regions_done", BackendRequestAction.Write, null));
		}

		/// <summary>
		/// trackingParams are passed through unchanged as tracking_params; the bool routine lets
		/// the caller wait for the reservation to be confirmed.
		/// </summary>
		public Wooroutine<bool> MakeReservation(string productId, List<ResourceEntry> reservations, Dictionary<string, object> trackingParams)
		{
			ReservationData requestData = new ReservationData
			{
				product_id = productId,
				reservations = reservations,
				tracking_params = trackingParams
			};
			return CheckResponse(CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/order_reservations/create", BackendRequestAction.Write, requestData));
		}

		public void Move(IntVector2 oldPosition, IntVector2 newPosition)
		{
			MoveRequestData requestData = new MoveRequestData(oldPosition, newPosition);
			CheckResponse(CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/iso/move", BackendRequestAction.Write, requestData));
		}

		public void Create(IsoItem item)
		{
			IsoItemRequestData requestData = new IsoItemRequestData(item);
			CheckResponse(CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/iso/create", BackendRequestAction.Write, requestData));
		}

		public void Delete(IsoItem item)
		{
			BaseIsoRequestData requestData = new BaseIsoRequestData(item);
			CheckResponse(CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/iso/delete", BackendRequestAction.Write, requestData));
		}

		public void UnlockRegion(IntVector2 region)
		{
			BaseIsoRequestData requestData = new BaseIsoRequestData(region.YX);
			CheckResponse(CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/iso/unlock_region", BackendRequestAction.Write, requestData));
		}

		/// <summary>
		/// Finish and InstantFinish differ only in path; both go through the private Finish below.
		/// </summary>
		public void Finish(IsoItem item, bool discount, string reward, string secure)
		{
			Finish("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/iso/finish", item, discount, reward, secure);
		}

		public void InstantFinish(IsoItem item, bool discount, string reward, string secure)
		{
			Finish("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/iso/instant_finish", item, discount, reward, secure);
		}

		/// <summary>
		/// ppTime.UtcNowEpoch is read here, so the finish time is the moment the request is built.
		/// </summary>
		private void Finish(string endpoint, IsoItem item, bool discount, string reward, string secure)
		{
			FinishRequestData requestData = new FinishRequestData(item, discount, reward, secure, ppTime.UtcNowEpoch);
			CheckResponse(CallRoutine(endpoint, BackendRequestAction.Write, requestData));
		}

		public void FinishContract(IsoItem item)
		{
			BaseIsoRequestData requestData = new BaseIsoRequestData(item);
			CheckResponse(CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/iso/contract_finish", BackendRequestAction.Write, requestData));
		}

		public void Upgrade(IsoItem item, bool purchase)
		{
			UpgradeRequestData requestData = new UpgradeRequestData(item, purchase);
			CheckResponse(CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/iso/upgrade", BackendRequestAction.Write, requestData));
		}

		public void Store(IsoItem item)
		{
			BaseIsoRequestData requestData = new BaseIsoRequestData(item);
			CheckResponse(CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/iso/store", BackendRequestAction.Write, requestData));
		}

		/// <summary>
		/// Sends only the config id as an int to building/store, while Store sends the item itself
		/// to iso/store.
		/// </summary>
		public void StoreBuilding(IsoItem item)
		{
			BuildingStoreRequestData<int> requestData = new BuildingStoreRequestData<int>(item.Config.IdAsInt);
			CheckResponse(CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/building/store", BackendRequestAction.Write, requestData));
		}

		public void PlaceIsoItem(IsoItem item, int index)
		{
			PlaceRequestData requestData = new PlaceRequestData(item, index);
			CheckResponse(CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/iso/place", BackendRequestAction.Write, requestData));
		}

		public void PlaceBuilding(IsoItem item)
		{
			PlaceBuildingFromInventoryRequestData requestData = new PlaceBuildingFromInventoryRequestData(item);
			CheckResponse(CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/building/place", BackendRequestAction.Write, requestData));
		}

		public void PlaceRewardable(IsoItem isoItem)
		{
			PlaceRewardableFromInventoryRequestData requestData = new PlaceRewardableFromInventoryRequestData(isoItem);
			CheckResponse(CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/rewardable_iso_item/place", BackendRequestAction.Write, requestData));
		}

		public void AddRewardableToInventory(string isoItemId)
		{
			AddRewardableToInventoryRequestData requestData = new AddRewardableToInventoryRequestData(isoItemId);
			CheckResponse(CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/rewardable_iso_item/reward", BackendRequestAction.Write, requestData));
		}

		/// <summary>
		/// Purchase and PurchaseBuildingInventorySlot send the same IndexRequestData but return
		/// bool routines; Sell discards its result.
		/// </summary>
		public void Sell(int index)
		{
			IndexRequestData requestData = new IndexRequestData(index);
			CheckResponse(CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/iso/sell", BackendRequestAction.Write, requestData));
		}

		public Wooroutine<bool> Purchase(int index)
		{
			IndexRequestData requestData = new IndexRequestData(index);
			return CheckResponse(CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/iso/purchase", BackendRequestAction.Write, requestData));
		}

		public Wooroutine<bool> PurchaseBuildingInventorySlot(int index)
		{
			IndexRequestData requestData = new IndexRequestData(index);
			return CheckResponse(CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/building/purchase", BackendRequestAction.Write, requestData));
		}

		/// <summary>
		/// UnlockBuildingInventory sends the same UnlockInventoryRequestData and differs only in
		/// path.
		/// </summary>
		public void UnlockInventory()
		{
			UnlockInventoryRequestData requestData = new UnlockInventoryRequestData();
			CheckResponse(CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/iso/unlock_inventory", BackendRequestAction.Write, requestData));
		}

		public void UnlockBuildingInventory()
		{
			UnlockInventoryRequestData requestData = new UnlockInventoryRequestData();
			CheckResponse(CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/building/unlock_inventory", BackendRequestAction.Write, requestData));
		}

		public void MarkDecorationTutorialCompleted()
		{
			CheckResponse(CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/iso/deco_lite_tutorial_done", BackendRequestAction.Write, null));
		}

		/// <summary>
		/// fromVideoAd is sent under skip_ticket.
		/// </summary>
		public Wooroutine<bool> TournamentHOSceneStart(string tournamentId, bool fromVideoAd)
		{
			SimpleRequestData simpleRequestData = new SimpleRequestData();
			simpleRequestData.Add("tournament_id", tournamentId);
			simpleRequestData.Add("skip_ticket", fromVideoAd);
			SimpleRequestData data = simpleRequestData;
			Wooroutine<RequestResponse> value = CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/tournament/start_scene", BackendRequestAction.Write, data);
			return CheckResponse(value);
		}

		/// <summary>
		/// The only call here that passes a response strategy,
		/// BeResponseStrategy.tournamentHoFinish, to CheckResponse; sent as ReadAndWrite even
		/// though the caller receives only a bool.
		/// </summary>
		public Wooroutine<bool> TournamentHOSceneFinish(string tournamentId, int score)
		{
			SimpleRequestData simpleRequestData = new SimpleRequestData();
			simpleRequestData.Add("score", score);
			simpleRequestData.Add("tournament_id", tournamentId);
			SimpleRequestData data = simpleRequestData;
			Wooroutine<RequestResponse> value = CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/tournament/finish_scene", BackendRequestAction.ReadAndWrite, data);
			return CheckResponse(value, BeResponseStrategy.tournamentHoFinish);
		}

		public Wooroutine<HOSceneHighscoreResponse> TournamentHOSceneHighscores(string tournamentId, List<string> friendsFbIds)
		{
			SimpleRequestData simpleRequestData = new SimpleRequestData();
			simpleRequestData.Add("friends", friendsFbIds);
			simpleRequestData.Add("tournament_id", tournamentId);
			SimpleRequestData data = simpleRequestData;
			Wooroutine<RequestResponse> value = CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/tournament/highscores", BackendRequestAction.Read, data);
			return CheckResponseTyped<HOSceneHighscoreResponse>(value);
		}

		/// <summary>
		/// config.id goes through int.Parse, so a non-numeric id throws FormatException before any
		/// request is made.
		/// </summary>
		public Wooroutine<bool> PurchaseTicket(PackConfigEntry config)
		{
			PackPurchaseData requestData = new PackPurchaseData(int.Parse(config.id));
			return CheckResponse(CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/purchase/add", BackendRequestAction.Write, requestData));
		}

		/// <summary>
		/// The tournament id is an int here while the other tournament calls take a string; this
		/// Write call still parses a typed TournamentResultsResponseData.
		/// </summary>
		public Wooroutine<TournamentResultsResponseData> TournamentResult(int tournamentId, List<string> friendIds)
		{
			TournamentResultsRequestData requestData = new TournamentResultsRequestData
			{
				tournament_id = tournamentId,
				friends = friendIds
			};
			Wooroutine<RequestResponse> value = CallRoutine("/[SESSION_ID_PLACEHOLDER]/[TRANSACTION_ID]/tournament/reward", BackendRequestAction.Write, requestData);
			return CheckResponseTyped<TournamentResultsResponseData>(value);
		}
	}
}
