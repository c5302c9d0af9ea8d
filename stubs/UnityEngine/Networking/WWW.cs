// Stand-in for the Unity engine: WWW downloads, WWWForm and the bundle cache settings; the downloads are real HTTP.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		readonly HttpTransfer transfer;
		AssetBundle bundle;

		public WWW(string url) : this(url, null, new Dictionary<string, string>()) { }

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			var sent = new Dictionary<string, string>(headers ?? new Dictionary<string, string>(), StringComparer.OrdinalIgnoreCase);
			if (postData != null && !sent.ContainsKey("Content-Type"))
				sent["Content-Type"] = "application/x-www-form-urlencoded";
			transfer = new HttpTransfer(postData == null ? "GET" : "POST", url, postData, sent, null);
		}

		/// <summary>
		/// The crc is ignored and the file is always downloaded again; only url#version is recorded
		/// for IsVersionCached, while Unity loads an already cached version from disk.
		/// </summary>
		public static WWW LoadFromCacheOrDownload(string url, int version, uint crc)
		{
			Caching.cached.Add(url + "#" + version);
			return new WWW(url);
		}

		public static string EscapeURL(string s) { return HttpTransfer.Escape(s); }

		public string url { get; }

		public ThreadPriority threadPriority { get; set; } = ThreadPriority.Normal;

		public bool isDone { get { return transfer.isDone; } }

		public override bool keepWaiting { get { return !transfer.isDone; } }

		public float progress { get { return transfer.progress; } }

		public int bytesDownloaded { get { return (int)transfer.bytesReceived; } }

		public string error
		{
			get
			{
				if (!transfer.isDone)
					return null;
				if (transfer.failure != null)
					return transfer.failure;
				return transfer.status >= 400 ? transfer.status + " " + transfer.reason : null;
			}
		}

		public byte[] bytes { get { return transfer.body; } }

		/// <summary>
		/// Returns Placeholders.Asset for the url and uses neither the downloaded bytes nor the
		/// arguments, while Unity decodes the download into a clip.
		/// </summary>
		public AudioClip GetAudioClip(bool threeD, bool stream, AudioType audioType) { return (AudioClip)Placeholders.Asset(typeof(AudioClip), url); }

		public AudioClip GetAudioClipCompressed(bool threeD, AudioType audioType) { return GetAudioClip(threeD, false, audioType); }

		public string text { get { return transfer.text; } }

		public AssetBundle assetBundle
		{
			get
			{
				if ((object)bundle == null && isDone && error == null)
					bundle = new AssetBundle(bytes);
				return bundle;
			}
		}

		public void Dispose() { transfer.Cancel(); }
	}

	public class WWWForm
	{
		readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }

		public Dictionary<string, string> headers { get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; } }

		public byte[] data { get { return HttpTransfer.Form(fields); } }
	}

	public static class Caching
	{
		public static bool ready { get { return true; } }

		public static long maximumAvailableDiskSpace { get; set; } = long.MaxValue;

		public static int expirationDelay { get; set; } = 12960000;

		internal static readonly HashSet<string> cached = new HashSet<string>();

		public static bool IsVersionCached(string url, int version) { return cached.Contains(url + "#" + version); }

		public static bool ClearCache()
		{
			cached.Clear();
			return true;
		}
	}
}
