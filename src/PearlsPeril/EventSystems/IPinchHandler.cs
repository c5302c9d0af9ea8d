/*
 * Declares an event system handler that receives pinch gestures as PinchEventData.
 */
namespace PearlsPeril.EventSystems {

    using UnityEngine;
    using UnityEngine.EventSystems;

    public interface IPinchHandler : IEventSystemHandler {
        void OnPinch(PinchEventData data);
    }
}
