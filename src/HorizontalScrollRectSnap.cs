/*
 * Snaps a horizontal ScrollRect so that one snappable SnapItem child ends up centred after the
 * user drags or scrolls. Init computes one anchored x for scrollablePanel per item from the first
 * item's width and the layout group's spacing and left padding. The drag and scroll-wheel handlers
 * stop any snap in progress and start TrySnapRoutine, which waits for the velocity to drop, picks
 * the nearest target and calls Snap. Snap moves either by its own lerp coroutine or through a
 * SnappableScrollRect added in Awake, and both report the item index through the two signals.
 * currentItemIndex is the shared state that SnapBy steps from.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Alsanor.Core.Utilities;
using Alsanor.Signals;

public class HorizontalScrollRectSnap : MonoBehaviour, IEndDragHandler, IBeginDragHandler, IScrollHandler
{
    public readonly PPSignal<int> SnapStartedSignal = new PPSignal<int>();
    public readonly PPSignal<int> SnapFinishedSignal = new PPSignal<int>();

    /// <summary>
    /// Will only be used as a speed when not using the lerping method.
    /// </summary>
    public float snapSpeed = 5f;
    /// <summary>
    /// Seconds of quiet after a scroll-wheel event before snapping starts; each new scroll event
    /// stops the pending wait and starts it again.
    /// </summary>
    public float scrollSnapDelay = 0.3f;
    /// <summary>
    /// Compared with velocity.sqrMagnitude, so the default 15000 corresponds to a speed of about
    /// 122.
    /// </summary>
    public float inertiaThreshold = 15000f;

    public RectTransform scrollablePanel;

    [HideInInspector]
    public ScrollRect scrollRect;

    /// <summary>
    /// When true, the CanvasGroup on this object stops being interactable and stops blocking
    /// raycasts while a snap runs.
    /// </summary>
    public bool blockInteractionOnSnap;

    private CanvasGroup canvasGroup;
    private SnappableScrollRect snappableScrollRect;

    /// <summary>
    /// Anchored x that centres the first item: minus half its width, shifted further by the
    /// layout's left padding.
    /// </summary>
    private float xCenterPosition;
    private List<RectTransform> snapRectTransforms;
    private float[] snapPositions;
    private bool isReversedOrder;

    private int ElementsCount => !snapRectTransforms.IsNullOrEmptyCollection() ? snapRectTransforms.Count : 0;

    private int currentItemIndex;
    private Coroutine trySnapRoutine;
    private Coroutine lerpSnapRoutine;
    private Coroutine scrollSnapDelayRoutine;

    [Tooltip("When set to true, a SnappableScrollRect with quad ease out is used for lerping. snapSpeed will then be interpreted as lerp duration.")]
    public bool useSnappableScrollRectForLerping;

    private void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();
        scrollRect = GetComponent<ScrollRect>();
        
        SetupSnappableScrollRect();

        scrollRect.scrollSensitivity = 40;
    }

    private void Start()
    {
        // Start re-runs Init with the stored order, which stays false unless Init was already
        // called with true.
        Init(isReversedOrder);
    }

    private void SetupSnappableScrollRect()
    {
        if (useSnappableScrollRectForLerping)
        {
            snappableScrollRect = gameObject.EnsureComponent<SnappableScrollRect>();
            // Each listener maps the moved RectTransform back to its position in
            // snapRectTransforms; IndexOf gives -1 for a transform that is not in the list.
            snappableScrollRect.ScrollStartedSignal.AddListener(rectTransform => SnapStartedSignal.Dispatch(snapRectTransforms.IndexOf(rectTransform)));
            snappableScrollRect.ScrollFinishedSignal.AddListener(rectTransform => SnapFinishedSignal.Dispatch(snapRectTransforms.IndexOf(rectTransform)));
        }
    }

    /// <summary>
    /// Calculates/aquires all snap positions. Right sorted list is 0->n, reversed sorted list is n->0.
    /// </summary>
    /// <param name="reverseSortingOrder">Set to true if the associated list is starting with the last element((array.size - 1) - n).</param>
    public void Init(bool reverseSortingOrder = false)
    {
        isReversedOrder = reverseSortingOrder;

        var snapItems = GetComponentsInChildren<SnapItem>();
        snapItems = snapItems.Where(e => e.isSnappable).ToArray();

        snapRectTransforms = snapItems.Select(UIExtensions.GetRectTransform).ToList();

        if (snapItems.Length >= 1)
        {
            // Only the first item's sizeDelta.x is used, so the computed positions match the
            // layout only when all items have equal width.
            var contentPanelRt = snapRectTransforms[0].GetComponent<RectTransform>();

            var snapElementWidth = contentPanelRt.sizeDelta.x;

            var layoutGroup = GetComponentInChildren<HorizontalLayoutGroup>();
            var totalWidth = snapElementWidth;
            xCenterPosition = -snapElementWidth / 2f;

            if (layoutGroup != null)
            {
                totalWidth += layoutGroup.spacing;
                xCenterPosition -= layoutGroup.padding.left;
            }

            snapPositions = new float[snapItems.Length];

            for (var i = 0; i < snapItems.Length; i++)
            {
                // Example: width 200, spacing 20, left padding 10 gives xCenterPosition -110 and a
                // step of 220, so the positions are -110, -330 and -550, or 110, 330 and 550 when
                // reversed.
                snapPositions[i] = xCenterPosition - totalWidth * i;

                if (reverseSortingOrder)
                    snapPositions[i] = -snapPositions[i];
            }
        }
    }

    public void SnapBy(int dir)
    {
        Snap(currentItemIndex + dir);
    }

    public void Snap(int targetItemIndex, bool lerp = true)
    {
        // The clamp stops SnapBy from stepping past either end; SnapBy(1) on the last item snaps
        // to that same item again.
        currentItemIndex = Mathf.Clamp(targetItemIndex, 0, ElementsCount - 1);

        // Stopping every routine first keeps two snaps from driving the panel at the same time.
        StopRunningRoutines();

        if (lerp)
        {
            if (useSnappableScrollRectForLerping)
            {
                // No coroutine starts on this path; the snap signals come from the listeners
                // registered in SetupSnappableScrollRect.
                snappableScrollRect.ScrollToCenterOf(snapRectTransforms[currentItemIndex], SnappableScrollRect.LerpCubicEaseOut, snapSpeed);
            }
            else
            {
                lerpSnapRoutine = StartCoroutine(SnapRoutine());
            }
        }
        else
        {
            SnapInstant(currentItemIndex);
        }
    }

    public void SnapInstant(int targetItemIndex)
    {
        currentItemIndex = Mathf.Clamp(targetItemIndex, 0, ElementsCount - 1);

        ActivateInteraction(false);

        SnapStartedSignal.Dispatch(currentItemIndex);

        if (useSnappableScrollRectForLerping)
        {
            snappableScrollRect.ScrollToCenterOf(snapRectTransforms[currentItemIndex], SnappableScrollRect.LerpCubicEaseOut, 0);
        }
        else
        {
            scrollablePanel.anchoredPosition = new Vector2(snapPositions[currentItemIndex], scrollablePanel.anchoredPosition.y);
        }

        SnapFinishedSignal.Dispatch(currentItemIndex);

        ActivateInteraction(true);
    }

    private IEnumerator SnapRoutine()
    {
        ActivateInteraction(false);

        SnapStartedSignal.Dispatch(currentItemIndex);

        var t = 0f;
        // The lerp always starts from the position captured here, so the movement is linear rather
        // than easing toward the target.
        var spPosition = scrollablePanel.anchoredPosition;

        while (t < 1f)
        {
            var xLerpedPos = Mathf.Lerp(spPosition.x, snapPositions[currentItemIndex], t);
            scrollablePanel.anchoredPosition = new Vector2(xLerpedPos, spPosition.y);
            // t rises by deltaTime*snapSpeed, so the default 5 finishes in about 0.2 seconds
            // whatever the distance.
            t += Time.deltaTime * snapSpeed;
            yield return null;
        }
        // Sets the exact target after the loop, because the last lerp step used a t below 1.
        scrollablePanel.anchoredPosition = new Vector2(snapPositions[currentItemIndex], spPosition.y);

        SnapFinishedSignal.Dispatch(currentItemIndex);

        ActivateInteraction(true);
    }

    public void ActivateInteraction(bool isActive)
    {
        if (!blockInteractionOnSnap)
        {
            return;
        }

        canvasGroup.interactable = isActive;
        canvasGroup.blocksRaycasts = isActive;
    }

    private void StopRunningRoutines()
    {
        if (lerpSnapRoutine != null)
        {
            StopCoroutine(lerpSnapRoutine);
            // Re-enables interaction because a stopped SnapRoutine never reaches its own
            // ActivateInteraction(true).
            ActivateInteraction(true);
        }

        if (useSnappableScrollRectForLerping)
        {
            snappableScrollRect.StopScrolling();
            ActivateInteraction(true);
        }

        if (trySnapRoutine != null)
            StopCoroutine(trySnapRoutine);

        if (scrollSnapDelayRoutine != null)
            StopCoroutine(scrollSnapDelayRoutine);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        StopRunningRoutines();

        // Inertia is switched back on for the drag; TrySnapRoutine turns it off before snapping so
        // that leftover momentum does not move the panel away from the target.
        scrollRect.inertia = true;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        StopRunningRoutines();

        trySnapRoutine = StartCoroutine(TrySnapRoutine());
    }

    public void OnScroll(PointerEventData eventData)
    {
        StopRunningRoutines();

        scrollSnapDelayRoutine = StartCoroutine(WaitAfterScrolling());
    }

    private IEnumerator WaitAfterScrolling()
    {
        yield return new WaitForSeconds(scrollSnapDelay);

        StopRunningRoutines();

        trySnapRoutine = StartCoroutine(TrySnapRoutine());
    }

    private IEnumerator TrySnapRoutine()
    {
        // Waits until the fling slows below inertiaThreshold and until Init has produced snap
        // positions.
        while (scrollRect.velocity.sqrMagnitude > inertiaThreshold || snapPositions == null)
            yield return null;

        scrollRect.inertia = false;

        var absCurrentPositionX = scrollablePanel.anchoredPosition.x;

        // The test below is strict, so ties keep the lower index. Example: x = -300 against -110,
        // -330 and -550 gives differences of 190, 30 and 250, so item 1 is chosen.
        float lastDiffToSnap = int.MaxValue;
        var targetItemIndex = 0;

        for (var i = 0; i < snapPositions.Length; i++)
        {
            var diffToSnap = Mathf.Abs(absCurrentPositionX - snapPositions[i]);

            if (diffToSnap < lastDiffToSnap)
            {
                targetItemIndex = i;
                lastDiffToSnap = diffToSnap;
            }
        }

        Snap(targetItemIndex);
    }
}
