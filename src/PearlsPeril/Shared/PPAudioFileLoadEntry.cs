/*
 * Downloads a plain file and also decodes it as an MPEG AudioClip: fully loaded for music,
 * compressed for other groups. The raw bytes become the load result, while the clip is exposed
 * through AudioClip. Timeouts and WWW errors are caught, and the error is reported back only on
 * the final attempt.
 */
namespace PearlsPeril.Shared
{
	using System;
	using System.Collections.Generic;
	using Alsanor.Downloads;
	using Alsanor.Foundation;
	using Alsanor.Services.ErrorAnalytics;
	using global::Shared.Audio;
	using UnityEngine;

	public class PPAudioFileLoadEntry : PPFileLoadEntry
	{
		readonly AudioGroup audioGroup;

		public PPAudioFileLoadEntry(AudioLoadUrl loadUrl, string fallbackHost, int timeoutInSeconds, int maxAttempts) : base(loadUrl, fallbackHost, timeoutInSeconds, maxAttempts)
		{
			audioGroup = loadUrl.audioGroup;
		}

		public AudioClip AudioClip { get; private set; }
		
		protected override WWWRunner<object>.ResultAndError GetResultAndError(WWW www)
		{
			var resultAndError = new WWWRunner<object>.ResultAndError();

			try
			{
				// A request that is not done has hit the timeout; it is logged as a warning and
				// the result stays null.
				if (www.isDone)
				{
					try
					{
						resultAndError.result = GetResult(www);
					}
					catch (Exception e)
					{
						// Decoding failures are wrapped with the URL and caught by the outer
						// handler like any other error.
						throw new WWWGetResultException(www.url, typeof (PPFileLoadEntry), e);
					}
				}
				else
				{
					var wwwException = new WWWTimeoutException(www.url, www.progress);

					var dictionary = new Dictionary<string, object>();
					ErrorService.AddWwwExceptionToDictionary(wwwException, dictionary);

					ErrorAnalytics.Log.Warning(wwwException, "Audio file load timed out.", dictionary);
				}

				// A WWW error is thrown even when a result was taken, and the exception carries
				// that result.
				if (!string.IsNullOrEmpty(www.error))
				{
					throw new WWWErrorException(www.url, www.error, resultAndError.result);
				}
			}
			catch (Exception e)
			{
				// Only remember the exception if it's the last attempt
				if (attempts >= MaxAttempts)
				{
					resultAndError.error = e;
				}
			}

			return resultAndError;
		}

		protected override object GetResult(WWW www)
		{
			// An error or invalid download size clears AudioClip and returns a null result instead
			// of decoding.
			if (!www.error.IsNullOrEmpty() || !IsDownloadFileSizeValid(www.bytesDownloaded))
			{
				AudioClip = null;
				return null;
			}

			// For AudioGroup.Music, force full loading of the clip because we need the length available to calculate loop points
			if (audioGroup == AudioGroup.Music)
			{
				AudioClip = www.GetAudioClip(false, false, AudioType.MPEG);
			}
			else
			{
				AudioClip = www.GetAudioClipCompressed(false, AudioType.MPEG);
			}

			// The bytes are the result; the decoded clip is reached through the AudioClip
			// property.
			return www.bytes;
		}
	}
}
