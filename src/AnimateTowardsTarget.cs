/*
 * Places a transform each frame movementPercentage of the way from its position at enable time
 * toward the target's position at that moment.
 */
using UnityEngine;

public class AnimateTowardsTarget : MonoBehaviour
{
	public float movementPercentage;

	public Transform TransformToAnimate;
	public Transform Target;
	private Vector3 startPosition;
	private Vector3 movementDelta;

	void OnEnable ()
	{
		// Both ends are captured once here, so later motion of the target is ignored until the
		// component is re-enabled.
		startPosition = TransformToAnimate.position;
		movementDelta = Target.position - startPosition;
	}


	void Update ()
	{
		// This is a linear blend: 0 keeps the start position, 1 reaches the captured target
		// position, and 0.5 gives the midpoint.
		TransformToAnimate.position = startPosition + movementPercentage * movementDelta;
	}
}
