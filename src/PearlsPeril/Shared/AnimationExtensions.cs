using System;
using System.Collections;
using UnityEngine;

namespace PearlsPeril.Shared
{
	public static class AnimationExtensions
	{
		/// <summary>
		/// Plays clip (by default the animation's own clip) and ends with it; a skippable
		/// animation jumps to its last frame as soon as skip returns true.
		/// </summary>
		public static IEnumerator PlayAnimationRoutine(this Animation animation, AnimationClip clip = null, bool skippable = false, Func<bool> skip = null)
		{
			clip = clip ?? animation.clip;
			animation.Play(clip.name);
			while (animation.isPlaying)
			{
				if (skippable && skip())
				{
					AnimationState state = animation[clip.name];
					state.time = state.length;
					animation.Sample();
					animation.Stop();
				}
				yield return null;
			}
		}
	}
}
