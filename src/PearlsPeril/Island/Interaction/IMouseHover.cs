/*
 * Extends Unity's pointer enter and exit and drag begin and end handlers with forced hover,
 * position updates, Reset and IDisposable.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PearlsPeril.Island.Interaction
{
	public interface IMouseHover : IPointerEnterHandler, IPointerExitHandler, IBeginDragHandler, IEndDragHandler, IDisposable
	{
		void ForceHover(IsoItem isoItem);

		void OnPositionUpdate(PointerEventData pointerEvent);

		void Reset();
	}
}
