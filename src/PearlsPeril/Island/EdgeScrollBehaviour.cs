using UnityEngine;

namespace PearlsPeril.Island
{
	/// <summary>
	/// While enabled (during an item drag), moves the camera towards a screen edge the pointer is
	/// near, by one orthographic size per second, clamped to the island.
	/// </summary>
	[RequireComponent(typeof(Camera), typeof(PositionClamper))]
	public class EdgeScrollBehaviour : MonoBehaviour
	{
		/// <summary>
		/// Share of the screen, on each side, that counts as the edge.
		/// </summary>
		private const float EDGE = 0.1f;

		private void Awake()
		{
			// On only while an item is dragged.
			enabled = false;
		}

		private void Update()
		{
			var pointer = Input.mousePosition;
			var direction = new Vector3(EdgeDirection(pointer.x, Screen.width), EdgeDirection(pointer.y, Screen.height), 0f);
			if (direction == Vector3.zero)
			{
				return;
			}

			var speed = GetComponent<Camera>().orthographicSize;
			transform.position = GetComponent<PositionClamper>().Clamp(transform.position + direction * speed * Time.deltaTime);
		}

		private static float EdgeDirection(float position, float screenSize)
		{
			if (position < screenSize * EDGE)
			{
				return -1f;
			}
			return position > screenSize * (1f - EDGE) ? 1f : 0f;
		}
	}
}
