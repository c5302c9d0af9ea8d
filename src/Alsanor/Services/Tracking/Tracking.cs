using System;
using System.Collections;
using System.Collections.Generic;
using Alsanor.Services.Tracking.Calls;
using Alsanor.Services.Tracking.LifeCycle;
using Alsanor.Services.Tracking.Parameters;
using Alsanor.Tracking.Constants;
using UnityEngine;

namespace Alsanor.Services.Tracking
{
	/// <summary>
	/// Sends tracking calls to the tracking url. Calls made before Init wait and leave in order once
	/// Init has run; with no url set nothing is sent. One-time calls (install, attribution) leave only
	/// until they are marked as sent.
	/// </summary>
	public static class Tracking
	{
		const string SENT_KEY = "tracking_sent_";

		public static Parameters.Environment Environment = Parameters.Environment.NotSet;
		public static SessionTracker.SessionTracker.SessionStartCallback onSessionStart;
		public static Action<Dictionary<string, object>> onSessionEnd;
		public static readonly IParameterProvider baseParameters = new BaseParameters();
		public static readonly SessionTracker.SessionTracker sessionTracker = new SessionTracker.SessionTracker();

		static string url;
		static MonoBehaviour host;
		static readonly Queue<TrackingRequest> waiting = new Queue<TrackingRequest>();

		public static void Init(string trackingUrl, MonoBehaviour trackingHost)
		{
			url = trackingUrl;
			host = trackingHost;
			if (host.GetComponent<TrackingLifeCycleDispatcher>() == null)
			{
				host.gameObject.AddComponent<TrackingLifeCycleDispatcher>();
			}
			if (!IsSent(CallId.APP_INSTALL))
			{
				Track(CallId.APP_INSTALL, new Dictionary<string, object>());
				MarkAsSent(CallId.APP_INSTALL);
			}
			host.StartCoroutine(StartSessionNextFrame());
			while (waiting.Count > 0)
			{
				Send(waiting.Dequeue());
			}
		}

		/// <summary>
		/// The session starts a frame after Init, once its caller has set the session callbacks and
		/// the environment.
		/// </summary>
		static IEnumerator StartSessionNextFrame()
		{
			yield return null;
			StartSession();
		}

		public static void Track(string callId, Dictionary<string, object> parameters)
		{
			var data = new Dictionary<string, object>(parameters);
			baseParameters.AddParametersTo(data);
			sessionTracker.AddParametersTo(data);
			var request = new TrackingRequest(callId, data);
			if (host == null)
			{
				waiting.Enqueue(request);
			}
			else
			{
				Send(request);
			}
		}

		public static void MarkAsSent(string callId)
		{
			PlayerPrefs.SetInt(SENT_KEY + callId, 1);
			PlayerPrefs.Save();
		}

		static bool IsSent(string callId)
		{
			return PlayerPrefs.GetInt(SENT_KEY + callId, 0) == 1;
		}

		static void Send(TrackingRequest request)
		{
			if (!string.IsNullOrEmpty(url))
			{
				host.StartCoroutine(request.Send(url));
			}
		}

		internal static void StartSession()
		{
			sessionTracker.StartSession();
			var data = new Dictionary<string, object>();
			if (onSessionStart == null || onSessionStart(data))
			{
				Track(CallId.SESSION_START, data);
			}
		}

		internal static void EndSession()
		{
			if (!sessionTracker.IsRunning)
			{
				return;
			}
			var data = sessionTracker.EndSession();
			if (onSessionEnd != null)
			{
				onSessionEnd(data);
			}
			Track(CallId.SESSION_END, data);
		}
	}
}
