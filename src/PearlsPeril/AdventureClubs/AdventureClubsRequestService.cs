/*
 * Keeps the client's lists of adventure-club requests and notifications in step with a push
 * connection, and defines the request, notification and notification-type data they hold. Init
 * builds the connector URL from the bootstrap socket base and the session id, subscribes to pushed
 * messages and starts the connector. Each message either makes the service reload requests from
 * the backend or replaces the notification list. Both lists are shared state: accept, reject and
 * acknowledge change them, and each change is broadcast through the matching signal. Lifecycle
 * signals start and stop the connector, and Cleanup removes the listeners that Init added.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PearlsPeril.Backend;
using PearlsPeril.Logging;
using PearlsPeril.Shared;
using Alsanor.Coroutines;
using Alsanor.Core.Utilities;
using Alsanor.MinMVC;
using Alsanor.Signals;
using Alsanor.UnityFramework;

namespace PearlsPeril.AdventureClubs
{
    public class AdventureClubsRequestService
    {
        [Inject] public AdventureClubsService adventureClubsService;
        [Inject] public IAdventureClubsRequestConnector requestConnector;
        [Inject] public IAdventureClubsBackendService backendService;
        [Inject] public TrackingService trackingService;
        [Inject] public ILifeCycle lifeCycle;
        [Inject] public FacebookService facebookService;
        [Inject] public IWooroutineRunner wooroutineRunner;
        [Inject] public ISessionService sessionService;
        [Inject] public IBootstrapModel bootstrapModel;
        [Inject] public ILog log;

        /// <summary>
        /// The signals pass these same list instances, so a listener holds the live list and sees
        /// later changes to it.
        /// </summary>
        public PPSignal<List<AdventureClubNotification>> OnNotifcationsUpdated { get; private set; }
        public PPSignal<List<AdventureClubRequest>> OnRequestsUpdated { get; private set; }
        public List<AdventureClubNotification> AdventureClubNotifications { get; private set; }
        public List<AdventureClubRequest> AdventureClubRequests { get; private set; }

        public AdventureClubsRequestService()
        {
            AdventureClubNotifications = new List<AdventureClubNotification>();
            AdventureClubRequests = new List<AdventureClubRequest>();
            OnNotifcationsUpdated = new PPSignal<List<AdventureClubNotification>>();
            OnRequestsUpdated = new PPSignal<List<AdventureClubRequest>>();
        }

        public void Init()
        {
            // When the feature is off or there is no Facebook user data, nothing is subscribed and
            // the connector never starts, so both lists stay empty.
            if (!adventureClubsService.IsFeatureAvailable ||
                !facebookService.HasUserData)
            {
                return;
            }

            // The session id is appended directly to the base URL with no separator: base B and id
            // S give the string B followed by S.
            String webSocketUrl = String.Format("{0}{1}", bootstrapModel.WebSocketBackendUrl, sessionService.SessionId);

            // The message listener is attached before the connector starts, so the first pushed
            // message already has a handler.
            requestConnector.OnMessage.AddListener(HandleMessage);
            requestConnector.Init(webSocketUrl);
            requestConnector.Start();

            lifeCycle.DidBecameActiveSignal.AddListener(HandleApplicationDidBecameActive);
            lifeCycle.WillBecomeInactiveSignal.AddListener(HandleApplicationWillBecomeInactiveSignal);
            lifeCycle.QuitSignal.AddListener(HandleApplicationQuit);
        }

        private void HandleMessage(AdventureClubsRequestResponseData response)
        {
            // The family and user fields only act as a trigger; the requests themselves are
            // fetched fresh from the backend. The two checks are independent, so a single message
            // can cause both a reload and a notification update.
            var requestsUpdateIsAvailable = !response.family.IsNullOrEmpty()
                                            || !response.user.IsNullOrEmpty();

            if (requestsUpdateIsAvailable)
            {
                LoadAdventureClubRequests();
            }

            var notificationsUpdateIsAvailable =
                !response.notifications.IsNullOrEmptyCollection();

            if (notificationsUpdateIsAvailable)
            {
                ParseAdventureClubNotifications(response.notifications);
            }
        }

        /// <summary>
        /// Removes every stored notification of the given type, collects their ids, and hands them
        /// to the private overload. That overload sends only a non-empty id list but always
        /// dispatches the update.
        /// </summary>
        public void AcknowledgeAdventureClubNotifications(
            AdventureClubNotificationType notificationType)
        {
            List<String> requestIdsToAcknowledge = new List<string>();
            AdventureClubNotifications.RemoveAll(n =>
                    {
                        if (n.notificationType == notificationType)
                        {
                            requestIdsToAcknowledge.Add(n.notificationId);
                            return true;
                        }

                        return false;
                    });

            AcknowledgeAdventureClubNotifications(requestIdsToAcknowledge);
        }

        /// <summary>
        /// Removes from the stored list every request that is neither an invite nor a join request
        /// and sends those through the backend accept call. Invites and join requests stay until
        /// they are accepted or rejected explicitly. A null argument returns before anything
        /// changes.
        /// </summary>
        public void AcknowledgeAdventureClubRequests(List<AdventureClubRequest> requests)
        {
            if (requests == null) { return; }
            List<AdventureClubRequest> requestsToAcknowledge = new List<AdventureClubRequest>();

            AdventureClubRequests.RemoveAll(request =>
                    {
                        if (request.RequestType != AdventureClubRequestType.INVITE_REQUEST &&
                            request.RequestType != AdventureClubRequestType.JOIN_REQUEST)
                        {
                            requestsToAcknowledge.Add(request);
                            return true;
                        }

                        return false;
                    });

            // The backend is only called with a non-empty list, but listeners are notified either
            // way.
            if (requestsToAcknowledge.Count > 0)
            {
                backendService.AcceptAdventureClubRequests(requestsToAcknowledge);
            }

            OnRequestsUpdated.Dispatch(AdventureClubRequests);
        }

        /// <summary>
        /// Scans the request list, not the notification list, for any entry of the given type, and
        /// returns false when the list is empty.
        /// </summary>
        public Boolean HasNotificationOf(AdventureClubRequestType requestType)
        {
            foreach (var adventureClubRequest in AdventureClubRequests)
            {
                if (adventureClubRequest.RequestType == requestType)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Coroutine that yields the backend call, then yields its response so a caller can read
        /// the per-request results. A missing response or a missing id counts as not accepted.
        /// </summary>
        public IEnumerator AcceptAdventureClubRequest(AdventureClubRequest request)
        {
            Wooroutine<AdventureClubAcceptRequestsResponseData> wooRoutine =
                backendService.AcceptAdventureClubRequests(new List<AdventureClubRequest> { request });
            yield return wooRoutine;

            bool accepted;
            // A request counts as accepted only when the response has a results map and that map
            // holds this request's id with the value true.
            if (wooRoutine.ReturnValue != null && wooRoutine.ReturnValue.results != null && wooRoutine.ReturnValue.results.TryGetValue(request.request_id, out accepted) && accepted)
            {
                AdventureClubRequests.Remove(request);
                // Accepting an invite makes its club the player's club, which later filters out
                // invites to that club and notifications from other clubs.
                if (request.RequestType == AdventureClubRequestType.INVITE_REQUEST)
                {
                    adventureClubsService.MyClubId = request.club_id;
                }
                trackingService.TrackAdventureClubRequestAccepted(request);
            }

            // Listeners are notified even when the accept failed; in that case the list is
            // unchanged.
            OnRequestsUpdated.Dispatch(AdventureClubRequests);

            // The second yield hands the response, possibly null, to the caller as the coroutine's
            // final value.
            yield return wooRoutine.ReturnValue;
        }

        public void RejectAdventureClubRequest(AdventureClubRequest request)
        {
            // The request leaves the local list before the backend call finishes. The returned
            // routine is not awaited, so the list, the signal and the tracking change whatever the
            // backend answers.
            AdventureClubRequests.Remove(request);
            backendService.RejectAdventureClubRequests(new List<AdventureClubRequest> { request });
            OnRequestsUpdated.Dispatch(AdventureClubRequests);
            trackingService.TrackAdventureClubRequestRejected(request);
        }

        [Cleanup]
        public void Cleanup()
        {
            // Destroying the connector stops it and detaches its socket handlers; the lifecycle
            // listeners added in Init are then removed here.
            if (requestConnector != null)
            {
                requestConnector.Destroy();
            }

            lifeCycle.DidBecameActiveSignal.RemoveListener(HandleApplicationDidBecameActive);
            lifeCycle.WillBecomeInactiveSignal.RemoveListener(HandleApplicationWillBecomeInactiveSignal);
            lifeCycle.QuitSignal.RemoveListener(HandleApplicationQuit);
        }

        private void LoadAdventureClubRequests()
        {
            // HandleMessage is synchronous, so the backend round trip runs as a coroutine on the
            // injected runner.
            wooroutineRunner.StartCoroutine(LoadAdventureClubRequestsRoutine());
        }

        private IEnumerator LoadAdventureClubRequestsRoutine()
        {
            Wooroutine<AdventureClubRequestsResponseData> wooRoutine =
                backendService.AdventureClubRequests();
            yield return wooRoutine;
            AdventureClubRequestsResponseData responseData = wooRoutine.ReturnValue;

            // A missing club id is stored as 0.
            adventureClubsService.MyClubId = responseData.my_club_id ?? 0;
            // The list is rebuilt from scratch, so requests absent from the response disappear.
            AdventureClubRequests.Clear();
            var clubsWithInvites = new List<Int32>();
            // Every non-invite request is kept. Invites keep only the first per club and drop any
            // for the player's own club. Example: invites for clubs 7, 7 and 9 with MyClubId 9
            // keep only the first invite from club 7.
            foreach (AdventureClubRequest request in responseData.requests)
            {
                if (request.RequestType != AdventureClubRequestType.INVITE_REQUEST)
                {
                    AdventureClubRequests.Add(request);
                    continue;
                }

                if (clubsWithInvites.Contains(request.club_id) ||
                    request.club_id == adventureClubsService.MyClubId)
                {
                    continue;
                }

                AdventureClubRequests.Add(request);
                clubsWithInvites.Add(request.club_id);
            }

            OnRequestsUpdated.Dispatch(AdventureClubRequests);
        }

        private void ParseAdventureClubNotifications(
            Dictionary<String, AdventureClubsRequestResponseNotificationData> rawNotifications)
        {
            // Each pushed notification set replaces the previous one; the dictionary key becomes
            // the notification id.
            AdventureClubNotifications.Clear();
            rawNotifications.ForEach(keyValuePair =>
                {
                    String notificationId = keyValuePair.Key;
                    AdventureClubsRequestResponseNotificationData rawNotification = keyValuePair.Value;

                    AdventureClubNotifications.Add(
                        new AdventureClubNotification(
                            notificationId,
                            rawNotification.family_id,
                            rawNotification.type));
                });

            List<String> requestIdsToAcknowledge = new List<String>();
            // Notifications whose club differs from MyClubId are dropped and acknowledged at once.
            // Example: with MyClubId 5, notification a from club 5 is kept and notification b from
            // club 3 is acknowledged.
            AdventureClubNotifications.RemoveAll(n =>
                    {
                        if (n.adventureClubId != adventureClubsService.MyClubId)
                        {
                            requestIdsToAcknowledge.Add(n.notificationId);
                            return true;
                        }

                        return false;
                    });

            // Either branch dispatches exactly once, because the acknowledge overload dispatches
            // as well.
            if (requestIdsToAcknowledge.Count > 0)
            {
                AcknowledgeAdventureClubNotifications(requestIdsToAcknowledge);
            }
            else
            {
                OnNotifcationsUpdated.Dispatch(AdventureClubNotifications);
            }
        }

        private void AcknowledgeAdventureClubNotifications(List<String> requestIdsToAcknowledge)
        {
            // Sends a JSON object with action set to acknowledge and the id list under
            // request_ids; an empty list sends nothing.
            if (requestIdsToAcknowledge.Count > 0)
            {
                Dictionary<String, Object> requestData =
                    new Dictionary<String, Object>
                        {
                            { "action", "acknowledge" },
                            { "request_ids", requestIdsToAcknowledge },
                        };
                requestConnector.SendMessage(PPAdapters.Json.ToJson(requestData));
            }

            // This runs even when nothing was sent, so callers of this overload always produce an
            // update.
            OnNotifcationsUpdated.Dispatch(AdventureClubNotifications);
        }

        private void HandleApplicationDidBecameActive()
        {
            log.Trace("Start WebSocket after application did became active.");
            // Restarts the connection when the app returns to the foreground.
            requestConnector.Start();
        }

        private void HandleApplicationWillBecomeInactiveSignal()
        {
            log.Trace("Close WebSocket connection after application will become inactive.");
            // Closes the connection while the app is in the background; it is reopened when the
            // app becomes active again.
            requestConnector.Stop();
        }

        private void HandleApplicationQuit()
        {
            log.Trace("Close WebSocket connection after application quit.");
            requestConnector.Stop();
        }
    }

    public class AdventureClubRequest
    {
        private AdventureClubRequestType _requestType;

        public String request_id;
        public int club_id;
        public String club_name;
        public Double activity;
        public String sender_id;
        public String crest_id;
        public String type;

        /// <summary>
        /// The type string is parsed on the first read and cached while the result is non-null, so
        /// a later change to type is not reflected.
        /// </summary>
        public AdventureClubRequestType RequestType
        {
            get
            {
                if (_requestType == null)
                {
                    _requestType = AdventureClubRequestType.RequestTypeForString(type);
                }
                return _requestType;
            }
        }
    }

    public class AdventureClubNotification
    {
        public readonly String notificationId;
        public readonly Int32 adventureClubId;
        public readonly AdventureClubNotificationType notificationType;

        public AdventureClubNotification(String notificationId, Int32 adventureClubId, String notificationType)
        {
            this.notificationId = notificationId;
            this.adventureClubId = adventureClubId;
            // The wire string is converted once here; an unrecognised string yields the lookup's
            // default value.
            this.notificationType = AdventureClubNotificationType.NotificationTypeForString(notificationType);
        }
    }

    /// <summary>
    /// Enum-like class with a fixed set of instances and no Equals override, so comparisons such as
    /// the one in AcknowledgeAdventureClubNotifications match by reference.
    /// </summary>
    public sealed class AdventureClubNotificationType
    {
        private readonly String type;

        public static readonly AdventureClubNotificationType UNREAD_CHAT_MESSAGE =
                new AdventureClubNotificationType("family_unread_chat_messages");
        public static readonly AdventureClubNotificationType REWARD_AVAILABLE =
                new AdventureClubNotificationType("family_reward_available");
        public static readonly AdventureClubNotificationType TASK_COMPLETED =
                new AdventureClubNotificationType("family_task_completed");
        public static readonly AdventureClubNotificationType NEW_CHALLENGE =
                new AdventureClubNotificationType("family_new_challenge");
        public static readonly AdventureClubNotificationType PROGRESSION_REWARD_AVAILABLE =
                new AdventureClubNotificationType("family_progression_reward_available");

        /// <summary>
        /// Static initializers run in textual order, so this map must stay below the instances it
        /// refers to; declared above them, it would hold nulls.
        /// </summary>
        private static readonly Dictionary<String, AdventureClubNotificationType> typeByName =
                new Dictionary<String, AdventureClubNotificationType>
                {
                        { "family_unread_chat_messages", UNREAD_CHAT_MESSAGE },
                        { "family_reward_available", REWARD_AVAILABLE },
                        { "family_task_completed", TASK_COMPLETED },
                        { "family_new_challenge", NEW_CHALLENGE },
                        { "family_progression_reward_available", PROGRESSION_REWARD_AVAILABLE },
                };

        private AdventureClubNotificationType(String type)
        {
            this.type = type;
        }

        public static AdventureClubNotificationType NotificationTypeForString(String stringId)
        {
            return typeByName.GetValueOrDefault(stringId);
        }

        public override String ToString()
        {
            return type;
        }
    }
}
