/*
 * Icon widget for a tooltip. It sets foreground and background sprites, exposes its button, and
 * reports hover changes through the Hovered signal. It can also loop a bounce tween, which is
 * killed when the object is destroyed.
 */
using DG.Tweening;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Alsanor.Signals;

namespace PearlsPeril.Shared.Iso
{
    public class FeatureIsoTooltipIcon : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField]
        private Image tooltipIcon;

        [SerializeField]
        private Button tooltipButton;

        [SerializeField]
        private DOTweenAnimation bounceAnimation;

        [SerializeField]
        private Image backgroundIcon;

        private Sequence tweenSequence;

        public readonly PPSignal<bool> Hovered = new PPSignal<bool>();

        public Button TooltipButton
        {
            get { return tooltipButton; }
        }

        public void SetIcon(Sprite icon)
        {
            tooltipIcon.SetSprite(icon);
        }

        public void StartBounceAnimation()
        {
            tweenSequence = DOTween.Sequence();
            // A loop count of -1 makes DOTween repeat the sequence indefinitely, so it keeps
            // running until killed in OnDestroy.
            tweenSequence.SetLoops(-1);
            tweenSequence.Append(bounceAnimation.tween);
            tweenSequence.Play();
        }

        public void SetBackgroundIcon(Sprite icon)
        {
            backgroundIcon.SetSprite(icon);
        }

        private void OnDestroy()
        {
            if (tweenSequence != null)
            {
                tweenSequence.Kill();
                tweenSequence = null;
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Listeners receive true on enter and false on exit, so a single handler can track the
            // hover state.
            Hovered.Dispatch(true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            Hovered.Dispatch(false);
        }
    }
}
