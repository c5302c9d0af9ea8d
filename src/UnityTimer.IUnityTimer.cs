using System;
using Alsanor.Signals;
using UnityEngine;

/// <summary>
/// The IUnityTimer side of UnityTimer: signals besides the events, a tick interval given at
/// construction, and Cancel.
/// </summary>
public partial class UnityTimer {

	private TimeSpan duration;

	private bool isPaused;

	private DateTime pausedAt;

	public PPSignal OnFinished { get; } = new PPSignal();

	public PPSignal<TimeSpan> OnTick { get; } = new PPSignal<TimeSpan>();

	public bool IsPaused { get { return isPaused; } }

	public float TickInterval { get { return interval; } }

	public bool IsRunning { get { return updateRoutine != null; } }

	public TimeSpan Duration { get { return duration; } }

	public DateTime StartedAt { get { return _finishedAt - duration; } }

	public UnityTimer(GameObject timerHost, float tickInterval) : this(timerHost) {
		interval = tickInterval;
	}

	/// <summary>
	/// Counts down on the game clock.
	/// </summary>
	public static UnityTimer StartNewTimer(int seconds, Action finishedHandler) {
		return StartNewTimer(seconds, null, finishedHandler);
	}

	public void Cancel(bool clearListeners = true) {
		isPaused = false;
		Stop(clearListeners);
		if (clearListeners) {
			OnFinished.RemoveAllListeners();
			OnTick.RemoveAllListeners();
		}
	}

	// Only a running timer pauses; Resume moves the finish time on by the paused span.
	public void Pause() {
		if (!IsRunning || isPaused) {
			return;
		}
		pausedAt = _timeSource();
		isPaused = true;
		Stop();
	}

	public void Resume() {
		if (!isPaused) {
			return;
		}
		isPaused = false;
		TimeSpan total = duration;
		Start(_finishedAt - pausedAt, _timeSource);
		duration = total;
	}

	public void SetTickInterval(int tickInterval) {
		SetInterval(tickInterval);
	}
}
