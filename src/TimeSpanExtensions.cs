using System;
using System.Collections.Generic;
using System.Linq;

public static class TimeSpanExtensions
{
	private static readonly TimeSpanField[] Fields = { TimeSpanField.Day, TimeSpanField.Hour, TimeSpanField.Minute, TimeSpanField.Second };

	/// <summary>
	/// "hh:mm:ss"; with totalHours the hours run past 24 instead of wrapping.
	/// </summary>
	public static string ToHourAndMinuteAndSecondsString(this TimeSpan time, bool totalHours = false)
	{
		string sign = time < TimeSpan.Zero ? "-" : string.Empty;
		time = time.Duration();
		int hours = totalHours ? (int)time.TotalHours : time.Hours;
		return string.Format("{0}{1:00}:{2:00}:{3:00}", sign, hours, time.Minutes, time.Seconds);
	}

	/// <summary>
	/// "mm:ss"; with totalMinutes the minutes run past 60 instead of wrapping.
	/// </summary>
	public static string ToMinuteAndSecondsString(this TimeSpan time, bool totalMinutes = false)
	{
		string sign = time < TimeSpan.Zero ? "-" : string.Empty;
		time = time.Duration();
		int minutes = totalMinutes ? (int)time.TotalMinutes : time.Minutes;
		return string.Format("{0}{1:00}:{2:00}", sign, minutes, time.Seconds);
	}

	/// <summary>
	/// "mm:ss" under an hour, "hh:mm:ss" (hours past 24) from an hour on.
	/// </summary>
	public static string ToSimpleString(this TimeSpan time)
	{
		return time.Duration().TotalHours >= 1 ? time.ToHourAndMinuteAndSecondsString(true) : time.ToMinuteAndSecondsString();
	}

	/// <summary>
	/// The last fieldCount of days, hours, minutes and seconds, each followed by its unit from
	/// format, e.g. 3 fields: "5h 03m 20s". The first field shown carries the larger units' time.
	/// </summary>
	public static string ToString(this TimeSpan time, int fieldCount, Dictionary<TimeSpanField, string[]> format)
	{
		TimeSpanField[] shown = Fields.Skip(Fields.Length - fieldCount).ToArray();
		var parts = new List<string>();
		foreach (TimeSpanField field in shown)
		{
			int value = GetValue(time, field, field == shown[0]);
			string number = field == shown[0] ? value.ToString() : value.ToString("00");
			parts.Add(number + format[field][0]);
		}
		return string.Join(" ", parts.ToArray());
	}

	private static int GetValue(TimeSpan time, TimeSpanField field, bool total)
	{
		switch (field)
		{
			case TimeSpanField.Day:
				return (int)time.TotalDays;
			case TimeSpanField.Hour:
				return total ? (int)time.TotalHours : time.Hours;
			case TimeSpanField.Minute:
				return total ? (int)time.TotalMinutes : time.Minutes;
			default:
				return total ? (int)time.TotalSeconds : time.Seconds;
		}
	}
}
