/*
 * Counts down to an epoch second, updating an HH:MM:SS label and a fill bar once a second, and
 * dispatches timerCompleteSignal once the time has passed. StartTimer is a coroutine that the
 * caller must start. OnDestroy clears running and drops the signal.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.Signals;

namespace PearlsPeril.Shared {
    public class CooldownTimer : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI timerLabel;
        [SerializeField] private Image timerProgressbar;

        public PPSignal timerCompleteSignal = new PPSignal();

        private bool running;
	    private int timerDurationInSeconds;

        private const string TIME_LAYOUT = "{0:D2}:{1:D2}:{2:D2}";
	
        public IEnumerator StartTimer(int timerCompleteAt, int timerStartedAt = 0) {
            timerDurationInSeconds = timerCompleteAt - timerStartedAt;
            running = true;
            while (running) {
                int secondsLeft = timerCompleteAt - PPAdapters.Time.UtcNowEpoch;
                // With 0 seconds left the label still shows 00:00:00 and the loop waits one more
                // second; the signal fires on the first check after the deadline.
                if (secondsLeft >= 0) {
                    UpdateTimerLabel(secondsLeft);
                    UpdateTimerProgressBar(secondsLeft);
                    yield return new WaitForSeconds(1);
                } else {
                    running = false;
                    timerCompleteSignal.Dispatch();
                }
            }
        }
	
        private void UpdateTimerLabel(int secondsLeft) {
            if(timerLabel == null) {
                return;
            } 
            var remaining = System.TimeSpan.FromSeconds(secondsLeft);
            // TotalHours is truncated, not wrapped at 24, so 90000 s shows 25:00:00 and 3725 s
            // shows 01:02:05.
            string text = string.Format(TIME_LAYOUT, (int) remaining.TotalHours, remaining.Minutes, remaining.Seconds);
            timerLabel.text = text;
        }
        
        private void UpdateTimerProgressBar(int secondsLeft) {
            if(timerProgressbar == null) {
                return;
            }
            // Elapsed seconds: a duration of 100 with 25 left gives 75, which yields a fill of
            // 0.75.
            var benchmark = timerDurationInSeconds - secondsLeft;
            timerProgressbar.fillAmount = NormalizeProgress(benchmark, timerDurationInSeconds);
        }

        private static float NormalizeProgress(int currentValue, int valueToAchieve) {
            // Nothing elapsed gives an empty bar, and a zero or negative duration gives a full
            // one.
            if (currentValue <= 0) {
                return 0;
            }
            if (valueToAchieve <= 0) {
                return 1;
            }
            return Mathf.Clamp((float) currentValue/valueToAchieve, 0f, 1f);
        }
        
	    private void OnDestroy() {
		    running = false;
            timerCompleteSignal = null;
	    }
    }
}
