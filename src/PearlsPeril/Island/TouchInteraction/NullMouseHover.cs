using PearlsPeril.Island.Interaction;
using UnityEngine.EventSystems;

namespace PearlsPeril.Island.TouchInteraction
{
	/// <summary>
	/// Hover for touch screens, where there is no pointer to hover with: every call is ignored.
	/// </summary>
	public class NullMouseHover : IMouseHover
	{
		public void OnPointerEnter(PointerEventData eventData)
		{
		}

		public void OnPointerExit(PointerEventData eventData)
		{
		}

		public void OnBeginDrag(PointerEventData eventData)
		{
		}

		public void OnEndDrag(PointerEventData eventData)
		{
		}

		public void ForceHover(IsoItem isoItem)
		{
		}

		public void OnPositionUpdate(PointerEventData pointerEvent)
		{
		}

		public void Reset()
		{
		}

		public void Dispose()
		{
		}
	}
}
