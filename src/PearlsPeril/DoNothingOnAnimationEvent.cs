/*
 * Gives animation events a receiver method that does nothing.
 */
using UnityEngine;

namespace PearlsPeril
{
	public class DoNothingOnAnimationEvent : MonoBehaviour
	{
		public void OnAnimationEvent()
		{
		}
	}
}
