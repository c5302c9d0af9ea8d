/*
 * Event-system handler interface: implementers receive rotation data through OnRotate.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems
{
	public interface IRotateHandler : IEventSystemHandler
	{
		void OnRotate(RotateEventData data);
	}
}
