/*
 * Builds a Unity WWWForm for backend requests: an optional payload goes in as JSON under "data"
 * with a "sig" signature, followed by the session id and any extra fields.
 */
using System.Collections.Generic;
using Alsanor.LitJSON;
using UnityEngine;
using System;

namespace PearlsPeril.Backend
{

	public static class WWWFormProvider
	{

		public static WWWForm CreateForm(object data = null, string sessionId = null, Dictionary<string, string> additionalFields = null)
		{
			WWWForm form = new WWWForm();
			if (data != null)
			{
				var post = JsonMapper.ToJson(data);
				if (data is HOSceneFinishData)
				{
					// The renaming happens before signing, so "sig" matches the JSON text exactly
					// as posted.
					post = post.Replace("__eventHack__", "event");
				}

				form.AddField("data", post);              
				form.AddField("sig", SignatureProvider.GetDataSignature(post, sessionId));
			}
			if (!string.IsNullOrEmpty(sessionId))
			{
				form.AddField("session_id", sessionId);
			}

			if (additionalFields != null)
			{
				foreach (var keyValuePair in additionalFields)
				{
					form.AddField(keyValuePair.Key, keyValuePair.Value);
				}
			}
			return form;
		}
	}
}
