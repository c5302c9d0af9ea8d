using Alsanor.Signals;
using UnityEngine;

namespace Shared.Scripts.Animation
{
	/// <summary>
	/// Sits beside an Animator; its states report here by name when entered, and the listeners of
	/// OnAnimationStateEvent hear of it.
	/// </summary>
	public class AnimationStateEventListener : MonoBehaviour
	{
		public readonly PPSignal<string, AnimationStateEventType> OnAnimationStateEvent = new PPSignal<string, AnimationStateEventType>();

		public void OnAnimationStateChanged(string stateName, AnimationStateEventType eventType)
		{
			OnAnimationStateEvent.Dispatch(stateName, eventType);
		}
	}
}
