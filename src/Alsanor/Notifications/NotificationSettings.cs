/*
 * Plain data for one notification: shared id, text, fire time and user info, plus Android and iOS
 * extras in sub-objects that are always present.
 */
using System;

namespace Alsanor.Notifications
{
	public class NotificationSettings
	{
		public int Id;
		public string Body;
		public DateTime FireDate;
		public string UserInfo;
		public readonly Android AndroidSettings = new Android();
		public readonly IOS IOSSettings = new IOS();

		public class Android
		{
			public string TickerText;
			public string Title;
			public string Tag;
		}

		public class IOS
		{
			public int BadgeCount;
			public string LaunchImage;
		}
	}
}
