using UnityEngine;

namespace PearlsPeril.AdventureClubs
{
	public class CopyScaleToTarget : MonoBehaviour
	{
		// 0 keeps the start scale and 1 reaches the target's scale; an animation drives it.
		public float scalePercentage;

		public Transform Target;
		private Vector3 startScale;

		void OnEnable()
		{
			startScale = transform.localScale;
		}

		void Update()
		{
			transform.localScale = Vector3.LerpUnclamped(startScale, Target.localScale, scalePercentage);
		}
	}
}
