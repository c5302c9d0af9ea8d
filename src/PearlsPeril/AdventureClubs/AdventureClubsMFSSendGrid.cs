/*
 * Lets a player send a Facebook request, such as energy, to members of their club. Init turns club
 * members into Facebook users and passes the request type to the base grid. SetGridDataRoutine
 * asks mfsService which of those users the grid should list for that type. SendRequestsRoutine
 * sends the request, stamps each target with the send time and refreshes the grid on success.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PearlsPeril.GameState;
using PearlsPeril.MultiFriendSelector;
using PearlsPeril.Shared;
using PearlsPeril.Tracking;
using UnityEngine;
using Alsanor.MinMVC;

namespace PearlsPeril.AdventureClubs {
    public class AdventureClubsMFSSendGrid : MFSFacebookSendGrid {
        [Inject]
        public FriendsService friendsService;

        [Inject]
        public IPlayerPrefsService playerPrefsService;

        [Inject]
        public Alsanor.Coroutines.IWooroutineRunner wooroutineRunner;

        [Inject]
        public IPPTime ppTime;

        private List<FBUser> fbMembers;

        public void Init (List<AdventureClubMemberModel> members, FacebookRequestService.RequestType requestType)
        {
            // Only each member's FBUser is kept for the grid.
            fbMembers = members.Select(member => member.FBUser).ToList();
            base.Init(requestType);
        }

        protected override IEnumerator SetGridDataRoutine ()
        {
            if (!facebookService.HasUserData) {
                yield break;
            }

            // A one-entry list holding only the local player's id, taken from the stored auth data
            // and passed to mfsService alongside the members.
            List<FBUser> user = new List<FBUser>
            {
                new FBUser
                {
                    id = playerPrefsService.Auth.userId
                }
            };

            Alsanor.Coroutines.Wooroutine<List<FBUser>> co =
                mfsService.AdventureClubsFriendsByRequestTypeRoutine(fbMembers, RequestType, user);

            yield return co;
            var entries = co.ReturnValue;
            SetGrid(entries, "popup.families.mfs.no_request_available.energy");
        }

        protected override IEnumerator SendRequestsRoutine (string[] ids)
        {
            sessionService.OverrideNecessaryRestart = true;

            Alsanor.Coroutines.Wooroutine<bool> co =
                facebookService.facebookRequestService.SendRequests(ids, RequestType, RequestTrackingSource(),
                                                                    selectAllToggle.isOn);
            yield return co;

            foreach (string id in ids) {
                // Every targeted id gets the current epoch time for this request type, even when
                // the send failed.
                friendsService.UpdateLatency(id, RequestType, ppTime.UtcNowEpoch);
            }

            if (co.ReturnValue) {
                yield return wooroutineRunner.StartCoroutine(SetGridDataRoutine());
            }
            else if (sendRequests != null) {
                sendRequests.interactable = true;
            }
        }
        
        protected override TrackingSource RequestTrackingSource ()
        {
            // Only send_energy has its own tracking source. Every other request type falls through
            // to FROM_UNKOWN.
            switch (RequestType) {
            case FacebookRequestService.RequestType.send_energy:
                return TrackingSource.REQUEST_SEND_ENERGY_FROM_CLUB;
            }

            return TrackingSource.FROM_UNKOWN;
        }
    }
}
