using System.Collections;
using Alsanor.Signals;
using DG.Tweening;
using UnityEngine;

namespace PearlsPeril.Shared
{
	/// <summary>
	/// Currency particles that fly from where they are placed to their HUD counter, then report
	/// through OnStopped and remove themselves. The particles are art; the flight is what callers
	/// wait for.
	/// </summary>
	public class CurrencyParticlesController : MonoBehaviour
	{
		public RectTransform targetRectTransform;

		public int maxParticles = 5;

		[SerializeField]
		private float flightDuration = 1f;

		public PPSignal OnStopped;

		private IEnumerator Start()
		{
			yield return transform.DOMove(targetRectTransform.position, flightDuration).WaitForCompletion();
			if (OnStopped != null)
			{
				OnStopped.Dispatch();
			}
			Destroy(gameObject);
		}
	}
}
