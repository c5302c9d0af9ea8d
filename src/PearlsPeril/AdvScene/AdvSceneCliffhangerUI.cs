/*
 * Shows timed caption bubbles over a letterboxed video. Start sizes the top and bottom blockers to
 * the bars above and below the video, builds one bubble from the prefab and subscribes to the
 * runner's caption signal. Each caption restarts a coroutine that fills the shared bubble with
 * localized text and alignment and waits for its layout. The coroutine then places the bubble from
 * the caption's 960x540 coordinates into this canvas, fades it in, holds it and fades it out. A
 * new caption stops the running one, so only one bubble shows at a time.
 */
using System.Collections;
using DG.Tweening;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;
using Vector2 = UnityEngine.Vector2;

namespace PearlsPeril.AdvScene
{
    public class AdvSceneCliffhangerUI : MonoBehaviour
    {
        [SerializeField] private Image topBlocker;
        [SerializeField] private Image bottomBlocker;
        public AdvCliffhangerCaptionRunner Runner;
        public GameObject BubblePrefab;

        public GameSceneLocalization localization;

        private GameObject bubble;
        private RectTransform bubbleRect;
        private CanvasGroup bubbleCanvasGroup;
        private BubbleLayout bubbleLayout;
        private WaitForSeconds bubbleSetupWaitForSeconds;
        private Coroutine currentBubbleRoutine;

        private const string KEY_RIGHT = "right_";
        private const string KEY_LEFT = "left_";
        private const string KEY_CENTER = "center_";
        private const string KEY_DOWN = "shared.BubbleDown";

        private const int BASE_WIDTH = 960;
        private const int BASE_HEIGHT = 540;
        private const float SCALE_FACTOR = 1.1159929f;

        private RectTransform rectTransform;

        private void Start()
        {
            rectTransform = GetComponent<RectTransform>();
            SetupBlockers();
            Runner.ShowCaptionSignal.AddListener(ShowCaption);
            PrepareBubble();
        }

        private void SetupBlockers()
        {
            // GetVideoOffset is the bar height in screen pixels; multiplying by rect height over
            // Screen.height converts it to canvas units, e.g. a 1200-pixel screen with a
            // 1080-pixel video gives 60 pixels, or 30 units on a 600-unit canvas.
            var offset = GetVideoOffset() * (rectTransform.rect.height / Screen.height);
            topBlocker.GetComponent<RectTransform>().sizeDelta = new Vector2(rectTransform.rect.width, offset);
            bottomBlocker.GetComponent<RectTransform>().sizeDelta = new Vector2(rectTransform.rect.width, offset);
        }

        private void ShowCaption(CliffhangerCaption caption)
        {
            // Stopping the earlier routine frees the single shared bubble at once; the new routine
            // resets its alpha and position itself.
            if (currentBubbleRoutine != null)
            {
                StopCoroutine(currentBubbleRoutine);
            }

            currentBubbleRoutine = StartCoroutine(ExecuteShow(caption));
        }

        private void PrepareBubble()
        {
            // One bubble instance is created up front and reused for every caption, and the
            // half-second wait object is cached once as well.
            bubble = Instantiate(BubblePrefab);
            bubble.transform.SetParent(transform, false);
            bubbleRect = bubble.GetComponent<RectTransform>();
            bubbleCanvasGroup = bubble.GetComponent<CanvasGroup>();
            bubbleLayout = bubble.GetComponent<BubbleLayout>();
            bubbleSetupWaitForSeconds = new WaitForSeconds(0.5f);
            bubble.SetActive(false);
        }

        private IEnumerator ExecuteShow(CliffhangerCaption caption)
        {
            // Zero anchors put the bubble's reference point at the canvas's bottom-left corner,
            // matching the bottom-up coordinates GetPosition returns.
            bubbleRect.anchorMax = bubbleRect.anchorMin = Vector2.zero;

            SetupBubble(caption, bubble);
            bubbleCanvasGroup.alpha = 0;

            bubble.SetActive(true);
            // Waiting half a second while invisible lets BubbleLayout size itself to the new text
            // before ContentRect's height is read for clamping.
            yield return bubbleSetupWaitForSeconds;
            var bubbleRectPosition = bubbleLayout.ContentRect.rect;
            var bubbleHeight = bubbleRectPosition.height;

            // The clamp keeps a bubble height of room plus 10 units: with a 200-unit bubble, y =
            // 150 becomes 210, and on a 540-unit canvas y = 400 becomes 330.
            var targetPosition = GetPosition(caption);
            //Negative value means it's uncentered on the Y axis. So we'll force it to one of its extremities
            if (targetPosition.y - bubbleHeight < 0)
                targetPosition.y = bubbleHeight + 10;
            else if (targetPosition.y + bubbleHeight > rectTransform.rect.height)
                targetPosition.y = rectTransform.rect.height - bubbleHeight - 10;

            bubbleRect.anchoredPosition = targetPosition;
            yield return bubbleCanvasGroup.DOFade(1, 0.2f).Play().WaitForCompletion();
            // Counting the half-second setup wait and both 0.2-second fades, the whole routine
            // lasts duration / FRAMERATE + 0.3 seconds.
            yield return new WaitForSeconds((caption.duration/ AdvCliffhangerCaptionRunner.FRAMERATE)-0.6f);
            yield return bubbleCanvasGroup.DOFade(0, 0.2f).Play().WaitForCompletion();
            bubble.SetActive(false);
        }

        private Vector2 GetPosition(CliffhangerCaption caption)
        {
            var offset = GetVideoOffset();
            // x scales the 960-wide caption coordinate to the canvas width times SCALE_FACTOR. y
            // is measured from the video's top: on a 1920x1200 screen the video is 1080 high with
            // a 60-pixel offset, so caption.y 270 maps to 540 + 60 = 600 pixels from the top, 600
            // from the bottom, then scaled to canvas units.
            Vector2 position = new Vector2(
                (caption.x / BASE_WIDTH) * rectTransform.rect.width * SCALE_FACTOR,
                (Screen.height - ((caption.y / BASE_HEIGHT) * GetVideoHeight() + offset)) * ((rectTransform.rect.height / Screen.height))
            );

            return position;
        }

        private float GetVideoOffset()
        {
            var videoHeight = GetVideoHeight();
            return (Screen.height - videoHeight) / 2;
        }

        private float GetVideoHeight()
        {
            // Height of a 16:9 frame filling the screen width; 1920 wide gives 1080.
            return Screen.width / 1.7777778f;
        }

        private void SetupBubble(CliffhangerCaption caption, GameObject bubble)
        {
            var bubbleLayout = bubble.GetComponent<BubbleLayout>();
            string id = PPAdapters.SceneManager.Get<AdvSceneCliffhangerRoot>().CliffhangerSceneId;
            // Captions in chapter 90 get a wider bubble than all other chapters.
            if (SceneService.GetChapterNumber(id) == 90) bubbleLayout.bubbleWidth = 1200;
            else bubbleLayout.bubbleWidth = 1075;
            bubbleLayout.SetText(localization.prologue.Localize(GetLocalizationKey(caption)));
            bubbleLayout.edgeAlignment = GetEdgeAlignment(caption);
            bubbleLayout.generalAlignment = GetVerticalAlignment(caption);
        }

        private static BubbleLayout.BubbleEdgeAlignment GetEdgeAlignment(CliffhangerCaption caption)
        {
            BubbleLayout.BubbleEdgeAlignment alignment;
            // A name with neither the right_ nor the center_ prefix, including one starting with
            // left_, aligns left.
            if (caption.name.StartsWith(KEY_RIGHT)) alignment = BubbleLayout.BubbleEdgeAlignment.Right;
            else if (caption.name.StartsWith(KEY_CENTER)) alignment = BubbleLayout.BubbleEdgeAlignment.Center;
            else alignment = BubbleLayout.BubbleEdgeAlignment.Left;
            return alignment;
        }

        private static BubbleLayout.BubbleGeneralAlignment GetVerticalAlignment(CliffhangerCaption caption)
        {
            BubbleLayout.BubbleGeneralAlignment alignment;
            // Only an exact match puts the bubble below; any other bubble name, including null,
            // gives Top.
            if (caption.bubbleName == KEY_DOWN) alignment = BubbleLayout.BubbleGeneralAlignment.Bottom;
            else alignment = BubbleLayout.BubbleGeneralAlignment.Top;
            return alignment;
        }

        private static string GetLocalizationKey(CliffhangerCaption caption)
        {
            // Replace removes each prefix wherever it occurs in the name, not only at the start,
            // so "left_intro" becomes "intro".
            return caption.name.Replace(KEY_RIGHT, string.Empty).Replace(KEY_CENTER, string.Empty).Replace(KEY_LEFT, string.Empty);
        }
    }
}
