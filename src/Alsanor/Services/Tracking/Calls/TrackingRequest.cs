using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine.Networking;

namespace Alsanor.Services.Tracking.Calls
{
	/// <summary>
	/// One call to the tracking endpoint: the call id and its parameters, posted as a JSON form field.
	/// </summary>
	public class TrackingRequest
	{
		readonly string callId;
		readonly Dictionary<string, object> parameters;

		public TrackingRequest(string callId, Dictionary<string, object> parameters)
		{
			this.callId = callId;
			this.parameters = parameters;
		}

		public IEnumerator Send(string url)
		{
			var fields = new Dictionary<string, string>
			{
				{ "call", callId },
				{ "data", JsonConvert.SerializeObject(parameters) }
			};
			using (var request = UnityWebRequest.Post(url, fields))
			{
				yield return request.Send();
			}
		}
	}
}
