/*
 * Sends in-game requests through the Facebook request dialog, keeps a short-lived cache of the
 * player's pending requests, and accepts and clears that inbox in one step. Sending splits
 * receivers into batches, and each batch runs a fixed sequence: backend prepare, the Facebook
 * dialog, tracking, backend create, and marking each friend as asked. Reading the inbox goes
 * through a 60-second cache in `_cachedFbAppRequests`, whose count is broadcast on `updatedInbox`.
 * Accepting all requests grants the backend's rewards, deletes the Facebook requests, sends gifts
 * back to the senders and then empties the cache.
 */
using System;
using System.Collections;
using System.Linq;
using Facebook.Unity;
using PearlsPeril.Backend;
using PearlsPeril.Config;
using PearlsPeril.GameState;
using PearlsPeril.Localization;
using PearlsPeril.MultiFriendSelector;
using PearlsPeril.Tracking;
using Alsanor.Coroutines;
using Alsanor.Foundation.Json;
using Alsanor.MinMVC;
using Alsanor.Services.ErrorAnalytics;
using Alsanor.Signals;
using Alsanor.Utils;

namespace PearlsPeril.Shared
{
    /// <summary>
    /// Public operations return wooroutines started on `wooroutineRunner`, so callers yield on them
    /// and read `ReturnValue` once they finish.
    /// </summary>
    public class FacebookRequestService
    {
        /// <summary>
        /// Largest number of receivers handed to one Facebook dialog and one backend create call.
        /// </summary>
        const int BATCH_SIZE = 50;
        /// <summary>
        /// Age in seconds after which a cached inbox is fetched again even when the caller allows
        /// the cache.
        /// </summary>
        const int CACHE_VALID_SECONDS = 60;

        [Inject]
        public IFacebookBackendService backendService;

        [Inject]
        public FriendsService friendsService;

        [Inject]
        public ILocalizationService localizationService;

        [Inject]
        public IConfigService configs;

        [Inject]
        public Environment.IEnvironment environment;

        [Inject]
        public IFacebookTrackingService fbTrackingService;

        [Inject]
        public IWooroutineRunner wooroutineRunner;

        [Inject]
        public IFacebookApiHelper facebookApiHelper;

        [Inject]
        public IResourceManager resourceManager;

        [Inject]
        public IJsonParser jsonParser;

        /*
         * The data contained in here is just an overview of the inbox requests - the _cachedFbAppRequests data is NOT the actual inbox request data!
         */
        public readonly PPSignal<int> updatedInbox = new PPSignal<int>();

        /// <summary>
        /// Fired once after every batch of a `send_energy` send has succeeded, and not for any
        /// other request type.
        /// </summary>
        public readonly PPSignal sentEnergy = new PPSignal();

        /// <summary>
        /// Replaced on each successful fetch, and reset to an empty result after accept-all so the
        /// count drops until the next fetch.
        /// </summary>
        FbAppRequestsResult _cachedFbAppRequests = new FbAppRequestsResult();
        /// <summary>
        /// Count of pending requests in the last cached fetch, which is the value sent on
        /// `updatedInbox`.
        /// </summary>
        public int RequestCount
        {
            get
            {
                return _cachedFbAppRequests.data.Length;
            }
        }

        /// <summary>
        /// Starts at `DateTime.MinValue`, so the first inbox read always fetches from Facebook.
        /// </summary>
        DateTime _cacheLastUpdated;

        /// <summary>
        /// Member names are sent as text: `ToString()` gives the backend request type and the
        /// `fb.request.&lt;name&gt;` localization key, and an `ask` prefix selects the ask-for
        /// action.
        /// </summary>
        public enum RequestType
        {
            not_set,
            send_energy,
            send_gift,
            send_ticket,
            ask_energy,
            ask_ticket,
            chapter_unlock,
            ask_collection_item,
            tournament_unlock
        }

        public Wooroutine<bool> SendEnergyRequests(string[] receivers, TrackingSource trackingSource)
        {
            return wooroutineRunner.StartWooroutine<bool>(SendRequestsRoutine(RequestType.send_energy, receivers, trackingSource));
        }

        public Wooroutine<bool> SendGiftRequests(string[] receivers, TrackingSource trackingSource)
        {
            return wooroutineRunner.StartWooroutine<bool>(SendRequestsRoutine(RequestType.send_gift, receivers, trackingSource));
        }

        public Wooroutine<bool> SendTicketsRequests(string[] receivers, TrackingSource trackingSource)
        {
            return wooroutineRunner.StartWooroutine<bool>(SendRequestsRoutine(RequestType.send_ticket, receivers, trackingSource));
        }

        /// <summary>
        /// General entry point that can also pass the select-all flag to tracking and a `spec`
        /// string to the backend.
        /// </summary>
        public Wooroutine<bool> SendRequests(string[] receivers, RequestType type, TrackingSource trackingSource, bool isSelectAllUsed, string spec = null)
        {
            return wooroutineRunner.StartWooroutine<bool>(SendRequestsRoutine(type, receivers, trackingSource, isSelectAllUsed, spec));
        }

        /// <summary>
        /// Batches run one after another, and the first failing batch ends the routine with false,
        /// leaving earlier batches sent. An empty receiver array gives zero batches, so it still
        /// fires the signals and returns true.
        /// </summary>
        private IEnumerator SendRequestsRoutine(RequestType type, string[] receivers, TrackingSource trackingSource, bool isSelectAllUsed = false, string spec = null)
        {
            // check for duplicated receivers
            if (receivers.Distinct().Count() != receivers.Count())
            {
                // Duplicates are only logged; they are still sent and can land in different
                // batches.
                ErrorAnalytics.Log.Error("fb requests are not unique");
            }
            // For example 120 receivers give ceil(120 / 50.0) = 3 batches of 50, 50 and 20.
            var numBatches = (int)Math.Ceiling(receivers.Length / (float)BATCH_SIZE);
            for (var i = 0; i < numBatches; i++)
            {
                var sendCo = wooroutineRunner.StartWooroutine<bool>(SendRequestBatchRoutine(type,receivers.Skip(i * BATCH_SIZE).Take(BATCH_SIZE).ToArray(), trackingSource, isSelectAllUsed, spec));
                yield return sendCo;
                if (!sendCo.ReturnValue)
                {
                    yield return false;
                    yield break;
                }
            }
            // Reached only when every batch returned true.
            DispatchRequestSignals(type);
            yield return true;
        }

        /// <summary>
        /// Yields false when the dialog fails or is cancelled or when the backend create call
        /// fails; otherwise yields true after marking each receiver.
        /// </summary>
        private IEnumerator SendRequestBatchRoutine(RequestType type, string[] receivers, TrackingSource trackingSource, bool isSelectAllUsed, string spec = null)
        {
            // The backend's prepare response is serialized into the Facebook request's `data`
            // payload.
            var beprepareCo = backendService.PrepareAppRequest(type.ToString(), spec);
            yield return beprepareCo;

            var fbCo = GetFbAppRequestRoutine(type, beprepareCo.ReturnValue.data, receivers);
            yield return fbCo;

            // Friends are fetched before tracking because the tracking call takes them along with
            // the dialog result.
            var friendServiceCoroutine = friendsService.GetBackendFriends(true);
            yield return friendServiceCoroutine;

            // Tracking runs before the error check, so failed and cancelled dialogs are tracked
            // too.
            fbTrackingService.TrackRequestSent(type, fbCo.ReturnValue, friendServiceCoroutine.ReturnValue, trackingSource, isSelectAllUsed);
            // A failed or cancelled dialog returns before the backend create call, so nothing is
            // recorded on the backend and no friend is marked.
            if (!String.IsNullOrEmpty(fbCo.ReturnValue.Error) || fbCo.ReturnValue.Cancelled)
            {
                yield return false;
                yield break;
            }
            // Only after the backend accepts the request is each receiver marked as sent by
            // `SetRequestSent`.
            var beCreateCo = backendService.CreateAppRequest(type.ToString(), receivers, spec);
            yield return beCreateCo;
            if (beCreateCo.ReturnValue.status != "ok")
            {
                ErrorAnalytics.Log.Error("fb_request/create failed " + type);
                yield return false;
                yield break;
            }
            foreach (var p_friend in receivers)
            {
                friendsService.SetRequestSent(p_friend, type);
            }
            yield return true;
        }

        private void DispatchRequestSignals(RequestType type)
        {
            switch (type)
            {
                case RequestType.send_energy:
                    sentEnergy.Dispatch();
                    break;
                default:
                    // dispatch nothing
                    break;
            }
        }

        Wooroutine<IAppRequestResult> GetFbAppRequestRoutine(RequestType type, FBRequestPrepareDataResponse requestData, string[] receivers)
        {
            return wooroutineRunner.StartWooroutine<IAppRequestResult>(FBAppRequestRoutine(type, requestData, receivers));
        }

        #region FacebookAPIs

        /// <summary>
        /// Runs the Facebook request dialog and yields its result once the SDK callback has
        /// delivered it.
        /// </summary>
        IEnumerator FBAppRequestRoutine(RequestType type, FBRequestPrepareDataResponse requestData, string[] receivers)
        {
            string message = localizationService.GetText(String.Format("fb.request.{0}", type));
            string data = JSON.Serialize(requestData);

            // `ask_energy`, `ask_ticket` and `ask_collection_item` map to ASKFOR and every other
            // type maps to SEND.
            OGActionType actionType = GetActionType(type);

            string objectId = GetObjectId(type);

            IAppRequestResult fbResult = null;
            // Types with a configured object id use the action-typed overload; types without one
            // (`chapter_unlock`, `tournament_unlock`, `not_set`) use the plain overload with no
            // action or object.
            if (!objectId.IsNullOrEmpty())
            {
                FB.AppRequest(
                    message: message,
                    actionType: actionType,
                    objectId: objectId,
                    to: receivers,
                    data: data,
                    callback: delegate(IAppRequestResult result) { fbResult = result; });

            }
            else
            {
                FB.AppRequest(
                    message: message,
                    to: receivers,
                    filters: null,
                    excludeIds: null,
                    maxRecipients: null,
                    data: data,
                    title: null,
                    callback: delegate(IAppRequestResult result) { fbResult = result; });
            }
            // Polls once per frame until the callback sets `fbResult`, so the routine stays
            // running until the SDK responds.
            while (fbResult == null)
            {
                yield return null;
            }
            yield return fbResult;
        }

        OGActionType GetActionType(RequestType type)
        {
            return type.ToString().StartsWith("ask") ? OGActionType.ASKFOR : OGActionType.SEND;
        }

        /// <summary>
        /// Returns null for types without a case, which sends `FBAppRequestRoutine` down its
        /// plain-request path.
        /// </summary>
        string GetObjectId(RequestType type)
        {
            FbObjectIdsEnvironementConfig config = FbObjectIdsEnvironementConfig();

            string ret = null;
            switch (type)
            {
                case RequestType.ask_energy:
                case RequestType.send_energy:
                    ret = config.energy.ToString();
                    break;

                case RequestType.ask_ticket:
                case RequestType.send_ticket:
                    ret = config.ticket.ToString();
                    break;

                case RequestType.send_gift:
                    ret = config.gift.ToString();
                    break;

                case RequestType.ask_collection_item:
                    ret = config.collection_item.ToString();
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Chooses the object id set for the backend environment named in the environment config.
        /// </summary>
        FbObjectIdsEnvironementConfig FbObjectIdsEnvironementConfig()
        {
            var ids = configs.Get<FbObjectIdsConfig>();
            FbObjectIdsEnvironementConfig ret;
            switch (environment.Config.sbsEnvironment)
            {
                case "staging":
                    ret = ids.staging;
                    break;
                case "production":
                    ret = ids.production;
                    break;
                // Any environment name other than `staging` or `production`, including null, uses
                // the `ci` ids.
                default:
                    ret = ids.ci;
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Graph path that lists the current user's pending app requests.
        /// </summary>
        private const string REQUEST_PATH = "me/apprequests";

        public Wooroutine<FbAppRequestsResult> FbAppRequests(bool useCache = true)
        {
            // Broadcasts the count already cached before the fetch starts, so listeners get an
            // immediate value and the routine later sends the refreshed one.
            updatedInbox.Dispatch(RequestCount);
            return wooroutineRunner.StartWooroutine<FbAppRequestsResult>(FbAppRequestsRoutine(useCache));
        }

        /// <summary>
        /// Yields the cached result unless it is older than 60 seconds or `useCache` is false, in
        /// which case it fetches again.
        /// </summary>
        private IEnumerator FbAppRequestsRoutine(bool useCache = true)
        {
            DateTime now = DateTime.UtcNow;
            TimeSpan diff = now - _cacheLastUpdated;

            // With a cache filled 45 seconds ago the diff is 45, so no fetch happens unless
            // `useCache` is false; at 61 seconds a fetch runs.
            var needsUpdate = diff.TotalSeconds > CACHE_VALID_SECONDS;

            if (needsUpdate || !useCache)
            {
                var co = wooroutineRunner.StartWooroutine<FBResult>(LoadFbAppRequestsRoutine());
                yield return co;

                FBResult result = co.ReturnValue;
                FbAppRequestsResult requests = new FbAppRequestsResult();

                // Only a successful call replaces the cache and resets its timestamp.
                if (result.State == FBResult.ResultState.SUCCESS)
                {
                    requests = jsonParser.ToObject<FbAppRequestsResult>(result.RawResult);
                    _cachedFbAppRequests = requests;
                    _cacheLastUpdated = DateTime.UtcNow;
                }
                else
                {
                    // On failure the caller gets a new empty result while the old cache and its
                    // timestamp stay as they were, so the broadcast count is the old one.
                    updatedInbox.Dispatch(RequestCount);
                    yield return requests;
                    yield break;
                }
            }
            updatedInbox.Dispatch(RequestCount);
            yield return _cachedFbAppRequests;
        }

        private IEnumerator LoadFbAppRequestsRoutine()
        {
            var apiCall = new WaitForFacebookApiCall<FBResult>(facebookApiHelper, REQUEST_PATH, HttpMethod.GET, null, null);
            yield return apiCall;
            yield return apiCall.Result;
        }

        #endregion FacebookAPIs

        //
        //	Accept all
        //

        public Wooroutine<AcceptAllRequestsResponseChanges> AcceptAndDeleteAllRequests(InboxRequests requests)
        {
            // Yields the granted changes, or null when the backend reply carries no changes.
            return wooroutineRunner.StartWooroutine<AcceptAllRequestsResponseChanges>(AcceptAndDeleteAllRequestsRoutine(requests));
        }

        /// <summary>
        /// The order matters: rewards are granted only after the backend accepted, Facebook
        /// deletion and return gifts run only after granting, and the cache is cleared last.
        /// </summary>
        IEnumerator AcceptAndDeleteAllRequestsRoutine(InboxRequests requests)
        {
            var acceptAllCo = backendService.AcceptAllRequestsRoutine(requests);
            yield return acceptAllCo;

            // A failed reply comes without changes; then nothing is granted or deleted.
            if (acceptAllCo.ReturnValue == null || acceptAllCo.ReturnValue.changes == null)
            {
                ErrorAnalytics.Log.Error("fb_request/accept_all failed");
                yield return null;
                yield break;
            }
            AcceptAllRequestsResponseChanges changes = acceptAllCo.ReturnValue.changes;

            // Rewards are tracked and then added, using the amounts from the backend reply and not
            // from the inbox entries.
            fbTrackingService.TrackInboxRequests(changes.coins, changes.energy, changes.ticket);

            resourceManager.AddResources(
                    Resource.Coins(changes.coins),
                    Resource.Energy(changes.energy),
                    Resource.Material(25, changes.ticket));

            // Deletion finishes before the return gifts start, since each is yielded in turn.
            yield return wooroutineRunner.StartCoroutine(DeleteAllFacebookRequestsRoutine(requests));
            yield return wooroutineRunner.StartCoroutine(GiftAllSendersRoutine(requests.requests));

            // The inbox is now treated as empty without a new fetch, so listeners get a count from
            // an empty result.
            _cachedFbAppRequests = new FbAppRequestsResult();
            updatedInbox.Dispatch(RequestCount);

            yield return changes;
        }

        /// <summary>
        /// Accepted requests are tracked as accepted and expired ones as rejected, and both kinds
        /// are then deleted from Facebook.
        /// </summary>
        private IEnumerator DeleteAllFacebookRequestsRoutine(InboxRequests inboxRequests)
        {
            var requestIdsToDelete = new System.Collections.Generic.List<string>();

            for (int i = 0; i < inboxRequests.requests.Count; i++)
            {
                InboxRequest inboxRequest = inboxRequests.requests[i];
                fbTrackingService.TrackRequestAccepted(inboxRequest);
                requestIdsToDelete.Add(inboxRequest.request.id);
            }

            for (int i = 0; i < inboxRequests.expiredRequests.Count; i++)
            {
                InboxRequest inboxRequest = inboxRequests.expiredRequests[i];
                fbTrackingService.TrackRequestRejected(inboxRequest);
                requestIdsToDelete.Add(inboxRequest.request.id);
            }

            // delete requests in steps of 10
            for (int j = 0; j < requestIdsToDelete.Count; j += 10)
            {
                // Chunks of at most 10 ids: 23 ids become ranges starting at 0, 10 and 20, with
                // 10, 10 and 3 ids.
                System.Collections.Generic.List<string> idsToDelete = requestIdsToDelete.GetRange(j, Math.Min(10, requestIdsToDelete.Count - j));
                yield return wooroutineRunner.StartWooroutine<FBResult>(DeleteFacebookRequetsRoutine(idsToDelete));
            }
        }

        private IEnumerator DeleteFacebookRequetsRoutine(System.Collections.Generic.List<string> requestIdsToDelete)
        {
            // One Graph DELETE call removes several requests at once through a comma-separated
            // `ids` query.
            string graphCall = String.Format("/?ids={0}", requestIdsToDelete.ToCommaSeparateList());
            var apiCall = new WaitForFacebookApiCall<FBResult>(facebookApiHelper, graphCall, HttpMethod.DELETE, null, null);
            yield return apiCall;
            yield return apiCall.Result;
        }

        /// <summary>
        /// Sends one gift to each distinct sender, as a batched gift send tracked with the inbox
        /// source.
        /// </summary>
        private IEnumerator GiftAllSendersRoutine(System.Collections.Generic.List<InboxRequest> requests)
        {
            // Senders whose request was itself a gift are left out, and `Distinct` makes a sender
            // with several requests receive one gift.
            var uniqueReceivers = requests.Where(r => r.request.Type != RequestType.send_gift).Select(r => r.request.from.id).Distinct().ToArray();
            yield return SendGiftRequests(uniqueReceivers, TrackingSource.REQUEST_SEND_GIFT_FROM_INBOX);
        }
    }
}
