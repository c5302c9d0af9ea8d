/*
 * Drives the on-screen parts of a tournament round: the progress bar, the countdown text and its
 * low-time warning, the chain-bonus bar and its labels, and the end-of-round animation. Callers
 * push values in through HandleItemFound, UpdateTimer and UpdateBonusBarStatus. ResetUI puts every
 * bar, label and the clock animation back to their starting state.
 */
using PearlsPeril.HOScene;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PearlsPeril.Tournament.Game
{
    public class TournamentHOSceneUIView : BaseHOSceneUIView, IHOSceneUIView
    {
        private const string ALL_ITEMS_FOUND_ANIMATION = "ItemsFound";
        private const string TIME_UP_ANIMATION = "TimeUp";
        
        [SerializeField] private Image progressBarFill = null;
        [SerializeField] private TextMeshProUGUI timerText = null;
        [SerializeField] private Animator gameEndAnimator = null;
        [SerializeField] private TextMeshProUGUI[] bonusBarLabels = null;
        [SerializeField] private GameObject timerAlmostFinishedAnimation = null;
        [SerializeField] private Animator timerClockAnimation = null;
        /// <summary>
        /// Cached in Start from timerAlmostFinishedAnimation, so UpdateTimer depends on Start
        /// having run.
        /// </summary>
        private CanvasGroup timerAlmostFinishedCanvasGroup = null;
        
        [SerializeField] private GameObject objectsPanel = null;
            
        public GameObject ObjectsPanel => objectsPanel;

        private HiddenObjectsToFindPanel objectsToFindPanel;
        public override HiddenObjectsToFindPanel ObjectsToFindPanel
        {
            get
            {
                // The panel is cached, so the phone panel is activated and the hint listener is
                // added only on the first access.
                if (objectsToFindPanel != null)
                {
                    return objectsToFindPanel;
                }
                
                objectsToFindPanel = objectsToFindPanelPhone;
                objectsToFindPanel.gameObject.SetActive(true);
                objectsToFindPanel.HintButton.OnClick.AddListener(OnHintPressed);

                return objectsToFindPanel;
            }
        }
        

        public RectTransform HintButtonTransform => ObjectsToFindPanel.HintButton.RectTransform;

        public override void PlayScene()
        {
            // The clock animation is turned on before the base scene starts playing.
            EnableTimerClockAnimation(true);
            base.PlayScene();
        }


        #region Unity Lifecycle

        void Start()
        {
            timerAlmostFinishedCanvasGroup = timerAlmostFinishedAnimation.GetComponent<CanvasGroup>();
        }

        void OnDisable()
        {
            // Stops any coroutines still running when the view is disabled.
            StopAllCoroutines();
        }

        #endregion

        public override void ResetUI()
        {
            base.ResetUI();

            progressBarFill.fillAmount = 0;
            bonusBarFill.fillAmount = 0;
            EnableTimerClockAnimation(false);
            // A multiplier of 0 makes the active index −1, so every label is dimmed.
            UpdateBonusBarLabels(0);
        }

        public void HandleGameOver (TournamentHOSceneModel model, bool allItemsFound)
        {
            if (allItemsFound)
            {
                HandleAllItemsFound();
            }

            else
            {
                HandleTimeUp();
            }

            // The clock stops whichever ending is played.
            EnableTimerClockAnimation(false);
        }
        
        public void HandleItemFound(float fillAmount)
        {
            progressBarFill.fillAmount = fillAmount;
        }

        public void HandleAllItemsFound()
        {
            gameEndAnimator.gameObject.SetActive(true);
            gameEndAnimator.Play(ALL_ITEMS_FOUND_ANIMATION);
        }

        public void HandleTimeUp()
        {
            gameEndAnimator.gameObject.SetActive(true);
            gameEndAnimator.Play(TIME_UP_ANIMATION);
        }

        public void UpdateTimer(int time)
        {
            // Shows seconds only, padded to two digits: 7 becomes "00:07". Values of 60 or more
            // are not turned into minutes.
            timerText.text = $"00:{time.ToString().PadLeft(2, '0')}";
            // The warning shows from 1 to 5 seconds and hides at zero or below. Above 5 its alpha
            // is left as it was.
            if (time <= 0)
            {
                timerAlmostFinishedCanvasGroup.alpha = 0;
            }
            else if(time <= 5)
            {
                timerAlmostFinishedCanvasGroup.alpha = 1;
            }
        }
        
        public void UpdateBonusBarStatus(int multiplier, float fill)
        {
            bonusBarFill.fillAmount = fill;
            UpdateBonusBarLabels(multiplier);
        }

        private void UpdateBonusBarLabels(int multiplier)
        {
            var activeLabelIndex = multiplier - 1;

            for (var i = 0; i < bonusBarLabels.Length; i++)
            {
                // Labels below multiplier − 1 are at full alpha and the rest are dimmed. Example:
                // multiplier 3 lights labels 0 and 1.
                var alpha = i >= activeLabelIndex ? 0.6f : 1f;
                var labelColor = bonusBarLabels[i].color;
                labelColor.a = alpha;
                bonusBarLabels[i].color = labelColor;
            }
        }

        private void EnableTimerClockAnimation(bool isEnabled)
        {
            timerClockAnimation.enabled = isEnabled;
        }
    }
}
