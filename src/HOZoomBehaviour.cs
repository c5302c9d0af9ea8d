using System;
using PearlsPeril.EventSystems;
using UnityEngine;
using UnityEngine.EventSystems;
using Alsanor.Common;

/// <summary>
/// Orthographic camera zoom and pan that keeps the view inside the area visible at the size
/// captured by Setup.
/// </summary>
public class HOZoomBehaviour : MonoBehaviour, IScrollHandler, IPinchHandler, IDragHandler, IEndDragHandler {

    public Camera targetCamera;

    public Vector2 orthographicSizeLimit = new Vector2(5, 20);

    public float zoomSpeedScroll = 1;
    public float zoomSpeedPinch = 1;

    private Vector3 cameraStartPosition;
    private float maxOrthographicSize;

    public bool isLocked;

    public event Action OnZoomChanged = () => { };

    /// <summary>
    /// 1 at full view and greater than 1 when zoomed in.
    /// </summary>
    public float ZoomFactor => maxOrthographicSize / targetCamera.orthographicSize;

    /// <summary>
    /// Must be called while the camera shows the full scene; that size becomes the zoom-out cap and
    /// the pan bounds are centred on that position.
    /// </summary>
    public void Setup()
    {
        maxOrthographicSize = targetCamera.orthographicSize;
        cameraStartPosition = targetCamera.transform.position;
    }

    public void OnScroll(PointerEventData eventData)
    {
        if (isLocked)
        {
            return;
        }
            
        // Maps the pointer to -1..1 around the screen centre, so zooming toward the pointer scales
        // with its distance from the centre.
        Vector3 screenPositionInUnits = targetCamera.ScreenToViewportPoint(new Vector3(eventData.position.x, eventData.position.y, 0f));
        //offset from image--0;1 become -0.5.0.5
        screenPositionInUnits -= (Vector3.one * .5f);
        //center around screen--needed for maths.
        screenPositionInUnits *= 2;

        //scrolldelta:
        //Positive for wheel up
        //Negative for wheel down.
        DoZooming(eventData.scrollDelta.y * zoomSpeedScroll, screenPositionInUnits);
    }

    public void OnPinch(PinchEventData eventData)
    {
        if (isLocked)
        {
            return;
        }

        Vector3 screenPositionInUnits = targetCamera.ScreenToViewportPoint(new Vector3(eventData.position.x, eventData.position.y, 0f));
        //offset from image--0;1 become -0.5.0.5
        screenPositionInUnits -= (Vector3.one * .5f);
        //center around screen--needed for maths.
        screenPositionInUnits *= 2;

        DoZooming(eventData.pinchDelta * zoomSpeedPinch, screenPositionInUnits);
    }


    public void OnDrag(PointerEventData eventData)
    {
        if (isLocked)
        {
            return;
        }

        // High framerate is kept on while dragging and released on end of drag or ZoomOut.
        Framerate.ActivateModifier(Framerate.Setting.High, this.GetInstanceID());
        // Both points are converted to world space so the camera follows the finger exactly at any
        // zoom level.
        Vector3 position = targetCamera.ScreenToWorldPoint(new Vector3(eventData.position.x, eventData.position.y, 0f));
        Vector3 lastPosition = targetCamera.ScreenToWorldPoint(new Vector3(eventData.position.x - eventData.delta.x, eventData.position.y - eventData.delta.y, 0f));
        Vector3 pointerDelta = position - lastPosition;

        Vector3 targetPosition = targetCamera.transform.position;
        targetPosition -= pointerDelta;

        targetCamera.transform.position = ClampTargetPosition(targetPosition);


        OnZoomChanged();
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        Framerate.DeactivateModifier(this.GetInstanceID());
    }

    private void DoZooming(float delta, Vector3 origin)
    {
        //we look at how big we want the camera orthographic size to be
        //we limit it to not be bigger as our original size
        float newOrthographicSize = Mathf.Min(targetCamera.orthographicSize - delta, maxOrthographicSize);
        Vector3 oldTargetPosition = targetCamera.transform.position;
        float oldOrthographicSize = targetCamera.orthographicSize;
        //assign the new orthographic size.
        targetCamera.orthographicSize = Mathf.Clamp(newOrthographicSize, orthographicSizeLimit.x, orthographicSizeLimit.y);

        Vector3 targetDeltaPosition = origin;
        targetDeltaPosition.z = 0;
        //move towards the zoom origin by the change of the orthographic size.
        targetDeltaPosition.x *= (-1f * targetCamera.aspect * (targetCamera.orthographicSize - oldOrthographicSize));
        targetDeltaPosition.y *= (-1f * (targetCamera.orthographicSize - oldOrthographicSize));

        Vector3 targetPosition = oldTargetPosition + targetDeltaPosition;

        //clamp the target position to keep it within the boundaries of the background.
        targetCamera.transform.position = ClampTargetPosition(targetPosition);

        OnZoomChanged();
    }

    private Vector3 ClampTargetPosition(Vector3 targetPosition)
    {
        // At full size the offset is zero, so the camera cannot pan; each unit zoomed in allows
        // one unit of vertical pan and aspect units of horizontal pan.
        float offsetFromDefaultOrthogonalSize = maxOrthographicSize - targetCamera.orthographicSize;
        float maxOffsetX = offsetFromDefaultOrthogonalSize * targetCamera.aspect;
        float maxOffsetY = offsetFromDefaultOrthogonalSize;

        targetPosition.x = Mathf.Clamp(targetPosition.x, cameraStartPosition.x - maxOffsetX, cameraStartPosition.x + maxOffsetX);
        targetPosition.y = Mathf.Clamp(targetPosition.y, cameraStartPosition.y - maxOffsetY, cameraStartPosition.y + maxOffsetY);
        targetPosition.z = cameraStartPosition.z;

        return targetPosition;
    }

    public void ZoomOut()
    {
        Framerate.DeactivateModifier(this.GetInstanceID());

        // This restores the size captured by Setup, which is also the zoom-out cap and the basis
        // of the pan bounds.
        targetCamera.orthographicSize = maxOrthographicSize;
        targetCamera.transform.position = cameraStartPosition;

        OnZoomChanged();
    }
}
