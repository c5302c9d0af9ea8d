/*
 * Declares the game clock: UTC and local time, epoch seconds, session duration and realtime since
 * startup, and conversion from server UTC to device UTC. Init takes an optional server time that
 * defaults to -1.
 */
using System;

namespace PearlsPeril.Shared
{
    public interface IPPTime
    {
		void Init(int serverTime = -1);

        DateTime UtcNow { get; }
        int UtcNowEpoch { get; }

        DateTime Now { get; }
        DateTime Today { get; }
        DateTime UtcNowDevice { get; }
        int SessionDuration { get; }

        /// <summary>
        /// Epoch values here are int seconds.
        /// </summary>
        int GetUtcNowEpochTimePlus(TimeSpan timeSpan);
        DateTime GetUtcNowDateTimePlus(int seconds);
        DateTime GetDateTimeFromTimestamp(int seconds);
        DateTime GetUtcNow();
        DateTime ConvertFromUtcServerToUtcDeviceTime(DateTime time);

        int GetUtcOffsetInSeconds();
        TimeSpan GetUtcOffset();

        float RealtimeSinceStartup { get; }


    }
}
