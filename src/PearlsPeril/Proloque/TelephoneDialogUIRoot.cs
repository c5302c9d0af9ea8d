/*
 * Plays a fixed four-line telephone dialogue between two bubbles, moving on one line per tap and
 * dispatching completedSignal after the last line. Each line fades the other bubble out and down,
 * then shows the speaker's bubble with localized text and slides it up. It then waits for a Fire1
 * press, which Update forwards through the tapped delegate. A tracking event is sent after each
 * tap, and the Animator's StartDialogue flag is set after the first one.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using PearlsPeril.Shared;
using PearlsPeril.GameState;
using PearlsPeril.Localization;

namespace PearlsPeril.Proloque
{
    public class TelephoneDialogUIRoot : ABaseSceneRoot
    {
        [SerializeField] private BubbleLayout irisBubble;
        [SerializeField] private BubbleLayout pearlBubble;

        /// <summary>
        /// Update invokes this on each Fire1 press; WaitForTapped adds and removes its own handler.
        /// </summary>
        private System.Action tapped;

        private const float DURATION = 0.5f;
        /// <summary>
        /// A hidden bubble sits this far below its shown position.
        /// </summary>
        private const float MOVE_BUBBLE = 100f;

        public readonly Alsanor.Signals.PPSignal completedSignal = new Alsanor.Signals.PPSignal();

        [Alsanor.MinMVC.Inject]
        public TrackingService trackingService;

        [Alsanor.MinMVC.Inject]
        public ILocalizationService localizationService;

        protected override void Awake()
        {
            base.Awake();
            InitBubbles(new[] { irisBubble, pearlBubble });
        }

        private void Start()
        {
            StartCoroutine(PlayTelephoneDialogue());
        }

        private IEnumerator PlayTelephoneDialogue()
        {
            yield return Speak(pearlBubble, "pearl11");
            trackingService.Track("funnel__phone_call_dialog_1");
            GetComponent<Animator>().SetBool("StartDialogue", true);
            yield return Speak(irisBubble, "iris1");
            trackingService.Track("funnel__phone_call_dialog_2");
            yield return Speak(pearlBubble, "pearl8");
            trackingService.Track("funnel__phone_call_dialog_3");
            yield return Speak(irisBubble, "iris2a");
            trackingService.Track("funnel__phone_call_dialog_4");
            completedSignal.Dispatch();
        }

        /// <summary>
        /// TweenBubble skips the other bubble while it is inactive, as with the iris bubble on the
        /// first line. The returned coroutine ends on the next tap.
        /// </summary>
        private Coroutine Speak(BubbleLayout bubble, string textKey)
        {
            TweenBubble(irisBubble == bubble ? pearlBubble : irisBubble, 0, -MOVE_BUBBLE, DURATION);
            bubble.gameObject.SetActive(true);
            bubble.SetText(GetText(textKey));
            TweenBubble(bubble, 1, MOVE_BUBBLE, DURATION);
            return StartCoroutine(WaitForTapped());
        }

        /// <summary>
        /// Polls once per frame until a tap sets the local flag, then unsubscribes. A tap made
        /// during the bubble tweens also counts.
        /// </summary>
        private IEnumerator WaitForTapped()
        {
            var didTap = false;
            System.Action setDidTap = () => didTap = true;
            tapped += setDidTap;
            while (!didTap) yield return null;
            tapped -= setDidTap;
        }

        /// <summary>
        /// Moves each bubble 100 down, makes it fully transparent and deactivates it, so its first
        /// show brings it back to its layout position.
        /// </summary>
        private void InitBubbles(params BubbleLayout[] bubbles)
        {
            foreach (var bubble in bubbles)
            {
                bubble.GetRectTransform().anchoredPosition = bubble.GetRectTransform().anchoredPosition
                    .NewVectorWithYMovedBy(-MOVE_BUBBLE);
                bubble.GetComponent<CanvasGroup>().alpha = 0f;
                bubble.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Moves are relative to the current position, so every +100 show must be matched by a -100
        /// hide for the bubble to return to its layout spot, as the pearl bubble does across its
        /// two lines.
        /// </summary>
        private void TweenBubble(BubbleLayout bubble, float fadeTo, float moveVerticallyBy, float duration)
        {
            if (bubble.gameObject.activeInHierarchy)
            {
                bubble.GetComponent<CanvasGroup>().DOFade(fadeTo, duration);
                var rectTransform = bubble.GetRectTransform();
                rectTransform
                    .DOAnchorPos(rectTransform.anchoredPosition.NewVectorWithYMovedBy(moveVerticallyBy), duration);
            }
        }

        /// <summary>
        /// Adds the chapter-zero adventure prefix, so "iris1" becomes
        /// "__CHAPTERZERO__adventure.iris1".
        /// </summary>
        private string GetText(string key) => localizationService.GetText($"__CHAPTERZERO__adventure.{key}");

        private void Update()
        {
            if (Input.GetButtonDown("Fire1")) tapped?.Invoke();
        }

        protected override void OnEnable()
        {
            onBackButtonSignal.AddListener(HandleBackButton);
            base.OnEnable();
        }

        protected override void OnDisable()
        {
            onBackButtonSignal.RemoveListener(HandleBackButton);
            base.OnDisable();
        }

        private void HandleBackButton() =>
            sceneManager.LoadScene<QuitGameUIRoot>(true);
    }
}
