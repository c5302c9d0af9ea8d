// Stand-in for the Unity engine: audio sources, clips and mixers. Nothing sounds: a source keeps its settings, and
// as clips are blank and have no length, a looping clip plays until stopped and any other ends at once; a mixer
// keeps the values set on its exposed parameters.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Audio;

namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		AudioClip() { }
	}

	public sealed class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }

		public float volume { get; set; } = 1f;

		public float pitch { get; set; } = 1f;

		public bool loop { get; set; }

		public bool playOnAwake { get; set; } = true;

		public AudioMixerGroup outputAudioMixerGroup { get; set; }

		bool playing;

		public bool isPlaying { get { return playing && loop && clip != null; } }

		public void Play() { playing = true; }

		public void Stop() { playing = false; }
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixerGroup : Object
	{
		AudioMixerGroup() { }

		internal AudioMixerGroup(string name) { this.name = name; }
	}

	// A blank mixer (its asset is not shipped) has only the Master group that every mixer has.
	public class AudioMixer : Object
	{
		readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
		readonly List<AudioMixerGroup> groups = new List<AudioMixerGroup>();

		AudioMixer() { groups.Add(new AudioMixerGroup("Master")); }

		/// For the host that builds a scene's mixer: adds a group (an exposed parameter of the same name).
		public AudioMixerGroup AddGroup(string name)
		{
			var group = new AudioMixerGroup(name);
			groups.Add(group);
			return group;
		}

		public AudioMixerGroup[] FindMatchingGroups(string subPath)
		{
			string path = subPath.Trim('/');
			return groups.Where(g => g.name.StartsWith(path)).ToArray();
		}

		public bool SetFloat(string name, float value)
		{
			parameters[name] = value;
			return true;
		}

		public bool GetFloat(string name, out float value)
		{
			parameters.TryGetValue(name, out value);
			return true;
		}

		public bool ClearFloat(string name) { return parameters.Remove(name); }
	}
}
