/*
 * Shifts a transform's world x and y, leaving z unchanged.
 */
using UnityEngine;

namespace PearlsPeril.Shared
{
	public static class TransformExtensions
	{
		public static void Move(this Transform transform, Vector2 offset)
		{
			transform.position += (Vector3)offset;
		}
	}
}
