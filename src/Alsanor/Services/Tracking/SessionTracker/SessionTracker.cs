using System;
using System.Collections.Generic;
using Alsanor.Services.Tracking.Parameters;
using UnityEngine;

namespace Alsanor.Services.Tracking.SessionTracker
{
	/// <summary>
	/// Counts the sessions of the install and times the running one; each call carries the session's id,
	/// number and age.
	/// </summary>
	public class SessionTracker : IParameterProvider
	{
		/// <summary>
		/// Fills in the session start call; returning false leaves the call unsent.
		/// </summary>
		public delegate bool SessionStartCallback(Dictionary<string, object> sessionStartParameters);

		const string SESSION_COUNT_KEY = "tracking_session_count";

		string sessionId;
		DateTime sessionStart;

		public int SessionCount
		{
			get { return PlayerPrefs.GetInt(SESSION_COUNT_KEY, 0); }
		}

		public bool IsRunning
		{
			get { return sessionId != null; }
		}

		public void StartSession()
		{
			PlayerPrefs.SetInt(SESSION_COUNT_KEY, SessionCount + 1);
			PlayerPrefs.Save();
			sessionId = Guid.NewGuid().ToString("N");
			sessionStart = DateTime.UtcNow;
		}

		public Dictionary<string, object> EndSession()
		{
			var data = new Dictionary<string, object>();
			AddParametersTo(data);
			sessionId = null;
			return data;
		}

		public void AddParametersTo(Dictionary<string, object> data)
		{
			if (!IsRunning)
			{
				return;
			}
			data["session_id"] = sessionId;
			data["session_count"] = SessionCount;
			data["session_seconds"] = (int)(DateTime.UtcNow - sessionStart).TotalSeconds;
		}
	}
}
