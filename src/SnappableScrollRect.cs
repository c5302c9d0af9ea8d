using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.Signals;

/// <summary>
/// Provides APIs to smoothly scroll to a target element by adjusting the content position
/// of a UI.ScrollRect component.
/// The orientation of the ScrollRect (horizontal, vertical, or both) will be respected.
/// </summary>
[RequireComponent(typeof(ScrollRect))]
public class SnappableScrollRect : MonoBehaviour
{
    /// <summary>
    /// Dispatched with the target once a scroll coroutine begins, after velocity is cleared and
    /// before the first frame of movement.
    /// </summary>
    public readonly PPSignal<RectTransform> ScrollStartedSignal = new PPSignal<RectTransform>();
    /// <summary>
    /// Dispatched only when the coroutine reaches the end; a scroll stopped by StopScrolling or a
    /// new ScrollTo never fires it.
    /// </summary>
    public readonly PPSignal<RectTransform> ScrollFinishedSignal = new PPSignal<RectTransform>();

    private ScrollRect scrollRect;
    private RectTransform content;
    private RectTransform viewport;

    void Awake()
    {
        scrollRect = GetComponent<ScrollRect>();
        content = scrollRect.content;
        viewport = scrollRect.viewport;
    }

    /// <summary>
    /// Linearly interpolates between startPoint and endPoint.
    /// </summary>
    /// 
    /// <param name="startPoint">The beginning of interpolation.</param>
    /// 
    /// <param name="endPoint">The end of interpolation.</param>
    /// 
    /// <param name="currentDuration">The time that has passed since interpolation has started.</param>
    /// 
    /// <param name="duration">The absolute duration of interpolation.</param>
    /// 
    /// <returns>
    /// Value between startPoint and endPoint based on full duration and passed duration.
    /// </returns>
    public static float LinearLerp(float startPoint, float endPoint, float currentPoint, float currentDuration, float duration)
    {
        if (duration == 0)
            return endPoint;

        // Not clamped beyond what Mathf.Lerp does, so a currentDuration past duration still yields
        // endPoint.
        return Mathf.Lerp(startPoint, endPoint, currentDuration / duration);
    }

    /// <summary>
    /// Interpolates between startPoint and endPoint using easeOutCubic function.
    /// </summary>
    /// 
    /// <param name="startPoint">The beginning of interpolation.</param>
    /// 
    /// <param name="endPoint">The end of interpolation.</param>
    /// 
    /// <param name="currentDuration">The time that has passed since interpolation has started.</param>
    /// 
    /// <param name="duration">The absolute duration of interpolation.</param>
    /// 
    /// <returns>
    /// Value between startPoint and endPoint based on full duration and passed duration.
    /// </returns>
    public static float LerpCubicEaseOut(float startPoint, float endPoint, float currentPoint, float currentDuration, float duration)
    {
        if (duration == 0)
            return endPoint;

        // Normalise elapsed time to t in 0..1, then shift to t-1 so (t-1)^3+1 eases out: at t=0.5
        // the result is 0.875 of the way, at t=1 exactly endPoint.
        currentDuration /= duration;
        currentDuration--;

        return (endPoint - startPoint) * (currentDuration * currentDuration * currentDuration + 1) + startPoint;
    }

    /// <summary>
    /// The currentPoint argument is the last computed value; neither built-in function reads it,
    /// but custom functions may.
    /// </summary>
    public delegate float ScrollFunction(float startPoint, float endPoint, float currentPoint, float currentDuration, float duration);

    public void ScrollToCenterOf(RectTransform target, ScrollFunction scrollFunction, float duration)
    {
        ScrollTo(target, scrollFunction, duration, CalculateContentMovementCenter(target));
    }

    public void ScrollToStartOf(RectTransform target, ScrollFunction scrollFunction, float duration)
    {
        ScrollTo(target, scrollFunction, duration, CalculateContentMovementStart(target));
    }

    private void ScrollTo(RectTransform target, ScrollFunction scrollFunction, float duration, ContentMovementData movementData)
    {
        // Any running scroll is cancelled first so two coroutines never write
        // content.localPosition at once.
        StopScrolling();
        // When nothing can scroll, no coroutine starts and neither signal is dispatched.
        if (CanContentBeScrolled())
            StartCoroutine(LerpToCenterOfCoroutine(target, scrollFunction, duration, movementData));
    }

    /// <summary>
    /// Stops current scrolling (animation)
    /// </summary>
    public void StopScrolling()
    {
        StopAllCoroutines();
    }

    /// <summary>
    /// Indicate whether it is possible to scroll in any direction
    /// </summary>
    /// 
    /// <returns>
    /// True - if content can be scrolled
    /// False - otherwise
    /// </returns>
    private bool CanContentBeScrolled()
    {
        //We can always scroll if movement type is unrestricted
        if (scrollRect.movementType == ScrollRect.MovementType.Unrestricted)
            return true;

        // Content fits inside the viewport on a scrollable axis only if both its edges lie
        // strictly inside; that axis then blocks scrolling for the whole call.
        bool scrollAvaliable = true;

        Vector2 contentTopRight = TransformPoint(viewport, content, content.rect.max);
        Vector2 contentBottomLeft = TransformPoint(viewport, content, content.rect.min);

        if (scrollRect.horizontal)
        {
            if (contentTopRight.x < viewport.rect.max.x)
            {
                if (contentBottomLeft.x > viewport.rect.min.x)
                {
                    scrollAvaliable = false;
                }
            }
        }

        if (scrollRect.vertical)
        {
            if (contentTopRight.y < viewport.rect.max.y)
            {
                if (contentBottomLeft.y > viewport.rect.min.y)
                {
                    scrollAvaliable = false;
                }
            }
        }

        // With neither axis enabled there is nothing to animate.
        if (!scrollRect.horizontal && !scrollRect.vertical)
            scrollAvaliable = false;

        return scrollAvaliable;
    }

    private IEnumerator LerpToCenterOfCoroutine(RectTransform target, ScrollFunction scrollFunction, float duration, ContentMovementData contentMovement)
    {
        float currentX = 0;
        float currentY = 0;
        float currentDuration = 0;

        // Zeroing inertia stops the ScrollRect's own movement from fighting the animation.
        scrollRect.velocity = Vector2.zero;
        ScrollStartedSignal.Dispatch(target);

        if (duration > 0)
        {
            while (currentDuration < duration)
            {
                currentX = scrollFunction(contentMovement.ContentStartLocalPosition.x, contentMovement.ContentTargetLocalPosition.x, currentX, currentDuration, duration);
                currentY = scrollFunction(contentMovement.ContentStartLocalPosition.y, contentMovement.ContentTargetLocalPosition.y, currentY, currentDuration, duration);

                // Time advances after sampling, so the first frame uses t=0 and the last sampled
                // frame is below duration; the final snap below covers the remainder.
                currentDuration += Time.deltaTime;

                content.localPosition = new Vector2(currentX, currentY);

                yield return null;
            }
        }

        // Always lands exactly on the target, also when duration is zero or negative and the loop
        // is skipped.
        content.localPosition = contentMovement.ContentTargetLocalPosition;
        ScrollFinishedSignal.Dispatch(target);
    }

    /// <summary>
    /// Caclulates distance needed to move to align element in the center of viewport
    /// </summary>
    /// 
    /// <param name="element">Transform of UI element to which we want to move</param>
    /// 
    /// <returns>
    /// Returns distance by which content can and should be moved
    /// </returns>
    private ContentMovementData CalculateContentMovementCenter(RectTransform element)
    {
        //Transform center of viewport to point in local content space
        Vector2 viewPortCenter = TransformPoint(content, viewport, viewport.rect.center);

        Vector2 elementCenter = TransformPoint(content, element, element.rect.center);

        return GetContentMovementFromPoints(viewPortCenter, elementCenter);
    }

    private ContentMovementData CalculateContentMovementStart(RectTransform element)
    {
        // The viewport's min corner is brought into content space here, so both points share the
        // same local coordinates before the delta is taken.
        var viewportCenter = TransformPoint(content, viewport, new Vector2(viewport.rect.xMin, viewport.rect.yMin));

        Vector2 elementCenter = TransformPoint(content, element, new Vector2(element.rect.xMin, element.rect.yMin));

        return GetContentMovementFromPoints(viewportCenter, elementCenter);
    }

    private ContentMovementData GetContentMovementFromPoints(Vector2 targetPositionInContentSpace, Vector2 elementCenterInContentSpace)
    {
        //Distance bewteen two points
        Vector2 contentMovementDelta = targetPositionInContentSpace - elementCenterInContentSpace;

        //Do not allow to move more that content rect boundaries (does not apply if movement type is unrestricted)
        if (scrollRect.movementType != ScrollRect.MovementType.Unrestricted)
            contentMovementDelta = RestrictContentMovementToViewport(contentMovementDelta);

        // if content movement is allowed in only one direction we should not apply changes to the other axis
        float newX = scrollRect.horizontal ? content.localPosition.x + contentMovementDelta.x : content.localPosition.x;
        // A locked axis keeps its current position so the animation never drags it.
        float newY = scrollRect.vertical ? content.localPosition.y + contentMovementDelta.y : content.localPosition.y;

        Vector2 movementTargetPosition = new Vector2(newX, newY);
        return new ContentMovementData()
        {
            ContentStartLocalPosition = content.localPosition,
            ContentTargetLocalPosition = movementTargetPosition
        };
    }

    private struct ContentMovementData
    {
        public Vector2 ContentStartLocalPosition;
        public Vector2 ContentTargetLocalPosition;
    }


    /// <summary>
    /// Restrict movement delta so viewport boundaries will not be crossed
    /// </summary>
    /// 
    /// <param name="movementDelta">Delta in local scroll view space</param>
    /// 
    /// <returns>
    /// Delta in local space that should not lead to crossing cotent rect boundaries inside the viewport.
    /// </returns>
    private Vector2 RestrictContentMovementToViewport(Vector2 movementDelta)
    {
        //Get both content edges after transform
        var resultingContentMax = content.rect.max + movementDelta;
        // Adding the delta to the rect corners simulates where the content edges would end up
        // after the move.
        var resultingContentMin = content.rect.min + movementDelta;

        //All points are in local scroll view space!
        //Bring them to viewport space
        Vector2 contentTopRight = TransformPoint(viewport, content, resultingContentMax);
        Vector2 contentBottomLeft = TransformPoint(viewport, content, resultingContentMin);

        // Adjust (if necessary) delta so that it will not cross viewport boundaries (both top and bottom)
        Vector2 moveFix = Vector2.zero;

        if (scrollRect.horizontal)
        {
            // If the far edge would fall short of the viewport edge, push back by the gap; the
            // near edge is checked only otherwise, so content smaller than the viewport is aligned
            // to the max edge.
            if (contentTopRight.x < viewport.rect.max.x)
            {
                moveFix.x = viewport.rect.max.x - contentTopRight.x;
            }
            else if (contentBottomLeft.x > viewport.rect.min.x)
            {
                moveFix.x = viewport.rect.min.x - contentBottomLeft.x;
            }
        }

        if (scrollRect.vertical)
        {
            if (contentTopRight.y < viewport.rect.max.y)
            {
                moveFix.y = viewport.rect.max.y - contentTopRight.y;
            }
            else if (contentBottomLeft.y > viewport.rect.min.y)
            {
                moveFix.y = viewport.rect.min.y - contentBottomLeft.y;
            }
        }

        //Bring fix into local scroll view space
        Vector2 movementFixInContentSpace = TransformDirection(content, viewport, moveFix);

        //Apply fix
        movementDelta += movementFixInContentSpace;

        return movementDelta;
    }

    private Vector2 TransformPoint(RectTransform targetSpace, RectTransform currentSpace, Vector2 point)
    {
        // Goes through world space to map a point from currentSpace's local coordinates into
        // targetSpace's.
        return targetSpace.InverseTransformPoint(currentSpace.TransformPoint(point));
    }

    private Vector2 TransformDirection(RectTransform targetSpace, RectTransform currentSpace, Vector2 direction)
    {
        return targetSpace.InverseTransformDirection(currentSpace.TransformDirection(direction));
    }
}
