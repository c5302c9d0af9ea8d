/*
 * Runs the client side of the adventure club feature. It reads feature flags and config, calls the
 * backend for club lists, details, joins, creation, updates, expulsions and leaving, and merges
 * each response into one shared AdventureClubsModel. Init must run before most members, because
 * nearly every property and coroutine reads the model and config that it creates. The IEnumerator
 * methods are coroutines: each yields a backend Wooroutine, updates the model, and usually yields
 * a final value that the caller picks up as its result. Per-device progress markers are kept in
 * player prefs, and the unlock tutorial timestamp is kept in game data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PearlsPeril.Localization;
using PearlsPeril.AdventureClubs.Scripts;
using Alsanor.Coroutines;
using Alsanor.Signals;
using Alsanor.UnityFramework;
using PearlsPeril.Config;
using PearlsPeril.GameStateServices;
using PearlsPeril.Shared;
using PearlsPeril.Tracking;
using UnityEngine;
using Alsanor.MinMVC;
using Alsanor.Core;
using Alsanor.Core.Utilities;
using Random = UnityEngine.Random;
using PearlsPeril.Island;
using System.Linq;
using PearlsPeril.AdventureClubs.Components;
using PearlsPeril.GameState;
using PearlsPeril.Backend;
using Alsanor.UguiExtensions.SpriteLibrary;

namespace PearlsPeril.AdventureClubs
{
	public class AdventureClubsService
	{
		[Inject] public IConfigService configService;
		[Inject] public IFeaturesService featuresService;
		[Inject] public IAdventureClubsBackendService backendService;
		[Inject] public FriendsService friendsService;
		[Inject] public FacebookService facebookService;
		[Inject] public ISceneService sceneService;
		[Inject] public IGameStateService gameStateService;
		[Inject] public ILocalizationService localizationService;
		[Inject] public IResourceManager resourceManager;
		[Inject] public IPlayerPrefsService playerPrefsService;
		[Inject] public TrackingService trackingService;
		[Inject] public IWooroutineRunner wooroutineRunner;
		[Inject] public IPPTime ppTime;
		[Inject] public ISceneManager sceneManager;

		/// <summary>
		/// Built once in Init from saved game data, then shared as the cache that every backend
		/// response is merged into.
		/// </summary>
		AdventureClubsModel model;
		/// <summary>
		/// Loaded in Init. IsFeatureUnlocked, ClubCreationBadgesNeeded and PriceToCreateClub all
		/// read it, so they need Init to have run first.
		/// </summary>
		AdventureClubsConfig adventureClubsConfig;

		public bool IsFeatureAvailable {
			get {
				return featuresService.IsFeatureEnabled (FeatureType.ADVENTURE_CLUBS);
			}
		}

		public bool IsFeatureUnlocked {
			get {
				// Passes min_chapter - 1 with the fixed second argument 6. For example,
				// min_chapter 4 checks HasPlayedScene(3, 6).
				return sceneService.HasPlayedScene (adventureClubsConfig.min_chapter - 1, 6);
			}
		}

		public bool HasClub {
			get { return model.HasClub; }
		}

		public bool IsMyClub (int clubId)
		{
			return model.MyClubId == clubId;
		}

		public bool IsPlayerHeadOfClub (int clubID)
		{
			// The ContainsKey guard makes an unknown id return false instead of throwing
			// KeyNotFoundException from the indexer.
			return model.Clubs.ContainsKey (clubID) && model.Clubs [clubID].HeadId == playerPrefsService.Auth.userId;
		}

		public int MyClubId {
			get { return model.MyClubId; }
			set { model.MyClubId = value; }
		}

		public bool HasSeenUnlockTutorial {
			get {
				// Null means the tutorial has not been completed;
				// MarkAdventureClubsUnlockTutorialCompleted fills it with the current epoch time.
				return gameStateService.GameData.adventure_clubs.unlock_tutorial_completed_at != null;
			}
		}

		public void MarkAdventureClubsUnlockTutorialCompleted ()
		{
			gameStateService.GameData.adventure_clubs.unlock_tutorial_completed_at = ppTime.UtcNowEpoch;
		}

		public void Init ()
		{
			// Repeat calls do nothing, so a model that already holds merged responses is never
			// rebuilt from game data.
			if (model != null) {
				return;
			}

			model = new AdventureClubsModel ();
			model.Update (gameStateService.GameData.adventure_clubs);

			adventureClubsConfig = configService.Get<AdventureClubsConfig> ();
		}

		public IEnumerator GetAdventureClubs (bool force = false)
		{
			// A cache holding zero or one club counts as not yet loaded and triggers a fetch. With
			// two or more clubs and no force, the cached dictionary is returned without a backend
			// call.
			if (force || model == null || model.Clubs.Count <= 1) {
				// Sends the detected language and the ids from AdventureClubFriendIds to the index
				// endpoint.
				Wooroutine<AdventureClubsIndexResponseData> result =
                    backendService.AdventureClubsIndex(localizationService.DetermineLanguage(), friendsService.AdventureClubFriendIds.ToList());
				yield return result;
				model.Update (result.ReturnValue);
			}
			// Callers take the club dictionary as the last yielded value.
			yield return model.Clubs;
		}

		public IEnumerator GetClubDetail (int clubId)
		{
		    // Id 0 means the player has no club here, so the not-in-club popup is shown and the
		    // coroutine ends without any backend call.
		    if (clubId == 0)
		    {
		        ShowClubRequiredError();
		        yield break;
		    }

			Wooroutine<AdventureClubsShowResponseData> result = backendService.AdventureClubsShow (clubId);
			yield return result;

			var members = result.ReturnValue.club.members;

			var memberIds = members.Keys.ToList();
			// Fetches Facebook profiles for every member id before the model update, so that
			// members can be paired with their FBUser.
			Wooroutine<List<FBUser>> facebookUsersCoroutine = friendsService.GetFacebookUsersForIds(memberIds);
			yield return facebookUsersCoroutine;

		    members.ForEach(keyValuePair =>
		    {
                Dictionary<string, int> requestsSentResponseData = keyValuePair.Value.fb_requests_sent;

                // Only members whose fb_requests_sent contains an energy_sent entry update the
                // friendsService latency for send-energy requests.
                if (!requestsSentResponseData.IsNullOrEmptyCollection() &&
                    requestsSentResponseData.ContainsKey("energy_sent"))
                {
                    friendsService.UpdateLatency(keyValuePair.Key, FacebookRequestService.RequestType.send_energy, requestsSentResponseData.GetValueOrDefault("energy_sent"));
                }
            });
            
			List<FBUser> facebookUserList = facebookUsersCoroutine.ReturnValue;
			// ToDictionary throws if two returned users share an id.
			Dictionary<string, FBUser> facebookUsers = facebookUserList.ToDictionary (user => user.id, user => user);

			model.Update (result.ReturnValue, facebookUsers);

			// Runs the mutual-friend pass as its own Wooroutine and waits for it before yielding
			// the final club.
			yield return wooroutineRunner.StartWooroutine<AdventureClubModel> (RetrieveClubWithMutualFriends (clubId));

			// The club read back from the updated model is the last yielded value, which callers
			// use as the result.
			yield return GetClub (clubId);
		}

		public IEnumerator RetrieveClubWithMutualFriends (int clubId)
		{
			// Stays empty when clubId is not in AdventureClubFriendIds, and club.Update still runs
			// with the empty list.
			var mutualFriends = new List<AdventureClubMemberModel> ();

			if (friendsService.AdventureClubFriendIds.Contains (clubId)) {
				Wooroutine<List<FBUser>> fbFriendCoroutine = friendsService.GetFacebookFriends (true);
				yield return fbFriendCoroutine;

				var fbFriendsList = fbFriendCoroutine.ReturnValue;
				var fbUserDict = fbFriendsList.ToDictionary (user => user.id, user => user);

				Wooroutine<List<FBBackendUser>> backendFriendCoroutine = friendsService.GetBackendFriends (true);
				yield return backendFriendCoroutine;

				var backendFriends = backendFriendCoroutine.ReturnValue;

				// Keeps the backend friends whose club id equals clubId and pairs each with its
				// Facebook profile by uid. The dictionary indexer throws if a matching backend
				// friend has no Facebook entry.
				mutualFriends.AddRange (backendFriends
				.Where (item => item.adventure_club != null && item.adventure_club.id == clubId)
				.Select (item => {
					var member = new AdventureClubMemberModel ();
					member.FBUser = fbUserDict [item.uid];
					member.UID = item.uid;

					return member;
				}));
			}

			AdventureClubModel club = GetClub (clubId);
			club.Update(mutualFriends);

			yield return club;
		}

		public IEnumerator SendJoinRequest (int clubId, bool force)
		{
			Wooroutine<AdventureClubsJoinRequestResponseData> result = backendService.AdventureClubsJoin (clubId, force);
			yield return result;

			// Only a successful join changes the model, but the full response is yielded either
			// way, so callers can inspect a failure.
			if (result.ReturnValue.success) {
				model.Update (result.ReturnValue);
			}

			yield return result.ReturnValue;
		}

		public AdventureClubModel GetClub (int id)
		{
			return model.GetClub (id);
		}

		public Dictionary<string, int> GetCurrentQuestRewards ()
		{
			return model.CurrentQuestRewards;
		}

		public AdventureClubMemberModel GetClubMemberById (AdventureClubModel club, string memberId)
		{
			// Linear scan by UID that returns null when Members is null or no member matches.
			if (club.Members != null) {
				for (int i = 0; i < club.Members.Count; i++) {
					var member = club.Members [i];
					if (member.UID == memberId) {
						return member;
					}
				}
			}
			return null;
		}

		public AdventureClubMemberModel GetPlayerMemberModelOrNull (AdventureClubModel club)
		{
			return GetClubMemberById(club, playerPrefsService.Auth.userId);
		}

		/// <summary>
		/// Needs both Facebook user data and at least the configured badge count. For example, 5
		/// badges against 5 required passes, and 4 fails.
		/// </summary>
		public bool HasMetRequirementsToCreateClub {
			get {
				var requiredBadges = ClubCreationBadgesNeeded;
				var badges = gameStateService.GameData.badges;
				var hasBadges = badges >= requiredBadges;
				return facebookService.HasUserData && hasBadges;
			}
		}

		public int ClubCreationBadgesNeeded {
			get {
				return adventureClubsConfig.family_creation_badges_needed;
			}
		}

		public IEnumerator CreateClub (string name, string description, MembershipType membershipType, string crestId)
		{
			Wooroutine<AdventureClubsCreateClubResponseData> result = backendService.CreateAdventureClub (
				name, description, localizationService.DetermineLanguage (), membershipType, crestId);
			
			yield return result;

			// On failure nothing is updated, nothing is charged and no value is yielded after the
			// response.
			if (result.ReturnValue.WasSuccessful()) {
				FBUser user = facebookService.FacebookUser;
				Dictionary<string, FBUser> facebookUsers = new Dictionary<string, FBUser> ();
				// The creator's own profile is the only FBUser passed to the model for the new
				// club.
				facebookUsers [user.id] = user;
				model.Update (result.ReturnValue.SuccessResponseData, facebookUsers);

				// Coins are deducted only after the backend has confirmed creation and the model
				// has been updated.
				resourceManager.Pay (PriceToCreateClub, null, TrackingSource.FROM_ADVENTURE_CLUBS_CLUB_CREATION);

				yield return model;
			}
		}

		/// <summary>
		/// Built lazily on the first read of PriceToCreateClub and reused afterwards, so later
		/// config changes do not alter the cached price.
		/// </summary>
		private Price? _priceToCreateClub;

		public Price PriceToCreateClub {
			get {
				if(_priceToCreateClub == null) {
					_priceToCreateClub = new Price(new Resource[]{Resource.Coins(adventureClubsConfig.family_creation_cost)});
				}

				return (Price)_priceToCreateClub;
			}
		}

		public IEnumerator UpdateClub (int clubId, string description, MembershipType membershipType, string crestId)
		{
			Wooroutine<AdventureClubsCreateClubResponseData> result = backendService.UpdateAdventureClub (
				clubId, description, localizationService.DetermineLanguage (), membershipType, crestId);
			
			yield return result;

			// Mirrors CreateClub: the model is updated only on success, and no coins are charged.
			if (result.ReturnValue.WasSuccessful ()) {
				FBUser user = facebookService.FacebookUser;
				Dictionary<string, FBUser> facebookUsers = new Dictionary<string, FBUser> ();
				facebookUsers [user.id] = user;
				model.Update (result.ReturnValue.SuccessResponseData, facebookUsers);
				yield return model;
			}
		}

		public IEnumerator ExpelMember (AdventureClubModel club, AdventureClubMemberModel member)
		{
			// The local state changes below run only after the backend has confirmed the removal;
			// a failed call never completes.
			yield return backendService.AdventureClubsExpel (club.ClubId, member.UID);	

			trackingService.TrackAdventureClubExpelMember (member.UID);

			// Marks the member as expelled in both the friends service and the club model, without
			// reloading the club from the backend.
			friendsService.MarkMemberAsExpelledFromClub (member.UID);

			club.MarkMemberAsExpelled (member);
		}

		public IEnumerator LeaveClub (AdventureClubModel club, AdventureClubMemberModel member)
		{
			yield return backendService.AdventureClubsLeaveClub ( club.ClubId, member.UID);

			trackingService.TrackAdventureClubUserLeaves (member.IsHead);

			// Clears the club from the model and zeroes the saved progress markers, so a later
			// club starts fresh.
			model.LeaveCurrentClub ();
			ResetAdventureClubsTLQInfo ();
		}

		void ResetAdventureClubsTLQInfo ()
		{
			// Each setter calls playerPrefsService.Save on its own, so this reset performs two
			// separate saves.
			LastSeenContribution = 0;
			PrequestTutorialCompletedAt = 0;
		}

		public void RemoveInvalidFbMemberFromClub (string brokenUserId)
		{
			backendService.AdventureClubsRemoveInvalidFbUserFromClub (brokenUserId);
		}

		public void ShowClubRequiredError()
		{
			// The popup scene loads asynchronously, so its texts are set only once the root has
			// finished initializing.
			sceneManager.LoadSceneAndAwaitInitialization<GenericNotificationPopupRoot>(true).OnComplete +=
			root =>
			{
				var Data = new GenericNotificationPopupParameters(
					localizationService.GetText ("popup.families.error_notinclub.title"),
					localizationService.GetText ("popup.families.error_notinclub.text"),
					localizationService.GetText ("button.ok"), null, GenericNotificationPopupParameters.WindowMode.Popup);
				root.ReturnValue.Show(Data);
				
				// Any button click reloads the active tab of the clubs UI, which requires
				// AdventureClubsUIRoot to be loaded in sceneManager.
				root.ReturnValue.buttonClickedSignal.AddListener(buttonId =>
				{
					AdventureClubsTabNavigation Navigation = sceneManager.Get<AdventureClubsUIRoot>().TabNavigation;
					Navigation.ReloadActiveTab();
				});
			};
		}

		public int LastSeenContribution {
			get {
				AdventureClubsInfo Info = playerPrefsService.Data.adventureClubsInfo;
				return Info.lastSeenAdventureClubsProgress;
			}
			set {
				// The value is written inside Save's callback rather than by assigning through
				// Data, which the getter only reads.
				playerPrefsService.Save (data => {
					data.adventureClubsInfo.lastSeenAdventureClubsProgress = value;
				});
			}
		}

		public int PrequestTutorialCompletedAt {
			get {
				var info = playerPrefsService.Data.adventureClubsInfo;
				return info.prequestTutorialCompletedAt;
			}
			set {
				playerPrefsService.Save (data => {
					data.adventureClubsInfo.prequestTutorialCompletedAt = value;
				});
			}
		}
	}
}
