/*
 * Completes once the backend friend list shows energy sent to at least one friend. Initialization
 * and sent-energy notifications both call UpdateProgression, which only starts a coroutine, so
 * progress is set later, after the friend fetch finishes, not within the call.
 */
using PearlsPeril.Backend;
using System.Collections;
using System.Collections.Generic;
using Alsanor.Coroutines;

namespace PearlsPeril.Shared
{
    public class HaveSentRequestsToFriendsTask : MissionTask
    {
        public override string IconName
        {
            get { return "PP_25"; }
        }

        protected override void OnInit()
        {
            Command = new OpenMultiFriendSelector();
            facebooService.facebookRequestService.sentEnergy.AddListener(UpdateProgression);
        }

        protected override void UpdateProgression()
        {
            wooroutineRunner.StartCoroutine(CheckProgression()); 
                
        }

        IEnumerator CheckProgression()
        {
            var fsCo = friendsService.GetBackendFriends(true);
            yield return fsCo;

            var friendsList = fsCo.ReturnValue;
            // Progress is 1 if any friend has a nonzero energy_sent, else 0.
            ProgressionAmount = !friendsList.Exists((FBBackendUser f) => { return f.energy_sent != 0; }) ? 0 : 1;

            if (IsComplete)
            {
                facebooService.facebookRequestService.sentEnergy.RemoveListener(UpdateProgression);
            }
        }
    }
}
