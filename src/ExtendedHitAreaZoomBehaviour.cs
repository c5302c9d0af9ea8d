/*
 * Forwards scroll and pinch events received on this object's area to the ZoomBehaviour under the
 * island scene root. This lets zooming also work over this extra hit area.
 */
using PearlsPeril.EventSystems;
using PearlsPeril.Island;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.EventSystems;

public class ExtendedHitAreaZoomBehaviour : MonoBehaviour, IScrollHandler, IPinchHandler
{
    private ZoomBehaviour zoomBehaviour;

    private void Start()
    {
        // Resolved once in Start. The reference is not looked up again if that root is later
        // replaced.
        zoomBehaviour = PPAdapters.SceneManager.Get<IslandIsoRoot>().GetComponentInChildren<ZoomBehaviour>();
    }

    public void OnScroll(PointerEventData eventData)
    {
        zoomBehaviour.OnScroll(eventData);
    }

    public void OnPinch(PinchEventData data)
    {
        zoomBehaviour.OnPinch(data);
    }
}
