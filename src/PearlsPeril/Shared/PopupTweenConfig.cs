/*
 * Holds Inspector-tuned timings, eases and targets for popup animations and builds DOTween
 * sequences from them. TweenOpenPopup fades the background in while the popup fades in and scales
 * up. TweenClosePopup fades the background and the character out and scales the popup down. Each
 * method nests one sequence per element inside a parent sequence, skips elements that are null,
 * and runs the callback when the parent sequence completes.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using ShortcutExtensions46 = DG.Tweening.ShortcutExtensions46;
using TweenSettingsExtensions = DG.Tweening.TweenSettingsExtensions;

namespace PearlsPeril.Shared {
    public class PopupTweenConfig : ScriptableObject {
        [Header("Open Tween - Popup")] 
        public float popupOpenStartDelay = 0.1f;
        public float popupOpenDuration = 0.15f;
        public Vector3 popupOpenStartScale = new Vector3(0.5f, 0.5f, 1);
        public Ease popupOpenScaleEase = Ease.OutSine;

        [Header("Open Tween - Background")] 
        public float backgroundOpenStartDelay = 0f;
        public float backgroundOpenTargetAlpha = 0.4705882f;
        public float backgroundOpenDuration = 0.3f;
        public Ease backgroundOpenScaleEase = Ease.OutSine;

        [Space]
        [Header("Close Tween - Popup")] 
        public float popupCloseStartDelay = 0.1f;
        public float popupCloseDuration = 0.15f;
        public Vector3 popupCloseTargetScale = new Vector3(0.5f, 0.5f, 1);
        public Ease popupCloseScaleEase = Ease.InOutSine;
        /// <summary>
        /// Close target alphas that are left unset default to 0, which fades fully out.
        /// </summary>
        public float popupCloseTargetAlpha;
        public Ease popupCloseFadeEase = Ease.InSine;

        [Header("Close Tween - Background")] 
        public float backgroundCloseStartDelay;
        public float backgroundCloseTargetAlpha;
        public float backgroundCloseDuration = 0.1f;
        public Ease backgroundCloseScaleEase = Ease.OutSine;

        [Header("Close Tween - Character")] 
        public float characterCloseStartDelay;
        public float characterCloseTargetAlpha;
        public float characterCloseDuration = 0.1f;
        public Ease characterCloseScaleEase = Ease.OutSine;

        public void TweenOpenPopup(CanvasGroup popupCanvasGroup, Image backgroundImage, DG.Tweening.TweenCallback callback = null) {
            var parentSequence = DG.Tweening.DOTween.Sequence();

            // Background
            if (backgroundImage != null) {
                // Set fully transparent first so the fade always begins from 0, whatever alpha the
                // image had.
                backgroundImage.SetAlpha(0);
                var backgroundSeq = DG.Tweening.DOTween.Sequence();
                backgroundSeq.PrependInterval(backgroundOpenStartDelay);
                backgroundSeq.Append(ShortcutExtensions46.DOFade(backgroundImage, backgroundOpenTargetAlpha, backgroundOpenDuration)
                    .SetEase(backgroundOpenScaleEase));
                parentSequence.Append(backgroundSeq);
            }

            // Popup
            if (popupCanvasGroup) {
                // Each open resets the popup to its start scale and alpha 0, so reopening a closed
                // popup replays from the same state.
                popupCanvasGroup.transform.localScale = popupOpenStartScale;
                popupCanvasGroup.alpha = 0;
                var popupSeq = DG.Tweening.DOTween.Sequence();
                popupSeq.PrependInterval(popupOpenStartDelay);
                popupSeq.Append(ShortcutExtensions46.DOFade(popupCanvasGroup, 1f, popupOpenDuration*0.5f)
                    .SetEase(popupOpenScaleEase));
                popupSeq.Join(DG.Tweening.ShortcutExtensions.DOScale(popupCanvasGroup.transform, Vector3.one, popupOpenDuration)
                    .SetEase(popupOpenScaleEase));
                // Join places the popup at the start of the background sequence, so both run
                // together; with the defaults the whole open ends at 0.3 s, when the callback
                // fires.
                parentSequence.Join(popupSeq);
            }

            if (callback != null) {
                TweenSettingsExtensions.OnComplete(parentSequence, callback);
            }

            parentSequence.Play();
        }

        public void TweenClosePopup(CanvasGroup popupCanvasGroup, Image backgroundImage, Image characterImage, DG.Tweening.TweenCallback callback = null) {
            var parentSequence = DG.Tweening.DOTween.Sequence();

            // Background, delayed Fade In, Fade Out
            if (backgroundImage != null) {
                var backgroundSeq = DG.Tweening.DOTween.Sequence();
                backgroundSeq.PrependInterval(backgroundCloseStartDelay);
                backgroundSeq.Append(ShortcutExtensions46.DOFade(backgroundImage, backgroundCloseTargetAlpha, backgroundCloseDuration)
                    .SetEase(backgroundCloseScaleEase));
                // Appended, so a character sequence added next starts only when the background
                // sequence finishes.
                parentSequence.Append(backgroundSeq);
            }

            // Character, delayed Fade In, Fade Out
            if (characterImage != null) {
                var characterSeq = DG.Tweening.DOTween.Sequence();
                characterSeq.PrependInterval(characterCloseStartDelay);
                characterSeq.Append(ShortcutExtensions46.DOFade(characterImage, characterCloseTargetAlpha, characterCloseDuration)
                    .SetEase(characterCloseScaleEase));
                parentSequence.Append(characterSeq);
            }

            // Popup, delayed Scale Down, Fade Out
            if (popupCanvasGroup) {
                var popupSeq = DG.Tweening.DOTween.Sequence();
                popupSeq.PrependInterval(popupCloseStartDelay);
                popupSeq.Append(DG.Tweening.ShortcutExtensions.DOScale(popupCanvasGroup.transform, popupCloseTargetScale, popupCloseDuration)
                    .SetEase(popupCloseScaleEase));
                popupSeq.Join(ShortcutExtensions46.DOFade(popupCanvasGroup, popupCloseTargetAlpha, popupCloseDuration)
                    .SetEase(popupCloseFadeEase));
                // Join aligns the popup with the last appended sequence. With a character, the
                // popup starts together with the character; the defaults give background 0 to 0.1
                // s, character 0.1 to 0.2 s, popup 0.1 to 0.35 s and the callback at 0.35 s.
                // Without a character, the popup starts with the background at 0.
                parentSequence.Join(popupSeq);
            }

            if (callback != null) {
                TweenSettingsExtensions.OnComplete(parentSequence, callback);
            }

            parentSequence.Play();
        }
    }
}
