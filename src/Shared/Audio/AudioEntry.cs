/*
 * Pairs a display name with the file name that keys clip lookups.
 */
using System;

namespace Shared.Audio {
	[Serializable]
	public class AudioEntry {
		public string name;
		public string fileName;
	}
}
