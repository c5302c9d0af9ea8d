/*
 * Lists friends who can be invited to a club and sends their invites through the club backend.
 * Init stores the club's members and starts building the grid. After a send, the grid is rebuilt
 * if the backend reports success, or the send button is re-enabled if it does not.
 */
using System.Collections;
using System.Collections.Generic;
using PearlsPeril.Backend;
using PearlsPeril.MultiFriendSelector;
using PearlsPeril.Shared;
using PearlsPeril.Tracking;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.Coroutines;
using Alsanor.MinMVC;

namespace PearlsPeril.AdventureClubs {
    public class AdventureClubsMFSInviteSendGrid : MFSSendGrid {
        [Inject]
        public FriendsService friendsService;

        [Inject]
        public IAdventureClubsBackendService backendService;

        [Inject]
        public TrackingService trackingService;

        [Inject]
        public IWooroutineRunner wooroutineRunner;

        private List<AdventureClubMemberModel> members;
        private List<FBUser> fbMembers;

        public void Init (List<FBUser> members)
        {
            fbMembers = members;
            StartCoroutine(SetGridDataRoutine());
        }

        protected override IEnumerator SetGridDataRoutine ()
        {
            // Without Facebook user data the grid is left as it is.
            if (!facebookService.HasUserData) {
                yield break;
            }

            // The stored members go to mfsService, and the list it returns is what the grid shows.
            Wooroutine<List<FBUser>> co = mfsService.AdventureClubsInvitableFriendsRoutine(fbMembers);
            yield return co;
            List<FBUser> entries = co.ReturnValue;
            SetGrid(entries, "popup.families.mfs.no_request_available.invite");
        }

        protected override IEnumerator SendRequestsRoutine (string[] ids)
        {
            sessionService.OverrideNecessaryRestart = true;

            Wooroutine<AdventureClubsInviteRequestResponseData> result = backendService.AdventureClubsInviteMembers(ids);
            yield return result;

            // Tracking and marking each id as invited both run whatever the backend answered.
            trackingService.TrackAdventureClubInvite(ids, TrackingSource.ADVENTURE_CLUB_MEMBER_INVITE, selectAllToggle.isOn);

            foreach (string id in ids) {
                friendsService.SetAdventureClubInviteSent(id);
            }

            if (result.ReturnValue.success) {
                // The rebuild runs on the injected runner, not on this behaviour's own
                // StartCoroutine.
                yield return wooroutineRunner.StartCoroutine(SetGridDataRoutine());
            }
            else {
                // The send button becomes clickable again so the player can retry.
                sendRequests.interactable = true;
            }
        }
    }
}
