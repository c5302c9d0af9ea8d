/*
 * Sends Facebook app requests in batches and manages the player's request inbox. Each batch goes
 * through four steps: the backend prepares data, the Facebook request dialog runs, the send is
 * tracked, and the backend creates the request. Batches run in order and the send stops at the
 * first one that fails. The inbox is read from the Graph API and cached for a minute. Accepting
 * everything runs the backend accept, deletes the Facebook requests, sends gifts back to the
 * senders and empties the cache. Callers get results as Wooroutines, while listeners hear inbox
 * counts through updatedInbox and finished energy sends through sentEnergy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using PearlsPeril.Backend;
using Alsanor.Coroutines;
using MinMVC;
using Alsanor.Foundation.Json;
using Alsanor.Signals;
using Alsanor.Services;
using PearlsPeril.Config;
using PearlsPeril.Environment;
using PearlsPeril.Localization;
using PearlsPeril.Tracking;

namespace PearlsPeril.Shared
{
    public class FbRequestService
    {
        /// <summary>
        /// Value names are used as strings in three places: as the backend request type, in the
        /// localization key "fb.request.&lt;name&gt;", and in the match against REGEX_PATTERN that
        /// picks the Facebook action type and object id, so renaming a value changes all three.
        /// </summary>
        public enum RequestType
        {
            send_energy,
            send_gift,
            send_ticket,
            ask_energy,
            ask_ticket,
            chapter_unlock,
            ask_collection_item,
            tournament_unlock
        }

        /// <summary>
        /// Receivers per Facebook request call; for 120 receivers SendRequestsRoutine computes
        /// ceil(120 / 50.0) = 3 batches of 50, 50 and 20.
        /// </summary>
        const int BATCH_SIZE = 50;
        /// <summary>
        /// Age in seconds after which the cached inbox is fetched again from Facebook.
        /// </summary>
        const int CACHE_VALID_SECONDS = 60;

        [Inject] public BackendService BackendService;
        [Inject] public FriendsService FriendsService;
        [Inject] public LocalizationService LocalizationService;
        [Inject] public IConfigService configs;
        [Inject] public EnvironmentModel environment;
        [Inject] public FacebookTrackingService fbTrackingService;
        public readonly Signal<int> updatedInbox = new Signal<int>();
        public readonly Signal sentEnergy = new Signal();
        /// <summary>
        /// Starts as default(DateTime), so the first inbox read always counts as stale and fetches.
        /// </summary>
        DateTime _cacheLastUpdated;
        /// <summary>
        /// Group 1 is the verb and group 2 the item; chapter_unlock and tournament_unlock do not
        /// match, and GetActionType and GetObjectId rely on that.
        /// </summary>
        const string REGEX_PATTERN = "^(send|ask)_(energy|ticket|gift|collection_item)$";

        /// <summary>
        /// Last successfully loaded inbox; replaced on each successful fetch and reset to an empty
        /// result after accepting all requests.
        /// </summary>
        FbAppRequestsResult _cachedFbAppRequests = new FbAppRequestsResult();

        public int RequestCount { get { return _cachedFbAppRequests.data.Length; } }

        #region Send Requests

        public Wooroutine<bool> SendEnergyRequests(string[] receivers, TrackingSource trackingSource) {
            return WooroutineRunner.StartWooroutine<bool>(SendRequestsRoutine(RequestType.send_energy, receivers, trackingSource, false));
        }

        public Wooroutine<bool> SendGiftRequests(string[] receivers, TrackingSource trackingSource) {
            return WooroutineRunner.StartWooroutine<bool>(SendRequestsRoutine(RequestType.send_gift, receivers, trackingSource, false));
        }

        public Wooroutine<bool> SendTicketsRequests(string[] receivers, TrackingSource trackingSource) {
            return WooroutineRunner.StartWooroutine<bool>(SendRequestsRoutine(RequestType.send_ticket, receivers, trackingSource, false));
        }

        public Wooroutine<bool> SendRequests(string[] receivers, RequestType type, TrackingSource trackingSource, bool isSelectAllUsed, string spec = null) {
            return WooroutineRunner.StartWooroutine<bool>(SendRequestsRoutine(type, receivers, trackingSource, isSelectAllUsed, spec));
        }

        IEnumerator SendRequestsRoutine(RequestType type, string[] receivers, TrackingSource trackingSource, bool isSelectAllUsed = false, string spec = null) {
            // Duplicates are only logged; they are still sent.
            if (receivers.Distinct().Count() != receivers.Count()) {
                ErrorAnalytics.Log.Error("fb requests are not unique");
            }

            int numBatches = (int)Math.Ceiling(receivers.Length / (float)BATCH_SIZE);

            // Batches run one after another. On the first failed batch the routine yields false
            // and stops, batches already sent are not undone, and no signal is dispatched. With no
            // receivers there are zero batches, so it goes straight to the signals and true.
            for (int i = 0; i < numBatches; i++) {
                Wooroutine<bool> woo = WooroutineRunner.StartWooroutine<bool>(SendRequestBatchRoutine(type, receivers.Skip(i * BATCH_SIZE).Take(BATCH_SIZE).ToArray(), trackingSource, isSelectAllUsed, spec));
                yield return woo;
                if (!woo.ReturnValue) {
                    yield return false;
                    yield break;
                }
            }

            // Reached only when every batch succeeded.
            DispatchRequestSignals(type);

            yield return true;
        }

        IEnumerator SendRequestBatchRoutine(RequestType type, string[] receivers, TrackingSource trackingSource, bool isSelectAllUsed, string spec = null) {
            // The backend prepares the payload first; its data is embedded in the Facebook
            // request.
            Wooroutine<FBRequestPrepareResponse> beprepareCo = BackendService.PrepareAppRequest(type.ToString(), spec);
            yield return beprepareCo;
            Wooroutine<Facebook.Unity.IAppRequestResult> fbCo = GetFbAppRequestRoutine(type, beprepareCo.ReturnValue.data, receivers);
            yield return fbCo;
            Wooroutine<List<FBBackendUser>> friendServiceCoroutine = FriendsService.GetBackendFriends(true);
            yield return friendServiceCoroutine;
            // Tracking runs before the error check, so cancelled and failed dialogs are tracked
            // too.
            fbTrackingService.TrackRequestSent(type, fbCo.ReturnValue, friendServiceCoroutine.ReturnValue, trackingSource, isSelectAllUsed);

            // A dialog error or cancel ends the batch before the backend records anything, so the
            // backend only stores requests that Facebook sent.
            if (!StringExtensions.IsNullOrEmpty(fbCo.ReturnValue.Error) || fbCo.ReturnValue.Cancelled) {
                yield return false;
                yield break;
            }

            var beCreateCo = BackendService.CreateAppRequest(type.ToString(), receivers, spec);
            yield return beCreateCo;
            // Any status other than "ok" fails the batch and skips marking the receivers.
            if (beCreateCo.ReturnValue.status != "ok") {
                ErrorAnalytics.Log.Error("fb_request/create failed " + type);
                yield return false;
                yield break;
            }

            // Marks each receiver in FriendsService as having been sent this request type.
            foreach (string id in receivers) {
                FriendsService.SetRequestSent(id, type);
            }

            yield return true;
        }

        /// <summary>
        /// Only send_energy has a signal; other types dispatch nothing.
        /// </summary>
        void DispatchRequestSignals(RequestType type) {
            switch (type) {
                case RequestType.send_energy:
                    sentEnergy.Dispatch();
                    break;
            }
        }

        Wooroutine<Facebook.Unity.IAppRequestResult> GetFbAppRequestRoutine(RequestType type, FBRequestPrepareDataResponse requestData, string[] receivers) {
            return WooroutineRunner.StartWooroutine<Facebook.Unity.IAppRequestResult>(FBAppRequestRoutine(type, requestData, receivers));
        }

        IEnumerator FBAppRequestRoutine(RequestType type, FBRequestPrepareDataResponse requestData, string[] receivers) {
            // For send_energy the key is "fb.request.send_energy".
            string message = LocalizationService.GetText("fb.request." + type);
            // The backend's prepared data travels as the request's data string.
            string data = JSON.Serialize(requestData);
            Facebook.Unity.OGActionType actionType = GetActionType(type);
            // GetObjectId yields null for types without an object id, which chooses the plain
            // overload below.
            string objectId = GetObjectId(type) as string;

            Facebook.Unity.IAppRequestResult fbResult = null;
            // The callback fills fbResult; the loop below waits one frame at a time until it does.
            // Types with no object id, such as chapter_unlock and tournament_unlock, take the plain
            // request overload, since an action type needs an object id.
            if (objectId != null) {
                Facebook.Unity.FB.AppRequest(message, actionType, objectId, receivers, data, null, result => {
                    fbResult = result;
                });
            } else {
                Facebook.Unity.FB.AppRequest(message, receivers, null, null, null, data, null, result => {
                    fbResult = result;
                });
            }
            while (fbResult == null) {
                yield return null;
            }

            yield return fbResult;
        }

        Facebook.Unity.OGActionType GetActionType(RequestType type) {
            /* 
             * All request types, that are not "send" or "ask"
             * are of the FBActionType "OGActionType.SEND"
             */
            Regex rx = new Regex(REGEX_PATTERN);
            MatchCollection matches = rx.Matches(type.ToString());
            string result;

            foreach (Match match in matches) {
                // For ask_collection_item the split gives ask, collection and item, and the first
                // part, ask, selects ASKFOR; send_energy gives send and SEND. The anchored pattern
                // matches at most once, so the loop returns on its first pass.
                result = match.ToString().Split(new[] { '_' }, StringSplitOptions.RemoveEmptyEntries)[0];
                return (result == "ask") ? Facebook.Unity.OGActionType.ASKFOR : Facebook.Unity.OGActionType.SEND;
            }
            // Reached for types the pattern does not match, such as chapter_unlock.
            return Facebook.Unity.OGActionType.SEND;
        }

        object GetObjectId(RequestType type) {
            Regex rx = new Regex(REGEX_PATTERN);
            MatchCollection matches = rx.Matches(type.ToString());
            FbObjectIdsEnvironementConfig objectIds = FbObjectIdsEnvironementConfig();
            string result = null;

            foreach (Match match in matches) {
                // Takes the text from the start of group 2 to the end. For ask_collection_item,
                // group 2 starts at index 4, giving collection_item, and since the pattern is
                // anchored at $ this equals the group itself.
                switch (type.ToString().Substring(match.Groups[2].Index)) {
                    case "energy":
                        result = objectIds.energy.ToString();
                        break;
                    case "ticket":
                        result = objectIds.ticket.ToString();
                        break;
                    case "gift":
                        result = objectIds.gift.ToString();
                        break;
                    case "collection_item":
                        result = objectIds.collection_item.ToString();
                        break;
                    default:
                        break;
                }
            }
            // Stays null for types the pattern does not match.
            return result;
        }

        FbObjectIdsEnvironementConfig FbObjectIdsEnvironementConfig() {
            FbObjectIdsConfig objectIds = configs.Get<FbObjectIdsConfig>();
            // Any environment name besides staging and production, null included, falls back to
            // the ci ids.
            switch (environment.Config.sbsEnvironment) {
                case "staging":
                    return objectIds.staging;
                case "production":
                    return objectIds.production;
                default:
                    return objectIds.ci;
            }
        }

        #endregion

        #region Request Inbox

        public Wooroutine<FbAppRequestsResult> FbAppRequests(bool useCache = true) {
            // Reports the cached count at once; the routine reports again after any refresh, so
            // listeners may get two updates per call.
            updatedInbox.Dispatch(RequestCount);
            return WooroutineRunner.StartWooroutine<FbAppRequestsResult>(FbAppRequestsRoutine(useCache));
        }

        IEnumerator FbAppRequestsRoutine(bool useCache = true) {
            // A fetch happens when more than 60 seconds have passed since the last successful
            // load, or whenever useCache is false.
            bool needsUpdate = DateTime.UtcNow.Subtract(_cacheLastUpdated).TotalSeconds > CACHE_VALID_SECONDS;
            if (needsUpdate || !useCache) {
                Wooroutine<FBResult> co = WooroutineRunner.StartWooroutine<FBResult>(LoadFbAppRequestsRoutine());
                yield return co;
                FBResult result = co.ReturnValue;
                var requests = new FbAppRequestsResult();
                if (result.State == FBResult.ResultState.SUCCESS) {
                    requests = Alsanor.LitJSON.JsonMapper.ToObject<FbAppRequestsResult>(result.RawResult);
                    _cachedFbAppRequests = requests;
                    _cacheLastUpdated = DateTime.UtcNow;
                } else {
                    // On failure the cache and its timestamp stay as they were, so the next call
                    // fetches again; listeners get the old cached count while the caller gets an
                    // empty result.
                    updatedInbox.Dispatch(RequestCount);
                    yield return requests;
                    yield break;
                }
            }
            updatedInbox.Dispatch(RequestCount);
            yield return _cachedFbAppRequests;
        }


        IEnumerator LoadFbAppRequestsRoutine() {
            FBResult fbResult = null;
            // Graph API read of the current user's pending app requests; the callback converts the
            // raw result through FacebookService.GetFBResult and the loop below waits for it.
            Facebook.Unity.FB.API("me/apprequests", Facebook.Unity.HttpMethod.GET, result => {
                fbResult = FacebookService.GetFBResult(result);
            });

            while (fbResult == null)
                yield return null;

            yield return fbResult;
        }

        #endregion

        #region Respond Requests

        public Wooroutine<AcceptAllRequestsResponseChanges> AcceptAndDeleteAllRequests(MultiFriendSelector.InboxRequests requests) {
            return WooroutineRunner.StartWooroutine<AcceptAllRequestsResponseChanges>(AcceptAndDeleteAllRequestsRoutine(requests));
        }

        IEnumerator AcceptAndDeleteAllRequestsRoutine(MultiFriendSelector.InboxRequests requests) {

            // The backend accepts first; Facebook deletion and return gifts follow only when it
            // reports changes.
            Wooroutine<AcceptAllRequestsResponse> acceptAllCo = BackendService.AcceptAllRequestsRoutine(requests);
            yield return acceptAllCo;
            // Without the backend's changes the accept failed, and the requests stay.
            if (acceptAllCo.ReturnValue == null || acceptAllCo.ReturnValue.changes == null) {
                yield break;
            }
                
            var result = acceptAllCo.ReturnValue.changes;
            // Deletion finishes before gifting starts, and neither outcome is checked.
            yield return WooroutineRunner.StartCoroutine(DeleteAllFacebookRequestsRoutine(requests));
            yield return WooroutineRunner.StartCoroutine(GiftAllSendersRoutine(requests.requests));
            // The cache is emptied but its timestamp is kept, so within 60 seconds of the last
            // load FbAppRequests returns this empty inbox without fetching.
            _cachedFbAppRequests = new FbAppRequestsResult();
            updatedInbox.Dispatch(RequestCount);
            yield return result;
        }

        IEnumerator DeleteAllFacebookRequestsRoutine(MultiFriendSelector.InboxRequests requests) {

            // Accepted requests are tracked as accepted and expired ones as rejected; each one is
            // deleted on Facebook in turn, waiting for the previous deletion.
            for (int i = 0; i < requests.requests.Count(); i++) {
                fbTrackingService.TrackRequestAccepted(requests.requests[i]);
                yield return WooroutineRunner.StartWooroutine<FBResult>(DeleteFacebookRequestRoutine(requests.requests[i].request.id));
            }

            for (int i = 0; i < requests.expiredRequests.Count(); i++) {
                fbTrackingService.TrackRequestRejected(requests.expiredRequests[i]);
                yield return WooroutineRunner.StartWooroutine<FBResult>(DeleteFacebookRequestRoutine(requests.expiredRequests[i].request.id));
            }
        }

        IEnumerator DeleteFacebookRequestRoutine(string requestId) {

            FBResult fbResult = null;
            // The Graph path is "/" followed by the request id, sent as DELETE.
            Facebook.Unity.FB.API(string.Format("/{0}", requestId)
                                  , Facebook.Unity.HttpMethod.DELETE, result => {
                fbResult = FacebookService.GetFBResult(result);
            });

            while (fbResult == null)
                yield return null;
            yield return fbResult;
        }


        IEnumerator GiftAllSendersRoutine(List<MultiFriendSelector.InboxRequest> requests) {
            // Received gifts are not answered with a gift, and Distinct means each remaining
            // sender is gifted once. If every request was a gift, the array is empty and the send
            // yields true without any batches.
            string[] uniqueReceivers = requests.Where(r => r.request.Type != RequestType.send_gift).Select(r => r.request.from.id).Distinct().ToArray();
            yield return SendGiftRequests(uniqueReceivers, TrackingSource.REQUEST_SEND_GIFT_FROM_INBOX);
        }

        #endregion
    }


}
