using UnityEngine;
using UnityEngine.EventSystems;

namespace PearlsPeril.EventSystems
{
	/// <summary>
	/// Keeps the game's main event system the current one, so an event system that a loaded
	/// scene brings along never takes over the input.
	/// </summary>
	[RequireComponent(typeof(EventSystem))]
	public class EventSystemController : MonoBehaviour
	{
		private EventSystem eventSystem;

		private void Awake()
		{
			eventSystem = GetComponent<EventSystem>();
		}

		private void Update()
		{
			if (EventSystem.current != eventSystem)
			{
				EventSystem.current = eventSystem;
			}
		}
	}
}
