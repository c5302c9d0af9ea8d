/*
 * Caches the player's Facebook app friends, invitable friends and backend friend records, tracks
 * per-friend request cooldowns, and runs visits to a friend's island. Each public loader starts a
 * coroutine that waits while its own IsLoading flag is set, then serves the cached list or fetches
 * and stores a fresh one. The backend loader also waits for any app-friend load and sends those
 * ids, so GetFacebookFriends has to fill the app-friend list first. Request times live on
 * FBBackendUser fields and block repeats for 18 hours. A visit plays a transition, loads the
 * friend's island data, may mark reward buildings and hides feature buttons.
 */
namespace PearlsPeril.Shared
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Collections.Immutable;
	using System.Linq;
	using Alsanor.Coroutines;
	using Alsanor.Core.Utilities;
	using Alsanor.MinMVC;
	using Alsanor.UnityFramework;
	using Island;
	using GameState;
	using PearlsPeril.Config;
	using PearlsPeril.Backend;
	using PearlsPeril.Journal;
	using PearlsPeril.Shared.Iso;
	using UnityEngine;

	public class FriendsService
	{
		/// <summary>
		/// Static, so every FriendsService instance shares the same per-type lists of ids that got
		/// a request while not found among the backend friends; this class only ever adds to them.
		/// </summary>
		private static Dictionary<FacebookRequestService.RequestType, List<string>> NonPlayingRequestsCache = new Dictionary<FacebookRequestService.RequestType, List<string>>();

		public bool IsLoadingFriends
		{
			get;
			private set;
		}

		public bool IsLoadingInvitables
		{
			get;
			private set;
		}

		public bool IsLoadingBackendFriends
		{
			get;
			private set;
		}

		public string VisitedFriendsFacebookId { get; private set; }

		private bool? visitingFriendsIsDisabled = null;
		/// <summary>
		/// Reads the VISIT_FRIENDS feature once and caches the inverted result, so this instance
		/// never sees a change to the feature after the first read.
		/// </summary>
		public bool IsVisitingFriendDisabled
		{
			get
			{
				if (!visitingFriendsIsDisabled.HasValue) {
					visitingFriendsIsDisabled = !featuresService.IsFeatureEnabled(FeatureType.VISIT_FRIENDS);
				}

				return visitingFriendsIsDisabled.Value;
			}
		}

		private ImmutableHashSet<int> adventureClubFriendIds;
		/// <summary>
		/// Never null for readers: before the first backend load it returns the empty set instead
		/// of the unset field.
		/// </summary>
		public ImmutableHashSet<int> AdventureClubFriendIds
		{
			get
			{
				if (adventureClubFriendIds == null) {
					return ImmutableHashSet<int>.Empty;
				}

				return adventureClubFriendIds;
			}
			private set
			{
				adventureClubFriendIds = value;
			}
		}

		/// <summary>
		/// Creates an empty list for a request type on first use and returns the stored list
		/// itself, so callers that modify it change the shared cache.
		/// </summary>
		public List<string> NonPlayersCache(FacebookRequestService.RequestType requestType)
		{
			if (!NonPlayingRequestsCache.ContainsKey(requestType)) {
				NonPlayingRequestsCache[requestType] = new List<string>();
			}

			return NonPlayingRequestsCache[requestType];
		}

		/// <summary>
		/// Ensures the five-visitors popup is hooked up at most once per service instance.
		/// </summary>
		private bool seenFiveFriendsVisitedPopup = false;
		/// <summary>
		/// Cooldown shared by NextRequestAvailable and AdventureClubsInvitableNextRequestAvailable:
		/// a request is available again once its stored time plus 18 hours lies in the past.
		/// </summary>
		private const int BLOCKING_HOURS = 18;

		/// <summary>
		/// Null until the first GetFacebookFriends load; GetBackendFriendsRoutine reads it for the
		/// ids it sends.
		/// </summary>
		private List<FBUser> _facebookAppFriends;
		private List<FBUser> _facebookInvitableFriends;

		/// <summary>
		/// Starts empty and is replaced wholesale by each backend load; request timestamps are
		/// written onto these objects.
		/// </summary>
		private List<FBBackendUser> _facebookBackendFriends = new List<FBBackendUser>();

		/// <summary>
		/// Placeholder records that UpdateLatency creates for ids not among the backend friends, so
		/// their cooldowns can still be tracked.
		/// </summary>
		private List<FBBackendUser> nonAppFriendBackendUsers = new List<FBBackendUser>();
		/// <summary>
		/// Users fetched by id in GetFacebookUsersForIdsRoutine because they were not app friends,
		/// kept so later lookups skip the network call.
		/// </summary>
		private List<FBUser> nonFriendsCache = new List<FBUser>();

        [Inject]
        public FacebookService facebookService;

		[Inject]
		public IFacebookBackendService backendService;

		[Inject]
		public IConfigService configService;

		[Inject]
		public IFeaturesService featuresService;

		[Inject]
		public IWooroutineRunner wooroutineRunner;

		[Inject]
		public IPPTime ppTime;

		[Inject]
		public ISceneManager sceneManager;

		public virtual Wooroutine<List<FBUser>> GetFacebookFriends(bool useCache = true)
		{
			return wooroutineRunner.StartWooroutine<List<FBUser>>(GetFacebookFriendsRoutine(useCache));
		}

		private IEnumerator GetFacebookFriendsRoutine(bool useCache)
		{
			// If already loading, wait for it to finish
			while (IsLoadingFriends) {
				yield return null;
			}

			// Set right after the wait with no yield in between, so a second caller resumed later
			// sees the flag and keeps waiting.
			IsLoadingFriends = true;

			// An empty or null cache counts as a miss, so a player with no app friends triggers a
			// fresh fetch on every call.
			if (useCache && !_facebookAppFriends.IsNullOrEmptyCollection()) {
				yield return _facebookAppFriends;
				IsLoadingFriends = false;
				yield break;
			}

			var co = facebookService.GetFriendsList();
			yield return co;

			// Even with useCache false, the fetched list replaces the cache for later callers.
			_facebookAppFriends = co.ReturnValue;

			IsLoadingFriends = false;
			yield return co.ReturnValue;
		}

		public Wooroutine<List<FBUser>> GetFacebookUsersForIds(List<string> userIds)
		{
			return wooroutineRunner.StartWooroutine<List<FBUser>>(GetFacebookUsersForIdsRoutine(userIds));
		}

		private IEnumerator GetFacebookUsersForIdsRoutine(List<string> userIds)
		{
			// Uses the cached app-friend list when present, so only ids that are neither friends
			// nor earlier-fetched non-friends reach the network.
			var facebookFriendsRoutine = GetFacebookFriends();
			yield return facebookFriendsRoutine;

			var facebookFriends = facebookFriendsRoutine.ReturnValue;
			var userList = new List<FBUser>();
			var missingIds = new List<string>();

			// Ids found locally keep their input order and fetched users are appended after them:
			// for input [a, b, c] with only b fetched, the result is [a, c, b]. A repeated id
			// found locally appears repeatedly.
			foreach (var userId in userIds) {
				FBUser user = facebookFriends.FirstOrDefault(friend => friend.id == userId);

				if (user != null) {
					userList.Add(user);
					continue;
				}
    
				user = nonFriendsCache.FirstOrDefault(nonFriend => nonFriend.id == userId);
				if (user != null) {
					userList.Add(user);
					continue;
				}

				missingIds.Add(userId);
			}

			// Ids for which GetAppUsers returns no user are simply absent from the result.
			if (!missingIds.IsNullOrEmptyCollection()) {
				var missingFriendsRoutin = facebookService.GetAppUsers(missingIds);
				yield return missingFriendsRoutin;

				// Caching the fetched users here lets the next call for the same ids skip
				// GetAppUsers.
				nonFriendsCache.AddRange(missingFriendsRoutin.ReturnValue);
				userList.AddRange(missingFriendsRoutin.ReturnValue);
			}

			yield return userList;
		}

		// returns friends that are not playing the game
		public Wooroutine<List<FBUser>> GetFacebookInvitableFriends(bool useCache = true)
		{
			return wooroutineRunner.StartWooroutine<List<FBUser>>(GetFacebookInvitableFriendsRoutine(useCache));
		}

		private IEnumerator GetFacebookInvitableFriendsRoutine(bool useCache)
		{
			// Same single-load guard as the app-friend routine but with its own flag, so invitable
			// and app-friend loads can run side by side.
			while (IsLoadingInvitables) {
				yield return null;
			}

			IsLoadingInvitables = true;

			// As with app friends, an empty cached list is refetched.
			if (useCache && !_facebookInvitableFriends.IsNullOrEmptyCollection()) {
				yield return _facebookInvitableFriends;
				IsLoadingInvitables = false;
				yield break;
			}

			var co = facebookService.GetInvitableFriendsList();
			yield return co;

			_facebookInvitableFriends = co.ReturnValue;

			IsLoadingInvitables = false;
			yield return co.ReturnValue;
		}

		public Wooroutine<List<FBBackendUser>> GetBackendFriends(bool useCache = true)
		{
			return wooroutineRunner.StartWooroutine<List<FBBackendUser>>(GetBackendFriendsRoutine(useCache));
		}

		private IEnumerator GetBackendFriendsRoutine(bool useCache)
		{
			while (IsLoadingBackendFriends) {
				yield return null;
			}

			// The flag is set before waiting on IsLoadingFriends, so later backend callers queue
			// behind this one.
			IsLoadingBackendFriends = true;

			// Waits for a running app-friend load because the request below needs the friend ids;
			// this routine never starts that load itself.
			while (IsLoadingFriends) {
				yield return null;
			}

			if (useCache && !_facebookBackendFriends.IsNullOrEmptyCollection()) {
				yield return _facebookBackendFriends;
				IsLoadingBackendFriends = false;
				yield break;
			}

			// Also reached when useCache is false and no app friends are loaded; the held backend
			// list, possibly from an earlier load, is then returned unchanged.
			if (_facebookAppFriends.IsNullOrEmptyCollection()) {
				yield return _facebookBackendFriends; //if we do not have friends, just return an empty list
				IsLoadingBackendFriends = false;
				yield break;
			}

			//after facebook friends have been loaded we can request the backend friends, because we need the facebook friend ids
			var co = backendService.GetBackendFacebookFriends(_facebookAppFriends.Select(f => f.id).ToList());
			yield return co;

			// Replaces the list, so changes made locally to the previous records are not carried
			// over, then rebuilds the club id set to match the new records.
			_facebookBackendFriends = co.ReturnValue.friends;

			UpdateAdventureClubFriendIdsFromFacebookBackendFriends();

			IsLoadingBackendFriends = false;
			yield return _facebookBackendFriends;
		}

		private void UpdateAdventureClubFriendIdsFromFacebookBackendFriends()
		{
			// Friends without a club are skipped, and friends sharing a club collapse into one id.
			AdventureClubFriendIds = _facebookBackendFriends.Where(friend => friend.adventure_club != null).Select(friend => friend.adventure_club.id).ToImmutableHashSet();
		}

		public void MarkMemberAsExpelledFromClub(string uid)
		{
			// Clears the club on every backend record with that uid, then recomputes the id set;
			// an unknown uid only rebuilds the same set.
			List<FBBackendUser> expelledFriends = _facebookBackendFriends.FindAll(fbBackendUser =>  fbBackendUser.uid == uid);

			for (int i = 0; i < expelledFriends.Count; i++) {
				var f = expelledFriends[i];
				f.adventure_club = null;
			}

			UpdateAdventureClubFriendIdsFromFacebookBackendFriends();
		}

		public void SetRequestSent(string friendId, FacebookRequestService.RequestType requestType)
		{
			// Only backend friends get a timestamp; any other id, placeholders from UpdateLatency
			// included, is appended to the static non-player list for that type without a
			// duplicate check.
			FBBackendUser friend = _facebookBackendFriends.FirstOrDefault(f => f.uid == friendId);

			if (friend != null) {
				SetDateTimeForRequestType(friend, requestType);
			}
			else {
				CacheNonPlayingFriendRequest(friendId, requestType);
			}

		}

		public void UpdateLatency(string friendId, FacebookRequestService.RequestType requestType, int timestamp)
		{
			// Searches backend friends first, then placeholders; an unknown id gets a new
			// placeholder so NextRequestAvailable blocks it too.
			FBBackendUser friend = _facebookBackendFriends.Concat(nonAppFriendBackendUsers).FirstOrDefault(f => f.uid == friendId);

			if(friend == null)
			{
				friend = new FBBackendUser() { uid = friendId };
				nonAppFriendBackendUsers.Add(friend);
			}

			// Uses the caller's timestamp rather than the current time, unlike SetRequestSent.
			SetDateTimeForRequestType(friend, requestType, timestamp);
		}

		public bool AdventureClubsInvitableNextRequestAvailable(string friendId)
		{
			// Only backend friends are checked; placeholders and unknown ids are always reported
			// available.
			FBBackendUser friend = _facebookBackendFriends.FirstOrDefault(f => f.uid == friendId);
			if (friend != null) {
				// Example: an invite stored at time T unblocks once T plus 18 hours is in the
				// past.
				return friend.adventure_club_invite.FromUnixTimeStamp().AddHours(BLOCKING_HOURS).IsInPast(true);
			}

			return true;
		}

		public void SetAdventureClubInviteSent(string friendId)
		{
			FBBackendUser friend = _facebookBackendFriends.FirstOrDefault(f => f.uid == friendId);
			var now = ppTime.UtcNowEpoch;

			// An unknown id leaves friend null here, and then nothing is stored.
			if (friend != null) {
				friend.adventure_club_invite = now;
			}
		}

		public bool NextRequestAvailable(string friendId, FacebookRequestService.RequestType requestType)
		{
			// Searches placeholders too, so ids recorded through UpdateLatency are blocked as
			// well; an id in neither list is always available.
			FBBackendUser friend = _facebookBackendFriends.Concat(nonAppFriendBackendUsers).FirstOrDefault(f => f.uid == friendId);
			if (friend != null) {
				return GetDateTimeForRequestType(friend, requestType).AddHours(BLOCKING_HOURS).IsInPast(true);
			}

			return true;
		}

		/// <summary>
		/// Maps a request type to its timestamp field; this switch and the setter below must list
		/// the same types, and any other type throws.
		/// </summary>
		private DateTime GetDateTimeForRequestType(FBBackendUser friend, FacebookRequestService.RequestType requestType)
		{
			int lastRequestTime = 0;
			switch (requestType) {
				case FacebookRequestService.RequestType.send_energy:
					lastRequestTime = friend.energy_sent;
					break;
				case FacebookRequestService.RequestType.send_gift:
					lastRequestTime = friend.send_gift;
					break;
				case FacebookRequestService.RequestType.send_ticket:
					lastRequestTime = friend.send_ticket;
					break;
				case FacebookRequestService.RequestType.ask_ticket:
					lastRequestTime = friend.ask_ticket;
					break;
				case FacebookRequestService.RequestType.ask_energy:
					lastRequestTime = friend.energy_ask;
					break;
				case FacebookRequestService.RequestType.chapter_unlock:
					lastRequestTime = friend.chapter_unlock;
					break;
				case FacebookRequestService.RequestType.ask_collection_item:
					lastRequestTime = friend.ask_collection_item;
					break;
				default:
					throw new Exception("please add case for " + requestType);
			}

			return lastRequestTime.FromUnixTimeStamp();
		}

		/// <summary>
		/// Stamps the request with the current epoch time from ppTime.
		/// </summary>
		private void SetDateTimeForRequestType(FBBackendUser friend, FacebookRequestService.RequestType requestType)
		{
			SetDateTimeForRequestType(friend, requestType, ppTime.UtcNowEpoch);
		}

		private void SetDateTimeForRequestType(FBBackendUser friend, FacebookRequestService.RequestType requestType, int timestamp)
		{
			switch (requestType) {
				case FacebookRequestService.RequestType.send_energy:
					friend.energy_sent = timestamp;
					break;
				case FacebookRequestService.RequestType.send_gift:
					friend.send_gift = timestamp;
					break;
				case FacebookRequestService.RequestType.send_ticket:
					friend.send_ticket = timestamp;
					break;
				case FacebookRequestService.RequestType.ask_ticket:
					friend.ask_ticket = timestamp;
					break;
				case FacebookRequestService.RequestType.ask_energy:
					friend.energy_ask = timestamp;
					break;
				case FacebookRequestService.RequestType.ask_collection_item:
					friend.ask_collection_item = timestamp;
					break;
				case FacebookRequestService.RequestType.chapter_unlock:
					friend.chapter_unlock = timestamp;
					break;
				default:
					throw new Exception("please add case for " + requestType);
			}
		}

		private void CacheNonPlayingFriendRequest(string friendId, FacebookRequestService.RequestType requestType)
		{
			NonPlayersCache(requestType).Add(friendId);
		}

		public void VisitFriendIsland(UserItemVO friend)
		{
			// With the feature disabled the call does nothing and gives the caller no feedback.
			if (!IsVisitingFriendDisabled) {
				wooroutineRunner.StartCoroutine(HandleVisitRoutine(friend));
			}
		}

		private IEnumerator HandleVisitRoutine(UserItemVO friend)
		{
			// Started before the transition scene loads so the friend's data downloads while the
			// animation plays; its result is read only after the old island is hidden.
			var friendGameDataWoo = backendService.VisitFriend(friend.fbUser.id);

			var friendVisitAnimationWoo = sceneManager.LoadScene<FriendsVisitingAnimationRoot>(true, l => {
				l.startingVisit = true;
			}, false);

			yield return friendVisitAnimationWoo;

			FriendsVisitingAnimationRoot friendVisitAnimationRoot = friendVisitAnimationWoo.ReturnValue;
			// Kept alive across the island reload below so the transition can finish over the new
			// scene.
			GameObject.DontDestroyOnLoad(friendVisitAnimationRoot);

			//only continue when the island camera is disabled.
			//this is done to prevent tweens with missing null objects in the island iso view
			yield return friendVisitAnimationRoot.OnIslandHiddenSoCanLoadOtherIsland.Await();

			// The request may already have finished during the animation, in which case no extra
			// wait is spent.
			if (!friendGameDataWoo.Completed) {
				yield return friendGameDataWoo;
			}

			FriendGameData friendGameData = friendGameDataWoo.ReturnValue;
			// Must be set before SetUpAnyFriendRewards, which derives its seed from this id;
			// VisitFriendRewardRoutine also sends it.
			VisitedFriendsFacebookId = friend.fbUser.id;

			// Both finish times on every item of the friend's data are overwritten with -1 before
			// the island is built from it.
			foreach (var iso in friendGameData.iso_items) {
				iso.contract_finished_at = -1;
				iso.finished_at = -1;
			}

			// Rewards are marked only when the friend's island has fewer than five friend actions;
			// with five or more, the popup path below applies instead.
			if (friendGameData.friend_actions.Count < 5) {
				SetUpAnyFriendRewards(friendGameData);
			}

			// The setup callback hands the friend's data to the new island root.
			var friendIslandWoo = sceneManager.ReloadScene<FriendIslandRoot>(false, friendIsland => friendIsland.IsoGameData = friendGameData);
			yield return friendIslandWoo;

			var friendIslandRoot = friendIslandWoo.ReturnValue;
			// Waits for the island's own finished-loading signal before its UI and iso roots are
			// fetched.
			yield return friendIslandRoot.onFinishedLoading.Await();

			FriendIslandUIRoot friendIslandUIRoot = sceneManager.Get<FriendIslandUIRoot>();

			// The popup handler is subscribed before FinishAnimation so it runs when the
			// transition ends, and only on the first such visit per service instance.
			if (friendGameData.friend_actions.Count >= 5 && !seenFiveFriendsVisitedPopup) {
				friendVisitAnimationRoot.OnAnimationFinished += friendIslandUIRoot.ShowFiveFriendsVisitedPopup;
				seenFiveFriendsVisitedPopup = true;
			}

			friendVisitAnimationRoot.FinishAnimation();

			IslandIsoRoot islandIsoRoot = sceneManager.Get<IslandIsoRoot>();
			//create vehicles once all islands are loaded
			islandIsoRoot.initGridBehaviour.InitIslandVehicles();

			// Every feature building and tooltip on the visited island is hidden.
			FeatureIsoButton[] featureBuildings = islandIsoRoot.GetComponentsInChildren<FeatureIsoButton>();
			FeatureIsoTooltip[] featureIsoTooltips = islandIsoRoot.GetComponentsInChildren<FeatureIsoTooltip>();

			foreach (FeatureIsoButton button in featureBuildings) {
				button.gameObject.SetActive(false);
			}

			foreach (FeatureIsoTooltip tooltip in featureIsoTooltips) {
				tooltip.SetVisible(false);
			}
		}

		private void SetUpAnyFriendRewards(FriendGameData friendGameData)
		{
			// Keys are building type ids as strings, matched against type_id below; their count is
			// what counts toward the daily cap.
			Dictionary<string, int> alreadyCollected = friendGameData.object_actions;
			var isoItemConfig = configService.Get<IsoItemConfigDict>();

			// Keeps only items whose config marks them as buildings.
			List<IsoItemSaveData> buildings = friendGameData.iso_items.Where(i => isoItemConfig[i.type_id.ToString()].IsBuilding).ToList();

			// The seed determines the order of the rewards, so the same rewards are shown in the same order, no matter which building is clicked.
			// The seed is always the same for a friend. It is calculated from the friend's id (last 5 digits) plus the current day.
			int friendsFbId;
			// If the last five characters do not parse, TryParse leaves friendsFbId at 0 and the
			// seed is only the date sum. Example: an id ending in 00042 gives 42 + year + month +
			// day.
			int.TryParse(VisitedFriendsFacebookId.Substring(VisitedFriendsFacebookId.Length - 5), out friendsFbId);
			DateTime now = ppTime.UtcNow.Date;
			int seed = friendsFbId + now.Year + now.Month + now.Day;

			// Not mark any building as reward where the friend already collected a reward.
			// Dont allow more then 5 rewards for a friend per day.
			int limitOfRewardableBuildings = Mathf.Min(buildings.Count, 5 - alreadyCollected.Count);
			// The whole building list is shuffled before collected ones are filtered out, so the
			// order of the remaining buildings depends only on the seed.
			IEnumerable<IsoItemSaveData> buildingsToReward = EnumerableExtensions.Shuffle(buildings, new SystemRandom(seed)).Where(building => !alreadyCollected.ContainsKey(building.type_id.ToString())).Take(limitOfRewardableBuildings);

			buildingsToReward.ForEach(item => item.isFriendReward = true);
		}

		/// <summary>
		/// Clears the id that reward requests and the reward seed are built from.
		/// </summary>
		public void ResetFriendsFacebookId()
		{
			VisitedFriendsFacebookId = string.Empty;
		}

		public void VisitFriendReward(string reward, string itemId)
		{
			// Fire and forget: the backend result is not inspected.
			wooroutineRunner.StartCoroutine(VisitFriendRewardRoutine(reward, itemId));
		}

		private IEnumerator VisitFriendRewardRoutine(string reward, string itemId)
		{
			var RewardVisit = backendService.RewardVisit(reward, VisitedFriendsFacebookId, itemId);
			yield return RewardVisit;
		}

	}
}
