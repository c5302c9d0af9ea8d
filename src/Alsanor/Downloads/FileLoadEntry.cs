/*
 * Downloads a URL with WWW and rejects responses with an error or the wrong byte count. Fresh
 * downloads are written to the file cache when cacheData is set, and the result is exposed as
 * Bytes.
 */
using System.IO;
using UnityEngine;

namespace Alsanor.Downloads
{
	/// <summary>
	/// Loads raw bytes; with cacheData the bytes are kept in the file cache for later loads.
	/// </summary>
	public abstract class FileLoadEntry : LoadEntry
	{
		protected FileLoadEntry(LoadUrl loadUrl) : base(loadUrl)
		{
		}

		public byte[] Bytes
		{
			get { return (byte[])wooroutine.ReturnValue; }
		}

		public bool IsDownloadFileSizeValid(int bytesDownloaded)
		{
			// Example: a manifest size of 1000 with 998 bytes received fails, while size 0 or a
			// cache load always passes.
			return loadsFromCache || size <= 0 || bytesDownloaded == size;
		}

		protected override WWW GetWWW(int attempts)
		{
			return new WWW(loadFromUrl);
		}

		protected override object GetResult(WWW www)
		{
			if (!string.IsNullOrEmpty(www.error) || !IsDownloadFileSizeValid(www.bytesDownloaded))
			{
				return null;
			}
			if (cacheData && !loadsFromCache)
			{
				string cachePath = DownloadService.GetCachePath(relativePath);
				Directory.CreateDirectory(Path.GetDirectoryName(cachePath));
				File.WriteAllBytes(cachePath, www.bytes);
			}
			return www.bytes;
		}

		protected override void UnloadData(bool unloadCompletely)
		{
		}
	}
}
