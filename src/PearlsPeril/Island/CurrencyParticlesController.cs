using System.Collections;
using UnityEngine;
using Alsanor.Signals;

namespace PearlsPeril.Island
{
	/// <summary>
	/// Currency particles flying from an item to their HUD counter: up to maxParticles of them,
	/// over one flight time, after which OnStopped fires and the effect removes itself. Drawing
	/// is left to the particle system in the scene.
	/// </summary>
	public class CurrencyParticlesController : MonoBehaviour
	{
		private const float FLIGHT_DURATION = 1f;

		public RectTransform targetRectTransform;
		public int maxParticles = 10;
		public PPSignal OnStopped;

		private IEnumerator Start()
		{
			yield return new WaitForSeconds(FLIGHT_DURATION);
			if (OnStopped != null)
			{
				OnStopped.Dispatch();
			}
			Destroy(gameObject);
		}
	}
}
