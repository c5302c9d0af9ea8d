/*
 * Joins any values with spaces before logging at Unity's three levels.
 */
using System.Linq;
using UnityEngine;

namespace Alsanor.UnityFramework
{
	public static class AlsanorDebug
	{
		public static void Log(params object[] values)
		{
			Debug.Log(Join(values));
		}

		public static void LogWarning(params object[] values)
		{
			Debug.LogWarning(Join(values));
		}

		public static void LogError(params object[] values)
		{
			Debug.LogError(Join(values));
		}

		static string Join(object[] values)
		{
			// Null items print as "null"; for example, Log("id", null, 3) logs "id null 3".
			return string.Join(" ", values.Select(v => v == null ? "null" : v.ToString()));
		}
	}
}
