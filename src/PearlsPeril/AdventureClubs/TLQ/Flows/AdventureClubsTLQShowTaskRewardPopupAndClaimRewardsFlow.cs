/*
 * Shows the mystery gift popup when the task has rewards and then claims the task's reward through
 * the TLQ service. After the claim, it calls the unlimited-energy callback if a booster token is
 * active. The four services arrive as injected public fields. Init must run before Execute to
 * supply the theme, task and callback, and it returns the instance so creation and setup can be
 * chained. The claim runs whether or not the popup was shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PearlsPeril.AdventureClubs.TLQ.Components;
using PearlsPeril.Backend;
using PearlsPeril.BoosterTokens;
using PearlsPeril.Shared;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.Signals;
using Alsanor.UnityFramework;

namespace PearlsPeril.AdventureClubs.TLQ.Flows
{
    public class AdventureClubsTLQShowTaskRewardPopupAndClaimRewardsFlow
    {
        [Inject]
        public RewardService rewardService;
        [Inject]
        public IAdventureClubsTLQService tlqService;
        [Inject]
        public IBoosterTokenService boosterTokenService;
        [Inject]
        public ISceneManager sceneManager;

        private string theme;
        private AdventureClubsTlqTask task;
        private Action onUnlimitedEnergyCollected;
        public AdventureClubsTLQShowTaskRewardPopupAndClaimRewardsFlow() { }
        public AdventureClubsTLQShowTaskRewardPopupAndClaimRewardsFlow Init(string theme, AdventureClubsTlqTask task, Action onUnlimitedEnergyCollected)
        {
            this.task = task;
            this.theme = theme;
            this.onUnlimitedEnergyCollected = onUnlimitedEnergyCollected;
            return this;
        }

        public IEnumerator Execute()
        {
            if (task.HasRewards())
            {
                yield return ShowTaskRewardPopup();
            }
            
            yield return tlqService.ClaimTaskReward(task);
            // A null callback is skipped, and the token is checked only after the claim has
            // completed.
            if (boosterTokenService.HasActiveToken && onUnlimitedEnergyCollected != null)
            {
                onUnlimitedEnergyCollected();
            }
        }

        private IEnumerator ShowTaskRewardPopup()
        {
            Wooroutine<AdventureClubsMysteryGiftUIRoot> popupWooroutine = sceneManager.LoadSceneAndAwaitInitialization<AdventureClubsMysteryGiftUIRoot>(true, true);
            yield return popupWooroutine;
            List<Reward<GameState.Resource>> rewards = rewardService.GetAdventureClubTlqMysteryGiftRewards(task);
            popupWooroutine.ReturnValue.Show(theme, rewards);
            // Execute waits until the popup is destroyed, so the claim starts only once the popup
            // has closed.
            yield return popupWooroutine.ReturnValue.onDestroyedSignal.Await();
        }
    }
}
