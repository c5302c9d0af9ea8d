/*
 * Converts between integer grid cells, world coordinates and screen points for an isometric
 * layout, and derives sprite sorting orders from world positions. One grid step moves 50 world
 * units sideways and 25 vertically. Screen conversions go through the injected camera resolver.
 */
using PearlsPeril.Island.IsoItems;
using UnityEngine;
using Alsanor.MinMVC;

namespace PearlsPeril.Island
{
	public class GridService : IGridService
	{
		[Inject]
		public ICameraResolver cameraResolver;

		private const float GRID_WORLD_SIZE = 2000f;
		public const int GRID_LOGICAL_SIZE = 40;
		public const float GRID_SCALE = 50.0f;

		private readonly Vector3 worldOffset = new Vector3(1733f, 251f, 0f);

		public GridService()
		{
			// Every conversion then uses the offset (1733, 2251, 0).
			worldOffset.y += GRID_WORLD_SIZE;
		}

		public IntVector2 WorldToGridPosition(Vector3 worldPosition)
		{
			var x = (int)worldPosition.x;
			var y = (int)worldPosition.y;
			// Inverts GridToWorldPosition after truncating the input to whole units: world (1783,
			// 2226) gives w = 1 and h = 0.
			var w = (2.0f * worldOffset.y + x - 2 * y - worldOffset.x) / 100.0f;
			var h = (2.0f * worldOffset.y - x - 2 * y + worldOffset.x) / 100.0f;

			return new IntVector2(w, h);
		}

		public IntVector2 ScreenToGridPosition(Vector3 screenPosition)
		{
			return WorldToGridPosition(ScreenToWorldPosition(screenPosition));
		}

		public Vector3 GridToWorldPosition(float gridX, float gridY)
		{
			var position = new Vector2();
			// Each grid x step moves the world point +50, -25 and each grid y step moves it -50,
			// -25, so grid (1, 0) lands at (1783, 2226).
			position.x = worldOffset.x + (gridX * GRID_SCALE - gridY * GRID_SCALE);
			position.y = worldOffset.y - (gridX * GRID_SCALE / 2f + gridY * GRID_SCALE / 2f);
			return position;
		}

		public Vector2 GridToScreenPosition(float gridX, float gridY)
		{
			var worldPosition = GridToWorldPosition(gridX, gridY);
			var camera = cameraResolver.Camera;
			return camera.WorldToScreenPoint(worldPosition);
		}

		public Vector3 ScreenToWorldPosition(Vector2 screenPosition)
		{
			var camera = cameraResolver.Camera;

			if (camera)
			{
				// A depth of minus the camera's z reaches the plane z = 0 when the camera sits on
				// the negative z side looking along +z.
				return camera.ScreenToWorldPoint(new Vector3(screenPosition.x, screenPosition.y, -camera.transform.position.z));
			}
			else
			{
				return Vector3.zero;
			}
		}

		public int GetSortingOrderForPosition(Vector3 worldPosition)
		{
			// Lower positions, and further right ones, get higher values: world (1783, 2226) gives
			// -2208 after truncation toward zero.
			return (int)(-worldPosition.y + worldPosition.x / 100f);
		}

		public int GetSortingOrderForIsoItem(IsoItem isoItem)
		{
			// Uses grid y + height, the footprint edge with the lower world y, so the item sorts
			// by that edge rather than by its origin cell.
			var latestY = isoItem.DisplayedGridPosition.y + isoItem.Config.height;
			var worldPos = GridToWorldPosition(isoItem.DisplayedGridPosition.x, latestY);
			return GetSortingOrderForPosition(worldPos);
		}
	}
}
