/*
 * Connects game notifications to the native notification library in both directions.
 * SetNotification stamps a notification's data with a lower-cased type id and its UTC fire time,
 * then builds platform settings that carry that data as JSON user info.
 * HandleLaunchFromNotification parses the same JSON back and records a click event, but only when
 * the app opens within five minutes after the stamped fire time. It then stores a deeplink and the
 * launch source on the session service. Both sides rely on the ID_KEY and FIREDATE_KEY entries, so
 * the two paths must stay in step.
 */
using System;
using PearlsPeril.Tracking;
using System.Collections.Generic;
using System.Globalization;
using PearlsPeril.GameState;
using PearlsPeril.Logging;
using Alsanor.MinMVC;
using Alsanor.Notifications;

namespace PearlsPeril.Shared
{
	public class LocalNotificationService
	{
		private const string NOTIFICATION_TITLE = "Pearl's Peril";
		private const string NOTIFICATION_TAG = "pearls_peril";
		private const string NOTIFICATION_ID_KEY = "ID_KEY";
		private const string NOTIFICATION_FIREDATE_KEY = "FIREDATE_KEY";

		[Inject] public SessionService sessionService;
		[Inject] public TrackingService trackingService;
		[Inject] public IPlayerPrefsService playerPrefsService;
        [Inject] public IPPTime ppTime;

		public void HandleLaunchFromNotification(string userInfo)
		{
			// A null or empty payload leaves the session's deeplink and launch source untouched.
			if (string.IsNullOrEmpty(userInfo))
			{
				return;
			}
			Dictionary<string, string> userInfoDict = UserInfoJsonToDictionary(userInfo);
			TrackLaunchFromNotification(userInfoDict);
			sessionService.deeplink =  Deeplink.FromNotification(userInfoDict);
			sessionService.SessionLaunchSource = AppLaunchSource.LOCAL_NOTIFICATION;
		}

        private void TrackLaunchFromNotification(Dictionary<string, string> userInfoDict)
		{
		    // A missing key or an unparsable date skips tracking without error. The invariant
		    // culture matches how AddTrackingInfoToData formatted the date.
		    if (!userInfoDict.ContainsKey(NOTIFICATION_ID_KEY) 
                || !userInfoDict.ContainsKey(NOTIFICATION_FIREDATE_KEY) 
                || !DateTime.TryParse(userInfoDict[NOTIFICATION_FIREDATE_KEY], CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime notificationFireDate))
		        return;
		    
		    // Don't track notifications that were triggered more that 5 minutes ago 
		    // if the app was resumed or is launched for another reason (like a deeplink while running)
		    var expireDate = notificationFireDate.AddMinutes(5);
		    var utcNow = ppTime.UtcNow;
            // The window is inclusive at both ends. With a fire date of 10:00:00, a launch between
            // 10:00:00 and 10:05:00 is tracked, while 09:59:59 or 10:05:01 is not.
            if(utcNow < notificationFireDate || utcNow > expireDate)
                return;
            
            // track the notification click event
		    string notificationId = userInfoDict[NOTIFICATION_ID_KEY];
		    // Both durations are sent as TotalSeconds. For example, a launch at 10:02:30 for a
		    // 10:00:00 fire date reports 150.
		    TimeSpan launchFromNotificationDuration = utcNow - notificationFireDate;
		    TimeSpan timeSinceLastSession = utcNow - playerPrefsService.Data.lastSessionEndDate;
            var paramDict = new Dictionary<string, object>()
            {
                { TrackingParameters.NOTIFICATION_ID, notificationId },
                { TrackingParameters.NOTIFICATION_SECONDS_UNTIL_CLICK, launchFromNotificationDuration.TotalSeconds },
                { TrackingParameters.NOTIFICATION_SECONDS_SINCE_LAST_SESSION, timeSinceLastSession.TotalSeconds }                
            };

		    trackingService.Track("notifications__clicked", paramDict);
		}
		public virtual void DeleteAndClearNotifications()
		{
			Alsanor.Notifications.NotificationService.ClearAll();
			Alsanor.Notifications.NotificationService.CancelAll();
		}

		public virtual void SetNotification(LocalNotificationVO notificationVO)
		{
			AddTrackingInfoToData(notificationVO);

			NotificationSettings notificationSettings = CreateNotification(notificationVO);
			Alsanor.Notifications.NotificationService.Schedule(notificationSettings);
		}

		private static void AddTrackingInfoToData(LocalNotificationVO notification)
		{
			// This writes into the caller's data dictionary and overwrites earlier values under
			// the same keys, so a rescheduled VO carries its latest fire time. RefillEnergy, for
			// example, is stored as refillenergy.
			notification.data[NOTIFICATION_ID_KEY] = notification.type.ToString().ToLower();
			notification.data[NOTIFICATION_FIREDATE_KEY] = notification.fireAt.ToUniversalTime().ToString(CultureInfo.InvariantCulture);
		}

		private static NotificationSettings CreateNotification(LocalNotificationVO notificationVO)
		{
			// Id is the integer value of the type. FireDate is handed to the scheduler in
			// device-local time, while the stamped FIREDATE_KEY stays in UTC.
			return new NotificationSettings
			{
				Id = (int) notificationVO.type,
				Body = notificationVO.body,
				FireDate = notificationVO.fireAt.ToLocalTime(),
				UserInfo = CreateUserInfoJson(notificationVO.data),
				AndroidSettings =
				{
					TickerText = NOTIFICATION_TITLE,
					Title = NOTIFICATION_TITLE,
					Tag = NOTIFICATION_TAG
				},
				IOSSettings =
				{
					BadgeCount = 1,
					LaunchImage = "notification_icon"
				},
			};
		}

		private static string CreateUserInfoJson(Dictionary<string, string> userInfo)
		{
			// Empty data yields an empty string rather than a JSON object, and
			// HandleLaunchFromNotification returns early on that value.
			return userInfo.Count == 0 ? string.Empty : PPAdapters.Json.ToJson(userInfo);
		}

		private static Dictionary<string, string> UserInfoJsonToDictionary(string userInfoJson)
		{
			return PPAdapters.Json.ToObject<Dictionary<string, string>>(userInfoJson);
		}
	}
}
