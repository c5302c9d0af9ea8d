using System;
using System.Collections.Generic;

namespace ExtensionMethods
{
	public static class TimeSpanFieldExtensions
	{
		private static readonly string[] Units = { "d", "h", "m", "s" };

		/// <summary>
		/// The fieldCount largest units from the first one that is not zero, e.g. with 2:
		/// "2d 05h", "5h 03m" or "3m 20s". A negative span counts as zero.
		/// </summary>
		public static string ToString(this TimeSpan time, int fieldCount)
		{
			if (time < TimeSpan.Zero)
			{
				time = TimeSpan.Zero;
			}

			int[] values = { time.Days, time.Hours, time.Minutes, time.Seconds };
			int first = 0;
			while (first < values.Length - 1 && values[first] == 0)
			{
				first++;
			}

			var parts = new List<string>();
			for (int i = first; i < values.Length && i < first + fieldCount; i++)
			{
				parts.Add((i == first ? values[i].ToString() : values[i].ToString("00")) + Units[i]);
			}
			return string.Join(" ", parts);
		}
	}
}
