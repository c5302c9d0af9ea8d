/*
 * Static helpers for audio editor options and clip ownership: reflecting constant fields into
 * name-to-value maps, sorted option lists, owner ids and AudioEntry construction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Shared.Audio {
	public static class AudioSystemHelper {
		public const string NONE_OPTION = "-- None --";

		//Process all constant fields of a class returning a dictionary
		//Key = field name, Value = field value
		public static Dictionary<string, string> GetAudioFileList(Type type) {
			FieldInfo[] fields = type.GetFields();
			// Every public field of type must be a constant, since GetRawConstantValue throws for
			// ordinary fields.
			var selectOptions =  fields.ToDictionary(f => f.Name, f => f.GetRawConstantValue().ToString());
			return selectOptions;
		}

		//Process selectOptions extracting only dictionary keys into alphabetical array
		public static string[] GetSelectOptions(Dictionary<string, string> sourceDict) {
			var selectOptions = sourceDict.Select(kvp => kvp.Key).ToArray();
			Array.Sort(selectOptions);
			return selectOptions;
		}

		public static int GetUID(MonoBehaviour currentMb) {
			// Two components with the same GameObject name and type get the same id, so they share
			// ownership of registered clips.
			var id = currentMb.name + currentMb.GetType();
			return id.GetHashCode();
		}

		public static AudioEntry GetAudioEntry(string audioFileName) {
			var audioEntry = new AudioEntry();
			// Example: "theme.ogg" gives name "theme" and keeps "theme.ogg" as fileName.
			audioEntry.name = Path.GetFileNameWithoutExtension(audioFileName);
			audioEntry.fileName = audioFileName;
			return audioEntry;
		}

		public static AudioEntry GetBlankAudioEntry() {
			var blankAudioEntry = new AudioEntry();
			blankAudioEntry.name = AudioSystemHelper.NONE_OPTION;
			return blankAudioEntry;
		}
	}
}
