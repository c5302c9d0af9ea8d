/*
 * Shows the reward popup for special daily puzzles, driven by an Animator instead of animation
 * clips. Display fills in the texts and sprite, wires the close button and starts a timer that
 * spins an image and fades in through a trigger. The popup closes when the timer ends or the
 * button is pressed. Closing triggers the fade-out, waits fadeOutTime seconds, runs the registered
 * callback and closes the view.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using PearlsPeril;
using System;
using PearlsPeril.Shared;
using PearlsPeril.GameState;
using PearlsPeril.Localization;

namespace PearlsPeril.Puzzle
{
    public class PuzzleSpecialRewardUIRoot : APuzzleRewardUIRoot
    {
        public Animator animator;
        /// <summary>
        /// Seconds to wait after the FadeOut trigger, since the close routine does not poll the
        /// Animator.
        /// </summary>
        public float fadeOutTime = 0.3f;

        private event Action RewardDisplayFinished = delegate { };

        public void Display(Reward<Resource> reward, Action callback)
        {   
            Reward = reward;

            // Fires after the close routine ends. PuzzleRoot uses it to show the daily puzzle
            // panel.
            RewardDisplayFinished += callback;

            string rewardName = localizationService.GetTextForResource(Reward.Item.Type, Reward.Item.Id);
            rewardAmountText.text = localizationService.GetText("journal.puzzle.reward_description", new LocaParam("amount", Reward.Item.Amount), new LocaParam("material", rewardName));
            
            // The close button is wired here on each Display call rather than once at start.
            closeBtn.onClick.AddListener(ClosePopup);

            rewardTitle.text = localizationService.GetText("popup.ios.dailypuzzle.todaysreward");

            SetRewardSprite();
            StartCoroutine(PlayAnimationsRoutine());
        }

        IEnumerator PlayAnimationsRoutine()
        {   
            // Spins the image one full turn over displayTime, then closes automatically.
            tween = rotatingImage.transform.DORotate(new Vector3(0, 0, 360), displayTime, RotateMode.FastBeyond360).Play();
            animator.SetTrigger("FadeIn");

            yield return new WaitForSeconds(displayTime);

            ClosePopup();
        }

        protected override void ClosePopup()
        {
            // Turns the button off first, so the close routine cannot start twice from the button.
            closeBtn.interactable = false;
            StartCoroutine(ClosePopupRoutine());
        }

        IEnumerator ClosePopupRoutine()
        {
            animator.SetTrigger("FadeOut");

            yield return new WaitForSeconds(fadeOutTime);

            tween.Complete();
            animator.StopPlayback();
            // Stops the auto-close timer if the button closed the popup before displayTime ran
            // out.
            StopAllCoroutines();

            RewardDisplayFinished();

            CloseView();
        }
    }
}
