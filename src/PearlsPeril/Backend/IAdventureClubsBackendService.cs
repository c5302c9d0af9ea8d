/*
 * Declares the club backend calls for requests, listing, showing, joining, creating and updating
 * clubs, membership removal, invites, chat and quests. Most calls return a Wooroutine typed by
 * their response data. Expel and leave return a bare IEnumerator, and removing an invalid Facebook
 * user returns nothing. All seven quest calls share AdventureClubsTlqResponseData, so every quest
 * reply has one shape.
 */
using System.Collections;
using System.Collections.Generic;
using Alsanor.Coroutines;
using PearlsPeril.AdventureClubs;
using PearlsPeril.AdventureClubs.ClubCreation;

namespace PearlsPeril.Backend
{
    public interface IAdventureClubsBackendService : IBackendService
    {
		Wooroutine<AdventureClubRequestsResponseData> AdventureClubRequests();

		Wooroutine<AdventureClubAcceptRequestsResponseData> AcceptAdventureClubRequests(List<AdventureClubRequest> requests);

		Wooroutine<AdventureClubRejectRequestsResponseData> RejectAdventureClubRequests(List<AdventureClubRequest> requests);

		Wooroutine<AdventureClubsIndexResponseData> AdventureClubsIndex(AlsanorSystemLanguage language, List<int> friendAdventureClubIds);

		Wooroutine<AdventureClubsShowResponseData> AdventureClubsShow(int clubId);

		/// <summary>
		/// The force parameter is optional and defaults to false.
		/// </summary>
		Wooroutine<AdventureClubsJoinRequestResponseData> AdventureClubsJoin(int clubId, bool force = false);

		IEnumerator AdventureClubsExpel(int clubId, string userId);

		Wooroutine<AdventureClubsCreateClubResponseData> CreateAdventureClub(string name, string description, AlsanorSystemLanguage language, MembershipType membershipType, string crestId);

		/// <summary>
		/// Takes the club id in place of a name and returns the same response type as creation.
		/// </summary>
		Wooroutine<AdventureClubsCreateClubResponseData> UpdateAdventureClub(int clubId, string description, AlsanorSystemLanguage language, MembershipType membershipType, string crestId);

		IEnumerator AdventureClubsLeaveClub(int clubId, string userId);

		Wooroutine<AdventureClubsInviteRequestResponseData> AdventureClubsInviteMembers(string[] ids);

		void AdventureClubsRemoveInvalidFbUserFromClub(string brokenUserId);

		/// <summary>
		/// Both fetching and posting take an integer timestamp; fetching also takes a parameter
		/// name string.
		/// </summary>
		Wooroutine<AdventureClubsChatResponse> AdventureClubsChatGetMessages(int timestamp, string paramName);

		Wooroutine<AdventureClubsChatResponse> AdventureClubsChatPostMessage(string message, int timestamp);

		Wooroutine<AdventureClubsChatDeleteMessageResponse> AdventureClubsChatDeleteMessage(int id);

		Wooroutine<AdventureClubsTlqResponseData> AdventureClubsTlqShow();

		Wooroutine<AdventureClubsTlqResponseData> AdventureClubsTlqStart();

		/// <summary>
		/// Contribute, skip and speedup each identify a task by a level string plus an integer
		/// createdAt.
		/// </summary>
		Wooroutine<AdventureClubsTlqResponseData> AdventureClubsTlqContribute(string level, int createdAt);

		Wooroutine<AdventureClubsTlqResponseData> AdventureClubsTlqSkipTask(string level, int createdAt);

		Wooroutine<AdventureClubsTlqResponseData> AdventureClubsTlqSpeedupTask(string level, int createdAt);

		Wooroutine<AdventureClubsTlqResponseData> AdventureClubsTlqClaimProgressionReward();

		Wooroutine<AdventureClubsTlqResponseData> AdventureClubsTlqClaimFinalReward();
    }
}
