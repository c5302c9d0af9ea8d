using UnityEngine;
using UnityEngine.EventSystems;

namespace PearlsPeril.EventSystems
{
	/// <summary>
	/// The game's input module. While an object holds the first touch (e.g. an item being
	/// dragged), only the pointer that drags that object is dragged; other touches are ignored
	/// until the lock is released.
	/// </summary>
	public class MultiTouchInputModule : StandaloneInputModule
	{
		private GameObject firstTouchHolder;

		public void ToggleFirstTouch(bool locked, GameObject holder)
		{
			firstTouchHolder = locked ? holder : null;
		}

		protected override void ProcessDrag(PointerEventData pointerEvent)
		{
			if (firstTouchHolder != null && pointerEvent.pointerDrag != firstTouchHolder)
			{
				return;
			}
			base.ProcessDrag(pointerEvent);
		}
	}
}
