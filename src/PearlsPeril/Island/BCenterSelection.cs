/*
 * Glides this object to the world position of a selected item's displayed grid cell, but only for
 * selections on the home island. The target keeps the current z and is clamped by the attached
 * PositionClamper when the routine is created, and MoveRoutine then steps toward it each frame
 * after waiting one frame.
 */
using System.Collections;
using PearlsPeril.Shared;
using UnityEngine;

namespace PearlsPeril.Island
{
	public class BCenterSelection : ContextBehaviour
	{
		public bool isHomeIsland;
		public float speed = 100;

		public void HandleItemSelected(bool state, IsoItem item)
		{
			StopAllCoroutines();
			if (!state || !isHomeIsland)
			{
				return;
			}

			StartCoroutine(CenterOnItemRoutine(item));
		}

		public IEnumerator CenterOnItemRoutine(IsoItem item)
		{
			return CenterOnDisplayedGridPositionRoutine(item.DisplayedGridPosition.x,
				item.DisplayedGridPosition.y);
		}

		public IEnumerator CenterOnDisplayedGridPositionRoutine(int x, int y)
		{
			GridService grid = Context.Get<GridService>();
			Vector3 target = grid.GridToWorldPosition(x, y);
			target.z = transform.position.z;
			PositionClamper posClamper = GetComponent<PositionClamper>();
			target = posClamper.Clamp(target);
			return MoveRoutine(target);
		}

		private IEnumerator MoveRoutine(Vector3 targetPosition)
		{
			yield return null;
			while (transform.position != targetPosition)
			{
				Vector3 toTarget = targetPosition - transform.position;
				Vector3 vec = toTarget.normalized * speed * Time.deltaTime;
				// A step at least as long as the remaining distance snaps onto the target, so the
				// move never overshoots.
				if (vec.magnitude >= toTarget.magnitude)
				{
					transform.position = targetPosition;
				}
				else
				{
					transform.Translate(vec);
				}

				yield return 0;
			}
		}
	}
}
