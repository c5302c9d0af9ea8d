/*
 * Declares a countdown with tick and finish signals, paused and running state, and a tick
 * interval. Start takes int seconds or a TimeSpan, plus an optional time-source function that
 * defaults to null.
 */
using System;
using Alsanor.Signals;

namespace PearlsPeril.Shared
{
    public interface IUnityTimer
    {
        PPSignal OnFinished { get; }
        PPSignal<TimeSpan> OnTick { get; }

        TimeSpan TimeLeft { get; }
        DateTime FinishedAt { get; }
        bool IsPaused { get; }
        float TickInterval { get; }
        bool IsRunning { get; }

        TimeSpan Duration { get; }

        void Start(int duration, Func<DateTime> timeFunction = null);
        void Start(TimeSpan duration, Func<DateTime> timeFunction = null);

        /// <summary>
        /// Cancels the timer.
        /// </summary>
        /// <param name="clearListeners">See <see cref="IUnityTimer.OnTick"/> and <see cref="IUnityTimer.OnFinished"/>.</param>
        void Cancel(bool clearListeners = true);

        /// <summary>
        /// Unlike Cancel, Finish takes no listener-clearing flag.
        /// </summary>
        void Finish();
        void ForceUpdate();
        /// <summary>
        /// The interval is set as an int but read back through TickInterval as a float.
        /// </summary>
        void SetTickInterval(int tickInterval);
    }
}
