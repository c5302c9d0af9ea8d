/*
 * Loads a plain file over WWW and retries through a fallback host. Attempt 0 uses loadFromUrl
 * unchanged. Later attempts swap only the host for URLs containing "cdn-sbs" in any case, keeping
 * scheme and path.
 */
namespace PearlsPeril.Shared
{
	using System;
	using Alsanor.Downloads;
	using UnityEngine;

	public class PPFileLoadEntry : FileLoadEntry
	{
		readonly int timeoutInSeconds;
		readonly int maxAttempts;
		readonly string fallbackHost;

		public PPFileLoadEntry(LoadUrl loadUrl, string fallbackHost, int timeoutInSeconds, int maxAttempts) : base(loadUrl)
		{
			this.fallbackHost = fallbackHost;
			this.timeoutInSeconds = timeoutInSeconds;
			this.maxAttempts = maxAttempts;
		}

		protected override int TimeoutInSeconds { get { return timeoutInSeconds; } }
		protected override int MaxAttempts { get { return maxAttempts; } }

		protected override WWW GetWWW(int attempts)
		{
			string url = loadFromUrl;

			// Attempt 0 always uses the primary URL; a null fallback host also leaves the URL as
			// it is.
			if (attempts > 0)
			{
				string fallbackHostForSbsFile = GetFallbackHostForSbsFiles(url);
				if (fallbackHostForSbsFile != null)
				{
					//We want to substitute the host but keep the path and protocol in the url untouched.
					var builder = new UriBuilder(url);
					builder.Host = fallbackHostForSbsFile;
					url = builder.ToString();
				}
			}

			return new WWW(url);
		}

		string GetFallbackHostForSbsFiles(string url)
		{
			// Returns null for an empty URL or one without the "cdn-sbs" marker, so other hosts
			// are never rewritten.
			return url.IsNullOrEmpty() || !url.ContainsIgnoreCase("cdn-sbs") ? null : fallbackHost;
		}
	}
}
