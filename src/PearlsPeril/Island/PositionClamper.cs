using PearlsPeril.Shared;
using UnityEngine;

namespace PearlsPeril.Island
{
	/// <summary>
	/// Keeps the camera over the island: positions are clamped to the box around the grid's
	/// corners in world space, z is kept.
	/// </summary>
	public class PositionClamper : ContextBehaviour
	{
		public Vector3 Clamp(Vector3 position)
		{
			var grid = Context.Get<IGridService>();
			var size = GridService.GRID_LOGICAL_SIZE;
			var top = grid.GridToWorldPosition(0, 0);
			var right = grid.GridToWorldPosition(size, 0);
			var left = grid.GridToWorldPosition(0, size);
			var bottom = grid.GridToWorldPosition(size, size);

			position.x = Mathf.Clamp(position.x, left.x, right.x);
			position.y = Mathf.Clamp(position.y, bottom.y, top.y);
			return position;
		}
	}
}
