/*
 * Shows a countdown in a TextMeshPro label as two-digit hours and minutes, ignoring negative
 * input.
 */
using System;
using TMPro;
using UnityEngine;

namespace PearlsPeril.Shared.Iso
{
    public class FeatureIsoToolTooltipTimer : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI timerLabel;

        public void UpdateTimer(int secondsLeft)
        {
            if (secondsLeft < 0)
            {
                return;
            }

            // Only the hour and minute components are used, so 3725 seconds gives 01:02h and whole
            // days are dropped.
            TimeSpan ts = TimeSpan.FromSeconds(secondsLeft);
            string timeWithFormat = String.Format(
                "{0:D2}:{1:D2}h", ts.Hours, ts.Minutes);
            timerLabel.text = timeWithFormat;
        }
    }
}
