using UnityEngine;

namespace Alsanor.Services.Tracking.LifeCycle
{
	public static class TrackingLifeCycleDispatcher
	{
		private const string APP_LINKS_LISTENER = "AppLinksListener";

		/// <summary>
		/// Hands the link the app was opened with to the app links listener, as on a resume.
		/// </summary>
		public static void CheckAppLinks()
		{
			string link = Application.absoluteURL;
			GameObject listener = GameObject.Find(APP_LINKS_LISTENER);
			if (!string.IsNullOrEmpty(link) && listener != null)
			{
				listener.SendMessage("OnReceiveData", link);
			}
		}
	}
}
