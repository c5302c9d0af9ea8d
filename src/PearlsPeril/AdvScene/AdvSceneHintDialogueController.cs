/*
 * Shows a hint text bubble with a portrait sprite, fading a CanvasGroup in and, if asked, out
 * again after a delay through one DOTween sequence held in tweenSequence. Show and Hide both kill
 * the running sequence before starting their own fades, so a new call replaces the last one. Awake
 * must run before Show, since it records the default sprite and vertical position that Show falls
 * back to. Update then keeps the bubble at referenceRect's height and sizes this panel's width to
 * fit bubble and portrait.
 */
using DG.Tweening;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;

namespace PearlsPeril.AdvScene
{
    [ExecuteInEditMode]
    public class AdvSceneHintDialogueController : MonoBehaviour
    {
        [SerializeField] private RectTransform referenceRect;
        [SerializeField] private RectTransform heightRefRect;
        [SerializeField] private BubbleLayout bubble;
        [SerializeField] private Image image;
        [SerializeField] private RectTransform portraitTransform;

        private CanvasGroup canvasGroup;
        private Sprite defaultSprite;
        private float defaultVerticalPosition;
        private Sequence tweenSequence;
        private string displayedText;
        private RectTransform rectTransform;

        private void Awake()
        {
            rectTransform = this.GetRectTransform();
            canvasGroup = gameObject.GetComponent<CanvasGroup>();
            defaultSprite = image.sprite;
            defaultVerticalPosition = canvasGroup.GetRectTransform().anchoredPosition.y;
        }

        public void Show(string text, bool hideAutomaticallyAgain, Sprite overrideSprite, float moveVerticallyBy)
        {
            // tweenSequence stays non-null until the sequence completes or Hide runs, so repeating
            // the same non-empty text during fade-in, the wait or fade-out is ignored rather than
            // restarted.
            if (tweenSequence != null)
            {
                //do not show same text again while closing
                if (!text.IsNullOrEmpty() && text == displayedText)
                {
                    return;
                }

                tweenSequence.Kill();
            }

            displayedText = text;

            bubble.SetText(text);

            // Both branches position relative to the Awake value, so offsets never add up across
            // calls: a default of 120 with moveVerticallyBy 500 gives 620, and a later call with 0
            // puts it back at 120.
            if (moveVerticallyBy != 0)
            {
                canvasGroup.GetRectTransform().anchoredPosition = canvasGroup.GetRectTransform().anchoredPosition.NewVectorWithY(defaultVerticalPosition + moveVerticallyBy);
            }
            else
            {
                canvasGroup.GetRectTransform().anchoredPosition = canvasGroup.GetRectTransform().anchoredPosition.NewVectorWithY(defaultVerticalPosition);
            }

            image.SetSprite(overrideSprite ?? defaultSprite);

            gameObject.SetActive(true);

            canvasGroup.DOKill();

            tweenSequence = DOTween.Sequence();

            // Snapping a partly visible panel to zero makes the fade-in start from transparent,
            // while a fully visible panel skips the fade. With auto-hide from below 1, the panel
            // is gone after 0.2 + 5 + 0.2 = 5.4 seconds.
            if (canvasGroup.alpha < 1f)
            {
                canvasGroup.alpha = 0f;
                tweenSequence.Append(canvasGroup.DOFade(1, .2f));
            }

            if (hideAutomaticallyAgain)
            {
                tweenSequence.AppendInterval(5f);
                tweenSequence.Append(canvasGroup.DOFade(0f, .2f));
            }

            tweenSequence.Play();

            tweenSequence.OnComplete(() =>
            {
                tweenSequence = null;
            });

        }

        public void Hide()
        {
            canvasGroup.DOKill();

            // The object is deactivated only after the 0.2 second fade ends; a Show call in
            // between kills this tween through canvasGroup.DOKill, so the object stays active.
            canvasGroup.DOFade(0f, .2f).OnComplete(() =>
            {
                gameObject.SetActive(false);
            });

            if (tweenSequence != null)
            {
                tweenSequence.Kill();
                tweenSequence = null;
            }
        }

        void Update()
        {
            // With ExecuteInEditMode this layout pass also runs in the editor.
            if (!gameObject.activeInHierarchy)
            {
                return;
            }

            bubble.transform.position = bubble.transform.position.NewVectorWithY(referenceRect.position.y);

            // The bubble background and portrait bounds are taken in this transform's local space
            // and merged, so the panel width becomes the span covering both; x is then reset to 0.
            var bounds = RectTransformUtility.CalculateRelativeRectTransformBounds(transform, bubble.BackgroundImage.rectTransform);
            bounds.Encapsulate(RectTransformUtility.CalculateRelativeRectTransformBounds(transform, portraitTransform));
            rectTransform.sizeDelta = rectTransform.sizeDelta.NewVectorWithX(bounds.size.x);
            rectTransform.SetAnchoredX(0);
        }

    }
}
