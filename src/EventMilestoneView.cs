/*
 * Draws one milestone as a fill bar sized by a progress value plus one of three icons. The
 * Progress setter stores the value and then, in the same call, resizes the fill and swaps the
 * icons, so the view changes only through that setter.
 */
using UnityEngine;
using UnityEngine.UI;

public class EventMilestoneView : MonoBehaviour
{
    [SerializeField] private RectTransform progressBar;
    [SerializeField] private RectTransform progressFill;
    [SerializeField] private GameObject chest;
    [SerializeField] private GameObject checkmark;
    [SerializeField] private GameObject questionMark;
    [SerializeField] private Button button;
    public float progressPixelOffset;
    /// <summary>
    /// -1 means no progress is known; any negative input is stored as -1 and shows the question
    /// mark.
    /// </summary>
    private float progress = -1;
		
    public virtual float Progress {
        get { return progress; }
        set {
            if (value < 0) {
                progress = -1;
            } else {
                progress = Mathf.Clamp01(value); 
            }
            ProgressDidChange();
        }
    }

    public virtual Button.ButtonClickedEvent OnClick { get { return button.onClick; } }

    private void ProgressDidChange() {
        // Lerp clamps its factor, so -1 gives just the offset width; for example offset 10, bar
        // width 210 and progress 0.5 give a fill width of 110.
        var targetWidth = Mathf.Lerp(progressPixelOffset, progressBar.rect.width, progress);
        var fillHeight = progressFill.rect.height;
        progressFill.sizeDelta = new Vector2(targetWidth, fillHeight);

        chest.SetActive(progress >= 0 && progress < 1);
        checkmark.SetActive(progress >= 1);
        questionMark.SetActive(progress <= -1);
    }
}
