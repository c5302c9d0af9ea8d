/*
 * Shows the standard reward popup for a finished daily or journal puzzle. The two public entry
 * points set different titles and then share Display, which fills in the text and sprite, makes
 * the canvas visible and starts a timed animation. The popup closes either when the timer runs out
 * or when the close button is pressed. Closing plays the fade-out, waits for it to end, runs the
 * registered callback and then closes the view.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using DG.Tweening;
using PearlsPeril;
using System;
using PearlsPeril.Shared;
using PearlsPeril.GameState;
using PearlsPeril.Localization;

namespace PearlsPeril.Puzzle
{
    public class PuzzleRewardUIRoot : APuzzleRewardUIRoot
    {
        public CanvasGroup mainCanvasGroup;
        public Animation animComp;
        public AnimationClip fadeInAnimation;
        public AnimationClip fadeOutAnimation;


        private event Action RewardDisplayFinished = delegate { };

        protected override void Awake()
        {
            // Hidden before base setup, so nothing shows until Display sets alpha to 1.
            mainCanvasGroup.alpha = 0;

            base.Awake();
        }

        private void Start()
        {
            closeBtn.onClick.AddListener(ClosePopup);
        }

        public void DisplayDailyReward(Reward<Resource> reward, Action callback)
        {
            rewardTitle.text = localizationService.GetText("popup.ios.dailypuzzle.todaysreward");
            Display(reward, callback);
        }

        public void DisplayJournalReward(Reward<Resource> reward, Action callback)
        {
            rewardTitle.text = localizationService.GetText("journal.puzzle.reward_title.android");
            Display(reward, callback);
        }

        private void Display(Reward<Resource> reward, Action callback)
        {
            Reward = reward;
            // Each Display call adds its callback to the event, which fires once the close routine
            // finishes.
            RewardDisplayFinished += callback;

            string rewardName = localizationService.GetTextForResource(Reward.Item.Type, Reward.Item.Id);
            rewardAmountText.text = localizationService.GetText("journal.puzzle.reward_description", new LocaParam("amount", Reward.Item.Amount), new LocaParam("material", rewardName));
            SetRewardSprite();
            mainCanvasGroup.alpha = 1f;
            StartCoroutine(PlayAnimationsRoutine());
        }

        IEnumerator PlayAnimationsRoutine()
        {
            // Spins the image one full turn over displayTime while the fade-in plays. After
            // displayTime the popup closes itself.
            tween = rotatingImage.transform.DORotate(new Vector3(0, 0, 360), displayTime, RotateMode.FastBeyond360).Play();
            animComp.Play(fadeInAnimation.name);

            yield return new WaitForSeconds(displayTime);

            ClosePopup();
        }

        protected override void ClosePopup()
        {
            // Turns the button off first, so a second press cannot start another close routine.
            closeBtn.interactable = false;
            StartCoroutine(ClosePopupRoutine());
        }

        IEnumerator ClosePopupRoutine()
        {
            animComp.Play(fadeOutAnimation.name);
            // Waits until the fade-out clip has stopped before finishing.
            while (animComp.isPlaying)
                yield return null;

            tween.Complete();
            animComp.Stop();
            // Stops the pending auto-close timer, in case the close button ended the popup before
            // displayTime ran out.
            StopAllCoroutines();

            RewardDisplayFinished();

            CloseView();
        }
    }
}
