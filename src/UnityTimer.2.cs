using System;
using Alsanor.Signals;
using UnityEngine;

/// <summary>
/// The IUnityTimer side of UnityTimer: signals besides the events, a tick interval given at
/// construction, and Cancel.
/// </summary>
public partial class UnityTimer {

	private TimeSpan duration;

	public PPSignal OnFinished { get; } = new PPSignal();

	public PPSignal<TimeSpan> OnTick { get; } = new PPSignal<TimeSpan>();

	public bool IsPaused { get { return false; } }

	public float TickInterval { get { return interval; } }

	public bool IsRunning { get { return updateRoutine != null; } }

	public TimeSpan Duration { get { return duration; } }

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
		Stop(clearListeners);
		if (clearListeners) {
			OnFinished.RemoveAllListeners();
			OnTick.RemoveAllListeners();
		}
	}

	public void SetTickInterval(int tickInterval) {
		SetInterval(tickInterval);
	}
}
