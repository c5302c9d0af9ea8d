/*
 * Converts between DateTime and whole Unix seconds and answers simple questions about a date. The
 * answers are measured against the current time, either in UTC or in the device's local time.
 */
using System;

namespace PearlsPeril.Shared
{
	public static class DateTimeExtensions
	{
		private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		public static DateTime FromUnixTimeStamp(this int seconds)
		{
			// The result has Kind Utc because Epoch does.
			return Epoch.AddSeconds(seconds);
		}

		public static int ToUnixTimeStamp(this DateTime dateTime)
		{
			// ToUniversalTime treats an Unspecified kind as local. Fractions of a second are cut
			// off by the int cast.
			return (int)(dateTime.ToUniversalTime() - Epoch).TotalSeconds;
		}

		public static DateTime NextMidnight(this DateTime dateTime)
		{
			// Keeps the Kind. For example, 14:30 on some day gives 00:00 on the following day.
			return dateTime.Date.AddDays(1);
		}

		public static bool IsInFuture(this DateTime dateTime)
		{
			// Compares against the current time in UTC for a Utc value and in local time for any
			// other kind.
			return dateTime > Now(dateTime);
		}

		public static bool IsInPast(this DateTime dateTime, bool utc)
		{
			return dateTime < (utc ? DateTime.UtcNow : DateTime.Now);
		}

		/// <summary>
		/// Compares against today's date in UTC or in device local time.
		/// </summary>
		public static bool IsToday(this DateTime dateTime, bool utc = false)
		{
			return dateTime.Date == (utc ? DateTime.UtcNow : DateTime.Now).Date;
		}

		private static DateTime Now(DateTime like)
		{
			return like.Kind == DateTimeKind.Utc ? DateTime.UtcNow : DateTime.Now;
		}
	}
}
