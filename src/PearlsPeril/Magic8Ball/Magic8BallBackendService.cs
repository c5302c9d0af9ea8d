using System;
using System.Collections;
using UnityEngine;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using PearlsPeril.GameState;
using PearlsPeril.Shared;

namespace PearlsPeril.Magic8Ball
{
	/// <summary>
	/// Asks the prediction host named by the bootstrap reply for the player's predictions, all of
	/// them or the one named. A failed or late answer ends the request with an error.
	/// </summary>
	public class Magic8BallBackendService : IMagic8BallBackendService
	{
		[Inject]
		public IWooroutineRunner wooroutineRunner;

		[Inject]
		public IBootstrapModel bootstrapModel;

		[Inject]
		public IPlayerPrefsService playerPrefsService;

		[Inject]
		public IJsonParser jsonParser;

		public Wooroutine<Magic8BallResponse> RequestPredictions(string name = null, int timeoutInSeconds = 10)
		{
			return wooroutineRunner.StartWooroutine<Magic8BallResponse>(RequestRoutine(name, timeoutInSeconds));
		}

		IEnumerator RequestRoutine(string name, int timeoutInSeconds)
		{
			string url = string.Format("{0}/predictions/{1}", bootstrapModel.Magic8BallUrl, WWW.EscapeURL(playerPrefsService.Auth.userId));
			if (name != null)
			{
				url += "?name=" + WWW.EscapeURL(name);
			}

			using (var www = new WWW(url))
			{
				float giveUpAt = Time.realtimeSinceStartup + timeoutInSeconds;
				while (!www.isDone)
				{
					if (Time.realtimeSinceStartup > giveUpAt)
					{
						throw new TimeoutException("magic 8 ball: no answer within " + timeoutInSeconds + " s");
					}
					yield return null;
				}

				if (!string.IsNullOrEmpty(www.error))
				{
					throw new Exception("magic 8 ball: " + www.error);
				}

				yield return jsonParser.ToObject<Magic8BallResponse>(www.text);
			}
		}
	}
}
