/*
 * Friend grid for sending a Facebook request of one request type. Init stores the type, an
 * optional forced player id and extra data, then loads the friends for that type from MFSService
 * into the grid. Sending passes the selected ids, the tracking source derived from the type and
 * the state of the select-all toggle to the Facebook request service. A successful send reloads
 * the grid, and a failed one re-enables the send button. The empty-grid text key also depends on
 * the request type.
 */
using Alsanor.UI;
using Alsanor.Coroutines;

using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;
using TMPro;
using DG.Tweening;

using Facebook.Unity;

using GameState = PearlsPeril.GameState;
using Tracking = PearlsPeril.Tracking;
using PearlsPeril.Shared;
using PearlsPeril.Localization;
using Alsanor.MinMVC;
using PearlsPeril.GameState;

namespace PearlsPeril.MultiFriendSelector {
    public class MFSFacebookSendGrid : MFSSendGrid {

        private string additionalData;
        private string forcedPlayerId;

        public FacebookRequestService.RequestType RequestType { get; set; }


        /// <summary>
        /// Must be called before the grid can fill, because both the friend query and the tracking
        /// source depend on RequestType.
        /// </summary>
        public void Init(FacebookRequestService.RequestType requestType, string forcedPlayerId = null, string additionalData = null) {
            RequestType = requestType;
            this.additionalData = additionalData;
            this.forcedPlayerId = forcedPlayerId;
            StartCoroutine(SetGridDataRoutine());
        }

        protected override IEnumerator SendRequestsRoutine(string[] ids) {
            // The restart override is set before the request dialog opens. This routine never
            // resets it.
            sessionService.OverrideNecessaryRestart = true;
            Wooroutine<bool> co = facebookService.facebookRequestService.SendRequests(ids, RequestType, RequestTrackingSource(), selectAllToggle.isOn, additionalData);
            yield return co;

            // A failed send leaves the grid unchanged and only gives the button back. The null
            // check allows a grid without a send button.
            if (co.ReturnValue) {
                yield return StartCoroutine(SetGridDataRoutine());
            } else if (sendRequests != null) {
                sendRequests.interactable = true;
            }
        }

        protected override IEnumerator SetGridDataRoutine() {
            // Without Facebook user data the grid is never filled.
            if (!facebookService.HasUserData) {
                yield break;
            }
            var co = mfsService.FriendsByRequestTypeRoutine(RequestType, forcedPlayerId);
            yield return co;
            var entries = co.ReturnValue;
            SetGrid(entries, GetTextKey(RequestType));
        }

        private string GetTextKey(FacebookRequestService.RequestType requestType) {
            // Request types not listed here return an empty key.
            var friendTextKey = string.Empty;
            switch (requestType) {
                case FacebookRequestService.RequestType.ask_energy:
                case FacebookRequestService.RequestType.ask_ticket:
                case FacebookRequestService.RequestType.chapter_unlock:
                case FacebookRequestService.RequestType.ask_collection_item:
                    friendTextKey = "popup.families.mfs.no_request_available.ask";
                    break;
                case FacebookRequestService.RequestType.send_energy:
                    friendTextKey = "popup.families.mfs.no_request_available.energy";
                    break;
            }
            return friendTextKey;
        }

        protected virtual Tracking.TrackingSource RequestTrackingSource() {
            switch (RequestType) {
                case FacebookRequestService.RequestType.send_energy:
                    return Tracking.TrackingSource.REQUEST_SEND_ENERGY_FROM_MFS;
                case FacebookRequestService.RequestType.ask_energy:
                    return Tracking.TrackingSource.REQUEST_ASK_ENERGY_FROM_MFS;
                case FacebookRequestService.RequestType.ask_ticket:
                    return Tracking.TrackingSource.REQUEST_ASK_TICKET_FROM_MFS;
                case FacebookRequestService.RequestType.ask_collection_item:
                    return Tracking.TrackingSource.REQUEST_ASK_COLLECTION_ITEM_FROM_MFS;
                case FacebookRequestService.RequestType.chapter_unlock:
                    return Tracking.TrackingSource.REQUEST_ASK_CHAPTER_UNLOCK_FROM_MFS;
                // Request types without their own source are tracked as FROM_UNKOWN.
                default:
                    return Tracking.TrackingSource.FROM_UNKOWN;
            }
        }

    }
}
