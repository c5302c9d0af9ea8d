/*
 * Event-system handler interface: implementers receive pinch data through OnPinch.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems
{
	public interface IPinchHandler : IEventSystemHandler
	{
		void OnPinch(PinchEventData data);
	}
}
