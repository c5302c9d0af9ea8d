/*
 * Shows one progression reward icon on the progress bar and plays its state animations. Show looks
 * up the reward's resource, uses one sprite for both the normal and the missed image, and sets the
 * animator trigger for the reward's current state. ShowUnlockAnimation and ShowClaimAnimation are
 * coroutines. Each sets a trigger and then waits until OnUnlockAnimationFinish or
 * OnTransitionAnimationFinish dispatches the matching signal. A tap forwards the reward and the
 * icon's position to the state machine given to Show.
 */
using System.Collections;
using PearlsPeril.Backend;
using PearlsPeril.GameState;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;
using Alsanor.Signals;
using Alsanor.UguiExtensions.SpriteLibrary;

namespace PearlsPeril.AdventureClubs.TLQ
{
    public class AdventureClubsProgressionRewardIconView : ContextBehaviour
    {
        [Inject]
        public RewardService rewardService;

        private const string ANIMATION_TRIGGER_LOCKED = "locked";
        private const string ANIMATION_TRIGGER_CLAIM_TRANSITION = "transition";
        private const string ANIMATION_TRIGGER_UNLOCKED = "unlocked";
        private const string ANIMATION_TRIGGER_CLAIMED = "claimed";
        private const string ANIMATION_TRIGGER_MISSED = "missed";

        [SerializeField]
        private NamedSpriteLibrary spriteLibrary;
        [SerializeField]
        private Image rewardIcon;
        [SerializeField]
        private Image missedStateRewardIcon;
        [SerializeField]
        private Material missedMaterialPrefab;
        [SerializeField]
        private Animator iconViewAnimator;

        private AdventureClubsTLQStateMachine stateMachine;
        private Material missedMaterial;

        private readonly AwaitSignal onUnlockCompleteSignal  = new AwaitSignal();
        private readonly AwaitSignal onTransitionCompleteSignal  = new AwaitSignal();

        public AdventureClubsTlqProgressionReward ProgressionReward { get; private set; }

        private void Awake()
        {
            Context.Inject(this);
            // Each icon gets its own copy of the missed material, so settings on it don't reach
            // the shared asset or other icons.
            missedMaterial = Instantiate(missedMaterialPrefab);
        }

        public void Show(AdventureClubsTLQStateMachine stateMachine, AdventureClubsTlqProgressionReward reward)
        {
            ProgressionReward = reward;
            this.stateMachine = stateMachine;
            Resource rewardResource = rewardService.GetAdventureClubTlqProgressionReward(reward).Item;
            string typeString = BoosterTokenId.IdToType(rewardResource.Id).ToString();
            // The sprite name is the booster type name, an underscore, then the resource id.
            Sprite sprite = spriteLibrary.FindSprite($"{typeString}_{rewardResource.Id}");
            rewardIcon.sprite = sprite;
            missedStateRewardIcon.sprite = sprite;
            missedStateRewardIcon.material = missedMaterial;
            UpdateStatus(ProgressionReward.state);
        }

        /// <summary>
        /// Maps each of the four reward states to its animator trigger; any other value sets no
        /// trigger and leaves the animator as it is.
        /// </summary>
        public void UpdateStatus(AdventureClubsTlqProgressionReward.State rewardState)
        {
            switch(rewardState)
            {
                case AdventureClubsTlqProgressionReward.State.Locked:
                    iconViewAnimator.SetTrigger(ANIMATION_TRIGGER_LOCKED);
                    break;
                case AdventureClubsTlqProgressionReward.State.Unlocked:
                    iconViewAnimator.SetTrigger(ANIMATION_TRIGGER_UNLOCKED);
                    break;
                case AdventureClubsTlqProgressionReward.State.Claimed:
                    iconViewAnimator.SetTrigger(ANIMATION_TRIGGER_CLAIMED);
                    break;
                case AdventureClubsTlqProgressionReward.State.Missed:
                    iconViewAnimator.SetTrigger(ANIMATION_TRIGGER_MISSED);
                    break;
            }
        }

        public IEnumerator ShowUnlockAnimation()
        {
            // The signal is reset before the trigger is set, so the wait below is tied to this
            // run's finish call.
            onUnlockCompleteSignal.Reset();
            iconViewAnimator.SetTrigger(ANIMATION_TRIGGER_UNLOCKED);
            yield return onUnlockCompleteSignal.Await();
        }

        public IEnumerator ShowClaimAnimation()
        {
            onTransitionCompleteSignal.Reset();
            iconViewAnimator.SetTrigger(ANIMATION_TRIGGER_CLAIM_TRANSITION);
            yield return onTransitionCompleteSignal.Await();
        }

        public void OnUnlockAnimationFinish()
        {
            onUnlockCompleteSignal.Dispatch();
        }
    
        public void OnTransitionAnimationFinish()
        {
            onTransitionCompleteSignal.Dispatch();
        }

        /// <summary>
        /// Show must have run first, since it supplies stateMachine and ProgressionReward.
        /// </summary>
        public void HandleOnProgressionRewardTapped()
        {
            stateMachine.Fire(stateMachine.ProgressionRewardTappedTrigger, ProgressionReward, transform.position);
        }
    }
}
