// Stand-in for the Facebook SDK (Facebook.Unity): no account. Init succeeds; login answers cancelled and the
// Graph API answers an error, unless a test's own call set a signed-in player with FB.StandIn.SignIn; a request dialog is
// closed unsent unless a test's own call has the player send it (FB.StandIn.SendsRequests).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Facebook.Unity
{
	public delegate void InitDelegate();

	public delegate void HideUnityDelegate(bool isUnityShown);

	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod
	{
		GET,
		DELETE
	}

	public enum OGActionType
	{
		SEND,
		ASKFOR
	}

	public class AccessToken
	{
		public AccessToken(string tokenString, string userId, IEnumerable<string> permissions)
		{
			TokenString = tokenString;
			UserId = userId;
			Permissions = permissions.ToList();
		}

		public static AccessToken CurrentAccessToken { get; internal set; }

		public string TokenString { get; private set; }

		public string UserId { get; private set; }

		public IEnumerable<string> Permissions { get; private set; }
	}

	public static class FB
	{
		public static string GraphApiVersion { get; set; } = "v2.9";

		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
		{
			IsInitialized = true;
			onInitComplete?.Invoke();
		}

		public static void ActivateApp() { }

		public static void LogOut()
		{
			AccessToken.CurrentAccessToken = null;
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			LogIn(permissions, callback);
		}

		public static void LogInWithPublishPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			LogIn(permissions, callback);
		}

		static void LogIn(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			if (StandIn.Player == null)
			{
				callback?.Invoke(new FacebookResult(new JObject { ["cancelled"] = true }, true));
				return;
			}
			var granted = (AccessToken.CurrentAccessToken?.Permissions ?? StandIn.BasePermissions).Union(permissions ?? new string[0]);
			AccessToken.CurrentAccessToken = new AccessToken(StandIn.Token, StandIn.UserId, granted);
			callback?.Invoke(new FacebookResult(new JObject
			{
				["access_token"] = StandIn.Token,
				["user_id"] = StandIn.UserId,
				["granted_permissions"] = string.Join(",", granted)
			}, false));
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
		{
			callback?.Invoke(IsLoggedIn
				? StandIn.Graph(query, method)
				: FacebookResult.Failure("An active access token must be used to query information about the current user."));
		}

		// The request dialog is closed without sending: the result is cancelled, unless a test's own call has the player send it.
		public static void AppRequest(string message, OGActionType actionType, string objectId, IEnumerable<string> to = null,
			string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
		{
			callback?.Invoke(StandIn.Requested(to));
		}

		public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null,
			IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "",
			FacebookDelegate<IAppRequestResult> callback = null)
		{
			callback?.Invoke(StandIn.Requested(to));
		}

		// The account a test's own call sets up: its player, token and friends, which login and the Graph API answer with.
		public static class StandIn
		{
			internal static readonly string[] BasePermissions = { "public_profile", "email", "user_friends" };
			internal static JObject Player;
			internal static JArray Friends;
			internal static string Token;
			internal static string UserId { get { return (string)Player["id"]; } }

			// Signs a player in: friendsJson is a JSON array of Graph users ({"id", "name", "first_name", "picture"...}).
			public static void SignIn(string userId, string name, string token, string friendsJson)
			{
				Player = User(userId, name);
				Friends = JArray.Parse(string.IsNullOrEmpty(friendsJson) ? "[]" : friendsJson);
				Token = token;
				AccessToken.CurrentAccessToken = new AccessToken(token, userId, BasePermissions);
			}

			/// Whether the player sends a request dialog (to the friends it names) rather than closing it.
			public static bool SendsRequests;

			internal static FacebookResult Requested(IEnumerable<string> to)
			{
				return SendsRequests ? new FacebookResult(new JObject { ["request"] = "1", ["to"] = string.Join(",", to ?? new string[0]) }, false) : new FacebookResult(new JObject { ["cancelled"] = true }, true);
			}

			// Signs the test's player out again, so that the next run starts with no account.
			public static void SignOut()
			{
				SendsRequests = false;
				Player = null;
				Friends = null;
				Token = null;
				AccessToken.CurrentAccessToken = null;
			}

			static JObject User(string id, string name)
			{
				return new JObject
				{
					["id"] = id,
					["name"] = name,
					["first_name"] = name.Split(' ')[0],
					["picture"] = Silhouette()
				};
			}

			static JObject Silhouette()
			{
				return new JObject { ["data"] = new JObject { ["is_silhouette"] = true, ["url"] = "" } };
			}

			internal static FacebookResult Graph(string query, HttpMethod method)
			{
				string[] parts = query.TrimStart('/').Split(new[] { '?' }, 2);
				string[] path = parts[0].Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
				var args = (parts.Length > 1 ? parts[1] : "").Split('&').Where(a => a.Contains("="))
					.ToDictionary(a => a.Substring(0, a.IndexOf('=')), a => Uri.UnescapeDataString(a.Substring(a.IndexOf('=') + 1)));

				// Only reads are answered: there are no app requests or posts here to delete or write.
				if (method != HttpMethod.GET)
					return FacebookResult.Failure("Unsupported " + method + " request: " + query);

				if (path.Length == 0 && args.TryGetValue("ids", out string ids))
				{
					var users = new JObject();
					foreach (string id in ids.Split(','))
					{
						JToken user = Find(id);
						if (user != null)
							users[id] = user;
					}
					return new FacebookResult(users, false);
				}
				JToken subject = path.Length > 0 ? Find(path[0]) : null;
				if (subject == null)
					return FacebookResult.Failure("Unsupported get request. Object with ID '" + parts[0] + "' does not exist.");
				if (path.Length == 1)
					return new FacebookResult((JObject)subject, false);

				switch (path[1])
				{
					case "permissions":
						return new FacebookResult(new JObject
						{
							["data"] = new JArray(AccessToken.CurrentAccessToken.Permissions.Select(p => new JObject { ["permission"] = p, ["status"] = "granted" }))
						}, false);
					case "friends":
						int offset = args.TryGetValue("offset", out string o) ? int.Parse(o) : 0;
						int limit = args.TryGetValue("limit", out string l) ? int.Parse(l) : 25;
						return new FacebookResult(new JObject
						{
							["data"] = new JArray(subject == Player ? Friends.Skip(offset).Take(limit) : Enumerable.Empty<JToken>()),
							["summary"] = new JObject { ["total_count"] = subject == Player ? Friends.Count : 0 }
						}, false);
					case "invitable_friends":
					case "apprequests":
						return new FacebookResult(new JObject { ["data"] = new JArray() }, false);
					case "picture":
						if (args.TryGetValue("redirect", out string redirect) && redirect == "false")
							return new FacebookResult((JObject)(subject["picture"] ?? Silhouette()), false);
						return FacebookResult.Failure("The stand-in has no pictures to download.");
				}
				return FacebookResult.Failure("Unknown path components: /" + string.Join("/", path.Skip(1)));
			}

			static JToken Find(string id)
			{
				if (id == "me" || id == UserId)
					return Player;
				return Friends.FirstOrDefault(f => (string)f["id"] == id);
			}
		}
	}
}
