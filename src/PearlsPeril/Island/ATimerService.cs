/*
 * Keyed timer registry: each key holds at most one UnityTimer, created on the host from Init and
 * started against ppTime. A timer leaves the dictionary when it finishes or is removed. Every
 * Register reports the latest finish among the running timers through the abstract hook. Init must
 * run before Register.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PearlsPeril.Shared;
using UnityEngine;
using Alsanor.MinMVC;

namespace PearlsPeril.Island
{
	/// <summary>
	/// One UnityTimer per key, run on the host given to Init; the latest finish of all running
	/// timers is handed to OnFinalTimerScheduled whenever a timer is added.
	/// </summary>
	public abstract class ATimerService<T> : ITimerService<T>
	{
		[Inject]
		public IPPTime ppTime;

		private readonly Dictionary<T, UnityTimer> timers = new Dictionary<T, UnityTimer>();
		private GameObject host;

		protected abstract void OnFinalTimerScheduled(DateTime finalTime, T key);

		public void Init(GameObject host)
		{
			this.host = host;
		}

		public void Register(T key, TimeSpan duration)
		{
			Register(key, duration, null, null);
		}

		public void Register(T key, TimeSpan duration, Action<TimeSpan> onTick = null, Action onComplete = null)
		{
			// Re-registering a key stops and drops its running timer first, so a key never holds
			// two timers.
			Remove(key);

			var timer = new UnityTimer(host);
			timer.Finished += () =>
			{
				UnityTimer current;
				// Removes the entry only while it is still this timer, so a replaced timer that
				// finishes late leaves its successor in place.
				if (timers.TryGetValue(key, out current) && current == timer)
				{
					timers.Remove(key);
				}
			};
			// Callbacks are attached before Start, so they also fire for a duration that finishes
			// at once.
			Subscribe(timer, onTick, onComplete);
			// Added before starting, since an expired duration finishes within Start.
			timers[key] = timer;
			timer.Start(duration, ppTime.GetUtcNow);

			ScheduleFinalTimer();
		}

		public void ScheduleFinalTimer()
		{
			if (timers.Count == 0)
			{
				return;
			}

			// Keeps whichever timer has the later FinishedAt, with the earlier one winning ties.
			// Example: timers due in 5 and 12 minutes report the 12-minute one together with its
			// key.
			var latest = timers.Aggregate((a, b) => b.Value.FinishedAt > a.Value.FinishedAt ? b : a);
			OnFinalTimerScheduled(latest.Value.FinishedAt, latest.Key);
		}

		public void Finish(T key)
		{
			if (HasTimer(key))
			{
				timers[key].Finish();
			}
		}

		public TimeSpan GetTimeRemaining(T key)
		{
			// An unknown or null key gives zero.
			return HasTimer(key) ? timers[key].FinishedAt - ppTime.UtcNow : TimeSpan.Zero;
		}

		public void Subscribe(T key, Action<TimeSpan> tickCallback, Action finishCallback)
		{
			if (HasTimer(key))
			{
				Subscribe(timers[key], tickCallback, finishCallback);
			}
		}

		public void Unsubscribe(T key, Action<TimeSpan> tickCallback, Action finishCallback)
		{
			if (!HasTimer(key))
			{
				return;
			}

			var timer = timers[key];
			// Only non-null callbacks are detached, mirroring how Subscribe attaches them.
			if (tickCallback != null)
			{
				timer.Updated -= tickCallback;
			}
			if (finishCallback != null)
			{
				timer.Finished -= finishCallback;
			}
		}

		public bool HasTimer(T key)
		{
			// The null check keeps ContainsKey from throwing on a null key.
			return key != null && timers.ContainsKey(key);
		}

		public void Remove(T key)
		{
			if (HasTimer(key))
			{
				timers[key].Stop(true);
				timers.Remove(key);
			}
		}

		public void Reset()
		{
			// Stops every timer and empties the registry without reporting any final timer.
			foreach (var timer in timers.Values)
			{
				timer.Stop(true);
			}
			timers.Clear();
		}

		private static void Subscribe(UnityTimer timer, Action<TimeSpan> tickCallback, Action finishCallback)
		{
			if (tickCallback != null)
			{
				timer.Updated += tickCallback;
			}
			if (finishCallback != null)
			{
				timer.Finished += finishCallback;
			}
		}
	}
}
