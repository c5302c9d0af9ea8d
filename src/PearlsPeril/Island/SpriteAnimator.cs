/*
 * A single loop coroutine drives the renderer, one routine at a time, and FrameUpdated fires after
 * each sprite is set.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace PearlsPeril.Island
{
	/// <summary>
	/// Loops sprite frames on its SpriteRenderer and reports each frame change.
	/// </summary>
	[RequireComponent(typeof(SpriteRenderer))]
	public class SpriteAnimator : MonoBehaviour
	{
		public readonly UnityEvent FrameUpdated = new UnityEvent();

		private SpriteRenderer spriteRenderer;
		private Coroutine playRoutine;

		public SpriteRenderer SpriteRenderer
		{
			get
			{
				// The renderer is fetched on first use and then cached.
				if (spriteRenderer == null)
				{
					spriteRenderer = GetComponent<SpriteRenderer>();
				}
				return spriteRenderer;
			}
		}

		public void Play(Sprite[] frames, int framesPerSecond)
		{
			if (playRoutine != null)
			{
				StopCoroutine(playRoutine);
			}
			// The frame time is 1 / framesPerSecond, so 12 fps gives about 0.083 s per frame;
			// starting a new Play stops the old loop first.
			playRoutine = StartCoroutine(PlayRoutine(frames, 1f / framesPerSecond));
		}

		private IEnumerator PlayRoutine(Sprite[] frames, float frameDuration)
		{
			// The index wraps with modulo and the loop never ends by itself; frames must hold at
			// least one sprite, because an empty array throws on the first access.
			for (var frame = 0; ; frame = (frame + 1) % frames.Length)
			{
				SpriteRenderer.sprite = frames[frame];
				FrameUpdated.Invoke();
				yield return new WaitForSeconds(frameDuration);
			}
		}

		private void OnDisable()
		{
			// Clears the handle on disable, so the next Play starts without stopping a stale
			// routine.
			playRoutine = null;
		}
	}
}
