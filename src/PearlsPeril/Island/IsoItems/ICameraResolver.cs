/*
 * Contract exposing a Unity Camera, a position clamp and an edge-scroll toggle.
 */
using UnityEngine;

namespace PearlsPeril.Island.IsoItems
{
	public interface ICameraResolver
	{
		Camera Camera { get; }

		Vector3 ClampPosition(Vector3 position);

		void ToggleEdgeScroll(bool enable);
	}
}
