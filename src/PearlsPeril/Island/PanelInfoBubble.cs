/*
 * Floating bubble over an iso item, showing an icon for the item's state and a countdown while
 * construction or an upgrade runs. The injected state rules choose the state, and Show maps it to
 * an icon, a layout height and the visibility of the text, hiding the bubble for None. Timer
 * states subscribe to the upgrade timer service and switch to the finished look when the timer
 * ends. Pointer-enter and click events pass the item to the handler given in Init. A looping
 * bounce tween plays while the bubble is enabled and has a state. Disabling rewinds the tween,
 * destroying kills it, and Delete unsubscribes before destroying the object.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using System.Collections.Generic;
using PearlsPeril.Island.Tooltip;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using MinMVCInject = Alsanor.MinMVC.InjectAttribute;
using MinMVCPostInjection = Alsanor.MinMVC.PostInjectionAttribute;

namespace PearlsPeril.Island
{
    public class PanelInfoBubble : MonoBehaviour, IPointerEnterHandler
    {
        /// <summary>
        /// SetPanelLayout applies these heights to the RectTransform's sizeDelta.y.
        /// </summary>
        public float heightNoText;
        public float heightWithText;

        [MinMVCInject]
        public IIsoItemUpgradeTimerService upgradeTimerService;
        [MinMVCInject]
        public ILocalizationService localizationService;
        [MinMVCInject]
        public PanelInfoBubbleStateRules panelInfoBubbleStateRules;

        /// <summary>
        /// Filled after injection. Until then, timer ticks leave the text unchanged.
        /// </summary>
        private Dictionary<TimeSpanField, string> LocalizedTimeUnitsDictionary { get; set; }

        [SerializeField] private TextMeshProUGUI textTimer;
        [SerializeField] private Image icon;
        [SerializeField] private Sprite coinSprite;
        [SerializeField] private Sprite giftSprite;
        [SerializeField] private Sprite completeSprite;
        [SerializeField] private Sprite timerSprite;
        [SerializeField] private Sprite keySprite;
        [SerializeField] private Sprite upgradeSprite;

        [SerializeField] private DOTweenAnimation doTweenAnimation;

        private IsoItem isoItem;
        private Sequence tweenSequence;

        private IPanelInfoInteractionHandler panelInfoInteractionHandler;

        [MinMVCPostInjection]
        public void OnPostInjection()
        {
            LocalizedTimeUnitsDictionary = localizationService.LocalizedTimeUnitsDictionary;
        }

        public void Init(IsoItem isoItem, IPanelInfoInteractionHandler panelInfoInteractionHandler)
        {
            this.panelInfoInteractionHandler = panelInfoInteractionHandler;
            this.isoItem = isoItem;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // The handler is optional. It is null before Init and after OnDestroy, and in those
            // cases events are ignored.
            if (panelInfoInteractionHandler != null) 
            {
                panelInfoInteractionHandler.HandlePointerEnter(isoItem);
            }
        }

        private void Start()
        {
            GetComponent<Button>().onClick.AddListener(HandleButtonClicked);
        }

        private void HandleButtonClicked()
        {
            if (panelInfoInteractionHandler != null)
            {
                panelInfoInteractionHandler.HandleButtonTouched(isoItem);
            }
        }

        private void OnEnable()
        {
            // Bounces on every enable. Show's SetActive(true) triggers this when the bubble was
            // inactive.
            TriggerBounceEffect();
        }

        private void OnDisable()
        {
            if (tweenSequence != null)
            {
                // Rewind(true) returns the tweened values to their start, so a hidden bubble isn't
                // left mid-bounce.
                tweenSequence.Rewind(true);
            }
        }

        private void OnDestroy()
        {
            panelInfoInteractionHandler = null;
            KillTween();
        }

        private void KillTween()
        {
            if (tweenSequence != null)
            {
                // Kill(false) stops the sequence without jumping it to its end.
                tweenSequence.Kill(false);
            }
        }

        public void Show()
        {
            // Activating first may run OnEnable and start the bounce. The text is then emptied so
            // that states without a timer don't show stale time.
            gameObject.SetActive(true);
            ClearTimerText();

            switch(panelInfoBubbleStateRules.Evaluate(isoItem))
            {
                case PanelInfoBubbleState.FriendReward:
                    ShowFriendReward();
                    break;

                case PanelInfoBubbleState.ContractFinished:
                    ShowContractFinished();
                    break;

                case PanelInfoBubbleState.EligibleForConstruction:
                case PanelInfoBubbleState.EligibleForUpgrade:
                    ShowUpgradeable();
                    break;

                case PanelInfoBubbleState.ConstructionInProgress:
                case PanelInfoBubbleState.UpgradingInProgress:
                    ShowTimer(isoItem);
                    break;

                case PanelInfoBubbleState.ConstructionFinished:
                case PanelInfoBubbleState.UpgradingFinished:
                    ShowUpgradingFinished();
                    break;

                case PanelInfoBubbleState.EligibleForRegionUnlock:
                    ShowUnlockable();
                    break;

                // PanelInfoBubbleState.None and any unlisted state hide the bubble.
                default:
                    gameObject.SetActive(false);
                    break;
            }
        }

        private void ClearTimerText()
        {
            textTimer.text = string.Empty;
        }

        private void TriggerBounceEffect()
        {
            // The null check lets OnEnable run safely before injection. The bounce runs only when
            // some state is shown.
            bool shouldAnimate = (panelInfoBubbleStateRules != null) && (panelInfoBubbleStateRules.Evaluate(isoItem) != PanelInfoBubbleState.None);

            if (shouldAnimate)
            {
                SetupBounceTween();
                tweenSequence.Play();
            }
        }
        
        private void SetupBounceTween()
        {
            // Kills the previous sequence first, so repeated enables don't stack several loops.
            KillTween();
            doTweenAnimation.CreateTween();
            Tween tween = doTweenAnimation.tween;
            tweenSequence = DOTween.Sequence();
            // A loop count of -1 repeats the sequence without end.
            tweenSequence.SetLoops(-1);
            tweenSequence.Append(tween);
        }

        private void ShowTimer(IsoItem isoItem)
        {
            SetPanelLayout(true);
            icon.SetSprite(timerSprite);
            gameObject.SetActive(true);

            // Draws the current time before subscribing, so the text appears immediately.
            HandleTimerUpdated(upgradeTimerService.GetTimeRemaining(isoItem));
            upgradeTimerService.Subscribe(isoItem, HandleTimerUpdated, HandleTimerFinished);
        }

        private void HandleTimerUpdated(System.TimeSpan time)
        {
            if (LocalizedTimeUnitsDictionary != null)
            {
                textTimer.text = time.ToInfoBubbleString(LocalizedTimeUnitsDictionary);
            }
        }

        private void HandleTimerFinished()
        {
            // Stops further ticks before switching to the finished icon, which restarts the
            // bounce.
            upgradeTimerService.Unsubscribe(isoItem, HandleTimerUpdated, HandleTimerFinished);
            ShowUpgradingFinished();
        }

        private void ShowContractFinished()
        {
            icon.SetSprite(coinSprite);
            SetPanelLayout(false);
            gameObject.SetActive(true);
        }

        private void ShowFriendReward()
        {
            icon.SetSprite(giftSprite);
            SetPanelLayout(false);
            gameObject.SetActive(true);
        }

        private void ShowUpgradeable()
        {
            SetPanelLayout(false);
            icon.SetSprite(upgradeSprite);
            gameObject.SetActive(true);
        }

        private void ShowUnlockable()
        {
            SetPanelLayout(false);
            icon.SetSprite(keySprite);
            gameObject.SetActive(true);
        }

        private void ShowUpgradingFinished()
        {
            gameObject.SetActive(true);
            icon.SetSprite(completeSprite);
            SetPanelLayout(false);
            TriggerBounceEffect();
        }

        private void SetPanelLayout(bool withText)
        {
            // The cast assumes the bubble is a UI object with a RectTransform.
            RectTransform rectTransform = (RectTransform)transform;
            Vector2 size = rectTransform.sizeDelta;

            textTimer.gameObject.SetActive(withText);
            if (withText)
            {
                // Only the height changes; the current width is kept.
                rectTransform.sizeDelta = new Vector2(size.x, heightWithText);
            }
            else
            {
                rectTransform.sizeDelta = new Vector2(size.x, heightNoText);
            }
        }

        private void Clear()
        {
            // Unsubscribes only while the service holds a timer for the item. The item is then
            // dropped.
            if (upgradeTimerService.HasTimer(isoItem))
            {
                upgradeTimerService.Unsubscribe(isoItem, HandleTimerUpdated, HandleTimerFinished);
            }
            isoItem = null;
        }

        public void Delete()
        {
            Clear();
            Destroy(gameObject);
        }
    }
}
