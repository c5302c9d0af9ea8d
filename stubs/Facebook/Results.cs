// Stand-in for the Facebook SDK (Facebook.Unity): the results its calls hand to their callbacks, read from the raw JSON.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Facebook.Unity
{
	public interface IResult
	{
		string Error { get; }

		IDictionary<string, object> ResultDictionary { get; }

		string RawResult { get; }

		bool Cancelled { get; }
	}

	public interface IGraphResult : IResult
	{
		Texture2D Texture { get; }
	}

	public interface ILoginResult : IResult
	{
		AccessToken AccessToken { get; }
	}

	public interface IAppRequestResult : IResult
	{
		string RequestID { get; }

		IEnumerable<string> To { get; }
	}

	class FacebookResult : IGraphResult, ILoginResult, IAppRequestResult
	{
		public FacebookResult(JObject raw, bool cancelled)
		{
			RawResult = raw.ToString(Newtonsoft.Json.Formatting.None);
			ResultDictionary = (IDictionary<string, object>)Plain(raw);
			Cancelled = cancelled;
			if (!cancelled && raw["access_token"] != null)
				AccessToken = AccessToken.CurrentAccessToken;
		}

		public static FacebookResult Failure(string message)
		{
			var raw = new JObject { ["error"] = new JObject { ["message"] = message, ["type"] = "OAuthException" } };
			return new FacebookResult(raw, false) { Error = message };
		}

		public string Error { get; private set; }

		public IDictionary<string, object> ResultDictionary { get; private set; }

		public string RawResult { get; private set; }

		public bool Cancelled { get; private set; }

		/// <summary>
		/// Always null in this stub, unlike the SDK, whose graph results carry the downloaded image
		/// when a call fetches a picture.
		/// </summary>
		public Texture2D Texture { get { return null; } }

		public AccessToken AccessToken { get; private set; }

		public string RequestID { get { return ResultDictionary.TryGetValue("request", out object id) ? id as string : null; } }

		public IEnumerable<string> To
		{
			get { return ResultDictionary.TryGetValue("to", out object to) ? ((string)to).Split(',') : null; }
		}

		static object Plain(JToken token)
		{
			switch (token)
			{
				case JObject o:
					return o.Properties().ToDictionary(p => p.Name, p => Plain(p.Value));
				case JArray a:
					return a.Select(Plain).ToList();
				default:
					return ((JValue)token).Value;
			}
		}
	}
}
