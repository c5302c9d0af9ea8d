/*
 * Shows an unlocked progression reward in its popup and applies the player's choice to activate
 * the unlimited energy now or store it. Input on the club screen is blocked for the whole flow.
 * The popup reports the choice as a bool through onProgressionRewardButtonClicked. Activating
 * plays its animation, claims the reward through tlqService, shows the timer view, then scrolls to
 * it through the callback given to Init. Storing plays its own animation and calls
 * StoreProgressionReward. Init must be called before Execute to supply the reward, the timer and
 * the scroll callback.
 */
using PearlsPeril.AdventureClubs.TLQ.Components;
using PearlsPeril.Backend;
using PearlsPeril.Shared;
using System;
using System.Collections;
using System.Collections.Generic;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.Signals;
using Alsanor.UnityFramework;

namespace PearlsPeril.AdventureClubs.TLQ.Flows
{
    /// <summary>
    /// Claims the currently unlocked progression reward if exists.
    /// </summary>
    public class AdventureClubsTLQClaimProgressionRewardFlow
    {
        [Inject]
        public IAdventureClubsTLQService tlqService;

        [Inject]
        public ISceneManager sceneManager;

        private AdventureClubsTlqProgressionReward reward;
        private AdventureClubsTLQUnlimitedEnergyTimerView unlimitedEnergyTimer;
        private Action scrollToUnlimitedEnergyTimerAction;

        /// <summary>
        /// Returns this so setup and Execute can be chained.
        /// </summary>
        public AdventureClubsTLQClaimProgressionRewardFlow Init(AdventureClubsTlqProgressionReward reward, AdventureClubsTLQUnlimitedEnergyTimerView unlimitedEnergyTimer, Action scrollToUnlimitedEnergyTimerAction)
        {
            this.reward = reward;
            this.unlimitedEnergyTimer = unlimitedEnergyTimer;
            this.scrollToUnlimitedEnergyTimerAction = scrollToUnlimitedEnergyTimerAction;
            return this;
        }

        public IEnumerator Execute()
        {
            // Input is blocked before the popup loads and released only after the popup closes, so
            // the club screen ignores taps throughout the flow.
            BlockUIInteraction(true);
            Wooroutine<AdventureClubsProgressionRewardUIRoot> popupWooroutine = PPAdapters.SceneManager.LoadSceneAndAwaitInitialization<AdventureClubsProgressionRewardUIRoot>(true, true);
            yield return popupWooroutine;

            AdventureClubsProgressionRewardUIRoot adventureClubsProgressionRewardUiRoot = popupWooroutine.ReturnValue;


            // show progression reward
            adventureClubsProgressionRewardUiRoot.Show(reward, unlimitedEnergyTimer);

            // Defaults to storing; only a true value from the popup activates the energy.
            bool shouldActivateUnlimitedEnergy = false;
            adventureClubsProgressionRewardUiRoot.onProgressionRewardButtonClicked.AddListenerOnce(value => shouldActivateUnlimitedEnergy = value);
            yield return adventureClubsProgressionRewardUiRoot.onProgressionRewardButtonClicked.Await();

            if (shouldActivateUnlimitedEnergy)
            {
                // The animation plays before the server claim, so it runs before the claim has
                // completed.
                yield return adventureClubsProgressionRewardUiRoot.PlayActivateUnlimitedEnergyAnimation();
                yield return ActivateUnlimitedEnergy();
            }
            else
            {
                yield return adventureClubsProgressionRewardUiRoot.PlayStoreUnlimitedEnergyAnimation();
                yield return StoreUnlimitedEnergy();
            }

            // The popup closes only after the server call in either branch has finished.
            adventureClubsProgressionRewardUiRoot.Close();

            BlockUIInteraction(false);
        }

        private IEnumerator ActivateUnlimitedEnergy()
        {
            yield return tlqService.ClaimProgressionReward(reward);

            // The timer is shown only after the claim has completed, and the scroll follows one
            // frame later.
            unlimitedEnergyTimer.Show();
            yield return null; // timer needs at least one frame to update layout

            scrollToUnlimitedEnergyTimerAction();
        }

        private IEnumerator StoreUnlimitedEnergy()
        {
            yield return tlqService.StoreProgressionReward(reward);
        }

        public void BlockUIInteraction(bool shouldBlock)
        {
            // Does nothing when no AdventureClubsUIRoot is loaded.
            AdventureClubsUIRoot uiRoot = sceneManager.Get<AdventureClubsUIRoot>();
            if (uiRoot != null)
            {
                uiRoot.BlockInteraction(shouldBlock);
            }
        }
    }
}
