/*
 * Fills a progress bar by resizing a mask to the share of finished days, and labels it "done /
 * max". For day 3 of 5, dayClamped is 2, the mask gets 0.4 of the bar's width and the label reads
 * "2 / 5".
 */
using UnityEngine;
using TMPro;
using PearlsPeril.Shared;
using PearlsPeril.Localization;

public class DailyPuzzleProgressBar : MonoBehaviour
{
    [SerializeField]
    private RectTransform maskTransform;

    [SerializeField]
    private TextMeshProUGUI progressLabel;

    public void SetDay(int day, int maxDays)
    {
        float maskMaxWidth;
        maskMaxWidth = ((RectTransform)transform).sizeDelta.x;

        // day minus one is the number of finished days, kept within 0..maxDays.
        float dayClamped = Mathf.Clamp(day - 1, 0, maxDays);

        var percentage = Mathf.Clamp(dayClamped / maxDays, 0,1);

        float newMaskWidth = maskMaxWidth * percentage;

        maskTransform.sizeDelta = new Vector2(newMaskWidth, maskTransform.rect.height);

        progressLabel.text = string.Format("{0} / {1}", dayClamped, maxDays);

    }
}
