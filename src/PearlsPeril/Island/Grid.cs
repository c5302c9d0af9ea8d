/*
 * Converts between the isometric grid, world space and the screen, and computes sprite sorting
 * orders from positions. GridToWorldPosition and WorldToGridPosition are inverses built on one
 * offset. The screen conversions go through Camera.main.
 */
using UnityEngine;
using PearlsPeril.GameState;
using Alsanor.UnityFramework;

namespace PearlsPeril.Island
{
	public class Grid : AService
	{
		/// <summary>
		/// This is 40 cells of 50 world units each, so 2000 units. The constructor adds it to
		/// worldOffset.y.
		/// </summary>
		public const float gridWorldSize = 40f * 50f;
		public const int gridLogicalSize = 40;
		public const float gridScale = 50f;

		Vector3 worldOffset = new Vector3 (1733f, 251f, 0f);

		public Grid ()
		{
			worldOffset.y += gridWorldSize;
		}
		
		public IntVector2 WorldToGridPosition (Vector3 worldPosition)
		{
			var v2D = (Vector2)worldPosition;
			int _x = (int)v2D.x, _y = (int)v2D.y;

			// This inverts GridToWorldPosition. With worldOffset at (1733, 2251), world point
			// (1783, 2226) gives fX = 100/100 = 1 and fY = 0/100 = 0. Both the input and the
			// result are truncated toward zero by the int casts.
			var fX = (2 * worldOffset.y + _x - 2 * _y - worldOffset.x) / (gridScale * 2);
			var fY = (2 * worldOffset.y - _x - 2 * _y + worldOffset.x) / (gridScale * 2);

			int gX = (int)(fX);
			int gY = (int)(fY);

			return new IntVector2 (gX, gY);
		}

		public IntVector2 ScreenToGridPosition (Vector3 screenPosition)
		{
			var grid = WorldToGridPosition (ScreenToWorldPosition ((Vector2)screenPosition));
			return grid;
		}

		public Vector3 GridToWorldPosition (float x, float y)
		{
			// Each +1 on x moves 50 units right and 25 units down, and each +1 on y moves 50 left
			// and 25 down. So grid (1, 0) maps to world (1783, 2226).
			Vector2 position = new Vector2 ();
			position.x = worldOffset.x + (x * gridScale - y * gridScale);
			position.y = worldOffset.y - (x * gridScale / 2f + y * gridScale / 2f);

			return position;
		}

		public virtual Vector2 GridToScreenPosition (float x, float y)
		{
			var worldPosition = GridToWorldPosition (x, y);
			return Camera.main.WorldToScreenPoint (worldPosition);
		}

		public virtual Vector3 ScreenToWorldPosition (Vector2 screenPosition)
		{
            // Without a main camera, this returns the origin, so ScreenToGridPosition then
            // converts world (0, 0).
            if (!Camera.main)
            {
                return Vector3.zero;
            }

			// A depth of minus the camera's z puts the point on the z = 0 plane when the camera
			// sits at negative z.
			return Camera.main.ScreenToWorldPoint (new Vector3 (screenPosition.x, screenPosition.y, -Camera.main.transform.position.z));
		}

		public int GetSortingOrderForPosition(Vector3 worldPosition)
		{
			// Lower positions on screen get higher orders, and x adds a small tiebreak. For
			// example, world (1783, 2226) gives -2226 + 17.83, which is cast to -2208.
			return (int)(-worldPosition.y + worldPosition.x / 100.0f);
		}

		public int GetSortingOrderForItem(IsoItem item)
		{
            // Uses the row at the item's far y edge (y + height), so sorting follows the front of
            // the item's footprint.
            var gridPosition = item.DisplayedGridPosition;
			var y = gridPosition.y + item.Config.height;
			var position = GridToWorldPosition(item.DisplayedGridPosition.x, y);

			return GetSortingOrderForPosition(position);
		}
	}
}
