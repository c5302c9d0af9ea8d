/*
 * Shows a prequest task card. Below its goal the card offers an invite button that opens the
 * AdventureClubsMFSUIRoot scene for the club's members; at or above its goal it offers a claim
 * button. OnEntry adds only the matching listener, while OnExit removes both, which does nothing
 * for the listener that was never added.
 */
using DG.Tweening;
using PearlsPeril.Backend;
using PearlsPeril.Shared;
using System.Collections.Generic;
using Alsanor.MinMVC;
using Alsanor.UnityFramework;
using UnityEngine.Events;
using System.Linq;
using PearlsPeril.Localization;
using Shared.Audio;
using PearlsPeril.AdventureClubs.TLQ;

namespace PearlsPeril.AdventureClubs.Scripts.TLQ.Components.Tasks.States
{
    public class AdventureClubsTLQTaskPrequestState : ATLQTaskBaseState, ITLQState<AdventureClubsTlqTask>
    {
        [Inject]
        public TrackingService trackingService;

        [Inject]
        public AudioController audioController;
        
        public void OnEntry(AdventureClubsTlqTask task)
        {
            Show(task);
        }

        private void Show(AdventureClubsTlqTask task)
        {
            // current below goal means the prequest is still open: current 3 with goal 5 shows the
            // invite button, while 5 with goal 5 shows the claim button.
            if (task.current < task.goal)
            {
                view.TaskAnimator.SetTrigger("ShowTaskPrequestActiveTrigger");
                view.InviteButton.onClick.AddListener(HandleOnClickInvite);
            }
            else
            {
                view.TaskAnimator.SetTrigger("ShowTaskPrequestClaimTrigger");
                view.ClaimButton.interactable = true;
                view.ClaimButton.onClick.AddListener(HandleOnClickClaim);
            }
        }

        private void HandleOnClickClaim()
        {
            audioController.PlaySFX("iso_area_explore.mp3");
            // The button is disabled after the first tap so the sound plays once per visit.
            view.ClaimButton.interactable = false;
        }

        private void HandleOnClickInvite()
        {
            AdventureClubsTlqResponseData data = tlqService.Data;
            // Passes the club's crest id and every member of the challenge from tlqService's
            // cached data.
            InvokeMFS(data.crest_id, data.challenge.members.Values.ToList());
            trackingService.Track("ui_usage__families_tlq_forward_to_mfs");
        }

        /// <summary>
        /// Starts the MFS and initializes it once it's loaded
        /// </summary>
        /// <param name="members">members to invite to families</param>
        private void InvokeMFS(string crestId, List<AdventureClubsTlqMember> members)
        {
            // The scene load is not awaited here; Init runs in the OnComplete callback once the
            // root exists, with members mapped to their FBUser entries.
            sceneManager.LoadSceneAndAwaitInitialization<AdventureClubsMFSUIRoot>(true, true).OnComplete += rootWoo =>
            {
                AdventureClubsMFSUIRoot mfsUIRoot = rootWoo.ReturnValue;
                List<FBUser> familyMembers = members.Select(member => member.FBUser).ToList();
                mfsUIRoot.Init(crestId, familyMembers);
            };
        }

        public override void OnExit(bool isReentry)
        {
            view.InviteButton.onClick.RemoveListener(HandleOnClickInvite);
            view.ClaimButton.onClick.RemoveListener(HandleOnClickClaim);
            base.OnExit(isReentry);
        }
    }
}
