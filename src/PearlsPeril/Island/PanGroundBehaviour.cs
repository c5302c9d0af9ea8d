/*
 * Pans the target transform opposite to the pointer's drag, measured in world units, and lets it
 * glide after release with a velocity that shrinks by 15% each frame. Panning is ignored while an
 * iso item is being dragged. A high framerate modifier keyed by this instance is turned on when a
 * drag begins and turned off when the glide ends or CancelCoroutine stops a glide.
 */
using System.Collections;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.EventSystems;
using Alsanor.Common;

namespace PearlsPeril.Island
{
	public class PanGroundBehaviour : ContextBehaviour, IDragHandler, IEndDragHandler, IBeginDragHandler
	{
		public Transform target;
		private const float friction = 0.15f;
		private const float epsilon = 0.001f;
		private Vector2 velocity;
		private Coroutine dampenCoroutine;

		public void OnDrag(PointerEventData eventData)
		{
			if (Context.Get<IIslandInteractionDelegator>().IsDraggingIsoItem)
			{
				return;
			}

			velocity = GetVelocity(eventData);
			target.Translate(-(Vector3)velocity);
		}

		/// <summary>
		/// Converts the pointer's current and previous screen positions to world space and returns
		/// their difference, so the pan distance follows world scale rather than pixels.
		/// </summary>
		private Vector3 GetVelocity(PointerEventData eventData)
		{
			GridService grid = Context.Get<GridService>();
			Vector3 current = grid.ScreenToWorldPosition(eventData.position);
			Vector3 previous =
				grid.ScreenToWorldPosition(new Vector2(eventData.position.x - eventData.delta.x,
					eventData.position.y - eventData.delta.y));
			var res = new Vector2(current.x - previous.x, current.y - previous.y);
			return res;
		}

		public void OnBeginDrag(PointerEventData eventData)
		{
			CancelCoroutine();
			Framerate.ActivateModifier(Framerate.Setting.High, GetInstanceID());
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			CancelCoroutine();
			dampenCoroutine = StartCoroutine(DampenDragEnd());
		}

		private void CancelCoroutine()
		{
			if (dampenCoroutine != null)
			{
				StopCoroutine(dampenCoroutine);
				Framerate.DeactivateModifier(GetInstanceID());
			}
		}

		/// <summary>
		/// Each frame multiplies the velocity by 0.85 and stops after the first step that changes
		/// both components by less than epsilon. Example: x at 0.01 becomes 0.0085, a change of
		/// 0.0015, so it continues; at 0.006 the change is 0.0009, so that frame still moves and
		/// then the loop ends.
		/// </summary>
		private IEnumerator DampenDragEnd()
		{
			float newVelocityX = velocity.x * 0.85f;
			float newVelocityY = velocity.y * 0.85f;

			// If the release velocity is already that small, the target does not move at all.
			bool velocityChangeInsignificant = Mathf.Abs(newVelocityX - velocity.x) < epsilon &&
												Mathf.Abs(newVelocityY - velocity.y) < epsilon;

			while (!velocityChangeInsignificant)
			{
				newVelocityX = velocity.x * 0.85f;
				newVelocityY = velocity.y * 0.85f;

				velocityChangeInsignificant = Mathf.Abs(newVelocityX - velocity.x) < epsilon &&
											Mathf.Abs(newVelocityY - velocity.y) < epsilon;

				velocity = new Vector2(newVelocityX, newVelocityY);

				target.Translate(-(Vector3)velocity);

				yield return null;
			}

			Framerate.DeactivateModifier(GetInstanceID());
		}
	}
}
