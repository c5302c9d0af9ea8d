using System;

namespace PearlsPeril.Shared
{
	/// <summary>
	/// The game clock: device time moved by the offset to the server's clock, set when the server
	/// time arrives. The statics and the IPPTime instance read the same clock.
	/// </summary>
	public class PPTime : IPPTime
	{
		private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		private static TimeSpan serverOffset = TimeSpan.Zero;
		private static DateTime sessionStart = DateTime.UtcNow;

		/// <summary>
		/// -1 starts a new session on the device clock; a server epoch time sets the offset to it.
		/// </summary>
		public static void Init(int serverTime = -1)
		{
			if (serverTime == -1)
			{
				serverOffset = TimeSpan.Zero;
				sessionStart = DateTime.UtcNow;
			}
			else
			{
				serverOffset = Epoch.AddSeconds(serverTime) - DateTime.UtcNow;
			}
		}

		public static DateTime UtcNow
		{
			get { return DateTime.UtcNow + serverOffset; }
		}

		public static int UtcNowEpoch
		{
			get { return (int)(UtcNow - Epoch).TotalSeconds; }
		}

		public static int UtcNowDeviceEpoch
		{
			get { return (int)(DateTime.UtcNow - Epoch).TotalSeconds; }
		}

		/// <summary>
		/// Whole seconds since the session started.
		/// </summary>
		public static int SessionDuration
		{
			get { return (int)(DateTime.UtcNow - sessionStart).TotalSeconds; }
		}

		void IPPTime.Init(int serverTime)
		{
			Init(serverTime);
		}

		DateTime IPPTime.UtcNow { get { return UtcNow; } }
		int IPPTime.UtcNowEpoch { get { return UtcNowEpoch; } }
		int IPPTime.SessionDuration { get { return SessionDuration; } }

		public DateTime Now { get { return UtcNow.ToLocalTime(); } }
		public DateTime Today { get { return Now.Date; } }
		public DateTime UtcNowDevice { get { return DateTime.UtcNow; } }
		public float RealtimeSinceStartup { get { return UnityEngine.Time.realtimeSinceStartup; } }

		public int GetUtcNowEpochTimePlus(TimeSpan timeSpan)
		{
			return UtcNowEpoch + (int)timeSpan.TotalSeconds;
		}

		public DateTime GetUtcNowDateTimePlus(int seconds)
		{
			return UtcNow.AddSeconds(seconds);
		}

		public DateTime GetDateTimeFromTimestamp(int seconds)
		{
			return Epoch.AddSeconds(seconds);
		}

		public DateTime GetUtcNow()
		{
			return UtcNow;
		}

		public DateTime ConvertFromUtcServerToUtcDeviceTime(DateTime time)
		{
			return time - serverOffset;
		}

		public int GetUtcOffsetInSeconds()
		{
			return (int)GetUtcOffset().TotalSeconds;
		}

		public TimeSpan GetUtcOffset()
		{
			return TimeZoneInfo.Local.GetUtcOffset(UtcNow);
		}
	}
}
