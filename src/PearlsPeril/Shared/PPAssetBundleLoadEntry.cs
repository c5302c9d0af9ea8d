namespace PearlsPeril.Shared
{
	using System;
	using System.IO;
	using Alsanor.Downloads;
	using Alsanor.Services.ErrorAnalytics;
	using UnityEngine;

	public class PPAssetBundleLoadEntry : AssetBundleLoadEntry
	{
		readonly int timeoutInSeconds;
		readonly int maxAttempts;
		readonly string fallbackHost;

		public PPAssetBundleLoadEntry(LoadUrl loadUrl, string fallbackHost, int timeoutInSeconds, int maxAttempts) : base(loadUrl)
		{
			this.fallbackHost = fallbackHost;
			this.timeoutInSeconds = timeoutInSeconds;
			this.maxAttempts = maxAttempts;
		}

		protected override int TimeoutInSeconds { get { return timeoutInSeconds; } }
		protected override int MaxAttempts { get { return maxAttempts; } }

		/// <summary>
		/// Attempt 1 uses the primary host; every later attempt uses the fallback host when one is
		/// set.
		/// </summary>
		protected override WWW GetWWW(int attempts)
		{
			string primarySrc = loadFromUrl;
			

			if (attempts > 0 && fallbackHost != null)
			{
				//We want to substitute the host but keep the path and protocol in the url untouched.
				var builder = new UriBuilder(primarySrc);
				builder.Host = fallbackHost;
				primarySrc = builder.ToString();
			}

			//So we check if we have a crc to load the WWW with
			try
			{
				if (!Crc.IsNullOrEmpty())
				{
					uint parsedCrc;
					// An unparsable CRC leaves parsedCrc at 0.
					uint.TryParse(Crc, out parsedCrc);

					return LoadData(primarySrc, parsedCrc);
				}
			}
			catch (Exception)
			{
				// On an exception the load is retried below without a CRC.
				ErrorAnalytics.Log.Warning("PPWarning: Failed load / download an AssetBundle with CRC check. ", Path.GetFileName(loadFromUrl));
			}
			// No CRC path keeps the old behavior 1:1
			
			{
				return LoadData(primarySrc);
			}
		}

		WWW LoadData(string url, uint parsedCrc = 0)
		{
			// A CRC only applies to cached loads; the uncached WWW ignores it.
			return cacheData ? WWW.LoadFromCacheOrDownload(url, Version, parsedCrc) : new WWW(url);
		}
	}
}
