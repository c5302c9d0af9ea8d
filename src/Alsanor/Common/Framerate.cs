using System.Collections.Generic;
using UnityEngine;
using Alsanor.Signals;

namespace Alsanor.Common
{
	/// <summary>
	/// Sets the target frame rate from the modifiers that are active: the latest activated one
	/// wins, and with none the default rate applies.
	/// </summary>
	public static class Framerate
	{
		public enum Setting
		{
			Low = 30,
			High = 60
		}

		const int DEFAULT_FRAMERATE = 60;

		static readonly List<KeyValuePair<int, Setting>> modifiers = new List<KeyValuePair<int, Setting>>();

		public static readonly PPSignal<int> changeSignal = new PPSignal<int>();

		public static void ActivateModifier(Setting setting, int id)
		{
			modifiers.RemoveAll(m => m.Key == id);
			modifiers.Add(new KeyValuePair<int, Setting>(id, setting));
			Apply();
		}

		public static void DeactivateModifier(int id)
		{
			modifiers.RemoveAll(m => m.Key == id);
			Apply();
		}

		public static void Reset()
		{
			modifiers.Clear();
			Apply();
		}

		static void Apply()
		{
			int frameRate = modifiers.Count == 0 ? DEFAULT_FRAMERATE : (int)modifiers[modifiers.Count - 1].Value;
			if (Application.targetFrameRate != frameRate)
			{
				Application.targetFrameRate = frameRate;
				changeSignal.Dispatch(frameRate);
			}
		}
	}
}
