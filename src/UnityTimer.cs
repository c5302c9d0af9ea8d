using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using PearlsPeril.Shared;
using UnityEngine;
using Alsanor.Signals;
using PPAdapters = PearlsPeril.Shared.PPAdapters;

/// <summary>
/// Counts down against a caller-supplied clock. Remaining time is recomputed from that clock on
/// each tick, so slow or skipped frames don't accumulate drift.
/// </summary>
public partial class UnityTimer : IUnityTimer {

	public class TimerBehaviour : MonoBehaviour {

		public readonly Signal disabledSignal = new Signal();

		// Dispatch signal when we're disabled
		void OnDisable() {

			// OnDisable also fires when the host is deactivated, which stops its coroutines.
			// Listeners can then drop their routine handle so a later Start launches a new one.
			disabledSignal.Dispatch();
		}
	}

	public event Action Finished {

		// A handler that is already subscribed is ignored, so each handler runs once per event and
		// a single -= removes it.
		add {

			// Assure only unique subscribers
			if (_finished == null || _finished.GetInvocationList().Contains(value) == false) {
				_finished += value;
			}
		}

		remove {

			_finished -= value;
		}
	}

	public event Action<TimeSpan> Updated {

		add {

			// Assure only unique subscribers
			if (_updated == null || _updated.GetInvocationList().Contains(value) == false) {
				_updated += value;
			}
		}

		remove {

			_updated -= value;
		}
	}

	/// <summary>
	/// Interval in seconds to use
	/// </summary>
	private float interval = 1f;

	/// <summary>
	/// Handler when timer finishes
	/// </summary>
	private Action _finished;

	/// <summary>
	/// Handler when timer updated
	/// </summary>
	private Action<TimeSpan> _updated;

	private DateTime _finishedAt;

	private bool forceFinish;

	private Coroutine updateRoutine;

	private TimeSpan timeLeft;

	private TimerBehaviour behaviour;

	private Func<DateTime> _timeSource;

	public TimeSpan TimeLeft {
		get {
			return timeLeft;
		}
	}

	public DateTime FinishedAt {
		get { return _finishedAt; }
	}

	/// <summary>
	/// Without a host, routines run on the shared PPAdapters.Routines runner and no disable
	/// tracking is wired.
	/// </summary>
	public UnityTimer(GameObject timerHost = null) {

		if (timerHost != null) {

			behaviour = timerHost.EnsureComponent<TimerBehaviour>();
			behaviour.disabledSignal.AddListener(BehaviourDisabled);
		}
	}

	/// <summary>
	/// Starts a new timer with the specified parameters
	/// </summary>
	public static UnityTimer StartNewTimer(int seconds, Func<DateTime> timeSource, Action finishedHandler, Action<TimeSpan> updatedHandler = null, GameObject timerHost = null) {
		return StartNewTimer(TimeSpan.FromSeconds(seconds), timeSource, finishedHandler, updatedHandler, timerHost);
	}

	/// <summary>
	/// Starts a new timer with the specified parameters
	/// </summary>
	public static UnityTimer StartNewTimer(TimeSpan timeSpan, Func<DateTime> timeSource, Action finishedHandler, Action<TimeSpan> updatedHandler = null, GameObject timerHost = null) {

		UnityTimer timer = new UnityTimer(timerHost);

		if (finishedHandler != null) {
			timer.Finished += finishedHandler;
		}

		if (updatedHandler != null) {
			timer.Updated += updatedHandler;
		}

		timer.Start(timeSpan, timeSource);

		return timer;
	}

	/// <summary>
	/// Sets the interval in seconds to use (optional)
	/// </summary>
	public UnityTimer SetInterval(int intervalInSeconds) {
		// Whole seconds only. The loop reads this on every wait, so a change during a run applies
		// from the next tick.
		interval = intervalInSeconds;
		return this;
	}

	// Handler for when behaviour is disabled
	void BehaviourDisabled() {

		// Clear
		updateRoutine = null;
	}

	/// <summary>
	/// Starts timer of specified seconds using specified time source
	/// </summary>
	public void Start(int seconds, Func<DateTime> timeSource = null) {
		Start(TimeSpan.FromSeconds(seconds), timeSource);
	}

	/// <summary>
	/// Starts timer of specified time span using specified time source
	/// </summary>
	public void Start(TimeSpan timeSpan, Func<DateTime> timeSource = null) {

		_timeSource = timeSource ?? PPAdapters.Time.GetUtcNow;
		forceFinish = false;
		duration = timeSpan;
		// The finish time is fixed here. For example, now plus 90 s gives a finish at now+90 s,
		// and a tick 30 s later reports 60 s left.
		_finishedAt = _timeSource().Add(timeSpan);

		// Calling Start while running only moves the finish time. The running routine reads the
		// new _finishedAt and _timeSource on its next tick.
		if (updateRoutine == null) {

			if (behaviour != null) {
				updateRoutine = behaviour.StartCoroutine(UpdateRoutine());
			} else {
				updateRoutine = PPAdapters.Routines.StartCoroutine(UpdateRoutine());
			}
		}
	}

	/// <summary>
	/// Stops the timer from running
	/// </summary>
	public void Stop(bool clearListeners = false) {

		// Skip if not running
		if (updateRoutine == null) {
			// Stopping never sends Finished.
			return;
		}

		// Stop any existing routines
		if (behaviour != null) {
			behaviour.StopCoroutine(updateRoutine);
		} else {
			PPAdapters.Routines.StopCoroutine(updateRoutine);
		}

		// Regardless of instance or other custom, null it out
		updateRoutine = null;

		// Reached only when a routine was running, so clearListeners has no effect on an idle
		// timer.
		if (clearListeners) {
			_finished = null;
			_updated = null;
		}
	}

	/// <summary>
	/// Stops timer and sends finish signal regardless of state
	/// </summary>
	public void Finish() {

		// This ends the loop at its next wake-up and suppresses the routine's own Finished, so
		// Finished is sent once, from here.
		forceFinish = true;
		SendFinished();
	}

	/// <summary>
	/// Forces a tick of the timer to send an updated signal
	/// </summary>
	public void ForceUpdate() {
		SendUpdated(timeLeft);
	}

	/// <summary>
	/// Routine that does the ticks of the timer
	/// </summary>
	IEnumerator UpdateRoutine() {

		while (forceFinish == false) {

			timeLeft = _finishedAt - _timeSource();

			// Exactly zero remaining still sends an update. Only a negative value ends the loop.
			if (timeLeft.TotalMilliseconds < 0) {
				break;
			}

			// The first update goes out immediately on start, before the first wait.
			SendUpdated(timeLeft);

			yield return new WaitForSeconds(interval);
		}

		// Null
		updateRoutine = null;

		if (!forceFinish) {
			SendFinished();
		}
	}

	void SendFinished() {

		if (_finished != null) {
			_finished();
		}
		OnFinished.Dispatch();
	}

	void SendUpdated(TimeSpan ts) {

		if (_updated != null) {
			_updated(ts);
		}
		OnTick.Dispatch(ts);
	}
}
