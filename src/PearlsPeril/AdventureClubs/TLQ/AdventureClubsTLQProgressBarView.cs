/*
 * Draws the club contribution bar with its reward icons and animates it from the last seen
 * contribution to a new one. Init stores the state machine that Show(parameters) hands to every
 * icon, so Init must come first. Show(parameters) keeps the parameters that the animation later
 * reads and lays out the icons, reusing hidden icons from a pool. AnimateProgressBarTo builds a
 * DOTween sequence with a stop at each reward score, and at the maximum, crossed on the way. At a
 * stop it updates the icon or pauses to run the caller's reward coroutine, and it writes each
 * reached score to the service as the last seen contribution.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using PearlsPeril.Backend;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;
using Object = UnityEngine.Object;

namespace PearlsPeril.AdventureClubs.TLQ
{
    public class AdventureClubsTLQProgressBarView: AdventureClubsTLQBaseComponentView
    {
        [Inject]
        public IAdventureClubsTLQService tlqService;
        /// <summary>
        /// Each fill tween lasts this long whatever distance it covers, so segments between close
        /// scores move more slowly.
        /// </summary>
        public float animationDuration = 1f;
        [SerializeField]
        private AdventureClubsProgressionRewardIconView progressionRewardViewPrefab;
        [SerializeField]
        private Image progressBarForegroundImage;
        [SerializeField]
        private Transform progressionRewardsContainer;
        [SerializeField]
        private Transform isoRewardPivotForTooltip;
        [SerializeField]
        private RectTransform isoRewardIconContainer;

        private AdventureClubsTLQStateMachine stateMachine;
        private ViewParameters viewParameters;
        /// <summary>
        /// Icon views move between the shown list and the unused pool; this class hides them but
        /// never destroys them.
        /// </summary>
        private List<AdventureClubsProgressionRewardIconView> currentlyShownProgressionRewardViews = new List<AdventureClubsProgressionRewardIconView>();
        private List<AdventureClubsProgressionRewardIconView> unusedProgressionRewardViews = new List<AdventureClubsProgressionRewardIconView>();

        public RectTransform IsoRewardIconContainer => isoRewardIconContainer;

        public void Init(AdventureClubsTLQStateMachine stateMachine)
        {
            this.stateMachine = stateMachine;
        }
        
        public AdventureClubsTLQProgressBarView Show()
        {
            base.Show();
            return this;
        }

        public AdventureClubsTLQProgressBarView Show(ViewParameters parameters)
        {
            viewParameters = parameters;
            Show();
            ShowRewards(viewParameters);
            return this;
        }

        /// <summary>
        /// progressionRewards is iterated without a null check, so it must be set;
        /// maxClubContribution is the divisor for every fill and anchor ratio.
        /// </summary>
        public struct ViewParameters
        {
            public int lastSeenContribution;
            public int currentClubContribution;
            public int maxClubContribution;
            public List<AdventureClubsTlqProgressionReward> progressionRewards;
        }
        
        public IEnumerator AnimateProgressBarTo(int newProgress, Func<IEnumerator> rewardReachedCoroutine)
        {
            int maxContribution = viewParameters.maxClubContribution;
            int lastSeenProgress = viewParameters.lastSeenContribution;
            // When the last seen value already equals the maximum, the bar is full and no tween is
            // built; the reward coroutine runs once directly.
            bool isCompleted = maxContribution == lastSeenProgress;
            
            // The bar first snaps to the last seen ratio, e.g. 10 of 100 gives 0.1, so any tween
            // starts from that point.
            progressBarForegroundImage.fillAmount = (float)lastSeenProgress / (float)maxContribution;

            if (isCompleted)
            {
                yield return rewardReachedCoroutine();
            } else if (newProgress != lastSeenProgress)
            {
                Sequence sequence = CreateTweenSequence(rewardReachedCoroutine, newProgress, lastSeenProgress);
                sequence.Play();
                yield return sequence.WaitForCompletion();
            }
        }
        
        /// <summary>
        /// Example: rewards at 20 and 50, maximum 100, current 10 and new 60 give scores [20, 50,
        /// 100]. Here 20 and 50 become stops at fill 0.2 and 0.5, 100 is skipped because it exceeds
        /// 60, and a last tween goes to 0.6 and records 60.
        /// </summary>
        private Sequence CreateTweenSequence(Func<IEnumerator> rewardReachedCoroutine, int newProgress, int currentProgress)
        {
            Sequence sequence = DOTween.Sequence();
            List<int> progressionAndIsoRewardScores = ProgressionAndIsoRewardScores();
            int maxContribution = viewParameters.maxClubContribution;

            for (int i = 0; i < progressionAndIsoRewardScores.Count; i++)
            {
                int score = progressionAndIsoRewardScores[i];
                // Only scores above the current value and at most the new one become stops; a
                // score equal to the new value still gets its stop before the final tween.
                if (score <= currentProgress || score > newProgress)
                {
                    continue;
                }

                float scoreProgress = (float)score / (float)maxContribution;
                Tween tween = progressBarForegroundImage.DOFillAmount(scoreProgress, animationDuration);
                
                sequence.Append(tween);
                // The callbacks capture this iteration's score, so each stop handles its own
                // reward.
                sequence.AppendCallback(() => UpdateVisualsAndPauseSequenceIfNecessary(rewardReachedCoroutine, sequence, score));
                sequence.AppendCallback(() => UpdateLastSeenContribution(score));
            }

            float progress = (float)newProgress / (float)maxContribution;
            Tween tweenToFinal = progressBarForegroundImage.DOFillAmount(progress, animationDuration);
            sequence.Append(tweenToFinal);
            sequence.AppendCallback(() => UpdateLastSeenContribution(newProgress));
            return sequence;
        }

        private List<int> ProgressionAndIsoRewardScores()
        {
            List<int> scores = new List<int>();
            
            foreach (AdventureClubsTlqProgressionReward reward in viewParameters.progressionRewards)
            {
                scores.Add(reward.score);
            }
            
            // The maximum is added so a full bar is a stop too; if no reward icon has that score,
            // the stop pauses for the reward coroutine without icon animations.
            scores.Add(viewParameters.maxClubContribution);
            scores.Sort();
            return scores;
        }

        private void UpdateVisualsAndPauseSequenceIfNecessary(Func<IEnumerator> rewardReachedCoroutine, Sequence sequence, int score)
        {
            // Several rewards sharing a score would make several stops, and each of them picks the
            // first icon and reward with that score.
            AdventureClubsProgressionRewardIconView rewardIconView = currentlyShownProgressionRewardViews.FirstOrDefault(view => view.ProgressionReward.score == score);
            AdventureClubsTlqProgressionReward reward = viewParameters.progressionRewards.FirstOrDefault(progressionReward => progressionReward.score == score);
            if (rewardIconView != null)
            {

                // Claimed and Missed only switch the icon's animation and the sequence runs on;
                // Unlocked pauses it for the reward flow; Locked or any other state does nothing.
                switch (reward.state)
                {
                    case AdventureClubsTlqProgressionReward.State.Claimed:
                        rewardIconView.UpdateStatus(AdventureClubsTlqProgressionReward.State.Claimed);
                        break;
                    case AdventureClubsTlqProgressionReward.State.Missed:
                        rewardIconView.UpdateStatus(AdventureClubsTlqProgressionReward.State.Missed);
                        break;
                    case AdventureClubsTlqProgressionReward.State.Unlocked:
                        StartCoroutine(PauseSequenceAndCallRewardReachedCoroutine(sequence, rewardIconView, rewardReachedCoroutine));
                        break;
                    default: break;
                }
            }
            else
            {
                StartCoroutine(PauseSequenceAndCallRewardReachedCoroutine(sequence, null, rewardReachedCoroutine));
            }
        }

        private IEnumerator PauseSequenceAndCallRewardReachedCoroutine(Sequence sequence, AdventureClubsProgressionRewardIconView rewardIconView, Func<IEnumerator> rewardReachedCoroutine)
        {
            // StartCoroutine runs the body up to its first yield at once, so the sequence is
            // paused while its callback is still running.
            sequence.Pause();

            // Order: unlock animation, the caller's reward coroutine, claim animation, then the
            // sequence resumes; with no icon only the reward coroutine runs.
            if (rewardIconView != null)
            {
                yield return rewardIconView.ShowUnlockAnimation();
            }

            yield return rewardReachedCoroutine();

            if (rewardIconView != null)
            {
                yield return rewardIconView.ShowClaimAnimation();
            }
            
            sequence.Play();
        }

        /// <summary>
        /// Sends the world position of the tooltip pivot along with the tap trigger.
        /// </summary>
        public void HandleOnIsoRewardTapped()
        {
            stateMachine.Fire(stateMachine.ProgressBarIsoRewardTappedTrigger, isoRewardPivotForTooltip.position);
        }
        
        private void ShowRewards(ViewParameters viewParameters)
        {
            // Every previously shown icon goes back to the pool before the new set is laid out, so
            // showing again never stacks icons.
            RecycleRewardViews();

            List<AdventureClubsTlqProgressionReward> rewards = viewParameters.progressionRewards;
            int maxScore = viewParameters.maxClubContribution;
            
            for (int i = 0; i < rewards.Count; i++)
            {
                AdventureClubsTlqProgressionReward reward = rewards[i];
                AdventureClubsProgressionRewardIconView view = GetOrCreateProgressionRewardView();
                view.Show(stateMachine, reward);
                // Each icon is anchored horizontally at score over maximum, e.g. 50 of 100 puts it
                // at the middle of the container.
                float progress = (float)reward.score / (float)maxScore;
                Vector2 anchorMin = view.GetRectTransform().anchorMin;
                Vector2 anchorMax = view.GetRectTransform().anchorMin;
                anchorMin.x = progress;
                anchorMax.x = progress;
                RectTransform rectTransform = view.GetRectTransform();
                rectTransform.anchorMin = anchorMin;
                rectTransform.anchorMax = anchorMax;
                // A zero anchored position puts the icon exactly on that anchor.
                rectTransform.anchoredPosition = Vector2.zero;
            }
        }

        private void RecycleRewardViews()
        {
            foreach (AdventureClubsProgressionRewardIconView shownView in currentlyShownProgressionRewardViews)
            {
                shownView.gameObject.SetActive(false);
            }
            unusedProgressionRewardViews.AddRange(currentlyShownProgressionRewardViews);
            currentlyShownProgressionRewardViews.Clear();
        }

        private AdventureClubsProgressionRewardIconView GetOrCreateProgressionRewardView()
        {
            if (unusedProgressionRewardViews.Count > 0)
            {
                // Pooled views are taken from the front of the list and reactivated before they
                // are shown.
                AdventureClubsProgressionRewardIconView reusedView = unusedProgressionRewardViews.RemoveAndGetAt(0);
                reusedView.gameObject.SetActive(true);
                currentlyShownProgressionRewardViews.Add(reusedView);
                return reusedView;
            }

            AdventureClubsProgressionRewardIconView progressionRewardIconView = Object.Instantiate(progressionRewardViewPrefab);
            progressionRewardIconView.transform.SetParent(progressionRewardsContainer, false);
            progressionRewardIconView.transform.localPosition = Vector3.zero;
            // Newly created views are added to the shown list as well.
            currentlyShownProgressionRewardViews.Add(progressionRewardIconView);
            return progressionRewardIconView;
        }
        
        private void UpdateLastSeenContribution(int progress)
        {
            // Written after each stop and after the final tween, so the service follows how far
            // the bar has actually been animated.
            tlqService.LastSeenContribution = progress;
        }
    }
}
