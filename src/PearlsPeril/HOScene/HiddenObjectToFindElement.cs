/*
 * One entry in the list of objects to find. It shrinks its font for long names, pops in with a
 * scale tween when activated, and each frame fades its plaque toward targetAlpha, which other code
 * sets.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

namespace PearlsPeril.HOScene
{
    public class HiddenObjectToFindElement : MonoBehaviour
    {
        public Image plaque;
        public TextMeshProUGUI label;

        private const int SCALE_FONT_CHARACTER_THRESHOLD = 14;
        /// <summary>
        /// Captured in Awake so that repeated SetText calls scale from the original size instead of
        /// compounding.
        /// </summary>
        private float baseFontSize;

        public string hiddenObjectName = string.Empty;
        public float targetAlpha = 1.0f;

        private float currentAlpha = 1.0f;
        private const float TRANSITION_TIME = 0.5f;

        private Tweener scaleTweener;

        private CanvasGroup CanvasGroup
        {
            get
            {
                return GetComponent<CanvasGroup>();
            }
        }

        private void Awake()
        {
            baseFontSize = label.fontSize;
        }

        public void SetText(string text)
        {
            int length = text.Length;
            float scaleFactor = 1.0f;
            if (length > SCALE_FONT_CHARACTER_THRESHOLD)
            {
                // Each character past 14 shrinks the font by another 5%, plus one extra step: 15
                // characters give 0.95^2 ≈ 0.90, and 20 give 0.95^7 ≈ 0.70.
                scaleFactor = Mathf.Pow(0.95f, 1+(length - SCALE_FONT_CHARACTER_THRESHOLD));
            }
            label.fontSize = baseFontSize * scaleFactor;
            label.text = text;
        }

        public void ActivateAndScaleUp()
        {
            StopTween();

            transform.localScale = Vector3.one;
            gameObject.SetActive(true);
            // The tween only runs when the whole hierarchy is active; otherwise the element stays
            // at full scale.
            if (gameObject.activeInHierarchy)
            {
                CanvasGroup.alpha = 0.0f;
                TweenScaleAfterOneFrame();
            }
        }

        /// <summary>
        /// Runs at once: it makes the group opaque again and scales the element from zero to one
        /// over 0.2 seconds.
        /// </summary>
        private void TweenScaleAfterOneFrame()
        {
            CanvasGroup.alpha = 1.0f;
            transform.localScale = Vector3.zero;
            scaleTweener = transform.DOScale(1f, 0.2f);
        }

        private void StopTween()
        {
            if (scaleTweener != null && !scaleTweener.IsPlaying())
            {
                scaleTweener.Kill();
            }
        }

        /// <summary>
        /// Moves currentAlpha at 1/TRANSITION_TIME per second, so going from 1 to 0.5 takes 0.25 s.
        /// Once a step passes the target, the value snaps to it, which stops further changes.
        /// </summary>
        void Update()
        {
            if (targetAlpha != currentAlpha)
            {
                float sign = Mathf.Sign(targetAlpha - currentAlpha);
                currentAlpha += sign * (Time.deltaTime / TRANSITION_TIME);

                plaque.color = new Color(1.0f, 1.0f, 1.0f, currentAlpha);

                if (sign * currentAlpha > sign * targetAlpha)
                {
                    currentAlpha = targetAlpha;
                }
            }
        }
    }

}
