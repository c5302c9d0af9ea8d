/*
 * Declares Facebook backend calls for friend lookup, app requests, accepting inbox requests and
 * friend visits, each returning a Wooroutine; spec parameters default to null, and RewardVisit
 * yields only a bool.
 */
using Alsanor.Coroutines;
using PearlsPeril;
using PearlsPeril.GameState;

namespace PearlsPeril.Backend
{
	public interface IFacebookBackendService : IBackendService
	{

		Wooroutine<FBBackEndUsersResponse> GetBackendFacebookFriends (System.Collections.Generic.List<string> friendsFbIds);

		Wooroutine<FBRequestPrepareResponse> PrepareAppRequest (string requestType, string spec = null);

		Wooroutine<StatusResponse> CreateAppRequest (string requestType, string[] receivers, string spec = null);

		Wooroutine<AcceptAllRequestsResponse> AcceptAllRequestsRoutine (MultiFriendSelector.InboxRequests requests);

		Wooroutine<FriendGameData> VisitFriend (string friendId);

		Wooroutine<bool> RewardVisit (string rewardType, string friendId, string itemId);

	}
}
