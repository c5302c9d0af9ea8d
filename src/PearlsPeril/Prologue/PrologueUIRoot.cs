/*
 * Shows the prologue's background and two speech bubbles, one for each side of the screen.
 * PrologueRoot passes itself in through Init and then calls DisplaySpeechText for each speech
 * line. The continue button calls back into PrologueRoot to advance and closes the prologue when
 * no part is left. Each new line first fades and slides the current bubble out, then fades the
 * chosen bubble in at the speaker's x, switching between two balloon colors whenever the speaker
 * changes.
 */
using System.Collections;
using System.Collections.Generic;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using JetBrains.Annotations;
using PearlsPeril.Prologue;

namespace PearlsPeril.Prologue
{
    public class PrologueUIRoot : ABaseSceneRoot
    {
        public Image background;

        public Button continueButton;
        
        public BubbleLayout leftBubble;
        public BubbleLayout rightBubble;

        private LocalizedDictionary localization;

        public BubbleLayout activeBubble;

        /// <summary>
        /// Only indexes 0 and 1 are read, so at least two colors are needed.
        /// </summary>
        public Color[] balloonColors;
        
        private const float MOVE_BY = -100f;
        private const float DURATION = 0.25f;
        
        private PrologueRoot sceneRoot;
        
        private float fadedOutPosY;
        private float fadedInPosY;
        
        private Coroutine fadeOutCoroutine;
        private string lastSpeaker;

        /// <summary>
        /// Index into balloonColors of the color last used.
        /// </summary>
        private int lastIndex;

        public void Init(PrologueRoot sceneRoot, Sprite backgroundSprite, LocalizedDictionary localization)
        {
            this.sceneRoot = sceneRoot;
            this.localization = localization;
            continueButton.onClick.AddListener(DisplayNextPart);
            background.SetSprite(backgroundSprite);
            InitBubbles();
        }

        private void InitBubbles()
        {
            leftBubble.gameObject.SetActive(false);
            rightBubble.gameObject.SetActive(false);
            leftBubble.GetComponent<CanvasGroup>().alpha = 0;
            rightBubble.GetComponent<CanvasGroup>().alpha = 0;
            // The shown y is read from the left bubble's layout; for example, y 50 gives a hidden
            // y of -50, where both bubbles start.
            fadedInPosY= leftBubble.GetRectTransform().anchoredPosition.y;
            fadedOutPosY = fadedInPosY + MOVE_BY;
            leftBubble.GetRectTransform().anchoredPosition = leftBubble.GetRectTransform().anchoredPosition.NewVectorWithY(fadedOutPosY);
            rightBubble.GetRectTransform().anchoredPosition = leftBubble.GetRectTransform().anchoredPosition.NewVectorWithY(fadedOutPosY);
        }

        private void DisplayNextPart()
        {
            // Returns false once the parts are exhausted, and that is when the prologue closes.
            var noMoreParts = sceneRoot.DisplayNextDialoguePart();
            if(!noMoreParts) sceneRoot.ClosePrologue();
        }

        public void DisplaySpeechText(string characterName, string text, Vector3 position, bool isLeft)
        {
            StartCoroutine(ActivateBalloon(characterName, text, position, isLeft));
        }

        private IEnumerator ActivateBalloon(string characterName, string text, Vector3 position ,bool isLeft)
        {
            // Stops a fade-out still running from the previous line, so two fade-outs never
            // overlap.
            if (fadeOutCoroutine != null) StopCoroutine(fadeOutCoroutine);
            // Keeps the framerate high while bubbles animate; TweenBubble removes this modifier
            // once a fade finishes.
            Alsanor.Common.Framerate.ActivateModifier(Alsanor.Common.Framerate.Setting.High, GetInstanceID());
            fadeOutCoroutine = StartCoroutine(TweenBubble(0, fadedOutPosY, DURATION));
            yield return fadeOutCoroutine;
            
            var ballonColor = balloonColors[lastIndex];
            // The color switches only when the speaker changes. A first speaker gets index 1,
            // because no one spoke before; the same speaker keeps 1, and a new speaker switches to
            // 0.
            if(!characterName.Equals(lastSpeaker))
            {
                lastIndex = lastIndex == 0 ? 1 : 0;
                ballonColor = balloonColors[lastIndex];
            }
            
            activeBubble = isLeft ? leftBubble : rightBubble;
            activeBubble.gameObject.SetActive(true);
            // Only x comes from the given world position; the bubble keeps its own y.
            activeBubble.transform.position = activeBubble.transform.position.NewVectorWithX(position.x);
            activeBubble.BackgroundImage.color = ballonColor;
            activeBubble.ArrowImage.color = ballonColor;
            activeBubble.SetText(localization[text]);
            // The fade-in is not awaited, so the next line can start its fade-out while this one
            // runs.
            StartCoroutine(TweenBubble(1, fadedInPosY, DURATION));
            lastSpeaker = characterName;
        }

        /// <summary>
        /// Does nothing when no bubble is active. Both tweens use the bubble as their id, so DOKill
        /// on it cancels earlier moves and fades before new ones start. Only the fade is awaited.
        /// </summary>
        private IEnumerator TweenBubble(float fadeTo, float moveToY, float duration)
        {
            if (activeBubble && activeBubble.gameObject.activeInHierarchy)
            {
                activeBubble.DOKill();
                var activeBubbleRectTransform = activeBubble.GetRectTransform();
                activeBubbleRectTransform
                    .DOAnchorPos(activeBubbleRectTransform.anchoredPosition.NewVectorWithY(moveToY), duration)
                    .SetId(activeBubble);
                yield return activeBubble.GetComponent<CanvasGroup>().DOFade(fadeTo, duration).SetId(activeBubble)
                    .WaitForCompletion();
                Alsanor.Common.Framerate.DeactivateModifier(GetInstanceID());
            }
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

        /// <summary>
        /// The back button opens the quit-game scene.
        /// </summary>
        private void HandleBackButton() =>
            sceneManager.LoadScene<QuitGameUIRoot>(true);
    }
}
