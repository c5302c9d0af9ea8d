/*
 * Keeps one countdown per IsoItem for construction or upgrades and a separate one per contract,
 * running UnityTimer instances on the host given to Init. Construction timers call the item's own
 * finish and update handlers and are forced to update when the item is selected; contract timers
 * notify IsoContractService when they end. Destroying an item finishes its timer, and each finish
 * unsubscribes the item handlers and removes the dictionary entry. Each newly created timer
 * reschedules one notification for the latest construction or contract end.
 */
namespace PearlsPeril.Island
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using MinMVC;
	using PearlsPeril.Shared;
	using UnityEngine;

	public class TimerService
	{
		/// <summary>
		/// Keyed by item; RegisterTimer restarts an existing entry, while RegisterContract assigns
		/// over any entry for the item.
		/// </summary>
		private Dictionary<IsoItem, UnityTimer> timers = new Dictionary<IsoItem, UnityTimer>();
		private Dictionary<IsoItem, UnityTimer> contracts = new Dictionary<IsoItem, UnityTimer>();

		[Inject]
		public NotificationService notificationService;

		[Inject]
		public IsoContractService isoContractService;

		[Inject]
		public IPPTime ppTime;

		private GameObject timerHost { get; set; }

		public void Init(GameObject host)
		{
			this.timerHost = host;
		}

		public void HandleStateChanged(IsoItem item, IsoItemState lastState)
		{
			// This can occur when loading, so dont add two timers to the same building
			if (item.State == IsoItemState.UnderConstruction && !timers.ContainsKey(item))
			{
				// complete_timer is read as milliseconds.
				RegisterTimer(item, TimeSpan.FromMilliseconds(item.Config.complete_timer));
			}
		}

		public void HandleUpgradeStarted(IsoItem item)
		{
			// This can happen more than once, so dont add multiple timers
			if (!timers.ContainsKey(item))
			{
				RegisterTimer(item, TimeSpan.FromMilliseconds(item.Config.complete_timer));
			}
		}

		public void CreateTimer(IsoItem item, TimeSpan timespan)
		{
			RegisterTimer(item, timespan);
		}

		public void CreateContract(IsoItem item, TimeSpan timespan)
		{
			RegisterContract(item, timespan);
		}

		public void FinishTimer(IsoItem item)
		{
			if (timers.ContainsKey(item))
			{
				timers[item].Finish();
			}
		}

		public TimeSpan GetTimeToFinishTimer(IsoItem item)
		{
			if (timers.ContainsKey(item))
			{
				return timers[item].FinishedAt - ppTime.UtcNow;
			}

			return TimeSpan.Zero;
		}

		private void RegisterTimer(IsoItem item, TimeSpan timespan)
		{
			if (timers.ContainsKey(item))
			{
				// An item that already has a timer is restarted with the new span instead of
				// getting a second one, so its handlers are not subscribed twice; no notification
				// is rescheduled in this case.
				timers[item].Start(timespan, ppTime.GetUtcNow);
			}
			else
			{
				UnityTimer timer = UnityTimer.StartNewTimer(timespan, ppTime.GetUtcNow, item.HandleTimerFinished, item.HandleTimerUpdated, this.timerHost);

				Action<bool, IsoItem> handleSelected = (bool state, IsoItem it) =>
				{
					timer.ForceUpdate();
				};
				Action<IsoItem> handleDestroyed = (IsoItem i) =>
				{
					timer.Finish();
				};

				item.Selected += handleSelected;
				item.Destroyed += handleDestroyed;
				// Runs once the timer ends, whether it ran out or was finished early, removing the
				// item handlers and the entry.
				timer.Finished += () =>
				{
					item.Selected -= handleSelected;
					item.Destroyed -= handleDestroyed;
					timers.Remove(item);
				};
				timers[item] = timer;

				ScheduleFinalConstructionTimer();
			}
		}

		private void RegisterContract(IsoItem item, TimeSpan timespan)
		{
			UnityTimer timer = UnityTimer.StartNewTimer(timespan, ppTime.GetUtcNow, null, null, this.timerHost);

			Action<IsoItem> handleDestroyed = (IsoItem i) =>
			{
				timer.Finish();
			};

			item.Destroyed += handleDestroyed;
			timer.Finished += () =>
			{
				item.Destroyed -= handleDestroyed;
				contracts.Remove(item);
				isoContractService.HandleContractFinished(item, true);
			};
			contracts[item] = timer;

			ScheduleFinalContractNotification();
		}

		private void ScheduleFinalConstructionTimer()
		{
			// timers is never empty here because RegisterTimer has just added an entry; the first
			// entry is the start value, and only items still UnderConstruction can replace it.
			KeyValuePair<IsoItem, UnityTimer> latest = timers.First();

			foreach (KeyValuePair<IsoItem, UnityTimer> timer in timers)
			{
				if (timer.Key.State == IsoItemState.UnderConstruction && timer.Value.FinishedAt > latest.Value.FinishedAt)
				{
					latest = timer;
				}
			}

			notificationService.AddBuildingCompleteNotification(latest.Value.FinishedAt.ToUniversalTime(), latest.Key);
		}

		private void ScheduleFinalContractNotification()
		{
			// Starting from now means end times already in the past cannot move the notification
			// earlier than the current time.
			DateTime latest = ppTime.UtcNow;

			foreach (KeyValuePair<IsoItem, UnityTimer> timer in contracts)
			{
				if (timer.Value.FinishedAt > latest)
				{
					latest = timer.Value.FinishedAt;
				}
			}

			notificationService.AddAllContractsFinishedNotification(latest.ToUniversalTime());
		}

		public void Reset()
		{
			RemoveTimers(timers);
			RemoveTimers(contracts);
		}

		private void RemoveTimers(Dictionary<IsoItem, UnityTimer> dict)
		{
			// Each timer is stopped first and the dictionary is cleared after the loop, so this
			// loop never modifies the dictionary while enumerating it.
			foreach (KeyValuePair<IsoItem, UnityTimer> timer in dict)
			{
				timer.Value.Stop(true);
			}
			dict.Clear();
		}
	}
}
