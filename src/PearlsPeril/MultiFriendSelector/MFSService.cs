/*
 * Builds friend lists for request pickers and for the request inbox. Each public method starts one
 * of the private iterators on the injected runner; the iterator waits on friend-service or
 * Facebook coroutines in turn, reads each ReturnValue, and its last yielded value is the result.
 * Picker lists join backend records to Facebook users by uid, keep only friends whose next request
 * is available, and order them active, then inactive, then invitable, each group by first name.
 * The inbox path resolves each app request's sender and splits the requests into current and
 * expired, each with a localized message.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PearlsPeril.Backend;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.Core.Utilities;

namespace PearlsPeril.MultiFriendSelector
{
    public class MFSService
    {
        [Inject]
        public FacebookService facebookService;
        [Inject]
        public FriendsService friendsService;

        [Inject]
        public ILocalizationService localizationService;

        [Inject]
        public IWooroutineRunner wooroutineRunner;

        [Inject]
        public IPPTime ppTime;

        /// <summary>
        /// Total rows the calculator may spread over the three groups in
        /// LoadAndValidateFriendsRoutine.
        /// </summary>
        private const int MAX_ENTRIES = 50;

        /// <summary>
        /// send_energy gets 80% active, 10% inactive and 10% invitable; Ratios falls back to the
        /// same split for any other type.
        /// </summary>
        private static Dictionary<FacebookRequestService.RequestType, Ratios> RATIOS =
            new Dictionary<FacebookRequestService.RequestType, Ratios>
            {
                {
                    FacebookRequestService.RequestType.send_energy, new Ratios(
                        active: .8f,
                        inactive: .1f,
                        invitable: .1f)
                }
            };

        public Wooroutine<List<FBUser>> AdventureClubsInvitableFriendsRoutine(List<FBUser> excludableMembers)
        {
            return wooroutineRunner.StartWooroutine<List<FBUser>>(
                LoadAndValidateAdventureClubsInvitableFriendsRoutine(excludableMembers));
        }

        private IEnumerator LoadAndValidateAdventureClubsInvitableFriendsRoutine(List<FBUser> excludableMembers)
        {
            var coB = friendsService.GetBackendFriends();
            yield return coB;
            List<FBBackendUser> beFriends = coB.ReturnValue.ToList();
            var coF = friendsService.GetFacebookFriends();
            yield return coF;
            List<FBUser> fbFriends = coF.ReturnValue;

            // Lazy queries: the availability check runs again each time these are enumerated,
            // including inside Any once per Facebook friend.
            IEnumerable<FBBackendUser> activeFriends = beFriends.Where(f =>
                f.IsActivePlayer && friendsService.AdventureClubsInvitableNextRequestAvailable(f.uid));
            IEnumerable<FBBackendUser> inactiveFriends = beFriends.Where(f =>
                !f.IsActivePlayer && friendsService.AdventureClubsInvitableNextRequestAvailable(f.uid));

            var result = new List<FBUser>();
            // Facebook friends with no backend record match neither group and are left out.
            var actives = fbFriends.Where(f => activeFriends.Any(af => af.uid == f.id));
            AddSortedFriendsByFirstName(actives, result);
            var inactives = fbFriends.Where(f => inactiveFriends.Any(iaf => iaf.uid == f.id));
            AddSortedFriendsByFirstName(inactives, result);

            // Exclusion runs after sorting, so the active-then-inactive order survives; matching
            // relies on FBUser equality through List.Contains.
            List<FBUser> availableFriends = result
                .Where(f => !excludableMembers.Contains(f))
                .ToList();


            yield return availableFriends;
        }

        public Wooroutine<List<FBUser>> AdventureClubsFriendsByRequestTypeRoutine(List<FBUser> members,
            FacebookRequestService.RequestType requestType, List<FBUser> excludableMembers)
        {
            return wooroutineRunner.StartWooroutine<List<FBUser>>(
                LoadAndValidateAdventureClubsFriendsRoutine(members, requestType, excludableMembers));
        }

        private IEnumerator LoadAndValidateAdventureClubsFriendsRoutine(List<FBUser> members,
            FacebookRequestService.RequestType requestType, List<FBUser> excludableMembers)
        {
            var result = new List<FBUser>();
            // Members are not joined to backend data here; only the request availability for this
            // type filters them.
            IEnumerable<FBUser> availableMembers =
                members.Where(f => friendsService.NextRequestAvailable(f.id, requestType));
            AddSortedFriendsByFirstName(availableMembers, result);
            var sortedAvailableMembers = result
                .Where(f => !excludableMembers.Contains(f))
                .ToList();
            yield return sortedAvailableMembers;
        }

        public Wooroutine<List<FBUser>> FriendsByRequestTypeRoutine(FacebookRequestService.RequestType requestType,
            string forcedPlayerId = null)
        {
            return wooroutineRunner.StartWooroutine<List<FBUser>>(
                LoadAndValidateFriendsRoutine(requestType, forcedPlayerId));
        }

        private IEnumerator LoadAndValidateFriendsRoutine(FacebookRequestService.RequestType requestType,
            string forcedPlayerId = null)
        {
            var coB = friendsService.GetBackendFriends();
            yield return coB;
            List<FBBackendUser> beFriends = coB.ReturnValue.ToList();
            var coF = friendsService.GetFacebookFriends();
            yield return coF;
            List<FBUser> fbFriends = coF.ReturnValue;
            var coI = friendsService.GetFacebookInvitableFriends();
            yield return coI;
            List<FBUser> invFriends = coI.ReturnValue.ToList();

            IEnumerable<FBBackendUser> activeFriends = beFriends.Where(f => f.IsActivePlayer && friendsService.NextRequestAvailable(f.uid, requestType));
            IEnumerable<FBBackendUser> inactiveFriends = beFriends.Where(f => !f.IsActivePlayer && friendsService.NextRequestAvailable(f.uid, requestType));
            // Drops invitable friends whose id is already in the non-players cache for this
            // request type.
            List<FBUser> invitableFriends = invFriends
                .Where(f => !friendsService.NonPlayersCache(requestType).Contains(f.id))
                .ToList();

            // The calculator turns the three group sizes and the type's ratios into per-group caps
            // within MAX_ENTRIES.
            var calculator = new MFSQuantitiesCalculator();
            calculator.SetRatios(Ratios(requestType))
                .SetQuantities(activeFriends.Count(), inactiveFriends.Count(), invitableFriends.Count())
                .Calculate(MAX_ENTRIES);



            var result = new List<FBUser>();
            // Take runs in Facebook list order before sorting, so the caps decide which friends
            // appear and only those are then sorted by first name.
            var actives = fbFriends.Where(f => activeFriends.Any(af => af.uid == f.id)).Take(calculator.ActivePlayers);
            AddSortedFriendsByFirstName(actives, result);
            var inactives = fbFriends.Where(f => inactiveFriends.Any(iaf => iaf.uid == f.id)).Take(calculator.InactivePlayers);
            AddSortedFriendsByFirstName(inactives, result);
            var invitables = invitableFriends.Take(calculator.InvitablePlayers);
            AddSortedFriendsByFirstName(invitables, result);

            // The forced player is searched among Facebook friends, then among all invitable
            // friends including cached non-players, and ends up once at index 0 even when caps or
            // filters left them out, so the list can be one longer than the caps allow.
            if (!forcedPlayerId.IsNullOrEmpty())
            {
                FBUser forcedFriend = fbFriends.FirstOrDefault(f => f.id == forcedPlayerId) ??
                                      invFriends.FirstOrDefault(f => f.id == forcedPlayerId);
                if (forcedFriend != null)
                {
                    if (result.Contains(forcedFriend))
                        result.Remove(forcedFriend);
                    result.Insert(0, forcedFriend);
                }
            }
            yield return result;
        }

        /// <summary>
        /// OrderBy is stable, so friends sharing a first name keep their incoming order.
        /// </summary>
        private void AddSortedFriendsByFirstName(IEnumerable<FBUser> list, List<FBUser> result)
        {
            var sorted = list.OrderBy(friend => friend.first_name);
            result.AddRange(sorted);
        }

        private Ratios Ratios(FacebookRequestService.RequestType type)
        {
            // Example: send_energy reads the table; any other type gets new Ratios(0.8f, 0.1f,
            // 0.1f), the same split.
            return RATIOS.ContainsKey(type) ? RATIOS[type] : new Ratios(0.8f, 0.1f, 0.1f);
        }

        public Wooroutine<InboxRequests> FriendsWithAskRequest()
        {
            return wooroutineRunner.StartWooroutine<InboxRequests>(FriendsWithAskRequestRoutine());
        }

        private IEnumerator FriendsWithAskRequestRoutine()
        {

            var coFbR = facebookService.facebookRequestService.FbAppRequests();
            yield return coFbR;
            FbAppRequest[] appRequests = coFbR.ReturnValue.data;

            // Requests without a sender are skipped; the remaining sender ids are fetched as
            // Facebook users in one call.
            List<string> ids = appRequests.Where(r => r.from != null).Select(x => x.from.id).ToList();
            var fbReqR = friendsService.GetFacebookUsersForIds(ids);
            yield return fbReqR;
            List<FBUser> requesters = fbReqR.ReturnValue;

            InboxRequests result = ValidateAskRequest(appRequests, requesters);
            yield return result;
        }

        private InboxRequests ValidateAskRequest(FbAppRequest[] appRequests, List<FBUser> requesters)
        {
            var result = new InboxRequests();
            if (appRequests.IsNullOrEmptyCollection())
                return result;

            // A request is kept only when its sender was resolved and IsValid holds; expiry is
            // checked against ppTime's current UTC epoch, and unresolved or invalid requests are
            // dropped from both lists.
            foreach (FbAppRequest request in appRequests.Where(r => r != null && r.from != null))
            {
                FBUser friend = requesters.FirstOrDefault(f => f != null && f.id == request.from.id);
                var inboxRequest = new InboxRequest(friend, request);
                if (friend != null && request.IsValid)
                {
                    if (!request.IsExpired(ppTime.UtcNowEpoch))
                    {
                        result.requests.Add(inboxRequest);
                        inboxRequest.message = CreateMessage(friend, request.Type);
                    }
                    else
                    {
                        result.expiredRequests.Add(inboxRequest);
                        inboxRequest.message = CreateExpiredMessage();
                    }
                }
            }
            return result;
        }

        private string CreateMessage(FBUser friend, FacebookRequestService.RequestType type)
        {
            // The enum name forms the key, e.g. send_energy gives
            // "inbox.request.message.send_energy"; the friend's full name fills the "friends"
            // parameter.
            string key = $"inbox.request.message.{type}";
            string result = localizationService.GetText(key, new LocaParam("friends", friend.name));
            return result;
        }

       
        private string CreateExpiredMessage()
        {
            // Every expired entry gets the singular text with the amount fixed at "1".
            return localizationService.GetText("popup.ios.inbox.expired_requests.singular", new LocaParam("amount", "1"));
        }
    }

    public class InboxRequests
    {
        public List<InboxRequest> requests;
        public List<InboxRequest> expiredRequests;

        public InboxRequests()
        {
            requests = new List<InboxRequest>();
            expiredRequests = new List<InboxRequest>();
        }

        public bool HasRequests()
        {
            // Counts expired requests too, so this is true even when none can still be accepted.
            return Amount() > 0;
        }

        public int Amount()
        {
            return requests.Count + expiredRequests.Count;
        }
    }

    public class InboxRequest
    {
        public FbAppRequest request;
        public FBUser friend;
        public string message;

        public InboxRequest(FBUser friend, FbAppRequest request)
        {
            this.friend = friend;
            this.request = request;
        }
    }
    public class SendRequest
    {
        public FBUser friend;
        public bool selected;

        /// <summary>
        /// Defaults to selected; SetGrid passes the select-all toggle's state instead.
        /// </summary>
        public SendRequest(FBUser friend, bool selected = true)
        {
            this.friend = friend;
            this.selected = selected;
        }
    }

}
