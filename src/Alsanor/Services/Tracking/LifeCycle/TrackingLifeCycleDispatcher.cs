using UnityEngine;

namespace Alsanor.Services.Tracking.LifeCycle
{
	/// <summary>
	/// Ends the tracking session when the app goes to the background or quits, and starts a new one
	/// when it comes back.
	/// </summary>
	public class TrackingLifeCycleDispatcher : MonoBehaviour
	{
		const string APP_LINKS_LISTENER = "AppLinksListener";

		static string lastAppLink;

		/// <summary>
		/// Hands the link the app was opened with to the app links listener, once per link.
		/// </summary>
		public static void CheckAppLinks()
		{
			string link = Application.absoluteURL;
			if (string.IsNullOrEmpty(link) || link == lastAppLink)
			{
				return;
			}
			var listener = GameObject.Find(APP_LINKS_LISTENER);
			if (listener != null)
			{
				lastAppLink = link;
				listener.SendMessage("OnReceiveData", link);
			}
		}

		void OnApplicationPause(bool paused)
		{
			if (paused)
			{
				Tracking.EndSession();
			}
			else
			{
				Tracking.StartSession();
				CheckAppLinks();
			}
		}

		void OnApplicationQuit()
		{
			Tracking.EndSession();
		}
	}
}
