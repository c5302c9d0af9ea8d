/*
 * Relays Unity's drag callbacks as three events, each raised only while interactable is true.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class SwipeTrigger : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler
{
	/// <summary>
	/// Empty delegates let the events be raised without null checks when nobody subscribes.
	/// </summary>
	public event System.Action<PointerEventData> onSwipe = delegate {};
	public event System.Action<PointerEventData> onSwipeBegin = delegate {};
	public event System.Action<PointerEventData> onSwipeEnd = delegate {};

	/// <summary>
	/// Hidden from the Inspector; set from code to mute all three events.
	/// </summary>
	[HideInInspector]
	public bool interactable = true;

    void Start()
    {

    }

	#region IDragHandler implementation
	public void OnDrag (PointerEventData eventData)
	{
		if (interactable)
			onSwipe (eventData);
	}
	#endregion

	#region IBeginDragHandler implementation
	public void OnBeginDrag (PointerEventData eventData)
	{
		if (interactable)
			onSwipeBegin (eventData);
	}
	#endregion

	#region IEndDragHandler implementation
	public void OnEndDrag (PointerEventData eventData)
	{
		if (interactable)
			onSwipeEnd (eventData);
	}
	#endregion
}
