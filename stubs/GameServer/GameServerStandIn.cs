// Stand-in for the game's server: HTTP on 127.0.0.1, one player's state in memory, plus the config and manifest it serves.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class GameServerStandIn
	{
		const string ConfigPath = "/config/config_patched.json";
		const string ManifestPath = "/manifest.json";

		readonly object gate = new object();
		readonly JObject config = ServerData.CurrentConfig();
		readonly Dictionary<string, string> tokens = new Dictionary<string, string>();
		HttpListener listener;
		JObject user;
		string sessionId;
		string playerId;
		bool facebookPlayer;
		int createdAt;

		public string Url { get; private set; }

		/// The file that keeps the player between starts, as a server keeps its players; without one, the player lives
		/// in memory only.
		public string StateFile;

		/// Each request the game made, as "METHOD path status".
		public event Action<string> Logged;

		/// Listens at the base URL that the game's settings name (EnvironmentConfig.backendUrl).
		public void Start(string url)
		{
			Url = url.TrimEnd('/');
			if (File.Exists(StateFile))
			{
				var state = JObject.Parse(File.ReadAllText(StateFile));
				user = state["user"] as JObject;
				tokens.Clear();
				foreach (var token in (JObject)state["tokens"])
					tokens[token.Key] = (string)token.Value;
				createdAt = (int)state["created_at"];
			}
			listener = new HttpListener();
			listener.Prefixes.Add(Url + "/");
			listener.Start();
			var own = listener;
			new Thread(() => Serve(own)) { IsBackground = true }.Start();
		}

		public void Stop()
		{
			listener?.Close();
			listener = null;
		}

		void Serve(HttpListener own)
		{
			while (own.IsListening)
			{
				HttpListenerContext context;
				try { context = own.GetContext(); }
				catch (Exception) { return; }
				if (context.Request.IsWebSocketRequest) ThreadPool.QueueUserWorkItem(_ => Listen(context));
				else ThreadPool.QueueUserWorkItem(_ => Answer(context));
			}
		}

		void Answer(HttpListenerContext context)
		{
			int status = 200;
			string body;
			try
			{
				var request = context.Request;
				var form = HttpUtility.ParseQueryString(new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd());
				form.Add(request.QueryString);
				lock (gate)
				{
					body = Route(request.HttpMethod, request.Url.AbsolutePath, form);
					if (StateFile != null && request.HttpMethod == "POST")
						File.WriteAllText(StateFile, new JObject { ["user"] = user, ["tokens"] = JObject.FromObject(tokens), ["created_at"] = createdAt }.ToString());
				}
			}
			catch (Refusal refusal)
			{
				status = refusal.Status;
				body = refusal.Message;
			}
			catch (Exception ex)
			{
				status = 500;
				body = ex.Message;
			}
			Logged?.Invoke(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " + status);
			try
			{
				var bytes = Encoding.UTF8.GetBytes(body);
				context.Response.StatusCode = status;
				context.Response.ContentType = "application/json";
				context.Response.ContentLength64 = bytes.Length;
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
			}
			catch (Exception) { }
		}

		string Route(string method, string path, NameValueCollection form)
		{
			if (method == "GET")
			{
				if (path == ConfigPath) return config.ToString(Formatting.None);
				if (path == ManifestPath) return Manifest();
				if (path.StartsWith("/assets/") && Assets().TryGetValue(path.Substring(8), out string asset)) return asset;
				if (path.StartsWith("/predictions/")) return PredictionsReply(path.Substring(13), form["name"]);
				throw new Refusal(404, "no such file");
			}
			// While the served features switch maintenance on, the server is down and says so.
			if (Section("features") is JArray features && features.Any(f => (string)f["id"] == "maintenance" && (bool)f["enabled"])) return "TheServerIsDownAndWeAreWorkingOnIt";
			switch (path)
			{
				case "/android/bootstrap": return Bootstrap();
				case "/android/init": return Init();
				case "/android/setup": return Setup(form["user_id"], form["sig"], false);
				case "/android/fbinit": return FacebookInit(form["facebook_id"], form["dev_user_id"]);
				case "/android/fbsetup": return Setup(form["facebook_id"], form["sig"], true);
			}
			var parts = path.TrimStart('/').Split('/', 3);
			if (parts.Length < 3 || !int.TryParse(parts[1], out _)) throw new Refusal(404, "no such route");
			if (sessionId == null || parts[0] != sessionId) throw new Refusal(401, "invalid session token");
			var text = form["data"];
			if (text != null && form["sig"] != Md5(text + sessionId)) throw new Refusal(400, "invalid signature");
			var data = text == null ? new JObject() : JToken.Parse(text) as JObject ?? new JObject();
			var reply = Session(parts[2], data, form);
			return reply is string plain ? plain : JsonConvert.SerializeObject(reply);
		}

		string Manifest()
		{
			var entry = new { url = Url + ConfigPath, fileVersion = 1, fileSize = Encoding.UTF8.GetByteCount(config.ToString(Formatting.None)), crc = "" };
			var manifest = new Dictionary<string, object[]> { [ConfigPath.TrimStart('/')] = new object[] { entry } };
			foreach (var asset in Assets())
				manifest[asset.Key] = new object[] { new { url = Url + "/assets/" + asset.Key, fileVersion = 1, fileSize = Encoding.UTF8.GetByteCount(asset.Value), crc = "" } };
			return JsonConvert.SerializeObject(manifest);
		}

		/// The files besides the config, with the island's blank bundles for the items of the served config, named as the
		/// game asks for them, each naming its sprites (one per line, "id.category.name[.levelN|.locked]"): the shared
		/// ones of plants and of decorations, at level 0 (and their first-session variants), and one per level of each
		/// building or monument, plus a monument's locked one.
		Dictionary<string, string> Assets()
		{
			var assets = new Dictionary<string, string>(ServerData.Assets);
			var shared = new Dictionary<string, string> { ["1"] = "", ["2"] = "" };
			var bundles = new Dictionary<string, string>();
			foreach (var item in Section("definitions_iso_items") as JArray ?? new JArray())
			{
				int category = Category((string)item["category"]);
				string sprite = $"{item["id"]}.{category}.{((string)item["name"])?.Replace(' ', '_')}";
				if (category < 3)
					shared[category.ToString()] += sprite + ".level0\n";
				else
				{
					for (int level = 0; level < ((item["level"] as JArray)?.Count ?? 1); level++) bundles[$"{category}_{item["id"]}_level{level}"] = $"{sprite}.level{level}\n";
					if (category == 4) bundles[$"{category}_{item["id"]}_locked"] = sprite + ".locked\n";
				}
			}
			foreach (var bundle in shared)
			{
				bundles[bundle.Key] = bundle.Value;
				bundles[bundle.Key + "_funnel"] = bundle.Value;
			}
			foreach (var bundle in bundles) assets[$"iso_items/iso_{bundle.Key}.hd"] = bundle.Value;
			return assets;
		}

		static int Category(string name) => name switch { "plants" => 1, "decorations" or "rewardables" => 2, "buildings" => 3, "monuments" => 4, _ => 0 };

		string Bootstrap()
		{
			return JsonConvert.SerializeObject(new
			{
				min_version = "0.0.0",
				patched_config_url = Url + ConfigPath,
				polly_url = "ws" + Url.Substring(4) + "/polly",
				magic_8_ball_host = Url,
				sbs_manifest_primary_url = Url + ManifestPath,
				sbs_manifest_secondary_url = Url + ManifestPath,
				sbs_assets_fallback_host = new Uri(Url).Host,
				use_old_authentication = false,
				service_status = new Dictionary<string, Dictionary<string, string>>(),
			});
		}

		string Init()
		{
			string id = (100001 + tokens.Count).ToString();
			tokens[id] = Guid.NewGuid().ToString("N");
			user = null;
			return JsonConvert.SerializeObject(new { user_id = id, token = tokens[id] });
		}

		string FacebookInit(string facebookId, string deviceUserId)
		{
			if (string.IsNullOrEmpty(facebookId)) throw new Refusal(400, "facebook_id missing");
			if (!tokens.ContainsKey(facebookId)) tokens[facebookId] = Guid.NewGuid().ToString("N");
			int devicePrestige = user != null && deviceUserId != null && tokens.ContainsKey(deviceUserId) ? (int)user["prestige"] : 0;
			return JsonConvert.SerializeObject(new { token = tokens[facebookId], dev_user_prestige = devicePrestige });
		}

		string Setup(string id, string sig, bool facebook)
		{
			if (string.IsNullOrEmpty(id)) throw new Refusal(400, "user id missing");
			if (Merged.Contains(id)) return JsonConvert.SerializeObject(new { error = "user_merged" });
			if (tokens.TryGetValue(id, out var token) && sig != Md5(id + "gnine" + token))
			{
				return JsonConvert.SerializeObject(new { error = "invalid_signature" });
			}
			playerId = id;
			facebookPlayer = facebook;
			sessionId = Guid.NewGuid().ToString("N");
			return JsonConvert.SerializeObject(new { session_id = sessionId });
		}

		object StartReply(NameValueCollection form)
		{
			var abTests = new JObject();
			foreach (var pair in (form["abtest"] ?? "").Split('|', StringSplitOptions.RemoveEmptyEntries))
			{
				var keyValue = pair.Split(':', 2);
				if (keyValue.Length == 2) abTests[keyValue[0]] = keyValue[1];
			}
			var player = Player;
			int days = (Now - createdAt) / 86400;
			player["server_time"] = Now;
			player["days_since_install"] = days;
			player["ab_tests"] = abTests;
			player["adventure_clubs"]["quest_rewards"] = QuestPlan["rewards"].DeepClone();
			return new JObject
			{
				["user"] = player, ["auto_sales"] = Sales, ["activity_segment"] = 0, ["ab_tests"] = abTests, ["buyer_segment"] = 0,
				["days_since_install"] = days, ["last_purchase"] = player["last_purchase"] ?? 0, ["last_purchase_amount"] = 0, ["money_spent_total"] = player["money_spent_total"] ?? 0,
			};
		}

		/// The device accounts merged into a Facebook account, as a sync of the chosen game state merges its device account;
		/// a test's own call may add one, as a sync on another device would.
		public readonly HashSet<string> Merged = new HashSet<string>();

		/// The sales it runs (the start reply's auto_sales), less the one the player bought in; a test's own call may add them.
		public readonly JArray Sales = new JArray();

		/// The prediction host's models for this player, name to value; a test's own call may set them.
		public readonly Dictionary<string, string> Predictions = new Dictionary<string, string>();

		string PredictionsReply(string id, string name)
		{
			var models = id == playerId ? Predictions.Where(p => name == null || p.Key == name).Select(p => new { name = p.Key, value = p.Value }).ToArray() : new object[0];
			return JsonConvert.SerializeObject(new { time = Now, models });
		}

		/// The config it serves; a test's own call may change it before the game downloads it.
		public JObject Config => config;

		/// The player's state; a test's own call may change it before the game reads it.
		public JObject Player
		{
			get
			{
				if (user == null)
				{
					user = JObject.Parse(ServerData.NewPlayer);
					createdAt = Now;
				}
				return user;
			}
		}

		static int Now => (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();

		static string Md5(string text) => Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(text ?? "")));

		class Refusal : Exception
		{
			public readonly int Status;

			public Refusal(int status, string message) : base(message) { Status = status; }
		}
	}
}
