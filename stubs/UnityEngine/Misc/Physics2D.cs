// Stand-in for the Unity engine: 2D colliders and the queries the game makes. Colliders are shapes in the
// plane of their transform; a query hits the enabled colliders placed on active objects (none unless placed).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Collider2D : Behaviour
	{
		public Vector2 offset { get; set; }

		internal virtual Vector2[] LocalShape() { return new[] { offset }; }

		Vector2[] WorldShape() { return LocalShape().Select(p => (Vector2)transform.TransformPoint(p)).ToArray(); }

		public Bounds bounds
		{
			get
			{
				Vector2[] shape = WorldShape();
				float z = transform.position.z;
				var b = new Bounds(new Vector3(shape[0].x, shape[0].y, z), Vector3.zero);
				foreach (Vector2 p in shape)
					b.Encapsulate(new Vector3(p.x, p.y, z));
				return b;
			}
		}

		// 0 inside the shape, else how far the point is from its outline.
		internal float Distance(Vector2 point)
		{
			Vector2[] shape = WorldShape();
			bool inside = false;
			float best = float.MaxValue;
			for (int i = 0, j = shape.Length - 1; i < shape.Length; j = i++)
			{
				Vector2 a = shape[i], b = shape[j];
				if ((a.y > point.y) != (b.y > point.y) && point.x < (b.x - a.x) * (point.y - a.y) / (b.y - a.y) + a.x)
					inside = !inside;
				Vector2 ab = b - a;
				float t = ab.sqrMagnitude == 0f ? 0f : Mathf.Clamp01(((point.x - a.x) * ab.x + (point.y - a.y) * ab.y) / ab.sqrMagnitude);
				best = Math.Min(best, Vector2.Distance(point, a + ab * t));
			}
			return inside && shape.Length > 2 ? 0f : best;
		}
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size { get; set; } = Vector2.one;

		internal override Vector2[] LocalShape()
		{
			Vector2 half = size * 0.5f;
			return new[] { offset - half, offset + new Vector2(half.x, -half.y), offset + half, offset + new Vector2(-half.x, half.y) };
		}
	}

	public class PolygonCollider2D : Collider2D
	{
		public Vector2[] points { get; set; } = { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) };

		internal override Vector2[] LocalShape() { return points.Select(p => p + offset).ToArray(); }
	}

	public struct RaycastHit2D
	{
		public Collider2D collider { get; internal set; }

		public Vector2 point { get; internal set; }
	}

	public static class Physics2D
	{
		const int IgnoreRaycastLayer = 2;

		static IEnumerable<Collider2D> Colliders()
		{
			return Object.FindObjectsOfType<Collider2D>().Where(c => c.enabled && c.gameObject.layer != IgnoreRaycastLayer);
		}

		// The nearest collider whose shape the ray crosses, in the plane of that collider.
		public static RaycastHit2D GetRayIntersection(Ray ray)
		{
			var nearest = new RaycastHit2D();
			float nearestDistance = float.MaxValue;
			foreach (Collider2D collider in Colliders())
			{
				if (ray.direction.z == 0f)
					break;
				float distance = (collider.transform.position.z - ray.origin.z) / ray.direction.z;
				Vector3 point = ray.origin + ray.direction * distance;
				if (distance >= 0f && distance < nearestDistance && collider.Distance(point) <= 0f)
				{
					nearestDistance = distance;
					nearest = new RaycastHit2D { collider = collider, point = point };
				}
			}
			return nearest;
		}

		// The game casts with no direction, so the circle is tested where it stands.
		public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction)
		{
			return Colliders().Where(c => c.Distance(origin) <= radius).Select(c => new RaycastHit2D { collider = c, point = origin }).ToArray();
		}
	}
}
