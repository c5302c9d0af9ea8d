using System;
using UnityEngine;

namespace PearlsPeril.Shared
{
	public class DestroyOnAnimationEvent : MonoBehaviour
	{
		public event Action Triggered;

		// Called by the animation clip's event.
		public void OnAnimationEvent()
		{
			if (Triggered != null)
			{
				Triggered();
			}
			Destroy(gameObject);
		}
	}
}
