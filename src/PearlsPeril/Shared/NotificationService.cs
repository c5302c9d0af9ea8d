/*
 * Gathers the pending local notifications in memory, one per type, and passes them to
 * LocalNotificationService only when the app goes inactive or quits. Each Add method builds a VO
 * with a localized body and a UTC fire time, shifts server-time dates into device time when
 * flagged, and stores it. A later add of the same type replaces the earlier one.
 * ScheduleNotifications cancels the platform queue and then schedules the stored types the player
 * has enabled. On becoming active, the service handles any launch from a notification, drops
 * expired entries and cancels the queue, keeping future entries for the next pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PearlsPeril.Config;
using PearlsPeril.GameState;
using PearlsPeril.Island;
using PearlsPeril.Localization;
using PearlsPeril.Logging;
using UnityEngine;
using Alsanor.MinMVC;
using Alsanor.UnityFramework;
using Alsanor.Notifications;
using LogLevel = Alsanor.Notifications.LogLevel;

namespace PearlsPeril.Shared
{
    public class NotificationService : INotificationService
    {
        [Inject] public LocalNotificationService localNotification;
        [Inject] public ILocalizationService localization;
        [Inject] public EnergyManager energy;
        [Inject] public ILifeCycle lifeCycle;
        [Inject] public INotificationOptions notificationOptions;
        [Inject] public IPPTime ppTime;
        [Inject] public ILog log;

        /// <summary>
        /// Upper limit of the random number of seconds added to many fire times.
        /// </summary>
        private const int SECONDS_OFFSET_RANGE_MAX = 120;

        /// <summary>
        /// Entries survive a scheduling pass. An entry leaves only when another add of the same
        /// type replaces it, or when UnscheduleAllLocalNotifications finds it in the past.
        /// </summary>
        private readonly Dictionary<LocalNotificationVO.Type, LocalNotificationVO> notifications =
			new Dictionary<LocalNotificationVO.Type, LocalNotificationVO>();

		public NotificationService()
		{	}

		/// <summary>
		/// Clears stored notifications, then ties scheduling to the inactive and quit signals and
		/// the unscheduling pass to the active signal. A launch from a notification is also checked
		/// here, for a cold start.
		/// </summary>
		public void Init()
		{
			notifications.Clear();

			lifeCycle.DidBecameActiveSignal.AddListener(OnDidBecomeActive);
			lifeCycle.WillBecomeInactiveSignal.AddListener(ScheduleNotifications);
			lifeCycle.QuitSignal.AddListener(ScheduleNotifications);

			CheckAndHandleLaunchFromNotification();
			NotificationLogger.LogLevel = LogLevel.Warning;
			// Warnings go to log.Warn; any other level the logger reports goes to log.Error.
			NotificationLogger.LogHandler += (level, msg) => { if(level == LogLevel.Warning) log.Warn(msg); else log.Error(msg); };
		}

		private void OnDidBecomeActive()
		{
			CheckAndHandleLaunchFromNotification();
			// The launch is handled first, and then past entries are pruned and the platform queue
			// is cancelled while the app is in the foreground.
			UnscheduleAllLocalNotifications();
		}

		private void CheckAndHandleLaunchFromNotification()
		{
			string userInfo;

			if (Alsanor.Notifications.NotificationService.CheckForLaunchFromNotification(out userInfo))
			{
				localNotification.HandleLaunchFromNotification(userInfo);
			}
		}

		public void AddEnergyRefillNotification(DateTime fireAt)
        {
			var localNotificationVO = new LocalNotificationVO(LocalNotificationVO.Type.RefillEnergy, fireAt);
			localNotificationVO.body = localization.GetText("notification.local.energyrefill");
			AddLocalNotification(localNotificationVO);
		}

		public void AddOneDayRetentionNotification()
		{
			// The fire time is 23 hours after now in local time, converted to UTC like the other
			// VOs.
			var fireAt = DateTime.Now.AddHours(23).ToUniversalTime();

			var localNotificationVO = new LocalNotificationVO(LocalNotificationVO.Type.OneDayRetention, fireAt);
			localNotificationVO.body = localization.GetText("notification.local.retention1day");
			AddLocalNotification(localNotificationVO);
		}

		public void AddQuitAfterTutorialNotification()
		{
			var fireAt = DateTime.Now.AddHours(23).ToUniversalTime();

			// This shares the OneDayRetention type with the one-day retention and
			// not-connected-to-Facebook variants, so only the last of the three added is kept and
			// scheduled.
			var localNotificationVO = new LocalNotificationVO(LocalNotificationVO.Type.OneDayRetention, fireAt);
			localNotificationVO.body = localization.GetText("notification.local.quitaftertut");
			AddLocalNotification(localNotificationVO);
		}

		public void AddNotConnectedToFacebookNotification()
		{
			var fireAt = DateTime.Now.AddHours(23).ToUniversalTime();

			var localNotificationVO = new LocalNotificationVO(LocalNotificationVO.Type.OneDayRetention, fireAt);
			localNotificationVO.body = localization.GetText("notification.local.nonfacebook.1day");
			AddLocalNotification(localNotificationVO);
		}

		public void AddThreeDayRetentionNotification()
		{
			var fireAt = DateTime.Now.AddDays(3).ToUniversalTime();

			var localNotificationVO = new LocalNotificationVO(LocalNotificationVO.Type.ThreeDayRetention, fireAt);
			localNotificationVO.body = localization.GetText("notification.local.retention3days.new");
			AddLocalNotification(localNotificationVO);
		}

		public void AddSevenDayRetentionNotification()
		{
			var fireAt = DateTime.Now.AddDays(7).ToUniversalTime();

			var localNotificationVO = new LocalNotificationVO(LocalNotificationVO.Type.SevenDayRetention, fireAt);
			localNotificationVO.body = localization.GetText("notification.local.retention7days");
			AddLocalNotification(localNotificationVO);
		}

		public void AddAllContractsFinishedNotification(DateTime fireAt)
		{
			var localNotificationVO = new LocalNotificationVO(LocalNotificationVO.Type.AllContractractsFinished, fireAt);
			localNotificationVO.body = localization.GetText("notification.local.contractready");
			AddLocalNotification(localNotificationVO);
		}

		public void AddBuildingCompleteNotification(DateTime fireAt, IsoItem item)
		{
			var localNotificationVO = new LocalNotificationVO(LocalNotificationVO.Type.BuildingComplete, fireAt);
			var itemName = localization.GetText("iso.items." + item.Config.id);
			localNotificationVO.body = localization.GetText("notification.local.itemcomplete", new LocaParam("Item Name", itemName));
			localNotificationVO.data = Deeplink.CreateFocusOnItem(item).GetNotificationObject();
			AddLocalNotification(localNotificationVO);
		}

		public void AddUnlimitedEnergyExpiresNotification(DateTime unlimitedEnergyEndDate)
		{
			// Fires 30 minutes before unlimited energy ends, and only if that moment is more than
			// one minute after ppTime.UtcNow. An end 31 minutes away is skipped; one 32 minutes
			// away is stored.
			var fireAt = unlimitedEnergyEndDate.AddMinutes(-30);

			if ((fireAt - ppTime.UtcNow).TotalMinutes > 1)
			{
				var localNotificationVO = new LocalNotificationVO(LocalNotificationVO.Type.UnlimitedEnergy, fireAt);
				localNotificationVO.body = localization.GetText("notification.local.unlimitedenergy.purchased");
				AddLocalNotification(localNotificationVO, true);
			}
		}

		public void AddUnlimitedEnergyOfferNotification()
		{
			var offerDay = (DayOfWeek)energy.UnlimitedEnergyConfig.wday;
			var today = ppTime.Today;

			// Adding 7 before the modulo keeps the result between 0 and 6. With the offer on
			// Monday (1) and today Friday (5), (1 - 5 + 7) % 7 = 3 days; the same weekday gives 0,
			// meaning today.
			var daysUntilOfferDay = ((int)offerDay - (int)today.DayOfWeek + 7) % 7;
			// The fire time is 19 hours after the start of that day plus a random offset. If today
			// is the offer day and that time has passed, IsInFuture rejects it and nothing is
			// stored.
			var fireAt = today.AddDays(daysUntilOfferDay).AddHours(19).AddSeconds(GetRandomSecondsOffset());

			if (fireAt.IsInFuture())
			{
				var localNotificationVO = new LocalNotificationVO(LocalNotificationVO.Type.UnlimitedEnergyOffer, fireAt);
				localNotificationVO.body = localization.GetText("notification.local.unlimitedenergy.not_purchased");
				AddLocalNotification(localNotificationVO, true);
			}
		}

		public void AddDailyPuzzleNotifications(bool todayPlayable)
		{
			var locaKey = localization.GetText("notification.local.dailypuzzle");

            // The target is four hours before the next midnight, plus up to the random offset.
            var fireAt = DateTimeExtensions.NextMidnight(DateTime.Now).AddHours(-4).AddSeconds(GetRandomSecondsOffset());

			// Hours is the hour component of the span, not its total. At 17:00, with a target of
			// 20:00:30, Hours is 3, so the first fire moves to the next day. A target already
			// passed gives a negative span and is also moved.
			if ((fireAt - DateTime.Now).Hours < 4)
			{
				// add an extra day
				fireAt = fireAt.AddDays(1);
			}

			// Day 1 is stored only while today's puzzle is still playable. Days 2 and 3 always
			// follow at one-day steps from the target.
			if (todayPlayable)
			{
				var localNotificationVO = new LocalNotificationVO(LocalNotificationVO.Type.DailPuzzle_1, fireAt.ToUniversalTime());
				localNotificationVO.body = locaKey;
				AddLocalNotification(localNotificationVO);
			}

			fireAt = fireAt.AddDays(1);
			var localNotificationVO2 = new LocalNotificationVO(LocalNotificationVO.Type.DailPuzzle_2, fireAt.ToUniversalTime());
			localNotificationVO2.body = locaKey;
			AddLocalNotification(localNotificationVO2);

			fireAt = fireAt.AddDays(1);
			var localNotificationVO3 = new LocalNotificationVO(LocalNotificationVO.Type.DailPuzzle_3, fireAt.ToUniversalTime());
			localNotificationVO3.body = locaKey;
			AddLocalNotification(localNotificationVO3);
		}

		public void AddCollectionItemDeliveryNotification(string collectionId, int hoursToDeliver)
		{
			// Uses the device's UTC clock directly, with no server-time conversion.
			var fireAt = DateTime.UtcNow.AddHours(hoursToDeliver);
			var localNotificationVO = new LocalNotificationVO(LocalNotificationVO.Type.Collections, fireAt);
			var collectionLocaKey = "popup.collections." + collectionId;
			var collectionName = localization.GetText(collectionLocaKey);
			localNotificationVO.body = localization.GetText("notification.local.collection_delivered", new LocaParam("collection_name", collectionName));
			AddLocalNotification(localNotificationVO);
		}

		public virtual void AddTournamentStartNotification(DateTime tournamentStartTime, string sceneId)
		{
			var sceneName = localization.GetText("scene." + sceneId);
			// Tournament and event dates are stored with inServerTime true, so they are shifted
			// from server UTC to device UTC before storage.
			var localNotificationVO = new LocalNotificationVO(LocalNotificationVO.Type.TournamentStarted, tournamentStartTime.AddSeconds(GetRandomSecondsOffset()));
			localNotificationVO.body = localization.GetText("notification.local.tournament_start", new LocaParam("scene_name", sceneName));
			AddLocalNotification(localNotificationVO, true);
		}

		public void AddTournamentEndNotification(DateTime tournamentEndTime)
		{
			var localNotificationVO = new LocalNotificationVO(LocalNotificationVO.Type.TournamentEndsSoon, tournamentEndTime.AddSeconds(GetRandomSecondsOffset()));
			localNotificationVO.body = localization.GetText("notification.local.tournament_end");
			AddLocalNotification(localNotificationVO, true);
		}

		/// <summary>
		/// Active and upcoming events use separate sets of types, so both can be stored together
		/// without replacing each other.
		/// </summary>
		public void AddActiveEventNotifications(EventConfigEntry activeEventConfig)
		{
			AddEventStart(activeEventConfig, LocalNotificationVO.Type.EventStart);
			AddEventPostStart(activeEventConfig, LocalNotificationVO.Type.EventPostStart);
			AddEventAlmostDone(activeEventConfig, LocalNotificationVO.Type.EventAlmostDone);
			AddEventPreEnd(activeEventConfig, LocalNotificationVO.Type.EventPreEnd);
		}

		public void AddUpcomingEventNotifications(EventConfigEntry upcomingEventConfig)
		{
			AddEventStart(upcomingEventConfig, LocalNotificationVO.Type.NextEventStart);
			AddEventPostStart(upcomingEventConfig, LocalNotificationVO.Type.NextEventPostStart);
			AddEventAlmostDone(upcomingEventConfig, LocalNotificationVO.Type.NextEventAlmostDone);
			AddEventPreEnd(upcomingEventConfig, LocalNotificationVO.Type.NextEventPreEnd);
		}

		public void AddTestNotification()
        {
			var fireAt = DateTime.UtcNow.AddSeconds(60);
			var localNotificationVO = new LocalNotificationVO(LocalNotificationVO.Type.Test, fireAt);
			localNotificationVO.body = "Test Notification";
            localNotificationVO.data = Deeplink.CreateTestDeeplink().GetNotificationObject();
            log.Trace("notification", localNotificationVO);
			AddLocalNotification(localNotificationVO);
		}

		private void AddEventStart(EventConfigEntry eventConfig, LocalNotificationVO.Type type)
		{
			var localNotificationVO = new LocalNotificationVO(type, eventConfig.start.AddSeconds(GetRandomSecondsOffset()));
			localNotificationVO.body = localization.GetText("notification.local.event_start");

			AddLocalNotification(localNotificationVO, true);
		}

		private void AddEventPostStart(EventConfigEntry eventConfig, LocalNotificationVO.Type type)
		{
			var fireAt = eventConfig.start.AddDays(1);
			// Days counts whole days only. For a start on Monday 12:00 and an end on Thursday
			// 06:00, the fire time is Tuesday 12:00 with 1 day 18 hours left, so daysUntilEnd is 1
			// and the notification is stored. Less than a full day left skips it.
			var daysUntilEnd = (eventConfig.end - fireAt).Days;

			if (daysUntilEnd > 0)
			{
				var localNotificationVO = new LocalNotificationVO(type, fireAt.AddSeconds(GetRandomSecondsOffset()));
				var eventName = localization.GetText($"events.{eventConfig.theme}.title");
				localNotificationVO.body = localization.GetText("notification.local.1day_event", new LocaParam("number_day", daysUntilEnd), new LocaParam("event_name", eventName));

				AddLocalNotification(localNotificationVO, true);
			}
		}

		private void AddEventAlmostDone(EventConfigEntry eventConfig, LocalNotificationVO.Type type)
		{
			// Fires 18 hours before the event ends; AddEventPreEnd uses 3 hours.
			var fireAt = eventConfig.end.AddHours(-18).AddSeconds(GetRandomSecondsOffset());
			var localNotificationVO = new LocalNotificationVO(type, fireAt);
			var eventName = localization.GetText($"events.{eventConfig.theme}.title");
			localNotificationVO.body = localization.GetText("notification.local.3day_event.a", new LocaParam("event_name", eventName));

			AddLocalNotification(localNotificationVO, true);
		}

		private void AddEventPreEnd(EventConfigEntry eventConfig, LocalNotificationVO.Type type)
		{
			var fireAt = eventConfig.end.AddHours(-3).AddSeconds(GetRandomSecondsOffset());
			var localNotificationVO = new LocalNotificationVO(type, fireAt);
			localNotificationVO.body = localization.GetText("notification.local.3day_event.b");

			AddLocalNotification(localNotificationVO, true);
		}

		public void AddLocalNotification(LocalNotificationVO notification, bool inServerTime = false)
		{
			if(inServerTime)
			{
				// Only flagged callers are converted; unflagged fire times must already be in
				// device UTC.
				notification.fireAt = ppTime.ConvertFromUtcServerToUtcDeviceTime(notification.fireAt);
			}

			// Indexer assignment replaces any VO of the same type instead of throwing on a
			// duplicate key.
			notifications[notification.type] = notification;
		}

		public void ScheduleNotifications()
        {
			// Unscheduling first prunes past entries and cancels the platform queue. After that,
			// each enabled type with a stored VO is scheduled. Stored types that are disabled stay
			// in the dictionary but are not scheduled.
			UnscheduleAllLocalNotifications();

            IEnumerable<LocalNotificationVO.Type> enabledNotificationTypes = notificationOptions.GetEnabledNotificationTypes();
            foreach (LocalNotificationVO.Type type in enabledNotificationTypes)
			{
				if(notifications.ContainsKey(type))
				{
					localNotification.SetNotification(notifications[type]);
				}
			}
		}

		public void UnscheduleAllLocalNotifications()
		{
            // Past keys are collected first and removed after the loop, because removing from a
            // Dictionary while enumerating it throws.
            List<LocalNotificationVO.Type> pastNotifications = new List<LocalNotificationVO.Type>();
            foreach (KeyValuePair<LocalNotificationVO.Type, LocalNotificationVO> entry in notifications)
			{
				if(IsInDevicePast(entry.Value.fireAt))
				{
					pastNotifications.Add(entry.Key);
				}
			}
            foreach (LocalNotificationVO.Type notification in pastNotifications)
			{
				notifications.Remove(notification);
			}
            
			localNotification.DeleteAndClearNotifications();
		}

		private static bool IsInDevicePast(DateTime time)
		{
			// Compares against device UTC, which is why server-time fire times are converted when
			// they are added.
			return time < DateTime.UtcNow;
		}

		private double GetRandomSecondsOffset()
		{
			return PPAdapters.Random.Next(0, SECONDS_OFFSET_RANGE_MAX);
		}

		public string DebugOutput()
		{
			List<string> debugOutput = new List<string>();

			// Sorted by fire time; each VO is rendered by its ToString and separated by a blank
			// line.
			var orderedByFireDate = notifications
				.Select(i => i.Value)
				.OrderBy(n => n.fireAt);

			foreach (LocalNotificationVO notification in orderedByFireDate)
			{
				debugOutput.Add(notification.ToString());
			}

			return string.Join("\n\n", debugOutput.ToArray());
		}
	}
}
