/*
 * Flips between two panels like a card: it squashes the visible panel to zero width, then expands
 * the other panel from zero. Either panel's button calls Flipp, which picks the direction from
 * whether the primary panel is active in the hierarchy. The coroutine then dispatches
 * SignalStartFlip, SignalHalfFlipped at the swap and SignalFlipped when the flip finishes.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.Signals;

public class ItemFlipper : MonoBehaviour
{
    public RectTransform primaryPanel;
    public Button primaryFlippBtn;

    public RectTransform secondaryPanel;
    public Button secondaryFlippBtn;

    PPSignal<ItemFlipper> signalFlipped = new PPSignal<ItemFlipper>();

    PPSignal<ItemFlipper> signalStartFlip = new PPSignal<ItemFlipper>();
    PPSignal<ItemFlipper> signalHalfFlipped = new PPSignal<ItemFlipper>();

    public PPSignal<ItemFlipper> SignalFlipped
    {
        get { return signalFlipped; }
    }

    public PPSignal<ItemFlipper> SignalStartFlip
    {
        get { return signalStartFlip; }
    }

    public PPSignal<ItemFlipper> SignalHalfFlipped
    {
        get { return signalHalfFlipped; }
    }

    void Start()
    {
        primaryPanel.gameObject.SetActive(true);
        primaryFlippBtn.onClick.AddListener(Flipp);
        secondaryFlippBtn.onClick.AddListener(Flipp);
    }

    public void Flipp()
    {
        var current   = primaryPanel;
        var candidate = secondaryPanel;

        // activeInHierarchy is also false when a parent is inactive, and then the flip runs from
        // the secondary panel to the primary one.
        if (!DisplayingPrimaryPanel())
        {
            current   = secondaryPanel;
            candidate = primaryPanel;
        }

        StartCoroutine(FlippLerpRoutine(current, candidate));
    }

    public bool DisplayingPrimaryPanel()
    {
        return primaryPanel.gameObject.activeInHierarchy;
    }

    private IEnumerator FlippLerpRoutine(RectTransform from, RectTransform to)
    {
        signalStartFlip.Dispatch(this);

        var t = 0f;
        var currentScale = from.localScale;

        while (t < 1f)
        {
            var xLerpedScale = Mathf.Lerp(currentScale.x, 0, t);
            from.localScale = new Vector3(xLerpedScale, 1f, 1f);
            // t rises by deltaTime*5, so each half takes about 0.2 seconds; the Y and Z scales are
            // forced to 1 throughout.
            t += Time.deltaTime * 5f;
            yield return null;
        }

        from.localScale = new Vector3(0f, 1f, 1f);

        from.gameObject.SetActive(false);

        t = 0;

        to.gameObject.SetActive(true);
        to.localScale = new Vector3(0f, 1f, 1f);
        // currentScale now holds the collapsed scale of from, so the second half lerps x from 0 up
        // to 1.
        currentScale = from.localScale;

        signalHalfFlipped.Dispatch(this);

        while (t < 1f)
        {
            var xLerpedScale = Mathf.Lerp(currentScale.x, 1f, t);
            to.localScale = new Vector3(xLerpedScale, 1f, 1f);
            t += Time.deltaTime * 5f;
            yield return null;

        }

        to.localScale = new Vector3(1f, 1f, 1f);

        signalFlipped.Dispatch(this);
    }
}
