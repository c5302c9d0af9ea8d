/*
 * Declares an event system handler that receives rotate gestures as RotateEventData.
 */
namespace PearlsPeril.EventSystems {

    using UnityEngine;
    using UnityEngine.EventSystems;

    public interface IRotateHandler : IEventSystemHandler {
        void OnRotate(RotateEventData data);
    }
}
