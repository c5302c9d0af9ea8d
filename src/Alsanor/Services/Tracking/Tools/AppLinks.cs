using System;

namespace Alsanor.Services.Tracking.Tools
{
	/// <summary>
	/// Passes on the links the app is opened with; the first listener sets up the link receiver.
	/// </summary>
	public static class AppLinks
	{
		static Action<string> onAppLink;

		public static event Action<string> OnAppLink
		{
			add
			{
				Alsanor.AppLinks.AppLinks.Init(link => onAppLink?.Invoke(link));
				onAppLink += value;
			}
			remove
			{
				onAppLink -= value;
			}
		}

		/// <summary>
		/// The event of a link is its host, e.g. "gift" for "pearlsperil://gift?gift_link=abc".
		/// </summary>
		public static string GetEventType(Uri uri)
		{
			return uri.Host;
		}
	}
}
