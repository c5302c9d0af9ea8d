/*
 * Supplies per-request monitoring records. Each GetWebRequestInfo call returns a new
 * WebRequestInfo, so requests share no state, and the request sender sets its fields directly as a
 * request proceeds.
 */
using System;
using PearlsPeril.Backend;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

namespace PearlsPeril
{
	public class WebRequestMonitor
	{

		/// <summary>
		/// Creates a new monitoring info. This is used by the backend system.
		/// </summary>
		public static WebRequestInfo GetWebRequestInfo(WebRequestInfoType tracking, string url = null)
		{
			return new WebRequestInfo();
		}
	}

	/// <summary>
	/// In UnityRequestSender, timedOut is set on abort, exceptionThrown just before a throw, and
	/// retryAttempts once per attempt that actually sent a request.
	/// </summary>
	public class WebRequestInfo
	{
		/// <summary>
		/// Whether this request has timed out.
		/// </summary>
		/// <value><c>true</c> if timed out; otherwise, <c>false</c>.</value>
		public bool timedOut;

		/// <summary>
		/// The exception that was thrown during this request.
		/// </summary>
		public Exception exceptionThrown;

		/// <summary>
		/// The number of retry attempts caused by an error.
		/// </summary>
		public int retryAttempts;

		/// <summary>
		/// The url associated with this request.
		/// </summary>
		public string url;
		
		public void UpdateProgress(UnityWebRequest request)
		{
		}

		public void UpdateProgress(WWW request)
		{

		}

		public void Update(UnityWebRequest request)
		{
		}

		public void Update(WWW request, Exception error, bool timeoutReached)
		{
		}
	}
}
