/*
 * Animates the TLQ club progress bar to a contribution value and shows the matching reward through
 * a callback handed to the bar's animation. One Init overload shows the bar straight away using
 * the challenge's goal, contribution and progression rewards and the service's last seen
 * contribution. The other overload reads the challenge from the service and replaces the target
 * with the given progress. In the reward step, an ISO item final reward gets its popup and then a
 * background claim-and-load flow. Otherwise an available progression reward is claimed through its
 * own flow, and if neither applies nothing happens.
 */
using System;
using System.Collections;
using PearlsPeril.AdventureClubs.TLQ.Components;
using PearlsPeril.Backend;
using PearlsPeril.GameState;
using PearlsPeril.Shared;
using Alsanor.Coroutines;
using Alsanor.MinMVC;

namespace PearlsPeril.AdventureClubs.TLQ.Flows
{
    public class AdventureClubsTLQUpdateProgressBarFlow
    {
        [Inject]
        public IAdventureClubsTLQService tlqService;
        [Inject]
        public IContext context;
        [Inject]
        public RewardService rewardService;
        [Inject]
        public IWooroutineRunner wooroutineRunner;
        
        private AdventureClubsTLQUnlimitedEnergyTimerView unlimitedEnergyTimer;
        private AdventureClubsTLQProgressBarView progressBarView;
        private int progressToShow;
        private Action scrollToUnlimitedEnergyTimerAction;
        
        public AdventureClubsTLQUpdateProgressBarFlow() { }

        public AdventureClubsTLQUpdateProgressBarFlow Init(AdventureClubsTLQProgressBarView progressBarView, AdventureClubsTLQUnlimitedEnergyTimerView unlimitedEnergyTimer, int progress, Action scrollToUnlimitedEnergyTimerAction)
        {
            // The challenge comes from the service, so the service must already hold data before
            // this overload is used.
            AdventureClubsTlqChallenge tlqChallengeData = tlqService.Data.challenge;
            Init(progressBarView, unlimitedEnergyTimer, tlqChallengeData, scrollToUnlimitedEnergyTimerAction);
            // This is assigned after the inner Init has written overall_contribution. For example,
            // a service contribution of 40 with progress 0 shows the bar at 40 and then animates
            // it to 0.
            progressToShow = progress;
            
            return this;
        }

        public AdventureClubsTLQUpdateProgressBarFlow Init(AdventureClubsTLQProgressBarView progressBarView, AdventureClubsTLQUnlimitedEnergyTimerView unlimitedEnergyTimer, AdventureClubsTlqChallenge tlqChallengeData, Action scrollToUnlimitedEnergyTimerAction)
        {
            this.progressBarView = progressBarView;
            this.unlimitedEnergyTimer = unlimitedEnergyTimer;
            this.scrollToUnlimitedEnergyTimerAction = scrollToUnlimitedEnergyTimerAction;
            progressToShow = tlqChallengeData.overall_contribution;
            // The bar is shown during Init rather than Execute, so it appears with its start
            // values before any animation.
            progressBarView.Show(GetProgressBarViewParameters(tlqChallengeData));
            return this;
        }

        public IEnumerator Execute()
        {
            yield return Animate(progressToShow);
        }

        private IEnumerator Animate(int progressToShow)
        {
            yield return progressBarView.AnimateProgressBarTo(progressToShow, ShowRewardPopup);
        }

        private IEnumerator ShowRewardPopup()
        {
            AdventureClubsTlqResponseData tlqData = tlqService.Data;
            Reward<Resource> adventureClubFinalReward = rewardService.GetAdventureClubFinalReward(tlqData);
            Reward<Resource> progressionReward = rewardService.GetAdventureClubTlqProgressionReward(tlqService.GetAvailableProgressionReward());
            
            // The ISO item branch comes first; when it applies, a pending progression reward is
            // not claimed in this call.
            if (adventureClubFinalReward != null && adventureClubFinalReward.Item.Type == ResourceType.IsoItem)
            {
                yield return new AdventureClubsTLQShowIsoRewardPopupFlow().Execute();
                // The claim-and-load flow is started rather than yielded, so this coroutine ends
                // without waiting for it.
                wooroutineRunner.StartCoroutine(context.Create<AdventureClubsTLQClaimIsoRewardAndLoadIslandFlow>().Init(adventureClubFinalReward.Item.Id).Execute(), null);
            }
            else if(progressionReward != null)
            {
                // The progression reward is fetched from the service again here and passed raw,
                // not as the converted reward checked above.
                yield return context.Create<AdventureClubsTLQClaimProgressionRewardFlow>().Init(tlqService.GetAvailableProgressionReward(), unlimitedEnergyTimer, scrollToUnlimitedEnergyTimerAction).Execute();
            }
        }

        private AdventureClubsTLQProgressBarView.ViewParameters GetProgressBarViewParameters(AdventureClubsTlqChallenge tlqChallengeData)
        {
            return new AdventureClubsTLQProgressBarView.ViewParameters()
            {
                maxClubContribution = tlqChallengeData.goal,
                currentClubContribution = tlqChallengeData.overall_contribution,
                lastSeenContribution = tlqService.LastSeenContribution,
                progressionRewards = tlqChallengeData.progression
            };
        }
    }
}
