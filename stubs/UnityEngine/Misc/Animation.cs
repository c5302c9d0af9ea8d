// Stand-in for the Unity engine: animators and legacy animations. Nothing animates: parameters and states
// are kept as set, clips are blank (length 0), every state is at its end and no animation is ever playing; an animation
// that plays automatically, and a trigger that starts a state of the animator's controller, send the clip's events on
// the frame after.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class AnimationEvent
	{
		public float time { get; set; }

		public string functionName { get; set; }
	}

	public class AnimationClip : Object
	{
		readonly List<AnimationEvent> eventList = new List<AnimationEvent>();

		public float length { get { return 0f; } }

		public WrapMode wrapMode { get; set; }

		public AnimationEvent[] events { get { return eventList.ToArray(); } }

		public void AddEvent(AnimationEvent evt) { eventList.Add(evt); }

		internal void Play(Behaviour player)
		{
			Engine.Delay(length, () =>
			{
				if (player != null && player.isActiveAndEnabled)
					foreach (AnimationEvent evt in events)
						player.SendMessage(evt.functionName, null, SendMessageOptions.DontRequireReceiver);
			});
		}
	}

	public class RuntimeAnimatorController : Object
	{
		// The controller's states as its asset holds them: the trigger that starts each, with the state's clip, blank.
		internal readonly Dictionary<string, AnimationClip> states = new Dictionary<string, AnimationClip>();

		public RuntimeAnimatorController() { }

		public RuntimeAnimatorController(IDictionary<string, string> clipByTrigger)
		{
			foreach (KeyValuePair<string, string> state in clipByTrigger)
				states[state.Key] = new AnimationClip { name = state.Value };
		}

		public AnimationClip[] animationClips { get { return states.Values.ToArray(); } }
	}

	public struct AnimatorStateInfo
	{
		public float normalizedTime { get; internal set; }

		public float length { get; internal set; }
	}

	public class Animator : Behaviour
	{
		readonly Dictionary<int, bool> flags = new Dictionary<int, bool>();

		public float speed { get; set; } = 1f;

		public RuntimeAnimatorController runtimeAnimatorController { get; set; }

		// FNV-1a over the name, so that a name always gives the same id.
		public static int StringToHash(string name)
		{
			uint hash = 2166136261;
			foreach (char c in name)
				hash = (hash ^ c) * 16777619;
			return (int)hash;
		}

		public void SetTrigger(string name)
		{
			flags[StringToHash(name)] = true;
			if (runtimeAnimatorController != null && runtimeAnimatorController.states.TryGetValue(name, out AnimationClip clip))
				clip.Play(this);
		}

		public void ResetTrigger(string name) { flags[StringToHash(name)] = false; }

		public void SetBool(string name, bool value) { flags[StringToHash(name)] = value; }

		public bool GetBool(string name) { return flags.TryGetValue(StringToHash(name), out bool value) && value; }

		public void Play(string stateName) { }

		public void Play(int stateNameHash) { }

		public void StopPlayback() { }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo { normalizedTime = 1f, length = 0f }; }
	}

	public sealed class AnimationState
	{
		internal AnimationClip clip;

		public float time { get; set; }

		public float speed { get; set; } = 1f;

		public float length { get { return clip == null ? 0f : clip.length; } }
	}

	public class Animation : Behaviour
	{
		readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

		// A blank clip stands for the animation art, which is not shipped.
		public AnimationClip clip { get; set; } = new AnimationClip();

		public bool isPlaying { get { return false; } }

		public bool playAutomatically { get; set; } = true;

		internal void PlayAutomatically()
		{
			if (playAutomatically && clip != null)
				clip.Play(this);
		}

		public AnimationState this[string name]
		{
			get
			{
				if (!states.TryGetValue(name, out AnimationState state))
					states[name] = state = new AnimationState { clip = clip };
				return state;
			}
		}

		public bool Play() { return clip != null; }

		public bool Play(string animation) { return true; }

		public void Stop() { }

		public void Rewind() { }

		public void Sample() { }
	}
}
