/*
 * Shows the popup of event items collected in a round. It fades in, fills one inactive card per
 * found item type with its count and points, reveals the cards one by one, and animates the
 * milestone bar and points label from the pre-round total to the new one. ItemsFound must be set
 * before Start runs. Tapping the overlay or pressing Back fades the popup out, dispatches
 * closedSignal and closes the view, and openedSignal fires when the fade-in ends.
 */
using PearlsPeril.Config;
using PearlsPeril.Events;
using PearlsPeril.Island;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;
using Alsanor.Signals;

using DG.Tweening;
using System.Linq;
using TMPro;
using DG.Tweening.Core;

namespace PearlsPeril.HOScene
{
    public class HOSceneEventFoundUIRoot : ABaseSceneRoot
    {
        public readonly PPSignal closedSignal = new PPSignal();
        public readonly PPSignal openedSignal = new PPSignal();

        [Inject]
        public EventService eventService;

        [Inject]
        public ILocalizationService localization;

        public Dictionary<string, int> ItemsFound { private get; set; }

        [SerializeField]
        private Image frame;

        [SerializeField]
        private Button overlay;

        [SerializeField]
        private CanvasGroup canvas;

        [SerializeField]
        private List<EventItemFoundCard> itemCardViews;

        [SerializeField]
        private EventMilestoneView milestoneView;

        [SerializeField]
        private TMP_Text pointsLabel;

        [SerializeField] 
        private TMP_Text titleLabel;        

        private const float CANVAS_FADE_DURATION = 0.5f;
        private const float PROGRESS_ANIMATION_DURATION = 1f;

        /// <summary>
        /// Alpha is zeroed before the base setup so the popup stays invisible until
        /// ShowPopupRoutine fades it in.
        /// </summary>
        protected override void Awake()
        {
            canvas.alpha = 0;
            base.Awake();
        }

        private void Start()
        {
            StartCoroutine(ShowPopupRoutine());
            EventBundle eventBundle = eventService.ActiveEventBundle;
            EventConfigEntry eventConfig = eventService.ActiveEventConfig;

            // set event icons
            frame.SetSprite(eventBundle.GetSprite("ev-reward-top-frame.png"));

            int totalPoints = 0;

            // Found types missing from the config, or beyond the number of cards, are skipped and
            // add no points.
            foreach (var found in ItemsFound)
            {
                EventConfigItem foundItem = eventConfig.items.FirstOrDefault(i => i.type == found.Key);
                // A card is claimed because it is inactive, and activating it below keeps it from
                // being picked again.
                EventItemFoundCard cardView = itemCardViews.FirstOrDefault(v => !v.gameObject.activeSelf);
                if (cardView != null && foundItem != null)
                {                    
                    int amount = found.Value;
                    int earnedPoints = foundItem.points * amount;
                    // Sprite names are 1-based by the item's position in the config, so the third
                    // configured item uses ev-item-icon-3.png.
                    int indexOfSprite = eventConfig.items.IndexOf(foundItem) + 1;

                    // Starting transparent lets AnimateShowCardViewsRoutine fade the card in.
                    cardView.GetComponent<CanvasGroup>().alpha = 0;
                    cardView.gameObject.SetActive(true);
                    cardView.SetSprite(eventBundle.GetSprite(string.Format("ev-item-icon-{0}.png", indexOfSprite)));
                    cardView.SetAmountFound(amount);
                    cardView.SetPointsEarned(earnedPoints);
                    totalPoints += earnedPoints;
                }
            }

            StartCoroutine(AnimateShowCardViewsRoutine());

            int pointsAfter = eventService.GetCurrentPoints();
            // The service total already includes this round, so the round's points are subtracted
            // to get the starting value.
            int pointsBeforeThisRound = pointsAfter - totalPoints;

            // First milestone above the earlier points, or the last one once all are passed.
            EventConfigMilestone milestone = eventConfig.milestones.FirstOrDefault(m => pointsBeforeThisRound < m.points) ?? eventConfig.milestones.Last();
            // Capping keeps the bar from running past full: 80 before plus 50 earned gives 130,
            // the 100 milestone is picked, and the animation runs from 80 to 100.
            if (pointsAfter >= milestone.points)
            {
                pointsAfter = milestone.points;
            }

            pointsLabel.text = string.Format("{0} / {1}", localization.FormatNumber(pointsBeforeThisRound), localization.FormatNumber(milestone.points));
            // The float cast avoids integer division, so 80 of 100 gives 0.8.
            milestoneView.Progress = (float)pointsBeforeThisRound / milestone.points;

            titleLabel.text = eventBundle.GetText("title");

            StartCoroutine(AnimateProgressBarAndPointsRoutine(pointsBeforeThisRound, pointsAfter, milestone.points));
        }

        /// <summary>
        /// Active cards are revealed in list order. After each card's fade starts, its particles
        /// and animation start, and the routine waits PROGRESS_ANIMATION_DURATION before the next
        /// card.
        /// </summary>
        private IEnumerator AnimateShowCardViewsRoutine()
        {
            foreach (EventItemFoundCard card in itemCardViews)
            {
                if (card.gameObject.activeSelf)
                {
                    yield return card.GetComponent<CanvasGroup>().DOFade(1, PROGRESS_ANIMATION_DURATION);
                    card.particles.gameObject.SetActive(true);
                    card.animationComponent.Play();
                    yield return new WaitForSeconds(PROGRESS_ANIMATION_DURATION);
                }
            }
        }

        /// <summary>
        /// The overlay works as a close button as soon as Start runs. The bar waits two seconds,
        /// then tweens the points value from before to after over one second, driving both the
        /// label and the bar.
        /// </summary>
        private IEnumerator AnimateProgressBarAndPointsRoutine(int pointsBefore, int pointsAfter, int milestonePoints)
        {
            overlay.onClick.AddListener(ClosePopup);
            yield return new WaitForSeconds(PROGRESS_ANIMATION_DURATION * 2);
            yield return DOTween.To(progress =>
            {
                UpdateProgressBarPoints(progress);
                UpdateProgressBar(progress / milestonePoints);
            }, pointsBefore, pointsAfter, PROGRESS_ANIMATION_DURATION).WaitForCompletion();
        }

        private IEnumerator ShowPopupRoutine()
        {
            yield return canvas.DOFade(1, CANVAS_FADE_DURATION).WaitForCompletion();
            openedSignal.Dispatch();
        }

        private void ClosePopup()
        {
            StartCoroutine(ClosePopupRoutine());
        }

        /// <summary>
        /// The listener is removed first so that repeated taps don't start more closing fades.
        /// </summary>
        private IEnumerator ClosePopupRoutine()
        {
            overlay.onClick.RemoveListener(ClosePopup);
            yield return canvas.DOFade(0, CANVAS_FADE_DURATION).WaitForCompletion();
            closedSignal.Dispatch();
            CloseView();
        }

        private void UpdateProgressBar(float p)
        {
            milestoneView.Progress = p;           
        }

        /// <summary>
        /// Keeps the total by reading back everything after the first '/' in the label Start wrote:
        /// with 80 / 100 and p of 92.4, the label becomes 92 / 100.
        /// </summary>
        private void UpdateProgressBarPoints(float p)
        {
            string currentPointsAndTotal = pointsLabel.text;
            string totalPoints = currentPointsAndTotal.Substring(currentPointsAndTotal.IndexOf('/') + 1).Trim();

            pointsLabel.text = string.Format("{0} / {1}", localization.FormatNumber(Mathf.RoundToInt(p)), totalPoints);
        }

        /// <summary>
        /// The Back handler is bound only while the component is enabled.
        /// </summary>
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

        public void HandleBackButton()
        {
            StartCoroutine(ClosePopupRoutine());
        }
    }
}
