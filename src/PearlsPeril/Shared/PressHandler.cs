/*
 * Invokes OnPress as soon as a pointer goes down on this object, not on release; the serializable
 * event lets listeners be set in the Inspector.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace PearlsPeril.Shared {
    public class PressHandler : MonoBehaviour, IPointerDownHandler
    {
        [System.Serializable] public class ButtonPressEvent : UnityEvent {}

        public ButtonPressEvent OnPress = new ButtonPressEvent();

        public void OnPointerDown (PointerEventData eventData) {
            OnPress.Invoke();
        }
    }
}
