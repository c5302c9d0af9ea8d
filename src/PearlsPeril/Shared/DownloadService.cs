/*
 * Configures downloads. Unity's cache limits are set on construction, and the manifest provider is
 * built from the environment config after injection. Each URL gets a load entry chosen by type: a
 * plain file entry for listed extensions or URLs flagged non-asset, the audio variant for
 * AudioLoadUrl, and an asset bundle entry otherwise. Every entry gets the same timeout, attempt
 * count, fallback host and connection check. The manifest classes at the end give the JSON shape
 * of manifest entries.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;

namespace PearlsPeril.Shared
{
	using Environment;
	using Alsanor.Coroutines;
	using Alsanor.Downloads;
	using Newtonsoft.Json;
	using Alsanor.MinMVC;
	using Alsanor.Services.ErrorAnalytics;
	using System.Collections;

	public class PPDownloadService : DownloadService
	{
		const int TIMEOUT_IN_SECONDS = 10;
		const int PING_TIMEOUT_IN_SECONDS = 5;
		const int MAX_ATTEMPTS = 3;
		const string PING_GOOGLE_DNS_IP = "8.8.8.8";

		static readonly string[] NonAssetBundleFileExtensions = {
			".mp3",
			".mp4",
			".json",
			".zip",
			".jpg"
		};

		[Inject]
		public IEnvironment environment;

		[Inject]
		public IBootstrapModel bootstrapModel;


		string manifestRelativeUrl;

		const long CACHING_MAX_DISK_SPACE = 524288000; // 500MB
		const int CACHING_EXPIRATION_DELAY = 2419200; // 28 Days

		public PPDownloadService()
		{
			// These are global Unity Caching settings, so they apply to every cached download once
			// this service is constructed.
			Caching.maximumAvailableDiskSpace = CACHING_MAX_DISK_SPACE;
			Caching.expirationDelay = CACHING_EXPIRATION_DELAY;
		}

		SBSManifestProvider manifestProvider;

		protected  override AManifestProvider ManifestProvider { get { return manifestProvider; } }

		[PostInjection]
		public void Init()
		{
			// This needs the injected environment, so SetupManifestUrls works only after this
			// post-injection step has created the provider.
			manifestProvider = new SBSManifestProvider(environment.Config.sbsId);
		}

		public void SetupManifestUrls(string primaryManifestUrl, string fallbackManifestUrl)
		{
			manifestProvider.SetManifestUrls(primaryManifestUrl, fallbackManifestUrl);
		}

		[Cleanup]
		public void Reset()
		{
			Clear();
		}

		static bool IsNonAssetBundle(string relativePath)
		{
			// Lowercasing makes the match case-insensitive, so "Theme.MP3" counts. A path with no
			// extension yields "", which matches nothing and becomes an asset bundle.
			string fileExtension = Path.GetExtension(relativePath).ToLower();
			return Array.IndexOf(NonAssetBundleFileExtensions, fileExtension) > -1;
		}

		protected override LoadEntry CreateLoadEntry(LoadUrl loadUrl)
		{
			LoadEntry loadEntry;
			// The isNonAsset flag forces a plain file entry even when the extension is not in the
			// list.
			if (IsNonAssetBundle(loadUrl.relativePath) || loadUrl.isNonAsset)
			{
				if (loadUrl is AudioLoadUrl)
				{
					loadEntry = new PPAudioFileLoadEntry((AudioLoadUrl) loadUrl, bootstrapModel.SbsAssetDownloadFallbackHost, TIMEOUT_IN_SECONDS, MAX_ATTEMPTS);
				}
				else
				{
					loadEntry = new PPFileLoadEntry(loadUrl, bootstrapModel.SbsAssetDownloadFallbackHost, TIMEOUT_IN_SECONDS, MAX_ATTEMPTS);
				}
			}
			else
			{
				loadEntry = new PPAssetBundleLoadEntry(loadUrl, bootstrapModel.SbsAssetDownloadFallbackHost, TIMEOUT_IN_SECONDS, MAX_ATTEMPTS);
			}

			loadEntry.ConnectionCheck = ConnectionCheck;

			return loadEntry;
		}

		public static Wooroutine<bool> ConnectionCheck()
		{
			return PPAdapters.Routines.StartWooroutine<bool>(ConnectionCheckRoutine());
		}

		static IEnumerator ConnectionCheckRoutine()
		{
			// Reachability waiting and the ping share this single five-second deadline, so a slow
			// reachability change leaves less time for the ping.
			float timeout = Time.time + PING_TIMEOUT_IN_SECONDS;
			var wait = new WaitForSeconds(0.1f);
			bool connected = false;

			// Wait for the network reachability flag to change (or time out)
			while ((Application.internetReachability == NetworkReachability.NotReachable) && (Time.time < timeout))
			{
				yield return wait;
			}

			// If the reachability flag has changed, check to see if we're connected by performing a ping
			if (Time.time < timeout)
			{
				// The address the settings name; where they name none, the DNS server's.
				string address = EnvironmentConfig.Load().pingAddress;
				// Without a configured ping address, the fixed DNS server IP is used.
				var ping = new Ping(string.IsNullOrEmpty(address) ? PING_GOOGLE_DNS_IP : address);

				while (!ping.isDone && (Time.time < timeout))
				{
					yield return wait;
				}

				// Only whether the ping finished before the deadline counts; the round-trip time
				// is not checked.
				connected = ping.isDone;
			}

			// The last yielded value carries the bool result of the routine.
			yield return connected;
		}
	}

	/// <summary>
	/// Maps each manifest key to its list of entries.
	/// </summary>
	public class SBSManifest: Dictionary<string, List<SBSManifestEntry>>
	{
	}

	public class SBSManifestEntry:IManifestEntry
	{
		public string url;
		public int fileVersion;
		public int fileSize;
		public string crc;

		/// <summary>
		/// Properties are excluded from JSON so only the lowercase fields are serialized; the
		/// properties expose those fields through IManifestEntry.
		/// </summary>
		[JsonIgnore]
		public string Url { get { return url; } }
		[JsonIgnore]
		public int Size { get { return fileSize; } }
		[JsonIgnore]
		public int FileVersion { get { return fileVersion; } }
		[JsonIgnore]
		public string Crc { get { return crc; } }
	}
}
